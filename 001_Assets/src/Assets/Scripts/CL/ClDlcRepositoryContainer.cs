/*
 * Keeps one DlcStudyRepository per DLC ID in the inherited controllers collection and answers
 * lookups across them. Awake runs the singleton check, builds the controllers and registers
 * DownloadControllers with ContentVersionController, so later content downloads pass through this
 * class. A download first asks the StudyContentChecker for resource pairs from the server and
 * starts the inherited controller download only inside that callback. Study searches walk the DLCs
 * in collection order and stop at the first match.
 */
namespace Assets.Scripts.CL
{
    public class ClDlcRepositoryContainer : ControllersContainer<DlcStudyRepository>
    {

        private static string PRODUCT = "cl_school";
        private static string PAID_CONTENT_URL = "/game/studies/paid/content/";
        [UnityEngine.SerializeField] private StudyContentChecker studyContentChecker;
        
        /// <summary>
        /// Joins the two constants, giving "/game/studies/paid/content/cl_school".
        /// </summary>
        public string GetResourcesURL => PAID_CONTENT_URL + PRODUCT;

        
        public static ClDlcRepositoryContainer Instance { get; private set; }

        private void Awake()
        {
            // The first instance wins; a later one is destroyed unless
            // PreloaderContent.outOfAccount is set, in which case it replaces the current instance
            // and sets up its own controllers.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                    return;
                }
                Instance = this;
            }
            SetControllers();
            ContentVersionController.Instance.AddLinkingDownload(DownloadControllers);
        }

        public void ManualAwake()
        {
            // Repeats the whole Awake path, including the singleton check and the download
            // registration.
            this.Awake();
        }

        public override void DownloadControllers()
        {
            studyContentChecker.GetResourcePairsFromServer(() =>
            {
                base.DownloadControllers();
            });
        }

        public void AddOrUpdateStudyInDLC(string dlcID, StudyResponseData study)
        {
            // Indexes by DLC ID directly, so the ID must already be present; ContainsDLC can check
            // first.
            controllers[dlcID].AddOrUpdateStudy(study, false);
        }
        public void AddOrUpdateStudyInDLC(string dlcID, Study study)
        {
            controllers[dlcID].AddOrUpdateStudy(study, false, dlcID);
        }

        #region GET / SET
        public DlcStudyRepository GetDlcRepository(string dlcID)
        {
            return controllers[dlcID];
        }

        public System.Collections.Generic.List<string> GetDlcRepositoriesIds()
        {
            var keyList = new System.Collections.Generic.List<string>();
            foreach (var item in controllers)
            {
                keyList.Add(item.Key);
            }
            return keyList;
        }

        public System.Collections.Generic.List<StudyResponseData> GetStudiesOfAllDlcs()
        {
            System.Collections.Generic.List<StudyResponseData> studyDatas = new System.Collections.Generic.List<StudyResponseData>();
            foreach (var itemDlcs in controllers.Values)
            {
                studyDatas.AddRange(itemDlcs.GetStudyList());
            }
            return studyDatas;
        }

        public System.Collections.Generic.List<StudyResponseData> GetStudiesOfDLC(string dlcId) 
        {
            return controllers[dlcId].GetStudyList();
        }

        public bool ContainsDLC(string dlcID) => controllers.ContainsKey(dlcID);

        public (bool isFound, string id) TryFindStudy(long id)
        {
            foreach (var item in controllers)
            {
                if(item.Value.ContainsStudy(id))
                    return (true, item.Key);
            }
            // A miss returns an empty string as the DLC ID, so callers must test isFound rather
            // than the ID.
            return (false, "");
        }

        public (bool isFound, StudyResponseData study) TryGetStudy(long id)
        {
            foreach (var controller in controllers)
            {
                if (controller.Value.ContainsStudy(id))
                    return (true, controller.Value.StudyById(id));
            }
            return (false, null);
        }

        public bool IsStudyContentCheckerEqualsTo(StudyContentChecker studyContentChecker)
        {
            // Calls Equals on the argument, so passing null throws a NullReferenceException.
            return studyContentChecker.Equals(this.studyContentChecker);
        }
        #endregion
    }
}
