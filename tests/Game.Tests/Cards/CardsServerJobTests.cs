/*
 * Drives the school edition's lesson and class flows against the local test server owned by a
 * fresh StartWorld in each test. Each test sets the CardsMaster singletons and builds the scene
 * objects the controllers read. It then runs a few engine frames and calls the program's own save,
 * search, fork or class methods, polling WaitFor until a callback fires or some state changes.
 * Tests in the Cards collection do not run in parallel with each other, which matters because
 * these tests replace static Instance properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The school edition's lessons and classes kept by the game server stand-in on 127.0.0.1,
    /// through the program's save, search and class calls.
    /// </summary>
    [Collection("Cards")]
    public class CardsServerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// world, and Dispose ends it after that test.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();


        /// <summary>
        /// Builds a ClassesView with a single DataBinded slot that has its own window object, plus
        /// the page text, page buttons, window and background, so the view has one element to fill
        /// when a manager hands it data.
        /// </summary>
        private static ClassesView View(string name)
        {
            var slot = new GameObject(name + " slot").AddComponent<DataBinded>();
            PreloaderScene.Set(slot, "window", new GameObject(name + " slot window"));
            return Build<ClassesView>(name, ("viewElements", new List<DataBinded> { slot }),
                ("currentPageText", new GameObject(name + " page").AddComponent<Text>()), ("browsingButtons", new GameObject(name + " pages")),
                ("viewWindow", new GameObject(name + " window")), ("viewBackground", new GameObject(name + " background")));
        }

        [Fact]
        public void ALessonSavedIsFoundByTheLessonSearch()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // The school window answers the save; its scene-bound Start is not needed.
            var inactive = new GameObject("School");
            // Deactivated before the component is added, so Unity also defers the controller's
            // Awake and OnEnable.
            inactive.SetActive(false);
            var school = inactive.AddComponent<CardsAppSchoolController>();
            PreloaderScene.Set(school, "successSaveWindow", new GameObject("Saved"));
            PreloaderScene.Set(school, "successSaveTextId", new GameObject("Saved id").AddComponent<InputField>());
            PreloaderScene.Set(school, "unSavedLessonInHistory", new GameObject("Unsaved"));
            PreloaderScene.Set(school, "saveButton", new GameObject("Save").AddComponent<Button>());
            PreloaderScene.Set(school, "copyButton", new GameObject("Copy").AddComponent<Button>());
            // Swaps the static ContentController.Instance for this controller, so code that
            // reaches the content controller through it gets the prepared school window.
            typeof(ContentController).GetProperty(nameof(ContentController.Instance)).SetValue(null, school);
            // The fact cards name each element's products; their content download is not needed.
            var facts = new GameObject("Facts");
            facts.SetActive(false);
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts.AddComponent<FactsController>());
            new GameObject("Tags").AddComponent<TagRepository>();
            Build<CardsAppSchoolTagsEditor>("Tags editor", ("customTagsView", Build<CustomTagsView>("Custom tags", ("viewElements", new List<DataBinded>()))),
                ("customTagsViewInSearch", new List<CustomTagsView>()));
            var controller = Build<CardsAppLessonsController>("Lessons", ("lessonsHistory", new GameObject("History").AddComponent<LessonHistory>()));
            // Three frames let the built components run their Start before the save is made.
            EngineLoop.Run(3);

            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.SetLabel("Cats at home");
            lesson.SetThemes(new[] { "animals" });
            lesson.SetTags(new[] { "Zoo" });
            lesson.AddElementToLesson(LessonRuleTests.Fact("cat", "animals"), -1, false);
            lesson.AddOrChangePlayerType(CardsAppLessonData.GetPlayerType(LessonPlayerController.LessonPlayerType.Strict));
            // The controller uploads whatever sits in its current lesson data, so the lesson is
            // placed there before the upload.
            PreloaderScene.Set(controller, "currentLessonResponseData", new LessonResponseData(lesson));
            bool saved = false;
            controller.UploadCurrentLesson(() => saved = true);
            Assert.True(StartWorld.WaitFor(() => saved));
            // The id is read back from the controller's current data once the save callback has
            // fired.
            long id = controller.CurrentLessonResponseData.id;

            List<LessonResponseData> found = null, other = null;
            // The first search matches on the label word, the "animals" theme, the tag and the
            // strict player type. The tag is asked in lower case while the lesson was tagged
            // "Zoo", so the assertion below expects the match to ignore case.
            CardsAppLessonsController.SearchLesson(SearchLessonsRequest.SearchByRecommendedLimit("cats", "", new List<string> { "animals" },
                new List<string> { "zoo" }, new List<string> { "StrictPlayer" }, 0), result => found = result);
            // The second search differs only in its theme, "plants", and passes no tags or player
            // types; it must come back empty.
            CardsAppLessonsController.SearchLesson(SearchLessonsRequest.SearchByRecommendedLimit("cats", "", new List<string> { "plants" }, null, null, 0),
                result => other = result);

            // Both searches run at once, and the test waits for both callbacks before checking
            // either.
            Assert.True(StartWorld.WaitFor(() => found != null && other != null));
            Assert.True(id >= 0);
            Assert.NotNull(controller.LessonsContainer.LessonById(id));
            Assert.Equal(id, found.Single().id);
            Assert.Equal("Cats at home", found[0].content.Label);
            Assert.Equal(new[] { "cat" }, found[0].content.ObjectsInLesson.Select(element => element._id));
            Assert.Empty(other);
        }

        [Fact]
        public void AViewedAlienLessonClosedOfflineSaysThereIsNoInternet()
        {
            // With no synchronization context, awaited continuations are not posted back to the
            // test thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.CardsMaster);
            var red = new GameObject("RedMessage");
            // The red message carries a child Text and starts hidden, so its becoming active is
            // the sign the test waits for.
            new GameObject("Text").AddComponent<Text>().transform.SetParent(red.transform);
            red.SetActive(false);
            Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", red),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            Build<ConnectionStatus>("Connection");
            var controller = Build<CardsAppLessonsController>("Lessons", ("lessonsHistory", new GameObject("History").AddComponent<LessonHistory>()));
            EngineLoop.Run(3);
            // Another author's lesson of two elements, both viewed.
            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.AddElementToLesson(LessonRuleTests.Fact("cat", "animals"), -1, false);
            lesson.AddElementToLesson(LessonRuleTests.Fact("dog", "animals"), -1, false);
            // Gives the lesson a server id, as a lesson loaded from the server would have.
            lesson.SetId(7);
            PreloaderScene.Set(controller, "currentLessonResponseData", new LessonResponseData(lesson));
            controller.ViewNewAlienLessonElement(0);
            controller.ViewNewAlienLessonElement(1);
            // The server stops only after both elements are viewed, so the request that fails is
            // the one GetForkCurrentLesson makes.
            world.Server.Stop();

            controller.GetForkCurrentLesson();

            // Success means the red message is shown and the loading progress is switched off
            // again.
            Assert.True(StartWorld.WaitFor(() => red.activeSelf));
            Assert.False(LoadingProgress.isOn);
        }

        [Fact]
        public void AClassIsCreatedAndAPupilAddedToIt()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // The audio manager is built with an empty sound list.
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            var newClassName = new GameObject("New class").AddComponent<InputField>();
            var className = new GameObject("Class name").AddComponent<Text>();
            var foundPupils = View("Found pupils");
            var manager = Build<ClassesManagerWithoutScheduleAndResults>("Classes",
                ("classesView", View("Classes")), ("particularClassView", View("Class")), ("foundedPupilsView", foundPupils),
                ("searchByMailView", View("By mail")), ("newClassName", newClassName), ("className", className),
                ("searchPupilLabel", new GameObject("Search label").AddComponent<Text>()),
                ("searchByMailField", new GameObject("Mails").AddComponent<InputField>()), ("searchButton", new GameObject("Search").AddComponent<Button>()),
                ("foundedPupilsGrid", new GameObject("Grid")), ("addAllFoundPupils", new GameObject("Add all").AddComponent<Button>()));
            EngineLoop.Run(2);

            // Each step waits on the manager state that the previous server answer sets: first the
            // class list, then the new class, then the opened class, then the search view's data.
            manager.EntranceToClassesManager();
            Assert.True(StartWorld.WaitFor(() => manager.AllClasses != null));
            newClassName.text = "5A";
            manager.CreateNewClass();
            Assert.True(StartWorld.WaitFor(() => manager.AllClasses.Count == 1));
            manager.GetParticularClass(manager.AllClasses[0]);
            Assert.True(StartWorld.WaitFor(() => manager.CurrentClass != null));
            manager.ShowSearchPupils();
            Assert.True(StartWorld.WaitFor(() => foundPupils.DataElements != null));

            // Pupil 17 is added directly rather than picked from the search results.
            manager.AddPupilsToClass(new List<PupilInClassData> { new PupilInClassData(17, "Anna", "anna@school.test", new PupilInfo(new List<string>(), new List<string>())) });
            Assert.True(StartWorld.WaitFor(() => manager.PupilsInCurrentClass.Count == 1));
            var added = manager.PupilsInCurrentClass;
            // Leaving the search loads the class again from the server.
            manager.HideSearchPupils();

            // Compared by reference with the list kept before, so the wait ends only once the
            // reload has replaced it with a new list; the checks after it then read the reloaded
            // class.
            Assert.True(StartWorld.WaitFor(() => manager.PupilsInCurrentClass != added));
            Assert.Equal("5A", manager.CurrentClass.Name);
            Assert.Equal("5A", className.text);
            Assert.Equal(new[] { 17L }, manager.PupilsInCurrentClass.Select(pupil => pupil.ID));
        }
    }
}
