/*
 * Checks the balloon arcade's level order, flight timing and its save, health, sensor-driven
 * flight, level items and map buttons, all through the game's own classes, on scenes assembled for
 * each test with StartWorld's helpers. Every test calls world.Singletons, then builds a
 * SaveController, and then adds the parts it needs: Levels and Balloon, the full BaloonScene, or
 * Content for the quest stages, scene items and facts that item and fact lookups read. The JSON
 * constants LEVELS, STAGES, SCENE and FACTS hold the data behind the expected numbers. Some state
 * outlives a test: Levels sets the static Terrain, and the sensor reading and the OnLevelLoaded
 * handler are stopped or removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Baloon;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Baloon
{
    /// <summary>
    /// The jobs of the balloon arcade (D), the station's crafting (E) and the serial robot (F),
    /// through the program's classes.
    /// </summary>
    [Collection("Baloon")]
    public class BaloonJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// StartWorld, which Dispose tears down after the test.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose()
        {
            world.Dispose();
        }


        /// <summary>
        /// Two levels: forest_1 at stage 3 with three creators (two aimed at shell, one at cloud),
        /// and forest_2, a manual level at stage 4 with no creators; the item and map-button tests
        /// take their counts from these.
        /// </summary>
        private const string LEVELS = "{\"items\":[" +
            "{\"_id\":\"forest_1\",\"type\":\"light\",\"label\":\"level_label_1\",\"stage\":3,\"location\":\"forest\",\"creators\":[" +
            "{\"_id\":\"c1\",\"target\":\"shell\"},{\"_id\":\"c2\",\"target\":\"shell\"},{\"_id\":\"c3\",\"target\":\"cloud\"}]}," +
            "{\"_id\":\"forest_2\",\"type\":\"manual\",\"label\":\"level_label_2\",\"stage\":4,\"location\":\"forest\",\"creators\":[]}]}";

        /// <summary>
        /// The levels the designers' map plays, and the level controller of the Baloon scene.
        /// </summary>
        private static LevelController Levels(params string[] ids)
        {
            Build<LevelRepository>("Levels").Parse(LEVELS);
            Build<LevelDesignMap>("Map", ("levelIds", ids.ToList()));
            // Terrain is assigned inside the call so that the level-order test can check
            // HideTerrain against this same object.
            var level = Build<LevelController>("Level", ("terrain", Terrain = new GameObject("Terrain")));
            EngineLoop.Frame();
            return level;
        }

        /// <summary>
        /// Static because the static Levels sets it; each call replaces it with a new terrain.
        /// </summary>
        private static GameObject Terrain;

        /// <summary>
        /// Builds the chain image, IndicatorBar, HelthIndikator and AirBaloonController with a body
        /// Animator, and hands the bar out so a test can read its fill through BarImage.
        /// </summary>
        private static AirBaloonController Balloon(out IndicatorBar bar)
        {
            var image = new GameObject("Bar").AddComponent<Image>();
            bar = Build<IndicatorBar>("Health bar", ("bar", image));
            var health = Build<HelthIndikator>("Health", ("bar", bar));
            return Build<AirBaloonController>("Balloon", ("helthIndicator", health), ("bodyAnimator", new GameObject("Body").AddComponent<Animator>()));
        }

        [Fact]
        public void AFinishedFlightKeepsTheLevelsBestTimeAndCountsTheAttempts()
        {
            world.Singletons(BuildConfig.Obolochka);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            var best = new GameObject("Best").AddComponent<Text>();
            var current = new GameObject("Current").AddComponent<Text>();
            var timeWindow = new GameObject("Time");
            Build<BaloonGUIControl>("GUI", ("timeWindow", timeWindow), ("bestTime", best), ("currentTime", current));
            var level = Levels("forest_1", "forest_2");
            var balloon = Balloon(out _);

            // One attempt is counted before the flight, which is why the record shows version 1
            // below; the record keeps the attempts in version and the best time as a string in
            // type.
            balloon.IncreaseTryFlightValue();
            balloon.StartRecordingFlightTime();
            // The pause keeps the recorded time above zero, so the "0:0:00.00" record set below
            // counts as faster and is kept.
            Thread.Sleep(20);
            balloon.StopRecordingFlightTime();
            balloon.AddRecordFlightTimeToSave();

            var record = save.LevelProgress("forest_1");
            Assert.Equal("forest_1", level.Level._id);
            Assert.Equal(1, record.version);
            // The first flight is both the best and the current time, so both texts match the
            // record, and the time window is shown.
            Assert.True(timeWindow.activeSelf);
            Assert.Equal(record.type, best.text);
            Assert.Equal(record.type, current.text);

            // A slower flight leaves the record; a faster one replaces it.
            record.type = "0:0:00.00";
            balloon.AddRecordFlightTimeToSave();
            Assert.Equal("0:0:00.00", record.type);
            Assert.Equal("0:0:00.00", best.text);
            // An hour is slower than the short flight, so saving again replaces the record with
            // the current time, which the current-time text already shows.
            record.type = "1:0:00.00";
            balloon.AddRecordFlightTimeToSave();
            Assert.Equal(current.text, record.type);
            Assert.NotEqual("1:0:00.00", record.type);
        }

        [Fact]
        public void DamageShowsOnTheHealthBarExceptOnAnImmortalLevel()
        {
            world.Singletons(BuildConfig.Obolochka);
            Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            var level = Levels("forest_1");
            var balloon = Balloon(out var bar);
            level.Restart();

            balloon.Helth = 0.6f;
            Assert.Equal(0.6f, balloon.Helth);
            // The fill of the bar's image follows the health, compared to three decimal places.
            Assert.Equal(0.6f, BarImage(bar).fillAmount, 3);

            // Health is capped at 1: setting 1.4 reads back as 1.
            balloon.Helth = 1.4f;
            Assert.Equal(1f, balloon.Helth);

            level.isImmortal = true;
            // On an immortal level the lower value does not take effect: health still reads the 1
            // left by the step above, not 0.2.
            balloon.Helth = 0.2f;
            Assert.Equal(1f, balloon.Helth);
        }

        [Fact]
        public void FinishingTheMapsLastLevelEndsThePlay()
        {
            world.Singletons(BuildConfig.Obolochka);
            Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            var level = Levels("forest_2");
            Balloon(out _);
            level.Restart();

            // The map holds only forest_2, yet IsCurrentLevelLast turns true only once that level
            // is finished.
            Assert.False(level.IsCurrentLevelLast);
            level.FinishLevel();
            Assert.True(level.IsCurrentLevelLast);
        }

        private static Button NewButton(string name) => new GameObject(name).AddComponent<Button>();

        /// <summary>
        /// The Baloon scene: the level, the HUD, the sensor connector and the balloon, with the
        /// lab's emulator window as the demo sensor's source (light: 0 to 1050, starting at 525).
        /// </summary>
        private (AirBaloonController balloon, Slider sensor) BaloonScene()
        {
            var root = world.Singletons(BuildConfig.Obolochka);
            // The version controller's baseSensorState field is set to Demo, the state in which
            // the emulator window built below feeds the sensor.
            PreloaderScene.Set(root.GetComponent<VersionController>(), "baseSensorState", SensorStateName.Demo);
            Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            Build<SceneLoadController>("Loader", ("root", new GameObject("Loading")));
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            Build<PauseController>("Pause");
            // Any sensor reading still running is stopped before the scene is built.
            SensorsController.ManagedInstance.HardStopReading();
            // The emulator's static Instance is cleared by reflection through its property setter,
            // so no emulator from another test stays in it.
            typeof(SensorEmulatorController).GetProperty(nameof(SensorEmulatorController.Instance)).SetValue(null, null);
            // This slider becomes the emulator's _slider; the flight test moves it to change the
            // sensor's value.
            var slider = new GameObject("Slider").AddComponent<Slider>();
            Build<SensorEmulatorController>("Emulator", ("_slider", slider), ("window", new GameObject("Emulator window")));
            Levels("forest_1");

            var green = new GameObject("Green");
            green.AddComponent<Image>();
            Build<SensorIndicator>("Indicator", ("bgGreen", green), ("bgRed", new GameObject("Red").AddComponent<Image>()),
                ("bgYellow", new GameObject("Yellow").AddComponent<Image>()), ("thisAnimator", new GameObject("Lamp").AddComponent<Animator>()),
                ("_sensorIcons", new[] { new SensorIcon { type = SensorType.Light, icon = new GameObject("Light icon").AddComponent<Image>() } }));
            var playItem = new GameObject("Play item");
            playItem.SetActive(false);
            PreloaderScene.Set(playItem.AddComponent<Item>(), "isOn", true);
            Build<BaloonGUIControl>("GUI", ("cardsButton", NewButton("Cards")), ("pauseButton", NewButton("Pause")),
                ("elevationIndikator", new GameObject("Elevation")), ("playButton", NewButton("Play")), ("window", new GameObject("Panel")),
                ("closeButton", NewButton("Close")), ("restartButton", NewButton("Restart")), ("greetings", new GameObject("Greetings")),
                ("winTxt", new GameObject("Win").AddComponent<Text>()), ("levelText", new GameObject("Title").AddComponent<Text>()),
                ("playButtonItem", playItem.GetComponent<Item>()), ("timeWindow", new GameObject("Time")),
                ("bestTime", new GameObject("Best").AddComponent<Text>()), ("currentTime", new GameObject("Current").AddComponent<Text>()));
            Build<BaloonElevetaionIndikator>("Elevation scale", ("elevation", new GameObject("Scale").AddComponent<Slider>()));
            Build<ArcadeSensorConnector>("Sensor");
            var elevate = new GameObject("Elevate");
            elevate.AddComponent<Image>();
            elevate.AddComponent<Button>();
            elevate.AddComponent<ElevateButton>();

            var balloonObject = new GameObject("Balloon");
            // The object stays inactive while the private fields below are filled and is switched
            // on only at the end, so the controller starts up with all of them set.
            balloonObject.SetActive(false);
            var body = balloonObject.AddComponent<Rigidbody>();
            var image = new GameObject("Bar").AddComponent<Image>();
            var health = Build<HelthIndikator>("Health", ("bar", Build<IndicatorBar>("Health bar", ("bar", image))));
            var balloon = balloonObject.AddComponent<AirBaloonController>();
            PreloaderScene.Set(balloon, "baloonRigidbody", body);
            PreloaderScene.Set(balloon, "fire", new GameObject("Fire").AddComponent<ParticleSystem>());
            PreloaderScene.Set(balloon, "helthIndicator", health);
            PreloaderScene.Set(balloon, "bodyAnimator", new GameObject("Body").AddComponent<Animator>());
            PreloaderScene.Set(balloon, "baloonShield", new GameObject("Shield"));
            balloonObject.SetActive(true);
            EngineLoop.Frame();
            return (balloon, slider);
        }

        /// <summary>
        /// The balloon waits for the sensor, stands by for the play button, then flies: half the
        /// first reading is the zero, so 525 lifts it at full speed, the zero holds it and a dark
        /// sensor lets it sink.
        /// </summary>
        [Fact]
        public void TheBalloonFliesOnTheSensorsValueOncePlayIsPressed()
        {
            var (balloon, sensor) = BaloonScene();
            // The finally block stops the sensor reading even when an assertion fails, so it does
            // not keep running into later tests.
            try
            {
                // The scene's sensor is started again once the connector listens, as after a
                // reconnection.
                SensorsController.ManagedInstance.HardStopReading();
                ArcadeSensorConnector.Instance.StartSensor();

                Assert.True(StartWorld.WaitFor(() => balloon.currentState is StandByState));
                Assert.True(StartWorld.WaitFor(() => ArcadeSensorConnector.Instance.CurrentValue == 525f));
                Assert.Equal(SensorType.Light, ArcadeSensorConnector.Instance.SensorType);

                BaloonGUIControl.Instance.PressPlay();
                Assert.IsType<MoveState>(balloon.currentState);
                // Pressing play counts an attempt, so forest_1's record shows version 1.
                Assert.Equal(1, SaveController.Instance.LevelProgress("forest_1").version);

                float start = balloon.transform.position.y;
                Assert.True(StartWorld.WaitFor(() => balloon.transform.position.y > start + 1));
                Assert.Equal(262.5f, ArcadeSensorConnector.Instance.StartValue);
                Assert.Equal(20f, balloon.currentSpeedVertical);

                sensor.value = 262.5f;
                Assert.True(StartWorld.WaitFor(() => balloon.currentSpeedVertical == 0f));
                // The height is taken once the balloon holds still, so the later drop is measured
                // from its top.
                float top = balloon.transform.position.y;
                sensor.value = 0f;
                Assert.True(StartWorld.WaitFor(() => balloon.currentSpeedVertical == -20f));
                Assert.True(StartWorld.WaitFor(() => balloon.transform.position.y < top));
            }
            finally
            {
                SensorsController.ManagedInstance.HardStopReading();
            }
        }

        /// <summary>
        /// One stage line, station, with a stage at position 3 tagged forest; position 3 matches
        /// forest_1's stage 3.
        /// </summary>
        private const string STAGES = "{\"_id\":\"station\",\"items\":[{\"position\":3,\"item\":{\"_id\":\"s3\",\"openQuests\":[]," +
            "\"endQuest\":\"\",\"tags\":[\"forest\"],\"orderMin\":0,\"orderMax\":10}}]}";

        /// <summary>
        /// The Baloon scene offers one item, shell, from stage 1 to 9, which covers stage 3; cloud,
        /// the target of forest_1's third creator, is not offered.
        /// </summary>
        private const string SCENE = "{\"_id\":\"Baloon\",\"npcs\":[],\"items\":[{\"_id\":\"shell\",\"fromStage\":1,\"toStage\":9}]}";

        /// <summary>
        /// Two facts are tagged forest and one is tagged sea; the map-button test expects 2 facts
        /// for forest_1, whose stage is tagged forest.
        /// </summary>
        private const string FACTS = "{\"items\":[" +
            "{\"_id\":\"owl\",\"label\":\"fact_owl\",\"type\":\"FACT\",\"order\":2,\"tags\":[\"forest\"],\"resources\":[],\"slides\":[]}," +
            "{\"_id\":\"fox\",\"label\":\"fact_fox\",\"type\":\"FACT\",\"order\":5,\"tags\":[\"forest\"],\"resources\":[],\"slides\":[]}," +
            "{\"_id\":\"whale\",\"label\":\"fact_whale\",\"type\":\"FACT\",\"order\":5,\"tags\":[\"sea\"],\"resources\":[],\"slides\":[]}]}";

        private static Text NewText(string name, Transform parent = null)
        {
            var text = new GameObject(name).AddComponent<Text>();
            if (parent != null)
            {
                text.transform.SetParent(parent);
            }
            return text;
        }

        /// <summary>
        /// The quest line's stages, its facts, and the balloon scene whose items the levels place.
        /// </summary>
        internal static void Content()
        {
            new GameObject("Quests").AddComponent<QuestController>();
            new GameObject("Pictures").AddComponent<PictureRepository>();
            var stages = Build<GameStages>("Stages", ("id", "station"), ("_textAsset", new TextAsset(STAGES)));
            Build<GameStagesControllersContainer>("Stage lines", ("listNamedPersistables", new List<NamedPersistable> { stages }));
            var scene = Build<QuestSceneController>("Scene", ("id", "Baloon"), ("_textAsset", new TextAsset(SCENE)));
            Build<SceneControllersContainer>("Scenes", ("listNamedPersistables", new List<NamedPersistable> { scene }));
            var facts = Build<FactsController>("Facts");
            EngineLoop.Frame();
            facts.Parse(FACTS);
            // The current stage is the stage line's id, station, from STAGES.
            QuestController.Instance.SetCurrentStageId("station");
        }

        [Fact]
        public void ALevelsItemsAreThoseItsCreatorsPlaceOfTheScenesItems()
        {
            world.Singletons(BuildConfig.Obolochka);
            Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            Build<LevelRepository>("Levels").Parse(LEVELS);
            Content();

            var items = LevelController.FindItemsForLevel(LevelRepository.Instance.GetLevelData("forest_1"));

            // Of the three creators, only the two aimed at shell find a scene item, so one item
            // comes back with version 2, one per creator; forest_2 has no creators and gets no
            // items.
            Assert.Equal("shell", Assert.Single(items)._id);
            Assert.Equal(2, items[0].version);
            Assert.Empty(LevelController.FindItemsForLevel(LevelRepository.Instance.GetLevelData("forest_2")));
        }

        /// <summary>
        /// A level's button on the map: its title, the facts of its stage and how many of them the
        /// player owns, the best time and the attempts, and each item with how many were collected.
        /// </summary>
        [Fact]
        public void ALevelsButtonOnTheMapShowsThePlayersProgressOnIt()
        {
            // The button is filled on the engine's thread, as in the game; the item's picture is
            // loaded in the background.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.Obolochka);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            Build<LevelRepository>("Levels").Parse(LEVELS);
            Content();
            // These values are what the button shows below: the best time, the attempts and, for
            // shell, 1 collected out of the 2 its creators place.
            var progress = save.LevelProgress("forest_1");
            progress.type = "0:1:05.20";
            progress.version = 3;
            progress.itemsAtLevel.Add(new ItemsAtLevel("shell", 1));

            var card = new GameObject("Item card");
            var collected = NewText("Collected", card.transform);
            NewText("Available", card.transform);
            var picture = new GameObject("Picture");
            picture.AddComponent<Image>();
            picture.transform.SetParent(card.transform);
            var cardGui = card.AddComponent<ItemCollectMapGUI>();
            PreloaderScene.Set(cardGui, "window", card);
            PreloaderScene.Set(cardGui, "resourceImage", picture.AddComponent<ResourceImage>());
            PreloaderScene.Set(cardGui, "collectedCount", collected);
            // GetChild(1) is the Available text, the second child added to the card.
            PreloaderScene.Set(cardGui, "availableCount", card.transform.GetChild(1).GetComponent<Text>());
            PreloaderScene.Set(card.AddComponent<Window>(), "window", card);
            var itemsView = Build<CollectItemMapView>("Items", ("taskPrefab", card), ("prevButton", new GameObject("Previous")),
                ("nextButton", new GameObject("Next")), ("emptyItems", new GameObject("No items")), ("viewElements", new List<DataBinded>()));

            var facts = NewText("Facts");
            var owned = NewText("Owned facts");
            var best = NewText("Best time");
            var tries = NewText("Attempts");
            var button = Build<LevelSelectGUI>("Level 1", ("window", new GameObject("Level window")), ("id", NewText("Id")), ("label", NewText("Label")),
                ("completeFacts", owned), ("facts", facts), ("bestTimeLevel", best), ("tryingFlight", tries), ("collectItemMapView", itemsView));

            button.SetData(LevelRepository.Instance.GetLevelData("forest_1"));

            Assert.Equal("2", facts.text);
            // The player owns none of the facts, so the owned count is 0.
            Assert.Equal("0", owned.text);
            Assert.Equal("0:1:05.20", best.text);
            Assert.Equal("3", tries.text);
            var shown = itemsView.DataElements.Cast<ItemCollectMapGUI.ItemCollectData>().Single();
            Assert.Equal("shell", shown.idImage);
            Assert.Equal(1, shown.collectedCountItem);
            Assert.Equal(2, shown.availableCountItem);
        }

        /// <summary>
        /// Reads the IndicatorBar's private bar field by reflection, since the test holds only the
        /// IndicatorBar.
        /// </summary>
        private static Image BarImage(IndicatorBar bar) =>
            (Image)typeof(IndicatorBar).GetField("bar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(bar);

        [Fact]
        public void LevelsAreFlownInTheMapsOrderUntilTheLastIsFinished()
        {
            world.Singletons(BuildConfig.Obolochka);
            Build<SaveController>("Save", ("productNames", new List<string> { "vnr" }));
            var stages = new List<int>();
            Action<int> loaded = stage => stages.Add(stage);
            // OnLevelLoaded is static, so the handler is removed in finally to keep later tests
            // from adding to this list.
            LevelController.OnLevelLoaded += loaded;
            try
            {
                var level = Levels("forest_1", "forest_2");
                var balloon = Balloon(out _);
                level.Restart();
                Assert.True(LevelController.isArcade);
                Assert.Equal("level_label_1", LevelController.Title);
                Assert.Equal("manual", LevelRepository.Instance.GetLevelData("forest_2").type);
                // An id that is not in LEVELS gives null.
                Assert.Null(LevelRepository.Instance.GetLevelData("desert_9"));

                level.FinishLevel();

                // After finishing, the controller still holds forest_1 while the map has moved on
                // to forest_2; two loads have been announced, both at forest_1's stage 3.
                Assert.False(level.IsCurrentLevelLast);
                Assert.Equal("forest_1", level.Level._id);
                Assert.Equal("forest_2", LevelDesignMap.Instance.CurrentLevel._id);
                Assert.Equal(new[] { 3, 3 }, stages);

                // Flying the level again after its finish starts it anew.
                level.Restart();
                Assert.Equal("forest_1", level.Level._id);
                Assert.Equal(new[] { 3, 3, 3 }, stages);

                // HideTerrain switches off the terrain object that Levels built.
                level.HideTerrain();
                Assert.False(Terrain.activeSelf);
            }
            finally
            {
                LevelController.OnLevelLoaded -= loaded;
            }
        }
    }
}
