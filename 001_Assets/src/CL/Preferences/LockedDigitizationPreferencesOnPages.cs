/*
 * Keeps, per page of the study in focus, a list of sensor sampling-frequency preferences and
 * pushes them to SDK sensors. A caller registers a preference by block id, which the focused study
 * maps to a page. The preference is then inserted into that page's list, or it replaces the entry
 * with the same sensor id. After OnEnterStudy, each page change applies the new page's
 * preferences, and TryUpdateDigitizationBySensorId applies a single one on demand. Applying writes
 * a "Freq" parameter only when the sensor's current frequency differs. The dictionary round-trips
 * through JSON, and OnLeaveCanvas unsubscribes and empties it.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using GarvoTro;
using static GarvoTro.SDKParams;
using Newtonsoft.Json;
using UnityEngine;

namespace CL.Preferences
{
    public class DefaultSensorPreferenceOnPage
    {
        public string Id { get; set; }
        public int DigitizationFrequency { get; set; }

        /// <summary>
        /// Parameter names match the property names, so Newtonsoft.Json can use this constructor
        /// when TryLoadDigitizationPreferencesData rebuilds entries. The class has no parameterless
        /// constructor.
        /// </summary>
        public DefaultSensorPreferenceOnPage(string id, int digitizationFrequency)
        {
            Id = id;
            DigitizationFrequency = digitizationFrequency;
        }

        public void UpdateFrequency(int newFrequency)
        {
            DigitizationFrequency = newFrequency;
        }
    }

    public class LockedDigitizationPreferencesOnPages : MonoBehaviour
    {
        public static LockedDigitizationPreferencesOnPages Instance { get; private set; }

        /// <summary>
        /// Maps a page number to its preferences, with at most one entry per sensor id within a
        /// page, as kept by TryAddOrChangeSensorPreferenceByPage. The whole dictionary is replaced
        /// on load and on leaving the canvas.
        /// </summary>
        private Dictionary<int, List<DefaultSensorPreferenceOnPage>> digitizationPreferencesByPages =
            new Dictionary<int, List<DefaultSensorPreferenceOnPage>>();

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        /// <summary>
        /// Does nothing when no study is in focus. The preference is only stored here; it reaches
        /// the sensor on the next page change or on a TryUpdateDigitizationBySensorId call.
        /// </summary>
        public void FindPageByIdAndUpdateDigitizationPreference(int blockId, string sensorId, int frequency)
        {
            var (hasPage, page) = TryGetPageByBlockId(blockId);
            if (hasPage)
            {
                TryAddOrChangeSensorPreferenceByPage(page, new DefaultSensorPreferenceOnPage(sensorId, frequency));
            }
        }

        private void TryAddOrChangeSensorPreferenceByPage(int page,
            DefaultSensorPreferenceOnPage preferenceOnPage)
        {
            // A new page gets a list that already holds the preference. The lookup below finds it
            // at index 0, overwrites it with itself and returns, so it is never added a second
            // time.
            if (!digitizationPreferencesByPages.ContainsKey(page))
            {
                digitizationPreferencesByPages.Add(page, new List<DefaultSensorPreferenceOnPage> {preferenceOnPage});
            }

            var indexOfAlreadyExisting = digitizationPreferencesByPages[page]
                .FindIndex(preference => preference.Id == preferenceOnPage.Id);

            // An existing entry with the same sensor id is replaced by the new object rather than
            // updated in place, so any reference to the old object keeps the old frequency.
            if (indexOfAlreadyExisting > -1)
            {
                digitizationPreferencesByPages[page][indexOfAlreadyExisting] = preferenceOnPage;
                return;
            }

            digitizationPreferencesByPages[page].Add(preferenceOnPage);
        }

        /// <summary>
        /// The page must already have a list, or the dictionary indexer throws
        /// KeyNotFoundException. The class does not override Equals, so Remove compares references
        /// and removes only the stored instance itself.
        /// </summary>
        public void RemoveDigitizationPreferenceByPage(int page, DefaultSensorPreferenceOnPage preferenceOnPage)
        {
            digitizationPreferencesByPages[page].Remove(preferenceOnPage);
        }

        public void TryUpdateDigitizationBySensorId(int blockId, string sensorId)
        {
            var (hasPreference, sensorPreference) = FindPageByIdAndTryGetDigitizationPreferences(blockId, sensorId);
            if (hasPreference)
            {
                TryGetSensorSDKAndSetParameters(sensorId, sensorPreference);
            }
        }

        /// <summary>
        /// In play mode a preference comes back only for the page currently shown; a request for
        /// any other page is logged and yields (false, null). In other modes the entry is returned
        /// for any page.
        /// </summary>
        private (bool, DefaultSensorPreferenceOnPage) FindPageByIdAndTryGetDigitizationPreferences(int blockId,
            string sensorId)
        {
            var (hasPage, page) = TryGetPageByBlockId(blockId);
            if (hasPage)
            {
                if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
                {
                    if (CanvasCL.Instance.CurrentPageNumber == page)
                    {
                        return TryGetDigitizationPreferenceByPageAndId(page, sensorId);
                    }

                    Debug.Log("Попытались обновить оцифровку на еще не открытой странице");
                }
                else
                {
                    return TryGetDigitizationPreferenceByPageAndId(page, sensorId);
                }
            }

            return (false, null);
        }

        private void TryGetSensorSDKAndSetParameters(string sensorId, DefaultSensorPreferenceOnPage preference)
        {
            if (!TryGetSdkSensor(sensorId, out var sdkSensor))
            {
                return;
            }

            SetSensorParameters(preference, sdkSensor);
        }

        private void SetSensorParameters(DefaultSensorPreferenceOnPage preference, SDKSensor sensorSDK)
        {
            // Skips the SDK call when the sensor already runs at the wanted frequency. Example:
            // with 100 stored, a sensor reporting 100 gets nothing, while a sensor at 50 gets Freq
            // set to "100".
            if (sensorSDK.GetFrequency() != preference.DigitizationFrequency)
            {
                var newParameters = new List<InfoParameter>
                    {new WritableParameter("Freq", preference.DigitizationFrequency.ToString())};
                sensorSDK.SetParams(newParameters, null, null, () =>
                {
                });
            }
        }

        private (bool, DefaultSensorPreferenceOnPage) TryGetDigitizationPreferenceByPageAndId(int page,
            string sensorId)
        {
            if (digitizationPreferencesByPages.ContainsKey(page))
            {
                var indexOfAlreadyExisting = digitizationPreferencesByPages[page]
                    .FindIndex(preference => preference.Id == sensorId);
                if (indexOfAlreadyExisting > -1)
                {
                    return (true, digitizationPreferencesByPages[page][indexOfAlreadyExisting]);
                }
            }

            return (false, null);
        }

        private (bool, List<DefaultSensorPreferenceOnPage>) TryGetDigitizationPreferencesByPage(int page)
        {
            if (digitizationPreferencesByPages.ContainsKey(page))
            {
                return (true, digitizationPreferencesByPages[page]);
            }

            return (false, null);
        }

        /// <summary>
        /// Applies the current page at once and then subscribes. Each call adds another
        /// subscription, so it should be paired with OnLeaveCanvas.
        /// </summary>
        public void OnEnterStudy()
        {
            OnPageChanged();
            CanvasCL.Instance.OnPageChanged += OnPageChanged;
        }

        public void OnLeaveCanvas()
        {
            CanvasCL.Instance.OnPageChanged -= OnPageChanged;
            digitizationPreferencesByPages = new Dictionary<int, List<DefaultSensorPreferenceOnPage>>();
        }

        private void OnPageChanged()
        {
            var page = CanvasCL.Instance.CurrentPageNumber;
            var (hasPreferencesOnPage, preferencesOnPage) = TryGetDigitizationPreferencesByPage(page);
            if (hasPreferencesOnPage)
            {
                foreach (var preference in preferencesOnPage)
                {
                    TryGetSensorSDKAndSetParameters(preference.Id, preference);
                }
            }
        }

        /// <summary>
        /// Success depends only on a study being in focus; the page is whatever the study's own
        /// lookup returns for the block. Without a focused study the result is (false, -1).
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

        public (bool, string) TryPrepareDigitizationDataForSaving()
        {
            try
            {
                var digitizationDataJson =
                    JsonConvert.SerializeObject(digitizationPreferencesByPages);
                return (true, digitizationDataJson);
            }
            catch (Exception)
            {
                Debug.LogError("Сериализация предпочтений оцифровки потерпела неудачу");
            }

            return (false, null);
        }

        /// <summary>
        /// Replaces the whole dictionary rather than merging into it. On an exception the previous
        /// contents remain and the method returns false.
        /// </summary>
        public bool TryLoadDigitizationPreferencesData(string data)
        {
            try
            {
                digitizationPreferencesByPages =
                    JsonConvert.DeserializeObject<Dictionary<int, List<DefaultSensorPreferenceOnPage>>>(data);
                return true;
            }
            catch (Exception)
            {
                Debug.LogError("Десериализация предпочтений оцифровки потерпела неудачу");
            }

            return false;
        }
    }
}
