/*
 * Base for program blocks bound to a robot class. Run prints the start log to the terminal and
 * records the block in the shared State. When a stop callback is given, Run calls it with
 * ReturnValue after MethodRunTime seconds; Break cancels that pending call. Data binds the block
 * to its GUI line, the MethodType flags filter which blocks may follow it, and the run timer and
 * repeat value decide how long a run lasts.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class Method : CodeElement, IPrefabHolder, IBreakable, IRunTimer {

    public class Data : Binder, IPrefabHolder {
        public string label;
        public Sprite classSprite;
        public GameObject prefab;

        public CodeLineGUI CodeLineGui {
            get {
                return (CodeLineGUI) view;
            }
        }

        public Method GetMethod {
            get {
                return (Method) owner;
            }
        }

        public GameObject Prefab{
            get
            {
                return prefab;
            }
        }

        public void DestroyMethod () {
            // Destroys the whole GameObject of the owning Method, not just this data.
            UnityEngine.Object.Destroy (((Method) owner).gameObject);
        }
    }

    [SerializeField] protected Class _class;

    public const string DELIMITER = ".";
    private float repeatValue = float.NaN;

    public float RepeatValue {
        get {
            return repeatValue;
        }
        set {
            this.repeatValue = value;
        }
    }

    protected MethodType _nextMethodtype = MethodType.Any;

    /// <summary>
    /// Zero counts as unset: RepeatValue 0 gives NaN, 3 gives 3, and NaN stays NaN.
    /// </summary>
    public float Value {
        get {
            if (RepeatValue == 0)
                return float.NaN;
            else
                return RepeatValue;
        }
    }

    public virtual MethodType NextMethodType {
        get { return _nextMethodtype; }
        set { _nextMethodtype = value; }
    }

    /// <summary>
    /// Returns this so a mask can be set while the method is passed along.
    /// </summary>
    private Method SetMask (MethodType mask) {
        this._nextMethodtype = mask;
        return this;
    }

    public virtual Method SetInsideConstructionMask(){
        return SetMask (insideConstructionMask);
    }

    public virtual Method SetConditionOperatorMask(){
        return SetMask (conditionOperatorMask);
    }

    public virtual Method SetConditionValueMask(){
        return SetMask (conditionValueMask);
    }

    public virtual Method SetInsideEditorMask(){
        return SetMask (insideEditorMask);
    }

    protected MethodType insideConstructionMask = MethodType.SensorsAndComands;
    protected MethodType conditionOperatorMask = MethodType.Logic;
    protected MethodType conditionValueMask = MethodType.NumberAndSensors;
    protected MethodType insideEditorMask = MethodType.ConstructionAndComandsAndSensors;

    /// <summary>
    /// Bit flags: each base type has one bit, the combinations OR those bits together, and Any sets
    /// all 32 bits.
    /// </summary>
    public enum MethodType : uint {
        Any = uint.MaxValue,
            Logic = 1 << 0,
            Construction = 1 << 1,
            Commands = 1 << 2,
            Number = 1 << 3,
            Sensors = 1 << 4,
            Repeat = 1 << 5,
            SensorsAndComands = Sensors | Commands,
            NumberAndSensors = Number | Sensors,
            ConstructionAndComandsAndSensors = Commands | Construction | Sensors    
    }

    public virtual MethodType Type {
        get {
            return MethodType.Any;
        }
    }

    protected System.Action<string> onStop;
    protected string log;
    protected Data _data;
    public virtual bool AddMethod (Method method) {
        return true;
    }

    [SerializeField]
    protected bool continued, repeatable;

    public virtual bool PrepareForRun()
    {
        return true;
    }

    public void SetErrorMetodForRun(Construction construction)
    {
        CodeEditor.Instance.Code.ErrorMethod = this;
        CodeEditor.Instance.Code.ErrorConstruction = construction;
    }

    public virtual void Run(State state, Action<string> onStop) {
        this.onStop = onStop;
        Print ();
        UpdateState (state);
        // A null callback ends the run here with no scheduled stop. Subclasses rely on this and
        // assign onStop afterwards, so they can stop on device replies instead.
        if (onStop == null)
            return;
        Stop ();
    }

    public virtual void RestoreEmpty(){ 
    
    }

    protected virtual void UpdateState(State state) {
        // Records the condition under the owning class's id, with this method's id as the item.
        state.Set(_class.id, new QuestData.Condition() {type = _class.id, item = id});
    }

    public virtual void Stop () {
        // Invoke calls by method name, so RunOnStop must keep that name; the delay is
        // MethodRunTime seconds.
        if (onStop != null)
            Invoke ("RunOnStop", MethodRunTime);
    }

    public virtual float MethodRunTime {
        get {
            if (HasRunTimerValue) {
                return RunTimer.Value;
            } else
                return 1.4f;
        }
    }

    public virtual string ReturnValue {
        get {
            return null;
        }
    }

    public virtual void RunOnStop () {
        onStop.Invoke (ReturnValue);
    }

    public void Print () {
        Terminal.Instance.Clear ();
        GetLog ();
    }

    protected int logsRecieved;
    protected const string BASE_LOG_ID = "robots_label_5";
    protected const string VALUE_FOR_LOG = " ({0})";

    protected virtual void GetLog () {
        OnGetLog (LanguageControl.languagecontrol.GetbyIndex (BASE_LOG_ID));
    }

    protected virtual void OnGetLog (string log) {
        // Lines starting with "fin:" are neither printed nor recorded in the run log.
        if (log.StartsWith ("fin:"))
            return;
        Terminal.Instance.Print (Sprite, Label, log);
        LogRun (log);
    }

    protected void LogRun(string log)
    {
        // For continued methods the entry label gains the repeat value in parentheses.
        // Constructions log their own details instead of the line.
        Code.AddCodeRunOccasion(new CodeRunOccasion(Label + ValueForLog, ConstructionDetails ?? log, id));
    }
    private string ValueForLog
    {
        get
        {
            if (!IsContinued)
                return null;
            return string.Format(VALUE_FOR_LOG, RepeatValue);
        }
    }

    private string ConstructionDetails
    {
        get
        {
            if (this is Construction)
            {
                return (this as Construction).GetLogInfo();
            }
            return null;
        }
    }

    public virtual void Break () {
        // CancelInvoke drops every pending Invoke on this component, and clearing onStop turns any
        // later Stop into a no-op.
        CancelInvoke ();
        onStop = null;
    }

    public Class Class {
        get {
            return _class;
        }
    }

    public virtual Method.Data InitAndGetMethodData (Action<Binder> OnSelect) {
        Data data = new Data (){id = id, label = FullLabel, sprite = sprite, classSprite = Class.Sprite, OnSelect = OnSelect, owner = this, prefab = Prefab};
        // Each call replaces the cached data that GetExistingData returns.
        _data = data;
        return data;
    }

    public Data GetExistingData(){
        return _data;
    }

    protected virtual string FullLabel {
        get {
            return Class.Label + DELIMITER + Label;
        }
    }

    public virtual string Command {
        get {
            return null;
        }
    }

    public override bool IsAvailable {
        get {
            return _class.IsAvailable;
        }
    }

    public static MethodType ExcludeMethodTypeMask (MethodType excludeMask) {
        // XOR with all bits gives the complement: excluding Logic leaves every bit set except the
        // lowest.
        return MethodType.Any ^ excludeMask;
    }

    public virtual int LogCount {
        get {
            return 1;
        }
    }

    protected bool IsCommonLog (string msg) {
        // Lets subclasses recognise the start-of-run line and print it without counting it as a
        // reply.
        return LanguageControl.languagecontrol.GetbyIndex (BASE_LOG_ID) == msg;
    }

    public virtual GameObject Prefab {
        get {
            return null;
        }
    }

    public Method Copy (Action<Binder> OnSelect) {
        // The copy is a plain Method that shares this one's class, callback, sprite, id and change
        // handler; subclass overrides do not carry over.
        Method copy = new Method () {
            _class = this._class,
                onStop = this.onStop,
                log = this.log,
                sprite = this.sprite,
                id = this.id,
                OnChange = this.OnChange
        };
        copy.InitAndGetMethodData (OnSelect);
        return copy;
    }

    //навыки
    [SerializeField] protected float standartMethodTime = 1;

    public void SetStandartRepeatValue()
    {
        repeatValue = standartMethodTime;

        if (IsRepeatable)
        {
            // Repeatable methods start at 1 whatever standartMethodTime holds; for example, 2.5 is
            // replaced by 1.
            repeatValue = 1;
        }
    }
    public bool IsContinued{
        get
        {
            return continued;
        }
    }

    public bool IsRepeatable
    {
        get
        {
            return repeatable;
        }
    }

    //схороняемость
    public virtual CodeSaveObject GetSaveObject()
    {
        // Subclasses that can be saved override this; the base returns null.
        return null;
    }
    //таймер необходимости ожидания
    public IRunTimer RunTimer { get; set; }

    public void SetRunTimer()
    {
        // Makes the method its own timer, so MethodRunTime reads Value. RepeatValue 3 gives 3
        // seconds, while 0 or NaN falls back to the default: 1.4, or 2.1 in CommandSendMethod.
        this.RunTimer = this;
    }

    protected bool HasRunTimerValue
    {
        get
        {
            return this.RunTimer != null && !float.IsNaN(this.RunTimer.Value);
        }
    }


    //Эффекты невозможности выполнения
    public override void UnavailableAction(Binder data)
    {
        // Runs the data's select callback directly even though the element is unavailable.
        data._onSelect(data);
    }
}
