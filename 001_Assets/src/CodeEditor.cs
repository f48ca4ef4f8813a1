/*
 * Runs the lesson code editor window. ApplyConditions builds the offered classes and their allowed
 * methods from a lesson's conditions, and Show binds them to the class list view. Picking a class
 * fills the method list, and clicking a method clones it under parking and appends the clone to
 * the Code. RequiredType narrows both lists to methods whose type bits fit the type the code
 * currently expects. Run results come back through OnResult, which saves the lines per lesson id
 * and then either hides the window or has an NPC say the task is not complete. Per-lesson saved
 * code, a recoverable flag and one shared clear/restore button let the player switch lessons and
 * get their code back.
 */
using Assets.Scripts.Quests;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CodeEditor : Window
{
    /// <summary>
    /// Classes offered for the current lesson, in condition order; _selectedPosition indexes this
    /// list, not the possibly filtered list view.
    /// </summary>
    private List<Class> _classes = new List<Class>();
    /// <summary>
    /// Allowed methods per class id, filled in step with _classes; Render, HasRequiredMethods and
    /// GetMethodFromNames look entries up by id and expect the key to be present.
    /// </summary>
    private Dictionary<string, List<Method>> _methods = new Dictionary<string, List<Method>>();
    /// <summary>
    /// Per lesson id, whether the restore button was visible at the last save; a missing key reads
    /// as false in isRecoverable.
    /// </summary>
    private Dictionary<string, bool> recoverableLessons = new Dictionary<string, bool>();
    /// <summary>
    /// Last saved code per lesson id, stored as a new list holding the same Method references as
    /// Code.Lines.
    /// </summary>
    private Dictionary<string, List<Method>> codeForLessons = new Dictionary<string, List<Method>>();
    /// <summary>
    /// Any means no filtering of classes or methods.
    /// </summary>
    private Method.MethodType _requiredType = Method.MethodType.Any;
    private string megafonSprite = "image/robot/megafon";
    private string questLabelSprite = "image/robot/bar_quest_title";
    [SerializeField]
    PrefabListView classesListView;
    [SerializeField]
    PrefabListView methodsListView;
    [SerializeField]
    Code code;
    [SerializeField]
    [Header("Объект родитель для всех порожденных нами методов")]
    Transform parking;
    [SerializeField]
    Method emptyMethod;
    [SerializeField]
    [Header("Buttons")]
    Button _prevButton;
    [SerializeField]
    Button _nextButton;
    [SerializeField]
    Button clearCodeButton;
    [SerializeField]
    Button restoreCodeButton;
    [SerializeField]
    GameObject codeButton;
    [SerializeField]
    GameObject LessonButton;
    public GameObject questLabel;

    /// <summary>
    /// Set in Awake; CodeElement.Data and the line views reach the editor through this reference.
    /// </summary>
    public static CodeEditor Instance
    {
        get; private set;
    }

    public List<Method> Lines
    {
        get { return code.Lines; }
    }

    public Transform Parking
    {
        get { return parking; }
    }

    public bool IsRunning
    {
        get{ return code.IsRunning; }
    }

    public Code Code
    {
        get { return code; }
    }

    /// <summary>
    /// Awake runs before any Start, so other objects can use Instance from their Start methods; the
    /// quest label is styled once here.
    /// </summary>
    void Awake()
    {
        Instance = this;
        SetQuestLabelSettings();
    }

    public Method SelectedMethod { get { return code.SelectedMethod; } }

    private CodeElement.Data _selectedClass;

    /// <summary>
    /// Looks up each condition's type as a class id, skips ids with no class, and stores that
    /// class's methods for the condition under the same id. Two conditions with the same type make
    /// Dictionary.Add throw after the class has already been added to _classes.
    /// </summary>
    public void ApplyConditions(QuestData.Condition[] conditions, LessonQuest lesson)
    {
        _classes.Clear();
        _methods.Clear();
        // Must be assigned before SetNavigationButtons, which reads lesson.Data.
        this.lesson = lesson;

        SetNavigationButtons();

        foreach (var condition in conditions)
        {
            var id = condition.type;
            var cl = Class.findById(id);
            if (cl == null)
            {
                continue;
            }

            _classes.Add(cl);
            _methods.Add(id, cl.GetMethods(condition));
        }

        Show();
    }

    private void SetNavigationButtons()
    {
        // Next is clickable only when the lesson opens further quests, and previous only when it
        // has required quests.
        _nextButton.interactable = lesson.Data.openQuests.Count > 0;
        _prevButton.interactable = lesson.Data.requireQuests.Count > 0;
    }

    LessonQuest lesson;

    /// <summary>
    /// Speech key the NPC says when a finished run fails the lesson test.
    /// </summary>
    const string NOT_COMPLETE = "tests_speech_475";

    /// <summary>
    /// Слушает результат выполнения кода от Code 
    /// Генерит если нет ошибок новое состояние на основании команд
    /// </summary>
    public void OnResult(State state, bool interrupted)
    {
        // The code is saved before the test because Hide, on success, clears the Code's lines.
        SaveCodeForLesson();

        if (lesson.test(state))
        {
            Hide();
            return;
        }

        // No complaint is made when the run was interrupted or when the lesson opens no further
        // quests.
        if (lesson.Data.openQuests.Count > 0 && !interrupted)
        {
            SayNotComplete();
        }
    }

    public void SayNotComplete()
    {
        var ira = QuestController.GetNPC("IRA");
        ira.Say(NOT_COMPLETE, null, null, null);
    }

    public override void Hide()
    {
        base.Hide();
        // Clears the displayed lines only; the copy in codeForLessons stays.
        code.Clear();
        code.Hide();
    }

    public override void Show()
    {
        base.Show();
        code.Show();
        // Each class builds fresh binding data whose select callback goes through the
        // SelectedClass setter, so clicking a class re-renders the method list.
        classesListView.DataElements = _classes.Select(cl => cl.GetData(res => SelectedClass = res as CodeElement.Data)).Cast<object>().ToList();
        AutoSelectClass();
        ShowButtons();
        LessonButton.SetActive(true);
    }

    void AutoSelectClass()
    {
        // Reselects the class at _selectedPosition using the data from its last GetData call, but
        // only if the index is in range and the class is available. It then highlights the class's
        // list element if it has one.
        if (_selectedPosition < 0 || _selectedPosition >= _classes.Count) return;
        if (!_classes[_selectedPosition].IsAvailable) return;

        SelectedClass = _classes[_selectedPosition].GetExistingData();

        if (_selectedClass != null && _selectedClass.LessonElement != null)
            _selectedClass.LessonElement.ShowSelection();
    }

    public CodeElement.Data SelectedClass
    {
        get
        {
            return _selectedClass;
        }
        set
        {
            // Unhighlights the old element, records the new class's index in _classes, and
            // re-renders the methods. A null value leaves the old position in place, so
            // ReportIAMAvailable can later reselect that class.
            if (_selectedClass != null && _selectedClass.LessonElement != null)
                _selectedClass.LessonElement.ClearSelection();

            SetPositionByData(value);

            _selectedClass = value;
            Render();
        }
    }

    void SetPositionByData(CodeElement.Data value)
    {
        if (value == null) return;
        Class cl = value.owner as Class;
        // IndexOf gives -1 when the owner is not among the offered classes.
        _selectedPosition = _classes.IndexOf(cl);
    }

    /// <summary>
    /// Defaults to 0 and is reset to 0 by ChangeLesson.
    /// </summary>
    int _selectedPosition;

    public void SelectClassByIndex(int index)
    {
        _selectedPosition = index;
        AutoSelectClass();
    }

    public void RecalculateRequire()
    {
        RequiredType = code.Require;
    }

    public Method.MethodType RequiredType
    {
        get { return _requiredType; }

        set
        {
            // Returning on an unchanged value avoids rebuilding both list views, which drops the
            // current selection.
            if (value == _requiredType) return;

            _requiredType = value;
            var oldSelectedClass = _selectedClass;
            // The selection is cleared before the rebuild so Render empties the method list. The
            // old class is then mapped back to its index and reselected if possible.
            _selectedClass = null;

            // A class stays listed if at least one of its methods has all its type bits inside
            // _requiredType. For example, with required A|B, a method of type A passes (A & (A|B)
            // == A), but a method of type A|C fails.
            classesListView.DataElements =
                (_requiredType == Method.MethodType.Any) ?
                _classes.Select(cl => cl.GetData(res => SelectedClass = res as CodeElement.Data)).Cast<object>().ToList() :
                _classes.Where(HasRequiredMethods).Select(cl => cl.GetData(res => SelectedClass = res as CodeElement.Data)).Cast<object>().ToList();

            Render();
            SetPositionByData(oldSelectedClass);

            // Falls back to the first class when the old class's owner is not found in _classes.
            if (_selectedPosition < 0)
                _selectedPosition = 0;

            AutoSelectClass();
        }
    }

    public void AddEmpty()
    {
        code.AddLine(GetPlaceHolderInsideEditor());
    }
    Method GetPlaceHolder()
    {
        // Each placeholder is a new clone of the emptyMethod prefab parented under parking. The
        // variants below configure that clone with a mask setter and return what the setter
        // returns.
        return Instantiate(emptyMethod, parking);
    }
    public Method GetEmptyMethodObject()
    {
        return GetPlaceHolder();
    }
    public Method GetPlaceHolderInsideConstuction()
    {
        return GetPlaceHolder().SetInsideConstructionMask();
    }
    public Method GetPlaceHolderConditionOperator()
    {
        return GetPlaceHolder().SetConditionOperatorMask();
    }
    public Method GetPlaceHolderConditionValue()
    {
        return GetPlaceHolder().SetConditionValueMask();
    }
    public Method GetPlaceHolderInsideEditor()
    {
        return GetPlaceHolder().SetInsideEditorMask();
    }

    public void SelectEmptySlot(EmptyMethod method)
    {
        code.SelectEmptyMethod(method);
    }

    void Render()
    {
        // With no class selected, the method list is emptied.
        if (_selectedClass == null)
        {
            methodsListView.DataElements = new List<object>();
            return;
        }

        // Each entry's select callback clones the method under parking and appends the clone, so
        // the method in _methods stays as a reusable template. With a required type set, the same
        // bit test as HasRequiredMethods filters the entries.
        methodsListView.DataElements =
        (_requiredType == Method.MethodType.Any) ?
            _methods[_selectedClass.owner.Id].Select(method => method.GetData((e) => code.AddLine(Instantiate(method, parking)))).Cast<object>().ToList() :
            _methods[_selectedClass.owner.Id].Where(method => (method.Type & _requiredType) == method.Type).Select(method => method.GetData(e => code.AddLine(Instantiate(method, parking)))).Cast<object>().ToList();
    }

    private bool HasRequiredMethods(Class cl)
    {
        foreach (Method method in _methods[cl.id])
        {
            if ((method.Type & _requiredType) == method.Type) return true;
        }

        return false;
    }

    /// <summary>
    /// Called from CodeElement.Data.Change; only the currently selected class is deselected, and
    /// reports for any other class are ignored.
    /// </summary>
    public void ReportIAMUnavailable(CodeElement.Data cl)
    {
        if (_selectedClass != cl) return;
        SelectedClass = null;
    }

    /// <summary>
    /// Reselects only when the class that became available sits at the remembered position. This is
    /// how a class deselected by ReportIAMUnavailable comes back.
    /// </summary>
    public void ReportIAMAvailable(CodeElement.Data data)
    {
        if (_selectedPosition < 0) return;
        if (_classes[_selectedPosition] != data.owner) return;

        AutoSelectClass();
    }

    /// <summary>
    /// Runs the class method at that index directly, without adding a line to the code.
    /// </summary>
    public void ApplyInitial(string className, int methodIndex)
    {
        Class cl = Class.findById(className);
        cl.RunMethod(methodIndex, null);
    }

    /// <summary>
    /// With no lesson, only the quest label text is refreshed from the first running quest.
    /// Otherwise speech stops and the current lesson is reloaded by passing its own id to
    /// ChangeLesson.
    /// </summary>
    public void RestartLesson()
    {
        if (lesson == null)
        {
            var runningQuest = QuestController.Instance.RunningQuests.First();
            QuestGUI.Instance.QuestLabel = LanguageControl.languagecontrol.GetbyIndex(runningQuest.Quest.Data.name);
        }
        else
        {
            SpeechCashe.speechCashe.Stop();
            ChangeLesson(lesson.Id);
        }

    }

    /// <summary>
    /// Saves the current lesson's code, silences NPCs and subtitles, then asks the quest controller
    /// to go to lessonId. It passes 1 when the current lesson ends its stage and 0 otherwise. The
    /// checks after GotoQuest read the lesson field as it stands once GotoQuest returns.
    /// </summary>
    public void ChangeLesson(string lessonId)
    {
        _selectedPosition = 0;
        SaveCodeForLesson();
        QuestController.ShutUpEveryoneNPC();
        SubtitlesBox.ChangeStateSubs(false);
        bool questEnds = QuestController.Instance.DoesQuestEndsCurrentStage(lesson.Data._id) ? true : false;
        QuestController.Instance.GotoQuest(lessonId, lesson.Data._id, questEnds ? 1 : 0);
        if (lesson.nextQuestId == null) NextButtonOff();
        if (lesson.previouseQuestId == null) PreviouseButtonOff();
    }

    public void NextLesson()
    {
        // Moving forward leaves a lesson to go back to, so the previous button is shown before the
        // switch.
        PreviouseButtonOn();
        ChangeLesson(lesson.nextQuestId);
    }

    public void PreviousLesson()
    {
        NextButtonOn();
        ChangeLesson(lesson.previouseQuestId);
    }

    /// <summary>
    /// Whether the restore button is visible at save time is what marks a lesson recoverable.
    /// ClearCodeForLesson and LoadCodeForLesson show that button.
    /// </summary>
    private void SetRecoverable()
    {
        if (restoreCodeButton.IsActive())
        {
            recoverableLessons[lesson.Id] = true;
            return;
        }
        recoverableLessons[lesson.Id] = false;
    }

    private bool isRecoverable()
    {
        return recoverableLessons.ContainsKey(lesson.Id) && recoverableLessons[lesson.Id];
    }

    /// <summary>
    /// Code of exactly one line is not stored; the earlier save is dropped unless the lesson is
    /// recoverable. For example, after Clear the restore button is visible, the flag is set and the
    /// old code survives for Restore; with one line and no restore button, the entry is removed.
    /// Longer code replaces the saved list.
    /// </summary>
    public void SaveCodeForLesson()
    {
        SetRecoverable();
        if (Lines.Count == 1)
        {
            if (!isRecoverable()) codeForLessons.Remove(lesson.Id);
            return;
        }
        List<Method> newCode = new List<Method>(Code.Lines);
        if (!codeForLessons.ContainsKey(lesson.Id))
        {
            codeForLessons.Add(lesson.Id, newCode);
        }
        else
        {
            codeForLessons[lesson.Id] = newCode;
        }
    }

    /// <summary>
    /// For a lesson that is not recoverable, the saved code is put back directly, which needs a
    /// codeForLessons entry, as SetCodeForLesson checks. A recoverable lesson instead starts with a
    /// placeholder line and shows the restore button.
    /// </summary>
    public void LoadCodeForLesson()
    {
        if (!isRecoverable())
        {
            RestoreCodeForLesson();
            return;
        }
        if (isRecoverable())
        {
            RestoreCodeButtonOn();
            AddEmpty();
        }
    }

    public bool HasLoadingCode
    {
        get { return codeForLessons.ContainsKey(lesson.Id); }
    }

    /// <summary>
    /// Saving first keeps the current code for Restore. Showing the restore button then makes the
    /// next SetRecoverable mark the lesson recoverable.
    /// </summary>
    public void ClearCodeForLesson()
    {
        SaveCodeForLesson();
        Code.ClearCode();
        AddEmpty();
        RestoreCodeButtonOn();
    }

    /// <summary>
    /// Hands the saved list to Code and swaps to the clear button; the indexer throws
    /// KeyNotFoundException if nothing was saved for the lesson.
    /// </summary>
    public void RestoreCodeForLesson()
    {
        Code.SetCode(codeForLessons[lesson.Id]);
        ClearCodeButtonOn();
    }

    /// <summary>
    /// Saved code is loaded when present; otherwise an empty code gets one placeholder line.
    /// </summary>
    public void SetCodeForLesson()
    {
        CodeButtonOff();
        if (codeForLessons.ContainsKey(lesson.Id))
        {
            LoadCodeForLesson();
            return;
        }
        if (Lines.Count == 0) AddEmpty();
    }

    public void SetButtonsForSelectLesson(bool hide)
    {
        if (hide) HideButtons();
        else ShowButtons();
    }

    void ShowButtons()
    {
        if (Lines.Count > 1) ClearCodeButtonOn();
        if (isRecoverable()) RestoreCodeButtonOn();
        ChangeLessonButtonsOn();
        code.PlayButtonOn();
    }

    void HideButtons()
    {
        CodeButtonOff();
        ChangeLessonButtonsOff();
        code.PlayButtonOff();
    }

    public void ChangeLessonButtonsOff()
    {
        NextButtonOff();
        PreviouseButtonOff();
    }

    public void ChangeLessonButtonsOn()
    {
        if (lesson.nextQuestId != null) NextButtonOn();
        if (lesson.previouseQuestId != null) PreviouseButtonOn();
    }

    /// <summary>
    /// codeButton is one slot shared by the clear and restore buttons: the current one is hidden,
    /// the slot is repointed, and the new one is shown, so switching hides the other.
    /// </summary>
    public void ClearCodeButtonOn()
    {
        CodeButtonOff();
        codeButton = clearCodeButton.gameObject;
        CodeButtonOn();
    }

    public void ClearCodeButtonOff()
    {
        clearCodeButton.gameObject.SetActive(false);
    }

    void RestoreCodeButtonOn()
    {
        CodeButtonOff();
        codeButton = restoreCodeButton.gameObject;
        CodeButtonOn();
    }

    public void CodeButtonOn()
    {
        codeButton.SetActive(true);
    }

    public void CodeButtonOff()
    {
        codeButton.SetActive(false);
    }

    void NextButtonOn()
    {
        _nextButton.gameObject.SetActive(true);
    }

    void NextButtonOff()
    {
        _nextButton.gameObject.SetActive(false);
    }

    void PreviouseButtonOn()
    {
        _prevButton.gameObject.SetActive(true);
    }

    void PreviouseButtonOff()
    {
        _prevButton.gameObject.SetActive(false);
    }

    public void OnUserUpdate()
    {
        code.OnUserUpdate();
    }

    /// <summary>
    /// Returns the template Method itself, not a clone, from the first class in dictionary order
    /// that has a method with this id; returns null when none matches.
    /// </summary>
    public Method CreateMethodFromName(string methodName)
    {

        foreach (var i in _methods)
        {
            foreach (var j in i.Value)
            {
                if (j.id == methodName)
                {
                    return j;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds code from saved records in order. Each record is cloned from the templates by class
    /// and method id, a Construction restores its nested state from the record, and the line is
    /// then appended.
    /// </summary>
    public void GenerateCodeFromText(CodeSaveObject[] saveObjects)
    {
        foreach (var i in saveObjects)
        {
            var method = GetMethodFromNames(i.className, i.methodName);
            if (method is Construction)
            {
                (method as Construction).RestoreFromSaveObject(i);
            }
            code.AddLine(method);
        }
    }

    public Method GetMethodFromNames(string className, string methodName)
    {
        // className must be one of the offered class ids, or the dictionary lookup throws
        // KeyNotFoundException.
        return Instantiate(_methods[className].Find(met => met.id == methodName), parking);
    }

    /// <summary>
    /// Relies on questLabel's child order: the first Image gets the label sprite, the second Image
    /// the megaphone sprite, and the first Text the size cap.
    /// </summary>
    void SetQuestLabelSettings()
    {
        Sprite sprite = Resources.Load<Sprite>(questLabelSprite);
        questLabel.GetComponentsInChildren<Image>().ToList()[0].sprite = sprite;
        Button labelButton = questLabel.GetComponent<Button>();
        // Navigation and ColorBlock are structs, so each is copied, edited and assigned back.
        var navi = labelButton.navigation;
        navi.mode = Navigation.Mode.None;
        labelButton.navigation = navi;
        ColorBlock block = labelButton.colors;
        block.highlightedColor = new Color32(136, 219, 255, 255);
        labelButton.colors = block;
        Image megafon = questLabel.GetComponentsInChildren<Image>().ToList()[1];
        megafon.sprite = Resources.Load<Sprite>(megafonSprite);
        // Clicks pass through the megaphone to the label button.
        megafon.raycastTarget = false;
        Text megafonText = questLabel.GetComponentsInChildren<Text>().First();
        megafonText.resizeTextMaxSize = 80;
        RectTransform megafonTransform = megafon.rectTransform;
        // Pins the megaphone to a vertical line at 93% of the label width, spanning its full
        // height.
        megafonTransform.anchorMin = new Vector2(0.93f, 0);
        megafonTransform.anchorMax = new Vector2(0.93f, 1);
    }
}
