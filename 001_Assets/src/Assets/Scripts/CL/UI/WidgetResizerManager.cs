/*
 * Wires up a block's resizers at Awake: the inspector GameObject lists become interface lists by
 * collecting every matching component, each resizer is initialised with the same shared lists,
 * shadow and canvas group, and the manager registers itself with the block. ExpandBlock sends a
 * caller's expansion through the same ResizeBlockCommand path that resizers use when a drag ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class WidgetResizerManager : MonoBehaviour
    {
        [SerializeField] private Block widget = null;
        [SerializeField] private CanvasGroup canvasGroup = null;

        [SerializeField] private WidgetResizer[] resizers = null;
        [SerializeField] private RectTransform shadow = null;

        [SerializeField] private List<GameObject> resizingElements = null;
        public List<IResizing> CastedResizables { get; private set; }
        [SerializeField] private List<GameObject> scallingElements = null;
        public List<IScaling> CastedScalables { get; private set; }

        private void Awake()
        {
            CastedResizables = this.GetConvertedGameObjectsToInteface<IResizing>(resizingElements);
            CastedScalables = this.GetConvertedGameObjectsToInteface<IScaling>(scallingElements);

            foreach (var resizer in resizers)
            {
                resizer.Init(widget, CastedResizables, CastedScalables, shadow, canvasGroup);
            }

            widget.SetResizerManager(this);
        }

        private List<T> GetConvertedGameObjectsToInteface<T>(List<GameObject> elements)
        {
            List<T> castedList = new List<T>();

            foreach (GameObject element in elements)
            {
                // A GameObject with several matching components contributes all of them, and one
                // with none contributes nothing.
                castedList.AddRange(element.GetComponents<T>());
            }

            return castedList;
        }

        /// <summary>
        /// The expansion always reports a change, so the command runs the resize and scaling
        /// notifications after every call.
        /// </summary>
        public void ExpandBlock(Action expandAction)
        {
            ResizeBlockCommand.Execute(() =>
            {
                expandAction();

                return true;
            }, (resizables, scalables) =>
            {
                foreach (IResizing resizable in resizables)
                {
                    resizable.OnWindowResized();
                }

                foreach (IScaling scalable in scalables)
                {
                    scalable.OnScalingEnded();
                }
            },
            widget.GetID(), CastedResizables, CastedScalables);
        }
    }
}
