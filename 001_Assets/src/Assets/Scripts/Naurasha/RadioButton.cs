/*
 * Makes a scene toggle in the task editor. When switched on, it selects the scene named by val,
 * shows the add-task button and lists only tasks in the current game language. When switched off,
 * it returns the editor to the Robot scene with the add button hidden. Both paths end with
 * FilterAndSortTaskTypes, and the class also exposes two static string lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class RadioButton : MonoBehaviour
    {
        [SerializeField] private string val;

        private Toggle _toggle;
        /// <summary>
        /// The list ends with an empty string, so an empty name is also found in it.
        /// </summary>
        public static readonly List<string> badTypes = new List<string>
        {
            "InfoTask",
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
            "LowMeasureTask",
            ""
        };

        public static readonly List<string> LowMeasureLab = new List<string>()
        {
            "temperature",
            "light",
            "ph"
        };
        
        private void Awake()
        {
            // IsOn and ResetToggle use _toggle, so they need Awake to have run first.
            _toggle = GetComponent<Toggle>();
        }
        
        public void OnClick()
        {
            if (IsOn == true)
            {
                CurrentTasksForScene();
            }
            else
            {
                TaskEditor.Instance.SetAddTaskButtonShowed(false);
                TaskEditor.Instance.ChoseScene("Robot");
                TaskEditor.Instance.FilterAndSortTaskTypes();
              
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
                // Tasks without Data stay visible; the others are shown only when their language
                // matches the settings.
                task.gameObject.SetActive(task.Data == null
                                          || task.Data._language == SettingsController.GameSettings._language);
            }
            
            TaskEditor.Instance.FilterAndSortTaskTypes();
        }

        public bool IsOn
        {
            get { return _toggle.isOn; }
            private set { _toggle.isOn = value; }
        }
        public string Value { get { return val; } }
        

        public void ResetToggle()
        {
            _toggle.isOn = false;
        }
    }
}
