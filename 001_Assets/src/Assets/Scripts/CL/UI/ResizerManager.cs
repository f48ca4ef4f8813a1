/*
 * On Awake, collects the IResizing and IScaling components from the configured objects. It then
 * initialises every WidgetResizer with the same widget, component lists, shadow and canvas group,
 * so all resizers share one set of targets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class ResizerManager : MonoBehaviour
    {
        [SerializeField] private Block widget;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private WidgetResizer[] resizers;
        [SerializeField] private RectTransform shadow;
        [SerializeField] [Interface(typeof(IResizing))] private List<GameObject> resizingElements;
        [SerializeField] [Interface(typeof(IScaling))] private List<GameObject> scallingElements;

        private void Awake()
        {
            var resizingScale = resizingElements.Select(obj => obj.GetComponent<IResizing>()).ToList();
            var resizingContent = scallingElements.Select(obj => obj.GetComponent<IScaling>()).ToList();

            foreach (var resizer in resizers)
                resizer.Init(widget, resizingScale, resizingContent, shadow, canvasGroup);
        }
    }
}
