/*
 * Keeps a list of sound sensor settings for each page number and applies them to live SDK sensors.
 * A block id is turned into a page through the current study on CanvasCL. A new setting replaces
 * the entry with the same Id on that page, or is appended. Settings reach a sensor when it is
 * requested by id, or, once OnEnterStudy has subscribed to page changes, for every entry of each
 * page that becomes current. OnLeaveCanvas unsubscribes and empties the map, and the whole map can
 * be written to or read from a JSON string.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using Newtonsoft.Json;
using GarvoTro;
using UnityEngine;

namespace CL.Preferences
{
    public class LockedSoundPreferencesOnPages : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference, set in Awake through SingletonHelper.
        /// </summary>
        public static LockedSoundPreferencesOnPages Instance { get; private set; }
        
        /// <summary>
        /// Maps a page number to the settings stored for that page. OnLeaveCanvas and
        /// TryLoadSoundPreferencesData replace the whole map, and saving serializes it as is.
        /// </summary>
        private Dictionary<int, List<SoundSensorPreferenceOnPage>> soundPreferencesByPages = new Dictionary<int, List<SoundSensorPreferenceOnPage>>();
        
        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }
        
        /// <summary>
        /// Does nothing when no current study is available; otherwise files the setting under the
        /// page that the study reports for the block.
        /// </summary>
        public void FindPageByIdAndUpdateSoundPreference(int blockId, SoundSensorPreferenceOnPage preferenceOnPage)
        {
            var (hasValue, page) = TryGetPageByBlockId(blockId);
            
            if (hasValue)
            {
                TryAddOrChangeSoundPreferenceByPage(page, preferenceOnPage);
            }
        }

        private void TryAddOrChangeSoundPreferenceByPage(int page, SoundSensorPreferenceOnPage preferenceOnPage)
        {
            if (!soundPreferencesByPages.ContainsKey(page))
            {
                soundPreferencesByPages.Add(page, new List<SoundSensorPreferenceOnPage>{preferenceOnPage});
            }

            // For a page created just above, this finds the new entry at index 0 and overwrites it
            // with itself, so it is not added twice.
            var soundPreferenceIndex = soundPreferencesByPages[page].FindIndex(preference => preference.Id == preferenceOnPage.Id);

            // Entries are matched by Id only: a second setting for sensor "A" on page 2 replaces
            // the first instead of adding another row.
            if (soundPreferenceIndex > -1)
            {
                soundPreferencesByPages[page][soundPreferenceIndex] = preferenceOnPage;
                return;
            }
            
            soundPreferencesByPages[page].Add(preferenceOnPage);

        }
        
        /// <summary>
        /// The page must already be a key, since the dictionary indexer throws KeyNotFoundException
        /// for an unknown key. Remove matches by reference, because SoundSensorPreferenceOnPage
        /// does not override Equals.
        /// </summary>
        public void RemoveSoundPreferenceByPage(int page, SoundSensorPreferenceOnPage preferenceOnPage)
        {
            soundPreferencesByPages[page].Remove(preferenceOnPage);
        }
        
        /// <summary>
        /// Applies the stored setting for this sensor only when one exists for the block's page
        /// and, in play mode, that page is the one on screen.
        /// </summary>
        public void TryUpdateSoundBySensorId(int blockId, string sensorId)
        {
            var (hasValue, preferenceOnPage) = FindPageByIdAndTryGetSoundPreferences(blockId, sensorId);

            if (hasValue)
            {
                TryGetSensorSDKAndSetParameters(sensorId, preferenceOnPage);
            }
        }

        private (bool, SoundSensorPreferenceOnPage) FindPageByIdAndTryGetSoundPreferences(int blockId, string sensorId)
        {
            var (hasValue, page) = TryGetPageByBlockId(blockId);
            
            if (hasValue)
            {
                // In play mode a setting is applied only while its page is current; in other modes
                // the page is not checked.
                if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
                {
                    if (CanvasCL.Instance.CurrentPageNumber == page)
                    {
                        return TryGetSoundPreferenceByPageAndId(page, sensorId);
                    }
                    
                    Debug.Log("Попытались обновить оцифровку на еще не открытой странице");
                    return new ValueTuple<bool, SoundSensorPreferenceOnPage>(false, null);
                }

                return TryGetSoundPreferenceByPageAndId(page, sensorId);
            }
            return new ValueTuple<bool, SoundSensorPreferenceOnPage>(false, null);
        }


        /// <summary>
        /// Skips without error any sensor that SensorsController does not know or that is not an
        /// SDKSensor.
        /// </summary>
        private void TryGetSensorSDKAndSetParameters(string sensorId, SoundSensorPreferenceOnPage preference)
        {
            if (!TryGetSdkSensor(sensorId, out var sensorSDK))
                return;
            
            SetSensorParameters(preference, sensorSDK);
        }
        
        /// <summary>
        /// Устанавливает в параметры датчика данные из Preference и запускает датчик
        /// </summary>
        private void SetSensorParameters(SoundSensorPreferenceOnPage preference, SDKSensor sensorSDK)
        {
            SoundSensorConfigWindow.SetParametersFromPreferencesAndLaunch(sensorSDK, preference);
        }
        

        /// <summary>
        /// Finds the entry whose Id equals the sensor id; returns (false, null) when the page has
        /// no list or no entry matches.
        /// </summary>
        private (bool, SoundSensorPreferenceOnPage) TryGetSoundPreferenceByPageAndId(int page, string sensorId)
        {
            if (soundPreferencesByPages.ContainsKey(page))
            {
                var soundPreferenceIndex = soundPreferencesByPages[page].FindIndex(preference => preference.Id == sensorId);
                
                if (soundPreferenceIndex > -1)
                {
                    return new ValueTuple<bool, SoundSensorPreferenceOnPage>(true, soundPreferencesByPages[page][soundPreferenceIndex]);
                }
            }
            
            return new ValueTuple<bool, SoundSensorPreferenceOnPage>(false, null);
        }
        
        /// <summary>
        /// Returns the stored list itself, so callers iterate the live collection rather than a
        /// copy.
        /// </summary>
        private (bool, List<SoundSensorPreferenceOnPage>) TryGetSoundPreferencesByPage(int page)
        {
            if (soundPreferencesByPages.ContainsKey(page))
            {
                return new ValueTuple<bool, List<SoundSensorPreferenceOnPage>>(true, soundPreferencesByPages[page]);;
            }

            return new ValueTuple<bool, List<SoundSensorPreferenceOnPage>>(false, null);
        }

        
        /// <summary>
        /// Applies the current page's settings at once, then again on every later page change until
        /// OnLeaveCanvas removes the handler.
        /// </summary>
        public void OnEnterStudy()
        {
            OnPageChanged();
            CanvasCL.Instance.OnPageChanged += OnPageChanged;
        }
        
        public void OnLeaveCanvas()
        {
            CanvasCL.Instance.OnPageChanged -= OnPageChanged;
            // A fresh dictionary drops every setting of the study just left.
            soundPreferencesByPages = new Dictionary<int, List<SoundSensorPreferenceOnPage>>();
        }

        /// <summary>
        /// Each entry's Id doubles as the sensor id for the SDK sensor lookup.
        /// </summary>
        private void OnPageChanged()
        {
            var currentPage = CanvasCL.Instance.CurrentPageNumber;
            var (hasValue, preferencesList) = TryGetSoundPreferencesByPage(currentPage);

            if (hasValue)
            {
                foreach (var soundPreference in preferencesList)
                {
                    TryGetSensorSDKAndSetParameters(soundPreference.Id, soundPreference);
                }
            }
        }

        
        
        
        /// <summary>
        /// CurrentStudy is a pair whose first item says whether a study is loaded. Without one the
        /// result is (false, -1); with one, the page is the second item of the study's own lookup.
        /// </summary>
        private (bool, int) TryGetPageByBlockId(int blockId)
        {
            var study = CanvasCL.Instance.CurrentStudy;

            if (study.Item1)
            {
                var page = study.Item2.TryGetPageByBlockId(blockId).Item2;
                
                return new ValueTuple<bool, int>(true, page);
            }

            return new ValueTuple<bool, int>(false, -1);
        }
        
        
        /// <summary>
        /// The out value is null whenever this returns false.
        /// </summary>
        private bool TryGetSdkSensor(string sensorId, out SDKSensor sensorSDK)
        {
            if (SensorsController.Instance.TryGetSensor(sensorId, out var sensor))
            {
                if (sensor is SDKSensor)
                {
                    sensorSDK = sensor as SDKSensor;
                    return true;
                }
            }

            sensorSDK = null;
            return false;
        }
        
        
        
        // SAVING

        public (bool, string) TryPrepareSoundPreferenceDataForSaving()
        {
            // Serializes the whole page map. Any exception is logged and turned into (false, null)
            // instead of being thrown.
            try
            {
                var serializedPreferences = JsonConvert.SerializeObject(soundPreferencesByPages);
                return (true, serializedPreferences);
            }

            catch (Exception)
            {
                Debug.LogError("Сериализация предпочтений звука потерпела неудачу");
                return (false, null);
            }
        }

        
        /// <summary>
        /// The map is assigned only after deserialization succeeds, so a failure logs, returns
        /// false and leaves the current map as it was.
        /// </summary>
        public bool TryLoadSoundPreferencesData(string data)
        {
            try
            {
                soundPreferencesByPages = JsonConvert.DeserializeObject<Dictionary<int, List<SoundSensorPreferenceOnPage>>>(data);
                return true;
            }
            
            catch (Exception)
            {
                Debug.LogError("Десериализация предпочтений звука потерпела неудачу");
                return false;
            }
        }
    }
}
