/*
 * Edits the four float values of a task breaker through a working copy, so the bound object
 * changes only when SaveBreaker runs. SetData copies the bound TaskBreakerData into that copy and
 * fills the input fields with invariant-culture text. Each Edit handler parses one field as the
 * user types, keeps the old value if parsing fails, and notifies TaskEditor. OnEndEdit re-checks
 * all four fields and rewrites any text that does not parse. CheckBreaker and CorrectInput report
 * the copy's validity, and SelectUnit sets the sensitivity unit labels from the current task's
 * location.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System;

public class BorderEditGUI : DataBinded
{
    [SerializeField] private InputField inputTime;
    [SerializeField] private InputField inputWaitTime;
    [SerializeField] private InputField deltaStart;
    [SerializeField] private InputField deltaStop;

    [SerializeField] private Text SensitivityStart;
    [SerializeField] private Text SensitivityStop;
    public Text SensitivityStart1 { get{return SensitivityStart;} }
    public Text SensitivityStop1 { get{return SensitivityStop;} }

    /// <summary>
    /// The object passed to SetData. Edits reach it only when SaveBreaker copies the working values
    /// back.
    /// </summary>
    private TaskBreakerData tempBreaker;

    /// <summary>
    /// The working copy. GetData returns this copy rather than the bound object, so callers see
    /// edits that have not been saved yet.
    /// </summary>
    private TaskBreakerData breaker = new TaskBreakerData();

    public override void SetData(object data) {
        tempBreaker = data as TaskBreakerData;
        base.SetData (tempBreaker);

        // A null or non-breaker argument leaves the working copy and the input texts holding
        // whatever values they had before.
        if (tempBreaker==null) return;

        breaker.time = tempBreaker.time;
        breaker.waitTime = tempBreaker.waitTime;
        breaker.deltaStart =tempBreaker.deltaStart;
        breaker.deltaStop = tempBreaker.deltaStop;

        // Invariant culture matches the invariant parsing in ParseInput, so 1.5 is shown as "1.5"
        // and reads back unchanged on any system locale.
        inputTime.text = breaker.time.ToString(CultureInfo.InvariantCulture);
        inputWaitTime.text = breaker.waitTime.ToString(CultureInfo.InvariantCulture);
        deltaStart.text = breaker.deltaStart.ToString(CultureInfo.InvariantCulture);
        deltaStop.text = breaker.deltaStop.ToString(CultureInfo.InvariantCulture);
    }

    public void SaveBreaker(){
        // Without a bound breaker there is nothing to write back to.
        if (tempBreaker == null) return;

        tempBreaker.time = breaker.time  ;
        tempBreaker.waitTime = breaker.waitTime ;
        tempBreaker.deltaStart =breaker.deltaStart;
        tempBreaker.deltaStop = breaker.deltaStop ;
    }

    public override object GetData ()
    {
        return breaker;
    }

    public bool CheckBreaker()
    {
        // A hidden window passes whatever its values are. A visible one passes only when the
        // working copy reports IsValid.
        return (!window.activeSelf || breaker.IsValid);

    }
    public void EditTime() {
        if(inputTime == null) return;
        // Passing the current value as the fallback means a failed parse leaves time unchanged.
        // For example, time 2 with text "2a" stays 2.
        ParseInput(inputTime, breaker.time,  out breaker.time);
        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditWaitTime() {
        if(inputWaitTime == null) return;
        ParseInput(inputWaitTime, breaker.waitTime, out breaker.waitTime);
        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditDeltaStart() {
        if(deltaStart == null) return;
        ParseInput(deltaStart, breaker.deltaStart, out breaker.deltaStart);
        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditDeltaStop() {
        if(deltaStop == null) return;
        ParseInput(deltaStop, breaker.deltaStop, out breaker.deltaStop);
        TaskEditor.Instance.ChangeBreakers();
    }

    /// <summary>
    /// Returns true with the parsed number, or false with def when float.Parse throws for any
    /// reason. NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
    /// separator, so "1e3" gives 1000 and "1,5" fails.
    /// </summary>
    private bool ParseInput(InputField text, float def, out float value){
        try{
            value = float.Parse(text.text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return true;
        }catch(Exception){
            value = def;
            return false;
        }
    }

    public void CorrectInput(){
        // The two TaskEditor buttons are always set to opposite states: valid input shows the
        // breaker button, invalid input shows the disable button.
        if (breaker.IsValid){
            TaskEditor.Instance.BreakerButtonShowed(true);
            TaskEditor.Instance.DisableButtonBreakerWindowShowed(false);
        }else{
            TaskEditor.Instance.BreakerButtonShowed(false);
            TaskEditor.Instance.DisableButtonBreakerWindowShowed(true);
        }
    }

    public void OnEndEdit(){
        // Each field is checked on its own, so one bad field does not stop the others from being
        // stored.
        ChekInput(inputTime, breaker.time, out breaker.time);
        ChekInput(inputWaitTime, breaker.waitTime, out breaker.waitTime);
        ChekInput(deltaStart, breaker.deltaStart, out breaker.deltaStart);
        ChekInput(deltaStop, breaker.deltaStop, out breaker.deltaStop);

        // TaskEditor is notified once, after all four fields are settled.
        TaskEditor.Instance.ChangeBreakers();
    }

    private void ChekInput(InputField text, float def, out float value){
        // On failure the text is reset to the previous value, so the field shows the number that
        // is actually stored.
        if(!ParseInput(text, def, out value)){
            text.text = def.ToString(CultureInfo.InvariantCulture);
        }
    }

    public void SelectUnit()
    {
        // Both labels always get the same unit text. A location that matches no case leaves the
        // labels as they were.
        switch (TaskEditor.Instance.customTask.location)
        {
            case "temperature":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_196");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_196");
                break;
            case "light":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_197");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_197");
                break;
            case "sound":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_198");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_198");
                break;
            case "magnet":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_199");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_199");
                break;
            case "electricity":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_200");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_200");
                break;
            case "ph":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_201");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_201");
                break;
            case "puls":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_202");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_202");
                break;
            case "power":
                SensitivityStart.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_203");
                SensitivityStop.text=LanguageControl.languagecontrol.GetbyIndex("interface_label_203");
                break;
        }
    }
}
