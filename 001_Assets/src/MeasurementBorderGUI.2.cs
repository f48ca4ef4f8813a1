/*
 * Edits one labelled numeric border value for a task. For a sound border, the number field is
 * replaced by a quadrant picker, and the value stores a KVADRANT as a whole number. For other
 * borders, typed text is parsed with the invariant culture. Accepted edits are passed on through
 * TaskEditor.SaveBorders.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Globalization;


public class MeasurementBorderGUI : DataBinded
{
    [SerializeField] Text _text;
    [SerializeField] InputField _inputField;

    [SerializeField] Text unit;
    public Text Unit { get { return unit; } set { unit = value; } }

    [SerializeField] GameObject soundWindow;
    [SerializeField] Text soundText;
    public Text SoundText { get { return soundText; } }

    [SerializeField] GameObject soundList;

    /// <summary>
    /// The bound border. Its label also decides whether the sound picker is used.
    /// </summary>
    public BorderData _borderData;

    public class BorderData
    {
        internal string label;

        internal double value;
    }

    public override void SetData(object data)
    {
        _borderData = data as BorderData;
        base.SetData(_borderData);

        if (_borderData != null && TaskEditor.Instance.SoundBorder(_borderData.label))
        {
            if (TaskEditor.Instance.IsEditMode)
            {
                // The double is cast to int, which truncates, so a stored 2.0 selects quadrant 2.
                var kv = (int)_borderData.value;
                ChangeTextForSoundTask(kv);
            }
            else ChangeTextForSoundTask((int)KVADRANT.ERROR);
            window.SetActive(false);
            soundWindow.SetActive(true);
        }
        else
        {
            // The normal window is shown for any non-null argument, even one that is not a
            // BorderData. In that case the method returns below, leaving the texts unchanged.
            window.SetActive(data != null);
            soundWindow.SetActive(false);
        }

        if (_borderData == null) return;
        _text.text = _borderData.label;
        // "R" formats with invariant culture at full precision, matching the invariant parsing.
        _inputField.text = _borderData.value.ToString("R", CultureInfo.InvariantCulture);
    }

    public override object GetData()
    {
        return _borderData;
    }

    public override void EditData()
    {
        try
        {
            // If the text does not parse, the exception is swallowed: the value keeps its old
            // number and nothing is saved.
            _borderData.value = Double.Parse(_inputField.text, CultureInfo.InvariantCulture);
            TaskEditor.Instance.SaveBorders();
        }
        catch (Exception)
        {
        }
    }

    public void OnEndEdit()
    {
        try
        {
            _borderData.value = Double.Parse(_inputField.text, CultureInfo.InvariantCulture);
            TaskEditor.Instance.SaveBorders();
        }
        catch (Exception)
        {
            // "R" round-trips, so restoring the text from the stored value and parsing it again
            // yields exactly the same double.
            _inputField.text = _borderData.value.ToString("R", CultureInfo.InvariantCulture);
            _borderData.value = Double.Parse(_inputField.text, CultureInfo.InvariantCulture);
        }
    }


    public void SoundTaskBorder(int kvadrant)
    {
        // The quadrant is stored as the border's numeric value before saving.
        _borderData.value = kvadrant;
        soundList.SetActive(false);
        TaskEditor.Instance.SaveBorders();
        ChangeTextForSoundTask(kvadrant);
        TaskEditor.Instance.ChangeStateButtonInThirdWin(true);
    }

    /// <summary>
    /// Maps a quadrant number to its label. Any number that matches no listed case gets the
    /// interface_label_283 text.
    /// </summary>
    void ChangeTextForSoundTask(int state)
    {
        switch (state)
        {
            case (int)KVADRANT.FIRST:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_277");
                break;
            case (int)KVADRANT.SECOND:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_278");
                break;
            case (int)KVADRANT.THIRD:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_279");
                break;
            case (int)KVADRANT.FOURTH:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_280");
                break;
            case (int)KVADRANT.UPPER_EDGE:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_281");
                break;
            case (int)KVADRANT.LOWER_EDGE:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_282");
                break;
            default:
                soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_283");
                break;
        }
    }

    public void ShowSoundTaskWindow()
    {
        if (!soundList.activeSelf)
        {
            soundList.SetActive(true);
            // The interface_label_283 text means nothing has been chosen, so no item is
            // highlighted. Otherwise First expects exactly one child KvadrantImage whose
            // currentKvadrant equals the stored value, and it throws if there is none.
            if (soundText.text != LanguageControl.languagecontrol.GetbyIndex("interface_label_283"))
            {

                soundList.GetComponentsInChildren<KvadrantImage>().First(kv => kv.currentKvadrant == _borderData.value).ChangeBackground(true);
                foreach (var c in soundList.GetComponentsInChildren<KvadrantImage>().Where(kv => kv.currentKvadrant != _borderData.value)) c.ChangeBackground(false);
            }
        }
        else soundList.SetActive(false);
    }

    public void CloseSoundList(bool state)
    {
        soundList.SetActive(state);
    }
}
