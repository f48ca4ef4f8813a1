/*
 * Shows a checkbox's state by switching on one of two child objects, and remembers the last state
 * applied.
 */
using System;
using UnityEngine;

public class CheckboxOnOff : MonoBehaviour
{
    public CheckboxState State { get; private set; }

    [SerializeField]
    private GameObject on;

    [SerializeField]
    private GameObject off;
    
    /// <summary>
    /// Unknown hides both objects. Any undefined enum value throws before State is assigned, so
    /// State keeps its previous value.
    /// </summary>
    public void SetState (CheckboxState state)
    {
        switch (state)
        {
            case CheckboxState.Unknown:
                on.SetActive(false);
                off.SetActive(false);
                break;
            case CheckboxState.Off:
                on.SetActive(false);
                off.SetActive(true);
                break;
            case CheckboxState.On:
                on.SetActive(true);
                off.SetActive(false);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }

        State = state;
    }
}
