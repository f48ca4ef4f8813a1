/*
 * Drives content checkers, test helpers and debug tools against a local server run by StartWorld,
 * whose content each test sets per path before building the components under test. Components are
 * made with Build, which fills named serialized fields. Results are read back from report files in
 * persistentDataPath, from server requests, from UI state after EngineLoop frames, or from files
 * written and loaded again. Checks that run asynchronously are awaited with WaitFor. Because xUnit
 * makes a new instance for each test, every test gets its own world, and Dispose tears it down.
 */
using System;
using System.IO;
using Assets.Scripts.Home_edition.StatisticsServer;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using UtilityClass.Checkers.Tests;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Checkers
{
    /// <summary>
    /// The content checkers and the test doubles against the game server stand-in, and the
    /// rules of the debug tools.
    /// </summary>
    [Collection("Checkers")]
    public class ContentCheckerTests : IDisposable
    {
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        /// <summary>
        /// Creates a Text under the given parent, so the test can read the message text while it
        /// watches whether the parent is active.
        /// </summary>
        private static Text TextIn(GameObject parent)
        {
            var text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(parent.transform);
            return text;
        }

        [Fact]
        public void ASpeechTestWithoutItsRightAnswerIsReportedAndAGoodOneIsNot()
        {
            world.Singletons();
            // The sound loader gets an empty JSON dictionary and an empty sound list, so no speech
            // data comes from it.
            Build<SoundResourceLoader>("Sounds", true, ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            // Of the two SpeechTest items, say_cat has correctImages [2] and say_dog has [0].
            // pick_owl is of another type, so the speech-test check should pass over it whatever
            // its answer.
            world.Server.SetContent("/game/course/knowledge/tests/object/school",
                "{\"items\":[" +
                "{\"_id\":\"say_cat\",\"type\":\"SpeechTest\",\"quest\":\"q1\",\"idle\":[\"q1\"],\"correctImages\":[2]}," +
                "{\"_id\":\"say_dog\",\"type\":\"SpeechTest\",\"quest\":\"q2\",\"idle\":[\"q2\"],\"correctImages\":[0]}," +
                "{\"_id\":\"pick_owl\",\"type\":\"ForPicturesOneRight\",\"quest\":\"q3\",\"idle\":[\"q3\"],\"correctImages\":[0]}]}");
            // This file name must match, character for character, the report the checker writes
            // for FieldAnswerSpeechTest.
            string report = Path.Combine(Application.persistentDataPath, "SpeechTest проверка поля правильного ответа.txt");

            // The check starts once the component is built, with no further call, so the test only
            // has to wait for its report.
            Build<UtilityClass.Checkers.Tests.CheckerTests>("Checker", true,
                ("type", CheckerTestsTypes.FieldAnswerSpeechTest),
                ("products", new[] { StatisticsProduct.school }));

            // The report is written asynchronously, so the test polls for the file instead of
            // reading it at once.
            Assert.True(StartWorld.WaitFor(() => File.Exists(report)));
            string text = File.ReadAllText(report);
            // Of the two speech tests, only the one with correctImages [0] is expected in the
            // report.
            Assert.Contains("say_dog", text);
            Assert.DoesNotContain("say_cat", text);
            Assert.DoesNotContain("pick_owl", text);
        }

        [Fact]
        public void TheSpeechTestAnswerReportIsWrittenWhenTheProductsHaveNoSpeechTest()
        {
            world.Singletons();
            Build<SoundResourceLoader>("Sounds", true, ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            world.Server.SetContent("/game/course/knowledge/tests/object/school",
                "{\"items\":[{\"_id\":\"pick_owl\",\"type\":\"ForPicturesOneRight\",\"quest\":\"q3\",\"idle\":[\"q3\"],\"correctImages\":[0]}]}");
            string report = Path.Combine(Application.persistentDataPath, "SpeechTest проверка поля правильного ответа.txt");

            Build<UtilityClass.Checkers.Tests.CheckerTests>("Checker", true,
                ("type", CheckerTestsTypes.FieldAnswerSpeechTest),
                ("products", new[] { StatisticsProduct.school }));

            Assert.True(StartWorld.WaitFor(() => File.Exists(report)));
            // The report is still written when the product has no SpeechTest items, but it holds
            // no "Test ID" text.
            Assert.DoesNotContain("Test ID", File.ReadAllText(report));
        }

        [Fact]
        public void TheTestDoublesListTheLessonsThatTheQuestsOfAServerSceneAskFor()
        {
            world.Singletons();
            // Built inactive, with its server set to localhost over HTTP on the world server's
            // port, so its requests reach world.Server.
            var statistics = Build<StatisticsForTest>("StatisticsForTest", false, ("server", Statistics.Server.Localhost),
                ("serverAddressType", Statistics.ServerAddressType.Http), ("serverPort", world.Port.ToString()));
            // Init has to run before SetupForTest.
            statistics.Init(Statistics.statistics);
            statistics.SetupForTest();
            // The boy's q1 needs lesson 101 plus a Say condition, and q2 needs lesson 102. The
            // fox's only quest has a Touch condition and no lesson.
            world.Server.SetContent("/game/quests/scenes/space_hub",
                "{\"_id\":\"space_hub\",\"npcs\":[" +
                "{\"_id\":\"boy\",\"quests\":[{\"_id\":\"q1\",\"conditions\":[{\"type\":\"PassLesson\",\"item\":\"101\"},{\"type\":\"Say\",\"item\":\"hi\"}]}," +
                "{\"_id\":\"q2\",\"conditions\":[{\"type\":\"PassLesson\",\"item\":\"102\"}]}]}," +
                "{\"_id\":\"fox\",\"quests\":[{\"_id\":\"q3\",\"conditions\":[{\"type\":\"Touch\",\"item\":\"egg\"}]}]}]}");
            var scene = Build<QuestSceneControllerForTests>("QuestScene", false, ("id", "space_hub"));
            var lessons = Build<LessonsFromQuestsControllerForTests>("Lessons", false);

            // Only PassLesson items are kept, in scene order: 101 and 102. The Say and Touch
            // conditions add nothing.
            Assert.Equal(new[] { "101", "102" }, lessons.FilterDownloadedControllerData(scene));
            // Shows that the scene data came from the server at its own path.
            Assert.Contains(world.Server.Requests, request => request.Path == "/game/quests/scenes/space_hub");
        }

        [Fact]
        public void OnlyAnExceptionIsShownToTheUser()
        {
            var red = new GameObject("RedMessage");
            var message = TextIn(red);
            // The red message starts hidden, so whether it is active shows whether an error was
            // displayed.
            red.SetActive(false);
            Build<LoadingProgress>("LoadingProgress", true, ("image", new GameObject("Image")), ("redMessage", red),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            Build<UnhandledExceptionDisplayer>("Displayer", true);

            // A plain logged error, after one frame, must leave the red message hidden.
            Debug.LogError("a plain error");
            EngineLoop.Frame();
            Assert.False(red.activeSelf);

            // A logged exception, after one frame, shows the red message with the exception's own
            // text.
            Debug.LogException(new InvalidOperationException("the sensor port closed"));
            EngineLoop.Frame();
            Assert.True(red.activeSelf);
            Assert.Contains("the sensor port closed", message.text);
        }

        [Fact]
        public void TheFileNameShowsWhetherItIsTheChosenExternalOrInternalSave()
        {
            world.Singletons();
            var saves = Build<SaveManager>("Saves", true);
            // A save put into the saves folder, and one into the project's Resources saves folder.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "saves", "level2.json"), "{}");
            // The Resources saves folder is created first, because the write below fails if it
            // does not exist.
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources", "saves"));
            File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "saves", "level1.json"), "{}");
            var field = new GameObject("FileName").AddComponent<InputField>();
            var fieldText = new GameObject("FileNameText").AddComponent<Text>();
            // Three distinct colours let each assert tell the external, internal and unmatched
            // cases apart.
            Color external = Color.green, intern = Color.blue, plain = Color.black;
            var window = Build<DebugSaveController>("DebugSave", false, ("filenameField", field), ("inputFieldText", fieldText),
                ("externalColor", external), ("internalColor", intern), ("defaultColor", plain));
            // The scene calls SetInputTextColor when the field changes.
            field.onValueChanged.AddListener(_ => window.SetInputTextColor());

            var chosen = window.References.Find(reference => reference.IdWithoutExtension == "level2");
            // Choosing a reference puts its name, without extension, into the field. Through the
            // listener, the text turns the external colour.
            chosen.onClick(chosen);
            Assert.Equal("level2", field.text);
            Assert.Equal(external, fieldText.color);

            // A name that matches no save turns the text back to the default colour. The external
            // list still holds the file name with its .json extension.
            field.text = "level3";
            Assert.Equal(plain, fieldText.color);
            Assert.Contains("level2.json", saves.ExternalSaves);

            var chosenInternal = window.References.Find(reference => reference.IdWithoutExtension == "level1");
            // Choosing the save from the Resources folder turns the text the internal colour.
            chosenInternal.onClick(chosenInternal);
            Assert.Equal(intern, fieldText.color);
        }

        [Fact]
        public void AGameSavedOverTheChosenExternalSaveLoadsBack()
        {
            world.Singletons();
            var saves = Build<SaveManager>("Saves", true);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "saves", "level2.json"), "{}");

            var game = GameData.GetStart("school");
            // Stage 3 differs from the empty "{}" already in the file, so only the saved game can
            // satisfy the wait below.
            game.stage = 3;

            saves.SaveExternal("level2", game, _ => { });

            GameData loaded = null;
            // Each poll starts another LoadExternal and passes once a loaded game reports stage 3,
            // within the given limit of 3000.
            Assert.True(WaitFor(() => { saves.LoadExternal("level2", data => loaded = data); return loaded?.stage == 3; }, 3000));
        }

        [Fact]
        public void TheEditorSceneFlagIsReadBackFromTheSettingsFileAndIsOffWithout()
        {
            world.Singletons();
            // The editor version flag is on, and the quest scene is registered in the scene
            // container before the settings component is wired in.
            PreloaderScene.Set(VersionController.Instance, "editorVersion", true);
            var quests = Build<QuestSceneControllerForTests>("QuestScene", false, ("id", "main"));
            Build<SceneControllersContainer>("Scenes", true, ("listNamedPersistables", new System.Collections.Generic.List<NamedPersistable> { quests }));
            var editorScenes = Build<SettingsEditorScenes>("EditorScenes", true);
            PreloaderScene.Set(SettingsController.Instance, "settingsEditorScenes", editorScenes);

            // Settings load asynchronously. After they exist, three more frames run before the
            // flag is read, and with no stored entry it is off.
            Assert.True(StartWorld.WaitFor(() => SettingsController.GameSettings != null));
            EngineLoop.Run(3);
            Assert.False(SettingsController.Instance.WorkingWithEditorScene);

            // The stored list holds an empty first entry and a second key/value entry that turns
            // WorkingInEditorScene on. It is JSON-serialized, encoded and written to the settings
            // path before Load reads it back.
            var stored = new System.Collections.Generic.List<string> { "{}", "{\"Key\":\"WorkingInEditorScene\",\"Value\":true}" };
            File.WriteAllText(SettingsController.Instance.Path, EncodedPersistable.Encode(JsonUtilityWrapper.ToJson(stored)));
            SettingsController.Instance.Load();

            // Both the editor-scenes component and the settings controller must report the flag
            // read from the file.
            Assert.True(editorScenes.WorkingInEditorScene.Value);
            Assert.True(SettingsController.Instance.WorkingWithEditorScene);
        }
    }
}
