/*
 * Singleton help window for teachers, with paged content. Each HelpDatas entry carries a page
 * toggle and its own page object, and HelpDatasPages holds the matching content pages. SelectPages
 * switches from the current page to another, while SelectPagesByTags follows one toggle's state
 * and re-selects the shown page when no toggle is on. Every CurrentPage assignment logs a Seen
 * event. ShowHelpWindow mutes and pauses the game when opened outside the editor and tutor
 * windows, and undoes that on close.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Naurasha
{
    public class TutorHelp : MonoBehaviour
    {
        [SerializeField]
        private List<SchoolHelpData> HelpDatasPages;
        [SerializeField]
        private List<SchoolHelpData> HelpDatas;
        [SerializeField]
        private GameObject helpPrev;
        [SerializeField]
        private GameObject helpNext;
        [SerializeField]
        private GameObject helpWindow;

        /// <summary>
        /// These flags make SelectPagesByTags ignore calls while it or SelectPages is still
        /// running.
        /// </summary>
        private bool _runselect;
        private bool _clicking;
        private Color thisPageColor = Color.white;
        private Color customColor = new Color32(23, 41, 61, 255);

        private int currentPage;

        public bool TutorHelpShowed => helpWindow.activeSelf;

        public static TutorHelp Instance { get; private set; }

        public int CurrentPage 
        { 
            get => currentPage;
            set 
            {
                currentPage = value;
                EventProcessor.Instance.AddEvent(UserEventType.EventType.Seen, "Teachers help " + value);
            }
        }

        private void Awake()
        {
            // A second instance destroys its own GameObject, leaving the first one as Instance.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void ChangeColor(SchoolHelpData helpData,Color color)
        {
            helpData.page.GetComponentInChildren<Text>().color = color;
            // ColorBlock is a struct, so the colours are edited on a copy and assigned back to the
            // toggle.
            var toggleColors = helpData.page.GetComponentInChildren<Toggle>().colors;
            toggleColors.normalColor = color;
            toggleColors.highlightedColor = color;
            toggleColors.pressedColor = color;
            toggleColors.disabledColor = color;
            helpData.page.GetComponentInChildren<Toggle>().colors = toggleColors;
        }

        public void SelectPagesByTags(SchoolHelpData currentHelpData)
        {
            if (_runselect || _clicking) return;

            // When no toggle is on, the page still shown is re-checked and re-activated, so the
            // view is never left without a page.
            if (!HelpDatas.Any((helpdata) => helpdata.page.GetComponentInChildren<Toggle>().isOn))
            {
                SchoolHelpData shownHelpData = HelpDatas.Find((help) => help.Thispage.activeSelf);

                shownHelpData.page.GetComponentInChildren<Toggle>().isOn = true;
                ChangeColor(shownHelpData, thisPageColor);
                shownHelpData.Thispage.SetActive(true);
                HelpDatasPages.Find((help) => help.pageNum == shownHelpData.pageNum).page.SetActive(true);

                return;
            }

            _runselect = true;
            
            string currenttag = currentHelpData.tag;
            int currentpag = currentHelpData.pageNum;

            // CurrentPage is set, and logged, whether the toggle was turned on or off.
            CurrentPage = currentpag;

            if (currentHelpData.page.GetComponentInChildren<Toggle>().isOn)
            {
                ChangeColor(currentHelpData, thisPageColor);
                // Content pages are matched here by tag and page number, whereas SelectPages
                // matches by page number alone.
                HelpDatasPages.Find((data) => {return data.tag == currenttag && data.pageNum == currentpag;}).page.SetActive(true);
                currentHelpData.Thispage.SetActive(true);
            }
            else
            {
                ChangeColor(currentHelpData, customColor);
                HelpDatasPages.Find((data) => {return data.tag == currenttag && data.pageNum == currentpag;}).page.SetActive(false);
                currentHelpData.Thispage.SetActive(false);
            }

            _runselect = false;
        }

        public void SelectPages(int page)
        {
            _clicking = true;

            ToggleHint.HideAll(null);

            // Zero, the field's starting value, stands for no previous page, so nothing is hidden
            // on the first call.
            if (CurrentPage != 0)
            {
                HelpDatas.Find((help) => help.pageNum == CurrentPage).page.GetComponentInChildren<Toggle>().isOn = false;
                ChangeColor(HelpDatas.Find((help) => help.pageNum == CurrentPage), customColor);
                HelpDatas.Find((help) => help.pageNum == CurrentPage).Thispage.SetActive(false);
                HelpDatasPages.Find((help) => help.pageNum == CurrentPage).page.SetActive(false);
            }
            
            HelpDatas.Find((help) => help.pageNum == page).page.GetComponentInChildren<Toggle>().isOn = true;
            ChangeColor(HelpDatas.Find((help) => help.pageNum == page), thisPageColor);
            HelpDatas.Find((help) => help.pageNum == page).Thispage.SetActive(true);
            HelpDatasPages.Find((help) => help.pageNum == page).page.SetActive(true);

            // Assigned after the switch so the branch above still reads the previous page; this
            // assignment also logs the event.
            CurrentPage = page;

            _clicking = false;
        }
        
        public void ShowHelpWindow(bool state)
        {
            EventProcessor.Instance.AddEvent(state ? UserEventType.EventType.In : UserEventType.EventType.Out, "Teachers help");
            if (state)
            {
                UpdateNotificationControl.Instance.Show(false);
                helpWindow.SetActive(true);

                // Inside the first editor window or the tutor window, the help opens without
                // muting or pausing.
                if (TaskEditor.Instance.EditorWindows[0].activeSelf || MasterSettings.Instance.activeSelfTutorWindow)
                    return;

                GameMainControl.gameMainControl.SilentMuteSounds();

                StopAllCoroutines();

                // Without a task manager, no fact is closed and no pause is requested.
                if (TaskManager.taskManager == null) 
                    return;

                MissionControl.CloseFact();

                // A pause is requested only when the game is not already paused.
                if (!PauseController.instance.isPaused)
                    MissionControl.missionControl.PauseGame();

                return;
            }
            
            // Closing undoes the opening effects only when no editor window and no tutor window is
            // shown; otherwise the window is just hidden.
            if (!TaskEditor.Instance.ShowedAnyEditorWindow && !MasterSettings.Instance.activeSelfTutorWindow)
            {
                GameMainControl.gameMainControl.SilentUnMuteMusic();
                
                if (MissionControl.missionControl != null)
                   MissionControl.missionControl.TryUnPauseOnSettingsClose();
               
                SpeechCashe.speechCashe.Stop();
                SubtitlesBox.SetShowSubs(true);
                helpWindow.SetActive(false);
                return;
            }
            
            helpWindow.SetActive(false);
        }
    } 
}
