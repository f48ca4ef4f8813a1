/*
 * Singleton that keeps the registered keyboard listeners in registration order and offers each
 * frame's keypress to them. The newest listener that is not undying gets the first chance; if it
 * reports nothing done, undying listeners are tried from newest to oldest, each first through its
 * children and then itself, stopping at the first that reports an action.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeyboardListenerController : MonoBehaviour
{
    /// <summary>
    /// Names are unique here, because AddKeyboardListener ignores a second listener whose name is
    /// already present.
    /// </summary>
    private readonly List<KeyboardListener> KeyboardListeners = new List<KeyboardListener>();

    public bool ContainsListenerInController(string name)
    {
        return KeyboardListeners.Any((listener) =>
            listener.ListenerName == name
        );
    }
    
    public int DyingKeyBoardListenerCount => KeyboardListeners.FindAll((listener) =>
        !listener.UnDyingListener
    ).Count;

    public static KeyboardListenerController Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second controller is destroyed, except when PreloaderContent.outOfAccount is set,
            // in which case the newer one takes over the singleton.
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(this.gameObject);
                return;
            }
            
            Instance = this;
        }
    }

    private void Update()
    {
        if (KeyboardListeners.Count == 0)
        {
            return;
        }

        bool actionDone = false;

        // With listeners A (undying), B, C (undying) and D, D is asked first, then C's children,
        // C, A's children and A.
        if (KeyboardListeners.Exists((listener) =>
            !listener.UnDyingListener))
        {
            KeyboardListeners.Last((listener) =>
                !listener.UnDyingListener
            ).HandleKeyboard(out actionDone);
        }
        
        if (actionDone)
        {
            return;
        }
        
        if (KeyboardListeners.Exists((listener) =>
            listener.UnDyingListener))
        {
            // Going backwards lets the most recently registered undying listener act first.
            for (int i = KeyboardListeners.Count - 1; i >= 0; i--)
            {
                if (KeyboardListeners[i].UnDyingListener)
                {
                    KeyboardListeners[i].HandleKeyboardInChildrens(out actionDone);
                
                    if (actionDone)
                    {
                        return;
                    }
                
                    KeyboardListeners[i].HandleKeyboard(out actionDone);
                
                    if (actionDone)
                    {
                        return;
                    }
                }
            }
        }
    }

    public void AddKeyboardListener(KeyboardListener listener)
    {
        int index = KeyboardListeners.FindIndex((KeyboardListener item) => item.ListenerName == listener.ListenerName);

        if (index != -1)
        {
            return;
        }
        
        KeyboardListeners.Add(listener);
    }

    public void DeleteKeyboardListener(string name)
    {
        int index = KeyboardListeners.FindIndex((KeyboardListener item) => item.ListenerName == name);

        // An unknown name is ignored, and only the first match is removed.
        if (index < 0)
        {
            return;
        }
        
        KeyboardListeners.RemoveAt(index);
    }
}
