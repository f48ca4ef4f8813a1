using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Lays the elements out left to right under the parent content, starting a new row when the
    /// next element (as wide as its text makes it) no longer fits in the row width.
    /// </summary>
    public class ViewElementsSetterByLengthOfText : ViewElementSetter
    {
        [SerializeField] protected RectTransform rectTransformOfParentContent = default;
        [SerializeField] private float spacing = default;

        private int rows;
        private float usedWidth;

        protected virtual float RowWidth => rectTransformOfParentContent.rect.size.x;

        public override int GetAmountOfActiveRows() => rows;

        public override void SetUpView<M, D>(System.Collections.Generic.List<M> viewElements, System.Collections.Generic.List<D> dataElements)
        {
            rows = 0;
            usedWidth = 0;
            base.SetUpView<M, D>(viewElements, dataElements);
        }

        protected override void SetNewElementInView<M, D>(M elementGUI)
        {
            var rect = (RectTransform)elementGUI.transform;
            rect.SetParent(rectTransformOfParentContent, false);
            float width = rect.rect.size.x;
            if (rows == 0 || usedWidth + width > RowWidth)
            {
                rows++;
                usedWidth = 0;
            }

            rect.anchoredPosition = new Vector2(usedWidth, -(rows - 1) * rect.rect.size.y);
            usedWidth += width + spacing;
        }
    }
}
