/*
 * Fact request entry in a details list with a completion marker; clicking opens the fact player
 * window.
 */
using UnityEngine;

public class DetailsFactRequestGUI : PlayerElementFactGUIRequest
{
    [SerializeField] private GameObject completeMarker;

    public void ShowCompleteMarker(bool show)
    {
        completeMarker.SetActive(show);
    }

    public override void OnClick()
    {
        // Sends the first sound, or an empty string when there is none, and sends the video path
        // only for a video logo.
        FactRequestManager.Instance.SetupAndShowPlayerWindow(factImage.sprite,
            ElementWithPosition.ElementData._id,
            ElementWithPosition.ElementData.sounds != null && ElementWithPosition.ElementData.sounds.Count > 0 ? ElementWithPosition.ElementData.sounds[0] : "",
            hasVideoImage ? videoPath : "",
            ElementWithPosition.ElementData.label);
    }
}
