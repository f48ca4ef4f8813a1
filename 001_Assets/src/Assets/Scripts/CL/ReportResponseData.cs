/*
 * One report entry from the server. The IDs, name and time are read directly. result and content
 * are built only when their objects are present, otherwise they stay null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.CL
{
    public class ReportResponseData
    {
        public long student;
        public long research;
        public string name;
        public DateTime time;
        public Study result;
        public CloudReportContent content;


        public ReportResponseData(JToken jReportObj)
        {
            student = jReportObj.Value<long>("student");
            research = jReportObj.Value<long>("research");
            name = jReportObj.Value<string>("name");
            time = jReportObj.Value<DateTime>("time");

            // A missing or non-object "result" leaves result null; ReportEntryGUI and
            // ReportListController check for that.
            var studyObj = jReportObj.Value<JObject>("result");
            if (studyObj != null)
            {
                result = new Study(studyObj);
            }
            
            var contentObj = jReportObj.Value<JObject>("content");
            if (contentObj != null)
            {
                content = new CloudReportContent(contentObj);
            }
        }
    }
}
