/*
 * Shows the update button only while the notification controller reports an update. The button
 * refreshes on Awake, on the controller's UpdateNotification event and when SeeUpdate changes the
 * seen flag, which drives the animator's NotRotate parameter.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateButton : MonoBehaviour
{
    [SerializeField]
    private GameObject button;
    [SerializeField]
    private Animator rotateAnimator;

    /// <summary>
    /// The parameter hash is computed once and reused for every SetBool.
    /// </summary>
    private static readonly int NotRotate = Animator.StringToHash("NotRotate");
    private bool isUpdateSeen;
    
    private void Awake()
    {
        ShowUpdateButton();
        UpdateNotificationControl.Instance.UpdateNotification += ShowUpdateButton;
    }

    public void SeeUpdate(bool state)
    {
      isUpdateSeen = state;
      ShowUpdateButton();
    }

    public void ShowUpdateWindow(bool state)
    {
        UpdateNotificationControl.Instance.Show(state);
    }

    private void ShowUpdateButton()
    {
        if (UpdateNotificationControl.Instance.ThereIsUpdate)
        {
            rotateAnimator.SetBool(NotRotate, isUpdateSeen);
            button.SetActive(true);
        }
        else
        {
            button.SetActive(false);
        }
    }
}
