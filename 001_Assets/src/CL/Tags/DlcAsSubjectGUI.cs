/*
 * Shows one DLC entry as a clickable subject item. A click hands this element to
 * LaboratoryTagsManagerWindow.ChooseDlcAsSubject. Each GUI refresh sets a localized label: one
 * text for the Human_physiology id and a shared default text for every other id.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace CL.Tags
{
	public class DlcAsSubjectGUI :  ClickableViewElementGUI<DlcAsSubjectData>
	{
		private const string HUMAN_PHYSIOLOGY_ID = "Human_physiology";
		private const string HUMAN_PHYSIOLOGY_LABEL = "newcl_label_1639";
		private const string DEFAULT_SUBJECT_LABEL = "newcl_label_1373";

		public override void OnClick()
		{
			LaboratoryTagsManagerWindow.Instance.ChooseDlcAsSubject(this);
		}

		protected override void UpdateGUI()
		{
			base.UpdateGUI();
			SetTextByDLCId();
		}

		private void SetTextByDLCId() 
		{ 
            if (data.Id == HUMAN_PHYSIOLOGY_ID)
            {
				labelText.text = LanguageControl.languagecontrol.GetbyIndex(HUMAN_PHYSIOLOGY_LABEL);
			}
            else
            {
				labelText.text = LanguageControl.languagecontrol.GetbyIndex(DEFAULT_SUBJECT_LABEL);
			}
        }
	}
}
