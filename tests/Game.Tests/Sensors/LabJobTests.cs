using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;
using UnityEngine;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// The labs' jobs on the demo sensor and on a sensor the test connects.
    /// </summary>
    [Collection("Sensors")]
    public class LabJobTests : IDisposable
    {
        public LabJobTests()
        {
            EngineLoop.Reset();
            SensorsController.ManagedInstance.HardStopReading();
        }

        public void Dispose()
        {
            SensorsController.ManagedInstance.HardStopReading();
            EngineLoop.Reset();
        }

        private static TaskData NewTaskData(string type, int speeches, params double[] borders)
        {
            if (LanguageControl.languagecontrol == null)
                new GameObject("language").AddComponent<LanguageControl>();
            var language = LanguageControl.languagecontrol;
            language.AddCustom(new CustomExpressionData("label", "russian", "caption", "custom_caption_1"));
            var speechIds = new string[speeches];
            for (int i = 0; i < speeches; i++)
            {
                speechIds[i] = "custom_speech_" + i;
                language.AddCustom(new CustomExpressionData("speech", "russian", "speech " + i, speechIds[i]));
            }
            return new TaskData(type, "custom_caption_1", speechIds, "", new List<double>(borders), new List<TaskBreakerData>());
        }

        [Fact]
        public void ALightTaskJudgesTheDemoSensorsReadingAgainstItsBorders()
        {
            var emulator = SensorsControllerTests.Emulator();
            SensorsController.TypedInstance.SetActualSensorType(SensorType.Light);
            SensorsController.ManagedInstance.SetStateAndRunSensors(SensorStateName.Demo);
            Assert.True(SensorsControllerTests.WaitFor(() => SensorsController.TypedInstance.CurrentSensor.CurrentValue == 525f));

            var task = (MeasureTask)Task.Create(NewTaskData(nameof(MeasureTask), 4, 300, 700), emulator);

            Assert.Equal(525, task.CurrentValue);
            // Between the two borders: the middle band, the one a measure task counts as success.
            Assert.Equal(1, task.GetResourceIndex());
        }

        [Fact]
        public void FreeModeCommentsFollowTheReading()
        {
            var emulator = SensorsControllerTests.Emulator();
            SensorsController.TypedInstance.SetActualSensorType(SensorType.Temperature);
            SensorsController.ManagedInstance.SetStateAndRunSensors(SensorStateName.Demo);
            var freeMode = (FreeModeBorders)Task.Create(NewTaskData(nameof(FreeModeBorders), 3, 20, 60), emulator);
            var slider = (UnityEngine.UI.Slider)typeof(SensorEmulatorController)
                .GetField("_slider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(emulator);

            slider.value = 10;
            Assert.True(SensorsControllerTests.WaitFor(() => freeMode.CurrentValue == 10));
            Assert.Equal(0, freeMode.GetResourceIndex(freeMode.CurrentValue));

            slider.value = 90;
            Assert.True(SensorsControllerTests.WaitFor(() => freeMode.CurrentValue == 90));
            Assert.Equal(2, freeMode.GetResourceIndex(freeMode.CurrentValue));
        }

        [Fact]
        public void TheTeachersTaskChoiceReachesTheLab()
        {
            if (VersionController.Instance == null)
                new GameObject("version").AddComponent<VersionController>();
            SensorsControllerTests.Set(VersionController.Instance, "baseSensorState", SensorStateName.Demo);
            var loader = new GameObject("loader").AddComponent<SceneLoadController>();
            SensorsControllerTests.Set(loader, "root", new GameObject("loading screen"));
            CustomTaskTests.Single<JSONRepository>("json");
            CustomTaskTests.Single<SettingsController>("settings");
            var emulator = SensorsControllerTests.Emulator();
            var lab = new GameObject("lab").AddComponent<TaskManager>();
            var chosenData = NewTaskData(nameof(MeasureTask), 4, 20, 40);
            chosenData._id = "temperature_task_1";
            var droppedData = NewTaskData(nameof(MeasureTask), 4, 30, 50);
            droppedData._id = "temperature_task_2";
            var chosen = Task.Create(chosenData, emulator);
            var dropped = Task.Create(droppedData, emulator);
            SensorsControllerTests.Set(lab, "tasks", new List<Task> { chosen, dropped });

            // The teacher unticks the second task in the settings panel (TaskBox off: isSkip).
            dropped.isSkip = true;
            lab.FillActualTasks();

            var actualTasks = (List<Task>)typeof(TaskManager).GetField("actualTasks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lab);
            Assert.Equal(new[] { "temperature_task_1" }, actualTasks.Select(task => task.ID).ToArray());
            Assert.Contains("temperature_task_2", SettingsController.GameSettings.scippedTasks);
        }

        [Fact]
        public void ThePressureSensorIsCalibratedAgainstTheAtmosphere()
        {
            SensorsController.TypedInstance.SetActualSensorType(SensorType.Power);
            var sensor = SensorsControllerTests.HardwareSensor(SensorType.Power, "P1", "COM7", "P201");
            SensorsController.ManagedInstance.SetConnectedSensor(sensor);

            sensor.SetNewValues(new List<float> { -101.3f }, 0);
            SensorsController.TypedInstance.CurrentPowerSensor.SetCorrect();
            sensor.SetNewValues(new List<float> { 103.3f }, 0);

            Assert.Equal(1, SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectCount());
            Assert.Equal(2.0, SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue(), 3);
            Assert.Equal(101.3, SensorsController.TypedInstance.CurrentPowerSensor.GetPressureMaxValue(), 3);

            SensorsController.ManagedInstance.DisconnectSensor("P1", true);
            Assert.Null(SensorsController.TypedInstance.CurrentPowerSensor);
        }

        [Fact]
        public void TheBarHandsTheTaskBackAfterItsStopAnimationUnlessTheTaskBreaks()
        {
            var bar = new GameObject("bar").AddComponent<FreeModeBarController>();
            var calls = 0;
            Action callback = () => calls++;

            bar.OnTaskStart();
            bar.OnTaskStop(FreeModeBarController.Params.Power(callback, 2.0));
            Assert.True(bar.IsAnimating);
            Assert.True(EngineLoop.RunUntil(() => calls == 1, 300));
            Assert.Equal(2.0, bar.ShownParams.value);

            bar.OnTaskStop(FreeModeBarController.Params.Callbacck(callback));
            bar.OnTaskBreakWithAnimationReset();
            EngineLoop.Run(120);
            Assert.Equal(1, calls);
            Assert.Null(bar.ShownParams);

            bar.OnFirstPhaseStop(FreeModeBarController.Params.Ph(callback, true));
            bar.OnTaskSpeedUp();
            Assert.Equal(2, calls);
        }
    }
}
