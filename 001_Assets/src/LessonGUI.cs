/*
 * Fills one lesson card in the lesson search list from a LessonResponseData. SetData stores the
 * data and detaches any download listeners left from the card's previous lesson. When the cast
 * succeeds it runs SetLessonGUIContent, which fills texts, tags, forks and views, parses the
 * update time and then decides which markers and buttons appear. What appears depends on whether
 * the user is a moderator, the current search mode, whether the lesson is in the local lessons
 * container, and whether search was opened from the classes manager. The click handlers pass the
 * work to singleton controllers that launch, delete, publish, reject or search.
 */
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Authorization;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class LessonGUI : CoreLessonGUI
{
    [SerializeField] protected GameObject lessonOnHdd;
    [SerializeField] protected GameObject rejectedMarkerPrivateMode;
    [SerializeField] protected GameObject updatedMarkerPrivateMode;
    [SerializeField] protected GameObject updatedMarkerPublicMode;
    [SerializeField] protected GameObject publishedMarkerPublicMode;
    [SerializeField] protected GameObject deleteButton;
    [SerializeField] protected GameObject loadLessonButton;
    [SerializeField] protected GameObject addLessonToClassButton;
    [SerializeField] protected GameObject newLessonMarker;
    [SerializeField] protected GameObject textIdObject;
    [SerializeField] protected GameObject copyIdButton;
    [SerializeField] protected GameObject notSavedLesson;
    [SerializeField] protected GameObject unSavedMarker;
    

    [SerializeField] protected LessonLoadingContentGUI lessonLoadingContentGUI;
    
    
    [SerializeField] protected Button owner;
    [SerializeField] protected Button organization;
    [SerializeField] protected GameObject sendToReview;
    [SerializeField] protected GameObject rejectLesson;
    [SerializeField] protected GameObject deleteFromHistory;
    

    [SerializeField] protected Text ownerName;
    [SerializeField] protected Text organizationName;
    [SerializeField] protected Text forks;
    [SerializeField] protected Text notSavedText;
    [SerializeField] protected List<Text> tags;

    private const string FORKS_TEXT = "interface_label_373";
    private const string VIEWS_TEXT = "interface_label_649";
    private const string NOT_SAVED_UNIDENTIFIED_LESSON = "interface_label_769";
    private const string NOT_SAVED_LESSON = "interface_label_770";
    private const string CONTENT_LOADING_NOW = "interface_label_917";
    
    /// <summary>
    /// Age limit for the "new lesson" marker: a lesson updated at most two days before the server's
    /// time counts as new.
    /// </summary>
    public static readonly TimeSpan twoDays = new TimeSpan(2, 0, 0, 0, 0);

    /// <summary>
    /// Set by ParseUpdatedTime from the lesson's update string and read by newLesson and by the
    /// moderator marker checks. It holds DateTime's default until the first parse.
    /// </summary>
    private DateTime updatedLesson;
    private int customContentCount;
    
    /// <summary>
    /// True only when TimeChecker reports the current time as correct and server time minus update
    /// time is at most two days. For example, server time day 5 10:00 and update day 3 12:00 give 1
    /// day 22 hours, so the lesson is new. An update time later than server time gives a negative
    /// span, which also counts as new.
    /// </summary>
    private bool newLesson => TimeChecker.CurrentTimeCorrect && TimeChecker.LastTimeFromServer.Subtract(updatedLesson) <= twoDays;
    
    protected virtual void OnDisable()
    {
        // Stops a hidden card from reacting to custom image or speech downloads.
        lessonLoadingContentGUI.UnLinkDownloadSources();
    }

    public override void SetData(object data)
    {
        lessonData = data as LessonResponseData;
        // The card can be given a different lesson, so the previous lesson's download listeners
        // are removed before anything else. SetUpNotLoadingLessonContent links them again only if
        // the new lesson still has pending content.
        lessonLoadingContentGUI.UnLinkDownloadSources();
        base.SetData(data);
        
        // When data is not a LessonResponseData, the base class still receives it, but none of
        // this card's own widgets are refreshed.
        if (lessonData == null) 
            return;  
        
        SetLessonGUIContent();
    }
    
    protected virtual void SetLessonGUIContent()
    {
        SetHasVideo();
        SetLogo();
        SetTexts();
        SetTags();
        SetThemes();
        SetForks();
        // Must run before SetNewLessonMarker and ShowObjectsAndButs, because both read
        // updatedLesson.
        ParseUpdatedTime();
        SetNewLessonMarker();
        ShowObjectsAndButs();
        // SetLogo is passed as the completion callback, so the logo is drawn again once every
        // pending custom image and sound has arrived.
        lessonLoadingContentGUI.SetUpNotLoadingLessonContent(lessonData.content, SetLogo);
    }

    private void ShowObjectsAndButs()
    {
        bool isModerator = OfflineLicenseController.IsUserModerator;
        
        // Moderators see the author and organization buttons but cannot click them, so they cannot
        // start a search by author.
        SetInteractAuthorsButs(!isModerator);
        deleteFromHistory.SetActive(SearchLessonById.Instance.CurrentMode == SearchLessonsController.SearchingMode.History);
        
        // For a lesson already stored locally, non-moderators see the on-disk marker and the
        // delete button. The delete button is not offered in History mode. Everyone sees the id
        // and the copy button.
        if (CardsAppLessonsController.Instance.LessonsContainer.ContainsLesson(lessonData.id))
        {
            lessonOnHdd.SetActive(!isModerator);
            deleteButton.SetActive(!isModerator && SearchLessonById.Instance.CurrentMode != SearchLessonsController.SearchingMode.History);
            textIdObject.SetActive(true);
            copyIdButton.SetActive(true);
            
        }
        else
        {
            // For a lesson not stored locally, the id is shown only to moderators or in School
            // mode, and nothing can be copied or deleted.
            textIdObject.SetActive(isModerator || SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.School);
            lessonOnHdd.SetActive(false);
            deleteButton.SetActive(false);
            copyIdButton.SetActive(false);
        }

        if (isModerator)
        {
            ShowPrivateModeRejectedMarker();
            ShowPrivateModeUpdatedMarker();
            ShowPublicModePublishedMarker();
            ShowPublicModeUpdatedMarker();

            // Reads updatedMarkerPublicMode.activeSelf, which was set just above by
            // ShowPublicModeUpdatedMarker. That call must therefore stay before this line. The
            // review button appears in the moderator personal mode, or for a world lesson updated
            // after its last check.
            sendToReview.SetActive(SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.ModeratorWorldPersonal || updatedMarkerPublicMode.activeSelf);
            rejectLesson.SetActive(true);
        }
        else
        {
            rejectLesson.SetActive(false);

            // When search was opened from the classes manager, the card offers only "add to
            // class". It hides delete even if the local-lesson branch above showed it.
            if (SearchLessonsController.Instance.CameHereFromClassesManager)
            {
                deleteButton.SetActive(false);
                loadLessonButton.SetActive(false);
                addLessonToClassButton.SetActive(true);
            }
            else
            {
                loadLessonButton.SetActive(true);
                addLessonToClassButton.SetActive(false);
            }
        }
    }

    protected void SetNewLessonMarker()
    {
        newLessonMarker.SetActive(newLesson);
    }

    protected void ShowPrivateModeRejectedMarker()
    {
        // Shown only in the moderator personal mode, and only when the lesson's review is marked
        // as rejected.
        rejectedMarkerPrivateMode.SetActive(SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.ModeratorWorldPersonal && lessonData.content.Review.CheckRejected);
    }

    protected void ShowPrivateModeUpdatedMarker()
    {
        // Shown in the moderator personal mode when the lesson has been checked after
        // TimeChecker's control date and was updated after that check.
        updatedMarkerPrivateMode.SetActive(SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.ModeratorWorldPersonal && lessonData.checkedTime > TimeChecker.customDateTimeForControl && updatedLesson > lessonData.checkedTime);
    }

    protected void ShowPublicModePublishedMarker()
    {
        // Shown in the moderator world mode when both the check time and the update time are after
        // the control date.
        publishedMarkerPublicMode.SetActive(SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.ModeratorWorld && (lessonData.checkedTime > TimeChecker.customDateTimeForControl && updatedLesson > TimeChecker.customDateTimeForControl));
    }
    
    protected void ShowPublicModeUpdatedMarker()
    {
        // Same test as the personal-mode updated marker, applied in the moderator world mode.
        updatedMarkerPublicMode.SetActive(SearchLessonsController.Instance.CurrentMode == SearchLessonsController.SearchingMode.ModeratorWorld && lessonData.checkedTime > TimeChecker.customDateTimeForControl && updatedLesson > lessonData.checkedTime);
    }

    protected virtual void SetTexts()
    {
        // A negative content Id marks a lesson that has not been saved. The card shows the
        // not-saved panel with a label, adding the lesson name in «» when it has one. BaseSetText
        // is skipped, so the name, author and id texts keep whatever they held before.
        if (lessonData.content.Id < 0)
        {
            notSavedLesson.SetActive(true);
            unSavedMarker.SetActive(true);
            notSavedText.text = string.IsNullOrEmpty(lessonData.content.Label) ?
                LanguageControl.languagecontrol.GetbyIndex(NOT_SAVED_UNIDENTIFIED_LESSON) :
                LanguageControl.languagecontrol.GetbyIndex(NOT_SAVED_LESSON) + $" «{lessonData.content.Label}»";
        }
        else
        {
            notSavedLesson.SetActive(false);
            unSavedMarker.SetActive(false);
            BaseSetText();
        }
    }

    protected void BaseSetText()
    {
        lessonName.text = lessonData.content.Label;
        ownerName.text = lessonData.author;
        organizationName.text = lessonData.school;
        // Formatted with invariant culture after a "№ " prefix. CopyIdToClipboard copies this
        // exact text, prefix included.
        lessonId.text = "№ " + lessonData.id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        
        // The author and organization buttons are hidden when their text is null or empty.
        owner.gameObject.SetActive(!string.IsNullOrEmpty(lessonData.author));
        organization.gameObject.SetActive(!string.IsNullOrEmpty(lessonData.school));
    }
    
    protected void SetInteractAuthorsButs(bool interact)
    {
        owner.interactable = interact;
        organization.interactable = interact;
    }

    /// <summary>
    /// Fills a fixed set of tag slots in order. Tags beyond the slot count are not shown, and
    /// unused slots are hidden and cleared. For example, 3 slots and 1 tag give slot 0 that tag,
    /// while slots 1 and 2 are hidden with empty text.
    /// </summary>
    private void SetTags()
    {
        List<string> lessonTags = lessonData.content.Tags.ToList();
        for (int i = 0; i < tags.Count; i++)
        {
            var used = lessonTags.Count > i;
            tags[i].gameObject.SetActive(used);
            
            tags[i].text = used ? lessonTags[i] : "";
        }
    }

    protected void SetForks()
    {
        int forksData = lessonData.forks;
        // A negative fork count is logged and shown as 0.
        if (forksData < 0)
        {
            Debug.Log(string.Format("Lesson data: [{0}]{1} have forks = {2}", lessonData.id, lessonData.content.Label, lessonData.forks));
            forksData = 0;
        }
        
        // Builds "<forks label> N  <views label> M", with two spaces between the two parts.
        forks.text = LanguageControl.languagecontrol.GetbyIndex(FORKS_TEXT) + " " + forksData.ToString(System.Globalization.CultureInfo.InvariantCulture)
                     + "  " + LanguageControl.languagecontrol.GetbyIndex(VIEWS_TEXT) + " " + lessonData.views.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    protected void ParseUpdatedTime()
    {
        updatedLesson = ParseUpdatedTime(lessonData.updated);
    }

    /// <summary>
    /// Parses with invariant culture. A null or empty string, or a FormatException, gives
    /// TimeChecker.customDateTime instead of throwing. Other exception types are not caught here.
    /// </summary>
    public static DateTime ParseUpdatedTime(string parsingTime)
    {
        if (string.IsNullOrEmpty(parsingTime))
            return TimeChecker.customDateTime;
        
        try 
        {
            return DateTime.Parse(parsingTime, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            Debug.LogError("Parse update time lesson exception. Unsupported format!");
            return TimeChecker.customDateTime;
        }
    }

    public void CopyIdToClipboard()
    {
        lessonId.text.CopyToClipboard();
        CardsAppSchoolController.ShowMessageAboutCopyToClipboard();
    }

    public void ClickSound()
    {
        ContentController.Instance.ClickSound();
    }

    public void StartEditLesson()
    {
        // The preview is hidden before any checks, so it stays closed even when the purchasing
        // window is shown instead.
        CardsAppLessonsController.Instance.HideLessonPreview();
        
        var (containsMissingProducts, missingProducts) = lessonData.content.ContainsMissingProducts();

        // If the lesson needs products the user lacks, the purchasing window opens for the first
        // missing one and the lesson does not start.
        if (containsMissingProducts)
        {
            SearchLessonsController.Instance.SetUpAndShowPurchasingWindow(missingProducts[0]);
            return;
        }
        
        bool isModerator = OfflineLicenseController.IsUserModerator;
        bool containsPersonalElements = lessonData.content.ContainsPersonalElements;
        bool lessonInWorldSchool = lessonData.id > -1;
        bool notAllCustomContentLoaded = lessonData.content.IsNotLoadedDataCustomAll();

        var currentMode = SearchLessonById.Instance.CurrentMode;
        bool inWorld = currentMode == SearchLessonsController.SearchingMode.World;
        bool inClassHistory = currentMode == SearchLessonsController.SearchingMode.History;
        bool inSchool = currentMode == SearchLessonsController.SearchingMode.School;
        bool inWorldHistorySchool = inWorld || inClassHistory || inSchool;
        
        // Moderators always take this path. Other users take it for a world-school lesson (id
        // above -1) opened from World, History or School search that has personal elements and
        // custom data not yet fully loaded. The lesson is fetched with its media, then prepared
        // and started with student -1.
        if (isModerator || (lessonInWorldSchool && inWorldHistorySchool && containsPersonalElements && notAllCustomContentLoaded))
        {
            SearchLessonsController.Instance.GetLessonWithMedia(
                lessonData.id, 
                null,
                lesson =>
                {
                    SearchLessonsController.Instance.SuccessGetLessonWithMedia(lesson, -1, 
                        () => SearchLessonsController.Instance.PrepareAndStartLessonAfterLoad(lesson,
                        null,
                        -1));
                });
            
            return;
        } 
        
        // When CheckUnSaveLesson returns true, launching is left to SetParamsAndShowSearch. That
        // method sets the after-save action to return to the full lessons view, then shows the
        // overwrite warning, which launches the lesson if confirmed. Otherwise the lesson launches
        // at once below.
        if (CardsAppLessonsController.Instance.CheckUnSaveLesson(SetParamsAndShowSearch))
            return;
        
        LaunchLessonFromSearch();

        void SetParamsAndShowSearch()
        {
            // Устанавливаем возврат после сохранения и запуска на предпросмотр урока из поиска
            CardsAppLessonsController.Instance.SetAfterSaveAction(() =>
            {
                SearchLessonsController.Instance.ShowAllLessonView();
            });
            
            CardsAppSchoolController.Instance.ShowWarningBeforeOverWriteLesson(LaunchLessonFromSearch);
        } 

        void LaunchLessonFromSearch()
        {
            CardsAppLessonsController.Instance.CreateAndLaunchLessonFromSearch(lessonData);
        }
    }

    public void DeleteLesson()
    {
        // After the user confirms, both callbacks passed to DeleteLesson run the same steps: log
        // the event, remove the lesson from the alien container and the local container, and
        // rebuild the search view. The list is refreshed whichever callback fires.
        CardsAppSchoolController.Instance.ShowWarningDeleteLesson(true, () =>
            CardsAppLessonsController.Instance.DeleteLesson(lessonData,
                () =>
                {
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteLesson, lessonData.id.ToString());
                    SearchLessonsController.Instance.DeleteLessonFromAlienContainer(lessonData.id);
                    CardsAppLessonsController.Instance.DeleteLesson(lessonData);
                    SearchLessonsController.Instance.RebuildSearchView();
                },
                () =>
                {
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteLesson, lessonData.id.ToString());
                    SearchLessonsController.Instance.DeleteLessonFromAlienContainer(lessonData.id);
                    CardsAppLessonsController.Instance.DeleteLesson(lessonData);
                    SearchLessonsController.Instance.RebuildSearchView();
                }));
    }

    public void AddLessonToClass()
    {
        ClassesManager.Instance.AddLessonToClass(lessonData.id);
    }
    
    /// <summary>
    /// Clears every search field, puts the text in the author field and runs the search.
    /// </summary>
    private void SearchByAuthor(string searchAuthor)
    {
        SearchLessonById.Instance.ClearAllSearchFields();
        SearchLessonById.Instance.SetAuthorToField(searchAuthor);
        SearchLessonById.Instance.Search();
    }

    public void SearchLessonsByAuthor()
    {
        // Puts each character of ForbiddenSymbolsWithoutWhiteSpace into a regex character class
        // and removes all matches from the author name before searching.
        SearchByAuthor(Regex.Replace(lessonData.author, $"[{new string(CardsAppSchoolController.ForbiddenSymbolsWithoutWhiteSpace)}]", string.Empty));
    }

    public void SearchLessonsByOrganization()
    {
        // The organization name is cleaned the same way and also goes into the author field.
        SearchByAuthor(Regex.Replace(lessonData.school, $"[{new string(CardsAppSchoolController.ForbiddenSymbolsWithoutWhiteSpace)}]", string.Empty));
    }

    private void PublishLesson(bool publish)
    {
        // The flag is inverted on the way through: SendToReview passes false and SendToHide passes
        // true.
        CardsAppLessonsController.Instance.CheckRejectAndPublishLesson(lessonData, !publish);
    }

    public void SendToReview()
    {
        PublishLesson(true);
    }
    
    public void SendToHide()
    {
        PublishLesson(false);
    }
    
    public void DeleteFromHistory()
    {
        // Logs the event, then removes the lesson from the history by its content, not by id.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteLessonFromHistory, lessonData.id.ToString());
        SearchLessonsController.Instance.DeleteLessonFromHistory(lessonData.content);
    }

    public void RejectLesson()
    {
        // The window is shown and filled for this lesson first. The reject button is then bound to
        // send the rejection for this card's lesson.
        CardsAppSchoolController.Instance.ShowRejectLessonWindow();
        CardsAppSchoolController.Instance.BuildRejectWindowFields(lessonData, false);
        CardsAppSchoolController.Instance.SetRejectButtonOnClick(() =>
        {
            CardsAppSchoolController.Instance.SendRejectForLesson(lessonData);
        });
    }
}
