/*
 * Paged help window. At Start it keeps the pages whose VersionObject build is 0 or equals the
 * current build, then sets the last page number from the version settings. NextPage and PrevPage
 * move the single active page one step through that filtered list, update the page label and
 * enable or disable the prev and next buttons. Both expect exactly one page to be active when
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Help : MonoBehaviour
{
    [SerializeField] private GameObject helpWindow;
    [SerializeField] private Button helpPrev;
    [SerializeField] private Button helpNext;
    [SerializeField] private Text helpPageNum;
    [SerializeField] private Button cancelButton;
    [SerializeField] private List<SchoolHelpData> pages;

    public static Help instance { get; private set; }

    private const int startCurrentPage = 1;
    private int helpCurrentPage = startCurrentPage;

    private int pagesSum;

    private List<SchoolHelpData> currentBuildData = new List<SchoolHelpData>();
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }
        Destroy(gameObject);
    }

    private void Start()
    {
        // Pages with build 0 appear in every build; list order is kept.
        currentBuildData = pages.FindAll(help => (int)help.GetComponent<VersionObject>().Build == 0 || help.GetComponent<VersionObject>().Build == VersionController.Instance.Build);

        // pagesSum is 7 when RewardInLabs is off. Otherwise Home gives 6 and School 13, and any
        // other Version leaves it 0.
        if (!VersionController.Instance.RewardInLabs)
        {
            pagesSum = 7;
            return;
        }

        switch (VersionController.Instance.Version)
        {
            case Version.Home:
                pagesSum = 6;
                break;
            case Version.School:
                pagesSum = 13;
                break;
        }
    }

    /// <summary>
    /// Each call adds another listener and none are removed, so one click runs every method passed
    /// so far.
    /// </summary>
    public void AddMethodButton(System.Action cancelMethod)
    {
        cancelButton.onClick.AddListener(delegate
        {
            cancelMethod();
        });
    }

    /// <summary>
    /// The page after the active one is switched on first. The earliest active page is then still
    /// the old one, so First turns it off. Example: active index 2 turns on index 3, turns off
    /// index 2, and the label shows 4. Next is disabled once the active page's pageNum reaches
    /// pagesSum.
    /// </summary>
    public void NextPage()
    {
        helpPrev.interactable = true;
        currentBuildData[currentBuildData.FindIndex(help => help.page.activeSelf) + 1].page.SetActive(true);
        currentBuildData.First(help => help.page.activeSelf).page.SetActive(false);
        helpCurrentPage = currentBuildData.FindIndex(help => help.page.activeSelf) + 1;
        helpPageNum.text = helpCurrentPage.ToString();
        MissionControl.missionControl.HelpShowDetails.AddOccasion("prev");

        if(currentBuildData.Any(help => help.page.activeSelf && help.pageNum >= pagesSum))
        {
            helpNext.interactable = false;
        }
    }

    /// <summary>
    /// Mirror of NextPage: the previous page is switched on, then the last active page, which is
    /// the old one, is turned off. Prev is disabled when the label returns to 1.
    /// </summary>
    public void PrevPage()
    {

        MissionControl.missionControl.HelpShowDetails.AddOccasion("next");
        helpNext.interactable = true;
        currentBuildData[currentBuildData.FindIndex(help => help.page.activeSelf) - 1].page.SetActive(true);
        currentBuildData.Last(help => help.page.activeSelf).page.SetActive(false);
        helpCurrentPage = currentBuildData.FindIndex(help => help.page.activeSelf) + 1;
        helpPageNum.text = helpCurrentPage.ToString();

        if(helpCurrentPage <= 1)
        {
            helpPrev.interactable = false;
        }
    }

    public void StateWindowHelp(bool state)
    {
        helpWindow.SetActive(state);
    }
}
