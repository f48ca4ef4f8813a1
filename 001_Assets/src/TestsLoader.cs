/*
 * Fetches tests by id from the server and follows the ids nested inside combo and example tests
 * before reporting success. Each returned test is added to the repository. Nested facts that are
 * unknown locally load first through FactsLoader, then unknown nested tests through another
 * LoadFromServerByIDs call. onSuccessLoad runs only when nothing is left, so one load can take
 * several requests.
 */
using System;
using System.Collections.Generic;
using static Statistics;
using UnityEngine;

public class TestsLoader : ContentLoader<TestsLoader, TestsRepository>
{
    [SerializeField] private FactsController factsController;
    [SerializeField] private FactsLoader     factsLoader;

    protected override string PutURL => "/game/course/knowledge/tests/search";

    protected override void SendRequest(string[] ids)
    {
        // Sends a PUT search filtered by the given ids as tags, and parses the JSON list into
        // TestData. On error the loading indicator is only switched off.
        statistics.SendInThreadPoolWithCustomParsing(new ApiCall<BaseResponse<List<TestData>>>(PutURL, HttpMethod.PUT,
            JsonUtility.ToJson(new GetContentRequest(new[] { GetContentRequestOptions.GetOnlyTags(ids) })),
            resp =>
            {
                TryLoadUnknownObjectsFromTestDatas(resp.data);
            }, (_, __) =>
            {
                LoadingProgress.isOn = false;
            }),
            jsonResponse => BaseResponse<List<TestData>>.WrapOk(JsonUtilityWrapper.GetJsonList<TestData>(jsonResponse)));
    }

    private void TryLoadUnknownObjectsFromTestDatas(List<TestData> responseObj)
    {
        List<string> nestedUnknownTests = new List<string>();
        List<string> nestedUnknownFacts = new List<string>();

        foreach (var elem in responseObj)
        {
            LoadingProgress.isOn = false;
            repository.AddUnknownTestFromServer(elem);

            if (elem.TestType == TestData.TestTypes.ComboTest ||
                elem.TestType == TestData.TestTypes.ExampleTest)
            {
                LoadUncknowObjectsFromComboOrExampleTest(elem, ref nestedUnknownTests, ref nestedUnknownFacts);
            }
        }

        // Facts load before nested tests; LoadUnknownFacts continues with the tests afterwards.
        if (nestedUnknownFacts.Count > 0)
        {
            LoadUnknownFacts(nestedUnknownTests, nestedUnknownFacts);
            return;
        }
        
        if (nestedUnknownTests.Count > 0)
        {
            LoadFromServerByIDs(nestedUnknownTests.ToArray(), onSuccessLoad);
            return;
        }


        onSuccessLoad.Invoke();
    }

    /// <summary>
    /// For an example test, the first id is a fact and the rest are tests; for a combo test, every
    /// id is a test. Ids already known, already in the unknown lists, or already queued as facts
    /// are skipped. For example, an example test with ids [f1, t1] queues f1 as a fact and t1 as a
    /// test when neither is known.
    /// </summary>
    private void LoadUncknowObjectsFromComboOrExampleTest
    (TestData test, ref List<string> nestedUnknownTests, ref List<string> nestedUnknownFacts)
    {
        //если есть вложенные айдишники в Tag, то грузим их, т.к. в них могут быть вложенные
        string[] comboExampleIds = test.ComboExampleRequireData();
        for (int i = 0; i < comboExampleIds.Length; i++)
        {
            if (nestedUnknownFacts.Contains(comboExampleIds[i]))
            {
                continue;
            }

            if (i == 0 && test.TestType == TestData.TestTypes.ExampleTest)
            {
                if (factsController.GetFactCardById(comboExampleIds[i]) == null &&
                    factsController.UnknownListFactIndex(comboExampleIds[i]) < 0)
                {
                    nestedUnknownFacts.Add(comboExampleIds[i]);
                }

                continue;
            }
                
            if (repository.GetTestById(comboExampleIds[i]) != null || repository.UnknownListTestIndex(comboExampleIds[i]) >= 0)
            {
                continue;
            }

            nestedUnknownTests.Add(comboExampleIds[i]);
        }
    }

    private void LoadUnknownFacts(List<string> nestedUnknownTests, List<string> nestedUnknownFacts)
    {
        factsLoader.LoadFromServerByIDs(nestedUnknownFacts.ToArray(), () =>
        {
            // Runs after the facts arrive. It loads the remaining nested tests, or reports success
            // when there are none.
            if (nestedUnknownTests.Count > 0)
            {
                LoadFromServerByIDs(nestedUnknownTests.ToArray(), onSuccessLoad);
                return;
            }

            onSuccessLoad.Invoke();
        });
    }
}
