/*
 * Gives the inherited request view the school controller's dummy preview video player, looked up
 * on each access.
 */
using UnityEngine.Video;

public class LessonPreviewDummyFactRequestGUI : LessonElementFactRequestGUI
{
    protected override UnityEngine.Video.VideoPlayer videoPlayer => CardsAppSchoolController.Instance.DummyPreviewMediaPLayer;
}
