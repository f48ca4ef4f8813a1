/*
 * Runs a stored one-shot callback on the next release of the left mouse button. Instance points to
 * the latest controller awakened.
 */
using UnityEngine;
using System;

public class QuestSceneClickController : MonoBehaviour
{
    public static QuestSceneClickController Instance {get; private set;}

    Action callbackAfterClick = null;

    void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if(IsClicked) // <= can be changed to touches
        {
            CallbackAfterClickExecute();
        }
    }

    static bool IsClicked {get{return Input.GetMouseButtonUp(0);}}

    public void SetCallbackAfterClick(Action callback)
    {
        callbackAfterClick = callback;
    }

    public void CallbackAfterClickExecute()
    {
        // The callback is cleared after it runs, so a callback registered from inside it is
        // cleared too. A callback set later replaces any pending one.
        if(callbackAfterClick != null)
        {
            callbackAfterClick();
            NullifyCallbackAfterClick();
        }
    }

    public void NullifyCallbackAfterClick()
    {
        callbackAfterClick = null;
    }

}
