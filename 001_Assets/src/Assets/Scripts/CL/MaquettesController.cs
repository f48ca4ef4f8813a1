/*
 * Drives the maquette browser: a list of three fixed folders, and a list of the maquettes in the
 * opened folder narrowed by search. Awake registers the singleton and builds the folders; Start
 * then opens the first folder and hands the content refresh to the OnEnableEventInvoker. Opening a
 * folder closes the previous one, marks the new one as open, refreshes the folder view and
 * rebuilds the maquette list. SetMaquette loads a maquette, chosen by its index in the
 * repository's study list, into the canvas in demo mode.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CL.Maquettes;
using Assets.Scripts.CL.UI;
using CL.UI.ListView;
using CL.UI.StudiesViews;

namespace Assets.Scripts.CL {
    public class MaquettesController : MonoBehaviour
    {
        [SerializeField]
        private MaquetteFoldersListView maquettesFoldersView;
        [SerializeField]
        private MaquettesListView maquettesView;
        [SerializeField]
        private OnEnableEventInvoker onEnableEventInvoker;
        [SerializeField] 
        private SearchStudiesFilter searchStudiesFilter;

        /// <summary>
        /// Item1 stays false until the first OpenFolder, which tells OpenFolder there is no earlier
        /// folder to close.
        /// </summary>
        private (bool, TabGroupData) openedFolderData;

        /// <summary>
        /// These IDs are used by SetMaquette as indexes into the repository's study list.
        /// </summary>
        public const int DEFAULT_MAQUETTE_ID = 0;
        public const int TWO_GRAPHS_MAQUETTE_ID = 1;
        
        /// <summary>
        /// Folder IDs that UpdateContentOfOpenedFolder switches on; the text shown comes from the
        /// label keys below.
        /// </summary>
        private const string BUILTIN_MAQUETTES_ID = "BUILTIN_MAQUETTES_ID";
        private const string AUTHORED_MAQUETTES_ID = "AUTHORED_MAQUETTES_ID";
        private const string ALL_MAQUETTES_ID = "ALL_MAQUETTES_ID";
        
        private const string BUILTIN_MAQUETTES_FOLDER_LABEL = "newcl_label_1484";
        private const string AUTHORED_MAQUETTES_FOLDER_LABEL = "newcl_label_1485";
        private const string ALL_MAQUETTES_FOLDER_LABEL = "interface_label_397";

        public static MaquettesController Instance { get; private set; }

        private void Awake() {
            if (SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance)) {
                // Folders are built only when this object became the instance, so a rejected
                // duplicate leaves the view alone.
                BuildStudyFoldersList();
            }
        }

        private void Start()
        {
            // Index 0 is the "all" folder because BuildStudyFoldersList adds it first; this relies
            // on Awake having filled the list.
            OpenFolder(maquettesFoldersView.DataElements[0]);
            onEnableEventInvoker.Init(UpdateContentOfOpenedFolder);
        }

        private void BuildStudyFoldersList()
        {
            var newFolders = new List<TabGroupData>();
            // The order of adding sets each folder's index in the view: all, then built-in, then
            // authored.
            newFolders.Add(new TabGroupData(ALL_MAQUETTES_ID, LanguageControl.languagecontrol.GetbyIndex(ALL_MAQUETTES_FOLDER_LABEL)));
            newFolders.Add(new TabGroupData(BUILTIN_MAQUETTES_ID, LanguageControl.languagecontrol.GetbyIndex(BUILTIN_MAQUETTES_FOLDER_LABEL)));
            newFolders.Add(new TabGroupData(AUTHORED_MAQUETTES_ID, LanguageControl.languagecontrol.GetbyIndex(AUTHORED_MAQUETTES_FOLDER_LABEL)));
                
            maquettesFoldersView.DataElements = newFolders;
        }

        public void SetMaquette(int maquetteID) {
            // maquetteID must be a valid index into the repository list, for example
            // TWO_GRAPHS_MAQUETTE_ID picks the second entry.
            StudyResponseData studyResponseToLoad = MaquettesStudyRepository.Instance.GetStudyList()[maquetteID];

            bool hasDraft;
            // hasDraft is filled by the call and passed on, so the canvas knows whether a draft
            // was chosen.
            Study studyToLoad = studyResponseToLoad.GetStudyWithDraftPriority(false, out hasDraft);

            CanvasCL.Instance.LoadStudyWithMediaCheck(studyToLoad, hasDraft, "", new DemoMode());
        }

        public void OpenFolder(TabGroupData newFolderData) {
            // The earlier folder is closed first, so only one folder is ever in the open state.
            if(openedFolderData.Item1)
                openedFolderData.Item2.SetClosedState();
            openedFolderData = (true, newFolderData);
            openedFolderData.Item2.SetOpenedState();
            // Refreshes the folder view so the new open and closed states are drawn.
            maquettesFoldersView.UpdateView();
            UpdateContentOfOpenedFolder();
        }

        public void UpdateContentOfOpenedFolder() {
            List<StudiesTabEntryData> studiesOfFolder = new List<StudiesTabEntryData>();
            switch(openedFolderData.Item2.Id) {
                // The authored folder always shows an empty list, and the all and built-in folders
                // show the same built-in maquettes; an unknown ID also gives an empty list.
                case AUTHORED_MAQUETTES_ID: 
                    studiesOfFolder = new List<StudiesTabEntryData>();
                    break;
                case BUILTIN_MAQUETTES_ID: 
                    studiesOfFolder = GetBuiltInMaquettes();
                    break;
                case ALL_MAQUETTES_ID: 
                    studiesOfFolder = GetBuiltInMaquettes();
                    break;
                default: 
                    break;
            }

            // Search filtering runs after the folder choice, on whichever list the folder
            // produced.
            var studiesDataFilteredBySearch = searchStudiesFilter.GetDataFilteredBySearch(studiesOfFolder);

            UpdateMaquettesList(studiesDataFilteredBySearch);
        }

        private void UpdateMaquettesList(List<StudiesTabEntryData> maquettes) {
            maquettesView.DataElements = maquettes;
        }

        private List<StudiesTabEntryData> GetBuiltInMaquettes() {
            List<StudiesTabEntryData> maquettes = new List<StudiesTabEntryData>();

            var maquettesDataList = MaquettesStudyRepository.Instance.GetStudyList();
            foreach (StudyResponseData maquetteData in maquettesDataList) {
                Study maquette = maquetteData.GetStudyWithDraftPriority(false);
                // Each entry is built from the maquette version picked by
                // GetStudyWithDraftPriority(false) and is typed as Maquette.
                maquettes.Add(new StudiesTabEntryData(maquette.Label, maquette.ID, maquetteData.author, StudiesTabEntryData.StudyTabType.Maquette, maquette.Tags, false));
            }

            return maquettes;
        }
    }
}
