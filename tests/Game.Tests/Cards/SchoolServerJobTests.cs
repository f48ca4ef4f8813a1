/*
 * Exercises the school edition's server jobs end to end. Some tests seed the local test server
 * straight over HTTP: Stored saves a lesson, and Send posts pupils, classes, schedules and reports
 * as another user's program would. The same data is then read back through the program's
 * controllers and managers. Each test clears the static instances it relies on by reflection,
 * builds the scene objects those components read, and polls WaitFor on callbacks, component state
 * or the server's recorded requests. Lessons() prepares the inactive school window and records its
 * buttons and toggles in schoolParts so a test can press them.
 */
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
        /// <summary>
        /// xUnit builds the class afresh for each test, so each test gets a new world, and Dispose
        /// ends it.
        /// </summary>
        private readonly StartWorld world = new StartWorld();
        /// <summary>
        /// Filled by Lessons(), this maps each school field name to the button or toggle handed to
        /// that field, so a test can set a toggle or invoke a click that the school controller will
        /// see.
        /// </summary>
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
            // Posts a SaveLessonRequest for the one-element lesson and blocks on .Result, so the
            // lesson is stored before the caller goes on. The personal flag goes into the request
            // unchanged.
            var sent = client.PostAsync(world.Server.BaseUrl + "/game/lesson",
                new StringContent(JsonConvert.SerializeObject(new SaveLessonRequest(lesson, personal)), Encoding.UTF8, "application/json")).Result;
            // The answer's "data" token is wrapped as it comes, so the returned id and content are
            // the ones the server kept.
            var answer = Newtonsoft.Json.Linq.JObject.Parse(sent.Content.ReadAsStringAsync().Result);
            return new LessonResponseData(answer["data"]);
        }

        /// <summary>
        /// A request sent straight to the server, as another user's program (the teacher's or a pupil's) sends it.
        /// </summary>
        private Newtonsoft.Json.Linq.JToken Send(string method, string path, object body)
        {
            using var client = new HttpClient();
            // The method string becomes the HTTP verb, so GET, POST and PUT all go through this
            // one helper.
            var request = new HttpRequestMessage(new HttpMethod(method), world.Server.BaseUrl + path)
            {
                Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            // The synchronous Send means the server has handled the request before the helper
            // returns. The whole answer is parsed, so callers index into "data" themselves.
            string answer = client.Send(request).Content.ReadAsStringAsync().Result;
            return Newtonsoft.Json.Linq.JToken.Parse(answer);
        }

        /// <summary>
        /// Works like the single-slot view of the class tests, but is generic over the view type
        /// and appends extra fields after the common ones. The first tuple's value is cast to
        /// object so the array's element type matches the extra fields and Concat can join them.
        /// </summary>
        private static T View<T>(string name, params (string field, object value)[] fields) where T : ClassesView
        {
            var slot = new GameObject(name + " slot").AddComponent<DataBinded>();
            PreloaderScene.Set(slot, "window", new GameObject(name + " slot window"));
            return Build<T>(name, new[] { ("viewElements", (object)new List<DataBinded> { slot }),
                ("currentPageText", new GameObject(name + " page").AddComponent<Text>()), ("browsingButtons", new GameObject(name + " pages")),
                ("viewWindow", new GameObject(name + " window")), ("viewBackground", new GameObject(name + " background")) }.Concat(fields).ToArray());
        }

        /// <summary>
        /// The school window's parts that the lesson requests answer to; its scene-bound Start is not needed.
        /// </summary>
        private CardsAppLessonsController Lessons()
        {
            // Deactivated before the controller is added, so its Awake and OnEnable wait as well.
            var inactive = new GameObject("School");
            inactive.SetActive(false);
            var school = inactive.AddComponent<CardsAppSchoolController>();
            // Each window field gets a plain object named after the field.
            foreach (var window in new[] { "successSaveWindow", "successCopyWindow", "unSavedLessonInHistory", "mainWarningWindow", "publishLessonWindow" })
            {
                PreloaderScene.Set(school, window, new GameObject(window));
            }
            PreloaderScene.Set(school, "successCopyTextId", new GameObject("Copy id").AddComponent<InputField>());
            PreloaderScene.Set(school, "mainWarningText", new GameObject("Warning").AddComponent<Text>());
            foreach (var button in new[] { "saveButton", "copyButton", "sendPublishButton" })
            {
                // Each button is handed to the school and also kept in schoolParts under the same
                // name.
                PreloaderScene.Set(school, button, schoolParts[button] = new GameObject(button).AddComponent<Button>());
            }
            // searchLessonButton is built as a Toggle here, together with the two check boxes.
            foreach (var box in new[] { "publishLanlevanCheckBox", "publishLogopediaCheckBox", "searchLessonButton" })
            {
                PreloaderScene.Set(school, box, schoolParts[box] = new GameObject(box).AddComponent<Toggle>());
            }
            // Replaces the static content controller with this school, so the lesson requests
            // reach its windows and parts.
            typeof(ContentController).GetProperty(nameof(ContentController.Instance)).SetValue(null, school);
            var facts = new GameObject("Facts");
            facts.SetActive(false);
            typeof(FactsController).GetProperty(nameof(FactsController.Instance)).SetValue(null, facts.AddComponent<FactsController>());
            Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            new GameObject("Tags").AddComponent<TagRepository>();
            Build<CardsAppSchoolTagsEditor>("Tags editor", ("customTagsView", Build<CustomTagsView>("Custom tags", ("viewElements", new List<DataBinded>()))),
                ("customTagsViewInSearch", new List<CustomTagsView>()));
            // Cleared before the loader is built, so Instance no longer holds a loader from an
            // earlier test.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            var controller = Build<CardsAppLessonsController>("Lessons", ("lessonsHistory", new GameObject("History").AddComponent<LessonHistory>()));
            // Three frames let the built components run their Start before the controller is
            // returned.
            EngineLoop.Run(3);
            return controller;
        }

        [Fact]
        public void ALessonCopiedIsListedAsTheAuthorsAndTheOriginalDeleted()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var controller = Lessons();
            // Saved straight to the server, then placed in the controller as the lesson to copy.
            var original = Stored("Cats", false);
            PreloaderScene.Set(controller, "currentLessonResponseData", new LessonResponseData(original));

            bool copied = false;
            // ForkCurrentLesson replaces the controller's current lesson data with the copy, which
            // is read next.
            controller.ForkCurrentLesson(() => copied = true);
            Assert.True(StartWorld.WaitFor(() => copied));
            var copy = controller.CurrentLessonResponseData;
            List<LessonResponseData> mine = null, school = null;
            controller.GetAllLessonForCurrentAuthor(found => mine = found);
            Assert.True(StartWorld.WaitFor(() => mine != null));
            bool deleted = false;
            // The original is deleted only after the author's list has been taken, so that list
            // still holds both lessons.
            controller.DeleteLesson(original, () => deleted = true, null);
            Assert.True(StartWorld.WaitFor(() => deleted));
            controller.GetAllLessonForCurrentSchool(found => school = found);

            Assert.True(StartWorld.WaitFor(() => school != null));
            Assert.NotEqual(original.id, copy.id);
            Assert.Equal(original.id.ToString(), copy.origin);
            Assert.Equal("Cats", copy.content.Label);
            // The author's list is expected in saving order, original first, including the lesson
            // Stored posted directly. The school list is read after the delete, so it holds only
            // the copy.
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
            // The initial moderator search lists the lessons still waiting for review, and the
            // single lesson saved above must be the only one.
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.InitialLessonsSearchRequest(false, 0), found => before = found);
            Assert.True(StartWorld.WaitFor(() => before != null));

            // Opens the publish window for the lesson. The test then ticks the Lanlevan box and
            // the search toggle on the parts recorded by Lessons() and presses send, as a user
            // would.
            controller.CheckRejectAndPublishLesson(before.Single(), false);
            ((Toggle)schoolParts["publishLanlevanCheckBox"]).isOn = true;
            ((Toggle)schoolParts["searchLessonButton"]).isOn = true;
            ((Button)schoolParts["sendPublishButton"]).onClick.Invoke();
            // Waits on the server's own record of a publish request, since the click gives the
            // test no callback.
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(request => request.Path == "/game/lessons/publish")));
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.InitialLessonsSearchRequest(false, 0), found => after = found);
            CardsAppLessonsController.GetAllLessonsInWorld(ModeratorSearchRequest.ReviewedLessonsSearchRequest(false, 0), found => reviewed = found);

            Assert.True(StartWorld.WaitFor(() => after != null && reviewed != null));
            Assert.Equal(waiting.id, before.Single().id);
            Assert.Empty(after);
            // Once published, the lesson leaves the initial list and appears among the reviewed
            // ones, marked published and carrying the cards_app_school product.
            Assert.Equal("published", reviewed.Single().content.Review.review);
            Assert.Contains("cards_app_school", reviewed.Single().content.Products);
        }
        [Fact]
        public void ACourseUploadedTakesTheIdTheServerGaveIt()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var courses = Build<CoursesController>("Courses");
            var course = CourseData.CreateNewCourse();
            bool uploaded = false;

            // The course passed in is the object whose Id is checked afterwards, so the upload has
            // to write the server's id back into it.
            courses.UploadNewCourses(course, false, () => uploaded = true);

            Assert.True(StartWorld.WaitFor(() => uploaded));
            Assert.True(course.Id > 0);
            Assert.Contains(world.Server.Requests, request => request.Path == "/game/course");
        }

        [Fact]
        public void APupilAddedIsListedAndDeleted()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // The manager's pupil view is a one-slot view of type PupilsView.
            var manager = Build<PupilManagerBase>("Pupils", ("pupilsView", View<PupilsView>("Pupils view")));
            manager.GetPupils();
            Assert.True(StartWorld.WaitFor(() => manager.AvailablePupils != null));

            GetPupilResponse anna = null, boris = null;
            // Each creation waits for its callback before the next one starts, so the two pupils
            // reach the server in order.
            manager.CreateNewPupilWithCallback("Anna", "Olga", "School 5", created => anna = created);
            Assert.True(StartWorld.WaitFor(() => anna != null));
            manager.CreateNewPupilWithCallback("Boris", "", "", created => boris = created);
            Assert.True(StartWorld.WaitFor(() => boris != null));
            // After the delete, the manager's own list must drop to one and a fresh GetPupils must
            // list only Boris. Anna's returned data still shows the school given at her creation.
            manager.DeletePupil(anna.data.ID);
            Assert.True(StartWorld.WaitFor(() => manager.AvailablePupils.Count == 1));
            GetPupilsResponse listed = null;
            manager.GetPupils(found => listed = found);

            Assert.True(StartWorld.WaitFor(() => listed != null));
            Assert.Equal(new[] { "School 5" }, anna.data.Info.Schools);
            Assert.Equal(new[] { "Boris" }, listed.data.Select(pupil => pupil.Name));
        }

        [Fact]
        public void ASecondPupilWithTheFirstsNameIsRefusedAsADuplicate()
        {
            world.Singletons(BuildConfig.CardsMaster);
            // Cleared before the loader is built, so the dictionary below is the one in use.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            // The loader's dictionary gives the interface_label_656 entry the text the red message
            // is expected to show, so the refusal's message can be compared by value.
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{\"AudioResources\":{\"interface_label_656\":{\"_id\":\"interface_label_656\",\"data\":{\"Russian\":\"The name is taken\"}}}}")),
                ("sounds", new TextAsset("")));
            var red = new GameObject("RedMessage");
            red.SetActive(false);
            var message = new GameObject("Text").AddComponent<Text>();
            message.transform.SetParent(red.transform);
            Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", red),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            var manager = Build<PupilManagerBase>("Pupils", ("pupilsView", View<PupilsView>("Pupils view")));
            // Anna is first created directly on the server, so the manager's own Anna must then be
            // refused.
            Send("POST", "/game/students", new { name = "Anna", teacher = "", school = "" });

            manager.CreateNewPupilWithCallback("Anna", "", "", created => { });

            // The refusal has to show the red message with the dictionary's text in its child
            // Text.
            Assert.True(StartWorld.WaitFor(() => red.activeSelf));
            Assert.Equal("The name is taken", message.text);
        }

        [Fact]
        public void ALessonTimedByTheTeacherIsInThePupilsSchedule()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var lesson = Stored("Cats", false);
            // The pupil, the class and the class membership are made over HTTP as the teacher's
            // program would make them. The pupil's id goes into the students list as a string.
            long pupil = (long)Send("POST", "/game/students", new CreatePupilRequest("Anna", "", ""))["data"]["id"];
            long group = (long)Send("POST", "/game/classes", new { name = "5A" })["data"]["id"];
            Send("PUT", "/game/classes/students", new { classId = group, students = new[] { pupil.ToString() } });
            // Serialized with JsonUtility, so Send passes the string unchanged. The id of the
            // answer's first data entry is the class lesson that the schedule is set on.
            long scheduled = (long)Send("POST", "/game/classes/lessons", JsonUtility.ToJson(new AddLessonToClassRequest(group, lesson.id)))["data"][0]["id"];
            // Both static references to the classes manager are cleared before the teacher's
            // manager is built.
            typeof(ClassesManager).GetProperty(nameof(ClassesManager.Instance)).SetValue(null, null);
            typeof(ClassesManagerWithoutScheduleAndResults).GetProperty(nameof(ClassesManagerWithoutScheduleAndResults.ClassesManager)).SetValue(null, null);
            var teacher = Build<ClassesManager>("Classes", ("managerMainCanvas", new GameObject("Canvas").AddComponent<Canvas>()),
                ("managerMainBackSprite", new GameObject("Back").AddComponent<SpriteRenderer>()));
            var time = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
            // The time is sent in round-trip "o" format, which keeps its UTC offset.
            teacher.AddTimeToLesson(new AddScheduleToLessonRequest(scheduled, time.ToString("o"), new ScheduleOptions()));
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(request => request.Path == "/game/classes/lessons/schedule")));

            typeof(PupilsManager).GetProperty(nameof(PupilsManager.Instance)).SetValue(null, null);
            var pupils = Build<PupilsManager>("Pupils", ("pupilsView", View<PupilsView>("Pupils view")), ("lessonByScheduleView", View<ClassesView>("Due lessons")),
                ("scheduleSwipeDetector", new GameObject("Swipes").AddComponent<SwipeDetector>()));
            // Reloads the pupil's schedule for the class, as a push message would.
            pupils.UpdateScheduleAfterFBMessage(group);

            Assert.True(StartWorld.WaitFor(() => pupils.RelevantLessonData.Count == 1));
            var due = pupils.RelevantLessonData[0].Data;
            Assert.Equal((pupil, lesson.id, group), (due.student, due.lesson, due.classId));
            Assert.Equal(("Anna", "Cats", "5A"), (due.name, due.label, due.class_name));
            // Compared after conversion to UTC, since the parsed time may come back as local time.
            Assert.Equal(time, due.time.ToUniversalTime());
            Assert.False(due.completed);
            // The pupil opens the due lesson to play it.
            MediaLessonResponseData opened = null;
            // The pupil loads the lesson with its media by the id from the schedule row. The
            // lesson has no pictures, so its images list is empty.
            CardsAppLessonsController.GetLessonWithMedia(due.lesson, found => opened = found, null, null);
            Assert.True(StartWorld.WaitFor(() => opened != null));
            Assert.Equal("Cats", opened.content.Label);
            Assert.Empty(opened.content.media.images);
        }

        [Fact]
        public void AScheduleRowGivenAnotherLessonWhileItsVideoFrameIsTakenKeepsTheNewLessonsLogo()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var pictures = Build<PictureRepository>("Pictures", ("_textAsset", new TextAsset("{}")));
            var schedule = View<ClassesView>("Schedule");
            // Both static classes-manager references are cleared so the manager built next owns
            // the schedule view.
            typeof(ClassesManager).GetProperty(nameof(ClassesManager.Instance)).SetValue(null, null);
            typeof(ClassesManagerWithoutScheduleAndResults).GetProperty(nameof(ClassesManagerWithoutScheduleAndResults.ClassesManager)).SetValue(null, null);
            Build<ClassesManager>("Classes", ("managerMainCanvas", new GameObject("Canvas").AddComponent<Canvas>()),
                ("managerMainBackSprite", new GameObject("Back").AddComponent<SpriteRenderer>()), ("scheduleView", schedule));
            // The row is wired without a parent. Its private video player and logo image are read
            // by reflection so the test can watch what SetData does to them.
            var row = Wired<ScheduleClassGUI>("Row", null);
            var player = (UnityEngine.Video.VideoPlayer)typeof(ScheduleClassGUI).GetField("videoPlayer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(row);
            var logo = (Unity.VectorGraphics.SVGImage)typeof(ScheduleClassGUI).GetField("lessonLogo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(row);
            EngineLoop.Run(1);
            // Creates the folder of custom files that Timed writes into.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pictures.PathToCustomFile("pond.mp4")));
            // Builds a schedule entry whose lesson logo names the given video. It writes a
            // one-byte file of that name at the picture repository's custom path, so the logo file
            // exists.
            ClassScheduleData Timed(string video)
            {
                System.IO.File.WriteAllBytes(pictures.PathToCustomFile(video), new byte[] { 0 });
                var lesson = CardsAppLessonData.CreateNewLesson();
                lesson.SetLogo(video);
                return new ClassScheduleData(new Newtonsoft.Json.Linq.JObject { ["id"] = 1, ["position"] = 1, ["time"] = DateTime.MinValue,
                    ["content"] = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.SerializeObject(lesson)) });
            }
            // The schedule view's data holds the pond lesson, which is the one the row is given
            // again later.
            schedule.DataElements = new List<object> { Timed("pond.mp4") };
            row.SetData(Timed("pond.mp4"));
            // The pond's logo sprite is kept so it can be compared by reference at the end.
            Assert.True(StartWorld.WaitFor(() => logo.sprite != null));
            var pond = logo.sprite;
            row.SetData(Timed("stream.mp4"));
            // Giving the row the stream lesson starts its video player, and the test waits until
            // the player is prepared.
            Assert.True(StartWorld.WaitFor(() => player.isPrepared));

            // The schedule shows the pond's lesson again in the row before the stream's frame is taken.
            row.SetData(Timed("pond.mp4"));

            // Switching back to the pond must disable the player and leave the pond's own sprite
            // in place, not one taken from the stream's frame.
            Assert.True(StartWorld.WaitFor(() => !player.enabled));
            Assert.Same(pond, logo.sprite);
        }

        [Fact]
        public void APupilWithoutAnAccountWhoPausedBeforeAnsweringIsReportedAfterAnswering()
        {
            // The internet check and the report run in the background, as in the game.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // This test uses the Cards build rather than CardsMaster, which is the pupil side of
            // the program.
            world.Singletons(BuildConfig.Cards);
            LoadingWindow();
            Build<FileExplorerManager>("Files");
            // The played lesson's content is the one saved on the server, so it carries a server
            // id.
            var lesson = Stored("Cats", false).content;
            // The decks screen lists the lessons played, one slot a lesson; its scene-bound Awake is not needed (the screen stays inactive).
            var screen = new GameObject("Cards screen");
            screen.SetActive(false);
            var slot = new GameObject("Lesson slot").AddComponent<DataBinded>();
            PreloaderScene.Set(slot, "window", new GameObject("Lesson slot window"));
            // The decks screen object stays inactive and both views are parented under it.
            // CardsViewBase.Instance is set to the decks controller so the player can find it.
            typeof(CardsViewBase).GetProperty(nameof(CardsViewBase.Instance)).SetValue(null, Wired<ThemeViewController>("Decks", screen.transform,
                ("lessonsInDecksView", Wired<LessonsInDecksView>("Lessons played", screen.transform, ("viewElements", new List<DataBinded> { slot })))));
            // Cleared before the pupil player is wired, so the new player is the one in use.
            typeof(LessonPlayerController).GetProperty(nameof(LessonPlayerController.Instance)).SetValue(null, null);
            var player = Wired<PupilLessonPlayerController>("Pupil player", null, 1, ("lessonHistory", Build<LessonHistory>("History")));
            // The lesson is set to play with no elements passed yet, starting at element 0.
            player.SetPlayingLesson(lesson);
            player.SetUpPassedElements(lesson, null);
            player.SetCurrentLessonElement(0);

            // The application is paused before the answer, and thirty frames run while it stays
            // paused.
            Application.SimulatePause(true);
            EngineLoop.Run(30);
            // The pupil then answers the current element with "cat" and pauses again. The report
            // to /game/lessons/students/save has to follow the answer.
            player.PassedQuestPracticeElement(new LessonPlayerController.CompleteElementData(true, new[] { "cat" }));
            Application.SimulatePause(true);

            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Any(request => request.Path == "/game/lessons/students/save")));
        }

        [Fact]
        public void APupilsResultsAreShownToTheTeacherByLesson()
        {
            world.Singletons(BuildConfig.CardsMaster);
            var lesson = Stored("Cats", false);
            // The pupil and its result are sent over HTTP as the pupil's program would send them,
            // with one answer for the fact element "cat".
            long pupil = (long)Send("POST", "/game/students", new CreatePupilRequest("Anna", "", ""))["data"]["id"];
            var answers = new List<LessonPlayerController.PassedElementData> { new LessonPlayerController.PassedElementData("Fact", "cat") };
            Send("PUT", "/game/lessons/students", new ReportLessonRequest(pupil, lesson.id, false, answers));
            // Both static classes-manager references are cleared before the teacher's manager is
            // built.
            typeof(ClassesManager).GetProperty(nameof(ClassesManager.Instance)).SetValue(null, null);
            typeof(ClassesManagerWithoutScheduleAndResults).GetProperty(nameof(ClassesManagerWithoutScheduleAndResults.ClassesManager)).SetValue(null, null);
            var results = View<ClassesView>("Lesson results");
            var teacher = Build<ClassesManager>("Classes", ("managerMainCanvas", new GameObject("Canvas").AddComponent<Canvas>()),
                ("managerMainBackSprite", new GameObject("Back").AddComponent<SpriteRenderer>()), ("scheduleView", View<ClassesView>("Schedule")),
                ("lessonResultsView", results), ("lessonResultsPupilLabel", new GameObject("Label").AddComponent<Text>()));

            // Asks for the lesson's results by id and label, and they land in the results view.
            teacher.GetLessonResults(lesson.id, "Cats");

            // While DataElements is still null, the null-conditional yields null and the lifted
            // comparison with zero is false, so the wait keeps polling.
            Assert.True(StartWorld.WaitFor(() => results.DataElements?.Count > 0));
            // One pupil with one result is expected, showing the pupil's and the lesson's names
            // and the single element answered.
            var shown = (PupilWithOneResultData)results.DataElements.Single();
            Assert.Equal((pupil, lesson.id, "Anna", "Cats"), (shown.student, shown.lesson, shown.pupilName, shown.lessonName));
            Assert.Equal("cat", shown.result.elementResults.Single().ID);
        }

        [Fact]
        public void ATeacherAddedToTheSchoolIsListed()
        {
            world.Singletons(BuildConfig.CardsMaster);
            Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", new GameObject("RedMessage")),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            Build<ConnectionStatus>("Connection");
            // The list view's holder is a ScrollRect with a content RectTransform. The row object
            // carries a DataBinded and is handed to the list as teacherView.
            var holder = new GameObject("Holder").AddComponent<ScrollRect>();
            holder.content = new GameObject("Content").AddComponent<RectTransform>();
            var row = new GameObject("Row");
            row.AddComponent<DataBinded>();
            var list = Build<TeachersListView>("Teachers list", ("viewElements", new List<DataBinded>()), ("teacherView", row), ("holder", holder),
                ("viewport", new GameObject("Viewport")));
            var teachers = Build<TeachersController>("Teachers", ("teachers", list), ("noInternetImage", new GameObject("No internet")),
                ("regWindowButton", new GameObject("Reg").AddComponent<Button>()), ("authWindowButton", new GameObject("Auth").AddComponent<Button>()));
            bool added = false;

            // The request is built from JSON with JsonUtility, with isNew set in it.
            teachers.AddTeacher(JsonUtility.FromJson<AddTeacherRequest>("{\"username\":\"olga@school.test\",\"password\":\"x\",\"name\":\"Olga\",\"isNew\":true}"),
                () => added = true);
            Assert.True(StartWorld.WaitFor(() => added));
            // The list is read after AfterTeacherLoggedOut. The test waits for it to hold the one
            // added teacher, whom GetTeacherName then finds by email.
            teachers.AfterTeacherLoggedOut();

            Assert.True(StartWorld.WaitFor(() => teachers.Teachers.Count == 1));
            Assert.Equal(("olga@school.test", "Olga"), (teachers.Teachers[0].Email, teachers.Teachers[0].Name));
            Assert.Equal("Olga", teachers.GetTeacherName("olga@school.test"));
        }

        [Fact]
        public void TheSchoolsDataIsSentBackUnderTheSchoolsOwnLogin()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons(BuildConfig.CardsMaster);
            var red = new GameObject("RedMessage");
            new GameObject("Text").AddComponent<Text>().transform.SetParent(red.transform);
            var green = new GameObject("GreenMessage");
            new GameObject("Text").AddComponent<Text>().transform.SetParent(green.transform);
            Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", red),
                ("greenMessage", green), ("transpatent", new GameObject("Transparent")));
            Build<ConnectionStatus>("Connection");
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            // Cleared before the speech cache is built, so the new one takes its place.
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            Build<SpeechCashe>("Speech", ("source", new GameObject("Speech source").AddComponent<AudioSource>()));
            // As the school's program sent it: its login differs from its name.
            Send("PUT", "/game/school/my", new { username = "school12@school.test", name = "School 12", city = "Riga", master = true });
            // Cleared before the school data window is wired, so the new one is the one shown.
            typeof(SchoolDataController).GetProperty(nameof(SchoolDataController.Instance)).SetValue(null, null);
            var schoolData = Wired<SchoolDataController>("School data", null, ("dataFields", new List<SchoolDataField>()));
            // The window is opened once its start has run.
            EngineLoop.Run(1);
            schoolData.Show();
            // Show loads the school's data, and the send waits until it has arrived.
            Assert.True(StartWorld.WaitFor(() => schoolData.SchoolData != null));

            schoolData.SendSchoolData();

            // Two PUTs to /game/school/my are expected: the direct one above and the one
            // SendSchoolData makes.
            Assert.True(StartWorld.WaitFor(() => world.Server.Requests.Count(request => request.Method == "PUT" && request.Path == "/game/school/my") == 2));
            // The empty string body is sent as is. The kept data must still hold the school's
            // login as username, apart from its name.
            var kept = Send("GET", "/game/school/my", "")["data"];
            Assert.Equal(("school12@school.test", "School 12"), ((string)kept["username"], (string)kept["name"]));
        }
    }
}
