/*
 * Wraps a child window object with show, hide, toggle and timed display.
 */
using System;
using System.Collections;
using UnityEngine;

public class Window : MonoBehaviour
{
    [SerializeField]
    protected GameObject window;

    /// <summary>
    /// Public action that subclasses or callers may set.
    /// </summary>
    public Action callback;
    public virtual void Hide()
    {
        window.SetActive(false);
    }

    public virtual void Show()
    {
        window.SetActive(true);
    }

    public void SetActive(bool state)
    {
        window.SetActive(state);
    }

    public void ChangeActiveSelf()
    {
        window.SetActive(!window.activeSelf);
    }

    /// <summary>
    /// Shows immediately and passes Hide with the time to CustomWaitForSecondsRealtime.
    /// </summary>
    public IEnumerator ShowOnTime(float time)
    {
        Show();
        yield return new CustomWaitForSecondsRealtime(time, Hide);
    }
}
