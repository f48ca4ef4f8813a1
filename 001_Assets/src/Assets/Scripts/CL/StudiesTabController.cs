/*
 * Base for study tab controllers that turns study repositories into StudiesTabEntryData rows for
 * the opened group. When the opened group id is MY_STUDIES, rows come from the main study
 * repository, tagged Authored and built from each study's draft-priority version. Any other group
 * id is used as a DLC repository key, and those studies use their content-priority version and are
 * tagged DLC. GetAllStudies joins both sources with authored studies first. Each id constant is
 * paired with a label key.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.UI;

namespace Assets.Scripts.CL
{
    public abstract class StudiesTabController<GD, GM, T> : TabControllerGroupAndUnitView<GD, GM,
        StudiesTabEntryData, StudyUnitGUI, T, StudiesTabEntryClickableListView>
        where GD : TabGroupData
        where GM : TabGroupGUI<GD>
        where T : TabClickableGroupsListView<GD, GM>
    {
        protected  const string MY_STUDIES_LABEL = "interface_label_1186";
        protected  const string MY_STUDIES_ID = "MY_STUDIES";
        protected const string NEW_DLC_STUDIES_LABEL = "interface_label_1187"; 
        protected const string NEW_DLC_STUDIES_ID = "NEW_DLC_STUDIES";
        protected const string UPDATED_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1188";
        protected const string UPDATED_DLC_STUDIES_PERSONAL_ID = "UPDATED_DLC_STUDIES_PERSONAL";
        protected const string UPDATED_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1298";
        protected const string UPDATED_DLC_STUDIES_PUBLISHED_ID = "UPDATED_DLC_STUDIES_PUBLISHED";
        protected const string REVIEWED_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1189";
        protected const string REVIEWED_DLC_STUDIES_PERSONAL_ID = "REVIEWED_DLC_STUDIES_PERSONAL";
        protected const string REVIEWED_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1299";
        protected const string REVIEWED_DLC_STUDIES_PUBLISHED_ID = "REVIEWED_DLC_STUDIES_PUBLISHED";
        protected const string ALL_DLC_STUDIES_PERSONAL_LABEL = "interface_label_1190";
        protected const string ALL_DLC_STUDIES_PERSONAL_ID = "ALL_DLC_STUDIES_PERSONAL";
        protected const string ALL_DLC_STUDIES_PUBLISHED_LABEL = "newcl_label_1300";
        protected const string ALL_DLC_STUDIES_PUBLISHED_ID = "ALL_DLC_STUDIES_PUBLISHED";

        protected override List<StudiesTabEntryData> BuildUnitsOfGroupList()
        {
            var unitsDatas = new List<StudiesTabEntryData>();
            // Group ids are compared as plain strings; any id other than MY_STUDIES is passed
            // unchanged to GetDlcRepository.
            if (groupIdOfOpenedGroup == MY_STUDIES_ID)
            {
                unitsDatas = GetMyStudies();
            }
            else
            {
                GetStudiesForDLC(unitsDatas);
            }

            return unitsDatas;
        }

        /// <summary>
        /// Virtual, so derived controllers can change how DLC rows are gathered. It appends to the
        /// caller's list instead of returning a new one.
        /// </summary>
        protected virtual void GetStudiesForDLC(List<StudiesTabEntryData> unitsDatas)
        {
            foreach (var study  in ClDlcRepositoryContainer.Instance.GetDlcRepository(groupIdOfOpenedGroup).GetStudyList())
            {
                // Label, id and tags come from the content-priority version, while the author
                // comes from the outer study entry.
                var aloneStudy = study.GetStudyWithContentPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(aloneStudy.Label,
                    aloneStudy.ID, study.author, StudiesTabEntryData.StudyTabType.DLC, aloneStudy.Tags));
            }
        }

        /// <summary>
        /// Builds a new list on every call, one row per main-repository study, with author taken
        /// from the outer entry and the rest from the draft-priority version.
        /// </summary>
        public List<StudiesTabEntryData> GetMyStudies()
        {
            var unitsDatas = new List<StudiesTabEntryData>();
            foreach (var study  in MainStudyRepository.Instance.GetStudyList())
            {
                Study aloneStudy = study.GetStudyWithDraftPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(aloneStudy.Label, aloneStudy.ID,
                    study.author, StudiesTabEntryData.StudyTabType.Authored, aloneStudy.Tags));
            }

            return unitsDatas;
        }
        
        /// <summary>
        /// Produces the same rows as GetMyStudies, followed by one DLC row for each study across
        /// all DLCs. Nothing is deduplicated, so a study present in both sources appears twice,
        /// once per type.
        /// </summary>
        public List<StudiesTabEntryData> GetAllStudies()
        {
            var unitsDatas = new List<StudiesTabEntryData>();
            foreach (var study  in MainStudyRepository.Instance.GetStudyList())
            {
                Study aloneStudy = study.GetStudyWithDraftPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(aloneStudy.Label, aloneStudy.ID,
                    study.author, StudiesTabEntryData.StudyTabType.Authored, aloneStudy.Tags));
            }
            
            foreach (var study  in ClDlcRepositoryContainer.Instance.GetStudiesOfAllDlcs())
            {
                var aloneStudy = study.GetStudyWithContentPriority(false);
                unitsDatas.Add(new StudiesTabEntryData(aloneStudy.Label,
                    aloneStudy.ID, study.author, StudiesTabEntryData.StudyTabType.DLC, aloneStudy.Tags));
            }

            return unitsDatas;
        }
    }
}
