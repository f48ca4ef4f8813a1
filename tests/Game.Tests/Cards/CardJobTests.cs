/*
 * Runs the cards app's own jobs through its real components: unlocking a card with energy, opening
 * a gift pack's window, playing quizzes, pausing a character's speech, searching quizzes by theme
 * and rating the app. Components come from Build and Wired of StartWorld, private fields are
 * filled by PreloaderScene.Set or reflection, and static Instance properties are set directly.
 * Speaker and QuizOnItsCard build the speech cache, the speaking character and a quiz card that
 * several tests share, with speeches copied from a second of silence into the downloaded speeches.
 * Tests advance the engine with EngineLoop.Run and block with StartWorld.WaitFor. Statics such as
 * TimeChecker.LastTimeFromServer outlive a test, so one test restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Tests.Start;
using Newtonsoft.Json;
using Player;
using UnityEngine;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The cards app's own jobs on a card, a quiz and the rate button, through the program's components.
    /// </summary>
    [Collection("Cards")]
    public class CardJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class for each test, so each test gets its own StartWorld, released in
        /// Dispose.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        /// <summary>
        /// The speech cache over the sound loader, and a character of the given id who speaks through it.
        /// </summary>
        private static GameObject Speaker(string id)
        {
            // The sound loader is reset and rebuilt with an empty dictionary and sound list before
            // the speech cache that follows.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            // The speech cache's static property is cleared, so the cache built next replaces any
            // earlier one.
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            Build<SpeechCashe>("Speech", ("source", new GameObject("Speech source").AddComponent<AudioSource>()));
            var speaker = new GameObject(id);
            // The character stays inactive while its components and private fields are set, so its
            // Awake runs only when it is activated with those fields in place.
            speaker.SetActive(false);
            var moves = speaker.AddComponent<NPCAnimations>();
            PreloaderScene.Set(moves, "_animator", speaker.AddComponent<Animator>());
            // The talking animation list holds one state name, say.
            PreloaderScene.Set(moves, "SayAnim", new List<string> { "say" });
            // The NPC's id field is what tells one character from another.
            PreloaderScene.Set(speaker.AddComponent<NPC>(), "id", id);
            // The character speaks through its own audio source.
            PreloaderScene.Set(speaker.GetComponent<NPC>(), "audioSource", speaker.AddComponent<AudioSource>());
            // Activating it now lets its components start with every field already set.
            speaker.SetActive(true);
            return speaker;
        }

        [Fact]
        public void AClosedCardOfAFreeDeckIsUnlockedByHoldingItWithEnoughEnergyOnly()
        {
            // Every scene part the card and its unlock need is built first, with the cards app's
            // build config.
            world.Singletons(BuildConfig.Cards);
            // The save controller holds the energy and the opened cards that the assertions read.
            var save = Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            Build<Rewards>("Rewards");
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            new GameObject("Quests").AddComponent<QuestController>();
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            new GameObject("Tags").AddComponent<TagRepository>();
            new GameObject("Hints").AddComponent<HintController>();
            // The character of the given NPC id is built speaking through the speech cache.
            Speaker(NPC.NORLALIN_NPC);
            // The cards screen's energy bar and the decks view; their scene-bound Awake is not needed (the screen stays inactive).
            var screen = new GameObject("Cards screen");
            screen.SetActive(false);
            // The content controller gets a fresh cards app config and is set as the Instance.
            typeof(ContentController).GetProperty(nameof(ContentController.Instance)).SetValue(null,
                Wired<ContentController>("Content", screen.transform, ("cardsAppConfig", ScriptableObject.CreateInstance<CardsApp.Configs.CardsAppConfig>())));
            var deckList = Wired<CardsAppDeckListView>("Deck list", screen.transform);
            // CurrentViewDecks is an auto-property, so its compiler backing field is given an
            // empty list.
            PreloaderScene.Set(deckList, "<CurrentViewDecks>k__BackingField", new List<CardsAppDeckSelector>());
            var decks = Wired<ThemeViewController>("Decks", screen.transform, ("_deckListView", deckList));
            // The decks controller becomes CardsViewBase.Instance.
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, decks);
            // The cat of the free deck and the lion of a pack that is not owned.
            var inactive = new GameObject("Facts");
            // Kept inactive, so the facts controller's Awake does not run before Instance is set
            // and the facts are parsed.
            inactive.SetActive(false);
            var facts = inactive.AddComponent<FactsController>();
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts);
            // The cat has an empty dlc, so it belongs to the free deck; the lion belongs to
            // zoo_pack.
            facts.Parse("{\"_id\":\"facts\",\"items\":[{\"_id\":\"cat\",\"dlc\":\"\",\"image\":\"cat.svg\",\"speech\":\"cat_speech\",\"tags\":[\"animals\"],\"resources\":[]}," +
                "{\"_id\":\"lion\",\"dlc\":\"zoo_pack\",\"image\":\"lion.svg\",\"speech\":\"lion_speech\",\"tags\":[\"animals\"],\"resources\":[]}]}");
            facts.RebuildFactsCardsApp();
            // Rebuilding runs asynchronously; the wait lasts until both facts are listed under
            // animals.
            Assert.True(StartWorld.WaitFor(() => facts.GetFactsByTag("animals").Count == 2));
            decks.SetCurrentTheme("animals");
            var press = new GameObject("Press").AddComponent<ClickListener>();
            var face = new GameObject("Face", typeof(RectTransform));
            face.AddComponent<UnityEngine.UI.Button>();
            // The card view gets the press listener, the picture of its face and six lock objects.
            var view = Wired<AppCardsGUI>("Card", null, ("clickListener", press), ("fact", face.AddComponent<Unity.VectorGraphics.SVGImage>()),
                ("locksCard", Enumerable.Range(0, 6).Select(i => new GameObject("Lock " + i)).ToList()));
            var cat = facts.GetFactsByTag("animals").Single(card => card._id == "cat");

            // The cat is available and the lion is not, since zoo_pack is not owned.
            Assert.True(facts.AvailableFact("animals", "cat"));
            Assert.False(facts.AvailableFact("animals", "lion"));

            // With 20 energy the hold below does not unlock the card.
            save.GetGameDataFromSave.energy = 20;
            view.Show(cat, null);
            // OnPointerDown starts the hold, and 120 frames let it run its course.
            press.OnPointerDown(null);
            EngineLoop.Run(120);
            // The energy stays at 20 and the save holds no card for cat.
            Assert.Equal(20, save.Energy);
            Assert.Null(save.GameDataContainer.GetCard("cat"));

            // With 30 energy the same hold unlocks the card.
            save.GetGameDataFromSave.energy = 30;
            view.Show(cat, null);
            press.OnPointerDown(null);

            // The unlocking takes the whole 30, leaving 0 energy, and the card is saved as opened.
            Assert.True(StartWorld.WaitFor(() => save.GameDataContainer.GetCard("cat") != null));
            Assert.Equal(0, save.Energy);
            Assert.Equal(CardsState.Opened, save.GameDataContainer.GetCard("cat").state);
        }

        [Fact]
        public void AGiftPacksWindowOpensFromACardOfItsDeck()
        {
            // The card and the market run on the engine's thread, as in the game; the pack's picture is loaded in the background.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The market scene is built with the cards app's build config.
            world.Singletons(BuildConfig.Cards);
            Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            Build<Rewards>("Rewards");
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            new GameObject("Tags").AddComponent<TagRepository>();
            new GameObject("Hints").AddComponent<HintController>();
            new GameObject("Quests").AddComponent<QuestController>();
            Build<PauseController>("Pause");
            // The DLC repository is needed by the market for the pack.
            Build<DLCsRepository>("Dlcs");
            // The cards screen the market hides, with its closed mini market and quiz view.
            var screen = new GameObject("Cards screen");
            // Both the screen and the mini market start inactive, as closed.
            var miniMarket = new GameObject("Mini market");
            screen.SetActive(false);
            miniMarket.SetActive(false);
            typeof(ContentController).GetProperty(nameof(ContentController.Instance)).SetValue(null, Wired<ContentController>("Content", screen.transform));
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null,
                Wired<ThemeViewController>("Decks", screen.transform, ("purchaseWindow", miniMarket)));
            // The quiz view is set as the TestView Instance.
            typeof(TestView).GetProperty(nameof(TestView.Instance)).SetValue(null, Wired<TestView>("Test view", screen.transform));
            var inactive = new GameObject("Facts");
            inactive.SetActive(false);
            var facts = inactive.AddComponent<FactsController>();
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts);
            // The only fact is the lion of zoo_pack, a pack that is not owned.
            facts.Parse("{\"_id\":\"facts\",\"items\":[{\"_id\":\"lion\",\"dlc\":\"zoo_pack\",\"image\":\"lion.svg\",\"speech\":\"lion_speech\",\"tags\":[\"animals\"],\"resources\":[]}]}");
            facts.RebuildFactsCardsApp();
            // Rebuilding runs asynchronously; the wait lasts until the single fact is listed.
            Assert.True(StartWorld.WaitFor(() => facts.GetFactsByTag("animals").Count == 1));
            // The market with the pack as a gift: no tier, no price; its window and price block are closed.
            var window = new GameObject("Market window");
            // The market window starts closed, so PurchaseWindowIsShowed can only become true
            // through the click.
            window.SetActive(false);
            var price = new GameObject("Price");
            Child(price, "Text").AddComponent<UnityEngine.UI.Text>();
            // The market is wired with the window, the price block, purchase turned on and a JSON
            // list holding zoo_pack with tier 0.
            var market = Wired<CardsAppPurchaseController>("Market", null, ("window", window), ("priceDlc", price), ("isPurchaseAvailable", true),
                ("textAsset", new TextAsset("{\"zoo_pack\":{\"_id\":\"zoo_pack\",\"tier\":0,\"contentDlcData\":{\"name\":\"zoo\",\"description\":\"zoo_text\",\"image\":\"zoo\"}}}")),
                ("decksForProduct", new List<DeckImage>()));
            var press = new GameObject("Press").AddComponent<ClickListener>();
            var face = new GameObject("Face", typeof(RectTransform));
            face.AddComponent<UnityEngine.UI.Button>();
            var view = Wired<AppCardsGUI>("Card", null, ("clickListener", press), ("fact", face.AddComponent<Unity.VectorGraphics.SVGImage>()),
                ("locksCard", Enumerable.Range(0, 6).Select(i => new GameObject("Lock " + i)).ToList()));
            // The server's time is known, so the pack's card is not marked offline.
            TimeChecker.LastTimeFromServer = DateTime.UtcNow;
            // Two frames let the market and card start before the card is shown.
            EngineLoop.Run(2);
            view.Show(facts.GetFactsByTag("animals").Single(), null);

            // A click, not a hold, on a card of a pack that is not owned.
            press.OnPointerClick(null);

            // The market window is shown for zoo_pack.
            Assert.True(market.PurchaseWindowIsShowed);
            Assert.Equal("zoo_pack", market.currentProduct);
        }

        /// <summary>
        /// A quiz on its card as the cards screen holds it: the fact window, sounds, quests, pictures
        /// and Ira (returned), the test one of the tests repository's available tests, one answer
        /// button a picture, and the given speeches (a second of MP3 silence each) waiting in the
        /// downloaded speeches.
        /// </summary>
        private static (TestController controller, GameObject ira) QuizOnItsCard(TestData test, params string[] speeches)
        {
            // The fact window is inactive and is its own FactGUI's window.
            var facts = new GameObject("Fact window");
            facts.SetActive(false);
            PreloaderScene.Set(facts.AddComponent<FactGUI>(), "window", facts);
            typeof(FactGUI).GetProperty(nameof(FactGUI.Instance)).SetValue(null, facts.GetComponent<FactGUI>());
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            new GameObject("Quests").AddComponent<QuestController>();
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            // The test character is built speaking through the speech cache and returned to the
            // caller.
            var ira = Speaker(NPC.IRA_TEST_NPC);
            // The tests repository's loading is not needed: the test is one of its available tests.
            var repository = new GameObject("Tests repository");
            repository.SetActive(false);
            TestsRepository.Instance = repository.AddComponent<TestsRepository>();
            // The test is added straight to the available tests, keyed by its _id.
            TestsRepository.Instance.AvailableTests.Add(test._id, test);
            // The card has one blocked object, the overlay that marks a test in its cooldown.
            var card = Wired<TestGUI>("Test card", null, ("blockedObjects", new List<GameObject> { new GameObject("Not target") }));
            var floating = new GameObject("Ira body");
            floating.SetActive(false);
            // One answer button per test image, a single grid, and a floating body on an inactive
            // object.
            Wired<TestView>("Test view", null, ("images", test.Images.Select(image => Wired<TestButton>("Answer " + image, null)).ToList()),
                ("testGrid", new[] { new GameObject("Grid").AddComponent<UnityEngine.UI.GridLayoutGroup>() }), ("iraBodyManager", floating.AddComponent<GravityFloat>()));
            // The controller's card view holds only the card built above.
            var controller = Wired<TestController>("Test controller", null, ("testGuiView", Wired<TestGUIView>("Test cards", null, ("testElements", new List<TestGUI> { card }))));
            // The card takes the test's data before the controller starts it.
            card.SetData(test);
            foreach (var speech in speeches)
            {
                // Each speech is placed where the loader looks for a downloaded Russian speech, so
                // it is found without a download.
                var path = SoundResourceLoader.Instance.GetTempAudioPath(speech, Language.Russian);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Every speech is the same silence.mp3 copied from the tests' Cards folder;
                // File.Copy fails if the file is already there.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Cards", "silence.mp3"), path);
            }
            return (controller, ira);
        }

        [Fact]
        public void AQuizAnsweredRightFinishesAfterItsMp3PraiseWithEnergySaveAndCooldown()
        {
            // The server's time is known, so the cooldown runs from it.
            var previousServerTime = TimeChecker.LastTimeFromServer;
            try
            {
                // The server time is set to now, so the cooldown is measured from a known time.
                TimeChecker.LastTimeFromServer = DateTime.UtcNow;
                world.Singletons(BuildConfig.Cards);
                var save = Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
                // The quiz's energy pop-up; its comets and the fact window's content are not needed.
                var popUp = Build<EnergyRewardData>("Energy pop-up", ("energyReward", new GameObject("Energy")), ("energyRewardType", EnergyRewardType.OtherSources));
                popUp.energyReward.SetActive(false);
                Build<Rewards>("Rewards", ("energyRewards", new List<EnergyRewardData> { popUp }));
                Build<PauseController>("Pause");
                // The decks screen the quiz was opened from, with no theme picked.
                var decks = new GameObject("Decks");
                decks.SetActive(false);
                // The decks controller is added to an inactive object with no theme picked and set
                // as the Instance.
                typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, decks.AddComponent<ThemeViewController>());
                // A true-or-false quiz with no wrong-answer speeches; its quest and right speeches
                // are the ones prepared.
                var test = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"is_cat\",\"type\":\"TrueOrFalse\",\"quest\":\"is_cat_quest\"," +
                    "\"right\":\"is_cat_right\",\"wrong\":[],\"idle\":[],\"images\":[\"cat.svg\"],\"correctImages\":[],\"placedImages\":[],\"tags\":[\"animals\"]}"));
                // Only the quest and the praise speech are prepared, since a right answer plays
                // those two.
                var (controller, ira) = QuizOnItsCard(test, test.Quest, test.Right);
                EngineLoop.Run(2);
                // Energy and reward are read before the quiz starts, to check that the reward was
                // added once.
                int energy = save.Energy, reward = controller.CalculateEnergyRewards(test);
                controller.StartCoroutine(controller.StartTest(test, null));
                // The quiz is ready once it is active and ready to interact.
                Assert.True(StartWorld.WaitFor(() => controller.ActiveTest != null && controller.TestReadyToInteract));

                controller.OnClickAnswerTrue();

                // The answer ends interaction at once, before the praise plays.
                Assert.False(controller.TestReadyToInteract);
                Assert.True(StartWorld.WaitFor(() => controller.BlockedTest(test._id)));
                // The unblock time is at least the server time plus ForgottenTestTime(0, false).
                Assert.True(controller.TestsWithUsedAttempt[test._id].unBlockTime >= TimeChecker.LastTimeFromServer + controller.ForgottenTestTime(0, false));
                // The quiz counts one completion in the save.
                Assert.Equal(1, save.GetGameDataFromSave.GetTestCompletionData(test._id).quantity);
                // Energy grows by exactly the computed reward.
                Assert.True(StartWorld.WaitFor(() => save.Energy == energy + reward));
                // The praise played its whole decoded length: 39 MPEG frames of 1152 samples at 44.1 kHz.
                var (cached, praise) = SpeechCashe.speechCashe.GetFromCache(test.Right, ira.GetComponent<AudioSource>());
                Assert.True(cached);
                Assert.Equal(39 * 1152, praise.clip.samples);
                Assert.Equal(44100, praise.clip.frequency);
            }
            finally
            {
                // Restores the server time even when an assertion fails.
                TimeChecker.LastTimeFromServer = previousServerTime;
            }
        }

        [Fact]
        public void AQuizAnsweredWrongKeepsTheChosenPictureInItsWrongAnswer()
        {
            // Clears the synchronization context before the quiz starts.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.Cards);
            Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            Build<PauseController>("Pause");
            // One right picture of two: a single pick decides the quiz.
            var test = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"which_cat\",\"type\":\"ForPicturesOneRight\",\"quest\":\"which_cat_quest\"," +
                "\"right\":\"which_cat_right\",\"wrong\":[\"which_cat_wrong\"],\"idle\":[],\"images\":[\"cat.svg\",\"dog.svg\"],\"correctImages\":[0],\"placedImages\":[],\"tags\":[\"animals\"]}"));
            // Only the quest and the first wrong speech are prepared, since a wrong answer plays
            // those.
            var (controller, _) = QuizOnItsCard(test, test.Quest, test.Wrong[0]);
            EngineLoop.Run(2);
            controller.StartCoroutine(controller.StartTest(test, null));
            Assert.True(StartWorld.WaitFor(() => controller.ActiveTest != null && controller.TestReadyToInteract));

            // dog.svg is image 1, and correctImages holds only 0, so the pick is wrong.
            controller.ActiveTest.OnClickButtonTestAction("dog.svg");

            // The wrong answer is kept with the picture the pupil chose.
            var occasions = (List<TestOccasion>)typeof(TestEventDetails).GetField("occasions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(controller.testEventDetails);
            // Exactly one occasion has attempt 1, and its answer is the picture chosen.
            Assert.Equal("dog.svg", Assert.Single(occasions, occasion => occasion.attempt == 1).answer);
        }

        [Fact]
        public void ASpeechPausedLongerThanItsClipGoesOnToItsEndOnceTalkingContinues()
        {
            world.Singletons(BuildConfig.Cards);
            new GameObject("Quests").AddComponent<QuestController>();
            // The test character's NPC speaks the quest.
            var ira = Speaker(NPC.IRA_TEST_NPC).GetComponent<NPC>();
            // The speech is copied into the Russian downloaded speeches so Say finds it without a
            // download.
            var path = SoundResourceLoader.Instance.GetTempAudioPath("is_cat_quest", Language.Russian);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Cards", "silence.mp3"), path);
            EngineLoop.Run(2);
            bool? heard = null;
            // The callback gets whether the speech was heard in full; it stays null until the
            // speech ends.
            ira.Say("is_cat_quest", full => heard = full);
            // Pausing makes sense only once the speech is playing.
            Assert.True(StartWorld.WaitFor(() => ira.IsTalkingNow));

            // The pause outlasts the second of silence.
            ira.PauseTalking();
            // 90 frames pass while paused.
            EngineLoop.Run(90);

            // The callback has not run while paused, and the clip is still set on the audio
            // source.
            Assert.Null(heard);
            Assert.NotNull(ira.AudioSource.clip);
            ira.ContinueTalking();
            // Once talking continues, the speech reaches its end and reports that it was heard in
            // full.
            Assert.True(StartWorld.WaitFor(() => heard != null));
            Assert.True(heard);
        }

        [Fact]
        public void ASequenceQuizShowsEachOfItsRepeatedPicturesForItsOwnSlot()
        {
            // Clears the synchronization context before the sequence quiz starts.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.Cards);
            Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            Build<PauseController>("Pause");
            // Sun, moon, sun again: three slots, none placed beforehand.
            var test = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"day_and_night\",\"type\":\"Sequence\",\"quest\":\"day_and_night_quest\"," +
                "\"right\":\"day_and_night_right\",\"wrong\":[],\"idle\":[],\"images\":[\"sun.svg\",\"moon.svg\",\"sun.svg\"],\"correctImages\":[0,1,2],\"placedImages\":[],\"tags\":[\"sky\"]}"));
            // Only the quest speech is prepared; no answer is given in this test.
            var (controller, _) = QuizOnItsCard(test, test.Quest);
            // The quiz view's sequence window: three pictures to drag and three slots.
            var pictures = Enumerable.Range(0, 3).Select(i => Wired<SequenseTestButton>("Picture " + i, null)).ToArray();
            // Filled into the quiz view's private fields: three pictures, three drop slots, the
            // grid and holder, and empty vertical arrays.
            foreach (var (field, value) in new (string, object)[] { ("sequenceImages", pictures),
                ("sequencePlacesForDrops", Enumerable.Range(0, 3).Select(i => Wired<PlaceForDropTestButton>("Slot " + i, null)).ToArray()),
                ("sequencesGrids", new[] { new GameObject("Sequence grid", typeof(RectTransform)).AddComponent<UnityEngine.UI.GridLayoutGroup>() }),
                ("imagesToChooseHolder", new[] { new GameObject("Pictures to choose") }), ("verticalSequenceImages", new SequenseTestButton[0]),
                ("verticalSequencePlacesForDrops", new PlaceForDropTestButton[0]), ("verticalSequencesGrids", new UnityEngine.UI.GridLayoutGroup[0]) })
            {
                PreloaderScene.Set(TestView.Instance, field, value);
            }
            EngineLoop.Run(2);

            controller.StartCoroutine(controller.StartTest(test, null));

            // The quiz is set up once all three pictures are active.
            Assert.True(StartWorld.WaitFor(() => pictures.All(picture => picture.gameObject.activeSelf)));
            // The positions, sorted, are 0, 1 and 2, each once.
            Assert.Equal(new[] { 0, 1, 2 }, pictures.Select(picture => picture.positionInTest).OrderBy(position => position));
            // The second sun gets the alias sun.svg_2, so each repeated picture has its own alias
            // for its slot.
            Assert.Equal(new[] { "moon.svg", "sun.svg", "sun.svg_2" }, pictures.Select(picture => picture.AliasImage).OrderBy(alias => alias));
        }

        [Fact]
        public void ACardGivenAFreeTestWhileItsBlockedTestWaitedForTheQuizViewShowsNoClock()
        {
            // Clears the synchronization context before the quiz view's wait runs.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.Cards);
            Build<SaveController>("Save", ("productNames", new List<string> { "cards" }));
            Build<PauseController>("Pause");
            var free = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"is_cat\",\"type\":\"TrueOrFalse\",\"quest\":\"is_cat_quest\"," +
                "\"right\":\"is_cat_right\",\"wrong\":[],\"idle\":[],\"images\":[\"cat.svg\"],\"correctImages\":[],\"placedImages\":[],\"tags\":[\"animals\"]}"));
            var blocked = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"is_dog\",\"type\":\"TrueOrFalse\",\"quest\":\"is_dog_quest\"," +
                "\"right\":\"is_dog_right\",\"wrong\":[],\"idle\":[],\"images\":[\"dog.svg\"],\"correctImages\":[],\"placedImages\":[],\"tags\":[\"animals\"]}"));
            // The card starts with the free quiz.
            var (controller, _) = QuizOnItsCard(free);
            var card = controller.TestGuiView.TestElements.Single();
            // blockedObjects is private; its one object is the overlay checked below.
            var lockOverlay = ((List<GameObject>)typeof(TestGUI).GetField("blockedObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(card)).Single();
            // The quiz view is closed, and the other test is in its cooldown after an answer.
            var quizView = (GameObject)typeof(TestView).GetField("model", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(TestView.Instance);
            quizView.SetActive(false);
            TestsRepository.Instance.AvailableTests.Add(blocked._id, blocked);
            // The other quiz has a used attempt that unblocks one hour from now.
            controller.TestsWithUsedAttempt.Add(blocked._id, new UsedTestData(blocked._id, true, 1, DateTime.UtcNow.AddHours(1), 5));
            // The card gets the blocked quiz while the view is closed, then the free quiz before
            // the view opens.
            card.SetData(blocked);
            card.SetData(free);
            // The free quiz shows no overlay yet.
            Assert.False(lockOverlay.activeSelf);

            quizView.SetActive(true);
            // The view opens and 30 frames let the card's wait run.
            EngineLoop.Run(30);

            // The blocked test's wait ended with the new data: no clock starts on the free test.
            Assert.False(lockOverlay.activeSelf);
        }

        [Fact]
        public void AQuizSearchNamingANestedThemeOfTheChosenParentThemeFindsTheQuizzesOfTheNestedTheme()
        {
            // The search and its cooldown run on the engine's thread, as in the game.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // The school edition's scene is built with the CardsMaster build config.
            world.Singletons(BuildConfig.CardsMaster);
            new GameObject("Quests").AddComponent<QuestController>();
            // A test character is built for the search.
            Speaker(NPC.IRA_TEST_NPC);
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            // The loader's dictionary maps speech_cats to the Russian text Cats, which the typed
            // filter can match.
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{\"AudioResources\":{\"speech_cats\":{\"_id\":\"speech_cats\",\"data\":{\"Russian\":\"Cats\"}}}}")),
                ("sounds", new TextAsset("")));
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            var tags = Build<TagRepository>("Tags");
            EngineLoop.Run(2);
            // Cats are a theme inside animals.
            tags.Parse(JsonConvert.SerializeObject(new TagsObject
            {
                _id = "tags",
                items = new List<TagData>
                {
                    new TagData { _id = "fact_tags_cards_app_school", tags = new List<string> { "animals" } },
                    new TagData { _id = "fact_tags", tags = new List<string> { "animals" } },
                    new TagData { _id = "animals", tags = new List<string> { "cats" } },
                    new TagData { _id = "cats", tags = new List<string>(), sound = "speech_cats" }
                }
            }));
            // One quiz tagged with both themes, one with cats only.
            var repository = new GameObject("Tests repository");
            // The repository stays inactive, so its own loading does not run.
            repository.SetActive(false);
            TestsRepository.Instance = repository.AddComponent<TestsRepository>();
            // Each quiz is added to the available tests and to the list of each of its themes.
            foreach (var (id, themes) in new[] { ("is_cat_an_animal", new[] { "animals", "cats" }), ("is_cat", new[] { "cats" }) })
            {
                var test = new TestData(JsonUtility.FromJson<TestData>("{\"_id\":\"" + id + "\",\"type\":\"TrueOrFalse\",\"quest\":\"" + id + "_quest\",\"label\":\"" + id + "_label\",\"right\":\"\",\"wrong\":[],\"idle\":[]," +
                    "\"images\":[\"cat.svg\"],\"correctImages\":[],\"placedImages\":[],\"tags\":[\"" + string.Join("\",\"", themes) + "\"]}"));
                TestsRepository.Instance.AvailableTests.Add(id, test);
                foreach (var theme in themes)
                {
                    // A theme's list is created the first time a quiz names it.
                    if (!TestsRepository.Instance.TestsByTag.ContainsKey(theme))
                    {
                        TestsRepository.Instance.TestsByTag.Add(theme, new List<TestData>());
                    }
                    TestsRepository.Instance.TestsByTag[theme].Add(test);
                }
            }
            // The school edition's theme screen with no theme open, its quiz controller and the quiz panel.
            var screen = new GameObject("Cards screen");
            screen.SetActive(false);
            // Both school controllers are added to the inactive screen and set as the singletons.
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, screen.AddComponent<ThemeViewSchoolController>());
            typeof(TestController).GetProperty(nameof(TestController.Instance)).SetValue(null, screen.AddComponent<CardsAppSchoolTestController>());
            // The lesson panels and one panel for quizzes.
            Build<LessonManageGUIController>("Lesson panels");
            Wired<LessonManageGUI>("Quiz panel", null, ("guiType", LessonManageGUI.GUIType.Test));
            // The search with animals chosen in its first theme slot and "cats" typed.
            var slot = Wired<SearchTestsDeckGUI>("Theme slot", null);
            // The search has one theme slot, the one built above.
            var search = Wired<SearchTestsController>("Search", null, ("selectedThemes", new List<SearchTestsDeckGUI> { slot }));
            EngineLoop.Run(2);
            // Animals is chosen in the first slot.
            slot.SetData(new SearchDeckGUI.SearchDeckGUIData("animals"));
            ((UnityEngine.UI.InputField)typeof(SearchContentController).GetField("filterInputField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(search)).text = "cats";

            // Runs the search with the chosen theme and the typed text.
            search.Search();

            // Both quizzes are found, sorted by id: the one tagged cats and animals, and the one
            // tagged cats only.
            Assert.Equal(new[] { "is_cat", "is_cat_an_animal" }, CardsAppSchoolTestController.Instance.CurrentTestsForUser.Keys.OrderBy(id => id));
        }

        [Fact]
        public void RateOpensTheStorePageOfTheApp()
        {
            world.Singletons(BuildConfig.Cards);
            // The rate-us window's button calls the main control; its scene-bound Awake is not needed.
            var inactive = new GameObject("Main");
            // The object stays inactive, so the main control's Awake does not run.
            inactive.SetActive(false);
            var control = inactive.AddComponent<CardsMainControl>();

            // The rate button's handler on the main control.
            control.RateApp();

            // Exactly one URL was opened, the store's details address built from the app's
            // identifier.
            Assert.Equal("market://details?id=" + Application.identifier, Assert.Single(Application.OpenedUrls));
        }
    }
}
