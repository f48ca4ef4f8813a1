/*
 * Report filter button that announces resets through the OnFilterReset event, toggles a separate
 * view object, and shows localized default text when nothing is chosen.
 */
using System;
using UnityEngine;
using CL.UI;
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public class ReportFilter : Filter<ReportsFilters, ReportFilterData>
    {
        [SerializeField] private GameObject view;
        private const string CHOOSE_LABEL = "common_caption_51";

        public event Action<ReportFilter> OnFilterReset = _ => { };

        protected override void Awake()
        {
            base.Awake();
            // Clearing first leaves the event as the reset button's only route, and subscribers
            // receive this filter.
            resetButton.onClick.RemoveAllListeners();
            resetButton.onClick.AddListener(() => { OnFilterReset(this); });
        }

        public void SetStateToView(bool state)
        {
            view.SetActive(state);
        }

        protected override string GetDefaultName() => LanguageControl.languagecontrol.GetbyIndex(CHOOSE_LABEL);

        /// <summary>
        /// Empty data carries a false flag and the None filter type.
        /// </summary>
        protected override (bool, ReportFilterData) GetEmptyData() =>
            (false, new ReportFilterData(string.Empty, string.Empty, ReportsFilters.None));
    }
}
