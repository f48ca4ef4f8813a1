/*
 * Displays one free study tag with its label localized by tag id and hides it when given null
 * data; a click moves the tag into the chosen-tag list, which then rebuilds both lists.
 */
using UnityEngine;
using TMPro;

namespace Assets.Scripts.CL
{
    public class StudyTagGUI : ClickableDataHolderGUI<StudyTagData>
    {
        [SerializeField] protected TMP_Text label;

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

        protected virtual void UpdateGUI()
        {
            label.text = LanguageControl.languagecontrol.GetbyIndex(data.Id);
        }

        public override void OnClick()
        {
            StudyChosenTagList.Instance.OnTagChosen(data);
        }
    }
}
