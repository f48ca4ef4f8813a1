/*
 * Runs the tabs of the authorized window (school, worker and students data). It feeds the three
 * serialized holders to the base TabsManager and maps each tab type to the holder passed to
 * SetTabStateAndTurnOffOthers. School data opens first on Awake.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Closes the generic click holder over this window's tab type, so Unity can attach it as a
    /// component and serialize references to it.
    /// </summary>
    public class AuthorizedWindowButtonsClickHolder : TabButtonsClickHolder<AuthorizedWindowTabButtonsType> {}
    
    public class AuthorizedWindowTabsManager : TabsManager<AuthorizedWindowButtonsClickHolder, AuthorizedWindowTabButtonsType>
    {
        [SerializeField] private AuthorizedWindowButtonsClickHolder schoolDataButton;
        [SerializeField] private AuthorizedWindowButtonsClickHolder workerDataButton;
        [SerializeField] private AuthorizedWindowButtonsClickHolder studentsDataButton;

        protected override void Awake()
        {
            base.Awake();
            // Runs after the base setup, so the starting tab is switched on once the base class is
            // ready.
            ChangeStateOfTabContent(AuthorizedWindowTabButtonsType.SchoolData);
        }

        protected override void InitTabHoldersList()
        {
            tabsButtonHolders = new List<AuthorizedWindowButtonsClickHolder>
            {
                schoolDataButton,
                workerDataButton,
                studentsDataButton
            };
        }

        protected override void ChangeStateOfTabContent(AuthorizedWindowTabButtonsType filterButtonType)
        {
            // A type with no matching case leaves the tabs unchanged.
            switch (filterButtonType)
            {
                case AuthorizedWindowTabButtonsType.SchoolData:
                    SetTabStateAndTurnOffOthers(schoolDataButton);
                    break;

                case AuthorizedWindowTabButtonsType.WorkerData:
                    SetTabStateAndTurnOffOthers(workerDataButton);
                    break;

                case AuthorizedWindowTabButtonsType.StudentsData:
                    SetTabStateAndTurnOffOthers(studentsDataButton);
                    break;
            }
        }
    }
}
