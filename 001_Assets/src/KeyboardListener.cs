/*
 * Base component for key handlers coordinated by KeyboardListenerController. On enable it waits
 * for the controller singleton and registers itself; a listener that is not undying also adds
 * itself as a child of every undying listener on its own or parent GameObjects. OnDisable undoes
 * both, removing by name from the controller and by reference from the parents. The default
 * HandleKeyboard deactivates the GameObject on Escape, and HandleKeyboardInChildrens lets an
 * undying listener pass Escape to its newest child.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeyboardListener : MonoBehaviour
{
    [SerializeField] protected internal string ListenerName;

    /// <summary>
    /// Undying listeners are tried in the controller's fallback pass and collect child listeners;
    /// the others are asked only when they are the newest of their kind.
    /// </summary>
    [SerializeField] protected internal bool UnDyingListener;

    private IEnumerator WaitControllerInitialization(System.Action callback)
    {
        yield return new CustomWaitForBoolean(()=>
            KeyboardListenerController.Instance == null
        , callback);
    }
    
    protected virtual void OnEnable()
    {
        // The coroutine runs on this component, so deactivating the GameObject before the
        // controller exists ends it without registering.
        StartCoroutine(WaitControllerInitialization(() =>
        {
            KeyboardListenerController.Instance.AddKeyboardListener(this);

            if (UnDyingListener)
            {
                return;
            }
            
            List<KeyboardListener> unDyingListeners =
                GetComponentsInParent<KeyboardListener>().Where((listener) => listener.UnDyingListener).ToList();
            foreach (KeyboardListener listener in unDyingListeners)
            {
                listener.AddChildrenKeyboardListeners(this);
            }
        }));
    }
    
    /// <summary>
    /// The list keeps registration order, and the last entry is the only child that receives
    /// Escape.
    /// </summary>
    protected readonly List<KeyboardListener> childrensKeyBoardListeners = new List<KeyboardListener>();

    public void AddChildrenKeyboardListeners(KeyboardListener listener)
    {
        childrensKeyBoardListeners.Add(listener);
    }
    
    public void RemoveChildrenKeyboardListeners(KeyboardListener listener)
    {
        childrensKeyBoardListeners.Remove(listener);
    }

    private void OnDisable()
    {
        // Removal goes by ListenerName, so the first registered listener with that name is the one
        // removed.
        KeyboardListenerController.Instance.DeleteKeyboardListener(ListenerName);

        if (UnDyingListener)
        {
            return;
        }
        
        List<KeyboardListener> unDyingListeners =
            GetComponentsInParent<KeyboardListener>().Where((listener) => listener.UnDyingListener).ToList();
        foreach (KeyboardListener listener in unDyingListeners)
        {
            listener.RemoveChildrenKeyboardListeners(this);
        }
    }
    
    public virtual void HandleKeyboardInChildrens(out bool actionDone)
    {
        if (childrensKeyBoardListeners.Count < 1)
        {
            actionDone = false;
            return;
        }

        // The child must still be registered by name in the controller, so a child that has
        // already been unregistered is not called.
        if (Input.GetKeyDown(KeyCode.Escape) && KeyboardListenerController.Instance.ContainsListenerInController(childrensKeyBoardListeners.Last().ListenerName))
        {
            childrensKeyBoardListeners.Last().HandleKeyboard(out actionDone);
        }
        else
        {
            actionDone = false;
        }
    }
    
    public virtual void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Deactivating runs OnDisable, which unregisters this listener.
            gameObject.SetActive(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
