/*
 * Turns a finished lesson setup into a generated lesson and shows it. Awake takes the serialized
 * window reference as IEditorLessonWindow and listens for its finish event. The handler clears the
 * microphone helper, picks a generator from the requested GeneratedType and starts it. When the
 * generator reports completion, the input and output are written to disk before the editor window
 * is hidden and the new lesson is opened.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.IO;

namespace CardsApp.Lesson.Editor
{
    public class EditorLessonManager : MonoBehaviour
    {
        [SerializeField, Interface(typeof(IEditorLessonWindow))] private UnityEngine.Object editorLessonWindowReference = default;
        [SerializeField] private MicrophoneRecordHelper microphoneRecordHelper = default;

        private const string PRESET_SAVED_PATH = "/lesson preset";

        private IEditorLessonWindow editorLessonWindow;

        private void Awake()
        {
            // The cast yields null if the assigned object does not implement the interface; the
            // next line needs it to.
            editorLessonWindow = editorLessonWindowReference as IEditorLessonWindow;
            editorLessonWindow.OnFinishCreatLesson.AddListener(HandleCreateLesson);
        }

        private void HandleCreateLesson(DataForGenerateLesson lesson)
        {
            microphoneRecordHelper.Clear();

            // Any value other than the two listed falls back to the random-elements generator.
            GeneratorLesson generatorLesson = lesson.GeneratedType switch
            {
                GeneratedTypes.ElementsRandom => new GeneratorLessonRandomElements(),
                GeneratedTypes.FineTuningElements => new GeneratorLessonFineTuningElements(),
                _ => new GeneratorLessonRandomElements()
            };

            var data = new DataForGeneration()
            {
                Data = lesson,
                Mono = this,
                OnDone = (LessonResponseData data) =>
                {
                    SavePreSetOnHDD(lesson, data);

                    editorLessonWindow.Hide();
                    CardsAppLessonsController.Instance.CreateCurrentLesson(data);
                    CardsAppSchoolController.Instance.HidePreviousWindow();
                    CardsAppLessonsController.Instance.ShowCurrentLessonView();
                    // The player type enum is passed to the preview by its integer value.
                    CardsAppSchoolController.Instance.OnClickPlayerTypeInPreview((int)lesson.Type);
                },
                MicrophoneRecordHelper = microphoneRecordHelper
            };

            generatorLesson.Create(data);
        }

        /// <summary>
        /// Writes the request JSON, a blank line and then the response JSON to a text file under
        /// persistentDataPath.
        /// </summary>
        private void SavePreSetOnHDD(DataForGenerateLesson data, LessonResponseData lesson)
        {
            string inputData = JsonConvert.SerializeObject(data);
            string outputData = JsonConvert.SerializeObject(lesson);
            var fullData = inputData + Environment.NewLine + Environment.NewLine + outputData;

            // The name uses day.month.year hour.minute.second with dots, so file names have
            // one-second resolution. WriteAllText replaces any existing file of the same name.
            var date = DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss");
            var directory = Application.persistentDataPath + PRESET_SAVED_PATH;
            var fullPath = directory + "/" + date + ".txt";

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(fullPath, fullData);

            DebugExtension.LogWithAllocation($"EditorLessonManager generated lesson. Current preset data has been saved in path: {fullPath}");
        }
    }
}
