/*
 * Teacher help window with paged contents. Each HelpDatas entry is an index toggle with its own
 * Thispage object, and the matching HelpDatasPages entry, found by pag and tag, is the content
 * page. SelectPages switches by page number, and SelectPagesByTags reacts to one toggle's state.
 * The _runselect and _clicking flags stop one of them from acting while the other sets toggles.
 * ShowHelpWindow opens the window and pauses the mission; on close it resumes only if no editor or
 * tutor window is still showing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TutorHelp : MonoBehaviour {
	Color thisPageColor= Color.white;
    /// <summary>
    /// Colour for entries that are not the current page; white marks the current one.
    /// </summary>
    Color customColor = new Color32(23, 41, 61, 255);
    [SerializeField] private List<HelpData> HelpDatasPages;
    [SerializeField] private List<HelpData> HelpDatas;
    [SerializeField] private GameObject helpPrev;
    [SerializeField] private GameObject helpNext;
    [SerializeField] private GameObject helpWindow;

    public bool TutorHelpShowed
    {
        get
        {
            return helpWindow.activeSelf;
        }
    }

    /// <summary>
    /// Guard flags: SelectPagesByTags does nothing while either method is already changing toggles.
    /// </summary>
    bool _runselect = false;
    bool _clicking = false;

    public static TutorHelp Instance { get; private set; }

    private int currentPage = 0;

    public int CurrentPage
    {
        get { return currentPage; }
        set
        {
            currentPage = value;

            // Every assignment, including re-selecting the same page, logs a Seen statistics
            // event.
            Statistics.statistics.AddEvent(UserEventType.EventType.Seen, "Teachers help " + value);
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Later copies destroy themselves, so Instance stays the first one.
            Destroy(gameObject);
        }
    }

    void ChangeColor(HelpData helpData,Color color)
    {
        helpData.page.GetComponentInChildren<Text>().color = color;
        ColorBlock cb = helpData.page.GetComponentInChildren<Toggle>().colors;
        cb.normalColor = color;
        cb.highlightedColor = color;
        cb.pressedColor = color;
        cb.disabledColor = color;
        helpData.page.GetComponentInChildren<Toggle>().colors = cb;
    }

    public void SelectPagesByTags(HelpData currentHelpData)
    {
        if (_runselect || _clicking)
            return;

        // If no toggle is checked any more, the entry whose Thispage is still active is checked
        // again, so one page always stays selected.
        if (!HelpDatas.Any(helpdata => helpdata.page.GetComponentInChildren<Toggle>().isOn))
        {
            HelpData _helpdata = HelpDatas.Find(help => help.Thispage.activeSelf);
            _helpdata.page.GetComponentInChildren<Toggle>().isOn = true;
            ChangeColor(_helpdata, thisPageColor);
            _helpdata.Thispage.SetActive(true);
            HelpDatasPages.Find(help => help.pag == _helpdata.pag).page.SetActive(true);
            return;
        }

        _runselect = true;
        string currenttag = currentHelpData.tag;
        int currentpag = currentHelpData.pag;
        CurrentPage = currentpag;
        if (currentHelpData.page.GetComponentInChildren<Toggle>().isOn)
        {
            ChangeColor(currentHelpData, thisPageColor);
            // Find returns null when no page matches tag and pag, and the .page access then
            // throws, so both lists must hold a matching entry.
            HelpDatasPages.Find(data => data.tag == currenttag && data.pag == currentpag).page.SetActive(true);
            currentHelpData.Thispage.SetActive(true);
        }
        else
        {
            ChangeColor(currentHelpData, customColor);
            HelpDatasPages.Find(data => data.tag == currenttag && data.pag == currentpag).page.SetActive(false);
            currentHelpData.Thispage.SetActive(false);
        }

        _runselect = false;
    }

    public void SelectPages(int page)
    {
        _clicking = true;

        ToggleHint.HideAll();
        // Page 0 means nothing is selected yet, so there is no previous page to hide.
        if (CurrentPage != 0)
        {
            HelpDatas.Find(help => help.pag == CurrentPage).page.GetComponentInChildren<Toggle>().isOn = false;
            ChangeColor(HelpDatas.Find(help => help.pag == CurrentPage), customColor);
            HelpDatas.Find(help => help.pag == CurrentPage).Thispage.SetActive(false);
            HelpDatasPages.Find(help => help.pag == CurrentPage).page.SetActive(false);
        }
        HelpDatas.Find(help => help.pag == page).page.GetComponentInChildren<Toggle>().isOn = true;
        ChangeColor(HelpDatas.Find(help => help.pag == page), thisPageColor);
        HelpDatas.Find(help => help.pag == page).Thispage.SetActive(true);
        HelpDatasPages.Find(help => help.pag == page).page.SetActive(true);
        CurrentPage = page;

        _clicking = false;
    }

    public void ShowHelpWindow(bool state)
    {
        if (MainControl.maincontrol.blocked)
            return;

        Statistics.statistics.AddEvent(state ? UserEventType.EventType.Selected : UserEventType.EventType.Reject, "Teachers help");

        if (state)
        {
            UpdateNotificationControl.Instance.Show(false);

            helpWindow.SetActive(true);

            // With the first editor window or the tutor window open, the help only shows, without
            // muting or pausing.
            if (TaskEditor.Instance.EditorWindows[0].activeSelf || MasterSettings.Instance.activeSelfTutorWindow) return;
            MainControl.maincontrol.SilentMuteSounds();
            StopAllCoroutines();

            // With no TaskManager the method stops after muting and stopping coroutines.
            if (TaskManager.taskManager == null)
                return;
            MissionControl.CloseFact();
            if (!PauseController.instance.isPaused) MissionControl.missionControl.PauseGame();
        }
        else
        {
            // Music, pause and subtitles are restored only when no editor window and no tutor
            // window stays open; the window is hidden either way.
            if (!TaskEditor.Instance.ShowedAnyEditorWindow && !MasterSettings.Instance.activeSelfTutorWindow)
            {
                MainControl.maincontrol.SilentUnMuteMusic();
                if (MissionControl.missionControl != null)
                    MissionControl.missionControl.UnPauseGame();
                SpeechCashe.speechCashe.Stop();
                SubtitlesBox.subtitlesBox.SetShowSubs(true);

                helpWindow.SetActive(false);
            }
            else
            {
                helpWindow.SetActive(false);
            }
        }
    }
}
