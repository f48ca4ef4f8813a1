/*
 * A list entry that shows a pupil's name as its label and, when clicked, hands itself to
 * ChooseStudentPanel as the selected student.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using TMPro;

namespace CL.Reports
{
    public class PupilElementInReportsGUI : ClickableViewElementGUI<PupilInClassData>
    {
        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            labelText.SetText(data.Name);
        }

        public override void OnClick()
        {
            ChooseStudentPanel.Instance.ChooseSelectedStudent(this);
        }
    }
}
