/*
 * Drives one arrow button of a menu. Start picks which animator layer the arrow plays on. Hover
 * toggles its Active flag and freezes a paired arrow. A click loads the target scene once the
 * player has been warned through the shared ObolochkaMainControl instance. Until then, the click
 * shows a warning window and disables the menu buttons. HideVNRDialog records the warning,
 * restores the buttons and then changes scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonArrow : MonoBehaviour
{
    [SerializeField]
    private Animator buttonArrowAnimator;
    [SerializeField]
    private Animator otherButtonArrowAnimator;

    [SerializeField]
    private int layerIndex;
    [SerializeField]
    private GameObject warningWindow;
    [SerializeField]
    private string targetSceneName = "Main";

    private static readonly int Active = Animator.StringToHash("Active");

    private void Start()
    {
        // Both layers are zeroed first so that only layerIndex ends with weight 1, whichever of
        // the two it names.
        buttonArrowAnimator.SetLayerWeight(0, 0);
        buttonArrowAnimator.SetLayerWeight(1, 0);

        buttonArrowAnimator.SetLayerWeight(layerIndex, 1);
    }

    public void PointerClick()
    {
        if (ObolochkaMainControl.instance.playerWarned)
        {
            ChangeScene();
        }
        else
        {
            ShowVNRDialog();
        }
    }

    public void PointerEnter(BaseEventData input)
    {
        buttonArrowAnimator.SetBool(Active, true);

        if (otherButtonArrowAnimator == null)
            return;

        // The paired arrow uses the opposite layer (layerIndex 0 gives layer 1). It is restarted
        // at its idle state and held there with speed 0 until PointerExit sets speed back to 1.
        otherButtonArrowAnimator.Play("ButtonArrowIdle", 1 - layerIndex, 0);
        otherButtonArrowAnimator.speed = 0f;
    }

    public void PointerExit(BaseEventData input)
    {
        buttonArrowAnimator.SetBool(Active, false);

        if (otherButtonArrowAnimator != null)
            otherButtonArrowAnimator.speed = 1f;
    }

    private void ChangeScene()
    {
        ObolochkaMainControl.instance.LoadScene(targetSceneName);
        AudioManager.instance.Play("Slide menu");
    }

    private void ShowVNRDialog()
    {
        warningWindow.SetActive(true);
        ObolochkaMainControl.instance.SetMenuButtonsInteractable(false);
    }

    public void HideVNRDialog()
    {
        ObolochkaMainControl.instance.SetPlayerWarned();
        warningWindow.SetActive(false);
        ObolochkaMainControl.instance.SetMenuButtonsInteractable(true);
        ChangeScene();
    }
}
