/*
 * One sensor channel button in the configuration window. Init shows the channel's name and colours
 * the button from its GUI conditions, and the toggle records whether the channel is selected.
 */
using CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single sensor channel in configuration window
/// </summary>
public class SingleSensor : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI sensorNameText;
    [SerializeField] private Image sensorButtonImage;
    [SerializeField] private Button sensorButton;

    [SerializeField] private Color32 defaultColor;
    [SerializeField] private Color32 attachedColor;
    [SerializeField] private Color32 choosedColor;

    [SerializeField] private Toggle sensorToggle;

    public void Init(string name, GUIConditionsOfSensorButton guiConditionsOfSensorButton)
    {
        SetName(name);
        UpdateButtonState(guiConditionsOfSensorButton);
    }

    private void SetName(string name)
    {
        sensorNameText.text = name;
    }

    /// <summary>
    /// Chosen takes priority over attached: a sensor that is both gets choosedColor, and one that
    /// is neither keeps defaultColor.
    /// </summary>
    private void UpdateButtonState(GUIConditionsOfSensorButton guiConditionsOfSensorButton)
    {
        var color = defaultColor;
        if (guiConditionsOfSensorButton.IsChosen)
        {
            color = choosedColor;
        }
        else if (guiConditionsOfSensorButton.IsAttached)
        {
            color = attachedColor;
        }

        sensorButtonImage.color = color;
    }

    public void SetToggle(bool isOn)
    {
        sensorToggle.isOn = isOn;
    }

    /// <summary>
    /// Selection comes straight from the toggle, so it reflects whatever SetToggle or the user set
    /// last.
    /// </summary>
    public bool IsSelected()
    {
        return sensorToggle.isOn;
    }
}
