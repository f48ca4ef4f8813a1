using Assets.Scripts.CL.UI;
using UnityEngine;
//используется для блоков, у которых есть возможность пометить, показывать ли его в отчёте.
//таким блокам нужна инициализация через InitShowModeView
namespace Assets.Scripts.CL
{
    /// <summary>
    /// Blocks whose report visibility can be toggled. InitShowModeView must run before
    /// ChangeShowModeView or activation, both of which dereference the toggle view.
    /// </summary>
    public abstract class BlockWithShowInReportSwitching : Block
    {
        ReportToggleView reportToggleView;

        public void InitShowModeView(ReportToggleView reportToggleView)
        {
            this.reportToggleView = reportToggleView;
        }

        /// <summary>
        /// Keeps the toggle view and the stored report flag in step; the flag setter also logs a
        /// user event.
        /// </summary>
        protected void ChangeShowModeView(bool pupilEditing)
        {
            reportToggleView.ChangeShowInReportToggle(pupilEditing);
            SetShowInReportFlag(pupilEditing);
        }

        protected override void SetObjectStatesOnActivation(bool show)
        {
            base.SetObjectStatesOnActivation(show);
            
            reportToggleView.gameObject.SetActive(show);
        }
    }
}
