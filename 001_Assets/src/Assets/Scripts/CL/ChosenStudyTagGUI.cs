/*
 * Displays one chosen study tag: SetData shows the element with its label localized by tag id when
 * given a tag and hides it on null, and a click removes that tag from the shared chosen-tag list.
 */
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ChosenStudyTagGUI : ClickableViewElementGUI<StudyTagData>
    {
        public override void SetData(StudyTagData newData)
        {
            base.SetData(newData);

            if (newData != null)
            {
                UpdateGUI();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }

        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            labelText.text = LanguageControl.languagecontrol.GetbyIndex(data.Id);
        }
        
        public override void OnClick()
        {
            StudyChosenTagList.Instance.RemoveTag(data);
        }
    }
}
