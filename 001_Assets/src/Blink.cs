/*
 * Makes the inherited hint object blink by flipping it on and off on a repeating real-time timer
 * once shown. It can also flash the hint once for half a second, and hiding stops the loop.
 */
using System.Collections;
using UnityEngine;

public class Blink : Switchable
{
    [SerializeField] protected float fleshTime = 0.5f;

    public bool HintActiveSelf { get { return hint.activeSelf; } }

    public override void Show()
    {
        isShown = true;
        StopAllCoroutines();

        // Unity cannot start a coroutine on an inactive object, so blinking is skipped here even
        // though isShown is already true.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine("Flesh");
    }

    public void ShowOneBlink()
    {
        StartCoroutine("ShowHalfSecond");
    }

    public void SetActive(bool show = true)
    {
        hint.SetActive(show);
    }
    
    protected virtual IEnumerator Flesh()
    {
        yield return new CustomWaitForSecondsRealtime(fleshTime);
        hint.SetActive(!hint.activeSelf);
        // Each pass restarts Flesh by name, so with fleshTime 0.5 the hint is on for 0.5 s and
        // then off for 0.5 s until the coroutines are stopped.
        StartCoroutine("Flesh");
    }

    public override void Hide()
    {
        base.Hide();
        StopAllCoroutines();
    }

    private IEnumerator ShowHalfSecond()
    {
        hint.SetActive(true);
        yield return new CustomWaitForSecondsRealtime(0.5f);
        // Calls Switchable's Hide directly rather than this class's override.
        base.Hide();

    }
}
