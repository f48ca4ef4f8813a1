/*
 * Tests logging out, the analytics session, the mobile enter and exit, the sound toggle and the
 * lab's exit. Four tests share UploadedSession. It sets the static last server time and statistics
 * bucket URL, then runs the enter action, the test's own actions and the exit action. It waits for
 * the single upload to the test server and returns its body, and puts both statics back in a
 * finally block. Tests that need a main control build it on an inactive object and fill its fields
 * directly before assigning MainControl.mainControl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.CL.Database;
using Authorization;
using Game.Tests.CL;
using Game.Tests.Sensors;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Start
{
    /// <summary>
    /// Platform jobs off Windows: logging out, the analytics session and the exit.
    /// </summary>
    [Collection("Start")]
    public class PlatformJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a class instance per test, so every test gets a fresh StartWorld.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        [Fact]
        public void LoggingOutRemovesTheSavedSettingsAndReturnsToThePreloader()
        {
            world.Singletons();
            // The settings path is read first, and the test waits until the file exists, so its
            // later removal shows the logout deleted it.
            var settings = SettingsController.Instance.Path;
            Assert.True(WaitFor(() => File.Exists(settings)));
            // SaveController gets one product name and a saved-info window.
            Build<SaveController>("Save", ("productNames", new List<string> { "school" }),
                ("saveInfo", Build<Window>("Saved", ("window", new GameObject("Saved panel")))));
            // The scene loader gets a single progress bar built from a slider and a percent text.
            var bar = Build<LoadingSliderData>("Bar", ("slider", new GameObject("Slider").AddComponent<Slider>()),
                ("sliderText", new GameObject("Percent").AddComponent<Text>()));
            Build<SceneLoadController>("Loader", ("root", new GameObject("Loading")), ("sliders", new List<LoadingSliderData> { bar }),
                ("backGround", new GameObject("Background").AddComponent<SpriteRenderer>()));
            // The menu stays inactive, so the control's Awake does not run; its sliders are set
            // directly instead.
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            var control = menu.AddComponent<NaurashaMainControl>();
            PreloaderScene.Set(control, "volumeSliderController", LabJobTests.Slider<ChangeVolumeController>("Volume"));
            PreloaderScene.Set(control, "musicSliderController", LabJobTests.Slider<ChangeMusicVolume>("Music"));
            MainControl.mainControl = control;
            // The logout button goes into the exit window's logOutButton field, so clicking it
            // runs that window's logout.
            var logOut = new GameObject("Log out").AddComponent<Button>();
            Build<ExitWindowAccount>("Exit window", ("logOutButton", logOut), ("exitWindowText", new GameObject("Text").AddComponent<Text>()),
                ("exitWindowTitle", new GameObject("Title").AddComponent<Text>()));

            // Invoking onClick acts as the player's click.
            logOut.onClick.Invoke();

            Assert.True(WaitFor(() => !File.Exists(settings)));
            // The menu's scene gives way to the Preloader.
            Assert.True(WaitFor(() => menu == null));
            // After the scene change, the active scene must be the one named "Preloader".
            Assert.Equal("Preloader", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// A game session with what the player does in it, uploaded to the statistics bucket as the program quits; the upload's body.
        /// </summary>
        private string UploadedSession(Action inSession, Action enter = null, Action exit = null)
        {
            // Both statics are global; they are saved here and restored in the finally block, so
            // other tests keep their values.
            var previousServerTime = TimeChecker.LastTimeFromServer;
            var previousBucket = S3StatWriter.BucketUrl;
            try
            {
                // The last server time is set to now before the session starts.
                TimeChecker.LastTimeFromServer = DateTime.UtcNow;
                // Points the bucket at the test server's /stats/ path, where the upload arrives as
                // a PUT.
                S3StatWriter.BucketUrl = world.Server.BaseUrl + "/stats/";

                (enter ?? EventProcessor.Instance.InitializeGame)();
                // Runs between the enter and exit actions, so its events fall inside the session.
                inSession();
                (exit ?? EventProcessor.Instance.ExitGame)();

                // Waits for the upload, then Single fails if more than one PUT was sent.
                Assert.True(WaitFor(() => world.Server.Requests.Any(request => request.Method == "PUT")));
                return world.Server.Requests.Single(request => request.Method == "PUT").Body;
            }
            finally
            {
                // Restored even when an assertion above throws.
                TimeChecker.LastTimeFromServer = previousServerTime;
                S3StatWriter.BucketUrl = previousBucket;
            }
        }

        [Fact]
        public void EventsNestedInTheSessionAreUploadedWithIt()
        {
            world.Singletons();

            // One In event for the options menu is added between the game's enter and exit.
            string session = UploadedSession(() => EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "OptionsMenu"));

            // The menu was opened inside the scene, itself inside the game: records that share the machine's _id.
            Assert.Contains("\"target\":\"OptionsMenu\"", session);
        }

        [Fact]
        public void AWindowOpenedAndClosedIsUploadedAsOneUsedRecord()
        {
            world.Singletons();
            // School data is a window built with no fields, a save button and an AudioManager that
            // has no sounds.
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            var schoolData = Build<SchoolDataController>("School data", ("window", new GameObject("Window")),
                ("dataFields", new List<SchoolDataField>()), ("saveButton", new GameObject("Save").AddComponent<Button>()));

            // The window is opened and closed inside one session.
            string session = UploadedSession(() =>
            {
                schoolData.SimpleShow();
                schoolData.Close();
            });

            // Searches every JSON object in the body and requires exactly one with target
            // "SchoolData". Its type must be "Used" and its end time set.
            var window = JObject.Parse(session).Descendants().OfType<JObject>().Single(record => (string)record["target"] == "SchoolData");
            Assert.Equal("Used", (string)window["type"]);
            Assert.False(string.IsNullOrEmpty((string)window["endTime"]));
        }

        [Fact]
        public void ResumingOnMobileWithNoOpenSessionEntersTheGameOnce()
        {
            world.Singletons();

            // The mobile enter replaces the usual one, with nothing done in the session and the
            // usual exit.
            string session = UploadedSession(() => { }, enter: EventProcessor.Instance.InitializeGameMobile);

            // Exactly one object in the whole body, the root included, has the target "game".
            Assert.Single(JObject.Parse(session).DescendantsAndSelf().OfType<JObject>(), record => (string)record["target"] == "game");
        }

        [Fact]
        public void PausingOnMobileRecordsEachExitOnce()
        {
            world.Singletons();

            // The usual enter is used, with the mobile exit instead of the usual one.
            string session = UploadedSession(() => { }, exit: EventProcessor.Instance.ExitGameMobile);

            // The game's and the scene's Outs close their Ins; none is left over as a record of its own.
            Assert.DoesNotContain(JObject.Parse(session).DescendantsAndSelf().OfType<JObject>(), record => (string)record["type"] == "Out");
        }

        [Fact]
        public void SoundOnAfterSoundOffReturnsToTheVolumeThePlayerSet()
        {
            world.Singletons();
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            // The menu object is inactive, so the control's Awake does not run; its sliders and
            // sound buttons are filled directly.
            var control = menu.AddComponent<ObolochkaMainControl>();
            var volume = LabJobTests.Slider<ChangeVolumeController>("Volume");
            PreloaderScene.Set(control, "volumeSliderController", volume);
            PreloaderScene.Set(control, "musicSliderController", LabJobTests.Slider<ChangeMusicVolume>("Music"));
            PreloaderScene.Set(control, "volumeOffBtn", new GameObject("Sound off").AddComponent<Button>());
            PreloaderScene.Set(control, "volumeOnBtn", new GameObject("Sound on").AddComponent<Button>());
            MainControl.mainControl = control;
            // The player drags the sound slider to 0.8.
            volume.OnBeginDrag(null);
            // The value is set between the begin and end of a drag, as when the player moves the
            // slider.
            volume.SetSliderValue(0.8f);
            volume.OnEndDrag(null);

            // Sound off and then on must bring the volume back, not leave it at zero.
            control.VolumeOff();
            control.VolumeOn();

            // Both the slider and the saved settings must hold 0.8.
            Assert.Equal(0.8f, volume.SliderValue);
            Assert.Equal(0.8f, SettingsController.GameSettings.volume);
        }

        [Fact]
        public void ExitingTheLabQuitsTheApplication()
        {
            // The exit runs on the engine's thread, as in the game: what it starts in the background is not awaited here.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons();
            // A lab canvas, a data repository and the main control are built, then one frame is
            // run so the new components start.
            ClJobTests.NewLabCanvas();
            new GameObject("Database").AddComponent<DataRepository>();
            var control = Build<NCLMainControl>("Main", ("appVersionText", new GameObject("Version").AddComponent<Text>()));
            EngineLoop.Frame();

            control.ExitGame();

            // Quitting can take longer than the other waits, so this one is given 30000 in place
            // of the default.
            Assert.True(WaitFor(() => Application.QuitRequested, 30000));
        }
    }
}
