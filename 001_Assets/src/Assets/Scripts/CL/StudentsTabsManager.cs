/*
 * Switches the student screen between three tab button holders: registration, student list and
 * classes. Awake runs the base setup and then opens the registration tab. ConfigureTabsBy lets
 * other code pick a tab, and ChangeStateOfTabContent passes the holder for the chosen type to
 * SetTabStateAndTurnOffOthers.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
	public class StudentsTabsManager : TabsManager<StudentsTabButtonsClickHolder, StudentsTabButtonsType>
	{
		[SerializeField] private StudentsTabButtonsClickHolder registrationStudentButtons;
		[SerializeField] private StudentsTabButtonsClickHolder studentsListButtons;
		[SerializeField] private StudentsTabButtonsClickHolder classesButtons;

		protected override void Awake()
		{
			base.Awake();
			ChangeStateOfTabContent(StudentsTabButtonsType.RegistrationStudent);
		}

		public void ConfigureTabsBy(StudentsTabButtonsType type)
		{
			ChangeStateOfTabContent(type);
		}

		protected override void ChangeStateOfTabContent(StudentsTabButtonsType filterButtonType)
		{
			// A type value that matches no case leaves every tab as it is.
			switch (filterButtonType)
			{
				case StudentsTabButtonsType.RegistrationStudent:
					SetTabStateAndTurnOffOthers(registrationStudentButtons);
					break;
				case StudentsTabButtonsType.StudentsList:
					SetTabStateAndTurnOffOthers(studentsListButtons);
					break;
				case StudentsTabButtonsType.Classes:
					SetTabStateAndTurnOffOthers(classesButtons);
					break;
			}
		}

		protected override void InitTabHoldersList()
		{
			tabsButtonHolders = new () { registrationStudentButtons, studentsListButtons, classesButtons };
		}
	}
}
