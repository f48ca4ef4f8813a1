/*
 * Collection-progress widget that shows gathered items as "done/total" and animates the label when
 * the count rises. On decides whether the incoming data may take over the widget, stores the
 * remaining and required quantities, and then either hides the widget or sets the item image and
 * text. A visible widget plays the count animation before hiding. The label text doubles as state:
 * its number before the slash is compared with the new count to decide on animation, and an
 * out-of-range number switches the widget off. While a lesson is playing, enabling the widget
 * turns it off instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardsAppCollectGUI : CollectGUI
{
    [SerializeField] private Animator guiAnimator;
    [SerializeField] private Animator collectText;
    
    private static readonly int ScaleGUI = Animator.StringToHash("ScaleGUI");
    private readonly Vector3 startTextScale = new Vector3(1f, 1f, 1f);
    private const string SLASH = "/";
    /// <summary>
    /// Required total; -1 until the first On call supplies one.
    /// </summary>
    protected int quantityForComplete = -1;

    protected override void OnEnable()
    {
        if (LessonPlayerController.PlayingLesson != null)
        {
            Off();
        }
        else
        {
            base.OnEnable();
        }
    }

    public override void On(CollectData collectData)
    {
        var currentData = CollectGUIController.Instance.PriorityCollectData();
        // Non-quest data yields when another collect entry currently has priority and this widget
        // either accepts any items or shares that entry's GUI type.
        if (!collectData.GetPriorityData().questPriority && currentData != null)
        {
            if (collectGuiType == CollectGuiType.AnyItems || currentData.collectGuiType == collectGuiType)
            {
                return;
            }
        }
        
        remainQuantity = collectData.remainQuantity;
        quantityForComplete = collectData.quantity;
        
        // A missing image or nothing left to collect ends the display.
        if (string.IsNullOrEmpty(collectData.itemImagePath) || collectData.remainQuantity <= 0)
        {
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
            GoToStartTextAnimation();
            // Example: quantity 5 and remaining 2 give 3 collected; if the label still reads "2/5"
            // the count rose and the animation runs, otherwise the text is set at once.
            if (NeedAnimationText(quantityForComplete - collectData.remainQuantity))
            {
                StartCoroutine(ShowEffectAfterMoveEnergy());
            }
            else
            {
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

    protected void SetCardsAppText()
    {
        // Collected over required, e.g. remaining 2 of 5 gives "3/5".
        _text.text = (quantityForComplete - remainQuantity) + SLASH + quantityForComplete;
    }

    protected bool NeedAnimationText(int completeQuantity)
    {
        // The leading number is read only when the first separator sits at index 1 or later, so an
        // empty label or one starting with a slash never triggers the animation.
        var remainQuantityIndex = _text.text.IndexOfAny(PictureRepository.SLASHES);
        return gameObject.activeInHierarchy
               && !string.IsNullOrEmpty(_text.text) 
               && remainQuantityIndex > 0 
               && Convert.ToInt32(_text.text.Substring(0, remainQuantityIndex)) < completeQuantity;
    }

    protected bool NotValidText
    {
        get
        {
            var firstCount = _text.text.IndexOfAny(PictureRepository.SLASHES);
            var first = firstCount > 0 ? Convert.ToInt32(_text.text.Substring(0, firstCount)) : -1;
            // Invalid when the label is non-empty and its leading number is absent (-1) or already
            // at or above the required total, e.g. "5/5" with a total of 5.
            return !string.IsNullOrEmpty(_text.text) && (first < 0 || first >= quantityForComplete);
        }
    }

    protected void GoToStartTextAnimation()
    {
        // Clears any running effect and resets animator, text scale and colour before a new state
        // is applied, so effects never overlap.
        StopAllCoroutines();
        FinishAnims();

        if (NotValidText)
        {
            Off();
        }
    }

    protected IEnumerator ShowEffectAfterMoveEnergy(Action afterAnim = null)
    {
        guiAnimator.SetBool(ScaleGUI, true);
        collectText.enabled = true;
        // Sequence: scaling starts, the text updates after 0.75 s, the animations reset after
        // another 1.75 s, and the optional callback runs 0.3 s later.
        yield return new CustomWaitForSecondsRealtime(0.75f);
        SetCardsAppText();

        yield return new CustomWaitForSecondsRealtime(1.75f);
        FinishAnims();
        yield return new CustomWaitForSecondsRealtime(0.3f);
        afterAnim?.Invoke();
    }
    
    private void FinishAnims()
    {
        guiAnimator.SetBool(ScaleGUI, false);
        collectText.enabled = false;
        SetStartTextAnimConfig();
    }

    private void SetStartTextAnimConfig()
    {
        _text.gameObject.transform.localScale = startTextScale;
        _text.color = Color.white;
    }

    protected virtual void OnDisable()
    {
        // Resets the effect state so a widget disabled mid-animation is not left scaled, and turns
        // it off if its label is out of range.
        GoToStartTextAnimation();
    }

    public void RepeatTaskQuest()
    {
        // Nothing is repeated once no items remain to collect.
        if (remainQuantity < 1)
        {
            return;
        }

        QuestController.ShutUpEveryoneNPC();
        // The priority quest's NPC gets the first chance to react to the remaining count; the
        // quest task is repeated only when it does not react.
        if (!QuestController.Instance.GetHighPriorityQuest().Npc.React(remainQuantity))
        {
            QuestController.Instance.RepeatTaskQuest();
        }
    }
}
