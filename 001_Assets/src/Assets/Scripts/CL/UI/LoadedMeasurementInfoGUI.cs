/*
 * Shows one loaded measurement as a button with a translated name and reports clicks to its data's
 * handler. SetData shows or hides the model and, when data is present, rebuilds the label and the
 * button listener. SetChosenState pushes the chosen state to every button updater, and the upload
 * methods send the measurement either for a chosen student or as the teacher.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using Assets.Scripts.CL.Database;
    using global::CL.UI;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class LoadedMeasurementInfoGUI : ClickableDataHolderGUI<LoadedMeasurementUIData>
    {
        [SerializeField]
        private TextMeshProUGUI sensorNameText;

        [SerializeField]
        private Button loadedSessionButton;

        [SerializeField]
        private List<ButtonUpdater> buttonUpdaters;

        private const string MEASUREMENT_UPLOADED_SUCCESSFULLY_LABEL = "newcl_label_1474";
        private const string UPLOAD_MEASUREMENT_LABEL = "newcl_label_1475";
        private const string MEASUREMENT_LABEL = "interface_label_1066";
        private const string CHANNEL_NO_LABEL = "newcl_label_1540";

        public override void OnClick()
        {
            // The async handler runs through MainThreadInvoker and receives this GUI as its
            // argument.
            MainThreadInvoker.InvokeAsyncSafe(async () =>
            {
                await data.OnLoadedMeasurementInfoGUI(this);
            });
        }

        public override void SetData(LoadedMeasurementUIData data)
        {
            base.SetData(data);

            if (data != null)
            {
                ShowModel(true);
                Init();
            }
            else
            {
                ShowModel(false);
            }

        }

        public void SetChosenState(bool state)
        {
            foreach (var buttonUpdater in buttonUpdaters)
            {
                buttonUpdater.UpdateButtonState(state);
            }
        }

        private void Init()
        {
            sensorNameText.text = ProcessedAndTranslatedSensorName();

            // Clearing first keeps reused entries from firing OnClick more than once.
            loadedSessionButton.onClick.RemoveAllListeners();
            loadedSessionButton.onClick.AddListener(OnClick);
        }

        private string ProcessedAndTranslatedSensorName()
        {
            // The identifier is decoded into a measurement number and sensor data; the third part
            // is unused.
            var (measurementNumber, sensorData, _) = DataRepository.DecodeMeasurementIdentifier(data.LoadedMeasurementInfoData.MeasurementIdentifier);
            string measurementTranslation = LanguageControl.languagecontrol.GetbyIndex(MEASUREMENT_LABEL);
            string sensorLabel = data.LoadedMeasurementInfoData.Metadata.SensorLabel;
            string chanelTranslation = LanguageControl.languagecontrol.GetbyIndex(CHANNEL_NO_LABEL);
            var sensorChannel = sensorData.Channel;
            // For example, the translations "Measurement" and "Ch", number 3, label "Temp" and
            // channel 2 give "Measurement 3. Temp - Ch2".
            return $"{measurementTranslation} {measurementNumber}. {sensorLabel} - {chanelTranslation}{sensorChannel}";
        }

        public void UploadThisMeasurement()
        {
            // Unauthorized users get a red message and no student picker.
            if (!Authorization.AuthorizationController.Instance.IsAuthorized)
            {
                LoadingProgress.instance.RedProgramMessageShow("interface_label_1194", null, 3, true);
                return;
            }

            // The picker calls UploadMeasurementFromStudent with the chosen student ID.
            StudentPanels.Instance.OpenChooseStudentPanel(UPLOAD_MEASUREMENT_LABEL, UploadMeasurementFromStudent);
        }

        private void UploadMeasurementFromStudent(long studentID)
        {
            MeasurementsController.Instance.UploadMeasurementAsSaved(data.LoadedMeasurementInfoData.Session, data.LoadedMeasurementInfoData.MeasurementIdentifier, studentID, () =>
            {
                LoadingProgress.instance.GreenProgramMessageShow(MEASUREMENT_UPLOADED_SUCCESSFULLY_LABEL, 1, true);
            });
        }

        public void UploadMeasurementAsTeacher()
        {
            // Passes -1 where the student path passes the chosen ID; both show the same green
            // message on completion.
            MeasurementsController.Instance.UploadMeasurementAsSaved(data.LoadedMeasurementInfoData.Session, data.LoadedMeasurementInfoData.MeasurementIdentifier, -1, () =>
            {
                LoadingProgress.instance.GreenProgramMessageShow(MEASUREMENT_UPLOADED_SUCCESSFULLY_LABEL, 1, true);
            });
        }

    }
}
