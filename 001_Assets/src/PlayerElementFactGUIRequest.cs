/*
 * Opens the player window for a lesson fact element. It passes the element's image, id, first
 * sound, video path and label, after silencing the NPC.
 */
using UnityEngine;

public class PlayerElementFactGUIRequest : LessonElementFactRequestGUI
{
    public override void OnClick()
    {
        // Clicks are ignored while tests are on screen but not yet ready to interact.
        if(TestView.Instance.TestsIsShowed && !TestController.Instance.TestReadyToInteract) return;
        TestController.Instance.ShutUpNpc();
        // Only the first sound is used, or "" when the list is null or empty. The video path is
        // sent only when the element has a video image.
        FactRequestManager.Instance.SetupAndShowPlayerWindow(factImage.sprite, ElementWithPosition.ElementData._id, 
            ElementWithPosition.ElementData.sounds != null && ElementWithPosition.ElementData.sounds.Count > 0 ? ElementWithPosition.ElementData.sounds[0] : "",
            hasVideoImage ? videoPath : "", ElementWithPosition.ElementData.label);
    }
}
