/*
 * Records a short microphone clip for a generated lesson and returns it as a micro speech.
 * StarRecord keeps the callback, starts the recorder, and starts a timer that stops it after
 * recordSeconds. When the recorder hands back the file through SaveRecordingFile, the bytes are
 * uploaded, and the callback gets the uploaded file name, or a default container on failure. Only
 * one callback is held, so recordings have to run one at a time.
 */
using TMPro;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public class MicrophoneRecordHelper : MonoBehaviour
    {
        [SerializeField] private float recordSeconds = 3f;
        [SerializeField] private MicrophoneRecorder recorder;
        [SerializeField] private TMP_Text title;
        /// <summary>
        /// Shown in the prompt and increased after each recording; Clear resets it to 1.
        /// </summary>
        private int recordNumber = 1;
        private const string TAG = "Сгенерирована";
        private System.Action<SpeechContainer> onDone;

        public void StarRecord(System.Action<SpeechContainer> success)
        {
            onDone = success;
            title.text = $"Записываем {recordSeconds} секунды тестовую озвучку с микрофона №{recordNumber}";
            // The handler is assigned before recording starts, so the finished file reaches this
            // instance.
            recorder.SaveRecordingFile = HandleCreatedMicroSpeech;
            recorder.StartRecordMicro();
            StartCoroutine(RecordTimer());
            recordNumber++;
        }

        public void Clear()
        {
            recordNumber = 1;
        }

        private System.Collections.IEnumerator RecordTimer()
        {
            float time = 0;
            // Adds the frame time every frame while time is at most recordSeconds, then stops the
            // recorder.
            yield return new CustomWaitForBoolean(() => time <= recordSeconds, () =>
            {
                recorder.StopRecordMicro();
            }, () =>
            {
                time += Time.deltaTime;
            });
        }

        private void HandleCreatedMicroSpeech(string id, byte[] data)
        {
            FactRequestManager.Instance.UpLoadMicroVoice(id, data, "/game/lessons/sounds", (fileName) =>
            {
                SpeechContainer speech = new SpeechContainer()
                {
                    MicroSpeech = fileName,
                    RoboSpeech = string.Empty,
                };
                // Tags the uploaded speech before passing it on.
                CustomMarkup.Instance.SetTag(fileName, TAG);
                onDone(speech);
            }, () =>
            {
                onDone(default);
            });
        }
    }
}
