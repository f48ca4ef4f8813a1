/*
 * The row width is the parent content's width minus the layout group's left and right padding; for
 * example, 500 with paddings of 10 and 20 gives 470.
 */
using Assets.Scripts.CL.ListViews;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class ViewElementsSetterByLengthOfTextWithLayout : ViewElementsSetterByLengthOfText
    {
        [SerializeField] private LayoutGroup layoutGroupOfCurrentContent = default;

        protected override float RowWidth => rectTransformOfParentContent.rect.size.x - layoutGroupOfCurrentContent.padding.left - layoutGroupOfCurrentContent.padding.right;
    }
}
