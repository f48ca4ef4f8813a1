using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// View for specifying show mode for blocks in windows of edit mode
    /// </summary>
    public class ShowModeEditingView : MonoBehaviour, IEntityView<Block>
    {
        [SerializeField]
        private Toggle showInReportToggle;

        private Block boundEntity;

        #region InitAndActivationMethods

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

        #endregion InitAndActivationMethods

        /// <summary>
        /// Removes the listener of the previously bound block, so only the current block is
        /// subscribed. The listener is added before isOn is set, so that assignment also calls
        /// SetShowInReportFlag.
        /// </summary>
        public void Init(Block entity)
        {
            if (boundEntity != null)
                showInReportToggle.onValueChanged.RemoveListener(boundEntity.SetShowInReportFlag);
            showInReportToggle.onValueChanged.AddListener(entity.SetShowInReportFlag);
            showInReportToggle.isOn = entity.ShowInReport == ShowInReport.Show;
            boundEntity = entity;
        }
    }
}
