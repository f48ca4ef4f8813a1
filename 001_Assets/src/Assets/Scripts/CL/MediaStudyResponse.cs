/*
 * Wraps a server reply about a media study by reading the status, details and delay fields, and
 * builds the payload only when the status is "ok", leaving it null otherwise.
 */
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.CL
{
    public class MediaStudyResponse : BaseResponse
    {
        internal MediaStudyResponseData data;
        public MediaStudyResponseData Data => data;

        public MediaStudyResponse(JObject jResponceObj)
        {
            value = jResponceObj.Value<string>("value");
            details = jResponceObj.Value<string>("details");
            delay = jResponceObj.Value<int>("delay");
            data = (value == "ok" ? new MediaStudyResponseData(jResponceObj.Value<JToken>("data")) : null);
        }

        public MediaStudyResponse() {}
    }
}
