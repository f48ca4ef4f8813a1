/*
 * Shows a Block's security and show-in-report flags as two toggles, and each toggle writes changes
 * back through the block's setters. Init adds the listeners before setting isOn. Unity's
 * Toggle.isOn setter raises onValueChanged when the value changes, so that write also reaches the
 * block's setter. Each Init call adds listeners without removing earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{

    public class BlockEditorView : MonoBehaviour, IEntityView<Block>
    {
        [SerializeField] private Toggle securityToggle;
        [SerializeField] private Toggle showInReportToggle;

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
            securityToggle.onValueChanged.AddListener(entity.SetSecurityStatus);
            securityToggle.isOn = entity.IsSecurityBlock;

            showInReportToggle.onValueChanged.AddListener(entity.SetShowInReportFlag);
            showInReportToggle.isOn = entity.ShowInReport == ShowInReport.Show;
        }
    }
}
