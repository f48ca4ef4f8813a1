/*
 * Holds the user's custom block templates keyed by label and persists them as one JSON object in
 * the additional-data slot of SaveController's game data container. Templates load lazily on the
 * first read, which Start forces, and each add, update, delete or clear rewrites and saves the
 * whole dictionary. Entries flagged IsSecurity are kept apart from user templates, and the tab
 * list also drops entries flagged IsForSensor. Awake keeps a single instance unless
 * PreloaderContent.outOfAccount lets a later one replace it.
 */
using Assets.Scripts.CL.UI;
using CL.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CustomTemplatesController : MonoBehaviour
    {
        public const string FOR_SENSOR = "sensored";
        public const string TEMPLATE_SAVED = "template_saved";
        public const string TEMPLATE_UPDATED = "template_changed";
        public const string TEMPLATE_REMOVED = "template_removed";
        public const string TEMPLATE_SAVE_FAILED = "template_save_failed";
        public const string TEMPLATE_UPDATE_FAILED = "template_change_failed";
        public const string TEMPLATE_REMOVE_FAILED = "template_remove_failed";
        public static CustomTemplatesController Instance { get; private set; }

        private Dictionary<string, BlockData> customTemplates;
        #region EARLY CALL
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }


        #endregion

        #region LATE CALL
        private void Start()
        {
            // Forces the lazy load so later add, delete and save calls find a dictionary.
            CheckAndGetUserTemplates();
        }
        #endregion

        #region LOCAL LOGIC
        public void SaveTemplates()
        {
            string templatesDictJSON = JsonConvert.SerializeObject(customTemplates);
            SaveController.Instance.GameDataContainer.SetAdditionalDataJSON(templatesDictJSON);
            SaveController.Instance.SaveObject();
        }

        public bool IsNameAvailable(string label)
        {
            // A label is free only if it is non-empty, not a default template name and not an
            // existing custom label, security templates included.
            return !(string.IsNullOrEmpty(label) ||
                TemplatesTabController.Instance.IsDefaultNameOccupied(label) ||
                customTemplates.ContainsKey(label));
        }

        public void AddOrUpdateTemplate(string label, BlockData blocksData)
        {
            // Overwrites an existing entry with the same label; no name check is made here.
            customTemplates[label] = blocksData;
            SaveTemplates();
        }

        public bool TryDeleteTemplate(string label)
        {
            // Saves only when something was actually removed.
            bool deleteResult = customTemplates.Remove(label);
            if (deleteResult)
            {
                SaveTemplates();
            }
            return deleteResult;
        }

        public void ClearCustomTemplates()
        {
            customTemplates.Clear();
            SaveTemplates();
        }

        public List<TemplateUnitGUIData> GetTemplateListForTab(Sprite customTemplateSprite)
        {
            List<TemplateUnitGUIData> templateData = new List<TemplateUnitGUIData>();
            foreach (var item in CheckAndGetUserTemplates())
            {
                // Works on the user subset, so security templates never reach the tab, and sensor
                // templates are filtered out here as well.
                if (!item.Value.IsForSensor)
                    templateData.Add(new TemplateUnitGUIData(customTemplateSprite, item.Key, item.Value));
            }

            return templateData;
        }


        #endregion
        #region GET / SET
        private Dictionary<string, BlockData> CheckAndGetUserTemplates()
        {
            if (customTemplates == null)
                LoadCustomTemplates();

            return GetUserTemplates();
        }


        private Dictionary<string, BlockData> GetUserTemplates()
        {
            var userTemplates = customTemplates.Where(template => !template.Value.IsSecurity)
                                    .ToDictionary(t => t.Key, t => t.Value);
            return userTemplates;
        }
        public Dictionary<string, BlockData> GetSecurityTemplates()
        {
            // Reads customTemplates without the lazy load, so it needs Start or
            // LoadCustomTemplates to have run first.
            var securityTemplates = customTemplates.Where(template => template.Value.IsSecurity)
                                    .ToDictionary(t => t.Key, t => t.Value);
            return securityTemplates;
        }

        public void LoadCustomTemplates()
        {
            string regionSelectionJSONData = SaveController.Instance.GameDataContainer.GetAdditionalDataJSON();
            if (string.IsNullOrEmpty(regionSelectionJSONData))
            {
                customTemplates = new Dictionary<string, BlockData>();
                return;
            }
            // A JSON literal null deserialises to null, the cast then gives null and the ?. and ??
            // fall back to an empty dictionary; a top-level array would fail the JObject cast.
            customTemplates = ((JObject)JsonConvert.DeserializeObject(regionSelectionJSONData))
                ?.ToObject<Dictionary<string, BlockData>>() ?? new Dictionary<string, BlockData>();
        }
        #endregion


    }
}
