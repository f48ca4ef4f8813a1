/*
 * Holds the robot program as an ordered list of Method blocks, draws it in a list view, and runs
 * it one line at a time on the connected device. SetLines rebuilds the view's DataElements from
 * lines after each edit, so the two lists share indexes. Run checks the serial device, removes the
 * trailing empty slot and validates each block, then RunNextCommand moves commandIndex forward
 * inside each line's completion callback. Stop, or reaching the end, calls OnProgramEnd, which
 * resets commandIndex and currentlyRunning and brings the buttons back. SaveCode and LoadCode
 * store the lines as JSON under Application.persistentDataPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно программирования!
/// </summary>
public class Code : Window
{
    /// <summary>
    /// Recreated in Awake and at the start of every Run, passed to each line's RunAsync, and handed
    /// to CodeEditor.OnResult when the run ends.
    /// </summary>
    public State State { get; private set; }
    
    [SerializeField]
    protected ArduinoSerialController serialController;

    /// <summary> Префаб для кода</summary>
    [Space]
    [SerializeField]
    protected PrefabListView _codeLines;

    /// <summary> Текущий метод</summary>
    public Method SelectedMethod => selectedMethod;

    /// <summary> Кнопка "Запустить код"</summary>
    [SerializeField]
    protected Button playButton;
    [SerializeField]
    private Image playButtonImage;
    [SerializeField]
    private Sprite avaliblePlayButtonSprite;
    [SerializeField]
    private Sprite unAvaliblePlayButtonSprite;

    /// <summary> Кнопка "Остановить"</summary>
    [SerializeField]
    protected Button stopButton;

    /// <summary> Кнопка "Выборать уроки"</summary>
    [SerializeField]
    protected Button selectLessonButton;

    /// <summary>
    /// Only the Lin variant is used: Awake appends it to persistentDataPath, so Path ends in
    /// "/RobotCode.json".
    /// </summary>
    public const string MainSavePathWin = "\\RobotCode.json";
    public const string MainSavePathLin = "/RobotCode.json";

    /// <summary>
    /// Used as the event name for both the In event at start and the Out event at stop, so the two
    /// can be paired.
    /// </summary>
    public const string RUN_CODE = "Run code";
    private const string DEVICE_NOT_CONNECT = "robots_label_24";

    private string _externalPath;

    private string jsonCode;

    /// <summary>
    /// The source of truth for the program; SetLines maps it one to one onto
    /// _codeLines.DataElements, and RunNextCommand relies on index i meaning the same line in both
    /// lists.
    /// </summary>
    protected List<Method> lines = new List<Method>();

    public Method ErrorConstruction { get; set; }

    public Method ErrorMethod { get; set; }

    public List<Method> Lines => lines;

    /// <summary>
    /// Non-null only between the first RunNextCommand step and OnProgramEnd; IsRunning, Stop and
    /// RemoveMethod all test it.
    /// </summary>
    protected Method.Data currentlyRunning;

    public string Path => _externalPath;

    /// <summary> Запущен ли код!</summary>
    public bool IsRunning
    {
        get
        {
            if (currentlyRunning != null)
            {
                return true;
            }

            return false;
        }
    }

    public bool playCode = false;

    /// <summary> Это окно открыто?</summary>
    public bool Showed => window.activeSelf;


    /// <summary> Выбраный метод!</summary>
    private Method selectedMethod;

    /// <summary>
    /// Index into lines of the line now running; starts at 0 and is reset to 0 by OnProgramEnd, so
    /// each Run starts from the first line.
    /// </summary>
    private int commandIndex;

    public CodeRunEventDetails CodeRunEventDetails { get; private set; }

    void Awake()
    {
        State = new State();
        _externalPath = Application.persistentDataPath + MainSavePathLin;
    }

    private void OnEnable()
    {
        // Only swaps the play button sprite on connect or disconnect; OnDisable removes the same
        // two handlers so they are not registered twice when the object is enabled again.
        serialController.OnDeviceConnected += PlayButtonAvailable;
        serialController.OnDeviceDisconnected += PlayButtonUnAvailable;
    }

    private void OnDisable()
    {
        serialController.OnDeviceConnected -= PlayButtonAvailable;
        serialController.OnDeviceDisconnected -= PlayButtonUnAvailable;
    }

    /// <summary> Показать окно</summary>
    public override void Show()
    {
        base.Show();
        // The editor is empty before CodeEditor is asked to fill in the lesson's code.
        Clear();
        CodeEditor.Instance.SetCodeForLesson();
    }

    /// <summary> Запуск кода</summary>
    public void Run()
    {
        // A fresh State is made before the readiness check, so even a refused run drops the
        // previous run's state.
        State = new State();
        if (!serialController.IsReady)
        {
            LoadingProgress.instance.RedProgramMessageShow(DEVICE_NOT_CONNECT, null, 3f, true);
            return;
        }
        // On a failed check each block restores its empty slots and the view is redrawn before
        // snapping, because the check may have removed slots; ErrorMethod must have been set
        // during the check.
        if (ClearAllEmptyAndCheck() == false)
        {
            foreach (var method in lines)
            {
                method.RestoreEmpty();
            }
            SetLines();
            _codeLines.SnapToError(ErrorMethod.DataID);
            return;
        }

        playCode = true;
        // SetLines and ForceUpdateCanvases come before execution so the view shows the lines
        // without the removed trailing empty slot.
        SetLines();
        Canvas.ForceUpdateCanvases();
        QuestController.ShutUpEveryoneNPC();

        SerialArduinoDevice.Instance.StopAllCoroutines();

        Terminal.Instance.Show();
        AddRunEvent();
        SetButtonsForStop();
        RunNextCommand();
    }

    private void AddRunEvent()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, RUN_CODE);
        CodeRunEventDetails = new CodeRunEventDetails();
    }

    private void AddStopProgramEvent()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, RUN_CODE, CodeRunEventDetails);
    }

    /// <summary>
    /// Static entry point; the null-conditional drops occasions before the first run, while after a
    /// run the last details object stays in place and keeps collecting.
    /// </summary>
    public static void AddCodeRunOccasion(CodeRunOccasion occasion)
    {
        CodeEditor.Instance.Code.CodeRunEventDetails?.AddOccasion(occasion);
    }
    
    private void Run(int i)
    {
        if (i >= _codeLines.DataElements.Count)
        {
            OnProgramEnd();
            return;
        }

        currentlyRunning = (_codeLines.DataElements[i] as Method.Data);
        
        currentlyRunning?.CodeLineGui.RunAsync(State, () =>
        {
            Run(++i);
        });
    }

    private void RunNextCommand()
    {
        // Past the last line the run ends normally. With three lines, indexes 0, 1 and 2 run, then
        // 3 >= 3 calls Stop(false); currentlyRunning still points at the last line, so Stop does
        // the cleanup.
        if (commandIndex >= lines.Count)
        {
            Stop(false);
            AddStopProgramEvent();
            return;
        }

        currentlyRunning = (_codeLines.DataElements[commandIndex] as Method.Data);

        // The next line starts only from this callback, so lines run strictly one after another.
        lines[commandIndex].GetExistingData().CodeLineGui.RunAsync(State, () =>
        {
            commandIndex++;
            RunNextCommand();
        });
    }

    public void RunNextFromEmptyConstruction()
    {
        // Pre-increments, so the current line is skipped rather than rerun; finishing this way
        // reports an interrupted run through Stop(true). Example: commandIndex 4 with 5 lines
        // becomes 5 and stops.
        if (++commandIndex >= lines.Count)
        {
            Stop(true);
            AddStopProgramEvent();
            return;
        }

        currentlyRunning = (_codeLines.DataElements[commandIndex] as Method.Data);

        lines[commandIndex].GetExistingData().CodeLineGui.RunAsync(State, () =>
        {
            commandIndex++;
            RunNextCommand();
        });
    }

    public void SnapToRunMethod(string dataID)
    {
        _codeLines.SnapTo(dataID);
    }

    private void OnProgramEnd(bool interrupted = false)
    {
        // The interrupted flag goes to CodeEditor.OnResult; commandIndex and currentlyRunning are
        // reset last, so IsRunning stays true until the cleanup above has finished.
        playCode = false;

        SerialArduinoDevice.Instance.Stop();
        SerialArduinoDevice.Instance.RemoveResponseListener();

        Terminal.Instance.Hide();
        CodeEditor.Instance.OnResult(State, interrupted);
        SetButtonsForRun();

        commandIndex = 0;
        currentlyRunning = null;
    }

    private void SetButtonsForStop()
    {      
        // Turns off the 2D collider of every NPC that has one for the duration of the run;
        // SetButtonsForRun turns them back on.
        foreach (var npc in QuestController.NPCs)
        { 
            var collider = npc.GetComponent<Collider2D>();
            if (collider != null)
            {
                collider.enabled = false;
            }
        }
        
        CodeEditor.Instance.ChangeLessonButtonsOff();
        CodeEditor.Instance.CodeButtonOff();
        selectLessonButton.gameObject.SetActive(false);
        stopButton.gameObject.SetActive(true);
        PlayButtonOff();
    }
    
    private void SetButtonsForRun()
    {
        foreach (var npc in QuestController.NPCs)
        {
            var collider = npc.GetComponent<Collider2D>();
            if(collider!=null)
            {
                collider.enabled = true;
            }
        }
        StartCoroutine(SetButtons());
    }

    public void PlayButtonOff()
    {
        playButton.gameObject.SetActive(false);
    }

    public void PlayButtonOn()
    {
        playButton.gameObject.SetActive(true);
    }

    public void PlayButtonUnAvailable()
    {
        // Changes only the sprite; whether the button can be clicked is set in SetLines and by
        // PlayButtonOn and PlayButtonOff.
        playButtonImage.sprite = unAvaliblePlayButtonSprite;
    }

    public void PlayButtonAvailable()
    {
        playButtonImage.sprite = avaliblePlayButtonSprite;
    }

    private IEnumerator SetButtons()
    {
        stopButton.gameObject.SetActive(false);
        // The stop button is hidden at once, but the lesson, play and lesson-change buttons come
        // back only after this wait on !Showed ends.
        yield return new CustomWaitForBoolean(() => !Showed);
        // Uses the same threshold as SetLines, which turns the clear button off when there are
        // fewer than two lines.
        if (Lines.Count > 1)
        {
            CodeEditor.Instance.ClearCodeButtonOn();
        }
        selectLessonButton.gameObject.SetActive(true);
        PlayButtonOn();
        CodeEditor.Instance.ChangeLessonButtonsOn();
    }

    /// <summary> Добавляет метод в код </summary>
    public void AddLine(Method method)
    {
        // Three cases: into an empty list or for an EmptyMethod the block is appended; otherwise
        // it replaces the selected slot; with no selected slot in lines it is passed to every
        // Construction. The mask is set on lines[0], which is the new block only when the list was
        // empty.
        if (lines.Count == 0 || method is EmptyMethod)
        {
            lines.Add(method);
            lines[0].SetInsideEditorMask();
        }
        else
        {
            int index = lines.IndexOf(selectedMethod);

            if (index != -1)
            {
                lines[index] = method;
                selectedMethod = null;
                lines[index].SetInsideEditorMask();
                if (lines[index].IsContinued)
                {
                    lines[index].SetRunTimer();
                }

                if (method is Construction)
                {
                    // A new Construction gets an empty slot inside it from the editor to hold its
                    // body.
                    method.AddMethod(CodeEditor.Instance.GetEmptyMethodObject());
                }
            }
            else
            {
                foreach (var m in lines)
                {
                    if (m is Construction)
                    {
                        m.AddMethod(method);
                    }
                }
            }

            CodeEditor.Instance.ClearCodeButtonOn();
        }

        // Keeps a selected empty slot for the next block; if lines has none, the editor adds one.
        if (!FindEmptySlot())
        {
            CodeEditor.Instance.AddEmpty();
        }

        SetLines();

        Canvas.ForceUpdateCanvases();

        // Snaps only when the new block got view data during SetLines.
        if (_codeLines.DataElements.Count != 0 && method.GetExistingData() != null)
            _codeLines.SnapTo(method.DataID);
    }

    /// <summary> Выбирает первый пустой слот </summary>
    public bool FindEmptySlot()
    {
        // Only top-level lines are searched, and the first EmptyMethod wins.
        foreach (var line in lines)
        {
            if (line is EmptyMethod)
            {
                SelectEmptyMethod(line as EmptyMethod);
                return true;
            }
        }

        return false;
    }

    /// <summary> Выбирает пустой слот </summary>
    public void SelectEmptyMethod(EmptyMethod method)
    {
        // Removes the highlight from the previous slot before moving the selection; its GUI is
        // cast to EmptyMethodGUI.
        if (selectedMethod != null && selectedMethod.GetExistingData() != null)
        {
            (selectedMethod.GetExistingData().CodeLineGui as EmptyMethodGUI).ClearSelection();
        }

        selectedMethod = method;

        if (selectedMethod.GetExistingData() != null)
        {
            (selectedMethod.GetExistingData().CodeLineGui as EmptyMethodGUI).SetSelection();

            CodeEditor.Instance.RequiredType = Require;

            // The palette switches to class 0 for SensorsAndComands and class 1 for Logic; any
            // other type leaves the palette as it is.
            if (selectedMethod.NextMethodType == Method.MethodType.SensorsAndComands)
            {
                CodeEditor.Instance.SelectClassByIndex(0);
            }

            if (selectedMethod.NextMethodType == Method.MethodType.Logic)
            {
                CodeEditor.Instance.SelectClassByIndex(1);
            }
        }
    }

    /// <summary> Очищает в коде пустые методы! </summary>
    private bool ClearAllEmptyAndCheck()
    {
        // A program whose first line is still an empty slot is refused, and that line is marked as
        // the error.
        if (lines[0] is EmptyMethod)
        {
            lines[0].GetExistingData().CodeLineGui.ErrorSelect();
            lines[0].SetErrorMetodForRun(null);
            return false;
        }

        // Only one trailing empty slot is removed: [Move, Turn, Empty] becomes [Move, Turn]; inner
        // empty slots are left for PrepareForRun to judge.
        if (lines[lines.Count - 1] is EmptyMethod)
        {
            lines.RemoveAt(lines.Count - 1);
        }

        foreach (var method in lines)
        {
            // Stops at the first block that fails, puts an empty slot back through the editor and
            // skips the rest of the check.
            if(method.PrepareForRun() == false)
            {
                CodeEditor.Instance.AddEmpty();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Очищает весь код!
    /// </summary>
    public void ClearCode()
    {
        lines.Clear();
        SetLines();
    }

    /// <summary>
    /// Восстанавливает код после запуска программы! 
    /// </summary>
    private void RestoreAllEmpty()
    {
        // Adds the editor's placeholder back through AddLine, which also redoes selection and
        // SetLines, then lets every block restore its own inner empty slots.
        AddLine(CodeEditor.Instance.GetPlaceHolderInsideEditor());

        foreach (var method in lines)
        {
            method.RestoreEmpty();
        }
    }

    /// <summary> Устанавливает код извне! </summary>
    public void SetCode(List<Method> code)
    {
        // Takes the caller's list object itself and expects its last element to be an EmptyMethod
        // to select.
        lines = code;
        SetLines();
        SelectEmptyMethod(lines[lines.Count - 1] as EmptyMethod);
    }

    /// <summary> Метод вызываемый при обновлении кода вне окна Code (например удаление робо-блока) </summary>
    public void OnUserUpdate()
    {
        // A running program is stopped before the view is rebuilt for the changed code.
        Stop();
        CodeEditor.Instance.RequiredType = Require;
        SetLines();
        Canvas.ForceUpdateCanvases();
        _codeLines.SnapTo(null);
    }

    /// <summary> Остановка по кнопке интерфейса! </summary>
    public void StopWithButton()
    {
        Stop();
        AddStopProgramEvent();
    }

    /// <summary> Остановка программы!</summary>
    public void Stop(bool interrupted = true)
    {
        // playCode is cleared even when nothing runs; in that case no restore or OnProgramEnd
        // follows.
        playCode = false;

        if (currentlyRunning == null)
        {
            return;
        }

        // Breaks the running line, restores the empty slots removed before the run, redraws, then
        // ends the run.
        currentlyRunning.Break();
        RestoreAllEmpty();
        SetLines();

        OnProgramEnd(interrupted);
    }

    /// <summary> Необходимый тип методов</summary>
    public Method.MethodType Require => selectedMethod.NextMethodType;

    private void SetLines()
    {
        // Rebuilds every view item and passes RemoveMethod as each item's remove callback; play is
        // clickable only when at least one item exists.
        _codeLines.DataElements = lines.Select((method) => method.InitAndGetMethodData(RemoveMethod)).Cast<object>().ToList();

        playButton.interactable = _codeLines.DataElements.Count > 0;

        {
            // Selection is reapplied so the new view items show the highlight again.
            if (selectedMethod != null)
                SelectEmptyMethod(selectedMethod as EmptyMethod);
        }

        if (Lines.Count < 2)
        {
            CodeEditor.Instance.ClearCodeButtonOff();
        }
    }

    private void RemoveMethod(Binder data)
    {
        // Removal is ignored while a program runs.
        if (currentlyRunning != null) return;

        Method.Data DataMethod = (Method.Data)data;

        int lineIndex = lines.IndexOf(DataMethod.GetMethod);
        if (lineIndex != -1)
        {
            lines[lineIndex].RunTimer = null;
        }

        // The block is removed from the top level and from the first Construction that reports
        // holding it; removing a Construction moves the selection to the first top-level empty
        // slot.
        lines.Remove(DataMethod.GetMethod);

        foreach (Method m in lines)
        {
            if (m is Construction)
                if ((m as Construction).RemoveMethod(DataMethod.GetMethod))
                    break;
        }

        if (DataMethod.GetMethod is Construction)
        {
            FindEmptySlot();
        }
        DataMethod.DestroyMethod();

        SetLines();

        Canvas.ForceUpdateCanvases();
    }

    /// <summary> Очищает код </summary>
    public void Clear()
    {
        lines.Clear();
        foreach (var line in lines)
        {
            UnityEngine.Object.Destroy(line);
        }
        SetLines();
        selectedMethod = null;
    }

    public void ReportIAMUnavailable(Class cl)
    {
        // Keeps only top-level lines whose Class is not cl, compared by reference, then stops and
        // redraws through OnUserUpdate.
        List<Method> remainingLines = new List<Method>();
        foreach (var line in lines)
        {
            if (line.Class != cl)
            {
                remainingLines.Add(line);
            }
        }
        lines = remainingLines;

        OnUserUpdate();
    }

    public void SaveCode()
    {
        // Run only to remove the trailing empty slot so it is not saved; RestoreAllEmpty below
        // puts it back.
        ClearAllEmptyAndCheck();
        CodeSaveObject[] saveObjects = new CodeSaveObject[lines.Count];
        for (var l = 0; l < lines.Count; l++)
        {
            saveObjects[l] = lines[l].GetSaveObject();
        }
        var json = JsonConvert.SerializeObject(saveObjects);
        // The JSON is built on the calling thread; only the file write runs through
        // SafeTaskRunner, so the lines can be restored at once.
        SafeTaskRunner.Run(() =>
        {
            File.WriteAllText(Path, json);
            Debug.LogError("SAVED: " + Path);
        });
        RestoreAllEmpty();
        SetLines();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.RobotCodeSaved);
    }

    public void LoadCode()
    {
        CodeSaveObject[] data;
        // When the file does not exist nothing is generated, but the loaded event is still
        // recorded.
        if (File.Exists(Path))
        {
            data = JsonConvert.DeserializeObject<CodeSaveObject[]>(File.ReadAllText(Path));
            CodeEditor.Instance.GenerateCodeFromText(data);
        }
        EventProcessor.Instance.AddEvent(UserEventType.EventType.RobotCodeLoaded);
    }
}
