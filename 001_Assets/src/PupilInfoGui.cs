/*
 * Edits one pupil's name, schools and teachers in a form, working on a separate local
 * PupilInClassData and saving or deleting through PupilManagerBase.PupilManager. SetData fills the
 * fixed school and teacher slots from the bound pupil and resets the add fields and buttons.
 * Typing in the school or teacher field either enables the add button, when the text matches a
 * current search result, or starts a search that fills a PupilRegInfoView. That view's filter
 * hides entries the pupil already has. Each add, delete or name edit changes the local data and
 * re-evaluates the save button by comparing it with pupilData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using Assets.Scripts.CL;

public class PupilInfoGui : DataBinded
{
    [SerializeField] private InputField pupilName;
    [SerializeField] private InputFieldExtension addSchool;
    [SerializeField] private InputFieldExtension addTeacher;
    [SerializeField] private InputField addCity;
    [SerializeField] private Button savePupil;
    [SerializeField] private Button deletePupil;
    [SerializeField] private Button addNewTeacher;
    [SerializeField] private Button addNewSchool;
    [SerializeField] private List<PupilSchoolInfoGUI> teachers;
    [SerializeField] private List<PupilSchoolInfoGUI> schools;
    [SerializeField] private PupilRegInfoView addSchoolView;
    [SerializeField] private PupilRegInfoView addTeacherView;
    /// <summary>
    /// Localization key, resolved through LanguageControl when the delete warning text is built.
    /// </summary>
    private const string DELETE_WARNING = "interface_label_616";

    /// <summary>
    /// Working instance that every edit changes; pupilData remains the saved state and is replaced
    /// only inside the UpdatePupil callback.
    /// </summary>
    private PupilInClassData localPupilData;
    /// <summary>
    /// Reports unsaved changes by reusing the save button's state, which
    /// SetInteractUpdateDataButton keeps in step with the name rule and the local-versus-saved
    /// comparison.
    /// </summary>
    public bool HasUpdate => savePupil.interactable;
    public PupilInClassData pupilData { get; protected set; }

    public override void SetData(object data)
    {
        base.SetData(data);
        pupilData = data as PupilInClassData;
        // Data that is not a PupilInClassData leaves the form showing whatever it held before.
        if (pupilData == null) return;
        // Must exist before SetInteractUpdateDataButton and the filters run, since both read
        // localPupilData.
        localPupilData = new PupilInClassData(pupilData);
        SetPupilName();
        SetCity();
        SetPupilTeachers();
        SetPupilSchools();
        ClearAddSchoolField();
        ClearAddTeacherField();
        SetActiveAddNewSchool();
        SetActiveAddNewTeacher();
        // Add buttons start disabled; only CorrectSchoolField and CorrectTeacherField enable them
        // once the text matches a search result.
        SetInteractAddNewSchool(false);
        SetInteractAddNewTeacher(false);
        SetInteractUpdateDataButton();
        SetFoundedViewFilter();
        SetSelectedFieldsAction();
    }

    protected virtual void SetPupilName()
    {
        pupilName.text = pupilData.Name;
    }

    protected virtual void SetCity()
    {
        addCity.text = "";
    }

    private void SetPupilTeachers()
    {
        for (int i = 0; i < teachers.Count; i++)
        {
            // Slot i gets the i-th teacher or null: with 2 teachers and 4 slots, slots 2 and 3 get
            // null, and a missing Info or list leaves every slot null.
            teachers[i].SetData(pupilData.Info?.Teachers?.Count > i ? pupilData.Info.Teachers[i] : null);
        }
    }

    private void SetPupilSchools()
    {
        for (int i = 0; i < schools.Count; i++)
        {
            schools[i].SetData(pupilData.Info?.Schools?.Count > i ? pupilData.Info.Schools[i] : null);
        }
    }

    private void SetSelectedFieldsAction()
    {
        // The result list opens on field selection only when an earlier search left entries in it.
        addSchool.SetSelectedAction(() =>
        {
            if (addSchoolView.DataElements?.Count > 0) {addSchoolView.ShowRegInfoWindow();}
        });
        addTeacher.SetSelectedAction(() =>
        {
            if (addTeacherView.DataElements?.Count > 0) { addTeacherView.ShowRegInfoWindow(); }
        });
    }

    public void UpdateThisPupil()
    {
        // Built from localPupilData, so the request carries the unsaved name, school and teacher
        // edits.
        PupilManagerBase.PupilManager.UpdatePupil(new UpdatePupilRequest(localPupilData.ID, localPupilData.Name, localPupilData.Info.Schools, localPupilData.Info.Teachers), () =>
        {
            // A new instance from the local data becomes the saved state, so later comparisons run
            // against what was sent.
            pupilData = new PupilInClassData(localPupilData);
            PupilManagerBase.PupilManager.UpdateViewAfterUpdatePupil(pupilData);
            SetInteractUpdateDataButton();
        });
    }

    public void DeleteThisPupil()
    {
        // DeletePupil is handed to the warning as a callback rather than called here.
        PupilManagerBase.PupilManager.ShowWarningBeforeDelete(LanguageControl.languagecontrol.GetbyIndex(DELETE_WARNING) + " " + pupilData.Name, () =>
        {
            PupilManagerBase.PupilManager.DeletePupil(pupilData.ID);
        });
    }

    private void SetFoundedViewFilter()
    {
        // The lambdas read the localPupilData field at call time, so they follow the instance made
        // by each SetData call and every later add or removal.
        addSchoolView.filter =  str => !localPupilData.Info.Schools.Contains(str);
        addTeacherView.filter = str => !localPupilData.Info.Teachers.Contains(str);
    }

    public void HideFoundedSchool()
    {
        addSchoolView.HideRegInfoWindow();
    }

    public void HideFoundedTeacher()
    {
        addTeacherView.HideRegInfoWindow();
    }

    private void ClearFoundedSchool()
    {
        // Assigning through the DataElements setter reruns SetUp, which resets the view slots to
        // null.
        addSchoolView.DataElements = new List<object>();
    }

    private void ClearFoundedTeacher()
    {
        addTeacherView.DataElements = new List<object>();
    }

    private void SetActiveAddNewSchool()
    {
        // The add field is visible only while some slot has WindowShowed false; AddNewSchool
        // depends on such a slot, because First throws when none is left.
        addSchool.gameObject.SetActive(schools.Any(school => !school.WindowShowed));
    }

    private void SetActiveAddNewTeacher()
    {
        addTeacher.gameObject.SetActive(teachers.Any(school => !school.WindowShowed));
    }

    public void AddNewSchool()
    {
        // Takes the raw field text; the add button is enabled only when this text is among the
        // current search results.
        localPupilData.Info.Schools.Add(addSchool.text);
        schools.First(school => !school.WindowShowed).SetData(addSchool.text);
        SetInteractAddNewSchool(false);
        ClearAddSchoolField();
        SetActiveAddNewSchool();
        // The old results were filtered before this school joined the local list, so they are
        // dropped here.
        ClearFoundedSchool();
        SetInteractUpdateDataButton();
    }

    public void AddNewTeacher()
    {
        localPupilData.Info.Teachers.Add(addTeacher.text);
        teachers.First(school => !school.WindowShowed).SetData(addTeacher.text);
        SetInteractAddNewTeacher(false);
        ClearAddTeacherField();
        SetActiveAddNewTeacher();
        ClearFoundedTeacher();
        SetInteractUpdateDataButton();
    }

    public void DeleteSchool(string schoolName)
    {
        // Removes the first equal name from the local list and empties the first slot whose Info
        // matches; First throws if no slot matches.
        localPupilData.Info.Schools.Remove(schoolName);
        schools.First(school => school.Info == schoolName).SetData(null);
        SetActiveAddNewSchool();
        SetInteractUpdateDataButton();
    }

    public void DeleteTeacher(string teacherName)
    {
        localPupilData.Info.Teachers.Remove(teacherName);
        teachers.First(teacher => teacher.Info == teacherName).SetData(null);
        SetActiveAddNewTeacher();
        SetInteractUpdateDataButton();
    }

    private void SetInteractUpdateDataButton()
    {
        // The trimmed name must be longer than 2 characters: " Al " trims to "Al", length 2, which
        // disables both save and delete.
        var interactable = pupilName.text.Trim().Length > 2;
        // Save also needs the local data to differ from pupilData according to CompletelyEquals.
        savePupil.interactable = interactable && !localPupilData.CompletelyEquals(pupilData);
        deletePupil.interactable = interactable;
    }

    private void SetInteractAddNewSchool(bool forceInteract)
    {
        addNewSchool.interactable = forceInteract;
    }

    private void SetInteractAddNewTeacher(bool forceInteract)
    {
        addNewTeacher.interactable = forceInteract;
    }

    public void CorrectPupilNameField()
    {
        // Each name edit goes into the local data at once; pupilData is untouched until a save.
        localPupilData.SetNewName(pupilName.text);
        SetInteractUpdateDataButton();
    }

    public void EndEditCity()
    {
        addCity.text = addCity.text.Trim();
    }

    public async void EndEditTeachersField()
    {
        // After a 200 ms wait, and only while no loading indicator is on, hiding the result list
        // is registered as the click controller's after-click callback instead of being done at
        // once.
        await UniTask.Delay(200);
        if (LoadingProgress.isOn) return;
        QuestSceneClickController.Instance.SetCallbackAfterClick(HideFoundedTeacher);
    }

    public async void EndEditSchoolsField()
    {
        await UniTask.Delay(200);
        if (LoadingProgress.isOn) return;
        QuestSceneClickController.Instance.SetCallbackAfterClick(HideFoundedSchool);
    }

    public void CorrectTeacherField()
    {
        // An exact match with a current search result can be added directly, so no new search
        // starts.
        if (addTeacherView.CurrentInfos != null && addTeacherView.CurrentInfos.Contains(addTeacher.text))
        {
            SetInteractAddNewTeacher(true);
            return;
        }
        SetInteractAddNewTeacher(false);
        // Otherwise the add button stays off and a search runs with the field and result view,
        // receiving SetInteractUpdateDataButton as its callback.
        PupilManagerBase.PupilManager.SearchTeacherByField(addTeacher, addTeacherView, SetInteractUpdateDataButton);
    }

    public void CorrectSchoolField()
    {
        if (addSchoolView.CurrentInfos != null && addSchoolView.CurrentInfos.Contains(addSchool.text))
        {
            SetInteractAddNewSchool(true);
            return;
        }
        SetInteractAddNewSchool(false);
        // The school search also receives the city field.
        PupilManagerBase.PupilManager.SearchSchoolByFields(addSchool, addCity, addSchoolView, SetInteractUpdateDataButton);
    }

    public void AddFoundSchool(string newSchool)
    {
        // The text must be set first because AddNewSchool reads addSchool.text.
        addSchool.text = newSchool;
        HideFoundedSchool();
        AddNewSchool();
    }

    public void AddFoundTeacher(string newTeacher)
    {
        addTeacher.text = newTeacher;
        HideFoundedTeacher();
        AddNewTeacher();
    }

    private void ClearAddTeacherField()
    {
        addTeacher.text = "";
    }

    private void ClearAddSchoolField()
    {
        addSchool.text = "";
    }

    public void ShowPupilID()
    {
        // Shows the name and ID as a message, passing 1.5 as the second argument.
        LoadingProgress.instance.GreenProgramMessageShow($"ID ученика {pupilData.Name}: {pupilData.ID}", 1.5f);
    }
}
