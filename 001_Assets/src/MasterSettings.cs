using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The teacher's settings windows of the school labs: the panel with the settings button, the tutor
/// (settings) window, the big window, the window that blocks input while something is sent, the
/// pupils' devices the settings go to, and the message after an upload.
/// </summary>
public class MasterSettings : MonoBehaviour
{
    public static MasterSettings Instance { get; private set; }

    [SerializeField] private GameObject panel;
    [SerializeField] private GameObject tutorWindow;
    [SerializeField] private GameObject bigWindow;
    [SerializeField] private GameObject blockedWindow;
    [SerializeField] private List<Button> settingsButtons;
    [SerializeField] private Text message;
    [SerializeField] private float messageTime = 3f;

    private readonly Dictionary<string, DeviceData> devices = new Dictionary<string, DeviceData>();

    public GameObject BlockedWindow => blockedWindow;

    public bool activeSelfTutorWindow => tutorWindow.activeSelf;

    public bool IsSettingsOrBlockActive => tutorWindow.activeSelf || blockedWindow.activeSelf;

    protected virtual void Awake()
    {
        Instance = this;
    }

    public void ShowPanel(bool state)
    {
        panel.SetActive(state);
    }

    public void ShowWindows(bool state)
    {
        tutorWindow.SetActive(state);
        bigWindow.SetActive(state);
    }

    public void ShowBigWindow(bool state)
    {
        bigWindow.SetActive(state);
    }

    public void ShowBlockedWindow(bool state)
    {
        blockedWindow.SetActive(state);
    }

    public void SetButtonsInteractable(bool state)
    {
        foreach (var button in settingsButtons)
        {
            button.interactable = state;
        }
    }

    /// <summary>
    /// A device ticked or unticked in the list: the settings go to the ticked devices.
    /// </summary>
    public void EditDeviceData(DeviceData data)
    {
        devices[data.hardwareId] = data;
        SettingsController.Instance.Synchronize(devices.Values.Where(device => device.isChecked).Select(device => device.hardwareId).ToList());
    }

    /// <summary>
    /// Shows the upload result for messageTime seconds; saved settings then take effect where the
    /// teacher is (the location behaviour on this object), and the callback runs last.
    /// </summary>
    public IEnumerator ShowMessageAndCallback(bool success, string successLabel, string failLabel, Action callback)
    {
        message.text = LanguageControl.languagecontrol.GetbyIndex(success ? successLabel : failLabel);
        message.gameObject.SetActive(true);
        yield return new CustomWaitForSeconds(messageTime);
        message.gameObject.SetActive(false);
        if (success)
            GetComponent<IMasterSettingsLocationBehaviour>()?.OnSettingsSaved();
        callback?.Invoke();
    }
}
