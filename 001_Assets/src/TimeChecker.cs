/*
 * Keeps an estimate of the current UTC time taken from network time services. A background thread
 * loops: when InternetChecker reports a connection, it asks the services in list order, keeps the
 * first answer and starts a stopwatch so that LastTimeFromServerWithTicks can advance between
 * polls. Otherwise it stores the fixed year-2000 fallback date. The thread only sets a flag, and
 * Update on the main thread raises UpdatedTime from it. A stored time counts as real only when it
 * is later than customDateTimeForControl, which the fallback never is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class TimeChecker : MonoBehaviour
{
    public static TimeSpan oneHours = new TimeSpan(0, 1, 0, 0, 0);
    public static TimeSpan negativeOneDay = new TimeSpan(-1, 0, 0, 0, 0);
    public static TimeSpan oneMinute = new TimeSpan(0, 0, 1, 0, 0);
    public static TimeSpan oneSecond = new TimeSpan(0, 0, 0, 1, 0);

    public static DateTime customDateTime = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    public static DateTime customDateTimeForControl = new DateTime(2001, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    //Берется в случае успешного прохождения теста на время, чтобы не образовывалось зависимости (пример: час до окончания теста) сам тест для состояльника, от времени
    public static DateTime customDateTimeForPassedTest = new DateTime(2000, 6, 1, 12, 0, 0, DateTimeKind.Utc);

    //Время из за за которого недоступно расписание 
    public static DateTime DateTimeForScheduleDefault =new DateTime(1,1,1, 0, 0, 0, DateTimeKind.Utc);




    public const string DATE_TIME_CULTURE = "MM/dd/yyyy hh:mm:ss tt";

    public const string CUSTOM_TIME = "01/01/2000 12:00:00 AM";

    public static DateTime LastTimeFromServer;

    /// <summary>
    /// Returns server time plus the time measured since it was stored, e.g. 10:00:00 read 90
    /// seconds ago gives 10:01:30; with no stopwatch the stored value is returned unchanged.
    /// </summary>
    public static DateTime LastTimeFromServerWithTicks
    {
        get
        {
            if (timeAfterLastUpdateTime != null)
            {
                return LastTimeFromServer.Add(timeAfterLastUpdateTime.Elapsed);
            }

            return LastTimeFromServer;
        }
    }

    public static DateTime ConvertUtcTimeToLocalZone(DateTime worldTime)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(worldTime, TimeZoneInfo.Local);
    }

    public static DateTime ConvertTimeToUtc(DateTime local)
    {
        return TimeZoneInfo.ConvertTimeToUtc(local, TimeZoneInfo.Local);
    }
    public static DateTime LastTimeFromServerByTimeZone => ConvertUtcTimeToLocalZone(LastTimeFromServerWithTicks);
    /// <summary>
    /// The fallback customDateTime (year 2000) is earlier than the 2001 control date, so this stays
    /// false until a service answers.
    /// </summary>
    public static bool CurrentTimeCorrect => LastTimeFromServer > TimeChecker.customDateTimeForControl;
    public static bool TimeCorrect(DateTime dateTime) => dateTime > TimeChecker.customDateTimeForControl;        

    public static Stopwatch timeAfterLastUpdateTime;
    private static readonly AutoResetEvent checkTimeEvent = new AutoResetEvent(false);
    private static Thread checkTimeThread;
    public static event Action UpdatedTime = () => { };
    private static bool shouldStopThread = false;

    private bool updatedTime = false;

    private static readonly List<IGetTime> GetTimeServices = new List<IGetTime>
    {
        new NtpTimeService.NtpServerInteraction(),
        new NistTime(),
        new GoogleTime(),
        new BaiduTime(),
        new YandexTime()
    };

    // Start is called before the first frame update
    private void Start()
    {
        StartThread();
    }

    // Update is called once per frame
    private void Update()
    {
        // The flag hands the background thread's update to the main thread, so UpdatedTime
        // subscribers run inside Unity's frame loop.
        if (updatedTime)
        {
            UpdatedTime();
            updatedTime = false;
        }
    }

    public static void CheckCorrectTimeOtherLink(Action callback)
    {
        if (CurrentTimeCorrect)
        {
            callback();
            return;
        }

        // This subscribes the local function below, not the MonoBehaviour Update. It detaches
        // itself after the first event that finds the time correct, so callback runs once.
        UpdatedTime += Update;

        void Update()
        {
            if (CurrentTimeCorrect)
            {
                callback();
                UpdatedTime -= Update;
            }
        }
    }

    private void StartThread()
    {
        // Only one polling thread runs at a time; calling Start while that thread is alive does
        // nothing.
        if (checkTimeThread is { IsAlive: true })
        {
            return;
        }

        checkTimeThread = new Thread(GetTime);
        checkTimeThread.Start();
    }

    private static void StopThread()
    {
        // Setting the event wakes the loop out of its wait, so it sees the stop flag without
        // sleeping out the rest of the delay.
        shouldStopThread = true;
        checkTimeEvent.Set();
    }

    public static void Stop()
    {
        StopThread();
    }

    private async void GetTime()
    {
        {
            while (!shouldStopThread)
            {
                // ConfigureAwait(false) lets the rest of each pass continue off the started
                // thread, so this loop touches no Unity objects and only sets plain fields.
                bool hasInternetConnection = await InternetChecker.CheckInternet().ConfigureAwait(false);

                if (hasInternetConnection)
                {
                    DateTime timeAwait = GetTimeFromServices();
                    // Any answer earlier than the control date counts as no time, including the
                    // fallback returned when every service fails.
                    if (timeAwait < TimeChecker.customDateTimeForControl)
                    {
                        LastTimeFromServer = TimeChecker.customDateTime;
                        StopRecordingTime();
                    }
                    else
                    {
                        LastTimeFromServer = timeAwait;
                        StartRecordingTime();
                    }
                }
                else
                {
                    LastTimeFromServer = TimeChecker.customDateTime;
                    StopRecordingTime();
                }


                updatedTime = true;

                // Retries every 2 seconds while the time is still the fallback; otherwise it waits
                // a minute between polls.
                int delay = LastTimeFromServerWithTicks < customDateTimeForControl ? 2000 : 60000;
                checkTimeEvent.WaitOne(delay);
            }
        }
    }

    public static System.Threading.Tasks.Task<DateTime> GetTimeFromServicesInThreadPool() =>
        System.Threading.Tasks.Task.Run(GetTimeFromServices);

    /// <summary>
    /// Service times are relabelled as UTC with SpecifyKind, without shifting the clock value.
    /// </summary>
    private static DateTime GetTimeFromServices()
    {
        foreach (var getTimeService in GetTimeServices)
        {
            var result = getTimeService.GetTime();
            var (hasResult, dateTime) = result;

            if (hasResult)
            {
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                return dateTime;
            }
        }

        return customDateTime;
    }

    private static void StartRecordingTime()
    {
        // Stops any old stopwatch first, so elapsed time always counts from the newest server
        // reading.
        StopRecordingTime();
        timeAfterLastUpdateTime = Stopwatch.StartNew();
    }

    private static void StopRecordingTime()
    {
        timeAfterLastUpdateTime?.Stop();
        timeAfterLastUpdateTime = null;
    }
}
