/*
 * Edits the four numbers of a TaskBreakerData through input fields. SetData copies the bound
 * object's values into a private working copy and shows them as invariant-culture text. Edits
 * parse into that copy only, and SaveBreaker is the one step that writes them back to the bound
 * object. Each edit calls TaskEditor.ChangeBreakers, CorrectInput toggles TaskEditor's buttons by
 * the copy's IsValid, and SelectUnit sets the sensitivity labels from the custom task's location.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class BorderEditGUI : DataBinded
{
    [SerializeField] private Text SensitivityStart;
    [SerializeField] private Text SensitivityStop;
    /// <summary>
    /// The bound object, written only by SaveBreaker; null means SaveBreaker does nothing.
    /// </summary>
    private TaskBreakerData tempBreaker;

    [SerializeField] InputField inputTime;
    [SerializeField] InputField inputWaitTime;
    [SerializeField] InputField deltaStart;
    [SerializeField] InputField deltaStop;

    /// <summary>
    /// Working copy that holds every edit; GetData returns it, so callers see unsaved values.
    /// </summary>
    TaskBreakerData breaker = new TaskBreakerData();

    public Text SensitivityStart1 { get { return SensitivityStart; } }
    public Text SensitivityStop1 { get { return SensitivityStop; } }

    public override void SetData(object data)
    {
        // Data that isn't a TaskBreakerData becomes null and returns early, leaving the copy and
        // the field texts as they were.
        tempBreaker = data as TaskBreakerData;
        base.SetData(tempBreaker);

        if (tempBreaker == null)
            return;

        breaker.time = tempBreaker.time;
        breaker.waitTime = tempBreaker.waitTime;
        breaker.deltaStart = tempBreaker.deltaStart;
        breaker.deltaStop = tempBreaker.deltaStop;

        // InvariantCulture keeps '.' as the decimal mark, matching what ParseInput expects; 2.5
        // shows as "2.5" on any locale.
        inputTime.text = breaker.time.ToString(CultureInfo.InvariantCulture);
        inputWaitTime.text = breaker.waitTime.ToString(CultureInfo.InvariantCulture);
        deltaStart.text = breaker.deltaStart.ToString(CultureInfo.InvariantCulture);
        deltaStop.text = breaker.deltaStop.ToString(CultureInfo.InvariantCulture);
    }

    public void SaveBreaker()
    {
        if (tempBreaker == null)
            return;

        tempBreaker.time = breaker.time;
        tempBreaker.waitTime = breaker.waitTime;
        tempBreaker.deltaStart = breaker.deltaStart;
        tempBreaker.deltaStop = breaker.deltaStop;
    }


    public override object GetData()
    {
        return breaker;
    }

    public bool CheckBreaker()
    {
        // A hidden window always passes the check, whatever the values are.
        return !window.activeSelf || breaker.IsValid;
    }

    public void EditTime()
    {
        if (inputTime == null)
            return;

        // If the text fails to parse, the field keeps its previous value and the typed text stays;
        // only OnEndEdit puts the old text back.
        ParseInput(inputTime, breaker.time, out breaker.time);

        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditWaitTime()
    {
        if (inputWaitTime == null)
            return;

        ParseInput(inputWaitTime, breaker.waitTime, out breaker.waitTime);

        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditDeltaStart()
    {
        if (deltaStart == null)
            return;

        ParseInput(deltaStart, breaker.deltaStart, out breaker.deltaStart);

        TaskEditor.Instance.ChangeBreakers();
    }

    public void EditDeltaStop()
    {
        if (deltaStop == null)
            return;

        ParseInput(deltaStop, breaker.deltaStop, out breaker.deltaStop);

        TaskEditor.Instance.ChangeBreakers();
    }

    /// <summary>
    /// Commas are rewritten to dots in the field itself, then parsed invariantly, so "1,5" becomes
    /// 1.5. Because of that, "1,000" becomes "1.000" and parses as 1. On failure the method returns
    /// def and false.
    /// </summary>
    private bool ParseInput(InputField field, float def, out float value)
    {
        if (field.text.Contains(","))
            field.text = field.text.Replace(",", ".");

        try
        {
            value = float.Parse(field.text, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e)
        {
            value = def;
            return false;
        }
    }

    public void CorrectInput()
    {
        if (breaker.IsValid)
        {
            TaskEditor.Instance.BreakerButtonShowed(true);
            TaskEditor.Instance.DisableButtonBreakerWindowShowed(false);
        }
        else
        {
            TaskEditor.Instance.BreakerButtonShowed(false);
            TaskEditor.Instance.DisableButtonBreakerWindowShowed(true);
        }
    }

    public void OnEndEdit()
    {
        // All four fields are re-checked together, and any bad field gets its kept value back as
        // text; for example "abc" over a time of 3 turns back into "3".
        ChekInput(inputTime, breaker.time, out breaker.time);
        ChekInput(inputWaitTime, breaker.waitTime, out breaker.waitTime);
        ChekInput(deltaStart, breaker.deltaStart, out breaker.deltaStart);
        ChekInput(deltaStop, breaker.deltaStop, out breaker.deltaStop);

        TaskEditor.Instance.ChangeBreakers();
    }

    private void ChekInput(InputField field, float def, out float value)
    {
        if (!ParseInput(field, def, out value))
        {
            field.text = def.ToString(CultureInfo.InvariantCulture);
        }
    }

    public void SelectUnit()
    {
        // Only the eight listed locations set labels; any other location leaves both texts
        // unchanged.
        var name = TaskEditor.Instance.customTask.location;

        switch (name)
        {
            case "temperature":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_196");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_196");
                break;
            case "light":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_197");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_197");
                break;
            case "sound":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_198");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_198");
                break;
            case "magnet":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_199");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_199");
                break;
            case "electricity":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_200");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_200");
                break;
            case "ph":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_201");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_201");
                break;
            case "puls":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_202");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_202");
                break;
            case "power":
                SensitivityStart.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_203");
                SensitivityStop.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_203");
                break;
        }
    }
}
