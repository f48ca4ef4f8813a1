/*
 * Shows one session as a clickable row whose button toggles a list of that session's measurements.
 * SetData shows or hides the row, and Init sets the caption and rebinds the button. Showing the
 * list asks the repository for measurement metadata and fills sessionInfoList in the callback. The
 * caption is either the localized current-session label or a date, a time and an optional name
 * parsed out of the session name.
 */
using System;
using CL.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.CL.Database;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Holds only the session name, which GetFormattedName parses and which is passed to the
    /// repository when listing measurements.
    /// </summary>
    public class SessionEntryData
    {
        public string SessionName { get; private set; }

        public SessionEntryData(string name)
        {
            SessionName = name;
        }
    }

    public class SessionEntryGUI : ClickableDataHolderGUI<SessionEntryUIData>
    {
        [SerializeField] private TextMeshProUGUI sessionName;
        [SerializeField] private Button sessionButton;
        [SerializeField] private LoadedSessionInfo sessionInfoList;

        private const string DATE_ID = "interface_label_679";
        private const string TIME_ID = "interface_label_680";
        private const string CURRENT_SESSION_LABEL = "newcl_label_1520";

        /// <summary>
        /// Decides by the list's active state: an inactive list triggers a fresh request, while an
        /// active one is just hidden.
        /// </summary>
        public override void OnClick()
        {
            if (!sessionInfoList.gameObject.activeSelf)
            {
                ShowMeasurementsInSession();
            }
            else
            {
                HideMeasurementsInSession();
            }
        }

        public override void SetData(SessionEntryUIData data)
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

        private void Init()
        {
            sessionName.text = GetFormattedName();
            // Clearing listeners first keeps a reused row from calling OnClick more than once per
            // press.
            sessionButton.onClick.RemoveAllListeners();
            sessionButton.onClick.AddListener(OnClick);
            // If the list was already open when new data arrives, it is requested again so it
            // shows the new session's measurements.
            if (sessionInfoList.gameObject.activeSelf)
            {
                ShowMeasurementsInSession();
            }
        }

        private void ShowMeasurementsInSession()
        {
            DataRepository.Instance.GetMeasurementListAsync(data.SessionEntryData.SessionName, OnMeasurementListGot);
        }

        private void HideMeasurementsInSession()
        {
            sessionInfoList.gameObject.SetActive(false);
        }

        private void OnMeasurementListGot(System.Collections.Generic.List<MeasurementMetadata> metadatas)
        {
            // The list is activated only after the metadata arrives, so it stays closed while a
            // request is pending.
            sessionInfoList.gameObject.SetActive(true);
            sessionInfoList.Init(data.SessionEntryData.SessionName, metadatas, this);
        }

        private string GetFormattedName()
        {
            if (data.SessionEntryData.SessionName == DataRepository.Instance.CurrentSessionID)
            {
                return LanguageControl.languagecontrol.GetbyIndex(CURRENT_SESSION_LABEL);
            }

            // The date is the text before the first dash, and the time is the rest with dashes
            // turned into colons; for A-B-C_Lab that gives date A and time B:C_Lab, which is later
            // cut at the underscore to B:C, with name Lab.
            var indexOfDash = data.SessionEntryData.SessionName.IndexOf('-');
            var date = data.SessionEntryData.SessionName.Substring(0, indexOfDash);
            var time = data.SessionEntryData.SessionName.Substring(indexOfDash + 1).Replace("-", ":");
            var indexOfUnderLine = data.SessionEntryData.SessionName.IndexOf('_');
            if (indexOfUnderLine == -1)
            {
                return LanguageControl.languagecontrol.GetbyIndex(DATE_ID) + ": " + date + " " +
                       LanguageControl.languagecontrol.GetbyIndex(TIME_ID) + ": " + time;
            }

            time = time.Split(new char[] { '_' })[0];
            // Everything after the first underscore, including any further underscores, becomes
            // the name shown in parentheses.
            var name = data.SessionEntryData.SessionName.Substring(indexOfUnderLine + 1);
            return LanguageControl.languagecontrol.GetbyIndex(DATE_ID) + ": " + date + " " +
                   LanguageControl.languagecontrol.GetbyIndex(TIME_ID) + ": " + time + " " + "(" + name + ")";
        }
    }
}
