/*
 * Builds the tests data for a run in the same way as the facts helper. For each logged-in product
 * it fetches the tests JSON through StatisticsForTest and skips responses that CheckData rejects.
 * The items are merged with Union, then the result is parsed, saved through
 * JSONRepository.Instance to jsonPath and flagged as updated. Reading and writing both use Unity's
 * JsonUtility.
 */
using UnityEngine;
using Assets.Scripts.Home_edition.StatisticsServer;
using Assets.Scripts.Obolochka.GameStage.Controllers;
using Assets.Scripts.Tests;
using System.Linq;

namespace Assets.Scripts.Tests
{
    public class TestsRepositoryForTest : TestsRepository
    {
        public void Init()
        {
            Instance = this;
        }

        public int DownloadForTest(string jsonPath)
        {
            var всеПродукты = Authorization.AuthorizationController.Instance.AllLoggedInProducts.ToArray();
            var testsObject = new TestsObject(){items = new System.Collections.Generic.List<TestData>()};
            var countProducts = всеПродукты.Length;
            for (int i = 0; i < всеПродукты.Length; i++)
            {
				string totalString = StatisticsForTest.statisticsForTest.SendGet( Url +  всеПродукты[i] );

                if (CheckData(totalString) == false)
                {
                    // countProducts ends up as the number of products whose response passed
                    // CheckData.
                    countProducts--;
                    continue;
                }

                var productTests = JsonUtility.FromJson<TestsObject>(totalString);
                testsObject.items = testsObject.items.Union(productTests.items).ToList();
            }

            var newTests = JsonUtility.ToJson(testsObject);

            Parse(newTests);
            JSONRepository.Instance.Save(Json, jsonPath, TextAsset);
            IsUpdated = true;
            return testsObject.items.Count;
        }
    }
}
