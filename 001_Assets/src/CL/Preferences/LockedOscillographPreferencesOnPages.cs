/*
 * Holds oscillograph preferences for each page of the focused study, keyed by sensor id, and
 * applies them when pages change. A block id is mapped to a page through the focused study. The
 * preference is inserted into that page's list or replaces the entry with the same Id. Once
 * OnEnterStudy runs, each page change sends every preference on the new page to its SDK sensor
 * through OscillographConfigWindow. The dictionary is saved and loaded as JSON, and OnLeaveCanvas
 * unsubscribes and clears it.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using GarvoTro;
using Newtonsoft.Json;
using UnityEngine;

namespace CL.Preferences
{
    public class LockedOscillographPreferencesOnPages : MonoBehaviour
    {
        public static LockedOscillographPreferencesOnPages Instance { get; private set; }

        /// <summary>
        /// Maps a page number to its oscillograph preferences, with at most one per Id within a
        /// page.
        /// </summary>
        private Dictionary<int, List<OscillographSensorPreferenceOnPage>> oscillographPreferencesByPages =
            new Dictionary<int, List<OscillographSensorPreferenceOnPage>>();

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        /// <summary>
        /// Ignored when no study is in focus. Storing does not touch the sensor, which is
        /// configured on the next page change.
        /// </summary>
        public void FindPageByIdAndUpdateOscillographPreference(int blockId, OscillographSensorPreferenceOnPage preferenceOnPage)
        {
            var (hasPage, page) = TryGetPageByBlockId(blockId);
            if (hasPage)
            {
                TryAddOrChangeOscillographPreferenceByPage(page, preferenceOnPage);
            }
        }

        private void TryAddOrChangeOscillographPreferenceByPage(int page,
            OscillographSensorPreferenceOnPage preferenceOnPage)
        {
            // A new page starts with a list holding the preference. The lookup below then finds it
            // and overwrites it with itself before returning, so it is never added twice.
            if (!oscillographPreferencesByPages.ContainsKey(page))
            {
                oscillographPreferencesByPages.Add(page, new List<OscillographSensorPreferenceOnPage> {preferenceOnPage});
            }

            var indexOfAlreadyExisting = oscillographPreferencesByPages[page]
                .FindIndex(preference => preference.Id == preferenceOnPage.Id);

            if (indexOfAlreadyExisting > -1)
            {
                oscillographPreferencesByPages[page][indexOfAlreadyExisting] = preferenceOnPage;
                return;
            }

            oscillographPreferencesByPages[page].Add(preferenceOnPage);
        }
        
        /// <summary>
        /// In play mode only the page now shown can yield a preference; any other page is logged
        /// and gives (false, null). Outside play mode every stored page is searched.
        /// </summary>
        private (bool, OscillographSensorPreferenceOnPage) FindPageByIdAndTryGetOscillographPreference(int blockId,
            string sensorId)
        {
            var (hasPage, page) = TryGetPageByBlockId(blockId);
            if (hasPage)
            {
                if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
                {
                    if (CanvasCL.Instance.CurrentPageNumber == page)
                    {
                        return TryGetOscillographPreferenceByPageAndId(page, sensorId);
                    }

                    Debug.Log("Попытались обновить оцифровку на еще не открытой странице");
                }
                else
                {
                    return TryGetOscillographPreferenceByPageAndId(page, sensorId);
                }
            }

            return (false, null);
        }

        private void TryGetSensorSDKAndSetOscillographParameters(string sensorId, OscillographSensorPreferenceOnPage preference)
        {
            if (!TryGetSdkSensor(sensorId, out var sdkSensor))
            {
                return;
            }

            SetOscillographParameters(preference, sdkSensor);
        }

        /// <summary>
        /// Unlike SetSensorParameters in the digitization class, this makes no comparison with the
        /// sensor's current state: the preference is handed over and launched on every call.
        /// </summary>
        private void SetOscillographParameters(OscillographSensorPreferenceOnPage preference, SDKSensor sensorSDK)
        {
            OscillographConfigWindow.SetParametersFromPreferencesAndLaunch(sensorSDK, preference);
        }

        private (bool, OscillographSensorPreferenceOnPage) TryGetOscillographPreferenceByPageAndId(int page,
            string sensorId)
        {
            if (oscillographPreferencesByPages.ContainsKey(page))
            {
                var indexOfAlreadyExisting = oscillographPreferencesByPages[page]
                    .FindIndex(preference => preference.Id == sensorId);
                if (indexOfAlreadyExisting > -1)
                {
                    return (true, oscillographPreferencesByPages[page][indexOfAlreadyExisting]);
                }
            }

            return (false, null);
        }

        private (bool, List<OscillographSensorPreferenceOnPage>) TryGetOscillographPreferencesByPage(int page)
        {
            if (oscillographPreferencesByPages.ContainsKey(page))
            {
                return (true, oscillographPreferencesByPages[page]);
            }

            return (false, null);
        }

        /// <summary>
        /// Applies the current page first and then subscribes to page changes. Repeated calls
        /// without OnLeaveCanvas add extra subscriptions.
        /// </summary>
        public void OnEnterStudy()
        {
            OnPageChanged();
            CanvasCL.Instance.OnPageChanged += OnPageChanged;
        }

        public void OnLeaveCanvas()
        {
            CanvasCL.Instance.OnPageChanged -= OnPageChanged;
            oscillographPreferencesByPages = new Dictionary<int, List<OscillographSensorPreferenceOnPage>>();
        }

        /// <summary>
        /// Reads the page number at the time of the event and applies each stored preference in
        /// list order. Sensors that are unknown or are not SDKSensor are skipped.
        /// </summary>
        private void OnPageChanged()
        {
            var page = CanvasCL.Instance.CurrentPageNumber;
            var (hasPreferencesOnPage, preferencesOnPage) = TryGetOscillographPreferencesByPage(page);
            if (hasPreferencesOnPage)
            {
                foreach (var preference in preferencesOnPage)
                {
                    TryGetSensorSDKAndSetOscillographParameters(preference.Id, preference);
                }
            }
        }

        /// <summary>
        /// Reports success whenever a study is in focus and passes on the page the study returns
        /// for the block. It returns (false, -1) only when nothing is focused.
        /// </summary>
        private (bool, int) TryGetPageByBlockId(int blockId)
        {
            var (hasStudyOnFocus, studyOnFocus) = CanvasCL.Instance.CurrentStudy;
            if (hasStudyOnFocus)
            {
                var (_, page) = studyOnFocus.TryGetPageByBlockId(blockId);
                return (true, page);
            }

            return (false, -1);
        }

        /// <summary>
        /// Returns false both for an unknown id and for a sensor of another type; the out value is
        /// null in both cases.
        /// </summary>
        private bool TryGetSdkSensor(string sensorId, out SDKSensor sensorSDK)
        {
            if (SensorsController.Instance.TryGetSensor(sensorId, out var sensor))
            {
                if (!(sensor is GarvoTro.SDKSensor))
                {
                    sensorSDK = null;
                    return false;
                }

                sensorSDK = sensor as GarvoTro.SDKSensor;
                return true;
            }

            sensorSDK = null;
            return false;
        }

        /// <summary>
        /// Serializes the page dictionary, with the int keys becoming JSON property names. Any
        /// exception is logged and gives (false, null).
        /// </summary>
        public (bool, string) TryPrepareOscillographDataForSaving()
        {
            try
            {
                var oscillographDataJson =
                    JsonConvert.SerializeObject(oscillographPreferencesByPages);
                return (true, oscillographDataJson);
            }
            catch (Exception)
            {
                Debug.LogError("Сериализация предпочтений осциллографа потерпела неудачу");
            }

            return (false, null);
        }

        /// <summary>
        /// On failure the old dictionary stays; JSON "null" or empty data leaves an empty dictionary.
        /// </summary>
        public bool TryLoadOscillographPreferencesData(string data)
        {
            try
            {
                oscillographPreferencesByPages =
                    JsonConvert.DeserializeObject<Dictionary<int, List<OscillographSensorPreferenceOnPage>>>(data)
                    ?? new Dictionary<int, List<OscillographSensorPreferenceOnPage>>();
                return true;
            }
            catch (Exception)
            {
                Debug.LogError("Десериализация предпочтений осциллографа потерпела неудачу");
            }

            return false;
        }
    }
}
