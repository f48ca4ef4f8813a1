/*
 * Runs actions on Unity's main thread after other threads have queued them. Invoke adds an action,
 * under a lock, to the queue of the single live Dispatcher. Unity calls Update on the main thread
 * once per frame, and Update removes at most one action each time and runs it. A Dispatcher must
 * already exist in the scene and have run Awake before Invoke is called, or Instance throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Dispatch to main thread code from another thread
    /// </summary>
    internal class Dispatcher : MonoBehaviour
    {
        private static Dispatcher instance;

        private static Dispatcher Instance
        {
            get
            {
                if (!instance)
                {
                    throw new MissingReferenceException(
                        "Please add \"Dispatcher\" prefab to the scene.");
                }

                return instance;
            }
        }

        private readonly Queue<Action> actions = new();

        private void Awake()
        {
            // A second Dispatcher destroys its own GameObject, so actions keep going to the first
            // one.
            if (instance && instance != this)
            {
                DestroyImmediate(gameObject);
                return;
            }

            instance = this;
        }

        private void Update()
        {
            Action action = null;
            lock (actions)
            {
                if (actions.Count > 0)
                {
                    action = actions.Dequeue();
                }
            }

            // The action runs after the lock is released, so other threads can still queue work
            // while it runs.
            action?.Invoke();
        }

        public static void Invoke(Action action)
        {
            var queue = Instance.actions;
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }
    }
}
