/*
 * Builds the facts data for a run from the server. For each logged-in product it fetches that
 * product's facts JSON and skips any response that CheckData rejects. It then merges the items,
 * parses the merged JSON, saves it through JSONRepository.Instance to jsonPath and marks the
 * controller updated. Init must run first so that Instance refers to this object.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Home_edition.StatisticsServer;
using Assets.Scripts.Obolochka.GameStage.Controllers;
using Assets.Scripts.Facts;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Facts
{
    public class FactsControllerForTest : FactsController
    {
        public void Init()
        {
            Instance = this;
        }

        public int DownloadForTest(string jsonPath)
        {
            var всеПродукты = Authorization.AuthorizationController.Instance.AllLoggedInProducts.ToArray();
            var factsObject = new FactsObject(){items = new List<Fact>()};
            for (int i = 0; i < всеПродукты.Length; i++)
            {
				string totalString = StatisticsForTest.statisticsForTest.SendGet(Url + всеПродукты[i]);

                if (CheckData(totalString) == false)
                {
                    continue;
                }

				var productFacts = JsonConvert.DeserializeObject<FactsObject>(totalString);
                // Union uses Fact's own equality, so an item already gathered from an earlier
                // product is not added twice, and the count can be lower than the sum of the
                // per-product lists.
                factsObject.items = factsObject.items.Union(productFacts.items).ToList();
            }

			var newFacts = JsonConvert.SerializeObject(factsObject);

            Parse(newFacts);
            JSONRepository.Instance.Save(Json, jsonPath, TextAsset);
            IsUpdated = true;
            return factsObject.items.Count;
        }
    }
}
