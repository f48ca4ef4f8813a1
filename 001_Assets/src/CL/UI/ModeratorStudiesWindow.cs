/*
 * Shows a browser of study folders and their studies. The authored folder always comes first, and
 * seven moderator folders follow when the user is a moderator. Opening a folder marks it opened,
 * clears and disables the search, then fetches its studies. Authored studies and DLC repositories
 * by id are read at once; the other folders use repository callbacks that drop stale replies.
 * Every source ends in CacheAndFilterStudiesData, which stores the unfiltered entries, re-enables
 * search and pushes the search-filtered list to the studies view. openedFolderData and
 * cachedOpenedFolderContent carry state between these steps, and Awake must build the folder list
 * before the first OpenFolder.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.UI.Tabs;
using UnityEngine;
using UnityEngine.Assertions;
using Assets.Scripts.CL.UI;
using Authorization;
using CL.UI;

namespace CL.UI
{
    public class ModeratorStudiesWindow : MonoBehaviour
    {
        [SerializeField]
        private StudyClickableGroupsListView studyFoldersView;
        [SerializeField]
        private StudiesTabEntryClickableListView studiesView;
        [SerializeField]
        private SearchStudiesFilter searchStudiesFilter;
        /// <summary>
        /// Shown whenever the list handed to the studies view is empty, whether the folder has no
        /// studies or the search matched none.
        /// </summary>
        [SerializeField]
        protected GameObject emptySearchMsg;

        /// <summary>
        /// Built once, on first need, and then kept; its order is the order of the moderator
        /// folders under the authored folder.
        /// </summary>
        private List<TabGroupData> moderatorGroups = new List<TabGroupData>();
        /// <summary>
        /// The flag is false until the first OpenFolder call, so the first opening has no previous
        /// folder to close; after that it stays true.
        /// </summary>
        private (bool, TabGroupData) openedFolderData;
        /// <summary>
        /// Unfiltered entries of the opened folder; every search filters from this list, not from
        /// what is currently shown.
        /// </summary>
        private List<StudiesTabEntryData> cachedOpenedFolderContent = new List<StudiesTabEntryData>();

        /// <summary>
        /// Created in Awake before the folder list is built, and always placed as the first folder.
        /// </summary>
        private TabGroupData authoredGroupData;
        /// <summary>
        /// Zero serves both as the insert position of the authored folder and as the start index
        /// sent with each repository request.
        /// </summary>
        private const int START_OF_LIST_INDEX = 0;
        private bool isDownloadingContent;

        /// <summary>
        /// Each LABEL constant is a language key resolved through GetbyIndex, and each ID constant
        /// is matched in the switch of UpdateContentOfOpenedFolder, so an ID must stay equal in
        /// both places.
        /// </summary>
        private const string MY_STUDIES_LABEL = "interface_label_1186";
        private const string MY_STUDIES_ID = "MY_STUDIES";
        private const string NEW_DLC_STUDIES_LABEL = "interface_label_1187";
        private const string NEW_DLC_STUDIES_ID = "NEW_DLC_STUDIES";
        private const string UPDATED_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1188";
        private const string UPDATED_DLC_STUDIES_PERSONAL_ID = "UPDATED_DLC_STUDIES_PERSONAL";
        private const string UPDATED_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1298";
        private const string UPDATED_DLC_STUDIES_PUBLISHED_ID = "UPDATED_DLC_STUDIES_PUBLISHED";
        private const string REVIEWED_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1189";
        private const string REVIEWED_DLC_STUDIES_PERSONAL_ID = "REVIEWED_DLC_STUDIES_PERSONAL";
        private const string REVIEWED_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1299";
        private const string REVIEWED_DLC_STUDIES_PUBLISHED_ID = "REVIEWED_DLC_STUDIES_PUBLISHED";
        private const string ALL_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1190";
        private const string ALL_DLC_STUDIES_PERSONAL_ID = "ALL_DLC_STUDIES_PERSONAL";
        private const string ALL_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1300";
        private const string ALL_DLC_STUDIES_PUBLISHED_ID = "ALL_DLC_STUDIES_PUBLISHED";

        public static ModeratorStudiesWindow Instance { get; private set; }

        protected void Awake()
        {
            // Only the object that becomes the instance builds folders; a second copy skips setup.
            // authoredGroupData must exist before BuildStudyFoldersList inserts it and OpenFolder
            // opens it.
            if (SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance))
            {
                authoredGroupData = new TabGroupData(MY_STUDIES_ID,
                    LanguageControl.languagecontrol.GetbyIndex(MY_STUDIES_LABEL));
                BuildStudyFoldersList();
                OpenFolder(authoredGroupData);
            }
        }

        /// <summary>
        /// Открывает определенную папку с юнитами из меню
        /// </summary>
        public void OpenFolder(TabGroupData newFolderData)
        {
            // The previous folder's look is reset first; opening the same folder again closes it,
            // reopens it and reloads its content.
            if (openedFolderData.Item1)
            {
                openedFolderData.Item2.SetClosedState();
            }

            openedFolderData = (true, newFolderData);
            openedFolderData.Item2.SetOpenedState();
            // Refreshes the folder list so the closed and opened states set above become visible.
            studyFoldersView.UpdateView();

            UpdateContentOfOpenedFolder();
        }

        private void UpdateStudiesView(List<StudiesTabEntryData> unitsDatas)
        {
            emptySearchMsg.SetActive(unitsDatas.Count == 0);
            studiesView.DataElements = unitsDatas;
        }

        private void BuildStudyFoldersList()
        {
            List<TabGroupData> tabGroupDatas = new List<TabGroupData>();
            // Inserting at index zero into the empty list puts the authored folder first, and
            // moderator folders follow: a non-moderator sees one folder, a moderator eight.
            tabGroupDatas.Insert(START_OF_LIST_INDEX, authoredGroupData);

            if (NeedModeratorGroups())
            {
                TryInitModeratorGroups();
                tabGroupDatas.AddRange(moderatorGroups);
            }

            studyFoldersView.DataElements = tabGroupDatas;
        }

        private bool NeedModeratorGroups()
        {
            // Read at call time; BuildStudyFoldersList, its only caller, runs from Awake, so a
            // later change of the flag adds or removes no folders here.
            return OfflineLicenseController.IsUserModerator;
        }

        private void TryInitModeratorGroups()
        {
            // This guard keeps repeated calls from adding the seven moderator folders twice.
            if (moderatorGroups.Count > 0)
            {
                return;
            }
            moderatorGroups.Add(new TabGroupData(NEW_DLC_STUDIES_ID,
                LanguageControl.languagecontrol.GetbyIndex(NEW_DLC_STUDIES_LABEL)));
            moderatorGroups.Add(new TabGroupData(UPDATED_DLC_STUDIES_PERSONAL_ID,
                LanguageControl.languagecontrol.GetbyIndex(UPDATED_DLC_STUDIES_PERSONAL_LABEL)));
            moderatorGroups.Add(new TabGroupData(UPDATED_DLC_STUDIES_PUBLISHED_ID,
                LanguageControl.languagecontrol.GetbyIndex(UPDATED_DLC_STUDIES_PUBLISHED_LABEL)));
            moderatorGroups.Add(new TabGroupData(REVIEWED_DLC_STUDIES_PERSONAL_ID,
                LanguageControl.languagecontrol.GetbyIndex(REVIEWED_DLC_STUDIES_PERSONAL_LABEL)));
            moderatorGroups.Add(new TabGroupData(REVIEWED_DLC_STUDIES_PUBLISHED_ID,
                LanguageControl.languagecontrol.GetbyIndex(REVIEWED_DLC_STUDIES_PUBLISHED_LABEL)));
            moderatorGroups.Add(new TabGroupData(ALL_DLC_STUDIES_PERSONAL_ID,
                LanguageControl.languagecontrol.GetbyIndex(ALL_DLC_STUDIES_PERSONAL_LABEL)));
            moderatorGroups.Add(new TabGroupData(ALL_DLC_STUDIES_PUBLISHED_ID,
                LanguageControl.languagecontrol.GetbyIndex(ALL_DLC_STUDIES_PUBLISHED_LABEL)));
        }

        /// <summary>
        /// Обновляет содержимое открытой папки 
        /// </summary>
        private void UpdateContentOfOpenedFolder()
        {
            // Clearing and disabling the search first keeps an old query from filtering the new
            // folder and blocks typing until data arrives; CacheAndFilterStudiesData enables the
            // field again.
            searchStudiesFilter.Reset();
            searchStudiesFilter.DisableField();

            // Stays empty when no folder is opened; the empty-string case below then sends no
            // request and leaves the search disabled.
            string openedFolderId = string.Empty;
            if (openedFolderData.Item1)
            {
                openedFolderId = openedFolderData.Item2.Id;
            }

            // A late callback of a folder that is no longer opened is dropped.
            System.Action<List<StudyResponseData>> IfFolderStillOpened(System.Action<List<StudyResponseData>> callback)
            {
                // The id is captured when the request is sent and compared when the reply comes.
                // Example: open the new-studies folder, then My Studies before it replies; the
                // reply sees MY_STUDIES_ID against NEW_DLC_STUDIES_ID and is dropped, so it can't
                // replace the My Studies cache. Two requests for the same folder both pass, and
                // the last reply to arrive wins.
                return datas =>
                {
                    if (openedFolderData.Item2.Id == openedFolderId)
                    {
                        callback(datas);
                    }
                };
            }

            List<StudiesTabEntryData> unitsDatas = new List<StudiesTabEntryData>();
            switch (openedFolderId)
            {
                // My Studies is filled directly from AuthoredStudiesController, without a
                // callback.
                case MY_STUDIES_ID:
                    CacheAndFilterStudiesData(AuthoredStudiesController.Instance.GetMyStudies());
                    break;
                case NEW_DLC_STUDIES_ID:
                    MainStudyRepository.Instance.GetInitialPaidStudies(START_OF_LIST_INDEX,
                        IfFolderStillOpened(OnGotNewModeratorStudiesCallback));
                    break;
                case UPDATED_DLC_STUDIES_PERSONAL_ID:
                    // For these requests, personal folders pass true and published folders pass
                    // false as the second argument, and each routes to its matching callback.
                    MainStudyRepository.Instance.GetUpdatedPaidStudies(START_OF_LIST_INDEX, true,
                        IfFolderStillOpened(OnGotModeratorPersonalStudiesCallback));
                    break;
                case UPDATED_DLC_STUDIES_PUBLISHED_ID:
                    MainStudyRepository.Instance.GetUpdatedPaidStudies(START_OF_LIST_INDEX, false,
                        IfFolderStillOpened(OnGotModeratorPublishedStudiesCallback));
                    break;
                case ALL_DLC_STUDIES_PERSONAL_ID:
                    MainStudyRepository.Instance.GetAllPaidStudies(START_OF_LIST_INDEX, true,
                        IfFolderStillOpened(OnGotModeratorPersonalStudiesCallback));
                    break;
                case ALL_DLC_STUDIES_PUBLISHED_ID:
                    MainStudyRepository.Instance.GetAllPaidStudies(START_OF_LIST_INDEX, false,
                        IfFolderStillOpened(OnGotModeratorPublishedStudiesCallback));
                    break;
                case REVIEWED_DLC_STUDIES_PERSONAL_ID:
                    MainStudyRepository.Instance.GetReviewedPaidStudies(START_OF_LIST_INDEX, true,
                        IfFolderStillOpened(OnGotModeratorPersonalStudiesCallback));
                    break;
                case REVIEWED_DLC_STUDIES_PUBLISHED_ID:
                    MainStudyRepository.Instance.GetReviewedPaidStudies(START_OF_LIST_INDEX, false,
                        IfFolderStillOpened(OnGotModeratorPublishedStudiesCallback));
                    break;
                case "":
                    break;
                // Any other id is taken as a DLC repository id; entries use content priority, the
                // DLC tab type and a false final flag.
                default:
                    List<StudyResponseData> studyResponseDatas = ClDlcRepositoryContainer.Instance
                        .GetDlcRepository(openedFolderId).GetStudyList();
                    foreach (StudyResponseData data in studyResponseDatas)
                    {
                        Study study = data.GetStudyWithContentPriority(true);
                        unitsDatas.Add(new StudiesTabEntryData(study.Label, study.ID, data.author,
                            StudiesTabEntryData.StudyTabType.DLC, study.Tags, false));
                    }
                    CacheAndFilterStudiesData(unitsDatas);
                    break;
            }
        }

        /// <summary>
        /// Published folders use content priority and a false final flag, while the personal
        /// callback uses draft priority and true.
        /// </summary>
        private void OnGotModeratorPublishedStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> unitsDatas = new List<StudiesTabEntryData>();
            foreach (StudyResponseData data in studyResponseDatas)
            {
                Study study = data.GetStudyWithContentPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(study.Label, study.ID, data.author,
                    StudiesTabEntryData.StudyTabType.ForModerator, study.Tags, false));
            }
            CacheAndFilterStudiesData(unitsDatas);
        }

        /// <summary>
        /// New studies use draft priority and the NewForModerator tab type.
        /// </summary>
        private void OnGotNewModeratorStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> unitsDatas = new List<StudiesTabEntryData>();
            foreach (StudyResponseData data in studyResponseDatas)
            {
                Study study = data.GetStudyWithDraftPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(study.Label, study.ID, data.author,
                    StudiesTabEntryData.StudyTabType.NewForModerator, study.Tags, false));
            }
            CacheAndFilterStudiesData(unitsDatas);
        }

        private void OnGotModeratorPersonalStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> unitsDatas = new List<StudiesTabEntryData>();
            foreach (StudyResponseData data in studyResponseDatas)
            {
                // A NullReferenceException from one entry is logged and that entry is skipped, so
                // the rest of the list still shows; the other callbacks have no such guard.
                try
                {
                    Study study = data.GetStudyWithDraftPriority(false);
                    unitsDatas.Add(new StudiesTabEntryData(study.Label, study.ID, data.author,
                        StudiesTabEntryData.StudyTabType.ForModerator, study.Tags, true));
                }
                catch (System.NullReferenceException e)
                {
                    Debug.LogError(e);
                }
            }
            CacheAndFilterStudiesData(unitsDatas);
        }

        private void CacheAndFilterStudiesData(List<StudiesTabEntryData> unitsDatas)
        {
            // Caching comes first because the filter below reads the cache, and the search field
            // is enabled only once the data is in.
            CacheOpenedFolderData(unitsDatas);
            searchStudiesFilter.EnableField();
            FilterOpenedFolderContentBySearch();
        }

        /// <summary>
        /// Кеширует данные папки для взаимодействия с ними при поиске
        /// </summary>
        private void CacheOpenedFolderData(List<StudiesTabEntryData> unitsDatas)
        {
            // Stores the list reference itself; the entries aren't copied, so the caller's list
            // becomes the cache.
            cachedOpenedFolderContent = unitsDatas;
        }

        public void FilterOpenedFolderContentBySearch()
        {
            // Always filters the full cache, so widening a query brings back entries that a
            // narrower one hid.
            List<StudiesTabEntryData> filteredStudiesEntries = 
                searchStudiesFilter.GetDataFilteredBySearch(cachedOpenedFolderContent);
            UpdateStudiesView(filteredStudiesEntries);
        }
    }
}
