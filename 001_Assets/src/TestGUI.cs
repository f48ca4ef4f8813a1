/*
 * A card in the tests list that shows one test: its energy reward, earned stars, shuffled
 * pictures, a purchase cover when the test is not bought, and a sand clock while a blocked test
 * counts down to its unblock time. SetData drives all of it: it copies the data, rebuilds the
 * visuals and, for a blocked test outside the current lesson, waits until the test view and this
 * card are visible before starting ClockJob. ClockJob ticks once per real-time second and mirrors
 * its state onto TestView when this card is the target. It unblocks and saves the test when the
 * countdown reaches zero. setDataVersion lets a newer SetData call cancel an older one that is
 * still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UniRx.Async;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class TestGUI : DataBinded
{
    public TestData TestData { get; protected set; }

    [SerializeField] protected Slider              energyBar;
    [SerializeField] protected Text                energyText;
    [SerializeField] protected Image noTargetImage;
    [SerializeField] protected List<SVGImage>      images;
    [SerializeField] protected List<GameObject>    stars;
    [SerializeField] protected GameObject starHolder;
    [SerializeField] protected Animator            lockAnimator;
    [SerializeField] protected Animator            bigClockAnimator;
    [SerializeField] protected GridLayoutGroup imagesGrid;

    //hide elements for purchase test
    [Header("PurchaseWindow")] [SerializeField]
    protected GameObject noPurchasingTest;

    [SerializeField] protected ResourceImage purchaseImage;

    [Header("Clock")] [SerializeField] private Slider sandClock;

    [SerializeField] private List<GameObject> blockedObjects;
    [SerializeField] private GameObject       clock;

    [Header("NoInternetWindow")] [SerializeField]
    private GameObject noInternetMessage;

    /// <summary>
    /// Grid cell side used when the test has exactly one picture; any other count uses
    /// MANY_IMAGES_SIDE_SIZE.
    /// </summary>
    private const int ONE_IMAGE_SIDE_SIZE = 140;
    private const int MANY_IMAGES_SIDE_SIZE = 70;

    /// <summary>
    /// True when at least one star object is active.
    /// </summary>
    public bool starsShowed => stars.Any(obj => obj.activeSelf);

    /// <summary>
    /// The card counts as selected while noTargetImage is disabled, which ShowTargetMark does and
    /// HideTargetMark undoes.
    /// </summary>
    public bool selectedTest => !noTargetImage.enabled;

    /// <summary>
    /// Zero duration; ClockJob treats a remaining span at or below it as the end of the countdown.
    /// </summary>
    private readonly TimeSpan nullTimeSpan = new TimeSpan(0, 0, 0, 0);
    /// <summary>
    /// Per-frame work run from LateUpdate. EnergyGoToMainEnergyBar sets it, and it clears itself
    /// when done or when the card is disabled.
    /// </summary>
    Action lateUpdateAction;
    /// <summary>
    /// Incremented on every SetData. A SetData still awaiting compares its captured copy against
    /// this and quits if a newer call has happened.
    /// </summary>
    private int setDataVersion;

    protected virtual void OnEnable()
    {
        // Resets the big clock parameter so a ShakeLock cut short by disabling does not leave the
        // clock half shown.
        bigClockAnimator.SetFloat(ClockBigNormalizedTime, 0f);

        if (images.All(obj => obj.sprite == null))
        {
            DisableAllImages();
        }
    }

    /// <summary>
    /// StopAllCoroutines stops any ClockJob from the previous data before the card is rebound.
    /// BaseSetDataTestGUI must run first because every later step reads TestData. Null data leaves
    /// the card with cleared sprites and nothing else updated.
    /// </summary>
    public override async void SetData(object data)
    {
        StopAllCoroutines();
        var version = ++setDataVersion;

        BaseSetDataTestGUI(data);

        if (data == null)
        {
            return;
        }

        // Stars are hidden while a lesson is playing.
        ShowStars(LessonPlayerController.PlayingLesson == null);
        SetStars();

        HideTargetMark();
        SetEnergy();
        DisableAllImages();

        // An unbought test shows only its purchase cover. Pictures, the clock and the no-internet
        // message stay hidden, and no countdown starts.
        if (ShowPurchaseWindow())
        {
            clock.SetActive(false);
            noInternetMessage.SetActive(false);
            return;
        }

        SetImages();
        SetScaleImagesInGrid();

        //если был счетчик не возвращать тест пользователю.
        if (TestController.Instance.BlockedTest(TestData._id) &&
            !TestController.Instance.FailedTest(TestData._id) &&
            !TestController.Instance.TestInCurrentLesson(TestData) &&
            !QuestController.Instance.TryGetHighPriorityQuest("BigOpenTheme").Item1)
        {
            // Waits for the test view to be visible and this card to be active before starting the
            // clock; it polls every 300 ms and stops if the card gets new data.
            while (!TestView.Instance.TestsIsShowed || !isActiveAndEnabled)
            {
                await UniTask.Delay(300);
                // After an await the card may have been destroyed, which `this == null` catches
                // for Unity objects, or rebound, which the version check catches.
                if (this == null || version != setDataVersion)
                {
                    return;
                }
            }
            StartCoroutine(ClockJob());
        }
        else
        {
            // The test is unblocked, failed, part of the current lesson, or a BigOpenTheme
            // high-priority quest is active, so no timer state is shown.
            clock.SetActive(false);
            noInternetMessage.SetActive(false);
            SetStateBlockedObjects(false);
        }
    }

    /// <summary>
    /// Clears sprites before the new data is stored, so old pictures cannot show while new ones
    /// load. TestData is built as a new instance from the passed one. Subclasses call this instead
    /// of SetData to skip stars, energy and the clock.
    /// </summary>
    protected void BaseSetDataTestGUI(object data)
    {
        base.SetData(data);
        NullifyAllImages();
        TestData = data == null ? null : new TestData(data as TestData);
    }

    /// <summary>
    /// Exactly one picture gets the large cell; zero or several get the small one.
    /// </summary>
    private void SetScaleImagesInGrid()
    {
        if (TestData.Images.Count == 1)
        {
            imagesGrid.cellSize = new Vector2(ONE_IMAGE_SIDE_SIZE, ONE_IMAGE_SIDE_SIZE);
            return;
        }

        imagesGrid.cellSize = new Vector2(MANY_IMAGES_SIDE_SIZE, MANY_IMAGES_SIDE_SIZE);
    }

    /// <summary>
    /// Bounded by both the test's picture list and the number of image slots. For example, 5
    /// pictures and 4 slots fill only 4.
    /// </summary>
    private bool SetImagesIteratorCondition(int i)
    {
        return i < TestData.Images.Count && i < images.Count;
    }

    /// <summary>
    /// Picture i is placed in slot randomIndexes[i], so pictures appear in shuffled slots. For
    /// example, with 3 pictures and a shuffle of [2, 0, 1], picture 0 goes to slot 2. Each picture
    /// is requested from PictureRepository, and the callback shows the cached sprite or falls back
    /// to loading the PNG variant.
    /// </summary>
    public virtual void SetImages()
    {
        List<int> randomIndexes = new List<int>();
        for (var i = 0; SetImagesIteratorCondition(i); i++)
        {
            randomIndexes.Add(i);
        }
        randomIndexes.Shuffle();

        for (var i = 0; SetImagesIteratorCondition(i); i++)
        {
            // The callback may run after the loop has moved on, and a C# for-loop variable is
            // shared across iterations, so the index is copied here.
            var imageIndex = i;
            PictureRepository.Instance.TryGetAndPut(TestData.Images[i], PictureRepository.GetFactPicturePath(TestData.Images[i]), async cachedPicture =>
            {
                if (cachedPicture.sprite != null)
                {
                    var cachedObj = cachedPicture;

                    images[randomIndexes[imageIndex]].sprite = cachedObj.sprite;
                    images[randomIndexes[imageIndex]].gameObject.SetActive(true);
                    return;
                }

                // No cached sprite is available, so the PNG form of the picture path is loaded
                // through GetLessonPicture into the same slot.
                cachedPicture = await PictureRepository.Instance.GetLessonPicture(
                    PictureRepository.ChangeExtensionToPNG(TestData.Images[imageIndex]), images[randomIndexes[imageIndex]]);
                {
                    var cachedObj = cachedPicture;

                    images[randomIndexes[imageIndex]].sprite = cachedObj.sprite;
                    images[randomIndexes[imageIndex]].gameObject.SetActive(true);
                }
            }, images[randomIndexes[i]]);
        }
    }

    /// <summary>
    /// When the test is not purchased, shows the cover with the description image of its dlc, or an
    /// empty path if PurchasesData has no entry for that dlc. A true result tells SetData to stop
    /// there.
    /// </summary>
    protected virtual bool ShowPurchaseWindow()
    {
        if (TestController.Instance.TestNotPurchased(TestData))
        {
            SetStateBlockedObjects(true);
            noPurchasingTest.SetActive(true);
            purchaseImage.SetImage(CardsAppPurchaseController.Instance.PurchasesData.ContainsKey(TestData.dlc) ?
                PurchaseGUI.GetPathDescriptionImage(CardsAppPurchaseController.Instance.PurchasesData[TestData.dlc].contentDlcData.image) :
                "");

            return true;
        }

        noPurchasingTest.SetActive(false);

        return false;
    }
    private void SetStars()
    {
        // Hides every star first so a test with fewer stars than the previous one shows no
        // leftovers.
        SetStateStars(false, stars.Count);

        var testCompletionData = SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(TestData._id);
        if (testCompletionData == null)
        {
            return;
        }

        int starQuantity = testCompletionData.quantity;
        if (starQuantity <= 0)
        {
            return;
        }

        // For example, a quantity of 2 with 3 star objects shows the first 2. SetStateStars caps
        // any larger quantity at stars.Count.
        SetStateStars(true, starQuantity);
    }

    public void SetStateStars(bool show, int starQuantity)
    {
        for (int i = 0; i < starQuantity && i < stars.Count; i++)
        {
            stars[i].SetActive(show);
        }
    }

    protected void ShowStars(bool show)
    {
        starHolder.SetActive(show);
    }

    /// <summary>
    /// Drains energyBar by 15 units per second, scaled by Time.deltaTime, so a full bar of 15
    /// empties in about one second. The action removes itself once the value drops to 0.01 or
    /// below.
    /// </summary>
    public void EnergyGoToMainEnergyBar()
    {
        lateUpdateAction = delegate ()
        {
            energyBar.value -= 15f * Time.deltaTime;
            if (energyBar.value <= 0.01f)
            {
                lateUpdateAction = null;
            }
        };
    }

    private void LateUpdate()
    {
        lateUpdateAction?.Invoke();
    }

    private void OnDisable()
    {
        // Dropping the action means a drain that was running does not resume when the card is
        // enabled again.
        lateUpdateAction = null;
    }

    public void StartTest()
    {
        var testController = TestController.Instance;

        // Ignores the click while this test is already playing, while the controller is not ready,
        // or during the button cooldown.
        if (testController.IsTestPlayingNow(TestData) || !testController.TestReadyToInteract || testController.CoolDownButtonClick)
        {
            return;
        }

        testController.ShutUpNpc();
        testController.SilentStopDelayTest();
        AudioManager.ClickSound();
        testController.testEventDetails?.FlippedTest(testController.BlockedTest(TestData._id));
        // Once the controller has started the test, the test UI opens in blocked mode only for a
        // test that is blocked and not failed, and this card is marked as the target.
        StartCoroutine(testController.StartTest(TestData, () =>
        {
            TestView.Instance.SetStateUI(true, TestData, testController.BlockedTest(TestData._id) && !testController.FailedTest(TestData._id));
            ShowTargetMark();
            testController.TestGuiView.UpdatePageText();
            testController.ShowPurchaseWindow(TestData, false);
        }));
    }

    //используется для тем
    public void StartTestFromTheme()
    {
        QuestController.ShutUpEveryoneNPC();
        TestView.Instance.ShowTestView(true);
        TestController.Instance.TestByAvailableTestsByTag(ThemeViewController.Instance.CurrentTheme, TestData);
    }

    public virtual void SetEnergy()
    {
        // Energy is hidden during a lesson. Otherwise the bar's range is 0 to 15 and it shows the
        // test's energy reward, formatted with the invariant culture.
        if (LessonPlayerController.PlayingLesson != null)
        {
            energyBar.gameObject.SetActive(false);
            return;
        }

        energyBar.gameObject.SetActive(true);
        energyBar.maxValue = 15;
        energyBar.value = TestController.Instance.CalculateEnergyRewards(TestData);

        energyText.text = energyBar.value.ToString(CultureInfo.InvariantCulture);
    }

    public virtual void HideTargetMark()
    {
        // noTargetImage and the last blocked object are toggled together. Last() needs
        // blockedObjects to have at least one entry.
        noTargetImage.enabled = true;
        blockedObjects.Last().SetActive(true);
    }

    public virtual void ShowTargetMark()
    {
        noTargetImage.enabled = false;
        blockedObjects.Last().SetActive(false);
    }

    //выключает все картинки 
    protected void DisableAllImages()
    {
        images.ForEach(image => image.gameObject.SetActive(false));
    }

    protected void NullifyAllImages()
    {
        images.ForEach(image => image.sprite = null);
    }

    /// <summary>
    /// While the stored unblock time is earlier than TimeChecker.customDateTimeForControl, the
    /// no-internet state is shown and the check repeats every second. The countdown then begins
    /// from the server time.
    /// </summary>
    IEnumerator ClockJob()
    {
        SetStateBlockedObjects(true);

        while (TestController.Instance.TestsWithUsedAttempt[TestData._id].unBlockTime < TimeChecker.customDateTimeForControl)
        {
            ShowNoInternetObjects();
            yield return new WaitForSecondsRealtime(1f);
        }

        noInternetMessage.SetActive(false);

        if (!noTargetImage.enabled)
        {
            TestView.Instance.ShowStateByInternetConnect(false);
        }

        var blockedTestData = TestController.Instance.TestsWithUsedAttempt[TestData._id];
        // Remaining time is measured from the last server time and then reduced by one step per
        // loop rather than recomputed.
        var timeSpanBeforeUnBlock = blockedTestData.unBlockTime.Subtract(TimeChecker.LastTimeFromServerWithTicks);
        DateTime answeringTime;

        {
            var testCompletionData = SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(TestData._id);
            // answeringDateTime must match this exact pattern in the invariant culture; any other
            // text throws from ParseExact.
            answeringTime = DateTime.ParseExact(testCompletionData.answeringDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
        }

        // The sand clock spans the minutes from answering to unblocking. For example, answered at
        // 10:00 and unblocking at 10:30 gives a maximum of 30, and at 10:12 the value is 12.
        float sandClockMaxValue = (float)blockedTestData.unBlockTime.Subtract(answeringTime).TotalMinutes;
        sandClock.maxValue = sandClockMaxValue;

        clock.SetActive(true);

        while (blockedTestData.blocked)
        {
            sandClock.value = (float)TimeChecker.LastTimeFromServerWithTicks.Subtract(answeringTime).TotalMinutes;
            if (!noTargetImage.enabled)
            {
                TestView.Instance.TimeActivate(true);
                TestView.Instance.ClockJob(sandClockMaxValue, sandClock.value, timeSpanBeforeUnBlock);
            }

            yield return new WaitForSecondsRealtime(1f);

            timeSpanBeforeUnBlock = timeSpanBeforeUnBlock.Add(TestView.minusOneSecond);

            // When the countdown ends and CheckUnBlockTest passes, the test is unblocked and
            // saved, and a selected card also triggers the active test's delayed quest line. If
            // the check fails, the no-internet state is shown, content is refreshed, and a fresh
            // ClockJob restarts the whole sequence after one second.
            if (timeSpanBeforeUnBlock <= nullTimeSpan)
            {
                if(TestController.Instance.CheckUnBlockTest(TestData._id))
                {
                    TestController.Instance.UnBlockTest(TestData._id);
                    SaveController.Instance.SaveObject();

                    if (noTargetImage.enabled)
                    {
                        break;
                    }

                    TestController.Instance.ActiveTest.SayQuestWithDelay();
                    break;
                }

                ShowNoInternetObjects();
                ContentController.Instance.ShduchenUpdateForgottenContent();
                    
                yield return new WaitForSecondsRealtime(1f);

                StartCoroutine(ClockJob());
                yield break;
            }
        }

        // Reached after the block ends. It hides the card's clock, turns off the TestView timer if
        // this card is the target, and hides the blocked objects.
        clock.SetActive(false);

        if (!noTargetImage.enabled)
        {
            TestView.Instance.TimeActivate(false);
            TestView.Instance.ClockActivate(false);
        }

        SetStateBlockedObjects(false);
    }

    /// <summary>
    /// Replaces the clock with the no-internet message, and mirrors that state onto TestView when
    /// this card is selected.
    /// </summary>
    private void ShowNoInternetObjects()
    {
        noInternetMessage.SetActive(true);
        clock.SetActive(false);

        if (!noTargetImage.enabled)
        {
            TestView.Instance.ShowStateByInternetConnect(true);
        }
    }

    //включает и выключает отображение объета если таймер
    private void SetStateBlockedObjects(bool active)
    {
        foreach (var obj in blockedObjects)
        {
            obj.SetActive(active);
        }
    }

    /// <summary>
    /// Animator parameter ids are hashed once and shared by all cards.
    /// </summary>
    private static readonly int Shake = Animator.StringToHash("Shake");
    private static readonly int ClockBigNormalizedTime = Animator.StringToHash("clockBigNormalizedTime");

    /// <summary>
    /// Plays the negative sound and shakes the lock for one second. It also moves the big clock
    /// parameter one damped step toward 0.5, then resets both.
    /// </summary>
    public async void ShakeLock()
    {
        AudioManager.instance.Play("Negative sound");
        lockAnimator.SetBool(Shake, true);
        //только для тем bigClockAnimator отвечал за отображение круга с часами на большой карточке теста
        bigClockAnimator.SetFloat(ClockBigNormalizedTime, 0.5f, 1, 10 * Time.deltaTime);
        await UniTask.Delay(1000);
        bigClockAnimator.SetFloat(ClockBigNormalizedTime, 0f);
        lockAnimator.SetBool(Shake, false);
    }

    //темы
    public virtual void NoInternetMarkerDisable(bool disable)
    {

    }
}
