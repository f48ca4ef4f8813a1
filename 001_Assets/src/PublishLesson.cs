/// <summary>
/// Pairs a long lesson id with a personal flag, both passed to the constructor.
/// </summary>
public class PublishLesson
{
    public long id;
    public bool personal;

    public PublishLesson(long lessonId, bool personal)
    {
        id = lessonId;
        this.personal = personal;
    }
}
