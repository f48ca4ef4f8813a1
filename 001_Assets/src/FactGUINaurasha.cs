/*
 * FactGUI variant registered as the shared FactGUI instance. Showing a fact also turns on mission
 * speed-up, auto-hide re-shows a project page that is still active, and SpecificFactShow opens one
 * fact by tag or DLC, adds its card and marks it listened.
 */
using System;
using UnityEngine;

public class FactGUINaurasha : FactGUI
{
    /// <summary>
    /// Null when the shared instance is a different FactGUI subtype, since the cast uses as.
    /// </summary>
    public static new FactGUINaurasha Instance
    {
        get { return FactGUI.Instance as FactGUINaurasha; }
    }

    private bool magnetFact;

    /// <summary>
    /// The first instance stays; later ones are destroyed unless PreloaderContent.outOfAccount, in
    /// which case the newest replaces it.
    /// </summary>
    protected override void Awake()
    {
        if (FactGUI.Instance == null)
        {
            FactGUI.Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
            {
                FactGUI.Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public override void Show(Fact fact, Action<FactListenData> callback = null, bool cardsSlideShow = false,
        int factPositionInView = -1)
    {
        if (MissionControl.missionControl != null)
        {
            MissionControl.missionControl.SpeedUpOn();
        }
        base.Show(fact, callback, cardsSlideShow, factPositionInView);
    }

    protected override void AutoHide()
    {
        base.AutoHide();

        if (ProjectPageController.Instance != null)
            if (ProjectPageController.Instance._isActive == true)
                ProjectPageController.Instance.Show(true);
    }

    public void SpecificFactShow(string tag, string dlc, string id)
    {
        magnetFact = true;
        Fact openedFact;
        // A tag takes precedence over dlc; with both empty nothing is shown or saved.
        if (!string.IsNullOrEmpty(tag))
        {
            openedFact = FactsController.Instance.GetFactBySpeech(tag, id);
        }
        else if (!string.IsNullOrEmpty(dlc))
        {
            openedFact = FactsController.Instance.GetFactBySpeechFromDlc(dlc, id);
        }
        else
        {
            return;
        }

        Show(openedFact, delegate(FactListenData data)
        {
            TaskManager.taskManager.introductionMode.StopTask();
            magnetFact = false;
        });
        
        // The card is added and marked listened right after Show returns, not when the fact is
        // hidden.
        SaveController.Instance.GameDataContainer.AddCard(openedFact);
        SaveController.Instance.ChangeStateCard(openedFact, CardsState.Listened, null);
    }

    public void ChangeCallback()
    {
        // Acts only while a fact opened by SpecificFactShow is current, replacing
        // callBackAfterHideFact with a callback that does nothing.
        if (!magnetFact)
            return;
        
        callBackAfterHideFact = delegate(FactListenData data)
        {
            return;
        };
    }
}
