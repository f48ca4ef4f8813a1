/*
 * Binds a toggle to a block's show-in-report flag and shows or hides the toggle's view.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ReportToggleView : MonoBehaviour, IEntityView<Block>
    {
        [SerializeField] 
        private Toggle showInReportToggle;

        [SerializeField]
        private RectTransform contentRect;

        public void InitAndActivateView(Block entity)
        {
            Init(entity);
            ActivateView();
        }

        public void ActivateView()
        {
            gameObject.SetActive(true);
        }

        public void DeactivateView()
        {
            gameObject.SetActive(false);
        }

        public void Init(Block entity)
        {
            // The listener is added before isOn is set, so a change from the toggle's current
            // value calls SetShowInReportFlag right away.
            showInReportToggle.onValueChanged.AddListener(entity.SetShowInReportFlag);
            showInReportToggle.isOn = entity.ShowInReport == ShowInReport.Show;
        }

        public void ChangeShowInReportToggle(bool state)
        {
            // Also fires the listener when the value changes.
            showInReportToggle.isOn = state;
        }
    }
}
