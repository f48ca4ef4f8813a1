/*
 * Each element that received data is re-parented under the serialized content transform; the base
 * class handles the data assignment and counting.
 */
using Assets.Scripts.CL.ListViews;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class ViewElementsSetterUnderParent : ViewElementSetter
    {
        [SerializeField] private Transform parentContent = default;

        protected override void SetNewElementInView<M, D>(M elementGUI)
        {
            elementGUI.transform.SetParent(parentContent);
        }
    }
}
