/*
 * Shows the pause window while pausing through the PauseController singleton; on hide, it raises
 * onClickUnpause before unpausing.
 */
using UnityEngine;
using UnityEngine.Events;

public class PauseWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject window;
    [SerializeField]
    private UnityEvent onClickUnpause = new UnityEvent();

    public void ShowAndPause()
    {
        PauseController.instance.Pause();
        window.SetActive(true);
    }

    public void HideAndUnpause()
    {
        window.SetActive(false);
        onClickUnpause.Invoke();
        PauseController.instance.UnPause();
    }
}
