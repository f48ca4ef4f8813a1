/*
 * Widget view for blocks that can be switched in or out of the report. After the base button
 * setup, the entity receives the report toggle view, and then the toggle view is initialised with
 * that entity.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
    public class BaseWidgetWithShowModeEditingView<T> : BaseWidgetView<T> 
        where T : BlockWithShowInReportSwitching

    {
        /// <summary>
        /// Keeps inspector values that were saved under the previous field name.
        /// </summary>
        [FormerlySerializedAs("showModeEditingView")]
        [SerializeField] private UI.ReportToggleView reportToggleView;

        public override void Init(T entity)
        {
            base.Init(entity);
            entity.InitShowModeView(reportToggleView);
            reportToggleView.Init(entity);
        }
    }
}
