/*
 * Exercises lab tasks and lab components against the shared sensor controller, the emulator window
 * and EngineLoop, which the "Sensors" collection keeps from running in parallel. The constructor
 * and Dispose reset the loop and stop any sensor reading, so one test's reading does not carry
 * into the next. Tasks are made with NewTaskData, which registers their caption and speeches in
 * LanguageControl, and with Task.Create on the emulator. Other tests drive the free-mode bar, a
 * chained help move, and the full path from a menu tile through a scene load to the scene's sensor
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// The labs' jobs on the demo sensor and on a sensor the test connects.
    /// </summary>
    [Collection("Sensors")]
    public class LabJobTests : IDisposable
    {
        /// <summary>
        /// The loop is reset before reading stops, so each test starts with no frames or readings
        /// left over.
        /// </summary>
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

        /// <summary>
        /// Creates a LanguageControl if none exists. It registers the caption custom_caption_1 and
        /// one speech per count, for example 3 speeches give custom_speech_0 to custom_speech_2.
        /// The borders are copied into a new list, and the task gets no breakers.
        /// </summary>
        internal static TaskData NewTaskData(string type, int speeches, params double[] borders)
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
            // The task is created only after the demo light sensor reports 525, so its first value
            // is known.
            Assert.True(SensorsControllerTests.WaitFor(() => SensorsController.TypedInstance.CurrentSensor.CurrentValue == 525f));

            // With borders 300 and 700, the reading of 525 falls between them.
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
            // The emulator's private slider is read by reflection, and setting its value is what
            // changes the emulated reading.
            var slider = (UnityEngine.UI.Slider)typeof(SensorEmulatorController)
                .GetField("_slider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(emulator);

            slider.value = 10;
            Assert.True(SensorsControllerTests.WaitFor(() => freeMode.CurrentValue == 10));
            // A reading of 10 is below the first border of 20, so it gets index 0. Below, 90 is
            // above the last border of 60, so it gets index 2.
            Assert.Equal(0, freeMode.GetResourceIndex(freeMode.CurrentValue));

            slider.value = 90;
            Assert.True(SensorsControllerTests.WaitFor(() => freeMode.CurrentValue == 90));
            Assert.Equal(2, freeMode.GetResourceIndex(freeMode.CurrentValue));
        }

        [Fact]
        public void TheTeachersTaskChoiceReachesTheLab()
        {
            // Creates a VersionController if none exists, and sets its base sensor state to Demo.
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
            // The task list is set straight into the manager's private field, in this order.
            SensorsControllerTests.Set(lab, "tasks", new List<Task> { chosen, dropped });

            // The teacher unticks the second task in the settings panel (TaskBox off: isSkip).
            dropped.isSkip = true;
            // FillActualTasks leaves out the task marked isSkip and records its id in the game
            // settings' scippedTasks.
            lab.FillActualTasks();

            // actualTasks is private, so it is read by reflection.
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

            // The first reading, -101.3, is the one SetCorrect takes. The second reading, 103.3,
            // then gives the asserted 2.0, since 103.3 - 101.3 = 2.0. Values are compared to 3
            // decimal places.
            sensor.SetNewValues(new List<float> { -101.3f }, 0);
            SensorsController.TypedInstance.CurrentPowerSensor.SetCorrect();
            sensor.SetNewValues(new List<float> { 103.3f }, 0);

            Assert.Equal(1, SensorsController.TypedInstance.CurrentPowerSensor.GetCorrectCount());
            Assert.Equal(2.0, SensorsController.TypedInstance.CurrentPowerSensor.GetPressureValue(), 3);
            Assert.Equal(101.3, SensorsController.TypedInstance.CurrentPowerSensor.GetPressureMaxValue(), 3);

            // Disconnecting the sensor by name, with true, leaves no current power sensor.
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
            // Stopping with power params starts an animation. The callback runs once within 300
            // frames, and the shown value stays 2.0.
            bar.OnTaskStop(FreeModeBarController.Params.Power(callback, 2.0));
            Assert.True(bar.IsAnimating);
            Assert.True(EngineLoop.RunUntil(() => calls == 1, 300));
            Assert.Equal(2.0, bar.ShownParams.value);

            bar.OnTaskStop(FreeModeBarController.Params.Callbacck(callback));
            // A break right after the stop resets the animation. Even after 120 frames the
            // callback never runs, and no params remain shown.
            bar.OnTaskBreakWithAnimationReset();
            EngineLoop.Run(120);
            Assert.Equal(1, calls);
            Assert.Null(bar.ShownParams);

            bar.OnFirstPhaseStop(FreeModeBarController.Params.Ph(callback, true));
            // Speeding up after the first phase stops runs the callback at once, without any frame
            // passing.
            bar.OnTaskSpeedUp();
            Assert.Equal(2, calls);
        }

        [Fact]
        public void TheVideoHelpsChainedMoveGoesOnFromThePreviousMoveAndEndsThePlay()
        {
            var music = new GameObject("music");
            // Music is kept inactive until videoHelpMusic is set, so BGMusic's Awake, which Unity
            // defers on an inactive object, sees the clip. The clip is 300 samples at 300 Hz, one
            // second of mono.
            music.SetActive(false);
            music.AddComponent<BGMusic>().videoHelpMusic = AudioClip.Create("help", 300, 1, 300, false);
            music.SetActive(true);
            var first = Move<HelpElementMove>("first", new Vector2(10, 0));
            var next = Move<HelpElementMoveNext>("next", new Vector2(10, 20));
            // next starts from where first moved, at (10, 0), and moves to (10, 20).
            next.previous = first;
            var help = new GameObject("help");
            // The help player stays inactive until its elements are set and active.
            help.SetActive(false);
            var player = help.AddComponent<HelpPlayer>();
            player.elements = new List<HelpElement> { first, next };
            first.gameObject.SetActive(true);
            next.gameObject.SetActive(true);
            help.SetActive(true);

            // Each phase, start and end, must come within 120 frames. The move then rests exactly
            // at moveTo, and the player's index is back at 0.
            Assert.True(EngineLoop.RunUntil(() => next.isPlaying, 120));
            Assert.True(EngineLoop.RunUntil(() => !next.isPlaying, 120));
            Assert.Equal(next.moveTo, next.GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(0, player.currentElement);
        }

        /// <summary>
        /// Makes an inactive object with a RectTransform, so the move's Awake waits until the test
        /// sets moveTo and activates it.
        /// </summary>
        private static T Move<T>(string name, Vector2 moveTo) where T : HelpElementMove
        {
            var element = new GameObject(name, typeof(RectTransform));
            element.SetActive(false);
            var move = element.AddComponent<T>();
            move.moveTo = moveTo;
            return move;
        }

        /// <summary>
        /// The light lab's tile starts its mission: once the mission's speech has played the lab's
        /// scene is loaded, and there the scene's sensor check runs the demo sensor of the lab's type.
        /// </summary>
        [Fact]
        public void TheLabPickedOnItsTileLoadsItsSceneWhoseSensorCheckFindsTheDemoSensorOfItsType()
        {
            // The using declaration disposes the world when the test method ends.
            using var world = new StartWorld();
            var root = world.Singletons();
            PreloaderScene.Set(VersionController.Instance, "baseSensorState", SensorStateName.Demo);
            var bar = new GameObject("bar").AddComponent<LoadingSliderData>();
            PreloaderScene.Set(bar, "slider", bar.gameObject.AddComponent<Slider>());
            PreloaderScene.Set(bar, "sliderText", new GameObject("percent").AddComponent<Text>());
            var loader = new GameObject("loader");
            // The loader stays inactive while its root, sliders and background are filled in, and
            // only then runs its setup.
            loader.SetActive(false);
            PreloaderScene.Set(loader.AddComponent<SceneLoadController>(), "root", new GameObject("loading screen"));
            PreloaderScene.Set(loader.GetComponent<SceneLoadController>(), "sliders", new List<LoadingSliderData> { bar });
            PreloaderScene.Set(loader.GetComponent<SceneLoadController>(), "backGround", loader.AddComponent<SpriteRenderer>());
            loader.SetActive(true);
            // The world root, the loader and the bar each get DontDetroyOnLoad before the scene
            // changes.
            foreach (var kept in new[] { root, loader, bar.gameObject })
                kept.AddComponent<DontDetroyOnLoad>();
            // The static Instance is set to null before the new loader is made.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            var sounds = new GameObject("sounds");
            sounds.SetActive(false);
            PreloaderScene.Set(sounds.AddComponent<SoundResourceLoader>(), "dictionary", new TextAsset("{}"));
            PreloaderScene.Set(sounds.GetComponent<SoundResourceLoader>(), "sounds", new TextAsset(""));
            sounds.SetActive(true);
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            var speech = new GameObject("speech");
            speech.SetActive(false);
            PreloaderScene.Set(speech.AddComponent<SpeechCashe>(), "source", speech.AddComponent<AudioSource>());
            speech.SetActive(true);
            // The mission's speech (a tenth of a second of silence) waits in the downloaded speeches.
            var speechPath = SoundResourceLoader.Instance.GetTempAudioPath("common_speech_7", Language.Russian);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(speechPath));
            // 800 samples at 8000 Hz make 0.1 s.
            System.IO.File.WriteAllBytes(speechPath, Wav(800, 8000));
            typeof(UpdateNotificationControl).GetProperty(nameof(UpdateNotificationControl.Instance)).SetValue(null, null);
            var notification = new GameObject("update notification");
            notification.SetActive(false);
            PreloaderScene.Set(notification.AddComponent<UpdateNotificationControl>(), "window", new GameObject("update window"));
            notification.SetActive(true);

            // The main menu (its Start would build the whole screen) and the light lab's tile.
            var menu = new GameObject("menu");
            menu.SetActive(false);
            var control = menu.AddComponent<NaurashaMainControl>();
            PreloaderScene.Set(control, "volumeSliderController", Slider<ChangeVolumeController>("volume"));
            PreloaderScene.Set(control, "musicSliderController", Slider<ChangeMusicVolume>("music"));
            control.blockedScene = new List<MissionBox.Mission>();
            // The menu gets an empty blocked list, so Mission2 is not blocked, and it becomes the
            // static main control.
            MainControl.mainControl = control;
            var tile = new GameObject("light lab tile");
            tile.SetActive(false);
            var box = tile.AddComponent<MissionBox>();
            var button = tile.AddComponent<Button>();
            PreloaderScene.Set(box, "missionButton", button);
            PreloaderScene.Set(box, "shadow", new GameObject("shadow"));
            PreloaderScene.Set(box, "mission", MissionBox.Mission.Mission2);
            tile.SetActive(true);
            // One frame runs after the tile is activated and before the click.
            EngineLoop.Frame();

            button.onClick.Invoke();

            // The test waits for Mission2 to be the active scene and for the loader to reach Done.
            // The settings then record Mission2 as the scene.
            Assert.True(StartWorld.WaitFor(() => SceneManager.GetActiveScene().name == "Mission2"));
            Assert.True(StartWorld.WaitFor(() => SceneLoadController.Instance.Phase == Phase.Done));
            Assert.Equal("Mission2", SettingsController.GameSettings.scene);

            // The lab scene: the emulator window and the scene's sensor check of the lab's type.
            SensorsControllerTests.Emulator();
            var sensorObject = new GameObject("scene sensor");
            sensorObject.SetActive(false);
            // The connector's sensor type comes from the same mission mapping the tile uses, and
            // activating it runs the check.
            PreloaderScene.Set(sensorObject.AddComponent<SceneSensorConnector>(), "sensorType", MissionBox.GetTypeOfMission(MissionBox.Mission.Mission2));
            sensorObject.SetActive(true);

            // The check runs the base (demo) state with a sensor of the lab's type, reading the emulator.
            Assert.Equal(SensorType.Light, SensorsController.TypedInstance.ActualSensorType);
            Assert.True(SensorsController.TypedInstance.IsCurrentSensorConnected());
            Assert.Equal(SensorType.Light, SensorsController.TypedInstance.CurrentSensor.Type);
            // The light sensor reads the emulator, which is awaited to report 525.
            Assert.True(StartWorld.WaitFor(() => SensorsController.TypedInstance.CurrentSensor.CurrentValue == 525f));
        }

        /// <summary>
        /// The object stays inactive. The constraint means any T, such as ChangeMusicVolume,
        /// derives from ChangeVolumeController, and its slider field is set to a new Slider on the
        /// same object.
        /// </summary>
        internal static T Slider<T>(string name) where T : ChangeVolumeController
        {
            var volume = new GameObject(name);
            volume.SetActive(false);
            var controller = volume.AddComponent<T>();
            PreloaderScene.Set(controller, "slider", volume.AddComponent<Slider>());
            return controller;
        }

        /// <summary>
        /// Writes a mono 16-bit PCM WAV of silence, in little-endian as BinaryWriter writes. The
        /// RIFF size is 36 plus the data bytes, the fmt chunk is 16 bytes, format 1 is PCM, there
        /// is 1 channel, the byte rate is rate × 2 and each block is 2 bytes. For 800 samples the
        /// data is 1600 zero bytes, the RIFF size is 1636 and the whole array is 1644 bytes.
        /// </summary>
        private static byte[] Wav(int samples, int rate)
        {
            var wav = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(wav);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + samples * 2);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
            return wav.ToArray();
        }
    }
}
