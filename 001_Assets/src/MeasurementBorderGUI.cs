/*
 * Binds one BorderData, a label with a numeric value, to either a numeric input field or a
 * sound-choice list. The list is used for borders that TaskEditor.SoundBorder reports, and the
 * index of the chosen entry is stored as the value. Typed edits are parsed into the value and then
 * saved through TaskEditor.SaveBorders. A list choice saves the same way and updates the label.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Вспомогательный класс.
// Обрабатываем измерения только одного датчика (Датчик записывается в data).
public class MeasurementBorderGUI : DataBinded
{
    [SerializeField] Text _text;
    [SerializeField] InputField _inputField;
    [SerializeField] private Text unit;
    [SerializeField] GameObject soundWindow;
    [SerializeField] Text soundText;
    [SerializeField] private GameObject soundList;

    public Text Unit
    {
        get { return unit; }
        set { unit = value; }
    }

    public Text SoundText => soundText;

    public BorderData _borderData;

    public override void SetData(object data)
    {
        _borderData = data as BorderData;
        base.SetData(_borderData);

        // In edit mode the stored value is truncated to an int choice, so 2.0 shows label_279.
        // Otherwise 6 is used, which falls to the default "no choice" label.
        if (_borderData != null && TaskEditor.Instance.SoundBorder(_borderData.label))
        {
            if (TaskEditor.Instance.IsEditMode)
            {
                ChangeTextForSoundTask((int)_borderData.value);
            }
            else
                ChangeTextForSoundTask(6);

            window.SetActive(false);
            soundWindow.SetActive(true);
        }
        else
        {
            // The window's visibility follows whether data was passed, not whether it cast to
            // BorderData.
            window.SetActive(data != null);
            soundWindow.SetActive(false);
        }

        if (_borderData == null)
            return;

        _text.text = _borderData.label;
        _inputField.text = _borderData.value.ToString();
    }

    public override object GetData()
    {
        return _borderData;
    }

    public override void EditData()
    {
        try
        {
            // Parse failures are swallowed here, so the value stays unchanged and the typed text
            // stays in the field.
            _borderData.value = ConvertToDouble(_inputField);

            TaskEditor.Instance.SaveBorders();
        }
        catch (Exception e)
        {
        }
    }

    public void OnEndEdit()
    {
        try
        {
            _borderData.value = ConvertToDouble(_inputField);
            TaskEditor.Instance.SaveBorders();
        }
        catch (Exception e)
        {
            // On a bad entry the field is refilled with the kept value in invariant form and
            // parsed back, so the text and the value agree again.
            _inputField.text = _borderData.value.ToString(CultureInfo.InvariantCulture);
            _borderData.value = double.Parse(_inputField.text, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The chosen index becomes the border value; the list closes, borders are saved, the label
    /// updates and TaskEditor's third-window button is enabled.
    /// </summary>
    public void SoundTaskBorder(int kvadrant)
    {
        _borderData.value = kvadrant;
        soundList.SetActive(false);
        TaskEditor.Instance.SaveBorders();
        ChangeTextForSoundTask(kvadrant);
        TaskEditor.Instance.ChangeStateButtonInThirdWin(true);
    }

    /// <summary>
    /// States 0 to 5 each have their own label. Any other state gets label_283, which
    /// ShowSoundTaskWindow treats as "nothing chosen".
    /// </summary>
    private void ChangeTextForSoundTask(int state)
    {
        switch (state)
        {
            case 0: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_277"); break;
            case 1: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_278"); break;
            case 2: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_279"); break;
            case 3: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_280"); break;
            case 4: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_281"); break;
            case 5: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_282"); break;
            default: soundText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_283"); break;
        }
    }

    public void ShowSoundTaskWindow()
    {
        if (!soundList.activeSelf)
        {
            soundList.SetActive(true);
            // Highlighting runs only when a choice is shown, marking the entry whose
            // currentKvadrant equals the value and clearing all others.
            if (soundText.text != LanguageControl.languagecontrol.GetbyIndex("interface_label_283"))
            {
                soundList.GetComponentsInChildren<KvadrantImage>().First(kv => kv.currentKvadrant == _borderData.value).ChangeBackground(true);
                foreach (var item in soundList.GetComponentsInChildren<KvadrantImage>().Where(kv => kv.currentKvadrant != _borderData.value))
                {
                    item.ChangeBackground(false);
                }
            }
        }
        else
            soundList.SetActive(false);
    }

    public void CloseSoundList(bool state)
    {
        soundList.SetActive(state);
    }

    /// <summary>
    /// Commas are turned into dots in the field, then the text is parsed invariantly; bad text
    /// throws for the caller to handle.
    /// </summary>
    double ConvertToDouble(InputField field)
    {
        if (field.text.Contains(","))
            field.text = field.text.Replace(",", ".");

        return double.Parse(field.text, CultureInfo.InvariantCulture);
    }

    public class BorderData
    {
        internal string label;
        internal double value;
    }
}
