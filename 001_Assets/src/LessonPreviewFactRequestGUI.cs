/*
 * Gives the inherited request view the school controller's preview video player on each access.
 */
using UnityEngine.Video;

public class LessonPreviewFactRequestGUI : LessonElementFactRequestGUI
{
    protected override UnityEngine.Video.VideoPlayer videoPlayer => CardsAppSchoolController.Instance.PreviewMediaPLayer;
}
