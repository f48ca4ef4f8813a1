/*
 * Report filter button whose default name is the localized range label.
 */
using Assets.Scripts.CL;

namespace CL.UI.Filters.Report
{
    public class RangeReportFilterButton  : ReportFilterButton
    {
        private const string LABEL = "newcl_label_1566";
        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
