/*
 * Window that opens only while no lesson is playing; otherwise the open request is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsAppTestWindow : WindowItem {
    protected override void OpenWindow() {
        if (LessonPlayerController.PlayingLesson == null) {
            base.OpenWindow();
        }
    }
}
