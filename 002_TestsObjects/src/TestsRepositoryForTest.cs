/*
 * Replaces the TestsRepository singleton with a version whose test list is built from server data
 * and then given artificial version bumps. DownloadForTest merges each logged-in product's items,
 * bumps versions either for random tests or for tests using given pictures, records the pre-bump
 * versions keyed by PNG image name, and saves the result to jsonPath. RollBackUpdated writes those
 * recorded versions back and saves to the same path, so DownloadForTest must run first to set it.
 */
using Authorization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TestsObjects
{
    public class TestsRepositoryForTest : TestsRepository
    {
        /// <summary>
        /// Persists across calls, so repeated downloads are merged into it rather than replacing
        /// it.
        /// </summary>
        TestsObject tests = new TestsObject() { items = new List<TestData>() };

        string path;

        public void Init()
        {
            TestsRepository.Instance = this;
        }

        public Dictionary<string, int> DownloadForTest(string jsonPath, int fakeCount = 0, string[] picsForUpdate = null)
        {
            path = jsonPath;

            Dictionary<string, int> updated = new Dictionary<string, int>();

            var products = AuthorizationController.Instance.AllLoggedInProducts.ToArray();
            var productsCount = products.Length;

            //overwrite
            for (int i = 0; i < products.Length; i++) {
                string productJson = StatisticsForTest.statisticsForTest.SendGet(Url + products[i]);
                // Products whose response fails CheckData, such as SendGet's failure JSON,
                // contribute no items.
                if (!CheckData(productJson)) {
                    productsCount--;
                    continue;
                }
                tests.items = tests.items.Union(JsonUtility.FromJson<TestsObject>(productJson).items).ToList();
            }

            //fake update
            foreach (var _ in Enumerable.Range(0, fakeCount)) {
                var test = tests.items.GetRandomElement();
                foreach (var image in test.Images) {
                    updated[PictureRepository.ChangeExtensionToPNG(image)] = test.version;
                }
                test.version++;
            }

            //update-target
            if (picsForUpdate != null) {
                foreach (var pic in picsForUpdate) {
                    // Target pictures are compared in SVG form against Images, while the recorded
                    // keys use PNG form.
                    foreach (var test in tests.items.Where(item => item.Images.Contains(PictureRepository.ChangeExtensionToSVG(pic)))) {
                        foreach (var image in test.Images) {
                            updated[PictureRepository.ChangeExtensionToPNG(image)] = test.version;
                        }
                        test.version++;
                    }
                }
            }

            SaveJson();

            return updated;
        }

        public void RollBackUpdated(Dictionary<string, int> updated)
        {
            foreach (var image in updated) {
                // Keys are PNG names, so Images are matched in both PNG and SVG form.
                foreach (var test in tests.items.Where(item => item.Images.Contains(image.Key) || item.Images.Contains(PictureRepository.ChangeExtensionToSVG(image.Key)))) {
                    test.version = updated[image.Key];
                }
            }
            SaveJson();
        }

        void SaveJson()
        {
            // Serializes the modified list, feeds it through Parse, then saves the inherited Json.
            Parse(JsonUtility.ToJson(tests));
            JSONRepository.Instance.Save(Json, path, null);
        }
    }
}
