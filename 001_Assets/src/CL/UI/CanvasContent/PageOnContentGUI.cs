/*
 * Shows a page entry as the localized page label followed by a one-based number, so PageNumber 0
 * reads as 1. A click asks the current cell field to switch to that page using the zero-based
 * number.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.UI.CanvasContent
{
    public class PageOnContentGUI : ClickableViewElementGUI<PageOnContentData>
    {
        private const string LABEL_PAGE = "interface_label_1248";

        private const int START_PAGE_INDEX = 1;

        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            labelText.text = LanguageControl.languagecontrol.GetbyIndex(LABEL_PAGE) + " " +
                             (data.PageNumber + START_PAGE_INDEX).ToString();
        }

        public override void OnClick()
        {
            CanvasCL.Instance.CurrentCellField.TrySetPage(data.PageNumber);
        }
    }
}
