/*
 * Drives a paged help window. Start keeps only the SchoolHelpData pages whose VersionObject build
 * is All or the current build, and NextPage and PrevPage move through that filtered list by
 * finding the one page whose GameObject is active. After each step the page label and the previous
 * and next buttons are updated from the new active page, and the step is recorded as an occasion
 * on MissionControl's help details. Paging assumes exactly one page in the list is active before
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Baloon;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class Help : MonoBehaviour
    {
        
        [SerializeField] private GameObject helpWindow;
        [SerializeField] private Button helpPrev;
        [SerializeField] private Button helpNext;
        [SerializeField] private Text helpPageNum;
        [SerializeField] private Button cancelButton;
        [SerializeField] List<SchoolHelpData> pages;

        const int startCurrentPage = 1;
        private int helpCurrentPage = startCurrentPage;
        private int pagesSum;
        List<SchoolHelpData> currentBuildData = new List<SchoolHelpData>();

        public static Help instance { get; private set; }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            currentBuildData = pages
                .FindAll(help => help.GetComponent<VersionObject>().Build == Build.All
                    || help.GetComponent<VersionObject>().Build == VersionController.Instance.Build);
            // pagesSum is the pageNum at which NextPage disables the next button, and it depends
            // only on RewardInLabs.
            if (VersionController.Instance.RewardInLabs == false)
            {
                pagesSum = 7;
            }
            else
            {
                pagesSum = 13;
            }
        }

        /// <summary>
        /// Each call adds another listener, so the cancel button runs every method registered so
        /// far.
        /// </summary>
        public void AddMethodButton(Action cancelMethod)
        {
            cancelButton.onClick.AddListener(() =>
            {
                cancelMethod();
            });
        }

        public void NextPage()
        {
            helpPrev.interactable = true;
            // The next page is switched on before the current one is switched off, so First still
            // finds the old, earlier page. From index 2 this shows index 3, hides index 2 and sets
            // the label to 4.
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

        public void PrevPage()
        {
            MissionControl.missionControl.HelpShowDetails.AddOccasion("next");       
            helpNext.interactable = true;
            // This mirrors NextPage, with Last picking the old, later page. From index 2 it shows
            // index 1, hides index 2 and sets the label to 2.
            currentBuildData[currentBuildData.FindIndex(help => help.page.activeSelf) - 1].page.SetActive(true);
            currentBuildData.Last(help => help.page.activeSelf).page.SetActive(false);
            helpCurrentPage = currentBuildData.FindIndex(help => help.page.activeSelf) + 1;
            helpPageNum.text = helpCurrentPage.ToString();

            if (helpCurrentPage <= startCurrentPage)  
            {
                helpPrev.interactable = false;
            }     
        }

        public void StateWindowHelp(bool state)
        {
            helpWindow.SetActive(state);
        }
    }
}
