/*
 * Builds and sends a report for one student. It turns on the loading indicator, awaits the study
 * and its file lists from the canvas, starts uploads for the files that match the referenced
 * measurements, and then sends the serialized CloudReport with a PUT request. The success callback
 * and the error callback both turn the loading indicator off again. CloudReportRequest only holds
 * research, student, duration, offset and limit values.
 */
using Assets.Scripts.CL;
using CL.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class CloudReporter {
        private const string SEND_RESEARCH_URL = "/game/studies/students/report";
        private string sendReseachURL => SEND_RESEARCH_URL;

        public async Task CreateReport(long studentID) {
            LoadingProgress.isOn = true;

            Debug.Log("Gathering data, uploading files if needed");
            
            // Awaited first, because the study and every list used below come from it.
            var (study, filesForReport) = await CanvasCL.Instance.GetDataForReport();

            var referencedMeasurements = new List<string>();
            // A path is kept if it contains any measurement ID as a substring; for example,
            // ".../7/abc.db" is kept when "abc" is in Measurements. Each path is added at most
            // once.
            foreach (var path in filesForReport.FilePaths) {
                if (filesForReport.Measurements.Any(measurement => path.Contains(measurement))) {
                    referencedMeasurements.Add(path);
                }
            }
            
            foreach (var measurementPath in referencedMeasurements) {
                // UploadMeasurementForReport is async void, so these uploads are only started
                // here; the report below can be sent before they finish.
                MeasurementsController.Instance.UploadMeasurementForReport(measurementPath, studentID, null);
            }

            // The report carries the measurement IDs, not the local paths, along with the canvas's
            // current study ID as the research.
            CloudReport report = new CloudReport(study, filesForReport.PictureIDs, filesForReport.AudioIDs, filesForReport.Measurements, studentID, CanvasCL.Instance.CurrentStudyID);
            Debug.Log("cloud report is ready to be sent");

            // The request runs on the thread pool, and the loading indicator stays on until one of
            // the two callbacks runs.
            Statistics.statistics.SendInThreadPool(
                new Statistics.ApiCall<BaseResponse>(sendReseachURL, Statistics.HttpMethod.PUT, JsonConvert.SerializeObject(report),
                    response => {
                        Debug.Log("Report sent successfully");
                        ConnectionStatus.Instance.ShowGreenMessage("ok");
                        LoadingProgress.isOn = false;
                    },
                    (responseObj, status) => {
                        LoadingProgress.isOn = false;
                        // A status other than ResponseCorrect means the server was not reached; otherwise the
                        // response carries error details.
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect) {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }

                        // The error details are turned into a label key, logged with the localized
                        // text and shown as a red message for 3.
                        Debug.LogError("Not loaded classes details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details), null, 3, true);
                    }
                )
            );
        }
    }

    /// <summary>
    /// Public fields, so Json.NET serializes them under these names.
    /// </summary>
    public class CloudReportRequest {
        public long research;
        public long student;
        public int daysDuration;
        public long offset;
        public int limit;

        public CloudReportRequest(long research, long student, int daysDuration, long offset, int limit) {
            this.research = research;
            this.student = student;
            this.daysDuration = daysDuration;
            this.offset = offset;
            this.limit = limit;
        }
    }
}
