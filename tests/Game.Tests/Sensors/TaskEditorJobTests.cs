/*
 * Drives the teacher's task editor of the temperature lab through components wired by reflection
 * inside a StartWorld. The descriptions come from an inline JSON, the lab's scene button is
 * clicked, and then a custom task is created, edited and deleted. After each step both
 * SettingsController's stored tasks and the editor's task list are checked. Editor builds the
 * canvas, EditorOnTheTemperatureLab loads the content and selects the lab, EditorOnStoredTask
 * preloads a task and opens it for editing, and SavedAfterEdit runs the save steps. Every test
 * builds the master-build singletons before any editor, because the editor steps read
 * SettingsController.Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Naurasha;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// The teacher's task editor: the task types come from the loaded descriptions, and a custom
    /// task is created, edited and deleted with the lab's task list shown after each step.
    /// </summary>
    [Collection("Sensors")]
    public class TaskEditorJobTests
    {
        /// <summary>
        /// Two descriptions: a MeasureTask with val "temperature" and two border labels, and a
        /// RightOrWrongTask with val "light". The first test expects exactly one active type, the
        /// MeasureTask whose val matches the scene button's.
        /// </summary>
        private const string DESCRIPTIONS = "{\"_id\":\"descriptions\",\"version\":1,\"items\":["
            + "{\"_id\":\"description_1\",\"type\":\"MeasureTask\",\"label\":\"description_label_1\",\"description\":\"description_text_1\","
            + "\"speeches\":[\"description-speech_label_1\"],\"borders\":[\"description-border_label_1\",\"description-border_label_2\"],\"isChecked\":false,\"val\":\"temperature\"},"
            + "{\"_id\":\"description_2\",\"type\":\"RightOrWrongTask\",\"label\":\"description_label_2\",\"description\":\"description_text_2\","
            + "\"speeches\":[\"description-speech_label_1\"],\"borders\":[\"description-border_label_1\"],\"isChecked\":false,\"val\":\"light\"}]}";

        /// <summary>
        /// NonPublic is included so Field can read the editor's private serialized fields, such as
        /// bordersList and inputLabel.
        /// </summary>
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Reads an instance field by name and casts it. A misspelt name makes GetField return
        /// null, so GetValue throws NullReferenceException, and a wrong T throws
        /// InvalidCastException.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, FIELDS).GetValue(owner);

        /// <summary>
        /// The editor as its canvas holds it: six windows, the temperature lab's scene button, the lists
        /// with their item prefabs.
        /// </summary>
        private static TaskEditor Editor()
        {
            // Kept inactive so that item prefabs wired below it keep their Awake waiting, as a
            // prefab asset would.
            var prefabs = new GameObject("prefabs");
            prefabs.SetActive(false);
            // Six windows, all inactive, for editorWindows. The tests later check windows 0 and 2
            // through ShowedEditorWindowByIndex.
            var windows = Enumerable.Range(0, 6).Select(index => new GameObject("window " + index)).ToList();
            windows.ForEach(window => window.SetActive(false));
            // Built inactive so the Toggle exists and the RadioButton's val is set to
            // "temperature" before the RadioButton's Awake runs on activation.
            var sceneButton = new GameObject("temperature");
            sceneButton.SetActive(false);
            sceneButton.AddComponent<Toggle>();
            PreloaderScene.Set(sceneButton.AddComponent<RadioButton>(), "val", "temperature");
            sceneButton.SetActive(true);
            var flowChart = new GameObject("flow chart");
            flowChart.AddComponent<Image>();
            var fullscreenFlowChart = new GameObject("fullscreen flow chart");
            fullscreenFlowChart.AddComponent<Image>();
            // The save button gets a child "caption" with a Text.
            var saveButton = new GameObject("save").AddComponent<Button>();
            Child(saveButton.gameObject, "caption").AddComponent<Text>();

            // The tuples are set first, and Wired then fills the remaining empty serialized fields
            // with child objects two levels down. The item lists get prefabs under the inactive
            // prefabs object, while the speech and breaker lists get one ready element each in
            // viewElements.
            return Wired<TaskEditor>("task editor", null,
                ("editorWindows", windows),
                ("scenesButtons", new List<RadioButton> { sceneButton.GetComponent<RadioButton>() }),
                ("flowChart", flowChart),
                ("fullscreenFlowChart", fullscreenFlowChart),
                ("saveButton", saveButton),
                ("taskDescriptorsView", Wired<ScrollListView>("task types", null,
                    ("taskTypePrefab", Wired<TaskTypeGUI>("task type", prefabs.transform).gameObject))),
                ("myTaskList", Wired<ScrollTaskListView>("my tasks", null,
                    ("taskPrefab", Wired<TaskChooseGUI>("my task", prefabs.transform).gameObject))),
                ("bordersList", Wired<BorderScrollListView>("borders", null,
                    ("taskTypePrefab", Wired<MeasurementBorderGUI>("border", prefabs.transform).gameObject))),
                ("taskSpeechesList", Wired<ListView>("speeches", null,
                    ("viewElements", new List<DataBinded> { Wired<SpeechEditGUI>("speech", null) }))),
                ("breakerEditList", Wired<ListView>("breakers", null,
                    ("viewElements", new List<DataBinded> { Wired<BorderEditGUI>("breaker", null) }))),
                ("speechChooseList", Wired<StringSearchingListView>("recorded speeches", null,
                    ("taskPrefab", Wired<SpeechChoseGUI>("recorded speech", prefabs.transform).gameObject))));
        }

        /// <summary>
        /// Imitates typing into a border row: it writes the text of the first InputField found
        /// below the row, then calls the row's EditData.
        /// </summary>
        private static void Type(MeasurementBorderGUI border, string value)
        {
            border.GetComponentInChildren<InputField>().text = value;
            border.EditData();
        }

        [Fact]
        public void ACustomTaskOfATypeChosenFromTheListIsCreatedEditedAndDeletedWithTheTaskListShownEachTime()
        {
            using var world = new StartWorld();
            world.Singletons(BuildConfig.TaldaniaMaster);
            // A speech the teacher recorded earlier.
            SettingsController.Instance.AddCustomText(new CustomExpressionData("speech", Language.Russian.ToString(), "Warm the water", "speech_1"));
            // The temperature lab's button: its task types are listed.
            var editor = EditorOnTheTemperatureLab();
            // Only the type objects left active count as shown, and exactly one must be.
            var shownType = Assert.Single(editor.TaskTypesList.TaskTypesList, type => type.gameObject.activeSelf);
            Assert.Equal("MeasureTask", shownType.Data.type);
            Assert.Empty(editor.MyTaskList.TasksList);

            // A new task of that type: borders 20 and 40, the recorded speech, a label.
            editor.AddTask();
            // The steps follow the editor's windows in order: type, borders, speeches, breakers,
            // label, then save.
            shownType.Warning();
            editor.ThirdWindowEnabled();
            // The border rows are read from the private bordersList; index 0 is the lower border
            // and index 1 the upper.
            var borders = Field<BorderScrollListView>(editor, "bordersList").TaskBordersList;
            Type(borders[0], "20");
            Type(borders[1], "40");
            // Called after both rows are typed, so the editor takes 20 and 40 together.
            editor.SetCustomTaskBorders();
            editor.ChooseSpeechFor((SpeechEditGUI)editor.TaskSpeechesList.ViewElements[0]);
            // The recorded speech is picked by its id "speech_1", the one added to the settings at
            // the start.
            Field<StringSearchingListView>(editor, "speechChooseList").CurrentSpeeches.Single(speech => speech.Id == "speech_1").EditData();
            editor.OnSpeechesSet();
            editor.OnBreakersSet();
            // inputLabel is an InputField that Wired created as an empty child.
            Field<InputField>(editor, "inputLabel").text = "Heat to forty";
            editor.OnTaskLabelEdit();
            editor.SaveTask();

            // Stored under "temperature", the val of the scene button that was clicked.
            var created = Assert.Single(SettingsController.Instance.GetCustomTasksForScene("temperature"));
            Assert.Equal("MeasureTask", created.taskData.type);
            Assert.Equal(new List<double> { 20, 40 }, created.taskData.measurementBorders);
            Assert.Equal(new List<string> { "speech_1" }, created.taskData.speeches);
            // After saving, the editor is back on window 0.
            Assert.True(editor.ShowedEditorWindowByIndex(0));
            var listed = Assert.Single(editor.MyTaskList.TasksList);
            // The listed task and the stored one share the same _id.
            Assert.Equal(created.taskData._id, listed.Data.taskData._id);

            // Edited from the list: the upper border goes to 50.
            listed.EditData();
            // Opening the editor is not done within the call. WaitFor runs frames until window 2
            // shows, for at most ten seconds.
            Assert.True(StartWorld.WaitFor(() => editor.ShowedEditorWindowByIndex(2)));
            // Only the upper border changes, so the expected list is 20, 50.
            Type(Field<BorderScrollListView>(editor, "bordersList").TaskBordersList[1], "50");
            editor.SetCustomTaskBorders();
            editor.OnSpeechesSet();
            editor.OnBreakersSet();
            // Editing saves through SaveFlag instead of SaveTask. The unchanged _id checked below
            // shows the stored task was replaced, not added.
            editor.SaveFlag();

            var edited = Assert.Single(SettingsController.Instance.GetCustomTasksForScene("temperature"));
            Assert.Equal(created.taskData._id, edited.taskData._id);
            Assert.Equal(new List<double> { 20, 50 }, edited.taskData.measurementBorders);
            listed = Assert.Single(editor.MyTaskList.TasksList);
            Assert.Equal(created.taskData._id, listed.Data.taskData._id);

            // Deleted from the list, after the warning.
            listed.WarningMessage();
            editor.OkButt();

            Assert.Empty(SettingsController.Instance.GetCustomTasksForScene("temperature"));
            Assert.Empty(editor.MyTaskList.TasksList);
        }

        /// <summary>
        /// The editor with the descriptions loaded as the start's content does, here from the
        /// bundled file, and the temperature lab's button clicked.
        /// </summary>
        private static TaskEditor EditorOnTheTemperatureLab()
        {
            // The content object stays inactive until the ContentVersionController gets an empty
            // persistables list and the DescriptionController gets the DESCRIPTIONS text, so both
            // Awakes see their fields.
            var editor = Editor();
            var content = new GameObject("content");
            content.SetActive(false);
            PreloaderScene.Set(content.AddComponent<ContentVersionController>(), "persistablesDependentContentVersion", new List<Persistable>());
            PreloaderScene.Set(content.AddComponent<DescriptionController>(), "_textAsset", new TextAsset(DESCRIPTIONS));
            content.SetActive(true);
            // Runs one frame after activation, before the scene button is clicked.
            EngineLoop.Frame();
            var sceneButton = Field<List<RadioButton>>(editor, "scenesButtons").Single();
            // The toggle is switched on before OnClick, as a real click would leave it.
            sceneButton.GetComponent<Toggle>().isOn = true;
            sceneButton.OnClick();
            return editor;
        }

        /// <summary>
        /// A custom task of the temperature lab stored earlier, opened from the editor's list for
        /// editing.
        /// </summary>
        private static TaskEditor EditorOnStoredTask(TaskData stored)
        {
            // The speech and the task with its label text are stored before the editor is built,
            // so its list holds exactly one task when it opens.
            SettingsController.Instance.AddCustomText(new CustomExpressionData("speech", Language.Russian.ToString(), "Warm the water", "speech_1"));
            SettingsController.Instance.AddCustomTask(new CustomTaskData("temperature", CustomTaskData.STATUS_READY, stored, SettingsController.GameSettings._language, false),
                new List<CustomExpressionData> { new CustomExpressionData("label", Language.Russian.ToString(), "Heat to forty", stored.label) });
            var editor = EditorOnTheTemperatureLab();
            Assert.Single(editor.MyTaskList.TasksList).EditData();
            Assert.True(StartWorld.WaitFor(() => editor.ShowedEditorWindowByIndex(2)));
            return editor;
        }

        /// <summary>
        /// The same save steps as the edit in the first test. It returns the borders of the single
        /// stored task, and fails if there is not exactly one.
        /// </summary>
        private static List<double> SavedAfterEdit(TaskEditor editor)
        {
            editor.SetCustomTaskBorders();
            editor.OnSpeechesSet();
            editor.OnBreakersSet();
            editor.SaveFlag();
            return Assert.Single(SettingsController.Instance.GetCustomTasksForScene("temperature")).taskData.measurementBorders;
        }

        [Fact]
        public void AReversedCustomTaskEditedFromTheListStaysReversed()
        {
            using var world = new StartWorld();
            world.Singletons(BuildConfig.TaldaniaMaster);
            // A stored task with _id "temperature_1" and reversed set. The test checks that saving
            // after an edit keeps the flag.
            var editor = EditorOnStoredTask(new TaskData(nameof(MeasureTask), "label_1", new[] { "speech_1" }, CustomTaskData.FILTER_TYPE,
                new List<double> { 20, 40 }, new List<TaskBreakerData>()) { _id = "temperature_1", reversed = true });

            Type(Field<BorderScrollListView>(editor, "bordersList").TaskBordersList[1], "50");

            Assert.Equal(new List<double> { 20, 50 }, SavedAfterEdit(editor));
            Assert.True(Assert.Single(SettingsController.Instance.GetCustomTasksForScene("temperature")).taskData.reversed);
        }

        [Fact]
        public void UnreadableTextInABorderOnACommaDecimalMachineGivesTheStoredBorderBack()
        {
            var culture = CultureInfo.CurrentCulture;
            // ru-RU uses a comma as the decimal separator, so a lower border of 1.5 is the case
            // under test.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                using var world = new StartWorld();
                world.Singletons(BuildConfig.TaldaniaMaster);
                var editor = EditorOnStoredTask(new TaskData(nameof(MeasureTask), "label_1", new[] { "speech_1" }, CustomTaskData.FILTER_TYPE,
                    new List<double> { 1.5, 40 }, new List<TaskBreakerData>()) { _id = "temperature_1" });
                var border = Field<BorderScrollListView>(editor, "bordersList").TaskBordersList[0];

                // "abc" does not parse as a number. After OnEndEdit the saved borders must still
                // be 1.5 and 40.
                Type(border, "abc");
                border.OnEndEdit();

                Assert.Equal(new List<double> { 1.5, 40 }, SavedAfterEdit(editor));
            }
            finally
            {
                // The caller's culture is restored in finally, so later tests run under it even if
                // an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
