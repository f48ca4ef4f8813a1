/*
 * Drives the start's account windows and checks their outcome. Each test builds components with
 * StartWorld.Build, which fills the named private fields. It then calls one entry method and polls
 * with StartWorld.WaitFor until the interface or the server's recorded requests show the result.
 * Each test gets its own StartWorld, which it disposes afterwards. The static sign-up window
 * instance is cleared both before and after every test, so no test sees a window left by another.
 * The "Start" collection stops xUnit from running these classes in parallel, since they share
 * engine statics, the persistent data folder and the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Authorization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The account and platform jobs of the start: server messages of the sign-up
    /// window, the home edition's login window, the offline licence check against the server time
    /// kept in the settings, and the subtitles.
    /// </summary>
    [Collection("Start")]
    public class AccountJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts with a fresh
        /// StartWorld.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        /// <summary>
        /// Clears the sign-up static before the test, in case an earlier class left one behind.
        /// </summary>
        public AccountJobTests() => ResetSignUp();

        public void Dispose()
        {
            // The world is disposed first and the static is cleared after it, so nothing set
            // during disposal survives into the next test.
            world.Dispose();
            ResetSignUp();
        }

        /// <summary>
        /// The sign-up window of an earlier start is a static of the interface, which the engine's reset does not clear.
        /// </summary>
        private static void ResetSignUp() => typeof(ISignUP).GetProperty(nameof(ISignUP.Instance)).SetValue(null, null);

        /// <summary>
        /// Builds a message panel with a Text child, so GetComponentInChildren finds its text. The
        /// active flag is set last, and the child follows it: with false, the child is hidden too.
        /// </summary>
        private static GameObject Panel(string name, bool active)
        {
            var panel = new GameObject(name);
            new GameObject("Text").AddComponent<Text>().transform.SetParent(panel.transform, false);
            panel.SetActive(active);
            return panel;
        }

        [Fact]
        public void ASecondServerMessageIsShownAfterTheFirstHasClosed()
        {
            world.Singletons();
            StartWorld.Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            // The server message panel starts hidden; the test checks that it opens and then
            // closes itself.
            var message = Panel("BadRequestWindow", false);
            var restore = new GameObject("RestorePassword").AddComponent<Button>();
            // The restore-password button is the only entry in blockedInAuthWindow; its
            // interactable state is checked once the second message has closed.
            var signUp = StartWorld.Build<SignUpInternational>("SignUp",
                ("loginWindow", new GameObject("LoginWindow")),
                ("regByHardwareIdButton", new GameObject("RegisterByHardwareId")),
                ("goToRegisterWindow", new GameObject("GoToRegister")),
                ("eMailFieldLogin", new GameObject("Email").AddComponent<InputField>()),
                ("badRequestWindow", message),
                ("goodRequestWindow", Panel("GoodRequestWindow", false)),
                ("blockedInAuthWindow", new List<Button> { restore }));

            // The first call must show the message, and the test waits for it to hide again before
            // asking a second time.
            signUp.ChangePassword();
            Assert.True(message.activeSelf);
            Assert.True(StartWorld.WaitFor(() => !message.activeSelf));
            // The panel is inactive now, so includeInactive must be true to reach its Text.
            // Clearing the text means the check below can only pass if the second message writes
            // it again.
            message.GetComponentInChildren<Text>(true).text = "";

            // A second request while no message is open must open the panel again.
            signUp.ChangePassword();

            Assert.True(message.activeSelf);
            // The expected text is looked up by the same key through LanguageControl, so the check
            // holds whatever language is loaded.
            Assert.Equal(LanguageControl.languagecontrol.GetbyIndex("authorization_label_34"), message.GetComponentInChildren<Text>().text);
            // After the second message closes, the restore button must be usable again.
            Assert.True(StartWorld.WaitFor(() => !message.activeSelf && restore.interactable));
        }

        [Fact]
        public void ALoginChangedWithThePasswordIsSentWithTheLanguage()
        {
            world.Singletons();
            StartWorld.Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            // The email and password fields of the change-login window are filled before the
            // window is built around them.
            var email = new GameObject("Email").AddComponent<InputField>();
            email.text = "pupil@example.com";
            var password = new GameObject("Password").AddComponent<InputField>();
            password.text = "secret-1";
            var signUp = StartWorld.Build<SignUpInternational>("SignUp", ("eMailChangeLoginWithPassword", email),
                ("passwordChangeLoginWithPassword", password), ("loginWithPassword", new GameObject("Login").AddComponent<Button>()),
                ("changeLoginWindowWithPassword", new GameObject("ChangeLoginWindow")));

            // Sending runs in the background, so the request is awaited below by polling the
            // server's log.
            signUp.ChangeLoginWithPassword();

            // Polls until a request to the change-username path has been recorded.
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(sent => sent.Path == "/game/change/username")));
            // The body is parsed as a flat string map; this throws if any field is not a string.
            // The language must match GameSettings.InitialLanguage as text.
            var request = JsonConvert.DeserializeObject<Dictionary<string, string>>(world.Server.Requests.First(sent => sent.Path == "/game/change/username").Body);
            Assert.Equal(GameSettings.InitialLanguage.ToString(), request["language"]);
            Assert.Equal("secret-1", request["password"]);
        }

        [Fact]
        public void ARefusedProductKeyShowsTheTextOfItsKey()
        {
            // The key's check runs on the engine's thread, as in the game, so its answer comes back on the frames run here.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons();
            // Clears the static SoundResourceLoader instance, so the one built below, with this
            // test's dictionary, becomes the instance.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            // The stand-in's refusal has no label of its own in ConnectionStatus: it is shown with the unknown-error label.
            StartWorld.Build<SoundResourceLoader>("Sounds", ("sounds", new TextAsset("")), ("dictionary", new TextAsset("{\"AudioResources\":{\""
                + ConnectionStatus.UNKNOWN_ERROR + "\":{\"_id\":\"" + ConnectionStatus.UNKNOWN_ERROR + "\",\"data\":{\"Russian\":\"The key is refused\"}}}}")));
            // The red message panel starts hidden; the refusal must open it.
            var red = Panel("RedMessage", false);
            // LoadingProgress holds the red message that the refusal is written to; the
            // "transpatent" field name is used as declared.
            StartWorld.Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", red),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            StartWorld.Build<ConnectionStatus>("Connection", ("contacts", StartWorld.Build<ContactsWindow>("Contacts")));
            var key = new GameObject("Key").AddComponent<InputField>();
            key.text = "AAAA-BBBB-CCCC";
            // The licence window starts hidden and must open by itself before the key is
            // submitted.
            var window = Panel("LicenseWindow", false);
            var signUp = StartWorld.Build<SignUpWithKeyOnly>("SignUp", ("window", window), ("productKeyField", key),
                ("okButton", new GameObject("Ok").AddComponent<Button>()), ("okButtonText", new GameObject("Ok text").AddComponent<Text>()));
            Assert.True(StartWorld.WaitFor(() => window.activeSelf));

            // Ending the edit of the key field sends the key for checking.
            signUp.EndEditProductKey();

            Assert.True(StartWorld.WaitFor(() => red.activeSelf));
            // The text shown is the dictionary entry for the unknown-error label.
            Assert.Equal("The key is refused", red.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void TheHomeEditionOpensItsLoginWindowAtTheStart()
        {
            // The login window starts hidden, so becoming active proves the start opened it.
            var window = new GameObject("LoginWindow");
            window.SetActive(false);
            // The sign-up component exists before the singletons start with the home build config.
            StartWorld.Build<SignUpWithCredentials>("SignUp", ("window", window));

            // The start runs with the home build config, which must open the credentials login
            // window.
            world.Singletons(BuildConfig.TaldaniaHome);

            Assert.True(StartWorld.WaitFor(() => window.activeSelf));
            // Opening the window must not authorize anyone by itself.
            Assert.False(AuthorizationController.Instance.IsAuthorized);
        }

        [Fact]
        public void OfflineAClockBehindTheServerTimeKeptInTheSettingsIsRefused()
        {
            // A licence of this machine for a year, read offline after the clock was set back a month.
            var record = new LocalLicenseRecord
            {
                license = new License(StatisticsProduct.school.ToStringEnum(), Statistics.TimeStampNow + 3600, AuthorizationController.HardwareId, false,
                    DateTime.Now.AddYears(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                auth = new AuthResponse("token", "refresh-token", false, false, 0)
            };
            // The licence file holds a JSON list with one encrypted record.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "common"));
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "common", "license"), JsonUtilityWrapper.ToJson(new List<string> { record.Encrypted }));
            // The settings on disk before the start, so that SettingsController reads them as it wakes.
            var kept = new Pair("LastSavedServerTime", DateTime.Now.AddMonths(1).ToString(OfflineLicenseController.SYSTEM_DATE_FORMAT, CultureInfo.InvariantCulture));
            // The settings file is an encoded JSON list: first the settings object, here empty,
            // then the pair with the last server time. That time is one month ahead of the local
            // clock, so the clock reads as set back.
            File.WriteAllText(Application.persistentDataPath + SettingsController.SETTINGS_PATH_LIN,
                EncodedPersistable.Encode(JsonUtilityWrapper.ToJson(new List<string> { "{}", JsonConvert.SerializeObject(kept) })));
            // With the server stopped, the start can only check the licence offline.
            world.Server.Stop();
            var window = new GameObject("LicenseWindow");
            window.SetActive(false);

            // Only now do the singletons start, so they read the files written above.
            world.Singletons();
            StartWorld.Build<SignUpWithKeyOnly>("SignUp", ("window", window), ("okButtonText", new GameObject("Ok").AddComponent<Text>()));

            // The record itself runs for a year, yet the licence window opens, nobody is
            // authorized and no product is logged in.
            Assert.True(StartWorld.WaitFor(() => window.activeSelf));
            Assert.False(AuthorizationController.Instance.IsAuthorized);
            Assert.Empty(AuthorizationController.Instance.AllLoggedInProducts);
        }

        [Fact]
        public void SubtitlesAreKeptAfterTheirPositionChanges()
        {
            world.Singletons();
            var down = Panel("SubsDown", true);
            var up = Panel("SubsUp", false);
            // Subtitles start in the down position, with the down panel shown.
            var box = StartWorld.Build<SubtitlesBox>("Subtitles", ("subsDown", down), ("subsUp", up), ("position", PositionSubtitles.DownPosition));
            // 44100 samples at 44100 Hz on one channel make a one-second clip.
            var voice = AudioClip.Create("voice", 44100, 1, 44100, false);
            box.ShowSubs("first line", voice);
            // The down panel hides once the first line has been shown, so the box is idle before
            // the position changes.
            Assert.True(StartWorld.WaitFor(() => !down.activeSelf));

            // The position change and the new line come one after the other, with no frame run
            // between them.
            box.ChangePositionSubtitles(PositionSubtitles.UpPosition);
            box.ShowSubs("second line", voice);

            // The up panel is active and holds the new line at once, without waiting.
            Assert.True(up.activeSelf);
            Assert.Equal("second line", up.GetComponentInChildren<Text>().text);
        }
    }
}
