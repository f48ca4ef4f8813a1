/*
 * Opens and closes a pad menu in one of two ways. In the first, the handheld pad's animator plays
 * it. In the second, code flies the pad body and engine toward the centre, growing and rotating
 * them each LateUpdate, then shows the menu canvas. Closing by code reverses this, then snaps
 * sizes, angles and positions back to their defaults. Launching runs LaunchPad, then
 * StartIgnition, then OnPadLaunchFinish, which activates PadFlyController and its controls. The
 * camera buttons toggle the camera output and the photo button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PadMenu : MonoBehaviour
{
    public enum PadMenuState
    {
        Opened,
        Opening,
        Closed,
        Closing
    }
    /// <summary>
    /// Only Opening and Closing do work in LateUpdate; Opened and Closed are resting states.
    /// </summary>
    private PadMenuState menuState = PadMenuState.Closed;

    [SerializeField]
    private Canvas padMenuCanvas;

    [SerializeField]
    private Animator padLaunchAnimator;
    [SerializeField]
    private Animator padControlsAnimator;

    [SerializeField]
    private Item padItem;

    [Header("Кнопки и вывод с камеры")]
    [SerializeField]
    private Button launchButton;
    [SerializeField]
    private Button cameraButton;
    [SerializeField]
    private GameObject cameraOutput;
    [SerializeField]
    private GameObject padPhotoButton;

    [Header("Планшет статичный у монитора")]
    [SerializeField]
    private GameObject padHandled;
    [SerializeField]
    private Animator padHandledAnimator;

    [Header("Планшет в пространстве")]
    [SerializeField]
    private GameObject padBodyButton;

    [SerializeField]
    private RectTransform padBodyTransform;

    [SerializeField]
    private GameObject padEngine;

    [SerializeField]
    private RectTransform padEngineTransform;

    /// <summary>
    /// Reapplied when closing ends; opening grows from whatever sizeDelta currently holds.
    /// </summary>
    private float defaultPadWidth = 100;
    private float defaultPadHeigth = 116;

    private float defaultEngineWidth = 60;
    private float defaultEngineHeigth = 112;

    [SerializeField]
    private float resizeSpeed = 1500;
    [SerializeField]
    private float rotateSpeed = 6;

    /// <summary>
    /// Records how the menu was opened, so that ClosePadMenu reverses the same path: the animator
    /// "Hide" trigger or the Closing state.
    /// </summary>
    private bool menuOpenedWithCode;
    /// <summary>
    /// Set by LaunchPad and never cleared here; StartIgnition fires "Launch" only after it is set.
    /// </summary>
    private bool launchPad;

    private void LateUpdate()
    {
        switch (menuState)
        {
            case PadMenuState.Opening:
                AnimateOpeningState();
                break;
            case PadMenuState.Closing:
                AnimateClosingState();
                break;
        }
    }

    public void OpenPadMenu(bool animateByCode)
    {
        if (!animateByCode)
        {
            // On the animator path, menuState stays Closed and LateUpdate animates nothing.
            padHandled.SetActive(false);
            padHandledAnimator.SetTrigger("Show");
            return;
        }

        menuOpenedWithCode = true;
        menuState = PadMenuState.Opening;
    }

    public void ClosePadMenu()
    {
        if (!menuOpenedWithCode)
        {
            padMenuCanvas.enabled = false;
            padHandledAnimator.SetTrigger("Hide");
            return;
        }

        menuOpenedWithCode = false;
        menuState = PadMenuState.Closing;
        padMenuCanvas.enabled = false;
        // The body and engine were deactivated when opening finished, so they are reactivated here
        // for the closing animation to move.
        padBodyButton.SetActive(true);
        padEngine.SetActive(true);
    }

    private void AnimateOpeningState()
    {
        // Opening works in world space and stops within 20 units of the origin. At 60 fps the lerp
        // factor is 0.05 × 0.0167 ≈ 0.0008, so a 1000-unit gap shrinks by about 0.8 per frame.
        if (Vector3.Distance(padBodyButton.transform.position, Vector3.zero) > 20)
        {
            Vector3 padBodyNewPos = Vector3.Lerp(padBodyButton.transform.position, Vector3.zero, 0.05f * Time.deltaTime);
            Vector3 padEngineNewPos = Vector3.Lerp(padEngine.transform.position, Vector3.zero, 0.05f * Time.deltaTime);

            padBodyButton.transform.position = padBodyNewPos;
            padEngine.transform.position = padEngineNewPos;

            Vector2 padSize = padBodyTransform.sizeDelta;
            Vector2 padEngineSize = padEngineTransform.sizeDelta;

            // Both axes grow linearly by resizeSpeed per second; the default 1500 adds 25 per
            // frame at 60 fps.
            padBodyTransform.sizeDelta = new Vector2(padSize.x + resizeSpeed * Time.deltaTime, padSize.y + resizeSpeed * Time.deltaTime);
            padEngineTransform.sizeDelta = new Vector2(padEngineSize.x + resizeSpeed * Time.deltaTime, padEngineSize.y + resizeSpeed * Time.deltaTime);

            // Lerping the Euler angles moves z toward 90 by rotateSpeed × deltaTime of the
            // remaining gap; 6 at 60 fps gives 10% per frame.
            padBodyTransform.eulerAngles = Vector3.Lerp(padBodyTransform.rotation.eulerAngles, new Vector3(0,0,90), rotateSpeed * Time.deltaTime);
            padEngineTransform.eulerAngles = Vector3.Lerp(padEngineTransform.rotation.eulerAngles, new Vector3(0, 0, 90), rotateSpeed * Time.deltaTime);
        }
        else
        {
            menuState = PadMenuState.Opened;

            padMenuCanvas.enabled = true;
            padBodyButton.SetActive(false);
            padEngine.SetActive(false);
        }
    }

    private void AnimateClosingState()
    {
        // Closing uses local positions with a factor of 12 × deltaTime (20% per frame at 60 fps).
        // It stops at 350 units, after which the else branch snaps everything to zero and the
        // defaults.
        if (Vector3.Distance(padBodyButton.transform.localPosition, Vector3.zero) > 350)
        {
            Vector3 padBodyNewPos = Vector3.Lerp(padBodyButton.transform.localPosition, Vector3.zero, 12f * Time.deltaTime);
            Vector3 padEngineNewPos = Vector3.Lerp(padEngine.transform.localPosition, Vector3.zero, 12f * Time.deltaTime);

            padBodyButton.transform.localPosition = padBodyNewPos;
            padEngine.transform.localPosition = padEngineNewPos;

            Vector2 padSize = padBodyTransform.sizeDelta;
            Vector2 padEngineSize = padEngineTransform.sizeDelta;

            padBodyTransform.sizeDelta = new Vector2(padSize.x - resizeSpeed * Time.deltaTime, padSize.y - resizeSpeed * Time.deltaTime);
            padEngineTransform.sizeDelta = new Vector2(padEngineSize.x - resizeSpeed * Time.deltaTime, padEngineSize.y - resizeSpeed * Time.deltaTime);

            padBodyTransform.eulerAngles = Vector3.Lerp(padBodyTransform.rotation.eulerAngles, Vector3.zero, rotateSpeed * Time.deltaTime);
            padEngineTransform.eulerAngles = Vector3.Lerp(padEngineTransform.rotation.eulerAngles, Vector3.zero, rotateSpeed * Time.deltaTime);
        }
        else
        {
            menuState = PadMenuState.Closed;

            padBodyTransform.sizeDelta = new Vector2(defaultPadWidth, defaultPadHeigth);
            padEngineTransform.sizeDelta = new Vector2(defaultEngineWidth, defaultEngineHeigth);

            padBodyTransform.eulerAngles = Vector3.zero;
            padEngineTransform.eulerAngles = Vector3.zero;

            padBodyTransform.localPosition = Vector3.zero;
            padEngineTransform.localPosition = Vector3.zero;
        }
    }

    public void LaunchPad()
    {
        launchPad = true;
        // Closing through ClosePadMenu makes the pad leave by whichever path opened it.
        ClosePadMenu();
    }

    public void StartIgnition()
    {
        if (launchPad)
        {
            padLaunchAnimator.SetTrigger("Launch");
        }
    }

    public void OnPadLaunchFinish()
    {
        // PadFlyController deactivated itself in Awake, so it is activated here before MoveToStart
        // can run its coroutine.
        padControlsAnimator.gameObject.GetComponent<Canvas>().enabled = true;

        PadFlyController.Instance.gameObject.SetActive(true);
        PadFlyController.Instance.MoveToStart();

        padControlsAnimator.SetTrigger("Unhide");

        launchButton.interactable = false;
        cameraButton.interactable = true;

        padItem.Touch();
    }

    public void EnableCamera()
    {
        cameraButton.interactable = false;

        cameraOutput.SetActive(true);
        // The menu is closed so the camera output can be seen; DisableCamera restores the buttons
        // but does not reopen the menu.
        ClosePadMenu();
        padPhotoButton.SetActive(true);
    }

    public void DisableCamera()
    {
        cameraButton.interactable = true;

        cameraOutput.SetActive(false);
        padPhotoButton.SetActive(false);
    }

    public void ReactToFakeRoadTouch()
    {
        // Speaks only at quest stage 8; at other stages the touch does nothing.
        if (QuestController.Instance.Stage == 8)
        {
            QuestController.GetNPC("norlalinLab").Say("maincontrol_speech_299");
        }
    }

    public void ClickNegativeReaction()
    {
        AudioManager.instance.Play("Negative sound");
    }
}
