/*
 * Shows one custom task in a list, with its localised name, its type from its description, and a
 * publication toggle. Clicking opens the task in TaskEditor with the description found in SetData.
 * Delete resets the task boxes when needed, logs the deletion, removes the task, and refreshes the
 * scene list. PublicationTask stores the publication state and the skip flag, then saves the
 * settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskChooseGUI : DataBinded
{
    [SerializeField] Text label;
    [SerializeField] Text type;
    [SerializeField] Toggle publicationToggle;

    CustomTaskData _data;
    DescriptionData _description;
    public CustomTaskData Data { get { return _data; } }
    public override void SetData(object data)
    {
        _data = data as CustomTaskData;
        base.SetData(_data);

        if (_data == null)
            return;

        // The description is looked up once here and reused by EditData.
        _description = TaskEditor.Instance.GetMyDescription(_data);

        label.text = LanguageControl.languagecontrol.GetbyIndex(_data.taskData.label);
        type.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_165") + LanguageControl.languagecontrol.GetbyIndex(_description.label);
        publicationToggle.isOn = _data.isPublished;
    }

    public override void EditData()
    {
        TaskEditor.Instance.TaskEditClick(_data, _description);
    }

    public void Delete()
    {
        if (TaskManager.taskManager != null && SettingsPanel.settingsPanel != null)
        {
            // Deleting the current task, or deleting while in introduction mode, first resets the
            // task boxes in SettingsPanel.
            if (_data.taskData._id == TaskManager.taskManager.currentTask._taskData._id || TaskManager.taskManager.currentTask == TaskManager.taskManager.introductionMode)
            {
                SettingsPanel.settingsPanel.StartStateTaskBoxes();
            }
        }
        
        // The deletion is logged while the task data is still available.
        Statistics.statistics.AddEvent(UserEventType.EventType.DeleteTask, _data.taskData._id);

        SettingsController.Instance.DeleteCustomTask(_data);
        // The task list is rebuilt for the deleted task's location.
        TaskEditor.Instance.ChoseScene(_data.location);
        TaskEditor.Instance.ShowDeleteTaskPanel(false);
    }

    public void WarningMessage()
    {
        TaskEditor.Instance.DeleteTask(() => Delete(), () =>
        {
            TaskEditor.Instance.ShowDeleteTaskPanel(false);
        });
    }

    /// <summary>
    /// Публикация задания. Обработчик нажатия тогла
    /// </summary>
    public void PublicationTask()
    {
        // The toggle is flipped here by code, and then isPublished copies its new state. The skip
        // flag is always the opposite: a published task is not skipped.
        publicationToggle.isOn = !publicationToggle.isOn;
        if (publicationToggle.isOn)
        {
            _data.isPublished = true;
            PlayerSettings.SetIsTaskSkip(_data.taskData._id, !publicationToggle.isOn);
        }
        else
        {
            _data.isPublished = false;
            PlayerSettings.SetIsTaskSkip(_data.taskData._id, !publicationToggle.isOn);
        }
        // The task is updated in memory first, then the whole settings object is saved.
        SettingsController.Instance.UpdateCustomTask(_data);
        SettingsController.Instance.SaveObject();
    }

}
