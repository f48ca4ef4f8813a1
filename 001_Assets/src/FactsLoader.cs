/*
 * Fetches facts for the given ids through a tag-filtered PUT request and stores them in the
 * repository. The raw reply is parsed as a JSON list of facts and wrapped as a successful response
 * before the callbacks run.
 */
using static Statistics;
using UnityEngine;

public class FactsLoader : ContentLoader<FactsLoader, FactsController>
{
    protected override string PutURL { get => "/game/course/knowledge/facts/search"; }

    protected override void SendRequest(string[] ids)
    {
        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<System.Collections.Generic.List<Fact>>>(
            new ApiCall<BaseResponse<System.Collections.Generic.List<Fact>>>(
                PutURL,
                HttpMethod.PUT,
                JsonUtility.ToJson(new GetContentRequest(new[] { GetContentRequestOptions.GetOnlyTags(ids) })),
                (resp) =>
                {
                    // On success, the loading indicator is turned off, each returned fact is
                    // added, and then onSuccessLoad is signalled.
                    LoadingProgress.isOn = false;
                    foreach (Fact fact in resp.data)
                        repository.AddUnknownFactFromServer(fact);
                    onSuccessLoad.Invoke();
                },
                delegate (BaseResponse<System.Collections.Generic.List<Fact>> _,
          ResponseParser.BadResponseStatus _)
                {
                    // On a bad status only the indicator is cleared. Nothing is stored and
                    // onSuccessLoad is not invoked.
                    LoadingProgress.isOn = false;
                }
            ), (resp) => BaseResponse<System.Collections.Generic.List<Fact>>.WrapOk(JsonUtilityWrapper.GetJsonList<Fact>(resp))
        );
    }
}
