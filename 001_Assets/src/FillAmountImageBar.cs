/*
 * Shows an Image bar and animates its fillAmount toward 1. EnableBar restarts a coroutine that
 * hands CustomWaitForBoolean the condition fillAmount < 1, DisableBar, and a per-frame step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FillAmountImageBar :
    MonoBehaviour
{
    [SerializeField]
    private Image bar;

    private float maxValueBarCoefficient;
    private Coroutine playFillAnimationCoroutine;

    public bool BarShowed => gameObject.activeSelf;

    public void SetMaxValueBar(float maxValueBar)
    {
        // Stores the fill added per second, e.g. 4 gives 0.25; fillAmount is reset to 0 only here,
        // not in EnableBar.
        maxValueBarCoefficient = 1f / maxValueBar;
        bar.fillAmount = 0;
    }

    public void EnableBar()
    {
        gameObject.SetActive(true);
        playFillAnimationCoroutine = CoroutineExtension.Restart(playFillAnimationCoroutine, this, PlayFillAnimation());
    }

    public void DisableBar()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator PlayFillAnimation()
    {
        yield return new CustomWaitForBoolean(() => bar.fillAmount < 1, DisableBar, () => bar.fillAmount += Time.deltaTime * maxValueBarCoefficient);
    }
}
