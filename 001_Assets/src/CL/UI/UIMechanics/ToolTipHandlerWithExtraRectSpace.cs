/*
 * Sizes a tooltip to its text plus the summed extra space of every listed element, then sets its
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CL.UI.UIMechanics
{
    public class ToolTipHandlerWithExtraRectSpace : ToolTipHandler
    {
        [SerializeField] private List<ExtraSpaceElementInTooltip> extraSpaceHolders;

        protected override void AdjustTransform()
        {
            var extraSpacePerimeter = SummarizeAllExtraSpaceHolders();
            transform.gameObject.transform.ChangeSizeGameObjByTextSize(toolTipText, extraSpacePerimeter, maxSymbolsInLine);
            SetPosition();
        }

        /// <summary>
        /// Adds the extra-space vectors component-wise. An empty list gives Vector2.zero, leaving
        /// only the text-based size.
        /// </summary>
        private Vector2 SummarizeAllExtraSpaceHolders()
        {
            var extraSpace = Vector2.zero;
            foreach (var extraSpaceElementInTooltip in extraSpaceHolders)
            {
                extraSpace += extraSpaceElementInTooltip.GetExtraSpace();
            }

            return extraSpace;
        }
    }
}
