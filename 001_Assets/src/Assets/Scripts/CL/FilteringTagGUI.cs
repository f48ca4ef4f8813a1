/*
 * Study tag button that passes its tag to the filter manager on click and labels itself with the
 * translated tag id.
 */
using CL.UI.Filters;
using TMPro;

namespace Assets.Scripts.CL
{
    public class FilteringTagGUI : StudyTagGUI
    {
        public override void OnClick()
        {
            StudyTagsFilterManager.Instance.ChooseTagAndOpenNextFilter(data);
        }

        protected override void UpdateGUI()
        {
            label.text = LanguageControl.languagecontrol.GetbyIndex(data.Id);
        }
    }
}
