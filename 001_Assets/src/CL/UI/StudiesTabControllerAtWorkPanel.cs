/*
 * Drives the work panel's study tab: the group list holds the user's own studies first, then the
 * free DLC, then seven review groups for moderators only. Opening a group calls
 * BuildUnitsOfGroupList. For own studies and DLC repositories it fills the entries at once, but
 * for moderator groups it starts a request to MainStudyRepository and returns an empty list. The
 * request's callback later replaces the unit view's data, but only if the same group is still
 * open, so a slow reply never overwrites a group opened after it. Awake keeps one static instance
 * and builds the own-studies group once after the base setup.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class StudiesTabControllerAtWorkPanel : StudiesTabController<TabGroupData, StudyGroupGUI, StudyClickableGroupsListView>
    {
        public static StudiesTabControllerAtWorkPanel Instance { get; private set; }
        
        /// <summary>
        /// Created once in Awake and reused by every BuildGroupList call, so its opened or closed
        /// state carries over between rebuilds.
        /// </summary>
        private TabGroupData authoredGroupData;
        /// <summary>
        /// Filled at most once by TryInitModeratorGroups, then appended as is on every rebuild.
        /// </summary>
        private List<TabGroupData> _moderatorGroups = new List<TabGroupData>();

        private const int START_OF_LIST_INDEX = 0;
        /// <summary>
        /// Used as both the ID and the label of the free DLC group.
        /// </summary>
        private const string FREE_DLC_ID = "free_ncl";
        
        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                UnityEngine.Debug.LogError("Second instance of StudiesTabControllerAtWorkPanel!");

                // A duplicate replaces the registered instance only when
                // PreloaderContent.outOfAccount is set; otherwise it is destroyed before
                // base.Awake, so it never runs Init.
                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
            }
            
            base.Awake();

            // Must exist before BuildGroupList runs, since that method inserts it into every group
            // list.
            authoredGroupData = new TabGroupData(MY_STUDIES_ID, LanguageControl.languagecontrol.GetbyIndex(MY_STUDIES_LABEL));
        }
        
        protected override List<TabGroupData> BuildGroupList()
        {
            List<TabGroupData> groupData = new List<TabGroupData>();

            groupData.Add(new TabGroupData(FREE_DLC_ID, FREE_DLC_ID));
            
            // Inserting at index 0 puts the own-studies group ahead of the free DLC, so when no
            // remembered group is found, it is the group opened first.
            groupData.Insert(START_OF_LIST_INDEX, authoredGroupData);

            if (NeedModeratorGroups())
            {
                TryInitModeratorGroups();
                groupData.AddRange(_moderatorGroups);
            }
            
            return groupData;
        }
        
        protected override List<StudiesTabEntryData> BuildUnitsOfGroupList()
        {
            List<StudiesTabEntryData> unitsOfGroupData = new List<StudiesTabEntryData>();
            // Captured now so each callback can compare it with the group that is open when the
            // reply arrives; a mismatch drops the reply.
            string requestedGroupId = groupIdOfOpenedGroup;

            if (groupIdOfOpenedGroup == MY_STUDIES_ID)
            {
                unitsOfGroupData = GetMyStudies();
            }
            else if (groupIdOfOpenedGroup == NEW_DLC_STUDIES_ID) {
                // Moderator branches return the empty list right away; the view is filled later by
                // the callback.
                MainStudyRepository.Instance.GetInitialPaidStudies(0, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotNewModeratorStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == UPDATED_DLC_STUDIES_PERSONAL_ID)
            {
                MainStudyRepository.Instance.GetUpdatedPaidStudies(0, true, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPersonalStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == UPDATED_DLC_STUDIES_PUBLISHED_ID)
            {
                MainStudyRepository.Instance.GetUpdatedPaidStudies(0, false, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPublishedStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == ALL_DLC_STUDIES_PERSONAL_ID)
            {
                MainStudyRepository.Instance.GetAllPaidStudies(0, true, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPersonalStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == ALL_DLC_STUDIES_PUBLISHED_ID)
            {
                MainStudyRepository.Instance.GetAllPaidStudies(0, false, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPublishedStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == REVIEWED_DLC_STUDIES_PERSONAL_ID)
            {
                MainStudyRepository.Instance.GetReviewedPaidStudies(0, true, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPersonalStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup == REVIEWED_DLC_STUDIES_PUBLISHED_ID)
            {
                MainStudyRepository.Instance.GetReviewedPaidStudies(0, false, list => { if (groupIdOfOpenedGroup == requestedGroupId) OnGotModeratorPublishedStudiesCallback(list); });
            }
            else if (groupIdOfOpenedGroup != "")
            {
                foreach (var studyData in ClDlcRepositoryContainer.Instance.GetDlcRepository(groupIdOfOpenedGroup).GetStudyList())
                {
                    Study study = studyData.GetStudyWithContentPriority(true);
                    unitsOfGroupData.Add(new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.DLC, study.Tags));
                }
            }

            return unitsOfGroupData;
        }

        /// <summary>
        /// Builds ForModerator entries from the content-priority version of each study, for the
        /// published variants of the updated, all and reviewed groups.
        /// </summary>
        private void OnGotModeratorPublishedStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> datas = new List<StudiesTabEntryData>();
            
            foreach (var studyData in studyResponseDatas)
            {
                Study study = studyData.GetStudyWithContentPriority(false);
                datas.Add(new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.ForModerator, study.Tags));
            }

            unitsOfGroupActiveView.DataElements = datas;
        }
        
        /// <summary>
        /// Builds NewForModerator entries from the draft-priority version of each study, for the
        /// new DLC studies group.
        /// </summary>
        private void OnGotNewModeratorStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> datas = new List<StudiesTabEntryData>();
            
            foreach (var studyData in studyResponseDatas)
            {
                Study study = studyData.GetStudyWithDraftPriority(false);
                datas.Add(new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.NewForModerator, study.Tags));
            }

            unitsOfGroupActiveView.DataElements = datas;
        }
        
        /// <summary>
        /// Builds ForModerator entries from the draft-priority version and passes the extra true
        /// flag, for the personal variants of the updated, all and reviewed groups.
        /// </summary>
        private void OnGotModeratorPersonalStudiesCallback(List<StudyResponseData> studyResponseDatas)
        {
            List<StudiesTabEntryData> datas = new List<StudiesTabEntryData>();
            
            foreach (var studyData in studyResponseDatas)
            {
                Study study = studyData.GetStudyWithDraftPriority(false);
                datas.Add(new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.ForModerator, study.Tags, true));
            }

            unitsOfGroupActiveView.DataElements = datas;
        }

        private bool NeedModeratorGroups()
        {
            return Authorization.OfflineLicenseController.IsUserModerator;
        }

        /// <summary>
        /// Returns early once filled, so labels are looked up only the first time; the order here
        /// is the order the groups appear after the free DLC.
        /// </summary>
        private void TryInitModeratorGroups()
        {
            if (_moderatorGroups.Count > 0)
            {
                return;
            }
            
            _moderatorGroups.Add(new TabGroupData(NEW_DLC_STUDIES_ID, LanguageControl.languagecontrol.GetbyIndex(NEW_DLC_STUDIES_LABEL)));
            _moderatorGroups.Add(new TabGroupData(UPDATED_DLC_STUDIES_PERSONAL_ID, LanguageControl.languagecontrol.GetbyIndex(UPDATED_DLC_STUDIES_PERSONAL_LABEL)));
            _moderatorGroups.Add(new TabGroupData(UPDATED_DLC_STUDIES_PUBLISHED_ID, LanguageControl.languagecontrol.GetbyIndex(UPDATED_DLC_STUDIES_PUBLISHED_LABEL)));
            _moderatorGroups.Add(new TabGroupData(REVIEWED_DLC_STUDIES_PERSONAL_ID, LanguageControl.languagecontrol.GetbyIndex(REVIEWED_DLC_STUDIES_PERSONAL_LABEL)));
            _moderatorGroups.Add(new TabGroupData(REVIEWED_DLC_STUDIES_PUBLISHED_ID, LanguageControl.languagecontrol.GetbyIndex(REVIEWED_DLC_STUDIES_PUBLISHED_LABEL)));
            _moderatorGroups.Add(new TabGroupData(ALL_DLC_STUDIES_PERSONAL_ID, LanguageControl.languagecontrol.GetbyIndex(ALL_DLC_STUDIES_PERSONAL_LABEL)));
            _moderatorGroups.Add(new TabGroupData(ALL_DLC_STUDIES_PUBLISHED_ID, LanguageControl.languagecontrol.GetbyIndex(ALL_DLC_STUDIES_PUBLISHED_LABEL)));
        }
    }
}
