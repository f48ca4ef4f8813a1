/*
 * Tooltip whose text is pushed in directly. SetRawText forwards text only while the window is
 * active; otherwise the text is dropped.
 */
namespace Assets.Scripts.CL.UI
{
    public class DirectToolTipHolder : ToolTipBase
    {
        private string textToShow = " ";
        protected override string CurrentToolTipText => textToShow;

        public void SetRawText(string rawText)
        {
            if (window.gameObject.activeSelf)
            {
                toolTip.SetRawToolTipText(rawText);
            }
        }
    }
}
