/// <summary>
/// BaseLessonPlayer with nothing added or changed.
/// </summary>
public class DefaultLessonPlayer : BaseLessonPlayer
{
    
}
