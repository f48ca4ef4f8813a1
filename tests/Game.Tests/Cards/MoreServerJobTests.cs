/*
 * Tests school-edition jobs against the local game server that StartWorld hosts. Each test first
 * seeds the server over HttpClient as another program would, then drives the game components. It
 * waits on their callbacks with WaitFor and checks what the server or the disk now holds. The jobs
 * covered are school and teacher search, fetching a lesson's own voice, fetching and deleting a
 * voice on another device, and uploading a pupil's recorded voice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Game.Tests.Start;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// More of the school edition's jobs that the game server stand-in on 127.0.0.1 answers from what it keeps.
    /// </summary>
    [Collection("Cards")]
    public class MoreServerJobTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own world and server, and Dispose tears them down.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        [Fact]
        public void APupilsSchoolAndTeacherAreFoundByTheirNames()
        {
            world.Singletons(BuildConfig.CardsMaster);
            using (var client = new HttpClient())
            {
                // As the school's and the teacher's programs sent them.
                client.PutAsync(world.Server.BaseUrl + "/game/school/my",
                    new StringContent(JsonConvert.SerializeObject(new { name = "School 12", city = "Riga" }), Encoding.UTF8, "application/json")).Wait();
                client.PostAsync(world.Server.BaseUrl + "/game/students",
                    new StringContent(JsonConvert.SerializeObject(new CreatePupilRequest("Anna", "Olga Petrova", "School 5")), Encoding.UTF8, "application/json")).Wait();
            }
            // Build makes the component with the given private fields already set.
            var manager = Build<PupilManagerBase>("Pupils");
            var schools = Build<PupilRegInfoView>("Schools", ("viewElements", new List<DataBinded>()), ("window", new GameObject("Schools window")));
            var teachers = Build<PupilRegInfoView>("Teachers", ("viewElements", new List<DataBinded>()), ("window", new GameObject("Teachers window")));
            var school = new GameObject("School").AddComponent<InputField>();
            var city = new GameObject("City").AddComponent<InputField>();
            var teacher = new GameObject("Teacher").AddComponent<InputField>();
            (school.text, city.text, teacher.text) = ("school", "riga", "olga");
            bool inCity = false, anyCity = false, named = false;

            // With the city set, only School 12 in Riga matches.
            manager.SearchSchools(school.text, city.text, schools, school, city, () => inCity = true);
            Assert.True(WaitFor(() => inCity));
            var foundInCity = schools.CurrentInfos;
            // With no city, both schools match, and they come back sorted by name.
            city.text = "";
            manager.SearchSchools(school.text, city.text, schools, school, city, () => anyCity = true);
            // The school search and the teacher search run at the same time, and the next wait
            // covers both callbacks.
            manager.SearchTeachers(teacher.text, teachers, teacher, () => named = true);

            Assert.True(WaitFor(() => anyCity && named));
            Assert.Equal(new[] { "School 12" }, foundInCity);
            Assert.Equal(new[] { "School 12", "School 5" }, schools.CurrentInfos);
            Assert.Equal(new[] { "Olga Petrova" }, teachers.CurrentInfos);
        }

        [Fact]
        public void ALessonsOwnVoiceIsFetchedToPlayIt()
        {
            world.Singletons(BuildConfig.CardsMaster);
            Build<ValidationBrokenFiles>("ValidationBrokenFiles");
            // The static Instance left by an earlier test is cleared before a new loader is built.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            var sounds = Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            var voice = new byte[] { 0xFF, 0xFB, 0x90, 0x44, 0, 0, 0, 0 };
            using (var client = new HttpClient())
            {
                // As the teacher's program sent it: the recorded voice to its upload link.
                var asked = client.PutAsync(world.Server.BaseUrl + "/game/lessons/sounds",
                    new StringContent("{\"value\":\"hello.mp3\"}", Encoding.UTF8, "application/json")).Result;
                client.PutAsync((string)Newtonsoft.Json.Linq.JObject.Parse(asked.Content.ReadAsStringAsync().Result)["uploadUrl"], new ByteArrayContent(voice)).Wait();
            }
            var lesson = CardsAppLessonData.CreateNewLesson();
            // The fact request names hello.mp3 as its own sound, which the fetch has to download.
            lesson.AddElementToLesson(new SerializablePicturesData("hello", CardsAppLessonData.FACT_REQUEST, "Hello", new List<string>(), null,
                new List<string> { "hello.mp3" }), -1, false);
            bool fetched = false;

            CardsAppLessonsController.GetCustomSpeeches(1, lesson, () => fetched = true);

            Assert.True(WaitFor(() => fetched));
            // Once fetched, no sound of the lesson is missing from disk.
            Assert.Empty(lesson.GetCustomSoundNotFoundOnHDD());
            Assert.Equal(voice, System.IO.File.ReadAllBytes(sounds.GetCustomVoiceOverPath("hello.mp3")));
        }

        [Fact]
        public void AnOwnVoiceIsFetchedOnAnotherDeviceAndDeleted()
        {
            world.Singletons(BuildConfig.CardsMaster);
            Build<ValidationBrokenFiles>("ValidationBrokenFiles");
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            var sounds = Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            var voice = new byte[] { 0xFF, 0xFB, 0x90, 0x44, 0, 0, 0, 0 };
            using var client = new HttpClient();
            // As the teacher's program sent it on another device: the recorded voice to its upload link.
            var asked = client.PutAsync(world.Server.BaseUrl + "/game/lessons/sounds",
                new StringContent("{\"value\":\"hello.mp3\"}", Encoding.UTF8, "application/json")).Result;
            client.PutAsync((string)Newtonsoft.Json.Linq.JObject.Parse(asked.Content.ReadAsStringAsync().Result)["uploadUrl"], new ByteArrayContent(voice)).Wait();
            bool fetched = false, deleted = false;
            // fetched becomes true only when a download succeeds and none are left.
            sounds.CustomSpeechDownloaded += (id, loaded, left) => fetched = loaded && left == 0;

            sounds.GetMyCustomSpeeches();
            Assert.True(WaitFor(() => fetched));
            Assert.Equal(voice, System.IO.File.ReadAllBytes(sounds.GetCustomVoiceOverPath("hello.mp3")));
            // Deleting removes the file on disk and also the server's copy, which the list below
            // shows.
            sounds.DeleteCustomClip("hello.mp3", () => deleted = true, null);

            Assert.True(WaitFor(() => deleted));
            Assert.False(System.IO.File.Exists(sounds.GetCustomVoiceOverPath("hello.mp3")));
            Assert.Equal("{\"items\":[]}", client.GetStringAsync(world.Server.BaseUrl + "/game/res/custom/audio/english").Result);
        }

        [Fact]
        public void APupilsRecordedVoiceIsSentToItsUploadLink()
        {
            world.Singletons(BuildConfig.CardsMaster);
            Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", new GameObject("RedMessage")),
                ("greenMessage", new GameObject("GreenMessage")), ("transpatent", new GameObject("Transparent")));
            // As in the other tests, the static Instance is cleared so the manager built next is a
            // fresh one.
            typeof(PupilSlideManager).GetProperty(nameof(PupilSlideManager.Instance)).SetValue(null, null);
            var slides = Build<PupilSlideManager>("Pupil slides", ("blockedWindow", new GameObject("Blocked")), ("warningCreateVoice", new GameObject("Warning")), ("slideEditorWarningCreateVoice", new GameObject("Slide warning")),
                ("loadingGUI", Build<UpLoadingFileProgressGUI>("Uploading", ("bigLoadingBar", new GameObject("Bar").AddComponent<Slider>()),
                    ("progressInfo", new GameObject("Progress").AddComponent<Text>()))));
            var voice = new byte[] { 0xFF, 0xFB, 0x90, 0x44, 0, 0, 0, 0 };
            string saved = null;

            // The pupil's file path, the recorded bytes and the endpoint are passed, and the
            // callback gets the saved name.
            slides.UpLoadMicroVoice("/home/pupil/Answer.MP3", voice, "/game/sound/student", name => saved = name);

            Assert.True(WaitFor(() => saved != null));
            // Exactly one PUT is expected to the server's upload path, and its path is used to
            // read the bytes back.
            var upload = world.Server.Requests.Single(request => request.Method == "PUT" && request.Path.StartsWith(GameServer.GameServerStandIn.UPLOADS));
            using var client = new HttpClient();
            // The saved name drops the directory and lower-cases the extension.
            Assert.Equal("Answer.mp3", saved);
            Assert.Equal(voice, client.GetByteArrayAsync(world.Server.BaseUrl + upload.Path).Result);
        }
    }
}
