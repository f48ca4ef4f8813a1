/*
 * Runs the CL lab's server jobs end to end against the local game server held by world.Server,
 * covering studies, pupils' reports, pictures, DLC studies, moderation and measurements. Each test
 * builds its scene from components and clears a singleton's static Instance by reflection before
 * creating a new one. It then pumps the engine with EngineLoop.Run and blocks on
 * StartWorld.WaitFor until a callback flag or task flips. Assertions read repository state, files
 * on disk, the server's recorded Requests, or answers fetched with a plain HttpClient. The class
 * shares the "CL" xUnit collection, so its tests never run in parallel with the others that touch
 * the same static singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using Game.Tests.Start;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.CL.ClJobTests;

namespace Game.Tests.CL
{
    /// <summary>
    /// The CL lab's studies and pupils' reports kept by the game server stand-in on 127.0.0.1.
    /// </summary>
    [Collection("CL")]
    public class ClServerJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// StartWorld, released by Dispose when the test ends.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        /// <summary>
        /// Called by xUnit after each test, whether it passed or failed, so the world's server and
        /// scene are torn down even when an assertion throws.
        /// </summary>
        public void Dispose() => world.Dispose();

        /// <summary>
        /// The lab with a new study on its canvas, the loading window, the connection status, the save
        /// window's controller (with the fields given) and the studies' repository.
        /// </summary>
        private (CanvasCL canvas, Study study, MainStudyRepository studies) StudyOnTheLab(params (string field, object value)[] saveWindow)
        {
            // Shared singletons come first, because the loading window, connection status and lab
            // canvas are created on top of them.
            world.Singletons();
            StartWorld.LoadingWindow();
            NewComponent<ConnectionStatus>();
            var canvas = NewLabCanvas();
            // An id of -1 is what these tests give a study that has never been on the server;
            // after UploadNewStudy the canvas reports a positive id for it.
            var study = new Study(-1, "Leaves", "A study of leaves", "", new List<BlockData>(),
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            // The study is put on the canvas so the repository calls that follow act on the
            // canvas's current study.
            canvas.SetStudyOnField(study);
            // Clears the Instance left by an earlier test, so the save controller built next is
            // the one the lab finds through the static property.
            typeof(SaveStudyController).GetProperty(nameof(SaveStudyController.Instance)).SetValue(null, null);
            // The update button and its label are always supplied, and the caller's extra (field,
            // value) pairs are appended after them through Concat.
            NewComponent<SaveStudyController>(new (string field, object value)[] { ("updateStudyButton", new GameObject("Update").AddComponent<Button>()),
                ("updateButtonLabel", new GameObject("Update label").AddComponent<TextMeshProUGUI>()) }.Concat(saveWindow).ToArray());
            // Resets the studies' repository singleton the same way before the returned repository
            // is created.
            typeof(MainStudyRepository).GetProperty(nameof(MainStudyRepository.Instance)).SetValue(null, null);
            return (canvas, study, NewComponent<MainStudyRepository>());
        }

        [Fact]
        public void AStudySavedTakesItsIdAndAPupilsReportOnItIsKept()
        {
            // The new study is already on the canvas, so the canvas's id can be read after the
            // upload.
            var (canvas, study, studies) = StudyOnTheLab();
            bool saved = false;

            // The upload is asynchronous; only its callback sets saved, which WaitFor then polls.
            studies.UploadNewStudy(study, () => saved = true);
            Assert.True(StartWorld.WaitFor(() => saved));
            // Read after the upload, when the canvas holds the id the server gave the study.
            long id = canvas.CurrentStudyID;
            // Sends a report for pupil 42 on the current study; the wait also requires the loading
            // indicator to be off, so the whole send has finished.
            var sending = new CloudReporter().CreateReport(42);
            Assert.True(StartWorld.WaitFor(() => sending.IsCompleted && !LoadingProgress.isOn));

            using var client = new HttpClient();
            // The reports are asked for with a PUT whose JSON body is a CloudReportRequest naming
            // the study id.
            var asked = new HttpRequestMessage(HttpMethod.Put, world.Server.BaseUrl + "/game/studies/students/reports")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new CloudReportRequest(id, 0, 1, 0, 100)), Encoding.UTF8, "application/json")
            };
            // HttpClient.Send is synchronous, so the answer is complete before it is parsed into
            // GetReportsResponse.
            var reports = new GetReportsResponse(JObject.Parse(client.Send(asked).Content.ReadAsStringAsync().Result));
            Assert.True(id > 0);
            // Single fails unless exactly one report came back; the tuple checks its pupil and
            // study together.
            Assert.Equal((42L, id), (reports.data.Single().student, reports.data.Single().research));
            // The report's result carries the study itself, so its label matches the uploaded
            // study's.
            Assert.Equal("Leaves", reports.data.Single().result.Label);
        }

        [Fact]
        public void AStudySavedLocallyAsNewThenRemovedLeavesItsPictureUnused()
        {
            // Only the repository is needed here; the canvas and its new study are discarded.
            var (_, _, studies) = StudyOnTheLab();
            // A study opened from the server, saved on the device as a new one.
            var study = new Study(57, "Roots", "A study of roots", "",
                new List<BlockData> { new BlockData(new List<string> { "root.png" }, "image", new LocationOnCanvas(1, 1, 0, 0), new HashSet<string>()) },
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            // Saving as new changes the study object's own id, so the RemoveStudy call below
            // already uses that new id.
            studies.SaveStudyLocally(study, true, null);

            studies.RemoveStudy(study.ID);

            // The local save as new left the object with a negative id, the form these tests give
            // studies not on the server.
            Assert.True(study.ID < 0);
            // The out parameter is discarded; only the boolean matters once the study is gone.
            Assert.False(studies.IsVisualFileUsedInStudies("root.png", out _));
        }

        [Fact]
        public void AStudyUploadedAsNewThenRemovedLeavesItsPictureUnused()
        {
            // The canvas is kept to read the id the upload assigns.
            var (canvas, _, studies) = StudyOnTheLab();
            // Same single-picture study as the local test, but with -1 so UploadNewStudy gives it
            // a server id.
            var study = new Study(-1, "Roots", "A study of roots", "",
                new List<BlockData> { new BlockData(new List<string> { "root.png" }, "image", new LocationOnCanvas(1, 1, 0, 0), new HashSet<string>()) },
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            bool saved = false, removed = false;
            // The upload has to finish before the removal, because the removal goes by the
            // canvas's current id.
            studies.UploadNewStudy(study, () => saved = true);
            Assert.True(StartWorld.WaitFor(() => saved));
            // Subscribed after the upload, so only the removal can set the flag.
            studies.OnStudyDeleted += () => removed = true;
            // A fresh DLC container with an empty controllers dictionary is in place while the
            // removal runs.
            typeof(ClDlcRepositoryContainer).GetProperty(nameof(ClDlcRepositoryContainer.Instance)).SetValue(null, null);
            NewComponent<ClDlcRepositoryContainer>().controllers = new Dictionary<string, DlcStudyRepository>();

            // Uses the id the upload put on the canvas, not the -1 the object was built with.
            studies.RemoveStudy(canvas.CurrentStudyID);

            // The removal completes asynchronously; OnStudyDeleted is the signal that it ended.
            Assert.True(StartWorld.WaitFor(() => removed));
            Assert.False(studies.IsVisualFileUsedInStudies("root.png", out _));
        }
        /// <summary>
        /// A pupil's picture sent by the lab's media manager to the server's upload link.
        /// </summary>
        private (PictureRepository pictures, string name) UploadedPicture(byte[] bytes, Action uploaded)
        {
            // Builds the components a custom picture upload goes through, then returns the
            // repository and the name the upload stored the picture under.
            world.Singletons();
            // The markup singleton is reset and rebuilt before the media manager that follows.
            typeof(CustomMarkup).GetProperty(nameof(CustomMarkup.Instance)).SetValue(null, null);
            NewComponent<CustomMarkup>();
            // The pictures repository starts from an empty JSON object as its text asset.
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            typeof(StudyMediaManager).GetProperty(nameof(StudyMediaManager.Instance)).SetValue(null, null);
            var media = NewComponent<StudyMediaManager>();
            // One engine frame lets the components just added run their startup before the media
            // manager is used.
            EngineLoop.Run(1);
            // The file path is only a name for the picture; the bytes are passed in directly, and
            // the task's result is the stored name.
            var sending = media.UploadCustomPicture("/home/pupil/leaf.png", bytes, uploaded);
            Assert.True(StartWorld.WaitFor(() => sending.IsCompleted));
            return (pictures, sending.Result);
        }

        [Fact]
        public void APictureForAStudyIsSentToTheUploadLinkAndServedBack()
        {
            // The content is an arbitrary short byte array; the test compares it byte for byte
            // after the round trip.
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            bool uploaded = false;

            // The uploaded callback is separate from the task, so the test waits for it as well.
            var (pictures, name) = UploadedPicture(bytes, () => uploaded = true);
            Assert.True(StartWorld.WaitFor(() => uploaded));

            // Single fails unless exactly one PUT went to the uploads path on the server.
            var upload = world.Server.Requests.Single(request => request.Method == "PUT" && request.Path.StartsWith(GameServer.GameServerStandIn.UPLOADS));
            using var client = new HttpClient();
            // The upload's path ends with the name the media manager returned, so that name is the
            // server-side file name.
            Assert.EndsWith("/" + name, upload.Path);
            // Downloading the same path from the server gives back the original bytes.
            Assert.Equal(bytes, client.GetByteArrayAsync(world.Server.BaseUrl + upload.Path).Result);
            // A local copy is also written where PathToCustomFile puts that name.
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(pictures.PathToCustomFile(name)));
        }

        [Fact]
        public void APictureUploadedIsListedByTheFileLibrary()
        {
            // The bytes and the callback don't matter here; only the stored name is compared.
            var (_, name) = UploadedPicture(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, () => { });
            // The file library's listing uses a sound loader, which is reset and given an empty
            // dictionary and sound list.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            NewComponent<SoundResourceLoader>(("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            // The list view is wired with an empty element list, one entry prefab model with no
            // typed views, and a setter that places elements under a parent.
            var files = StartWorld.Wired<FileLibraryClickableListView>("Files", null, ("viewElements", new List<FileListEntryGUI>()),
                ("model", StartWorld.Wired<FileListEntryGUI>("Entry", null, ("typedGuis", new List<FileListEntryTypedGUI>()))),
                ("viewElementsSetter", StartWorld.Wired<ViewElementsSetterUnderParent>("Setter", null)));
            var library = StartWorld.Wired<FileLibrary>("FileLibrary", null, ("fileList", files));
            // One frame lets the new views start before the library is shown.
            EngineLoop.Run(1);

            // Shown with no block, so the listing isn't tied to any study block.
            library.ShowFileLibraryByBlock(null);

            // The single listed element is the uploaded picture, typed as an image.
            Assert.Equal((name, FileListEntryType.Image), (files.DataElements.Single().fileID, files.DataElements.Single().type));
        }

        [Fact]
        public void AVideoEntryReusedWhileItsFrameIsTakenKeepsTheFrameOfItsNewVideo()
        {
            // A video entry of the file library, whose preview frame is taken through the
            // library's media player.
            world.Singletons();
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            // Clears the library's Instance so the entry finds the library wired on the next line.
            typeof(FileLibrary).GetProperty(nameof(FileLibrary.Instance)).SetValue(null, null);
            // The player is watched to know when a capture is under way and when it has ended.
            var player = StartWorld.Wired<FileLibrary>("FileLibrary", null).MediaPlayer;
            var entry = StartWorld.Wired<FileListEntryVideoGUI>("Entry", null, ("fileName", new GameObject("Name").AddComponent<TextMeshProUGUI>()));
            // The preview image is private, so it is read by reflection to compare sprites.
            var preview = (Unity.VectorGraphics.SVGImage)typeof(FileListEntryVideoGUI).GetField("previewImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(entry);
            EngineLoop.Run(1);
            // The custom files' folder may not exist yet in a fresh world, so it is created before
            // the two videos are written.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pictures.PathToCustomFile("pond.mp4")));
            // Each video is a one-byte file; only its name and presence on disk matter to the
            // entry.
            System.IO.File.WriteAllBytes(pictures.PathToCustomFile("pond.mp4"), new byte[] { 0 });
            System.IO.File.WriteAllBytes(pictures.PathToCustomFile("stream.mp4"), new byte[] { 0 });
            entry.Init(new FileListEntryData("pond.mp4", "", FileListEntryType.Video));
            // Init shows the entry's data, and AdditionalAsyncInit starts taking its preview
            // frame.
            entry.AdditionalAsyncInit();
            // The pond's first frame is kept, so the later sprite can be compared by reference.
            Assert.True(StartWorld.WaitFor(() => preview.sprite != null));
            var pond = preview.sprite;
            // The entry is reused for the stream, and the wait for isPrepared catches its capture
            // while it is still running.
            entry.Init(new FileListEntryData("stream.mp4", "", FileListEntryType.Video));
            entry.AdditionalAsyncInit();
            Assert.True(StartWorld.WaitFor(() => player.isPrepared));

            // The list shows the pond again in the entry before the stream's frame is taken.
            entry.Init(new FileListEntryData("pond.mp4", "", FileListEntryType.Video));
            // Reused for the pond again while the stream's capture is still running.
            entry.AdditionalAsyncInit();

            // The player is disabled once the capture in progress has ended.
            Assert.True(StartWorld.WaitFor(() => !player.enabled));
            // Assert.Same demands the very sprite from the pond's first capture, not a frame of
            // the stream.
            Assert.Same(pond, preview.sprite);
        }

        [Fact]
        public void ADlcStudySentToTheEditorIsEditedThenListedForTheModerator()
        {
            // The save window's content is passed in inactive, as a closed window.
            var closed = new GameObject("Save window");
            closed.SetActive(false);
            // The closed window is given to the save controller as its content field.
            var (canvas, study, studies) = StudyOnTheLab(("content", closed));
            typeof(TemporaryStudyRepository).GetProperty(nameof(TemporaryStudyRepository.Instance)).SetValue(null, null);
            // The temporary repository's GameObject is set active, and the next frame lets it
            // start.
            NewComponent<TemporaryStudyRepository>().gameObject.SetActive(true);
            EngineLoop.Run(1);
            bool sent = false, edited = false;
            StudyStatus? written = null, ready = null;
            List<StudyResponseData> editors = null, moderators = null;

            // Creates the study on the server under the DLC cl_plants and hands it to the editor;
            // the canvas then holds its new id.
            studies.CreateNewStudyAndSendToEditor(study, "cl_plants", () => sent = true);
            Assert.True(StartWorld.WaitFor(() => sent));
            long id = canvas.CurrentStudyID;
            // The status and the editor list are requested together, and WaitFor waits for both
            // answers.
            studies.GetStudyStatus(id, status => written = status, null);
            studies.GetEditorStudies(found => editors = found);
            Assert.True(StartWorld.WaitFor(() => written != null && editors != null));
            // The single study on the editor's list is sent back as an edit; the true flag leads
            // to the forPublish status checked below.
            studies.UpdateStudyAsEditor(editors.Single().GetStudyWithContentPriority(false), true, () => edited = true);
            Assert.True(StartWorld.WaitFor(() => edited));
            // The status is asked again after the edit, along with the first page of paid studies
            // listed for the moderator.
            studies.GetStudyStatus(id, status => ready = status, null);
            studies.GetInitialPaidStudies(0, found => moderators = found);

            Assert.True(StartWorld.WaitFor(() => ready != null && moderators != null));
            // The study moves from written to forPublish between the two status calls.
            Assert.Equal((StudyStatus.written, StudyStatus.forPublish), (written.Value, ready.Value));
            // The editor's list holds exactly this study under its DLC.
            Assert.Equal((id, "cl_plants"), (editors.Single().id, editors.Single().dlc));
            // The moderator's list holds exactly the same study.
            Assert.Equal(id, moderators.Single().id);
        }

        [Fact]
        public void AModeratorLeavingAStudyOpenedForModerationKeepsItsUpdate()
        {
            // The repository is kept to check, after leaving, that it holds the study.
            var (canvas, _, studies) = StudyOnTheLab();
            // The lab scene's repositories and the settings a saved study reads.
            foreach (var type in new[] { typeof(TemporaryStudyRepository), typeof(TagRepository), typeof(StudyTagsHolder), typeof(global::CL.Preferences.LockedDigitizationPreferencesOnPages),
                typeof(global::CL.Preferences.LockedOscillographPreferencesOnPages), typeof(global::CL.Preferences.LockedSoundPreferencesOnPages) })
            {
                type.GetProperty("Instance").SetValue(null, null);
                new GameObject(type.Name).AddComponent(type);
            }
            // One frame lets these components start before the save window is built.
            EngineLoop.Run(1);
            // The save window as its prefab holds it, never opened, sharing the study's name with the lab.
            var name = StartWorld.Wired<global::CL.UI.ActiveStudyNameController>("name", null, ("studyNameInputFields", new TMP_InputField[0]));
            // SetField writes the private field on the canvas, so the canvas and the save window
            // share the same name controller.
            SetField(canvas, "activeStudyNameController", name);
            // The tag list is wired with empty element lists and its free-tags list.
            var tags = StartWorld.Wired<StudyChosenTagList>("tags", null, ("viewElements", new List<ChosenStudyTagGUI>()),
                ("viewElementsSetter", StartWorld.Wired<ViewElementsSetterUnderParent>("setter", null)),
                ("freeTagsList", StartWorld.Wired<StudyTagList>("free tags", null, ("viewElements", new List<StudyTagGUI>()))));
            typeof(SaveStudyController).GetProperty(nameof(SaveStudyController.Instance)).SetValue(null, null);
            // A text label is created for each of the five label fields, then the shared name
            // controller and the tag list are appended.
            StartWorld.Wired<SaveStudyController>("save window", null, new[] { "updateButtonLabel", "studyTitle", "publishButtonLabel", "rejectButtonLabel", "currentDlcLabelModerator" }
                .Select(field => (field, (object)new GameObject(field).AddComponent<TextMeshProUGUI>()))
                .Concat(new (string, object)[] { ("activeStudyNameController", name), ("studyChosenTagList", tags) }).ToArray());
            // Roles is a private static property, so the moderator role stays set until it is
            // cleared.
            var roles = typeof(Authorization.OfflineLicenseController).GetProperty("Roles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            roles.SetValue(null, new HashSet<string> { "ROLE_MODERATOR" });
            // The finally block empties the roles again, so a failing assertion can't leave the
            // moderator role for later tests.
            try
            {
                // A moderator opens a study of the moderation list, then leaves it and answers "update" to the prompt.
                var study = new Study(57, "Roots", "A study of roots", "", new List<BlockData>(),
                    new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
                // The study is put in the temporary repository, as a study opened from the
                // moderation list.
                TemporaryStudyRepository.Instance.AddOrUpdateStudy(study, false, "");
                // Mode is static; setting it to content moderation edit mode is what puts the save
                // window on its moderator path.
                typeof(CanvasCL).GetProperty(nameof(CanvasCL.Mode)).SetValue(null, new EditMode(ModeIntention.Edit_ContentModeration));
                canvas.SetStudyOnField(study);
                bool left = false;

                // The callback runs once leaving is done, and only then is the main repository
                // checked.
                SaveStudyController.Instance.UpdateStudyFromPopUp(() => left = true);

                Assert.True(StartWorld.WaitFor(() => left));
                // The update reached the main repository under the study's own id.
                Assert.True(studies.ContainsStudy(57));
            }
            finally
            {
                roles.SetValue(null, new HashSet<string>());
            }
        }

        [Fact]
        public void APictureUploadedIsListedOnAnotherDeviceCopiedFromThePupilAndDeleted()
        {
            // Builds the full lab, repositories and media manager so a picture can be uploaded,
            // listed again, copied and deleted.
            world.Singletons();
            StartWorld.LoadingWindow();
            NewComponent<ConnectionStatus>();
            NewLabCanvas();
            typeof(MainStudyRepository).GetProperty(nameof(MainStudyRepository.Instance)).SetValue(null, null);
            NewComponent<MainStudyRepository>();
            typeof(CustomMarkup).GetProperty(nameof(CustomMarkup.Instance)).SetValue(null, null);
            NewComponent<CustomMarkup>();
            NewComponent<ValidationBrokenFiles>();
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            typeof(StudyMediaManager).GetProperty(nameof(StudyMediaManager.Instance)).SetValue(null, null);
            var media = NewComponent<StudyMediaManager>();
            EngineLoop.Run(1);
            // The content is arbitrary; it is compared after the download.
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var sending = media.UploadCustomPicture("/home/pupil/leaf.png", bytes, () => { });
            Assert.True(StartWorld.WaitFor(() => sending.IsCompleted));
            string name = sending.Result;
            // The local file is deleted, so GetMyCustomFiles has to download it again from the
            // server.
            System.IO.File.Delete(pictures.PathToCustomFile(name));
            bool downloaded = false, copied = false, deleted = false;
            // The handler sets the flag only for this picture's name and only when it loaded; the
            // third argument is ignored.
            pictures.CustomImageDownloaded += (picture, loaded, left) => downloaded = picture == name && loaded;

            // Lists this user's custom files on the server and downloads any that are missing
            // locally.
            pictures.GetMyCustomFiles();
            Assert.True(StartWorld.WaitFor(() => downloaded));
            // The downloaded file has the uploaded bytes.
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(pictures.PathToCustomFile(name)));
            // Copies the picture for pupil 42; the middle argument is passed as null.
            pictures.CopyStudentFiles(new CopyFilesRequest(42, new[] { name }), null, () => copied = true);
            Assert.True(StartWorld.WaitFor(() => copied));
            // Deleted as an image through the media manager; the callback marks the end of the
            // deletion.
            media.DeleteFile(name, FileListEntryType.Image, () => deleted = true);

            Assert.True(StartWorld.WaitFor(() => deleted));
            // The deletion removed the local file.
            Assert.False(System.IO.File.Exists(pictures.PathToCustomFile(name)));
            using var client = new HttpClient();
            // The server's list of this user's custom files is an empty JSON object afterwards.
            Assert.Equal("{}", client.GetStringAsync(world.Server.BaseUrl + PictureRepository.GET_MY_CUSTOM_FILES).Result);
        }

        [Fact]
        public void ADlcsPublishedStudyReachesTheDeviceWithItsPicture()
        {
            world.Singletons();
            // Built with -1 and one image block naming root.png, the picture the DLC download has
            // to bring.
            var study = new Study(-1, "Roots", "A study of roots", "",
                new List<BlockData> { new BlockData(new List<string> { "root.png" }, "image", new LocationOnCanvas(1, 1, 0, 0), new HashSet<string>()) },
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            // Arbitrary content, compared with the file saved under the DLC's folder.
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 4, 5, 6 };
            long id;
            using (var client = new HttpClient())
            {
                // As the author's and the moderator's programs sent them: the picture to its upload link, the study, its publication.
                var asked = client.PutAsync(world.Server.BaseUrl + "/game/lessons/files",
                    new StringContent("{\"value\":\"root.png\"}", Encoding.UTF8, "application/json")).Result;
                // The bytes go straight to that link before the study is saved.
                client.PutAsync((string)JObject.Parse(asked.Content.ReadAsStringAsync().Result)["uploadUrl"], new ByteArrayContent(bytes)).Wait();
                // Posted as a paid study of the DLC cl_plants, and its id is read from data.id of
                // the answer.
                var saved = client.PostAsync(world.Server.BaseUrl + "/game/study/paid", new StringContent(JsonConvert.SerializeObject(
                    new { content = study, personal = true, dlc = "cl_plants" }), Encoding.UTF8, "application/json")).Result;
                id = (long)JObject.Parse(saved.Content.ReadAsStringAsync().Result)["data"]["id"];
                // The publish request for that id, with an empty reject reason and no tags.
                client.PutAsync(world.Server.BaseUrl + "/game/study/publish", new StringContent(JsonConvert.SerializeObject(
                    new NCLPublishRequest(id, false, true, RejectReason.Empty(), new HashSet<string>())), Encoding.UTF8, "application/json")).Wait();
            }
            // The content version controller is given an empty list of persistables.
            NewComponent<ContentVersionController>(("persistablesDependentContentVersion", new List<Persistable>()));
            NewComponent<ValidationBrokenFiles>();
            NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            // The same content checker is shared by the DLC repository and the container.
            var checker = NewComponent<StudyContentChecker>();
            // The DLC repository for cl_plants starts from an empty JSON array of studies.
            var plants = NewComponent<DlcStudyRepository>(("id", "cl_plants"), ("_textAsset", new TextAsset("[]")), ("studyContentChecker", checker));
            // Loads the empty starting list before the download.
            plants.Load();
            typeof(ClDlcRepositoryContainer).GetProperty(nameof(ClDlcRepositoryContainer.Instance)).SetValue(null, null);
            // The container lists the cl_plants repository among its named persistables.
            var dlcs = NewComponent<ClDlcRepositoryContainer>(("studyContentChecker", checker), ("listNamedPersistables", new List<NamedPersistable> { plants }));

            // Downloads each listed DLC repository's published studies from the server.
            dlcs.DownloadControllers();

            // IsUpdated is the signal that the cl_plants repository finished its download.
            Assert.True(StartWorld.WaitFor(() => plants.IsUpdated));
            // The repository holds exactly the published study, with its server id and label.
            Assert.Equal((id, "Roots"), (plants.GetStudyList().Single().id, plants.GetStudyList().Single().GetStudyWithContentPriority(false).Label));
            // The picture is written under persistentDataPath, the DLC folder, then cl_plants and
            // the study id, joined with backslashes.
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(Application.persistentDataPath + DlcStudyRepository.DLC_PATH_WIN + "cl_plants\\" + id + "\\root.png"));
        }

        [Fact]
        public void AStudyOpenedFromTheServerBringsItsPicture()
        {
            world.Singletons();
            StartWorld.LoadingWindow();
            NewComponent<ConnectionStatus>();
            NewComponent<ValidationBrokenFiles>();
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            NewComponent<SoundResourceLoader>(("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            typeof(TemporaryStudyRepository).GetProperty(nameof(TemporaryStudyRepository.Instance)).SetValue(null, null);
            var opening = NewComponent<TemporaryStudyRepository>();
            EngineLoop.Run(1);
            // Arbitrary content; this test checks that a GET reached the link and that the
            // temporary image exists, not the bytes.
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            // A study whose one image block names leaf.png, the picture uploaded first.
            var study = new Study(-1, "Leaves", "A study of leaves", "",
                new List<BlockData> { new BlockData(new List<string> { "leaf.png" }, "image", new LocationOnCanvas(1, 1, 0, 0), new HashSet<string>()) },
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            long id;
            string link;
            using (var client = new HttpClient())
            {
                // As the author's program sent them: the picture to its upload link, then the study that shows it.
                var asked = client.PutAsync(world.Server.BaseUrl + "/game/lessons/files",
                    new StringContent("{\"value\":\"leaf.png\"}", Encoding.UTF8, "application/json")).Result;
                // The link is kept so the later assertion can find a GET on its path.
                link = (string)JObject.Parse(asked.Content.ReadAsStringAsync().Result)["uploadUrl"];
                client.PutAsync(link, new ByteArrayContent(bytes)).Wait();
                // Saved as a personal, non-paid study, and its id is read from data.id.
                var saved = client.PostAsync(world.Server.BaseUrl + "/game/study", new StringContent(JsonConvert.SerializeObject(
                    new { content = study, personal = true }), Encoding.UTF8, "application/json")).Result;
                id = (long)JObject.Parse(saved.Content.ReadAsStringAsync().Result)["data"]["id"];
            }
            Study shown = null;

            // Opens the study with its media; the failure callback is null here, and the found
            // study is handed to the last callback.
            opening.GetStudyWithMedia(id, true, null, found => shown = found);

            Assert.True(StartWorld.WaitFor(() => shown != null));
            // The shown study keeps its label and its block's picture name.
            Assert.Equal(("Leaves", "leaf.png"), (shown.Label, shown.BlocksData.Single().Data[0]));
            // A GET whose path is the end of the upload link shows the picture was fetched from
            // the server.
            Assert.Contains(world.Server.Requests, request => request.Method == "GET" && link.EndsWith(request.Path));
            // The picture is kept as a temporary image on disk.
            Assert.True(pictures.TempImageExistHdd("leaf.png"));
        }

        [Fact]
        public void AStudyWhosePictureIsGoneFromTheServerReportsTheFailure()
        {
            world.Singletons();
            StartWorld.LoadingWindow();
            NewComponent<ConnectionStatus>();
            NewComponent<ValidationBrokenFiles>();
            NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            NewComponent<SoundResourceLoader>(("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            typeof(TemporaryStudyRepository).GetProperty(nameof(TemporaryStudyRepository.Instance)).SetValue(null, null);
            var opening = NewComponent<TemporaryStudyRepository>();
            EngineLoop.Run(1);
            // No picture is ever uploaded for stem.png in this test.
            var study = new Study(-1, "Stems", "A study of stems", "",
                new List<BlockData> { new BlockData(new List<string> { "stem.png" }, "image", new LocationOnCanvas(1, 1, 0, 0), new HashSet<string>()) },
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
            long id;
            using (var client = new HttpClient())
            {
                // Saved as a personal study, and its id is read from data.id.
                var saved = client.PostAsync(world.Server.BaseUrl + "/game/study", new StringContent(JsonConvert.SerializeObject(
                    new { content = study, personal = true }), Encoding.UTF8, "application/json")).Result;
                id = (long)JObject.Parse(saved.Content.ReadAsStringAsync().Result)["data"]["id"];
                // As the server answers when the picture's file is gone from its upload link.
                string path = "/game/studies/content/" + id + "/" + LanguageControl.languagecontrol.Language.ToString().ToLower();
                // The server's own answer is fetched, so only its media list is changed.
                var answer = JObject.Parse(client.GetStringAsync(world.Server.BaseUrl + path).Result);
                // The draft's images now point stem.png at an uploads path that was never filled.
                answer["data"]["draft"]["media"]["images"] = new JArray(new JObject { ["key"] = "stem.png", ["value"] = world.Server.BaseUrl + GameServer.GameServerStandIn.UPLOADS + "1/stem.png" });
                // From here the server answers the content path with the changed JSON.
                world.Server.SetContent(path, answer.ToString());
            }
            bool failed = false;

            // Only the failure callback is watched; the found callback does nothing.
            opening.GetStudyWithMedia(id, true, () => failed = true, found => { });

            Assert.True(StartWorld.WaitFor(() => failed));
            // The loading indicator is off after the failure, so the failing path hides it as
            // well.
            Assert.False(LoadingProgress.isOn);
        }
    

        [Fact]
        public void AMeasurementSavedByTheTeacherIsSentZippedToTheUploadLink()
        {
            // Clears the current thread's synchronization context before the measurement jobs
            // start.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            world.Singletons();
            typeof(StudyMediaManager).GetProperty(nameof(StudyMediaManager.Instance)).SetValue(null, null);
            NewComponent<StudyMediaManager>();
            typeof(MeasurementsController).GetProperty(nameof(MeasurementsController.Instance)).SetValue(null, null);
            NewComponent<MeasurementsController>();
            // The data repository is added directly, not through NewComponent.
            var repository = new GameObject("database").AddComponent<Assets.Scripts.CL.Database.DataRepository>();
            EngineLoop.Run(1);
            // The measurement starts ten seconds, 10000 ms, before now.
            var start = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000;
            // The identifier is built from the first argument 0, the sensor and the start time.
            var measurement = Assets.Scripts.CL.Database.DataRepository.GetMeasurementIdentifier(0, new SensorDataForWidget("temperature-1", "T", 0, false), start);
            bool recorded = false, uploaded = false;
            // Two readings 100 ms apart, each time paired with the value in the same position of
            // the other queue; the callback marks the save as done.
            repository.ScheduleValuesSave(new MeasurementMetadata(measurement, "Temperature", "C", "Thermometer", -20, 120, 100, 0),
                new System.Collections.Concurrent.ConcurrentQueue<long>(new[] { start, start + 100 }),
                new System.Collections.Concurrent.ConcurrentQueue<float>(new[] { 20.5f, 21f }), () => recorded = true);
            Assert.True(StartWorld.WaitFor(() => recorded));

            // Uploads the saved measurement of the current session; the third argument is -1.
            MeasurementsController.Instance.UploadMeasurementAsSaved(repository.CurrentSessionID, measurement, -1, () => uploaded = true);

            Assert.True(StartWorld.WaitFor(() => uploaded));
            // Single fails unless exactly one PUT went to the uploads path.
            var upload = world.Server.Requests.Single(request => request.Method == "PUT" && request.Path.StartsWith(GameServer.GameServerStandIn.UPLOADS));
            // The uploaded file has the controller's zip extension.
            Assert.EndsWith(MeasurementsController.ZIP_EXTENSION, upload.Path);
            using var client = new HttpClient();
            // The uploaded bytes are read back from the server and opened as a zip archive in
            // memory.
            using var zip = Ionic.Zip.ZipFile.Read(new System.IO.MemoryStream(client.GetByteArrayAsync(world.Server.BaseUrl + upload.Path).Result));
            // The archive holds exactly one entry.
            Assert.Single(zip.Entries);
        }
    }
}
