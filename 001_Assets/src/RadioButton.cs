/*
 * Toggle wrapper that picks a task scene in the task editor. Switching on refreshes the type list,
 * shows the add button, sets the scene from the serialized value and filters the visible tasks.
 * Switching off hides the add button and falls back to the "Robot" scene. Static lists of task
 * type names and lab names are exposed as well.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadioButton : MonoBehaviour
{
    [SerializeField]
    private string val; //тип задания, который соответсвует этому выбору
    /// <summary>
    /// Filled in Awake, so IsOn, OnClick and ResetToggle must not run before Awake.
    /// </summary>
    private Toggle _toggle;

    public bool IsOn
    {
        get => _toggle.isOn;
        private set => _toggle.isOn = value;
    }

    public string Value => val;

    public void OnClick()
    {
        if (IsOn)
        {
            CurrentTasksForScene();
        }
        else
        {
            TaskEditor.Instance.SetAddTaskButtonShowed(false);
            TaskEditor.Instance.ChoseScene("Robot");
            TaskEditor.Instance.FilterAndSortTaskTypes();
            return;
        }
    }

    public void CurrentTasksForScene()
    {
        IsOn = true;
        TaskEditor.Instance.TaskTypesList.UpdateList();
        TaskEditor.Instance.SetAddTaskButtonShowed(true);
        TaskEditor.Instance.ChoseScene(val);
        foreach (var task in TaskEditor.Instance.MyTaskList.TasksList)
        {
            // Tasks without data stay visible; tasks with data are hidden when their language
            // differs from the game setting.
            task.gameObject.SetActive(task.Data == null || task.Data._language == SettingsController.GameSettings._language);
        }
        TaskEditor.Instance.FilterAndSortTaskTypes();
    }

    public static readonly List<string> badTypes = new List<string>{"InfoTask",
        "FreeMode",
        "FreeModeZeroDetect",
        "FreeModePolarity",
        "AtmospherePreasureTask",
        "PumpUpTask",
        "FreeModeStrikeDetect",
        "IntroSpeech",
        "AbsRightOrWrongTask",
        "AbsMeasureTask",
        "AbsRightOrWrongCompareOrFailTask",
        "AbsRightOrWrongFailOrCompareTask",
        "LowMeasureTask"};

    public static readonly List<string> LowMeasureLab = new List<string> { "temperature", "light", "ph" };

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    public void ResetToggle()
    {
        _toggle.isOn = false;
    }
}
