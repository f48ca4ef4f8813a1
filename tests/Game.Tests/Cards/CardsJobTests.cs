/*
 * Runs the cards app's jobs through the program's own classes, each test in a fresh StartWorld
 * that is disposed after it. Most tests register the singletons of a build config, create
 * components with Build or Wired, and pump a few engine frames with EngineLoop.Run before acting.
 * Results that arrive later are caught by callbacks into locals and polled with
 * StartWorld.WaitFor. Network calls go to world.Server, whose content and images each test seeds,
 * except the video test, which answers its one request from its own HttpListener on a free
 * loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Authorization;
using Game.Tests.Start;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Player;
using Recognation;
using UnityEngine;
using Xunit;
using static Game.Tests.Start.StartWorld;
using YouTube;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The jobs of the cards app (G) and its school edition (H), through the program's classes,
    /// with the game server stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Cards")]
    public class CardsJobTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new class instance for each test, so every test gets its own world, and
        /// Dispose tears it down afterwards.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();


        /// <summary>
        /// Builds one lesson's content as JSON with fixed themes, tags and the QuestPlayer option,
        /// plus two objects from LessonRuleTests: the fact cat at index 0 and the test which_cat at
        /// index 1. Only the id, label and product list change, so tests can check licences and
        /// object order against known values.
        /// </summary>
        private static string LessonJson(long id, string label, params string[] products) =>
            new JObject
            {
                ["id"] = id,
                ["label"] = label,
                ["themes"] = new JArray("animals"),
                ["tags"] = new JArray("Zoo"),
                ["products"] = new JArray(products),
                ["options"] = new JArray("QuestPlayer"),
                ["objectsInLesson"] = new JArray(
                    JObject.FromObject(LessonRuleTests.Fact("cat", "animals")),
                    JObject.FromObject(LessonRuleTests.Test("which_cat", "animals")))
            }.ToString();

        [Fact]
        public void ALessonSearchedByIdIsAnsweredByTheServer()
        {
            // The CardsMaster build's singletons must exist before any controller is used.
            world.Singletons(BuildConfig.CardsMaster);
            // The server answers the lesson path with an envelope of value, details, delay and
            // data; data holds the lesson's metadata around the content from LessonJson, so the
            // assertions check both layers.
            world.Server.SetContent("/game/lessons/42", "{\"value\":\"ok\",\"details\":\"\",\"delay\":0,\"data\":{\"id\":42,\"author\":\"teacher\"," +
                                                         "\"school\":\"School 5\",\"updated\":\"\",\"personal\":false,\"origin\":\"\",\"forks\":1,\"views\":9," +
                                                         "\"content\":" + LessonJson(42, "Cats", "cards_app_school") + "}}");
            LessonResponseData found = null;

            // GetLesson hands its result to the callback instead of returning it, so the local is
            // polled until it is set.
            CardsAppLessonsController.GetLesson(42, lesson => found = lesson);

            Assert.True(StartWorld.WaitFor(() => found != null));
            Assert.Equal(42, found.id);
            Assert.Equal("teacher", found.author);
            Assert.Equal(9, found.views);
            Assert.Equal("Cats", found.content.Label);
            Assert.Equal(new[] { "cat", "which_cat" }, found.content.ObjectsInLesson.Select(element => element._id));
            // With the QuestPlayer option the lesson reads as a quest practice; the expected index
            // list [1] points at which_cat, the test, and not at the fact cat at index 0.
            Assert.True(found.content.QuestPracticeType);
            Assert.Equal(new List<int> { 1 }, found.content.QuestPracticeElementsIndexes());
        }

        [Fact]
        public void ALessonBuiltIsSavedToTheLessonsFileAndReloaded()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // Two engine frames let the new controller set up its LessonsContainer before the test
            // uses it.
            var controller = Build<CardsAppLessonsController>("Lessons");
            EngineLoop.Run(2);
            Assert.NotNull(controller.LessonsContainer);

            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.SetLabel("Cats and dogs");
            lesson.AddElementToLesson(LessonRuleTests.Fact("cat", "animals"), -1, false);
            lesson.AddElementToLesson(LessonRuleTests.Test("which_cat", "animals"), -1, false);
            // cat and which_cat were appended with -1; dog added with index 0 ends up between
            // them, giving the order cat, dog, which_cat that is checked after the reload.
            lesson.AddElementToLesson(LessonRuleTests.Fact("dog", "animals"), 0, false);
            // The Strict player type is stored under the name StrictPlayer, as the reload check
            // shows.
            lesson.AddOrChangePlayerType(CardsAppLessonData.GetPlayerType(LessonPlayerController.LessonPlayerType.Strict));
            // FromHddData wraps the content under id 7, the id used to find it after reloading.
            controller.LessonsContainer.AddOrUpdateLesson(LessonResponseData.FromHddData(7, lesson));
            controller.SaveObject();
            // Saving may finish later, so the test waits until the file exists and is not empty;
            // reloading earlier could read a missing or partial file.
            Assert.True(StartWorld.WaitFor(() => File.Exists(controller.Path) && new FileInfo(controller.Path).Length > 0));

            controller.Load();

            var reloaded = controller.LessonsContainer.LessonById(7);
            Assert.NotNull(reloaded);
            // The reloaded content must equal the built lesson, so the round trip through the file
            // has to keep every field that the content's equality compares.
            Assert.Equal(lesson, reloaded.content);
            Assert.Equal(new[] { "cat", "dog", "which_cat" }, reloaded.content.ObjectsInLesson.Select(element => element._id));
            Assert.Equal("StrictPlayer", reloaded.content.PlayerType);
        }

        [Fact]
        public void TheLessonsFileLiesInTheDataFolder()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var controller = Build<CardsAppLessonsController>("Lessons");
            EngineLoop.Run(2);

            // The lessons file is cardsAppLessons.json in Unity's persistentDataPath, and it
            // already exists after the two frames although nothing was saved.
            Assert.Equal(Path.Combine(Application.persistentDataPath, "cardsAppLessons.json"), controller.Path);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "cardsAppLessons.json")));
        }

        [Fact]
        public void AGeneratedLessonSkipsARequiredFactNotFoundAndIsStillDelivered()
        {
            // The facts are built in the background and the generator runs on the engine's thread, as in the game.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.CardsMaster);
            // The save controller is given the single product name cards.
            Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            // The picture repository starts from an empty JSON asset and later serves as the
            // MonoBehaviour the generator runs on.
            var host = Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            new GameObject("Tags").AddComponent<TagRepository>();
            var inactive = new GameObject("Facts");
            inactive.SetActive(false);
            // AddComponent on an inactive object does not run Awake, so the facts controller is
            // registered by setting its static Instance through reflection.
            var facts = inactive.AddComponent<FactsController>();
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts);
            // Only cat is in the library; ghost, asked for below, is absent.
            facts.Parse("{\"_id\":\"facts\",\"items\":[{\"_id\":\"cat\",\"dlc\":\"\",\"image\":\"cat.svg\",\"speech\":\"cat_speech\",\"tags\":[\"animals\"],\"resources\":[]}]}");
            facts.RebuildFactsCardsApp();
            // Rebuilding runs in the background, so the test waits until the card for cat can be
            // looked up.
            Assert.True(StartWorld.WaitFor(() => facts.GetFactCardById("cat") != null));

            // The teacher asks for two facts, one of them no longer in the library.
            var request = new CardsApp.Lesson.Editor.EditorLessonBuilder().SizeRange(new RangeInt(1, 1)).Size(2).RequiredFacts("ghost", "cat").Build();
            LessonResponseData generated = null;
            // The request names ghost before cat, and the delivered lesson holds only cat: the
            // missing fact is skipped and OnDone still fires.
            new CardsApp.Lesson.Editor.GeneratorLessonRandomElements().Create(new CardsApp.Lesson.Editor.DataForGeneration
            {
                Data = request, Mono = host, OnDone = lesson => generated = lesson
            });

            // Building the facts and generating the lesson cross threads, so this wait is given
            // 3000 as its limit.
            Assert.True(StartWorld.WaitFor(() => generated != null, 3000));
            Assert.Equal(new[] { "cat" }, generated.content.ObjectsInLesson.Select(element => element._id));
        }

        [Fact]
        public void TheFineTuningRowsStandInTheOrderTheLessonTakesThem()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // The row prefab gets a TextMeshPro title in its title field, and the window gets that
            // row as its elementPrefab.
            var row = Wired<CardsApp.Lesson.Editor.EditorLessonElement>("Row", null, ("title", new GameObject("Title").AddComponent<TMPro.TextMeshProUGUI>()));
            var window = Wired<CardsApp.Lesson.Editor.FineTuningLessonWindow>("Fine tuning", null, ("elementPrefab", row));
            // elementsContent is private, so reflection reads the transform that rows are added
            // under.
            var rows = (Transform)typeof(CardsApp.Lesson.Editor.FineTuningLessonWindow)
                .GetField("elementsContent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            // An add button child is placed first so the test can see where new rows are put
            // relative to it.
            Child(rows.gameObject, "Add button");

            window.OnClickAddElement();
            window.OnClickAddElement();
            window.OnClickAddElement();

            // Three clicks give Element_0 to Element_2 in order, each put before the add button,
            // which stays last.
            Assert.Equal(new[] { "Element_0", "Element_1", "Element_2", "Add button" }, rows.Cast<Transform>().Select(child => child.name));
        }

        [Fact]
        public void TheElementEditorsSwitchesAreKeptInTheSettingsAndReadBackOnTheNextStart()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // The switches are for the Fact file type, and their saved key, roboSpeechesFact, ends
            // with that type.
            var switches = Wired<LessonRequestCustomFilesSettings>("Fact files", null, ("typeRequestExtension", "Fact"));
            EngineLoop.Run(2);

            // Toggling robo speeches makes the settings write their file, whose text is encoded
            // and has to be decoded before searching it.
            switches.ChangeRoboSpeechesActivation();
            var path = SettingsController.Instance.Path;
            // The write may lag behind the toggle, so the test polls until the key shows up.
            Assert.True(WaitFor(() => EncodedPersistable.Decode(File.ReadAllText(path)).Contains("roboSpeechesFact")));

            // The next start: new settings read the file, then the editor's switches parse their entry.
            Game.Tests.Sensors.CustomTaskTests.Single<SettingsController>("settings on the next start");
            var next = Wired<LessonRequestCustomFilesSettings>("Fact files on the next start", null, ("typeRequestExtension", "Fact"));
            EngineLoop.Run(2);
            // After one toggle, robo speeches read back as off, while micro speeches, never
            // touched, read back as on.
            Assert.False(next.ShowRoboSpeeches);
            Assert.True(next.ShowMicroSpeeches);
        }

        [Fact]
        public void ALessonOfAnUnlicensedProductAsksForItsLicence()
        {
            world.Singletons(BuildConfig.CardsMaster);
            EngineLoop.Run(3);
            // The lesson lists two products, cards_app_school and logopedia.
            var lesson = new CardsAppLessonData(JObject.Parse(LessonJson(3, "Sounds", "cards_app_school", "logopedia")));

            // Nobody is logged in and the server refuses every licence: both products are missing.
            var (containsMissing, missing) = lesson.ContainsMissingProducts();

            Assert.False(AuthorizationController.Instance.IsAuthorized);
            Assert.True(containsMissing);
            // The missing list is sorted before comparing, because the order it is returned in is
            // not asserted.
            Assert.Equal(new[] { "cards_app_school", "logopedia" }, missing.OrderBy(product => product));
            // cards_app_school counts as the Lanlevan product and logopedia as the Logopedia
            // product.
            Assert.True(lesson.ContainsLanlevanProduct());
            Assert.True(lesson.ContainsLogopediaProduct());
        }

        [Fact]
        public void ADeckIsUnlockedBySpendingEnergyOnlyWhenThereIsEnough()
        {
            // The Cards build is used here, not CardsMaster.
            world.Singletons(BuildConfig.Cards);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            new GameObject("Rewards").AddComponent<Rewards>();
            // The window's unlock button calls the controller; its Awake and views are not needed.
            var inactive = new GameObject("Content");
            inactive.SetActive(false);
            // AddComponent on the inactive object skips ContentController's Awake, so no views are
            // needed and UnlockTheme is called directly.
            var content = inactive.AddComponent<ContentController>();
            EngineLoop.Run(2);
            save.GetGameDataFromSave.energy = 100;

            // With 100 energy the unlock fails: energy stays at 100 and the theme's progress stays
            // at -1.
            content.UnlockTheme("animals");

            Assert.Equal(100, save.Energy);
            Assert.Equal(-1, save.GetGameDataFromSave.GetThemeProgress("animals"));

            save.GetGameDataFromSave.energy = 170;
            // From 170 the first unlock leaves 20, so a deck costs 150; the second call finds 20,
            // spends nothing and leaves progress at 0.
            content.UnlockTheme("animals");
            content.UnlockTheme("animals");

            Assert.Equal(20, save.Energy);
            Assert.Equal(0, save.GetGameDataFromSave.GetThemeProgress("animals"));
            // ConsumeEnergy refuses 30 when only 20 remain and leaves the balance unchanged.
            Assert.False(save.ConsumeEnergy(30));
            Assert.Equal(20, save.Energy);

            // A deck unlocked while cards tagged with its theme are held starts from their count.
            save.GetGameDataFromSave.energy = 150;
            // Three earned cards are held: cat tagged animals and pets, dog tagged pets, oak
            // tagged plants.
            save.GameDataContainer.SetNewCardsList(new List<CardsData>
            {
                new CardsData(CardsState.Earned, new List<string> { "animals", "pets" }, "", "cat", 3, 0),
                new CardsData(CardsState.Earned, new List<string> { "pets" }, "", "dog", 1, 0),
                new CardsData(CardsState.Earned, new List<string> { "plants" }, "", "oak", 1, 0),
            });
            content.UnlockTheme("pets");
            // Two held cards, cat and dog, carry the pets tag and oak does not, so the new deck
            // starts at progress 2.
            Assert.Equal(2, save.GetGameDataFromSave.GetThemeProgress("pets"));
        }

        [Fact]
        public void BuyingEnergyIsRefusedByTheStoreThatDoesNotSell()
        {
            world.Singletons(BuildConfig.Cards);
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            var notice = new GameObject("Notice");
            notice.SetActive(false);
            // The notice sits on an inactive object, so activeSelf shows whether the purchase
            // controller opened it.
            var window = notice.AddComponent<WindowInformation>();
            // PreloaderScene.Set assigns fields by name, here the two text fields the notice
            // fills.
            PreloaderScene.Set(window, "title", new GameObject("Title").AddComponent<TMPro.TextMeshProUGUI>());
            PreloaderScene.Set(window, "textField", new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>());
            var unavailable = ScriptableObject.CreateInstance<InformationWindowTextConfig>();
            // The unavailable-store config carries the title and text keys the notice shows.
            PreloaderScene.Set(unavailable, "<Title>k__BackingField", "store_unavailable_title");
            PreloaderScene.Set(unavailable, "<Text>k__BackingField", "store_unavailable_text");
            // The market window's buy button calls the controller; the store of this build sells
            // nothing (isPurchaseAvailable off), as a store that answers unpaid.
            var market = new GameObject("Market");
            market.SetActive(false);
            // The purchase controller is added inactive, so its Awake does not run; its window and
            // config fields are assigned directly.
            var purchases = market.AddComponent<CardsAppPurchaseController>();
            PreloaderScene.Set(purchases, "noConnectionServerWindow", window);
            PreloaderScene.Set(purchases, "unavailableTextConfig", unavailable);
            EngineLoop.Run(2);

            // Buying 30 energy from a store that sells nothing opens the notice and records
            // energy_pack as the current product, while energy stays 0 and no purchase request
            // reaches the server.
            purchases.BuyEnergy(30);
            EngineLoop.Run(2);

            Assert.True(notice.activeSelf);
            Assert.Equal("energy_pack", purchases.currentProduct);
            Assert.Equal(0, save.Energy);
            Assert.DoesNotContain(world.Server.Requests, request => request.Path.StartsWith("/game/purchase/"));
        }

        [Fact]
        public void APackIsAvailableOnlyWithALicenceOfItsProduct()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var dlcs = Build<DLCsRepository>("Dlcs");
            EngineLoop.Run(2);
            // One pack, sounds_pack, is registered as belonging only to the logopedia product.
            dlcs.Parse(JsonConvert.SerializeObject(new Dictionary<string, FullDrasavoProduct>
            {
                ["sounds_pack"] = new FullDrasavoProduct(new DrasavoProduct("sounds_pack", "", "owner", "content", "draft", 1, false),
                    new DrasavoProductContent { name = "Sounds", tags = new string[0], type = "dlc", image = "", product = new[] { "logopedia" }, thumbnail = "", description = "" })
            }));

            // Without a licence for logopedia the pack is not available, while an empty id is
            // reported as available.
            Assert.False(dlcs.CheckAvailabilityContent("sounds_pack"));
            Assert.True(dlcs.CheckAvailabilityContent(""));
            Assert.Equal(new[] { "logopedia" }, dlcs.GetProductsForDlc("sounds_pack"));
            // Grouping gives every requested product a key, empty where no pack belongs, so
            // indexing cards_app_school below does not throw.
            var byProduct = dlcs.GetDlcsForProducts(new[] { StatisticsProduct.cards_app_school, StatisticsProduct.logopedia });
            Assert.Empty(byProduct[StatisticsProduct.cards_app_school]);
            Assert.Equal(new[] { "sounds_pack" }, byProduct[StatisticsProduct.logopedia]);
        }

        [Fact]
        public void AQuizIsBlockedLongerAfterEachWrongAnswerUpToTheTenth()
        {
            var inactive = new GameObject("Tests");
            inactive.SetActive(false);
            // No world is set up and the controller's Awake is skipped; the blocking time comes
            // from the call's arguments.
            var tests = inactive.AddComponent<TestController>();

            // For 0, 1 and 2 wrong answers the times are 15, 45 and 105 minutes, so the step grows
            // from 30 to 60 minutes.
            Assert.Equal(TimeSpan.FromMinutes(15), tests.ForgottenTestTime(0, false));
            Assert.Equal(TimeSpan.FromMinutes(45), tests.ForgottenTestTime(1, false));
            Assert.Equal(TimeSpan.FromMinutes(105), tests.ForgottenTestTime(2, false));
            // The time stops growing at the tenth answer (count 9): 14 wrong answers block as long
            // as 9.
            Assert.Equal(tests.ForgottenTestTime(9, false), tests.ForgottenTestTime(14, false));
            // A give-up recorded on the first try counts as the first step.
            Assert.Equal(tests.ForgottenTestTime(0, true), tests.ForgottenTestTime(SaveController.QUANTITY_FOR_SAVE_GIVE_UP_ON_FIRST_TRY, true));
            // A given cool-down in minutes replaces the stepped time: 3 wrong answers give 5
            // minutes.
            Assert.Equal(TimeSpan.FromMinutes(5), tests.ForgottenTestTime(3, false, minutesCoolDown: 5));
        }

        [Fact]
        public void TheTagsGiveDecksThemesAndTheSpeechOfEachDeck()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var tags = Build<TagRepository>("Tags");
            EngineLoop.Run(2);
            // Entries prefixed fact_tags_ name each product's decks, and the plain fact_tags entry
            // names animals again.
            tags.Parse(JsonConvert.SerializeObject(new TagsObject
            {
                _id = "tags",
                version = 3,
                items = new List<TagData>
                {
                    new TagData { _id = "fact_tags_cards_app_school", tags = new List<string> { "animals" } },
                    new TagData { _id = "fact_tags_logopedia", tags = new List<string> { "sounds" } },
                    new TagData { _id = "fact_tags", tags = new List<string> { "animals" } },
                    new TagData { _id = "animals", tags = new List<string> { "cats", "dogs" }, sound = "speech_animals" },
                    new TagData { _id = "sounds", tags = new List<string>(), sound = "speech_sounds" }
                }
            }));

            // animals appears in two entries but comes out once, after which sounds follows.
            Assert.Equal(new[] { "animals", "sounds" }, tags.GetDecks());
            // DeckSounds maps each deck to its tag's sound.
            Assert.Equal("speech_animals", tags.DeckSounds["animals"]);
            // An unknown id gives back a tag with an empty id rather than null.
            Assert.Equal("", tags.TagById("no_such_tag")._id);
            // A tag's child tags become its nested themes; they are sorted because the tree's
            // order is not asserted.
            Assert.Equal(new[] { "cats", "dogs" }, tags.ThemesTree.GetNestedThemes("animals").Select(node => node.Data).OrderBy(theme => theme));

            // Filtering keeps the sounds of the listed decks only.
            tags.SetFilteredDeckSounds(new[] { "sounds" });
            Assert.Equal(new[] { "sounds" }, tags.FilteredDeckSounds.Keys);
        }

        [Fact]
        public void APictureOfTheImagesBucketIsListedUnderItsThemeAfterTheEditorsDownload()
        {
            // The download and the list's pictures load in the background, as in the game: xunit does not wait for them.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.CardsMaster);
            // The version controller's editorVersion field is set to true before the images
            // controller starts.
            PreloaderScene.Set(VersionController.Instance, "editorVersion", true);
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            var tags = Build<TagRepository>("Tags");
            EngineLoop.Run(2);
            // image_themes names the theme sounds, and imageThemes names logopedia, the metadata
            // key the picture carries.
            tags.Parse(JsonConvert.SerializeObject(new TagsObject
            {
                _id = "tags",
                items = new List<TagData>
                {
                    new TagData { _id = "image_themes", tags = new List<string> { "sounds" } },
                    new TagData { _id = "imageThemes", tags = new List<string> { "logopedia" } },
                    new TagData { _id = "sounds", tags = new List<string>() }
                }
            }));
            // The bucket holds one picture whose metadata maps logopedia to sounds and gives a
            // name_label.
            world.Server.AddImage("r.png", new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new Dictionary<string, string> { ["logopedia"] = "sounds", ["name_label"] = "r_label" });

            var view = Wired<S3ImagesView>("Images view", null, ("viewElements", new List<S3ImageGUI>()),
                ("scroll", new GameObject("Scroll").AddComponent<ScrollButtonsForDataView>()));
            // The controller reads its themes from the image_themes tag and shows them in the view
            // wired above.
            var images = Wired<S3ImagesViewController>("Images", null, ("textAsset", new TextAsset("")), ("imagesThemesTags", new[] { "image_themes" }), ("s3ImagesView", view));
            // IsUpdated turns true once the download finishes, and only then can the view be
            // shown.
            Assert.True(StartWorld.WaitFor(() => images.IsUpdated));
            images.ShowImagesView();
            // Clicking the sounds theme replaces the list with that theme's pictures.
            view.DataElements.Single(theme => theme.ImageID == "sounds").OnClick();

            var picture = Assert.Single(view.DataElements);
            // The one picture is r.png, not a theme, and its tooltip is the name_label value.
            Assert.Equal(("r.png", false, "r_label"), (picture.ImageID, picture.IsTheme, picture.ImageToolTipText));
        }

        [Fact]
        public void ASpeechAnswerIsHeardOnlyWhileTheRecogniserListens()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var recognition = new AndroidRecognation();
            var heard = new List<string>();
            bool supported = false;
            // CheckSupported answers through the callback, and it reports true here.
            recognition.CheckSupported(result => supported = result);
            Assert.True(supported);

            // Recognised words are added to heard through the first callback.
            recognition.StartRecognizeSpeech(heard.Add, _ => { });
            NativeSpeechRecognition.SpeechRecognizer.Hear("кошка");
            // After Hear, ExtractWords passes the word to the listener, so the first word is
            // heard.
            recognition.ExtractWords();
            recognition.Pause();
            NativeSpeechRecognition.SpeechRecognizer.Hear("собака");
            // While paused, the second word never reaches the list.
            recognition.ExtractWords();
            recognition.Resume();
            // The forced answer of a speech test is handed to the listener directly.
            recognition.InsertForcedText("кот");
            recognition.StopRecognizeSpeech(heard.Add, _ => { });
            // After stopping, forced text is no longer delivered, so the list ends with the two
            // words heard while listening.
            recognition.InsertForcedText("мышь");

            Assert.Equal(new[] { "кошка", "кот" }, heard);
        }

        [Fact]
        public void AClassInvitationQrCodeReadsBackItsText()
        {
            const string invitation = "school:5;class:12;code:AB34";

            // Encodes the text with 256 passed as the size; decoding must return the text
            // unchanged.
            var code = QRCodeGenerator.Encode(invitation, 256);

            Assert.Equal(invitation, QRCodeGenerator.Decode(code));
        }

        [Fact]
        public void EducationalVideosComeFromTheChannelsPlaylist()
        {
            world.Singletons(BuildConfig.Cards);
            // Binding to port 0 gets a free port from the system; the listener is stopped at once
            // so HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var playlist = new HttpListener();
            // HttpListener prefixes must end with a slash.
            playlist.Prefixes.Add($"http://127.0.0.1:{port}/");
            playlist.Start();
            string query = null;
            // Serves one request in the background: records its path and query and answers with
            // two playlist items, the one at position 1 listed before the one at position 0.
            var answer = Task.Run(() =>
            {
                var context = playlist.GetContext();
                query = context.Request.Url.PathAndQuery;
                var body = Encoding.UTF8.GetBytes("{\"kind\":\"youtube#playlistItemListResponse\",\"items\":[" +
                    "{\"id\":\"i2\",\"snippet\":{\"position\":1,\"title\":\"Dogs\",\"description\":\"About dogs\",\"thumbnails\":{\"medium\":{\"url\":\"http://127.0.0.1/dogs.jpg\"}}},\"contentDetails\":{\"videoId\":\"v2\"}}," +
                    "{\"id\":\"i1\",\"snippet\":{\"position\":0,\"title\":\"Cats\",\"description\":\"About cats\",\"thumbnails\":{\"medium\":{\"url\":\"http://127.0.0.1/cats.jpg\"}}},\"contentDetails\":{\"videoId\":\"v1\"}}]}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // The SDK's base URL is static, so it is saved and restored in finally to leave other
            // tests on the usual address.
            string previousApi = YouTubeSDK.ApiUrl;
            YouTubeSDK.ApiUrl = $"http://127.0.0.1:{port}/youtube/v3/";
            try
            {
                var youTube = new YouTubeSDK("key_1");
                Video[] videos = null;
                // The request goes out on the thread pool, and the custom parser turns the raw
                // answer into videos with medium thumbnails, wrapped as an ok response for the
                // callback.
                Statistics.statistics.SendInThreadPoolWithCustomParsing(
                    new Statistics.ApiCall<BaseResponse<Video[]>>(youTube.CreateVideoPlaylistRequest("playlist_1", 15), Statistics.HttpMethod.GET,
                        response => videos = response.data),
                    response => BaseResponse<Video[]>.WrapOk(youTube.GetVideoPlaylistResponse(response, ThumbnailsTypes.Medium)));

                Assert.True(StartWorld.WaitFor(() => videos != null));
                Assert.StartsWith("/youtube/v3/playlistItems?", query);
                Assert.Contains("playlistId=playlist_1", query);
                Assert.Contains("maxResults=15", query);
                // Cats comes first although the answer lists it second.
                Assert.Equal(new[] { "Cats", "Dogs" }, videos.Select(video => video.Title));
                // The video URL ends with the videoId from contentDetails.
                Assert.EndsWith("v1", videos[0].URL);
                Assert.Equal("http://127.0.0.1/cats.jpg", videos[0].IconURL);
            }
            finally
            {
                YouTubeSDK.ApiUrl = previousApi;
                // Waits at most two seconds for the answering task before stopping the listener.
                answer.Wait(2000);
                playlist.Stop();
            }
        }
    }
}
