/*
 * Shows one lesson row of a class schedule: the logo (a picture or a video's first frame), the
 * name, the start and end date-times and the move buttons. SetData binds a ClassScheduleData and
 * fills every part. The calendar pickers write new times into that same object and send them
 * through ClassesManager as an AddScheduleToLessonRequest. Every displayed date rechecks the pair,
 * and an end that is not at least one minute after the start is reset to one day after it.
 * ProcessExtractFirstFrame marks a running video frame extraction, so that a later extraction
 * waits for it.
 */
using UnityEngine;
using UnityEngine.Video;
using System;
using UnityEngine.UI;
using Unity.VectorGraphics;
using UniRx.Async;

public class ScheduleClassGUI : DataBinded, IExtractFirstFrame
{
    [SerializeField] private SVGImage lessonLogo;
    [SerializeField] private Text lessonName;
    [SerializeField] private Text lessonStartDateTime;
    [SerializeField] private Text lessonEndDateTime;
    [SerializeField] private Button upLesson;
    [SerializeField] private Button downLesson;
    [SerializeField] private UnityEngine.Video.VideoPlayer videoPlayer;
    /// <summary>
    /// Active when the start time is unset or endless.
    /// </summary>
    [SerializeField] private GameObject startDateRedWarning;

    private const string DELETE_WARNING = "interface_label_631";
    private const string START_DATETIME_NOT_SET = "interface_label_632";
    private const string END_DATETIME_NOT_SET = "interface_label_1205";
    private const string ENDLESS_DATETIME_SET = "interface_label_1243";
    private const string SET_DEFAULT_DATE_DIFFERENCE = "interface_label_1203";

    private const int DATE_DIFFERENCE_DAYS_DEFAULT = 1;
    /// <summary>
    /// Minimum gap, in minutes, between start and end before the end is reset to the default
    /// difference.
    /// </summary>
    private const uint DATE_DIFFERENCE_MINUTES_MIN = 1;

    /// <summary>
    /// True while a video frame is being extracted for the logo. SetLessonSprite clears it, and so
    /// does dropping a stale frame.
    /// </summary>
    public bool ProcessExtractFirstFrame { get; protected set; }

    public ClassScheduleData lessonSchedule { get; private set; }

    public override void SetData(object data)
    {
        base.SetData(data);
        // A null or non-ClassScheduleData argument leaves the row unfilled after the base binding.
        lessonSchedule = data as ClassScheduleData;
        if (lessonSchedule == null)
        {
            return;
        }

        startDateRedWarning.SetActive(!TrySetLessonDateTime(lessonSchedule.time, lessonStartDateTime, START_DATETIME_NOT_SET));
        // TrySetLessonDateTime never formats an endless time, so this choice only decides which
        // label is shown: endless or not set.
        if (!IsDateTimeEndless(lessonSchedule.options.EndTime))
        {
            TrySetLessonDateTime(lessonSchedule.options.EndTime, lessonEndDateTime, END_DATETIME_NOT_SET);
        }
        else
        {
            TrySetLessonDateTime(lessonSchedule.options.EndTime, lessonEndDateTime, ENDLESS_DATETIME_SET);
        }
        SetLessonLogo();
        SetLessonName();
        InteractMovesButtons();
    }

    private void SetLessonLogo()
    {
        // Video logos go through first-frame extraction. Other logos go through the picture
        // repository cache.
        if (FileExplorerManager.IsVideoFile(lessonSchedule.content.Logo))
        {
            SetVideoData();
            return;
        }

        PictureRepository.Instance.TryGetAndPut(lessonSchedule.content.Logo, PictureRepository.GetFactPicturePath(lessonSchedule.content.Logo), async (cachedPicture) =>
            {
                if (cachedPicture.sprite != null)
                {
                    SetLessonSprite(cachedPicture.sprite);
                    return;
                }
                // When the cached entry has no sprite, the custom picture is loaded and its sprite
                // is shown.
                var customPicture = await PictureRepository.Instance.GetCustomPicture(lessonSchedule.content.Logo, lessonLogo);
                SetLessonSprite(customPicture.sprite);
                return;
            }, lessonLogo);
    }

    private async void SetVideoData()
    {
        // A frame cached earlier for the same logo avoids a new extraction.
        var (isCached, cachedPicture) = PictureRepository.Instance.GetFromCache(lessonSchedule.content.Logo, lessonLogo);
        if (isCached)
        {
            SetLessonSprite(cachedPicture.sprite);
            return;
        }

        // Waits until this row's previous extraction has finished before it uses the shared video
        // player.
        await WaitUnBlockedPlayer();

        ProcessExtractFirstFrame = true;
        // The logo is captured here because the row may show another lesson by the time the
        // callback runs.
        var logo = lessonSchedule.content.Logo;
        VideoPlayerUtility.CreateVideoPreview(videoPlayer, PictureRepository.Instance.FullPathToCustomFile(lessonSchedule.content.Logo), (sprite, error) =>
        {
            // A frame taken for the lesson the row showed before is neither shown nor cached.
            if (lessonSchedule.content.Logo != logo)
            {
                ProcessExtractFirstFrame = false;
                return;
            }
            // When the error string is set, the broken-video sprite is displayed instead of the
            // extracted frame.
            SetLessonSprite(string.IsNullOrEmpty(error) ? sprite : ContentController.Instance.BrokenVideo);
            PictureRepository.Instance.PutToCache(lessonSchedule.content.Logo, PictureRepository.PictureCacheObject.FromHddPicture(lessonSchedule.content.Logo, sprite, lessonLogo), lessonLogo);
        });
    }

    protected void SetLessonSprite(Sprite sprite)
    {
        ProcessExtractFirstFrame = false;
        lessonLogo.sprite = sprite;
    }

    private void SetLessonName()
    {
        lessonName.text = lessonSchedule.content.Label;
    }

    private bool TrySetLessonDateTime(DateTime time, Text text, string notification)
    {
        var returnValue = false;

        // Only dates after TimeChecker.customDateTime that are not DateTime.MaxValue are formatted
        // and return true. Other dates show the notification label.
        if (IsDateTimeInstalled(time) && !IsDateTimeEndless(time))
        {
            text.text = Calendar.ConvertToDateWithPoint(time) + " " + Calendar.ConvertToShortTime(time);
            returnValue = true;
        }
        else
        {
            text.text = notification.GetLocalization();
        }

        // Runs after every display update, so showing either time can rewrite the end time.
        BringingCorrectDifferenceDateTime();
        return returnValue;
    }

    private bool IsDateTimeInstalled(DateTime time)
    {
        // Dates at or before TimeChecker.customDateTime count as not set.
        return time > TimeChecker.customDateTime;
    }

    private bool IsDateTimeEndless(DateTime time)
    {
        return time == DateTime.MaxValue;
    }

    private bool IsDateTimesCorrectInstalled()
    {
        // Example: a start of 10:00:00 and an end of 10:00:30 give 0.5 minutes, below the minimum
        // of 1, so the result is false. An end equal to or before the start is also false.
        if (lessonSchedule.time < lessonSchedule.options.EndTime)
        {
            return (lessonSchedule.options.EndTime - lessonSchedule.time).TotalMinutes >= DATE_DIFFERENCE_MINUTES_MIN;
        }
        return false;
    }

    private void BringingCorrectDifferenceDateTime()
    {
        // The check is skipped unless both times are set. An endless end counts as set and
        // normally passes.
        if (IsDateTimeInstalled(lessonSchedule.time) && IsDateTimeInstalled(lessonSchedule.options.EndTime))
        {
            if (!IsDateTimesCorrectInstalled())
            {
                LoadingProgress.instance.RedProgramMessageShow(SET_DEFAULT_DATE_DIFFERENCE, null, 3, true);
                // Example: a start of 12:00 and an end of 11:00 the same day reset the end to
                // 12:00 the next day. SetEndTimeFromCalendar displays that end and sends it, and
                // the recheck then passes.
                var endDateTime = lessonSchedule.time.AddDays(DATE_DIFFERENCE_DAYS_DEFAULT);
                SetEndTimeFromCalendar(endDateTime);
            }
        }
    }

    private void InteractMovesButtons()
    {
        // Positions are 1-based. Up is disabled at the last position, which equals the lesson
        // count, and down is disabled at position 1.
        upLesson.interactable = lessonSchedule.position != ClassesManager.Instance.LessonInClassCount;
        downLesson.interactable = lessonSchedule.position != 1;
    }

    private void SetStartTimeFromCalendar(DateTime newTime)
    {
        // Writes into the bound schedule object itself, so every holder of lessonSchedule sees the
        // new start.
        lessonSchedule.time = newTime;
        startDateRedWarning.SetActive(!TrySetLessonDateTime(newTime, lessonStartDateTime, START_DATETIME_NOT_SET));
        SpendRequest();
    }

    private void SetEndTimeFromCalendar(DateTime newTime)
    {
        lessonSchedule.options.EndTime = newTime;
        if (IsDateTimeEndless(newTime))
        {
            TrySetLessonDateTime(newTime, lessonEndDateTime, ENDLESS_DATETIME_SET);
        }
        else
        {
            TrySetLessonDateTime(newTime, lessonEndDateTime, END_DATETIME_NOT_SET);
        }
        SpendRequest();
    }

    private void SpendRequest()
    {
        // Nothing is sent until a start time is set. An end chosen earlier stays in
        // lessonSchedule.options and goes out with the next request.
        if (!IsDateTimeInstalled(lessonSchedule.time))
        {
            return;
        }
        var addTime = Calendar.ConvertToServerFormat(lessonSchedule.time);
        var request = new AddScheduleToLessonRequest(lessonSchedule.id, addTime, lessonSchedule.options);
        ClassesManager.Instance.AddTimeToLesson(request);
    }

    public void ShowCalendarForStartTime()
    {
        CardsAppSchoolController.Instance.ClickSound();
        // A start before the threshold opens the calendar at the current time.
        ClassesManager.Instance.ShowCalendar(SetStartTimeFromCalendar, lessonSchedule.content.Label, lessonSchedule.time < TimeChecker.customDateTime ? DateTime.Now : lessonSchedule.time, false);
    }

    public void ShowCalendarForEndTime()
    {
        CardsAppSchoolController.Instance.ClickSound();
        // An endless end opens the calendar at now. An unset end, falling below the threshold,
        // opens it at tomorrow.
        var endTime = IsDateTimeEndless(lessonSchedule.options.EndTime) ? DateTime.Now : lessonSchedule.options.EndTime;
        ClassesManager.Instance.ShowCalendar(SetEndTimeFromCalendar, lessonSchedule.content.Label, endTime < TimeChecker.customDateTime ? DateTime.Now.AddDays(1) : endTime, true);
    }

    public void DeleteThisLesson()
    {
        CardsAppSchoolController.Instance.ClickSound();
        // The lesson is deleted only from the confirmation callback.
        ClassesManager.Instance.ShowWarningBeforeDelete(LanguageControl.languagecontrol.GetbyIndex(DELETE_WARNING) + " «" + lessonSchedule.content.Label + "»",
            () =>
            {
                ClassesManager.Instance.DeleteLessonFromClass(lessonSchedule.id);
            });
    }

    public void UpLesson()
    {
        CardsAppSchoolController.Instance.ClickSound();
        ClassesManager.Instance.MoveToTopLesson(lessonSchedule);
    }

    public void DownLesson()
    {
        CardsAppSchoolController.Instance.ClickSound();
        ClassesManager.Instance.MoveToEndLesson(lessonSchedule);
    }

    public void ShowLessonResults()
    {
        CardsAppSchoolController.Instance.ClickSound();
        // Passes the displayed name, which SetLessonName filled from the content label.
        ClassesManager.Instance.GetLessonResults(lessonSchedule.lesson, lessonName.text);
    }

    #region Implementing IExtractFirstFrame
    public async UniTask WaitUnBlockedPlayer()
    {
        // Hands this row's ProcessExtractFirstFrame flag to the shared executor to wait on.
        await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);
    }
    #endregion
}
