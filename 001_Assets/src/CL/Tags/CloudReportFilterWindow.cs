/*
 * Registers a single shared instance on Awake and forwards calls to its CloudReportFilterManager.
 * A search refresh requests reports with the current filters, and LoadCloudReport starts loading
 * one report without awaiting the returned task.
 */
using CL.Tags;
using CL.UI.Filters;
using UnityEngine;
using Assets.Scripts.CL;

namespace CL.Tags
{
	public class CloudReportFilterWindow : FilterWindow<ReportFilterButton, ReportsFilters, ReportFilterData, CloudReportFilterManager>
	{
		public static CloudReportFilterWindow Instance { get; private set; }

		private void Awake()
		{
			SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
		}

		public override void UpdateSearchWindowResults()
		{
			filterManager.GetReports();
		}

		public void LoadCloudReport(ReportResponseData reportResponseData)
		{
			filterManager.LoadCloudReport(reportResponseData);
		}
	}
}
