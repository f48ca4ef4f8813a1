using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Naurasha;
using UnityEngine;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// A custom task of the teacher's editor goes into the settings file, and the settings read it back
    /// on the next start.
    /// </summary>
    [Collection("Sensors")]
    public class CustomTaskTests : IDisposable
    {
        public CustomTaskTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        internal static T Single<T>(string name) where T : MonoBehaviour
        {
            // Each of these singletons keeps its first instance, so the one of an earlier test is
            // cleared first.
            typeof(T).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).SetValue(null, null);
            return new GameObject(name).AddComponent<T>();
        }

        private static string SavedSettings(string path)
        {
            try
            {
                return EncodedPersistable.Decode(File.ReadAllText(path));
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        [Fact]
        public void ACustomTaskSavedAsTheEditorSavesItIsReadBackOnTheNextStart()
        {
            if (LanguageControl.languagecontrol == null)
                new GameObject("language").AddComponent<LanguageControl>();
            if (VersionController.Instance == null)
                new GameObject("version").AddComponent<VersionController>();
            Single<JSONRepository>("json");
            var path = Single<SettingsController>("settings").Path;
            // New settings are first written as they start.
            Assert.True(SensorsControllerTests.WaitFor(() => SavedSettings(path).Length > 0));
            var taskId = "custom_" + Guid.NewGuid().ToString("N");
            var label = new CustomExpressionData("label", "russian", "Warm the water", taskId + "_label");
            var task = new CustomTaskData("temperature", CustomTaskData.STATUS_READY,
                new TaskData(nameof(MeasureTask), label._id, new[] { "custom_speech_0" }, CustomTaskData.FILTER_TYPE,
                    new List<double> { 20, 40 }, new List<TaskBreakerData>()) { _id = taskId },
                Language.Russian, false);

            // What TaskEditor.SaveTask does with a new task.
            SettingsController.Instance.AddCustomTask(task, new List<CustomExpressionData> { label });
            // The settings file is written off the main thread.
            Assert.True(SensorsControllerTests.WaitFor(() => SavedSettings(path).Contains(taskId)));

            var settings = Single<SettingsController>("settings on the next start");
            var saved = settings.GetCustomTasksForScene("temperature").Single(custom => custom.taskData._id == taskId);
            Assert.Equal(new List<double> { 20, 40 }, saved.taskData.measurementBorders);
            Assert.Equal(nameof(MeasureTask), saved.taskData.type);
            Assert.Equal("Warm the water", settings.GetCustomTexts().Single(text => text._id == label._id).label);
        }
    }
}
