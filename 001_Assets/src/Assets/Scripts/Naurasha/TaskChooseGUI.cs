/*
 * Displays one custom task as a row with its localized name, type and publication state, and
 * forwards edit, delete and publish actions to the task editor and settings controller. SetData
 * must run with a task first, since the other methods use the stored task and description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class TaskChooseGUI : DataBinded
    {
        private CustomTaskData _data;
        private DescriptionData _description;
        public CustomTaskData Data
        {
            get { return _data; }
        }
        
        [SerializeField] private Text label;
        [SerializeField] private Text type;
        [SerializeField] private Toggle publicationToggle;

        public override void SetData(object data)
        {
            _data = data as CustomTaskData;
            base.SetData(_data);
            if (_data == null)
            {
                return;
            }

            _description = TaskEditor.Instance.GetMyDescription(_data);
            label.text = LanguageControl.languagecontrol.GetCustomByIndex(_data.taskData.label);
            // The type line joins a fixed localized prefix with the localized label of the
            // description found for this task.
            type.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_165") + LanguageControl.languagecontrol.GetbyIndex(_description.label);
            publicationToggle.isOn = _data.isPublished;
        }

        public override void EditData()
        {
            TaskEditor.Instance.TaskEditClick(_data,_description);
        }

        public void Delete()
        {
            // Task boxes are reset only when both manager instances exist; deletion and the event
            // still proceed otherwise.
            if (TaskManager.taskManager != null && SettingsPanel.settingsPanel != null)
            {
                TaskManager.taskManager.TryResetTaskBoxes(_data.taskData._id);
            }
            EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteTask, _data.taskData._id);
            SettingsController.Instance.DeleteCustomTask(_data);
			TaskEditor.Instance.ChoseScene(_data.location);

            TaskEditor.Instance.ShowDeleteTaskPanel(false);
        }

        public void WarningMessage()
        {
            // Delete runs only from the confirm callback; cancel just hides the panel.
            TaskEditor.Instance.DeleteTask(() => { Delete(); },() =>
            {
                TaskEditor.Instance.ShowDeleteTaskPanel(false);
            });
        }

        public void PublicationTask()
        {
            // The toggle is flipped in code here, then both branches copy its new state: published
            // means the skip flag is false, unpublished means true.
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
            
            SettingsController.Instance.UpdateCustomTask(_data);
            SettingsController.Instance.SaveObject();
        }
    }
}
