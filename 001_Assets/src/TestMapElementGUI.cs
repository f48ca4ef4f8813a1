/*
 * One theme spot on the level map. SetData binds a theme name, fills the card and test count
 * texts, and lights 0 to 4 stars from saved test completions. A null value only sends the spot
 * home. GoToCenter and GoToHome drive the animator and motion manager between the origin and the
 * position saved in Start, using local scale above 1.25 as the sign that the spot is enlarged. A
 * blocking object covers it while it is centred.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TestMapElementGUI : DataBinded
{
    public string ThemeName => themeName;

    [SerializeField] private Text aboutCardsText;
    [SerializeField] private Text aboutTestsText;
    [SerializeField] private List<GameObject> stars;
    [SerializeField] private CardsAppDeckSelector deckSelector;
    [SerializeField] private GameObject blockedClickObj;
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private DisableAnimManagerAfterMotion animManager;
    [SerializeField] private Animator animator;

    private static readonly int ToHome = Animator.StringToHash("toHome");
    private static readonly int ToCenter = Animator.StringToHash("toCenter");

    private const string DECK_PATH = "image/decks/";
    private const string SEPARATOR = "/";

    private int receivedCards, availableCards, completeTests, availableTests;
    private Vector3 startingPosition;
    private string themeName;

    private void Start()
    {
        SetUpStartPosition();
    }

    private void SetUpStartPosition()
    {
        // The home position used by GoToHome, saved once when the object starts.
        startingPosition = rectTransform.anchoredPosition;
    }


    public override void SetData(object data)
    {
        base.SetData(data);

        if (data == null)
        {
            // A null value leaves themeName unchanged and only returns the spot home.
            GoToHome();
            return;
        }

        themeName = data as string;
        InitializationMapElement();
    }

    private void InitializationMapElement()
    {
       deckSelector.SetData(themeName);
       InitTexts();
       InitStars();
       GoToHome();
    }

    private void InitTexts()
    {
        // Example: 3 cards received out of 10 facts for the tag gives "3/10". A test counts as
        // complete when its saved attempts value is above -1.
        receivedCards = SaveController.Instance.GameDataContainer.GetCardsByTag(themeName).Count;
        availableCards = FactsController.Instance.GetFactsByTag(themeName).Count;
        availableTests = TestsRepository.Instance.TestsByTag[ThemeName].Count;
        completeTests = TestsRepository.Instance.TestsByTag[themeName]
            .Count(test => SaveController.Instance.GetGameDataFromSave.TestAttempts(test._id) > -1);

        aboutCardsText.text = receivedCards.ToString(CultureInfo.InvariantCulture) + "/" + availableCards.ToString(CultureInfo.InvariantCulture);
        aboutTestsText.text = completeTests.ToString(CultureInfo.InvariantCulture) + "/" + availableTests.ToString(CultureInfo.InvariantCulture);
    }

    private void InitStars()
    {
        // All stars are hidden first, then the first activeStars are turned back on.
        SetStateStars(false, stars.Count);
        // A theme with no test list keeps zero stars.
        if (!TestsRepository.Instance.TestsByTag.ContainsKey(themeName)) return;
        int activeStars = CalculationActiveStars;
        if (activeStars <= 0) return;
        SetStateStars(true, activeStars);
    }

    private int CalculationActiveStars
    {
        get
        { 
            // Stars rise with the lowest completion count across the theme's tests. Example with
            // counts 2, 3 and 5 on three tests: all are at least 1 and 2, only two reach 3, so the
            // result is 2. With zero tests every check passes and the result is 4.
            if (completeTests < availableTests) return 0;
            
            if (TestsRepository.Instance.TestsByTag[themeName]
                    .Count(test => SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(test._id).quantity >= 1) < availableTests) return 0;
            
            if (TestsRepository.Instance.TestsByTag[themeName]
                    .Count(test => SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(test._id).quantity >= 2) < availableTests) return 1;
            
            if (TestsRepository.Instance.TestsByTag[themeName]
                    .Count(test => SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(test._id).quantity >= 3) < availableTests) return 2;
            
            if (TestsRepository.Instance.TestsByTag[themeName]
                    .Count(test => SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(test._id).quantity >= 4) >= availableTests) return 4;
            
            return 3;
        }
    }

    private void SetStateStars(bool show, int starQuantity)
    {
        // Capped at stars.Count, so a larger quantity cannot index past the list.
        for (int i = 0; i < starQuantity && i < stars.Count; i++)
        {
            stars[i].SetActive(show);
        }
    }

    public void OpenTheme()
    {
        // Closing comes first, so the test-view check below sees the state left by the map's close
        // step.
        TestMapController.Instance.CloseMap();

        if (TestView.Instance.TestsIsShowed)
        {
            TestView.Instance.ShowTestView(false);
        }

        // Switching away from a different non-empty theme resets the grey animation and the click
        // animation on all cards.
        if (ThemeViewController.Instance.CurrentTheme != themeName && !string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme))
        {
            ThemeViewController.Instance.ResetStateGreyAnimationCards();
            ThemeViewController.Instance.DisableClickAnimationForAllCards();
        }
    }

    public void ShowBlockedObject(bool show)
    {
        blockedClickObj.SetActive(show);
    }

    public void GoToCenter()
    {
        // The blocker is shown even when the early return skips the motion.
        ShowBlockedObject(true);
        // A scale above 1.25 is taken to mean the spot is already enlarged, so nothing is
        // restarted.
        if (rectTransform.localScale.x > 1.25f) return;
        animManager.SetTarget(new Vector3(0, 0, 0));
        animManager.enabled = true;
        animator.enabled = true;
        animator.SetBool(ToCenter, true);
        animator.SetBool(ToHome, false);
        // Once centred, the deck is unlocked and stops listening for energy changes. GoToHome
        // links it again.
        deckSelector.IsLocked = false;
        deckSelector.UnLinkingToEnergyChanged();
    }

    public void GoToHome()
    {
        // Only an enlarged spot animates back to its start position. A spot at normal size just
        // has its blocker hidden.
        if (rectTransform.localScale.x > 1.25f)
        {
            animManager.SetTarget(startingPosition);
            animator.SetBool(ToCenter, false);
            animator.SetBool(ToHome, true);
            animManager.enabled = true;
            deckSelector.LinkingToEnergyChanged();
        }
        else
        {
            ShowBlockedObject(false);
        }
    }

    public void DisableAnimator()
    {
        // Stops the animator and removes the blocker.
        animator.enabled = false;
        ShowBlockedObject(false);
    }
}
