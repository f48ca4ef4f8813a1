/*
 * Lets the user pick a pupil from a searchable list, or create a new one, and exposes the picked
 * pupil through Student. On enable it asks the pupil manager for pupils, caches the response and
 * then rebuilds the filtered list; on disable it clears the cache. After each rebuild, if a pupil
 * was chosen earlier, the active list element with the same ID is selected again so the highlight
 * survives filtering. A selection keeps both an ID record and its list element, so the previous
 * element's highlight can be switched off when another is chosen.
 */
using Assets.Scripts.CL;
using CL.Reports;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class ChooseStudentPanel : MonoBehaviour
    {
        [SerializeField] 
        private Button backButton;
        [SerializeField]
        private TMP_InputField creatingStudentName;
        [SerializeField]
        private TMP_InputField creatingStudentSurname;
        [SerializeField]
        private TMP_InputField creatingStudentClass;
        [SerializeField] 
        private SearchPupilFilter searchPupilFilter;
        
        [SerializeField]
        private PupilsInCreatingReportsClickableListView pupilsListView;

        public static ChooseStudentPanel Instance;

        private const string FILL_EMPTY_FIELDS_LABEL = "authorization_label_76";
        
        /// <summary>
        /// Pairs the chosen pupil's record with its list element. The default value has Item1.Exist
        /// false, which means nothing is chosen yet. After creating a pupil only Item1 is replaced,
        /// so Item2 can still point at an older element.
        /// </summary>
        private (ChosenStudent, PupilElementInReportsGUI) chosenStudent;

        /// <summary>
        /// Holds the list object taken from the last response; OnDisable clears that object in
        /// place.
        /// </summary>
        private List<PupilInClassData> loadedPupils = new List<PupilInClassData>();

        public ChosenStudent Student => chosenStudent.Item1;

        private void OnEnable()
        {
            FillStudentList();
        }

        public void FillStudentList()
        {
            // The list is rebuilt only inside the callback, after the response has been cached.
            PupilManagerBase.PupilManager.GetPupils(response => {
                CachePupils(response);
                FillView();
            });
        }

        private void OnDisable()
        {
            loadedPupils.Clear();
        }

        private void CachePupils(GetPupilsResponse pupilsResponse)
        {
            loadedPupils = pupilsResponse.data;
        }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public void FillView()
        {
            // Rebuilds the view from the whole cache each time, so the result depends on the
            // current search text.
            pupilsListView.DataElements = searchPupilFilter.GetDataFilteredBySearch(loadedPupils);
            if (chosenStudent.Item1.Exist) {
                foreach (var pupilInClassGui in pupilsListView.ViewElements) {
                    // Hidden elements are skipped. The first active element whose data has the
                    // chosen ID is selected again, and the loop stops there.
                    if (pupilInClassGui.gameObject.activeSelf && pupilInClassGui.GetData().ID == chosenStudent.Item1.ID) {
                        ChooseSelectedStudent(pupilInClassGui);
                        break;
                    }
                }
            }
        }

        public void ChooseSelectedStudent(PupilElementInReportsGUI chosenStudentGUI)
        {
            // The old highlight is turned off only if a pupil was chosen before; Item2 can be
            // null, hence the null-conditional call.
            if(chosenStudent.Item1.Exist)
                chosenStudent.Item2?.SetStateOfActiveness(false);
            chosenStudentGUI.SetStateOfActiveness(true);
            chosenStudent.Item1 = new ChosenStudent(chosenStudentGUI.GetData().Name, chosenStudentGUI.GetData().ID);
            chosenStudent.Item2 = chosenStudentGUI;
        }

        public void OnCreateStudentPressed() {
            var name = creatingStudentName.text;
            var surname = creatingStudentSurname.text;
            var studentClass = creatingStudentClass.text;
            // Any empty field stops creation and shows the red message for the label key for 3,
            // with nothing sent to the server.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(surname) || string.IsNullOrEmpty(studentClass)) {
                LoadingProgress.instance.RedProgramMessageShow(FILL_EMPTY_FIELDS_LABEL, null, 3, true);
                return;
            }
            
            // Joins the three fields with single spaces, for example "A", "B" and "5" give "A B
            // 5".
            var accountName = name + " " + surname + " " + studentClass;
            
            PupilManagerBase.PupilManager.CreateNewPupilWithCallback(accountName, "", "", responseData =>
            {
                // Only the ID record is set here, so a later FillView can find and highlight the
                // element with this ID once the list holds it.
                chosenStudent.Item1 = new ChosenStudent(responseData.data.Name, responseData.data.ID);
                
                StudentPanels.Instance.SwitchCreateStudentPanel(false);
                StudentPanels.Instance.UpdateStudentList();
            });
        }

        /// <summary>
        /// Record of a chosen pupil; its default value (Exist false, ID 0) stands for no choice.
        /// </summary>
        public struct ChosenStudent
        {
            public bool Exist;
            public long ID;

            public ChosenStudent(string name, long id)
            {
                Exist = true;
                ID = id;
            }
        }
    }
}
