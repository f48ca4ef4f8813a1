/*
 * Tests CardsAppLessonData and the library types around it. They cover element order, custom
 * repetition and player-type options, the quest and practice element rules, a JSON round trip, the
 * facts-or-tests filter, the own-picture folder tree and a quiz's answer check. The Fact and Test
 * helpers build picture data with one or two svg names, and Order reads the lesson's ids in order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The rules the lesson jobs rest on: the order of a lesson's elements and their repetitions,
    /// the players' choice of elements, the lesson file format and the answer check of a quiz.
    /// </summary>
    [Collection("Cards")]
    public class LessonRuleTests
    {
        /// <summary>
        /// Fact picture data with a single svg named after its id.
        /// </summary>
        internal static SerializablePicturesData Fact(string id, string theme) =>
            new SerializablePicturesData(id, "Fact", theme, new List<string> { id + ".svg" });

        /// <summary>
        /// Test picture data with two svg names derived from its id.
        /// </summary>
        internal static SerializablePicturesData Test(string id, string theme) =>
            new SerializablePicturesData(id, "Test", theme, new List<string> { id + "_1.svg", id + "_2.svg" });

        private static List<string> Order(CardsAppLessonData lesson) => lesson.ObjectsInLesson.Select(element => element._id).ToList();

        [Fact]
        public void ElementsAreInsertedMovedAndRemovedInLessonOrder()
        {
            var lesson = CardsAppLessonData.CreateNewLesson();
            // Adding with RESET_PICKED_ELEMENT_INDEX puts a and then b at the end.
            lesson.AddElementToLesson(Fact("a", "animals"), CardsAppLessonsController.RESET_PICKED_ELEMENT_INDEX, false);
            lesson.AddElementToLesson(Fact("b", "animals"), CardsAppLessonsController.RESET_PICKED_ELEMENT_INDEX, false);
            // Recording from a picked element goes on right after it; the generator puts an
            // element at the index it names.
            lesson.AddElementToLesson(Test("c", "animals"), 0, false);
            lesson.AddElementToLesson(Fact("d", "plants"), 0, true);
            Assert.Equal(new[] { "d", "a", "c", "b" }, Order(lesson));

            // Each call moves its element by one place. d moves one place down, giving a, d, c, b.
            // Then b moves one place up, giving a, d, b, c.
            lesson.MoveToEnd(Fact("d", "plants"));
            lesson.MoveToTop(Fact("b", "animals"));
            Assert.Equal(new[] { "a", "d", "b", "c" }, Order(lesson));

            // Dropped into the slot after the last element, or onto another element.
            lesson.MoveIntoPositionLessonElement(0, 4);
            Assert.Equal(new[] { "d", "b", "c", "a" }, Order(lesson));
            // Dropping onto index 2 exchanges d and c, giving c, b, d, a.
            lesson.MoveLessonElement(0, 2, true);
            Assert.Equal(new[] { "c", "b", "d", "a" }, Order(lesson));

            // The same fact twice: removing it takes the last one away.
            lesson.AddElementToLesson(Fact("c", "animals"), -1, false);
            Assert.Equal(4, lesson.LessonElementLastIndexById(Fact("c", "animals")));
            lesson.RemoveLastElement(Fact("c", "animals"));
            Assert.Equal(new[] { "c", "b", "d", "a" }, Order(lesson));
            // The first element, c, reports no previous element, and the last, a, reports no next
            // one.
            Assert.False(lesson.ContainsPrevElement(Test("c", "animals")));
            Assert.False(lesson.ContainsNextElement(Fact("a", "animals")));
            // Three elements are animals and one is plants.
            Assert.Equal("animals", lesson.MostPopularTheme);
            Assert.Equal(new[] { "animals", "plants" }, lesson.AllUniqueThemesInLesson.OrderBy(theme => theme));
        }

        [Fact]
        public void RepetitionsOfAFactAreKeptAmongTheLessonOptions()
        {
            var lesson = CardsAppLessonData.CreateNewLesson();
            // global:: is needed because this class's Fact helper method hides the Fact type.
            var fact = new global::Fact { _id = "fact_7", repetitions = 2 };
            lesson.AddElementToLesson(Fact("fact_7", "animals"), -1, false);
            var utility = new LessonCustomRepetitionsUtility(fact);

            Assert.True(lesson.ContainsFactInLesson(fact));
            // The fact's own repetitions of 2 are not a lesson option, so nothing is found until a
            // custom option is added.
            Assert.False(utility.TryGetRepetitionsFromLesson(lesson, out _));

            lesson.AddCustomRepetitionsOption(new CustomRepetitions(fact._id, 5));
            lesson.AddOrChangePlayerType(CardsAppLessonData.GetPlayerType(LessonPlayerController.LessonPlayerType.Strict));

            Assert.True(utility.TryGetRepetitionsFromLesson(lesson, out int repetitions));
            Assert.Equal(5, repetitions);
            Assert.Equal("StrictPlayer", lesson.PlayerType);

            // The predicate matches only the option holding the fact id, so the player type option
            // stays.
            lesson.RemoveOption(option => option.Contains(fact._id));
            Assert.False(utility.TryGetRepetitionsFromLesson(lesson, out _));
            Assert.Equal("StrictPlayer", lesson.PlayerType);
        }

        [Fact]
        public void QuestAndPracticePlayersGoThroughTheTestsAndSlidesOnly()
        {
            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.AddElementToLesson(Fact("a", "animals"), -1, false);
            lesson.AddElementToLesson(Test("t", "animals"), -1, false);
            lesson.AddElementToLesson(new SerializablePicturesData("r", "FactRequest", "", new List<string>()), -1, false);
            lesson.AddElementToLesson(new SerializablePicturesData<PupilSlideData>("s", "PupilSlide", "", new List<string>(), new List<string>(),
                new List<string> { "s_voice.wav" }, new PupilSlideData(true, false, true)), -1, false);

            Assert.Equal("DefaultPlayer", lesson.PlayerType);
            Assert.False(lesson.QuestPracticeType);
            // The fact request and the pupil slide are the elements that count here.
            Assert.True(lesson.ContainsPersonalElements);
            Assert.Equal(new[] { "s_voice.wav" }, lesson.CustomSoundsInLesson);

            lesson.AddOrChangePlayerType(CardsAppLessonData.GetPlayerType(LessonPlayerController.LessonPlayerType.Practice));
            Assert.True(lesson.QuestPracticeType);
            // Only the test at index 1 and the slide at index 3 are gone through. The fact at 0
            // and the request at 2 are skipped.
            Assert.Equal(new List<int> { 1, 3 }, lesson.QuestPracticeElementsIndexes());
            Assert.True(lesson.IsWellFormedLesson);

            // A quest lesson without a test or slide has nothing to go through.
            var factsOnly = CardsAppLessonData.CreateNewLesson();
            factsOnly.AddElementToLesson(Fact("a", "animals"), -1, false);
            factsOnly.AddOrChangePlayerType(CardsAppLessonData.GetPlayerType(LessonPlayerController.LessonPlayerType.Quest));
            Assert.False(factsOnly.IsWellFormedLesson);
            // An empty lesson is not well formed either.
            Assert.False(CardsAppLessonData.CreateNewLesson().IsWellFormedLesson);
        }

        [Fact]
        public void ALessonSurvivesItsJsonWithItsOwnTestsAndSlides()
        {
            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.SetId(12);
            lesson.SetLabel("Animals");
            lesson.SetThemes(new[] { "animals" });
            lesson.AddTag("Zoo");
            // The tag check ignores case, so "zoo" is refused as a duplicate of "Zoo".
            Assert.False(lesson.AddTag("zoo"));
            lesson.AddElementToLesson(Fact("a", "animals"), -1, false);
            lesson.AddElementToLesson(new SerializablePicturesData<TestRequestData>("own_test", "TestRequest", "My test",
                new List<string> { "p1.png", "p2.png" }, new List<string> { "p1.png", "p2.png" }, new List<string> { "q.mp3" },
                new TestRequestData("ForPicturesOneRight", new List<int> { 1 }, new List<int>())), -1, false);

            // The lesson is serialized and then rebuilt from the parsed JObject.
            var reloaded = new CardsAppLessonData(JObject.Parse(JsonConvert.SerializeObject(lesson)));

            Assert.Equal(lesson, reloaded);
            var ownTest = Assert.IsType<SerializablePicturesData<TestRequestData>>(reloaded.ObjectsInLesson[1]);
            Assert.Equal(new List<int> { 1 }, ownTest.Entity.rightAnswers);
            // The pictures are listed once each, though both of the test's lists name them.
            Assert.Equal(new List<string> { "p1.png", "p2.png" }, reloaded.AllCustomImagesInLesson());
            Assert.Equal(new[] { "Zoo" }, reloaded.Tags);

            // The copy a player works on is its own: editing it leaves the lesson as it was.
            var copy = new CardsAppLessonData(reloaded, reloaded.Id);
            copy.RemovePositionInLesson(0);
            Assert.Equal(2, reloaded.ObjectsInLesson.Count);
            Assert.NotEqual(reloaded, copy);
        }

        [Fact]
        public void TheLibraryShowsEitherFactsOrTestsNeverBoth()
        {
            var filter = ContentFilter.FilterObject.GetDefault();
            Assert.True(filter[ContentType.Facts]);
            Assert.False(filter[ContentType.Tests]);

            // Turning tests on turns facts off, and turning tests off again brings facts back.
            filter.SwitchEnabledType(ContentType.Tests);
            Assert.True(filter[ContentType.Tests]);
            Assert.False(filter[ContentType.Facts]);

            filter.SwitchEnabledType(ContentType.Tests);
            Assert.False(filter[ContentType.Tests]);
            Assert.True(filter[ContentType.Facts]);
        }

        [Fact]
        public void OwnPictureFoldersNestAndLoseOnlyTheirOwnPictures()
        {
            var tree = new FolderTree();
            var animals = new FolderEntity("animals", "Animals", FolderTypes.Custom, "cat.png", new[] { "cat.png" });
            var pets = new FolderEntity("pets", "My pets", FolderTypes.Custom, "", new[] { "dog.png" });
            var library = new FolderEntity("decks/animals", "Animals", FolderTypes.Developers, "", new[] { "dog.png" });
            tree.AddRootFolder(animals, FolderTypes.Custom);
            tree.AddRootFolder(library, FolderTypes.Developers);
            tree.AddChild(animals, pets);

            // pets is a child of animals. Library folders stay in their own root.
            Assert.Same(animals, tree.GetParent(pets).Data);
            // A top-level own folder's parent is the root of own folders: the library's root view.
            Assert.Equal(FolderTypes.AdminRoot, tree.GetParent(animals).Data.Type);
            Assert.Equal(new[] { "pets" }, tree.GetSubfolders(animals).Select(folder => folder.ID));
            // The search ignores case and matches only pets.
            Assert.Equal(new[] { "pets" }, tree.FindByPartsOfWord("PET").Select(folder => folder.ID));

            // The picture is removed from own folders only. The library folder keeps its dog.png.
            tree.DeleteData("dog.png");

            Assert.Empty(pets.Data);
            Assert.Equal(new[] { "dog.png" }, library.Data);
            // animals still holds cat.png, which is also its logo.
            Assert.True(tree.HasSomeDataInFolder(animals));
            Assert.Equal(new[] { "animals" }, tree.GetFoldersLogoReferencedImage("cat.png").Select(folder => folder.ID));
        }

        [Fact]
        public void AQuizAnswerIsRightOnlyWithTheRightPictures()
        {
            // The right answer index 1 points at dog.svg.
            var quiz = new TestData("quiz_1", nameof(TwoPicturesOneRight), "label", "quest",
                new List<string> { "cat.svg", "dog.svg" }, new List<int> { 1 }, "", new List<int>());

            // dog.png counts as right for the picture stored as dog.svg. cat.svg alone, or both
            // pictures together, count as wrong.
            Assert.True(quiz.CheckAnswers(new List<string> { "dog.png" }));
            Assert.False(quiz.CheckAnswers(new List<string> { "cat.svg" }));
            Assert.False(quiz.CheckAnswers(new List<string> { "dog.svg", "cat.svg" }));
        }
    }
}
