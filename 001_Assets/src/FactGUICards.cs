/*
 * Card-app variant of the fact window. It registers itself as the shared FactGUI instance and
 * picks an NPC when a fact is shown. It restores the decks and theme window when the fact window
 * closes. Before the listen progress bar is shown, it decides whether to display a collect
 * indicator for a running listen quest or for a forgotten fact.
 */
using System;
using System.Linq;
using Assets.Scripts.Quests;
using UnityEngine;

public class FactGUICards : FactGUI
{
    [SerializeField] private FillAmountImageBar progressBarListen;

    [SerializeField] private CollectGUI collectGUI;

    public new static FactGUICards Instance
    {
        // Yields null when the registered FactGUI is a different subclass.
        get { return FactGUI.Instance as FactGUICards; }
    }

    protected override void Awake()
    {
        // The first instance wins and later ones are destroyed, unless
        // PreloaderContent.outOfAccount is set, in which case the newest instance replaces the
        // registered one.
        if (FactGUI.Instance == null)
        {
            FactGUI.Instance = this;
        }
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
        }
        else
        {
            FactGUI.Instance = this;
        }
    }

    public override void SetFactText(string label)
    {
        text.text = label.FilterStaples();
    }
    
    public override void Show(Fact fact, Action<FactGUI.FactListenData> callback)
    {
        base.Show(fact, callback);
        ChooseNPC();
    }

    protected override void SimpleModeHide(bool fullListen)
    {
        ShowThemeNPC();
        base.SimpleModeHide(fullListen);

        // The rate-us window opens only when the saved card count is exactly 30 and it has not
        // been shown before.
        if (!PlayerSettings.GetRateUsShowed() && SaveController.Instance.GameDataContainer.Cards.Count == 30)
        {
            CardsMainControl.instance.ShowRateUsWindow();
        }
    }

    protected override void ClearAndCloseGUI()
    {
        base.ClearAndCloseGUI();
        DecksOrThemeShow();
    }

    public void DecksOrThemeShow()
    {
        ContentController.Instance.SetActiveDecksAndThemeWindow(true);
    }

    private bool CheckShowCollectGUI()
    {
        // No collect indicator is shown while a lesson is playing.
        if (LessonPlayerController.PlayingLesson != null)
            return false;
        var listenQuests = QuestController.Instance.GetRunningQuestsByT<ListenCardsQuest>().ToList();
        if (!listenQuests.Any())
            return ShowForgottenFactCollect();
        
        var repeatQuests = QuestController.Instance.GetRunningQuestsByT<RepeatCardsQuest>().ToList();

        int highPriorityIndex = -1;
        int lowPriorityIndex = -1;
        for (int i = 0; i < listenQuests.Count; i++)
        {          
            var isDefinite = !string.IsNullOrEmpty(listenQuests[i].CardsIdCondition);
            var haveRepeatQuest = repeatQuests.Any(qst => qst.Id == listenQuests[i].Id);
      
            // Because && binds tighter than ||, a quest bound to a card id matches only that card.
            // An unbound quest matches when it has no same-id repeat quest or the fact is
            // forgotten, its theme condition is empty or present in the fact's tags, and the card
            // is not yet counted.
            if (isDefinite && listenQuests[i].CardsIdCondition == Fact._id ||
                !isDefinite && (!haveRepeatQuest || FactsController.Instance.CheckForgottenFact(Fact.tags[0], Fact._id)) &&
                ((!String.IsNullOrEmpty(listenQuests[i].CardsThemeCondition) &&
                Fact.tags.Contains(listenQuests[i].CardsThemeCondition)) ||
                String.IsNullOrEmpty(listenQuests[i].CardsThemeCondition)) &&
                !listenQuests[i].CountedCards.Contains(Fact._id))
            {           
                // Each match overwrites this, so the last matching quest wins. For example, if
                // quests 0 and 2 match and neither is high priority, the index is 2.
                lowPriorityIndex = i;
                
                // A match on the current high-priority quest ends the search at once.
                if (QuestController.Instance.GetHighPriorityQuestContainer()?.Quest.Id == listenQuests[i].Id)
                {
                    highPriorityIndex = i;
                    break;
                }
            }
        }

        if (highPriorityIndex > -1)
        {
            collectGUI.On(CollectGUIController.Instance.CollectDataList.FirstOrDefault(data => data.quest == listenQuests[highPriorityIndex].Id));
            return true;
        }
        if (lowPriorityIndex > -1)
        {
            collectGUI.On(CollectGUIController.Instance.CollectDataList.FirstOrDefault(data => data.quest == listenQuests[lowPriorityIndex].Id));
            return true;
        }
        // If no listen quest matches, this falls back to the forgotten-fact indicator.
        return ShowForgottenFactCollect();
    }

    private bool ShowForgottenFactCollect()
    {
        // Reads the first tag, so the fact needs at least one tag.
        if (FactsController.Instance.CheckForgottenFact(Fact.tags[0], Fact._id))
        {
            collectGUI.HardOn("facts/" + Fact.image);
            return true;
        }
        return false;
    }

    public override void ShowProgressBar(float factLength)
    {
        progressBarListen.SetMaxValueBar(factLength);
        ShowProgressBar();
    }
    
    public override void ShowProgressBar()
    {
        bool showCollect = CheckShowCollectGUI();
        collectGUI.gameObject.SetActive(showCollect);
        // The bar is enabled only when a collect indicator is shown.
        if (showCollect == true)
          progressBarListen.EnableBar();
    }
    
    public virtual void HideProgressBar()
    {
        progressBarListen.DisableBar();
    }
}
