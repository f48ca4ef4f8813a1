/*
 * Tests the jobs of the start: the full preloader start with no licence, the licence agreement and
 * a refused product key. They also cover wiping local data, the encoded settings file, a content
 * version download, feedback, the upload of event sessions and the offer of a newer build. Every
 * test works against the test server that StartWorld opens. Components are mostly built on
 * inactive objects, filled through PreloaderScene.Set and then activated, so their start code sees
 * the fields already set. ReadSavedSettings and StoredContentVersion read files that are written
 * in the background. They return null or 0 on any failure, so WaitFor can poll them until the
 * write has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Authorization;
using GameServer;
using Newtonsoft.Json;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The jobs of the start (A) and of the platform services (B), against the game server
    /// stand-in.
    /// </summary>
    [Collection("Start")]
    public class StartJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a class instance per test, so every test gets a fresh StartWorld.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        [Fact]
        public void WithoutALicenceTheStartEndsAtTheLicenceWindow()
        {
            // Builds the whole preloader scene, pointed at the test server's port.
            var scene = PreloaderScene.Build(world.Port);

            // With no licence on disk the start must stop at the licence window: nobody is
            // authorized, the scene stays the Preloader and no quit is asked for.
            Assert.True(StartWorld.WaitFor(() => scene.LicenseWindow.activeSelf));
            Assert.False(AuthorizationController.Instance.IsAuthorized);
            Assert.Empty(AuthorizationController.Instance.AllLoggedInProducts);
            Assert.Equal("Preloader", SceneManager.GetActiveScene().name);
            Assert.False(Application.QuitRequested);
        }

        [Fact]
        public void TheLicenceAgreementIsShownUntilAcceptedAndDecliningItQuits()
        {
            world.Singletons();
            var window = new GameObject("AgreementWindow");
            window.SetActive(false);
            // The licence text needs a RectTransform, since it becomes the scroll view's content.
            var licenceText = new GameObject("SchoolLicenceText", typeof(RectTransform)).GetComponent<RectTransform>();
            var scroll = new GameObject("Scroll").AddComponent<ScrollRect>();
            var agreementObject = new GameObject("Agreement");
            // The agreement object stays inactive while its private fields are set, and is
            // activated only afterwards.
            agreementObject.SetActive(false);
            var agreement = agreementObject.AddComponent<LicenseAgreement>();
            PreloaderScene.Set(agreement, "window", window);
            PreloaderScene.Set(agreement, "okButton", new GameObject("Ok").AddComponent<Button>());
            PreloaderScene.Set(agreement, "_toggle", new GameObject("Accept").AddComponent<Toggle>());
            // One caption, for the school version, whose text object must end up as the scroll
            // content.
            agreement.licenses = new[] { new LicenseCaption { languageName = global::Version.School, objectWithLicense = licenceText } };
            agreement.scrollRect = scroll;
            agreementObject.SetActive(true);
            // Two frames let the activated agreement start and show itself.
            EngineLoop.Run(2);

            Assert.True(agreement.Showed);
            Assert.Same(licenceText, scroll.content);

            // Ok hides the agreement and saves its acceptance in the game settings.
            agreement.Ok();

            Assert.False(agreement.Showed);
            Assert.True(SettingsController.GameSettings.licenseAgreementAccepted);

            // Declining is checked after accepting and must still ask to quit.
            agreement.Exit();

            Assert.True(StartWorld.WaitFor(() => Application.QuitRequested));
        }

        [Fact]
        public async System.Threading.Tasks.Task AProductKeyIsRefusedAndNothingIsAuthorized()
        {
            world.Singletons();
            // Three frames let the singletons start, so the product list is filled before it is
            // read.
            EngineLoop.Run(3);
            var products = AuthorizationController.Instance.Products;
            // Builds one login request per product, each with the same key and an empty third
            // argument.
            var request = new LoginMultipleProductsRequest<SchoolLoginRequest>(products
                .Select(product => SchoolLoginRequest.GetSchoolLoginRequest("AAAA-BBBB-CCCC", product.Item1, "")).ToArray());

            var login = AuthorizationController.GetLogin.Login<LicenseRecordResponse, SchoolLoginRequest>(request);

            // The task is polled until done before it is awaited, so frames keep running while the
            // server answers.
            Assert.True(StartWorld.WaitFor(() => login.IsCompleted));
            // Exactly one result comes back; it is refused, with the server's unauthorized detail.
            var (accepted, response, _) = Assert.Single(await login);
            Assert.False(accepted);
            Assert.Equal(GameServerStandIn.UNAUTHORIZED, response.details);
            Assert.False(AuthorizationController.Instance.IsAuthorized);
            // Nothing is authorized and the school product has no licence after the refusal.
            Assert.False(AuthorizationController.Instance.LicenseAvailable(StatisticsProduct.school.ToStringEnum()));
            // The key reached the server's login path in a request body.
            Assert.Contains(world.Server.Requests, sent => sent.Path == "/pub/persons/login" && sent.Body.Contains("AAAA-BBBB-CCCC"));
        }

        [Fact]
        public void LeavingTheAccountWipesTheLocalDataButKeepsTheEventsAndThePlayerLog()
        {
            string data = Application.persistentDataPath;
            Directory.CreateDirectory(Path.Combine(data, "common"));
            // The files only have to exist; their contents are not read.
            File.WriteAllText(Path.Combine(data, "common", "license"), "[]");
            File.WriteAllText(Path.Combine(data, "settings.json"), "b64:");
            Directory.CreateDirectory(Path.Combine(data, "events", "2026-01-01"));
            File.WriteAllText(Path.Combine(data, "events", "2026-01-01", "10_00_00.json"), "{}");
            File.WriteAllText(Path.Combine(data, "Player.log"), "log");

            // Cleaning must remove the licence folder and the settings file but keep the event
            // sessions and Player.log.
            GameMainControl.CleanPersistentDataPath();

            Assert.False(Directory.Exists(Path.Combine(data, "common")));
            Assert.False(File.Exists(Path.Combine(data, "settings.json")));
            Assert.True(File.Exists(Path.Combine(data, "events", "2026-01-01", "10_00_00.json")));
            Assert.True(File.Exists(Path.Combine(data, "Player.log")));
        }

        [Fact]
        public void SettingsSavedAreReadBackFromTheEncodedFile()
        {
            world.Singletons();
            string path = SettingsController.Instance.Path;
            // Waits until the settings file can be decoded, since the first save happens in the
            // background.
            Assert.True(StartWorld.WaitFor(() => ReadSavedSettings(path) != null));

            // Each save is written off the main thread, in no set order: the next is made once the last is on disk.
            PlayerSettings.SetLicenseAgreementAccepted(true);
            // Each value is polled on disk before the next save, since saves may finish in any
            // order.
            Assert.True(StartWorld.WaitFor(() => ReadSavedSettings(path)?.licenseAgreementAccepted == true));
            PlayerSettings.SetVolume(0.25f);
            Assert.True(StartWorld.WaitFor(() => ReadSavedSettings(path)?.volume == 0.25f));
            // The raw file does not contain the field name as plain text, since it is stored
            // encoded.
            Assert.DoesNotContain("licenseAgreementAccepted", File.ReadAllText(path));

            // The engine reset and a new start make the singletons read the settings back from
            // disk.
            EngineLoop.Reset();
            world.Singletons();

            // A player with saved settings is not counted as new.
            Assert.False(SettingsController.Instance.isNewPlayer);
            Assert.True(PlayerSettings.GetLicenseAgreementAccepted());
            Assert.Equal(0.25f, PlayerSettings.GetVolume());
        }

        [Fact]
        public void ANewerContentVersionIsDownloadedFromTheServer()
        {
            // The server offers content version 7, with one description at the descriptions URL.
            world.Server.ContentVersion = 7;
            world.Server.SetContent(DescriptionController.URL,
                "{\"_id\":\"descriptions\",\"version\":7,\"items\":[{\"_id\":\"task_1\",\"description\":\"measure the light\"}]}");
            // Settings uploaded earlier from another device of the user.
            using (var client = new HttpClient())
            {
                // The task is polled until done rather than awaited.
                var upload = client.PostAsync(world.Server.BaseUrl + "/game/settings", new StringContent(
                    JsonConvert.SerializeObject(new SaveSettingsRequest(EncodedPersistable.Encode("{}"), "")), Encoding.UTF8, "application/json"));
                Assert.True(StartWorld.WaitFor(() => upload.IsCompleted));
            }
            world.Singletons();
            var content = new GameObject("Content");
            // The content object stays inactive until every controller is added and the persisted
            // list is set to empty.
            content.SetActive(false);
            PreloaderScene.Set(content.AddComponent<ContentVersionController>(), "persistablesDependentContentVersion", new List<Persistable>());
            content.AddComponent<DescriptionController>();
            content.AddComponent<DLCInfoRepositoryContainer>();
            content.AddComponent<GameStagesControllersContainer>();
            content.AddComponent<SceneControllersContainer>();
            content.AddComponent<ProjectsControllersContainer>();
            content.AddComponent<LevelMapRepositoryContainer>();
            content.SetActive(true);
            // This build's scene holds no quest, stage, project, DLC or level controllers.
            DLCInfoRepositoryContainer.Instance.controllers = new Dictionary<string, DLCInfoRepository>();
            GameStagesControllersContainer.Instance.controllers = new Dictionary<string, GameStages>();
            SceneControllersContainer.Instance.controllers = new Dictionary<string, QuestSceneController>();
            ProjectsControllersContainer.Instance.controllers = new Dictionary<string, ProjectController>();
            LevelMapRepositoryContainer.Instance.controllers = new Dictionary<string, LevelMapRepository>();
            // Two frames let the activated controllers start before the download.
            EngineLoop.Run(2);

            // Starts the content download from the server.
            ContentVersionController.Instance.DownLoad();

            // The descriptions are asked for, and the app closes before their answer is handled.
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(sent => sent.Path == DescriptionController.URL)));
            // At this point the controller's Json holds no "content version" entry.
            Assert.DoesNotContain("content version", ContentVersionController.Instance.Json);
            // Once updated, exactly one description is loaded, with the text from the server.
            Assert.True(StartWorld.WaitFor(() => ContentVersionController.Instance.IsUpdated));
            Assert.Equal("measure the light", Assert.Single(DescriptionController.Instance.Descriptions).description);
            Assert.Contains(world.Server.Requests, sent => sent.Path == DescriptionController.URL);
            // The stored content version is polled until it reads 7 on disk.
            Assert.True(StartWorld.WaitFor(() => StoredContentVersion(ContentVersionController.Instance.Path) == 7));
            // The descriptions file must be written and hold the downloaded text.
            Assert.True(StartWorld.WaitFor(() => File.Exists(DescriptionController.Instance.Path)
                                                 && File.ReadAllText(DescriptionController.Instance.Path).Contains("measure the light")));
        }

        [Fact]
        public void FeedbackReachesTheServer()
        {
            world.Singletons();
            // The success callback sets this flag; the error callback does nothing.
            bool sent = false;

            SendFeedback.SendMessageToSupport(new MessageRequest
            {
                subject = "Light lab",
                body = "The light sensor always reads 0",
                email = "teacher@example.org"
            }, response => sent = true, (response, status) => { });

            Assert.True(StartWorld.WaitFor(() => sent));
            // Exactly one request went to the messages path, and its body carries the text and the
            // reply address.
            var message = Assert.Single(world.Server.Requests, request => request.Path == "/game/messages");
            Assert.Contains("The light sensor always reads 0", message.Body);
            Assert.Contains("teacher@example.org", message.Body);
        }

        [Fact]
        public void ASessionOfEventsIsUploadedToTheStatisticsBucketAndThenRemoved()
        {
            // Both statics are global; they are saved here and restored in the finally block.
            var previousServerTime = TimeChecker.LastTimeFromServer;
            var previousBucket = S3StatWriter.BucketUrl;
            try
            {
                world.Singletons();
                TimeChecker.LastTimeFromServer = DateTime.UtcNow;
                // Points the bucket at the test server's /stats/ path, so the upload arrives there
                // as a PUT.
                S3StatWriter.BucketUrl = world.Server.BaseUrl + "/stats/";

                EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Main");
                // Saving the session with one In event starts its upload.
                EventProcessor.Instance.Save();

                Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(request => request.Method == "PUT")));
                var session = world.Server.Requests.Single(request => request.Method == "PUT");
                // The upload path starts with the bucket, this machine's hardware id and the
                // school product.
                Assert.StartsWith("/stats/" + AuthorizationController.HardwareId + "/school/", session.Path);
                Assert.Contains("Main", session.Body);
                string sessions = Path.Combine(Application.persistentDataPath, "events");
                // Once uploaded, the session file is deleted: the events folder is gone or holds
                // no JSON files.
                Assert.True(StartWorld.WaitFor(() => !Directory.Exists(sessions)
                                                     || !Directory.EnumerateFiles(sessions, "*.json", SearchOption.AllDirectories).Any()));
            }
            finally
            {
                TimeChecker.LastTimeFromServer = previousServerTime;
                S3StatWriter.BucketUrl = previousBucket;
            }
        }

        [Fact]
        public void ANewerBuildInTheUpdatesBucketIsOfferedAndItsDownloadOpened()
        {
            // The build is offered at version 1.1.0, for this machine's system and in two
            // languages.
            world.Server.AddBuild("school/Taldania-1.1.0.zip", DateTime.UtcNow, new Dictionary<string, string>
            {
                // The stand-in reports this machine's system: a 64-bit Linux here.
                ["product"] = StatisticsProduct.school.ToStringEnum(), ["appVersion"] = "1.1.0", ["os"] = "Linux x64",
                ["language"] = Language.Russian.ToStringEnum(), ["languages"] = Language.Russian.ToStringEnum() + " " + Language.English.ToStringEnum()
            });
            world.Singletons();
            // Points VersionController at the test server's updates bucket.
            PreloaderScene.Set(VersionController.Instance, "updateBucketUrl", world.Server.BaseUrl + GameServerStandIn.UPDATES_BUCKET);
            var window = new GameObject("UpdateWindow");
            window.SetActive(false);
            var notification = new GameObject("UpdateNotification");
            notification.SetActive(false);
            // The notification object stays inactive until its window and empty text lists are
            // set.
            var control = notification.AddComponent<UpdateNotificationControl>();
            PreloaderScene.Set(control, "window", window);
            PreloaderScene.Set(control, "versionTexts", new List<BuildableCaptionTranslate>());
            PreloaderScene.Set(control, "dateTexts", new List<BuildableCaptionTranslate>());
            notification.SetActive(true);
            var buttonObject = new GameObject("UpdateButton");
            buttonObject.SetActive(false);
            var button = new GameObject("Button");
            // The update button object stays inactive until its button and animator are set.
            var updateButton = buttonObject.AddComponent<UpdateButton>();
            PreloaderScene.Set(updateButton, "button", button);
            PreloaderScene.Set(updateButton, "rotateAnimator", buttonObject.AddComponent<Animator>());
            buttonObject.SetActive(true);

            // The check runs in the background, so the test waits until an update is found and the
            // button shows.
            Assert.True(StartWorld.WaitFor(() => control.ThereIsUpdate && button.activeSelf));
            updateButton.ShowUpdateWindow(true);
            Assert.True(window.activeSelf);
            control.DownLoad();

            // Downloading opens exactly one URL: the build's key under the server's updates path.
            Assert.Equal(world.Server.BaseUrl + "/updates/school/Taldania-1.1.0.zip", Assert.Single(Application.OpenedUrls));
        }

        /// <summary>
        /// Decodes the settings file, reads it as a JSON list of strings and parses the first entry
        /// as GameSettings.
        /// </summary>
        private static GameSettings ReadSavedSettings(string path)
        {
            try
            {
                var objects = JsonUtilityWrapper.GetJsonList<string>(EncodedPersistable.Decode(File.ReadAllText(path)));
                return JsonConvert.DeserializeObject<GameSettings>(objects[0]);
            }
            catch (Exception)
            {
                // A missing, half-written or unreadable file gives null, so a polling wait
                // retries.
                return null;
            }
        }

        /// <summary>
        /// Reads the content version settings and returns the version of the entry whose _id is
        /// "content version".
        /// </summary>
        private static int StoredContentVersion(string path)
        {
            try
            {
                var settings = JsonUtility.FromJson<SettingsData>(File.ReadAllText(path));
                return settings.Settings.Find(data => data._id == "content version")?.version ?? 0;
            }
            catch (Exception)
            {
                // A missing entry or any read or parse failure gives 0, which never matches an
                // expected version here.
                return 0;
            }
        }
    }
}
