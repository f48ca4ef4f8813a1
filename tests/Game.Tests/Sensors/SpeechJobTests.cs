/*
 * Tests voicing a typed speech in the teacher's task editor, end to end. It builds the singletons,
 * the loading window, master settings and the broken-file validator. The sound loader, speech
 * cache and editor are cleared and built again, and the editor gets its input fields and buttons.
 * Typing a text and recording it makes the server voice it and the file get saved. The play button
 * then becomes usable, and clicking it loads the clip into the audio source and plays it.
 */
using System;
using System.IO;
using Game.Tests.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Sensors
{
    /// <summary>
    /// A speech of the teacher's task editor: the text typed is voiced by the server, the voice
    /// downloaded and played.
    /// </summary>
    [Collection("Sensors")]
    public class SpeechJobTests : IDisposable
    {
        /// <summary>
        /// A new world for each test instance; Dispose tears it down after the test.
        /// </summary>
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        // The voice is an MP3 file, as the program asks for it (AudioType.MPEG).
        [Fact]
        public void ATypedSpeechIsVoicedByTheServerDownloadedAndPlayed()
        {
            world.Singletons();
            StartWorld.LoadingWindow();
            StartWorld.Build<MasterSettings>("MasterSettings", ("blockedWindow", new GameObject("Blocked")));
            StartWorld.Build<ValidationBrokenFiles>("ValidationBrokenFiles");
            // These singletons keep their first instance, so the one of an earlier test is cleared
            // before Build creates a new one.
            typeof(SoundResourceLoader).GetProperty(nameof(SoundResourceLoader.Instance)).SetValue(null, null);
            StartWorld.Build<SoundResourceLoader>("Sounds", ("dictionary", new TextAsset("{}")), ("sounds", new TextAsset("")));
            typeof(SpeechCashe).GetProperty(nameof(SpeechCashe.speechCashe)).SetValue(null, null);
            var source = new GameObject("Source").AddComponent<AudioSource>();
            StartWorld.Build<SpeechCashe>("Speech", ("source", source));
            typeof(TaskEditor).GetProperty(nameof(TaskEditor.Instance)).SetValue(null, null);
            var text = new GameObject("Text").AddComponent<InputField>();
            var id = new GameObject("Id").AddComponent<InputField>();
            var play = new GameObject("Play").AddComponent<Button>();
            var save = new GameObject("Save").AddComponent<Button>();
            var editor = StartWorld.Build<TaskEditor>("TaskEditor", ("inputText", text), ("inputTextId", id), ("playButton", play),
                ("recordButton", new GameObject("Record").AddComponent<Button>()), ("saveSpeechButton", save));
            // The play button starts unusable, so the wait below sees the editor enable it once
            // the voice is ready.
            play.interactable = false;
            // The click is wired by hand because the button has no scene wiring.
            play.onClick.AddListener(editor.PlayCustomSpeech);

            text.text = "Измерь температуру воды";
            editor.RecordCustomSpeech();

            Assert.True(StartWorld.WaitFor(() => play.interactable));
            Assert.True(save.interactable);
            // The test never fills the id field; the file path comes from what the field holds
            // after recording.
            Assert.True(File.Exists(SoundResourceLoader.Instance.GetCustomVoiceOverPath(id.text)));
            play.onClick.Invoke();
            Assert.True(StartWorld.WaitFor(() => source.clip != null));
            Assert.True(source.clip.length > 0);
            Assert.True(source.isPlaying);
        }
    }
}
