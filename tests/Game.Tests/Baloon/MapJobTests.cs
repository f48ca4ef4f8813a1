/*
 * Tests for the map screens: the balloon level map, the expedition map, the theme map and the VR
 * screen's lab choice. Station puts together singletons, quest content, a level repository parsed
 * from LEVELS and a map repository from JSON, then runs one engine frame. MapScreen and Theme
 * build the screens with private fields set by name. The tests then run frames, call the screens'
 * public methods, and check the save data, private fields read by reflection, or the active scene,
 * which WaitFor polls. Each test gets a fresh StartWorld that Dispose tears down, so no scene
 * objects carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Baloon;
using Assets.Scripts.Naurasha;
using Game.Tests.Sensors;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The maps of levels and the VR screen's lab entry, from each screen's own
    /// component.
    /// </summary>
    [Collection("Baloon")]
    public class MapJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// world. The "Baloon" collection keeps these tests from running in parallel with other
        /// tests in that collection.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose()
        {
            // Called by xUnit after each test. It releases the objects and singletons that the
            // test's world created.
            world.Dispose();
        }

        /// <summary>
        /// The terrain curve runs from (0, 0.1) to (1, 0.3) with 100 points. NO_TERRAIN has an
        /// empty curve and zero points, so the two levels differ in whether they have terrain.
        /// </summary>
        private const string TERRAIN = "\"terrain\":{\"curve\":[{\"x\":0,\"y\":0.1},{\"x\":1,\"y\":0.3}],\"totalPoints\":100,\"size\":{\"x\":1,\"y\":1}}";
        private const string NO_TERRAIN = "\"terrain\":{\"curve\":[],\"totalPoints\":0,\"size\":{\"x\":1,\"y\":1}}";

        /// <summary>
        /// Two stage-3 forest levels. Both creators of lake_1 target "shell", and this count of 2
        /// shows up later as the facts text and as the available count. The creators of lake_2
        /// target temperature_task_1 and temperature_task_3, which later become the lab's task
        /// list.
        /// </summary>
        private const string LEVELS = "{\"items\":[" +
            "{\"_id\":\"lake_1\",\"type\":\"light\",\"label\":\"level_label_1\",\"stage\":3,\"location\":\"forest\"," + TERRAIN + ",\"creators\":[" +
            "{\"_id\":\"c1\",\"target\":\"shell\"},{\"_id\":\"c2\",\"target\":\"shell\"}]}," +
            "{\"_id\":\"lake_2\",\"type\":\"light\",\"label\":\"level_label_2\",\"stage\":3,\"location\":\"forest\"," + NO_TERRAIN + ",\"creators\":[" +
            "{\"_id\":\"c3\",\"target\":\"temperature_task_1\"},{\"_id\":\"c4\",\"target\":\"temperature_task_3\"}]}]}";

        /// <summary>
        /// The quest line's maps, written as the repository's SetJson writes them: "lake" with both
        /// levels, then "river", reached later.
        /// </summary>
        private static string Maps() => JsonUtility.ToJson(new LevelMapContainer(new List<LevelMapData>
        {
            new LevelMapData { _id = "lake", picture = "lake.png", fromStage = 1, levels = new List<string> { "lake_1", "lake_2" }, next = "river", energy = 10 },
            new LevelMapData { _id = "river", picture = "river.png", fromStage = 7, levels = new List<string> { "lake_2" }, next = "", energy = 20 }
        }));

        /// <summary>
        /// Text labels are plain GameObjects with a Text component. Tests read them back through
        /// their text property.
        /// </summary>
        private static Text NewText(string name) => new GameObject(name).AddComponent<Text>();

        /// <summary>
        /// The station's singletons, the quest line's content, the levels and its maps.
        /// </summary>
        private SaveController Station(string maps = null)
        {
            // Build takes (field name, value) pairs and writes them into the component it creates.
            world.Singletons(BuildConfig.Obolochka);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            Build<SceneLoadController>("Loader", ("root", new GameObject("Loading")));
            Build<Rewards>("Rewards", ("window", new GameObject("Reward window")), ("rewardBoxes", new[] { new GameObject("Box") }),
                ("images", new[] { new GameObject("Image").AddComponent<Image>() }));
            // Clears the loader's static Instance so that the next Build does not find an earlier
            // one.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            // Clears the static speech cache instance for the same reason.
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            // The object stays inactive while its source is set. Unity runs Awake on a component
            // of an inactive GameObject only once the object becomes active, so the component
            // starts with its AudioSource already set.
            var speech = new GameObject("Speech");
            speech.SetActive(false);
            PreloaderScene.Set(speech.AddComponent<SpeechCashe>(), "source", speech.AddComponent<AudioSource>());
            speech.SetActive(true);
            new GameObject("Quest GUI").AddComponent<QuestGUI>();
            new GameObject("Collected").AddComponent<CollectGUIController>();
            new GameObject("Hints").AddComponent<HintController>();
            BaloonJobTests.Content();
            // Levels are parsed before the map repository is built. The maps refer to levels only
            // by ids such as lake_1 and lake_2.
            Build<LevelRepository>("Levels").Parse(LEVELS);
            // Uses the default quest line unless the caller passes its own maps JSON, as the theme
            // map test does.
            var repository = Build<LevelMapRepository>("Maps", ("id", "station"), ("_textAsset", new TextAsset(maps ?? Maps())));
            Build<LevelMapRepositoryContainer>("Map lines", ("listNamedPersistables", new List<NamedPersistable> { repository }));
            // One frame lets the new components run their first update before the test changes
            // save data or builds a screen.
            EngineLoop.Frame();
            return save;
        }

        /// <summary>
        /// A level's button with its title, facts, best time, attempts and the carousel of its items.
        /// </summary>
        private static LevelSelectGUI LevelButton(string name)
        {
            // The card is both the carousel's prefab and the window of its own ItemCollectMapGUI.
            // It holds the picture and the collected and available counts.
            var card = new GameObject(name + " item");
            var picture = new GameObject("Picture");
            picture.AddComponent<Image>();
            var cardGui = card.AddComponent<ItemCollectMapGUI>();
            PreloaderScene.Set(cardGui, "window", card);
            PreloaderScene.Set(cardGui, "resourceImage", picture.AddComponent<ResourceImage>());
            PreloaderScene.Set(cardGui, "collectedCount", NewText("Collected"));
            PreloaderScene.Set(cardGui, "availableCount", NewText("Available"));
            PreloaderScene.Set(card.AddComponent<Window>(), "window", card);
            // The carousel starts with no view elements. It fills its DataElements from the
            // level's items.
            var itemsView = Build<CollectItemMapView>(name + " items", ("taskPrefab", card), ("prevButton", new GameObject("Previous")),
                ("nextButton", new GameObject("Next")), ("emptyItems", new GameObject("No items")), ("viewElements", new List<DataBinded>()));
            // Each Text field here is read back later through Field by the same name, for example
            // "bestTimeLevel" or "tryingFlight".
            return Build<LevelSelectGUI>(name, ("window", new GameObject(name + " window")), ("id", NewText("Id")), ("label", NewText("Label")),
                ("buttonStarImage", new GameObject("Star").AddComponent<Image>()), ("selectedLevelObject", new GameObject("Selected")),
                ("road", new GameObject[0]), ("completeFacts", NewText("Owned facts")), ("facts", NewText("Facts")),
                ("bestTimeLevel", NewText("Best time")), ("tryingFlight", NewText("Attempts")), ("collectItemMapView", itemsView));
        }

        /// <summary>
        /// The map screen of the build: two level buttons on each map's container, the energy bar and
        /// the navigation.
        /// </summary>
        private static T MapScreen<T>(out LevelSelectGUI first, out LevelSelectGUI second) where T : LevelMap
        {
            first = LevelButton("Level 1");
            second = LevelButton("Level 2");
            // Both entries in the list are the same ButtonsContainer. Whichever map index the
            // screen picks, its buttons are first and second.
            var containers = new GameObject("Containers").AddComponent<ButtonsContainers>();
            var buttons = new ButtonsContainer { buttons = new List<GameObject> { first.gameObject, second.gameObject } };
            PreloaderScene.Set(containers, "containers", new List<ButtonsContainer> { buttons, buttons });
            // The levels list starts empty and the screen fills it, so the tests reach the buttons
            // through first and second.
            return Build<T>("Map", ("containersVNR", containers), ("levels", new List<LevelSelectGUI>()),
                ("background", new GameObject("Background").AddComponent<Image>()), ("playButton", new GameObject("Play").AddComponent<Button>()),
                ("homeButton", new GameObject("Home").AddComponent<Button>()), ("returnButton", new GameObject("Return").AddComponent<Button>()),
                ("canvas", new GameObject("Canvas")), ("settingsUpdateNotification", new GameObject("Update")),
                ("NextMapSwitch", new GameObject("Next map")), ("PreviousMapSwitch", new GameObject("Previous map")),
                ("energySlider", new GameObject("Energy").AddComponent<Slider>()), ("energyButton", new GameObject("Energy button")),
                ("nextButton", new GameObject("Next")), ("disabledButton", new GameObject("Disabled")));
        }

        /// <summary>
        /// Reads a private instance field of LevelSelectGUI by name. A wrong name makes GetField
        /// return null, and GetValue then throws. A field that is not a Text makes the cast throw.
        /// </summary>
        private static Text Field(LevelSelectGUI button, string name) =>
            (Text)typeof(LevelSelectGUI).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button);

        [Fact]
        public void TheBalloonMapShowsItsLevelsProgressAndStartsThePickedOne()
        {
            // With no synchronization context, awaited continuations are not posted to xUnit's
            // context, which the scene loading below would otherwise wait on.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var save = Station();
            // The saved level is lake_2, but the presses below end with lake_1 as the current
            // level.
            save.GetGameDataFromSave.currentLevel = "lake_2";
            var progress = save.LevelProgress("lake_1");
            progress.type = "0:1:05.20";
            progress.version = 3;
            progress.itemsAtLevel.Add(new ItemsAtLevel("shell", 1));

            var map = MapScreen<LevelMap>(out var first, out var second);
            EngineLoop.Frame();

            // lake_2 is on both maps, and the screen is expected to pick the first one, "lake".
            Assert.Equal("lake", save.GetGameDataFromSave.currentMap);
            Assert.Equal(new[] { "lake_1", "lake_2" }, new[] { first.Data._id, second.Data._id });
            Assert.Equal("0:1:05.20", Field(first, "bestTimeLevel").text);
            Assert.Equal("3", Field(first, "tryingFlight").text);
            // "2" is the number of lake_1's creators: c1 and c2, both with target "shell".
            Assert.Equal("2", Field(first, "facts").text);
            // Single requires exactly one carousel entry, so the two "shell" creators count as one
            // item with an available count of 2. The 1 collected comes from the ItemsAtLevel added
            // above.
            var item = ((CollectItemMapView)typeof(LevelSelectGUI).GetField("collectItemMapView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(first)).DataElements.Cast<ItemCollectMapGUI.ItemCollectData>().Single();
            Assert.Equal(("shell", 1, 2), (item.idImage, item.collectedCountItem, item.availableCountItem));
            // 10 is the lake map's energy from Maps().
            Assert.Equal(10, map.EnergyMax);

            // The first press picks the earlier level, the second starts it.
            map.SelectLevel(first.gameObject);
            // Pressing the same button a second time starts the level rather than selecting it
            // again.
            map.SelectLevel(first.gameObject);

            Assert.Equal("lake_1", map.CurrentLevel._id);
            // WaitFor polls across frames until the loaded scene is active.
            Assert.True(WaitFor(() => SceneManager.GetActiveScene().name == "Baloon"));
        }

        [Fact]
        public void AMapFinishedBeforeARestartIsPaidForOnlyWhenThePlayerMovesOn()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var save = Station();
            // The saved level is the final level, which the map treats as a finished map. The
            // energy of 10 matches the lake map's cost.
            save.GetGameDataFromSave.currentLevel = LevelMap.FINAL_LEVEL;
            save.GetGameDataFromSave.energy = 10;

            var map = MapScreen<LevelMap>(out _, out _);
            var success = new GameObject("Success");
            // These optional fields are set after Build but before the frame that shows the
            // success state.
            foreach (var (field, value) in new (string, object)[] { ("BlockedShadow", new GameObject("Shadow")), ("SuccessButton", success),
                ("SuccessNoEnergyButton", new GameObject("No energy")), ("VictoryText", new GameObject("Victory")), ("NextMapButtonText", NewText("Next map text")) })
            {
                PreloaderScene.Set(map, field, value);
            }
            // This frame runs the map's start logic with the success fields in place.
            EngineLoop.Frame();

            // The finished map is shown again at the start; its energy is only checked.
            Assert.True(success.activeSelf);
            Assert.Equal(10, save.Energy);

            // The payment happens here: energy drops from 10 to 0, which is the lake map's energy
            // of 10. The current map moves to the lake map's next, "river".
            map.SuccessButtonPress();

            Assert.Equal(0, save.Energy);
            Assert.Equal("river", save.GetGameDataFromSave.currentMap);
        }

        [Fact]
        public void TheLabChosenOnTheVrScreenLoadsItsScene()
        {
            Station();
            // The menu stays inactive, so ObolochkaMainControl is assigned as mainControl without
            // running its Awake.
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            MainControl.mainControl = menu.AddComponent<ObolochkaMainControl>();
            var cards = new GameObject("Cards");
            cards.SetActive(false);
            var cardsView = cards.AddComponent<CardsViewController>();
            PreloaderScene.Set(cardsView, "window", new GameObject("Cards window"));
            // The theme window is hidden before the controller becomes the shared
            // CardsViewBase.Instance.
            cardsView.SetActiveThemeWindow(false);
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, cardsView);
            // Mission1 is the first lab and Mission2 the second.
            var screen = Build<VRScreen>("VR screen", ("laboratoryMissions", new[]
            {
                new LaboratoryMission { Laboratory = new GameObject("Temperature lab"), Mission = MissionBox.Mission.Mission1 },
                new LaboratoryMission { Laboratory = new GameObject("Light lab"), Mission = MissionBox.Mission.Mission2 }
            }));

            // PressNext moves from the first lab to the second, so the lab entered is Mission2,
            // the scene awaited below.
            screen.PressNext();
            screen.PressGoToLaboratory();

            Assert.True(WaitFor(() => SceneManager.GetActiveScene().name == "Mission2"));
        }

        /// <summary>
        /// A theme on the theme map: its counts of cards and tests, and its deck.
        /// </summary>
        private static TestMapElementGUI Theme(string name)
        {
            // The deck stays inactive until all of its selector's fields are set. Six of them are
            // plain GameObjects named after the theme.
            var deck = new GameObject(name + " deck");
            deck.SetActive(false);
            var selector = deck.AddComponent<CardsAppDeckSelector>();
            foreach (var field in new[] { "window", "counterCard", "newCardsMarker", "loading", "goldFrame", "openedCardParticlesBackward" })
            {
                PreloaderScene.Set(selector, field, new GameObject(name + " " + field));
            }
            // Each DeckImage goes on an object that already has an Image.
            PreloaderScene.Set(selector, "deckImage", new GameObject("Deck").AddComponent<Image>().gameObject.AddComponent<DeckImage>());
            PreloaderScene.Set(selector, "shadowDeckImage", new GameObject("Shadow").AddComponent<Image>().gameObject.AddComponent<DeckImage>());
            PreloaderScene.Set(selector, "quantity", NewText("Quantity"));
            PreloaderScene.Set(selector, "clickListener", deck.AddComponent<ClickListener>());
            PreloaderScene.Set(selector, "locksCard", new List<GameObject>());
            // Two notification effects, each with no bright objects and one soft glow.
            PreloaderScene.Set(selector, "notificationEffect", new List<NotificationEffectData>
            {
                Build<NotificationEffectData>("Effect", ("brightEffect", new List<GameObject>()), ("softEffect", new List<GameObject> { new GameObject("Glow") })),
                Build<NotificationEffectData>("Gold effect", ("brightEffect", new List<GameObject>()), ("softEffect", new List<GameObject> { new GameObject("Gold glow") }))
            });
            var element = new GameObject(name, typeof(RectTransform));
            element.SetActive(false);
            var gui = element.AddComponent<TestMapElementGUI>();
            PreloaderScene.Set(gui, "window", new GameObject(name + " window"));
            PreloaderScene.Set(gui, "aboutCardsText", NewText("Cards"));
            PreloaderScene.Set(gui, "aboutTestsText", NewText("Tests"));
            PreloaderScene.Set(gui, "stars", new List<GameObject>());
            PreloaderScene.Set(gui, "deckSelector", selector);
            PreloaderScene.Set(gui, "blockedClickObj", new GameObject("Blocked"));
            PreloaderScene.Set(gui, "rectTransform", (RectTransform)element.transform);
            element.SetActive(true);
            return gui;
        }

        [Fact]
        public void TheThemeMapOpensWithItsMapsThemes()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Here a map's levels are theme ids. Meadow holds forest and sea, and ocean holds sea
            // again.
            var save = Station(JsonUtility.ToJson(new LevelMapContainer(new List<LevelMapData>
            {
                new LevelMapData { _id = "meadow", fromStage = 1, levels = new List<string> { "forest", "sea" } },
                new LevelMapData { _id = "ocean", fromStage = 2, levels = new List<string> { "sea" } }
            })));
            // Both themes are unlocked, and each tag below gets an empty list of tests.
            save.GameDataContainer.UnlockTheme("forest");
            save.GameDataContainer.UnlockTheme("sea");
            var tests = Build<TestsRepository>("Tests");
            tests.TestsByTag["forest"] = new List<TestData>();
            tests.TestsByTag["sea"] = new List<TestData>();
            var themes = new GameObject("Themes");
            themes.SetActive(false);
            // The theme view controller stands in as CardsViewBase.Instance on an inactive object.
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, themes.AddComponent<ThemeViewController>());
            var testView = new GameObject("Test view");
            testView.SetActive(false);
            PreloaderScene.Set(testView.AddComponent<TestView>(), "model", testView);
            // TestView's static Instance is set to the view whose model is its own object.
            typeof(TestView).GetProperty(nameof(TestView.Instance)).SetValue(null, testView.GetComponent<TestView>());
            TestMapElementGUI forest = Theme("Forest"), sea = Theme("Sea"), ocean = Theme("Ocean");
            var pageNumber = NewText("Page");
            var nextMap = new GameObject("Next map");
            // The containers are numbered 0 and 1, in the same order as the two maps. Their
            // elements pair with each map's levels in order: forest and sea on meadow, sea on
            // ocean.
            var map = Build<TestMapController>("Theme map", ("mapElements", new List<TestMapElementsContainer>
                {
                    Build<TestMapElementsContainer>("Meadow", ("serialNumberContainer", 0), ("testMapElements", new List<TestMapElementGUI> { forest, sea })),
                    Build<TestMapElementsContainer>("Ocean", ("serialNumberContainer", 1), ("testMapElements", new List<TestMapElementGUI> { ocean }))
                }), ("mapsWindow", new GameObject("Maps window")), ("nextMapButton", nextMap), ("prevMapButton", new GameObject("Previous map")),
                ("backButton", new GameObject("Back")), ("pageNum", pageNumber), ("mainCanvas", new GameObject("Canvas").AddComponent<Canvas>()),
                ("swipeDetector", new GameObject("Swipes").AddComponent<SwipeDetector>()));
            // This frame lets the repositories and the controller start before the map is opened.
            EngineLoop.Frame();

            map.OpenMap();

            Assert.True(map.MapShowed);
            // The page number counts from 1, so the first map shows "1".
            Assert.Equal("1", pageNumber.text);
            // Each element takes its theme from its map's level at the same position. That gives
            // forest, sea, and sea again for ocean.
            Assert.Equal(new[] { "forest", "sea", "sea" }, new[] { forest.ThemeName, sea.ThemeName, ocean.ThemeName });
            // The next-map button is expected to show on the first of the two maps.
            Assert.True(nextMap.activeSelf);
        }

        private ExpeditionLevelMap Expedition(out LevelSelectGUI first, out LevelSelectGUI second)
        {
            // Same station and saved level as the balloon test. ExpeditionMainControl is assigned
            // on an inactive menu, so its Awake does not run.
            var save = Station();
            save.GetGameDataFromSave.currentLevel = "lake_2";
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            MainControl.mainControl = menu.AddComponent<ExpeditionMainControl>();
            var map = MapScreen<ExpeditionLevelMap>(out first, out second);
            // One frame lets the expedition map run its start logic.
            EngineLoop.Frame();
            return map;
        }

        [Fact]
        public void TheExpeditionMapFillsItsButtons()
        {
            var map = Expedition(out var first, out var second);

            // Show(true) fills the buttons from the lake map. Both levels are expected to be
            // available.
            map.Show(true);

            Assert.Equal(new[] { "lake_1", "lake_2" }, new[] { first.Data._id, second.Data._id });
            Assert.Equal(10, map.EnergyMax);
            Assert.True(first.isLevelAvaliable && second.isLevelAvaliable);
        }

        [Fact]
        public void AFlightLevelOfTheExpeditionLoadsTheFlight()
        {
            var map = Expedition(out var first, out _);

            // On this map one selection is enough; PlayLevel then starts the selected level.
            // lake_1's creators target "shell", so the flight scene loads.
            map.SelectLevel(first.gameObject);
            map.PlayLevel();

            Assert.Equal("lake_1", map.CurrentLevel._id);
            Assert.True(WaitFor(() => SceneManager.GetActiveScene().name == "Baloon"));
        }

        [Fact]
        public void ATaskLevelOfTheExpeditionLoadsTheLabWithJustItsTasks()
        {
            // The lab's speech goes on in the engine's frames, not in the test runner's context.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var map = Expedition(out _, out _);
            // The Preloader's singletons stay on the lab's scene, as DontDetroyOnLoad keeps them.
            UnityEngine.Object.DontDestroyOnLoad(SettingsController.Instance.gameObject);

            // The saved level is selected from the start.
            map.PlayLevel();

            Assert.True(WaitFor(() => SceneManager.GetActiveScene().name == "Mission1"));
            // The lab is built only after Mission1 is active, so its objects belong to that scene.
            var lab = Lab();
            EngineLoop.Frame();

            // The intro runs, then just the level's tasks: the other one is skipped.
            var actualTasks = (List<Task>)typeof(TaskManager).GetField("actualTasks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lab);
            // The intro is kept, and the other tasks are filtered to lake_2's creator targets, in
            // the location's order. temperature_task_2 is not in the list.
            Assert.Equal(new[] { "intro", "temperature_task_1", "temperature_task_3" }, actualTasks.Select(task => task.ID).ToArray());
            Assert.Equal("intro", lab.CurrentTaskId);

            // The intro's end goes on to the level's first task; the other one never runs.
            lab.GoToNextTask(true);

            Assert.Equal("temperature_task_1", lab.CurrentTaskId);
            // The full task list still holds temperature_task_2. Its State is null because it was
            // never started.
            var tasks = (List<Task>)typeof(TaskManager).GetField("tasks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(lab);
            Assert.Null(tasks.Single(task => task.ID == "temperature_task_2").State);
        }

        /// <summary>
        /// The Mission1 scene on the demo sensor: its location's intro and three tasks, and the
        /// Expedition's task manager.
        /// </summary>
        private static ExpeditionTaskManager Lab()
        {
            // The sensor is set to the demo state and the sensor emulator is started before any
            // task reads a sensor.
            PreloaderScene.Set(VersionController.Instance, "baseSensorState", SensorStateName.Demo);
            SensorsControllerTests.Emulator();
            // Builds four tasks: an IntroSpeech and three MeasureTasks. Index 0 gets id and filter
            // "intro", and indexes 1 to 3 become temperature_task_1 to temperature_task_3 with
            // filter "measurement".
            var tasks = new[] { LabJobTests.NewTaskData(nameof(IntroSpeech), 2) }.Concat(Enumerable.Range(1, 3).Select(_ => LabJobTests.NewTaskData(nameof(MeasureTask), 4, 20, 40)))
                .Select((data, i) => { data._id = i == 0 ? "intro" : "temperature_task_" + i; data.filterType = i == 0 ? "intro" : "measurement"; return new TaskWithPosition { item = data }; }).ToArray();
            // The check mode's texts, as the language tables hold them.
            foreach (var id in new[] { "common_caption_15", "temperature_speech_66", "temperature_speech_67", "temperature_speech_2" })
            {
                // Each text is added with its own id as its text, so a lookup of any of these ids
                // finds an entry.
                LanguageControl.languagecontrol.AddCustom(new CustomExpressionData("speech", "russian", id, id));
            }
            // Components of the lab scene that the task manager only calls.
            PauseController.instance = Build<PauseController>("Pause", false);
            BaseTaskBreaker.instance = Build<BaseTaskBreaker>("Breaker", false);
            FreeModeBarController.instance = Build<FreeModeBarController>("Bar", false);
            var figure = new GameObject("Figure");
            figure.AddComponent<Animator>();
            // BoyAnimations goes on a figure that already has an Animator, and the Boy's audio
            // source is a separate voice object.
            typeof(Boy).GetProperty(nameof(Boy.Instance)).SetValue(null, Build<Boy>("Boy", false, ("audioSource", new GameObject("Voice").AddComponent<AudioSource>()),
                ("boyAnimations", figure.AddComponent<BoyAnimations>())));
            // MissionControl gets seven named buttons plus a caption text, all passed as (field,
            // value) pairs.
            MissionControl.missionControl = Build<MissionControl>("Mission control", false, new[] { "freeModeOn", "freeModeOff", "nextTask", "prevTask", "restartTask", "speedUpTask", "speedUpMeasurement" }
                .Select(button => (button, (object)new GameObject(button).AddComponent<Button>())).Append(("taskCaption", NewText("Caption"))).ToArray());
            // Clears the static settings panel so that the Build below is not matched with an
            // earlier one.
            typeof(SettingsPanel).GetProperty(nameof(SettingsPanel.settingsPanel)).SetValue(null, null);
            Build<SettingsPanel>("Settings", ("infoToggle", new GameObject("Info").AddComponent<Toggle>()), ("measureToggle", new GameObject("Measure").AddComponent<Toggle>()),
                ("compareMeasureToggle", new GameObject("Compare").AddComponent<Toggle>()), ("playMeasureToggle", new GameObject("Play").AddComponent<Toggle>()));
            // The location's resource text is the four tasks serialized as a DataContainer under
            // the id "temperature".
            var location = Build<LocationController>("temperature", ("_id", "temperature"), ("_resourceText", new TextAsset(JsonUtility.ToJson(new DataContainer { items = tasks }))));
            var locations = Build<LocationRepository>("Locations", false, ("listNamedPersistables", new List<NamedPersistable> { location }));
            // The repository's controllers are set before the repository becomes
            // LocationRepository.Instance.
            locations.SetControllers();
            typeof(LocationRepository).GetProperty(nameof(LocationRepository.Instance)).SetValue(null, locations);
            // The task manager is built last, for Mission1 and the temperature sensor, once every
            // instance it calls is in place.
            return Build<ExpeditionTaskManager>("Lab", ("mission", MissionBox.Mission.Mission1), ("sensorType", SensorType.Temperature),
                ("nullTaskBlocker", new GameObject("No task")));
        }
    }
}
