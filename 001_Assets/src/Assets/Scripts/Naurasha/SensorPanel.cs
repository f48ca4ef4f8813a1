/*
 * Drives a sensor-selection panel built on the mission loader. Awake registers the static instance
 * and merges the big and small buttons into one list, asking each button to set its sensor type.
 * Start then shows a big button only if it matches the task manager's current sensor, and a small
 * button only if it does not, each also gated by ActivateButton, before the base Start runs.
 * InitButtonBoxes hands the base class the visible small buttons plus one visible big button. The
 * ResetStateButton overloads switch buttons on or off, either from what the sensors controller
 * reports or from a state the caller gives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class SensorPanel : NaurashaMissionLoader
    {
        [SerializeField]
        private List<SensorButton> bigButtons;  //Большие кнопки в панели выбора датчика (в главном меню - датчики, которые относятся к задачам 10 класса)
        [SerializeField]
        private List<SensorButton> smallButtons;    //Маленькие кнопки в панели выбора датчика (в главном меню - датчики, которые не относятся к задачам 10 класса)

        public static SensorPanel sensorPanel;

        private List<SensorButton> sensorBoxes;

        private void Awake()
        {
            sensorPanel = this;

            // Big buttons are added before small ones, so sensorBoxes keeps a big-then-small
            // order; the capacity is the combined count.
            sensorBoxes = new List<SensorButton>(smallButtons.Count + bigButtons.Count);
            foreach (var button in bigButtons)
            {
                sensorBoxes.Add(button);
                sensorBoxes.Last().SetSensorType();
            }
            foreach (var button in smallButtons)
            {
                sensorBoxes.Add(button);
                sensorBoxes.Last().SetSensorType();
            }
        }

        protected override void Start()
        {
            // InitButtonBoxes filters by activeSelf, so it only sees this visibility if it runs
            // after these loops.
            var sensor = TaskManager.taskManager.SensorType;

            foreach (var button in bigButtons)
            {
                button.gameObject.SetActive(button.SensorType == sensor && button.ActivateButton);
            }

            foreach (var button in smallButtons)
            {
                button.gameObject.SetActive(button.SensorType != sensor && button.ActivateButton);
            }

            base.Start();
        }
        protected override void CheckLoadingState()
        {
            // Loading-state checks are skipped entirely for the KazakhSchool version.
            if (VersionController.Instance.Version != Version.KazakhSchool)
            {
                base.CheckLoadingState();
            }
        }

        protected override void InitButtonBoxes()
        {
            buttonBoxes = new List<MissionLoadingGUI>(smallButtons);
            buttonBoxes.RemoveAll(button => !button.gameObject.activeSelf);
            // List.Find returns null when no big button is active, and that null is then appended
            // to buttonBoxes.
            buttonBoxes.Add(bigButtons.Find(button => button.gameObject.activeSelf));
        }

        //Изменение состояния кнопок при смене видимых задач
        public void ResetStateButton()
        {
            // Null entries are skipped; Item1 of the tuple from TryGetSensorOfType decides between
            // on and off.
            foreach (var sensorBox in sensorBoxes.Where(sensorBox => sensorBox != null))
            {
                if (SensorsController.Instance.TryGetSensorOfType(sensorBox.SensorType).Item1)
                {
                    sensorBox.TurnOn();
                }
                else
                {
                    sensorBox.TurnOff();
                }
            }
        }

        public void ResetStateButton(SensorType type, bool state)
        {
            // Every button of the given type is switched, so several buttons for one sensor type
            // stay in step.
            foreach (var sensorBox in sensorBoxes.Where(sensorBox => sensorBox.SensorType == type))
            {
                if (state)
                {
                    sensorBox.TurnOn();
                }
                else
                {
                    sensorBox.TurnOff();
                }
            }
        }

    }
}
