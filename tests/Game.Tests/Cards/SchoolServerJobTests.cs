using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Game.Tests.Start;
using Newtonsoft.Json;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The school edition's jobs that the game server stand-in on 127.0.0.1 answers from what it keeps:
    /// lesson copies and moderation, courses, schedules and results, pupils and the school's teachers.
    /// </summary>
    [Collection("Cards")]
    public class SchoolServerJobTests : IDisposable
    {
        private readonly StartWorld world = new StartWorld();
        private readonly Dictionary<string, Selectable> schoolParts = new Dictionary<string, Selectable>();

        public void Dispose() => world.Dispose();

        /// <summary>
        /// A lesson of another teacher kept by the server, as its own save would have sent it.
        /// </summary>
        private LessonResponseData Stored(string label, bool personal)
        {
            var lesson = CardsAppLessonData.CreateNewLesson();
            lesson.SetLabel(label);
            lesson.AddElementToLesson(LessonRuleTests.Fact("cat", "animals"), -1, false);
            using var client = new HttpClient();
            var sent = client.PostAsync(world.Server.BaseUrl + "/game/lesson",
                new StringContent(JsonConvert.SerializeObject(new SaveLessonRequest(lesson, personal)), Encoding.UTF8, "application/json")).Result;
            var answer = Newtonsoft.Json.Linq.JObject.Parse(sent.Content.ReadAsStringAsync().Result);
            return new LessonResponseData(answer["data"]);
        }

        /// <summary>
        /// The school window's parts that the lesson requests answer to; its scene-bound Start is not needed.
        /// </summary>
        private CardsAppLessonsController Lessons()
        {
            var inactive = new GameObject("School");
            inactive.SetActive(false);
            var school = inactive.AddComponent<CardsAppSchoolController>();
            foreach (var window in new[] { "successSaveWindow", "successCopyWindow", "unSavedLessonInHistory", "mainWarningWindow", "publishLessonWindow" })
            {
                PreloaderScene.Set(school, window, new GameObject(window));
            }
            PreloaderScene.Set(school, "successCopyTextId", new GameObject("Copy id").AddComponent<InputField>());
            PreloaderScene.Set(school, "mainWarningText", new GameObject("Warning").AddComponent<Text>());
            foreach (var button in new[] { "saveButton", "copyButton", "sendPublishButton" })
            {
                PreloaderScene.Set(school, button, schoolParts[button] = new GameObject(button).AddComponent<Button>());
            }
            foreach (var box in new[] { "publishLanlevanCheckBox", "publishLogopediaCheckBox", "searchLessonButton" })
            {
                PreloaderScene.Set(school, box, schoolParts[box] = new GameObject(box).AddComponent<Toggle>());
            }
            typeof(ContentController).GetProperty(nameof(ContentController.Instance)).SetValue(null, school);
            var facts = new GameObject("Facts");
            facts.SetActive(false);
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts.AddComponent<FactsController>());
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            new GameObject("Tags").AddComponent<TagRepository>();
            Build<CardsAppSchoolTagsEditor>("Tags editor", ("customTagsView", Build<CustomTagsView>("Custom tags", ("viewElements", new List<DataBinded>()))),
                ("customTagsViewInSearch", new List<CustomTagsView>()));
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            var controller = Build<CardsAppLessonsController>("Lessons", ("lessonsHistory", new GameObject("History").AddComponent<LessonHistory>()));
            EngineLoop.Run(3);
            return controller;
        }

        [Fact]
        public void ALessonCopiedIsListedAsTheAuthorsAndTheOriginalDeleted()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var controller = Lessons();
            var original = Stored("Cats", false);
            PreloaderScene.Set(controller, "currentLessonResponseData", new LessonResponseData(original));

            bool copied = false;
            controller.ForkCurrentLesson(() => copied = true);
            Assert.True(StartWorld.WaitFor(() => copied));
            var copy = controller.CurrentLessonResponseData;
            List<LessonResponseData> mine = null, school = null;
            controller.GetAllLessonForCurrentAuthor(found => mine = found);
            Assert.True(StartWorld.WaitFor(() => mine != null));
            bool deleted = false;
            controller.DeleteLesson(original, () => deleted = true, null);
            Assert.True(StartWorld.WaitFor(() => deleted));
            controller.GetAllLessonForCurrentSchool(found => school = found);

            Assert.True(StartWorld.WaitFor(() => school != null));
            Assert.NotEqual(original.id, copy.id);
            Assert.Equal(original.id.ToString(), copy.origin);
            Assert.Equal("Cats", copy.content.Label);
            Assert.Equal(new[] { original.id, copy.id }, mine.Select(lesson => lesson.id));
            Assert.Equal(new[] { copy.id }, school.Select(lesson => lesson.id));
        }

        [Fact]
        public void ALessonPublishedByTheModeratorLeavesTheReviewList()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var controller = Lessons();
            var waiting = Stored("Cats", false);
            List<LessonResponseData> before = null, after = null, reviewed = null;
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.InitialLessonsSearchRequest(false, 0), found => before = found);
            Assert.True(StartWorld.WaitFor(() => before != null));

            controller.CheckRejectAndPublishLesson(before.Single(), false);
            ((Toggle)schoolParts["publishLanlevanCheckBox"]).isOn = true;
            ((Toggle)schoolParts["searchLessonButton"]).isOn = true;
            ((Button)schoolParts["sendPublishButton"]).onClick.Invoke();
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(request => request.Path == "/game/lessons/publish")));
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.InitialLessonsSearchRequest(false, 0), found => after = found);
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.ReviewedLessonsSearchRequest(false, 0), found => reviewed = found);

            Assert.True(StartWorld.WaitFor(() => after != null && reviewed != null));
            Assert.Equal(waiting.id, before.Single().id);
            Assert.Empty(after);
            Assert.Equal("published", reviewed.Single().content.Review.review);
            Assert.Contains("cards_app_school", reviewed.Single().content.Products);
        }
    }
}
