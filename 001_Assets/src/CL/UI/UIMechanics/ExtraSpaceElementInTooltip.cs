/*
 * Reports the size of a rect as extra space for a tooltip, with either axis zeroed on request.
 */
using UnityEngine;

namespace CL.UI.UIMechanics
{
    public class ExtraSpaceElementInTooltip : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private bool ignoreWidth;
        [SerializeField] private bool ignoreHeight;

        public Vector2 GetExtraSpace()
        {
            // Example: a 120 by 40 rect with ignoreHeight set gives (120, 0).
            Vector2 extraSpace = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
            if (ignoreWidth)
            {
                extraSpace.x = 0;
            }
            if (ignoreHeight)
            {
                extraSpace.y = 0;
            }
            return extraSpace;
        }
    }
}
