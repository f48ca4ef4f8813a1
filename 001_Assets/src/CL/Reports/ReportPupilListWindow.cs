/*
 * A window that lists pupils for report creation and keeps one pupil element highlighted as the
 * chosen one.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.Reports
{
    public class ReportPupilListWindow : MonoBehaviour
    {
        [SerializeField] private SearchPupilFilter searchPupilFilter;
        [SerializeField] private PupilsInCreatingReportsClickableListView pupilsListView;
        public static ReportPupilListWindow Instance;
        /// <summary>
        /// The flag says whether Item2 holds a chosen element; until the first choice it is false
        /// and Item2 is null.
        /// </summary>
        private (bool, PupilElementInReportsGUI) chosenPupil;

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
            chosenPupil.Item1 = false;
            pupilsListView.Init();
        }

        public void UpdatePupilsList()
        {
            PupilManagerBase.PupilManager.GetPupils((pupilsResponse =>
            {
                OnGotPupilsList(pupilsResponse);
            }));
        }

        private void OnGotPupilsList(GetPupilsResponse pupilsResponse)
        {
            pupilsListView.DataElements = pupilsResponse.data;
        }

        /// <summary>
        /// Deactivates the previous choice before activating the new one, so at most one element
        /// looks active. Choosing the same element again turns it off and then on.
        /// </summary>
        public void SetChosenPupil(PupilElementInReportsGUI pupilData)
        {
            if (chosenPupil.Item1)
            {
                chosenPupil.Item2.SetStateOfActiveness(false);
            }

            pupilData.SetStateOfActiveness(true);
            chosenPupil = (true, pupilData);
        }
    }
}
