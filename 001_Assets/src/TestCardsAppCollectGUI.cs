/*
 * Shows collect progress for one collectGuiType and chooses which CollectData to show. Priority
 * data from CollectGUIController wins if its type matches. Otherwise the last matching entry is
 * used, provided it is tied to a running quest that is not an AnswerQuest. Show either plays the
 * dissolve effect and turns off when nothing is left to collect, or sets the image and quantity
 * text. Disabling or pausing resets the dissolve effect back to the plain image.
 */
using System.Linq;
using UnityEngine;

public class TestCardsAppCollectGUI : CardsAppCollectGUI
{
    [SerializeField] protected GameObject dissolveItemEffect;
    
    protected override void OnDisable()
    {
        GoToStartDissolveAnim();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            GoToStartDissolveAnim();
        }
    }

    protected override void InitAfterEnable()
    {
        var priorData = CollectGUIController.Instance.PriorityCollectData();

        if (priorData != null && priorData.collectGuiType == collectGuiType)
        {
            Show(priorData);
        }
        else
        {
            // The questIndex >= 0 check comes before the RunningQuests lookup, so entries without
            // a quest are dropped before they are indexed.
            var lastCollectData = CollectGUIController.Instance.CollectDataList.LastOrDefault(collect => 
                collect.collectGuiType == collectGuiType &&
                collect.GetPriorityData().questIndex >= 0 &&
                !(QuestController.Instance.RunningQuests[collect.GetPriorityData().questIndex].Quest is Assets.Scripts.Quests.AnswerQuest));
            if (lastCollectData != null)
            {
                Show(lastCollectData);
            }
            else
            {
                Off();
            }
        }

        // The widget registers with the controller on every enable, after it has chosen what to
        // show.
        CollectGUIController.Instance.AddCollectGUI(this);
    }
    
    private void Show(CollectData collectData)
    {
        remainQuantity = collectData.remainQuantity;
        quantityForComplete = collectData.quantity;

        // An empty image path or a remaining quantity of zero or less counts as finished.
        // Coroutines can't start on an inactive object, so in that case it turns off at once.
        if (string.IsNullOrEmpty(collectData.itemImagePath) || collectData.remainQuantity <= 0)
        {
            _resourceImage.gameObject.SetActive(false);
            dissolveItemEffect.SetActive(true);
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(ShowEffectAfterMoveEnergy(Off));
            }
            else
            {
                Off();
            }
            return;
        }
        
        _resourceImage.SetImage(collectData.itemImagePath);
        if (collectData.showQuantity)
        {
            // The collected amount is passed in; with quantity 5 and remaining 3, that is 2.
            if (NeedAnimationText(quantityForComplete - collectData.remainQuantity))
            {
                StartCoroutine(ShowEffectAfterMoveEnergy());
            }
            else
            {
                GoToStartTextAnimation();
                SetCardsAppText();
            }
        }
        else
        {
            GoToStartTextAnimation();
            SetText("");
        }

        _model.SetActive(true);
    }

    public override void On(CollectData collectData)
    {
        var priorData = CollectGUIController.Instance.PriorityCollectData();
        var questIndexes = collectData.GetPriorityData();
        // Data without a quest is ignored. Non-priority data is also ignored when its quest is an
        // AnswerQuest or when priority data of this type already holds the widget.
        if (questIndexes.questIndex < 0 ||
            (!questIndexes.questPriority &&
             (QuestController.Instance.RunningQuests[questIndexes.questIndex].Quest
              is Assets.Scripts.Quests.AnswerQuest ||
              priorData != null && priorData.collectGuiType == collectGuiType)))
        {
            return;
        }

        Show(collectData);
    }

    public override void Off()
    {
        GoToStartDissolveAnim();
        _model.SetActive(false);
        SetText("");
    }

    protected void GoToStartDissolveAnim()
    {
        // The effect field may be unassigned, so the reset runs only when it is set.
        if (dissolveItemEffect != null)
        {
            dissolveItemEffect.SetActive(false);
            _resourceImage.gameObject.SetActive(true);
        }
    }
}
