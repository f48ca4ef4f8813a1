/*
 * Parses the server reply for a report list. value, details and delay are copied as given, and
 * data is parsed only when value is "ok", otherwise it is left null.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Assets.Scripts.CL
{
    public class GetReportsResponse : BaseResponse
    {
        public ReportResponseData[] data;


        public GetReportsResponse(JObject jResponseObj) : base()
        {
            value = jResponseObj.Value<string>("value");
            details = jResponseObj.Value<string>("details");
            delay = jResponseObj.Value<int>("delay");

            data = (value == "ok") ? ParseResults(jResponseObj.Value<JArray>("data")) : null;
        }

        public GetReportsResponse()
        {
        }

        /// <summary>
        /// Each array element becomes one ReportResponseData in order; an "ok" reply with no "data"
        /// array makes Select throw.
        /// </summary>
        private ReportResponseData[] ParseResults(JArray jReportsArray)
        {
            return jReportsArray.Select(jResult => new ReportResponseData(jResult)).ToArray();
        }
    }
}
