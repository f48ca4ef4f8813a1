using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.Naurasha;
using Authorization;
using Game.Tests.Start;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// The classroom sync: the teacher's settings reach a pupil's PC, whose main menu polls the
    /// server and applies them.
    /// </summary>
    [Collection("Sensors")]
    public class ClassroomSyncJobTests
    {
        private const string SKIPPED_TASK = "temperature_task_2";

        private static void Upload(StartWorld world, string body)
        {
            using var client = new HttpClient();
            var upload = client.PostAsync(world.Server.BaseUrl + "/game/settings", new StringContent(body, Encoding.UTF8, "application/json"));
            Assert.True(StartWorld.WaitFor(() => upload.IsCompleted));
        }

        private static string Saved(string path)
        {
            try
            {
                return EncodedPersistable.Decode(System.IO.File.ReadAllText(path));
            }
            catch (System.IO.IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A singleton whose scene object is in place but not started (its start needs the whole screen).
        /// </summary>
        private static T Standing<T>(params (string field, object value)[] fields) where T : Component
        {
            var holder = new GameObject(typeof(T).Name);
            holder.SetActive(false);
            var component = holder.AddComponent<T>();
            foreach (var (field, value) in fields)
                PreloaderScene.Set(component, field, value);
            typeof(T).GetProperty("Instance").SetValue(null, component);
            return component;
        }

        [Fact]
        public void TheTeachersSettingsAreDownloadedAppliedAndSavedByThePupilsMainMenu()
        {
            string uploaded;
            using (var teacher = new StartWorld())
            {
                teacher.Singletons(BuildConfig.TaldaniaMaster);
                StartWorld.Build<SaveController>("save", ("productNames", new List<string> { "school" }));
                // In the settings panel: a task unticked, three repeats; then the pupil's PC ticked.
                PlayerSettings.SetIsTaskSkip(SKIPPED_TASK, true);
                PlayerSettings.SetRepeatCount(SensorType.Temperature, 3);
                StartWorld.Build<MasterSettings>("master settings")
                    .EditDeviceData(new DeviceData { hardwareId = AuthorizationController.HardwareId, isChecked = true });
                // The teacher keeps his own sync; the upload is marked slave, as SaveAndUploadSavesSettings marks it.
                Assert.NotEqual(Sync.Slave, SettingsController.GameSettings.sync);
                SettingsController.GameSettings.sync = Sync.Slave;
                SettingsController.Instance.SetJson();
                // The upload goes once per logged-in product, and nobody can log in against the
                // stand-in: the test sends what SaveAndUploadSavesSettings sends.
                uploaded = JsonConvert.SerializeObject(new SaveSettingsRequestWithHardwares(SettingsController.Instance.EncodedJson,
                    SaveController.Instance.EncodedJson, new List<string> { AuthorizationController.HardwareId }));
            }

            using var pupil = new StartWorld();
            Upload(pupil, uploaded);
            pupil.Singletons(BuildConfig.Taldania);
            StartWorld.Build<SaveController>("save", ("productNames", new List<string> { "school" }));
            Assert.False(PlayerSettings.GetIsTaskSkip(SKIPPED_TASK));
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            StartWorld.Build<SoundResourceLoader>("sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            var speech = new GameObject("speech");
            speech.SetActive(false);
            PreloaderScene.Set(speech.AddComponent<SpeechCashe>(), "source", speech.AddComponent<AudioSource>());
            speech.SetActive(true);
            StartWorld.Wired<LoadingProgress>("loading progress", null);
            Standing<ConnectionStatus>();
            Standing<SpamController>(("billboardWindow", new GameObject("billboard")));
            Standing<TeachersController>(("window", new GameObject("teachers")));
            Standing<SchoolDataController>();

            // The pupil's main menu, the first of this start (the main control of an earlier test is
            // cleared): it polls the settings every sync delay.
            MainControl.mainControl = null;
            var menu = StartWorld.Wired<SchoolSlaveMainControl>("main menu", null, ("musicMixer", new AudioMixer()));

            Assert.True(StartWorld.WaitFor(() => PlayerSettings.GetIsTaskSkip(SKIPPED_TASK), 20000));
            Assert.Equal(3, PlayerSettings.GetRepeatCount(SensorType.Temperature));
            Assert.Equal(Sync.Slave, SettingsController.GameSettings.sync);
            // The pupil's PC asks without a product, and its sync time moves past the upload.
            Assert.Contains(pupil.Server.Requests, request => request.Path == "/game/settings/0");
            using (var client = new HttpClient())
            {
                var answer = client.GetStringAsync(pupil.Server.BaseUrl + "/game/settings/0");
                Assert.True(StartWorld.WaitFor(() => answer.IsCompleted));
                Assert.Equal((long)JObject.Parse(answer.Result)["serverTime"] + 1, SettingsController.GameSettings.serverTime);
            }
            Assert.True(StartWorld.WaitFor(() => Saved(SettingsController.Instance.Path).Contains(SKIPPED_TASK)));
            Assert.True(StartWorld.WaitFor(() => Saved(SaveController.Instance.Path).Contains("\"school\"")));
            Assert.True(menu.isActiveAndEnabled);
        }

        /// <summary>
        /// Applying a received save keeps the progress of this PC where it is further along: here a
        /// later stage of the product and a card of a higher level; the rest comes from the received save.
        /// </summary>
        [Fact]
        public void AReceivedSaveKeepsTheLocalProgressThatIsAhead()
        {
            using var world = new StartWorld();
            world.Singletons();
            GameDataContainer Save(int stage, int firstCardLevel, int secondCardLevel) => new GameDataContainer(JObject.Parse(
                "{\"listGameData\":[{\"_id\":\"school\",\"stage\":" + stage + ",\"currentMap\":\"\"}],\"cards\":["
                + "{\"_id\":\"card_1\",\"version\":" + firstCardLevel + "},{\"_id\":\"card_2\",\"version\":" + secondCardLevel + "}]}"));
            var received = Save(1, 1, 4);

            new ComparerGameData().CompareSaves(Save(2, 3, 2), received);

            Assert.Equal(2, received.GetGameData("school").stage);
            Assert.Equal(3, received.GetCard("card_1").version);
            Assert.Equal(4, received.GetCard("card_2").version);
        }

        /// <summary>
        /// A test answered on this PC that the received save does not hold yet keeps the local save
        /// (a Cards build, where maps are not compared).
        /// </summary>
        [Fact]
        public void AReceivedSaveWithoutALocalTestAnswerKeepsTheLocalSave()
        {
            using var world = new StartWorld();
            world.Singletons(BuildConfig.Cards);
            GameDataContainer Save(string tests) => new GameDataContainer(JObject.Parse(
                "{\"listGameData\":[{\"_id\":\"school\",\"stage\":1,\"currentMap\":\"\",\"testCompleations\":[" + tests + "]}],\"cards\":[]}"));
            var received = Save("");

            new ComparerGameData().CompareSaves(Save("{\"itemId\":\"test_1\",\"quantity\":2}"), received);

            Assert.Equal(2, received.GetGameData("school").testCompleations.Single(test => test.itemId == "test_1").quantity);
        }
    }
}
