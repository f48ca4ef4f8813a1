/*
 * School variant of the fact window, used in lesson creation and lesson editing. A fact shown with
 * a position in the theme view can be browsed forward or backward with wrap-around, and the one
 * playing is closed with a not-fully-listened callback first. It links the fact to the lesson
 * management GUI and, while that GUI is active, keeps the fact open after playback instead of
 * hiding it. For exercise facts in the theme or lesson windows, it exposes a repetitions field
 * whose value is saved per fact id in the settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FactGUICardsAppSchool :
    FactGUI,
    IBrowseLessonElement
{
    [SerializeField] private GameObject browsingButtons;

    [Header("Browsing lesson elements")]
    [SerializeField] private GameObject browsingLessonElements;
    [SerializeField] private Button nextLessonElement;
    [SerializeField] private Button prevLessonElement;

    [Header("For Articulation Gym")]

    [SerializeField] private IntPropertyInputField repetitionsInputField;
    /// <summary>
    /// Key of the message shown after the repetitions change.
    /// </summary>
    protected const string CHANGES_REPETITIONS = "interface_label_1184";
    [SerializeField]
    private float repetitionsMessgeDisplayedTime = 5;

    const string EVENT_LOCATION = "FactGUICardsAppSchool";

    protected FactEventDetails factEventDetails;
    /// <summary>
    /// Index of the shown fact in CardsViewBase.DataElements. It is -1 when the fact was not opened
    /// from the view, and that value hides the browsing buttons.
    /// </summary>
    protected int factPositionInView = -1;

    protected bool IsInCreateLessonWindow => CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.ThemesWindow;
    protected bool IsInEditorLessonWindow => CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.CurrentLessonWindow;
    /// <summary>
    /// False when no lesson management GUI of type Fact exists.
    /// </summary>
    private bool IsActiveLessonManage => LessonManageGUIController.Instance.GUIByType("Fact")?.GuiActiveSelf ?? false;

    public new static FactGUICardsAppSchool Instance
    {
        // Yields null when the registered FactGUI is a different subclass.
        get { return FactGUI.Instance as FactGUICardsAppSchool; }
    }

    protected override void Awake()
    {
        // The first instance wins and later ones are destroyed, unless
        // PreloaderContent.outOfAccount is set, in which case the newest one takes over.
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

    public override void Show(Fact fact, Action<FactGUI.FactListenData> callback)
    {
        if (CardsAppSchoolController.Instance.CheckingShowToolBar)
        {
            // Hides the upper UI for the fact and appends a handler that shows it again after the
            // fact ends. Adding to a null delegate simply yields the new handler.
            callback += fullListen => CardsAppSchoolController.Instance.ShowUpperUI();
            CardsAppSchoolController.Instance.ShowUpperUI(false, false);
        }

        // factPositionInView is not set by this overload, so after SimpleModeHide it stays -1 and
        // no browsing buttons appear.
        BrowsingButtonsShow();
        BrowseLessonElementHandler.BrowsingLessonElementsShow(this);
        base.Show(fact, callback);

        ChooseNPC();

        SetUpRepetitionsField();
    }

    public override void Show(Fact fact, Action<FactGUI.FactListenData> callback, int factPositionInView)
    {
        CardsAppSchoolController.Instance.HardStopSearchWaiting();
        CardsAppSchoolController.Instance.HideCurrentAnyPicturesView();

        // The position is stored before the buttons are evaluated, because BrowsingButtonsShow and
        // browsing both read it.
        this.factPositionInView = factPositionInView;
        base.Show(fact, callback, factPositionInView);

        ChooseNPC();
        LinkLessonGUI();

        BrowsingButtonsShow();
        BrowseLessonElementHandler.BrowsingLessonElementsShow(this);

        if (IsActiveLessonManage) LessonManageGUIController.Instance.GUIByType("Fact").SetInteractableButtons();

        SetUpRepetitionsField();
    }

    protected override void SimpleModeHide(bool fullListening)
    {
        // Clears the position so a later Show without one does not offer browsing.
        factPositionInView = -1;
        ShowThemeNPC();

        CardsAppSchoolController.Instance.HideCurrentAnyPicturesView(false);
        base.SimpleModeHide(fullListening);
    }

    protected override void ShowTestIRA()
    {
        base.ShowTestIRA();
        // The theme speaker NPC is hidden while the test is shown.
        QuestController.GetNPC("IRA_THEME_SPEAKER").Hide();
    }

    public override void ShowThemeNPC()
    {
        base.ShowThemeNPC();
        CardsAppSchoolController.Instance.ShowThemeIRA();
    }

    public override void AfterPlayFactSpeech(bool fullListening)
    {
        // Partial listening ends here without playing the sound or hiding.
        if (!fullListening)
            return;

        if (IsActiveLessonManage)
        {
            // Under lesson management, a sound is played only if the fact has one, and the fact
            // stays open.
            if (!String.IsNullOrEmpty(Fact.sound))
            {
                PlayOrDownloadSound();
            }
        }
        else HideOrPlaySound();
    }

    protected override void AfterPlaySound(bool fullListened)
    {
        // Base handling after the sound runs only outside lesson management.
        if(!IsActiveLessonManage)
            base.AfterPlaySound(fullListened);
    }

    protected override IEnumerator ShowExerciseSlides()
    {
        yield return StartCoroutine(WaitPlayExerciseSlides());

        FinishExerciseFact((fullListening) =>
        {
            // The fact window is hidden after the exercise only when no lesson management GUI is
            // active.
            if (!IsActiveLessonManage)
                Hide(true);
        });
    }

    protected void SetUpRepetitionsField()
    {
        bool isExercise = Fact.type == Fact.FactType.EXERCISE.ToString();
        bool ShowingRepetitions = !HasIgnoreRepetitionOptions;
        bool infoWindowsIsShow = IsInCreateLessonWindow || IsInEditorLessonWindow;
        // For example, an exercise fact opened in the themes window shows the field, unless
        // HasIgnoreRepetitionOptions is set.
        bool canSetCustomRepetitions = infoWindowsIsShow && isExercise && ShowingRepetitions;
        if (canSetCustomRepetitions)
        {
            EnableRepetitionsField();
        }
        else
        {
            DisableRepetitionsField();
        }
    }

    protected void EnableRepetitionsField()
    {
        var utility = new LessonCustomRepetitionsUtility(Fact);
        int factExerciseRepetitions = utility.GetFactExerciseRepetitions();
        repetitionsInputField.SetValue(factExerciseRepetitions.ToString());
        repetitionsInputField.SetActive(true);
        // The listener is attached on enable and removed on disable, so edits are handled only
        // while the field is visible.
        repetitionsInputField.OnEndEdit.AddListener(HandleChangesRepetitions);
    }

    protected void DisableRepetitionsField()
    {
        repetitionsInputField.SetActive(false);
        repetitionsInputField.OnEndEdit.RemoveListener(HandleChangesRepetitions);
    }

    void HandleChangesRepetitions(int repetitions)
    {
        var settings = SettingsController.Instance;
        // A missing entry reads as 0, so entering 0 for a fact with no stored value counts as
        // unchanged and is ignored.
        settings.RepetitionsCustomContainer.TryGetValue(Fact.GetId(), out int oldRepetitions);
        if (oldRepetitions == repetitions) return;

        bool isInEditor = IsInEditorLessonWindow;
        // The current lesson's copy is rewritten only from the lesson editor window, while the
        // settings entry below is updated in every case.
        if (isInEditor)
        {
            var repetitionsUtility = new LessonCustomRepetitionsUtility(Fact);
            repetitionsUtility.TryReWriteRepetitionsIntoLesson(repetitions);
        }

        // Shows the green confirmation for repetitionsMessgeDisplayedTime seconds, 5 by default.
        LoadingProgress.instance.GreenProgramMessageShow(
            CHANGES_REPETITIONS,
            repetitionsMessgeDisplayedTime
        );
        SendEventChangeRepetitions(repetitions);

        // Stores the value under the fact id and saves at once, so the next edit compares against
        // it.
        settings.RepetitionsCustomContainer.AddOrChange(Fact.GetId(), repetitions);
        settings.Save();
    }

    private void SendEventChangeRepetitions(int newRepetitions)
    {
        var eventDetails = new EventDetails($"Repetitions changed to: {newRepetitions}");
        EventProcessor.Instance.AddEvent
        (
           UserEventType.EventType.ChangeRepetitions,
           EVENT_LOCATION,
           eventDetails
        );
    }

    #region [Control lesson UI]

    private void LinkLessonGUI()
    {
        // The first delegate builds the lesson entry from the fact's id, first tag and image. Both
        // delegates run later, so they read whichever Fact is current at that time.
        LessonManageGUIController.Instance.GUIByType("Fact")
            .LinkLessonElement(
                () => new SerializablePicturesData(Fact._id, "Fact", Fact.tags[0], new List<string>() { Fact.image }),
                () => FactShowed
            );
        LessonManageGUIController.Instance.GUIByType("Fact")
            .SetUpDelegates(() => BrowseLessonElementHandler.BrowsingLessonElementsShow(this));
    }

    #endregion

    private void BrowsingButtonsShow()
    {
        // Buttons show only for a fact opened with a view position, when more than one card is in
        // view and the decks or themes window is open.
        browsingButtons.SetActive(factPositionInView > -1 &&
                                  ThemeViewSchoolController.Instance.CardsInView.Count > 1 &&
                                  (CardsAppSchoolController.Instance.CurrentWindow ==
                                  CardsAppSchoolController.Windows.DecksWindow ||
                                  CardsAppSchoolController.Instance.CurrentWindow ==
                                  CardsAppSchoolController.Windows.ThemesWindow));
    }

    #region IBrowseLessonElement

    public GameObject BrowsingLessonElements
    {
        get => browsingLessonElements;
    }

    public Button NextElement
    {
        get => nextLessonElement;
    }

    public Button PrevElement
    {
        get => prevLessonElement;
    }

    public int ElementPositionInLesson
    {
        get => CardsAppLessonsController.Instance.CurrentPlayingElement;
    }

    protected void CreatePlayingFactAfterBrowse()
    {
        // A view element that is not a card model gives null, and then nothing is shown.
        var fact = (CardsViewBase.Instance.DataElements[factPositionInView] as ThemeModelData)?.CardData?.Card;
        if (fact != null)
        {
            factEventDetails = new FactEventDetails(fact._id);
            // The school UI is turned on for the browsed fact and turned off again in its
            // callback, where the event details record a full listen or a view.
            LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(true);
            Show(fact,
                 (FactGUI.FactListenData data) =>
                 {
                     LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(false);
                     if (data.fullListen)
                     {
                         factEventDetails.FullListenFact();
                     }
                     else
                     {
                          factEventDetails.SeenFact();
                     }
                 }, factPositionInView);
        }
    }

    protected void ClosePlayingFactBeforeBrowse()
    {
        // stop already playing fact
        StopAllCoroutines();
        CoolDownClick();
        // Reports the closed fact as not fully listened, then clears the callback so it cannot
        // fire twice.
        callBackAfterFact?.Invoke(
            new FactGUI.FactListenData(fullListen: false, Fact)
        );
        callBackAfterFact = null;
    }

    int IndexNextFact(bool scrollUp)
    {
        // Flattens every theme's models into one list that is indexed in step with DataElements.
        // Its length must reach DataElements.Count, or GetRange throws.
        var modelList = ThemeViewController.Instance.ModelsInTheme.Values.SelectMany(value => value).ToList();
        int start = 0;
        int index = 0;
        if (scrollUp)
        {
            if (CardsViewBase.Instance.DataElements.Count > factPositionInView + 1)
            {
                start = factPositionInView + 1;

                // Searches the elements after the current one for the next card model; if there is
                // none, it wraps to the first card. For example, at position 3 of 6 with cards at
                // 1 and 5, this gives 5, and from position 5 it wraps to 1.
                index = modelList.GetRange(start, CardsViewBase.Instance.DataElements.Count - start)
                            .FindIndex(model => model.CardData != null);
                if (index < 0)
                    index = modelList.FindIndex(model => model.CardData != null);
                else
                    index += start;
            }
            else
                index = modelList.FindIndex(model => model.CardData != null);
        }
        else
        {
            if (factPositionInView - 1 >= 0)
            {
                start = factPositionInView - 1;
                // Searches indices 0 to position-1 for the nearest earlier card and wraps to the
                // last card if there is none. At position 3 with cards at 1 and 5, this gives 1.
                // The result is -1 when the list has no cards.
                index = modelList.GetRange(0, start + 1).FindLastIndex(model => model.CardData != null);
                if (index < 0)
                    index = modelList.FindLastIndex(model => model.CardData != null);
            }
            else
                index = modelList.FindLastIndex(model => model.CardData != null);
        }
        return index;
    }

    /// <summary>
    /// Call this method from next lesson element
    /// </summary>/// 
    public void NextFact()
    {
        BrowseFact(true);
    }

    /// <summary>
    /// Call this method from prev lesson element
    /// </summary>
    public void PrevFact()
    {
        BrowseFact(false);
    }

    private void BrowseFact(bool scrollUp)
    {
        // Clicks are ignored while the click cooldown is active.
        if (coolDownClick) return;

        // The playing fact is closed and the player stopped before the position changes, so the
        // old callback reports the old fact.
        ClosePlayingFactBeforeBrowse();
        currentPleer.StopFact();
        // find next/prev fact
        factPositionInView = IndexNextFact(scrollUp);
        // create new playing fact
        CreatePlayingFactAfterBrowse();
    }

    /// <summary>
    /// Call this method when elemet will be close
    /// </summary>
    public bool HideCurrentElement(bool goToNext)
    {
        // Always returns true after hiding the fact and any open test view.
        Hide(false);
        if (TestView.Instance.TestsIsShowed)
        {
            TestView.Instance.ShowTestView(false);
        }

        return true;
    }

    public void NextLessonOnClick()
    {
        // The NPC speech stops before the lesson moves to another element.
        StopSayingNPC();
        BrowseLessonElementHandler.NextLessonElement(this);
    }

    public void PrevLessonOnClick()
    {
        StopSayingNPC();
        BrowseLessonElementHandler.PrevLessonElement(this);
    }

    #endregion
}
