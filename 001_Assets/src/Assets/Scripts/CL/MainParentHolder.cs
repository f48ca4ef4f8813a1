/*
 * Singleton that gives other windows the serialized transform of the tools canvas; Awake hands
 * this object to SingletonHelper, which decides whether it becomes Instance.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class MainParentHolder : MonoBehaviour
    {
        [SerializeField]
        private Transform canvasForToolsTransform;

        public static MainParentHolder Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        public Transform GetCanvasForToolsTransform()
        {
            return canvasForToolsTransform;
        }
    }
}
