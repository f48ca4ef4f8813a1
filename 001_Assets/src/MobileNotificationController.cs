/*
 * A Unity component that keeps one instance reachable through Instance and records each
 * notification ID it hands out, tagged with a NotificationType. Awake settles which object is the
 * instance and then calls CancelAllNotifications. The cancel helpers split the recorded list by
 * whether the type is LessonStart and pass each matching ID to CancelNotification.
 * NotificationData is the read-only ID and type pair stored in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MobileNotificationController : MonoBehaviour
{
    private const string NOTIFICATION_CHANNEL_ID = "ScientificEntertainment";
    private const string NOTIFICATION_CHANNEL_NAME = "ScientificEntertainmentChannel";
    private const string NOTIFICATION_CHANNEL_DESCRIPTION = "ScientificEntertainmentDescription";
    private const string INTENT_DATA = "OpenApp";
    private const string IOS_NOTIF_THREAD = "SchoolNorlalinThread";
    private const string SMALL_ICON = "norlalin_small";
    private const string BIG_ICON = "norlalin_large";

    private readonly List<NotificationData> notificationsIds = new List<NotificationData>();
    public static MobileNotificationController Instance { get; private set; }

    private void Awake()
    {
        // A second copy is destroyed unless PreloaderContent.outOfAccount is set, in which case
        // the newest copy replaces Instance. The early return keeps a destroyed copy from
        // initializing.
        if (Instance == null) Instance = this;
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        InitializingNotifications();
    }

    private void InitializingNotifications()
    {
        CancelAllNotifications();
    }

    public void CreateNotification(string notificationTitle, string notificationBody, DateTime notificationTime, NotificationType type)
    {
    }

    /// <summary>
    /// IDs start at 0 and count up to one more than the last recorded entry, so after 0, 1 and 2
    /// the next is 3. Each call also records the ID with its type.
    /// </summary>
    private int CreateNotificationId(NotificationType type)
    {
        if (notificationsIds.Count == 0)
        {
            notificationsIds.Add(new NotificationData(0, type));
            return 0;
        }

        var id = notificationsIds.Last().ID + 1;
        notificationsIds.Add(new NotificationData(id, type));
        return id;
    }

    public void CancelNotification(int id)
    {
    }

    public void CancelAllNotifications()
    {
    }

    public void CancelAllNotLessonNotifications()
    {
        notificationsIds.FindAll(notif => notif.Type != NotificationType.LessonStart).ForEach(notif => CancelNotification(notif.ID));
        Debug.LogError("Cancel all notification");
    }

    public void CancelAllLessonNotification()
    {
        Debug.Log("Try cancel all lesson notification");
        foreach (NotificationData notify in notificationsIds)
        {
            Debug.Log("notification id: " + notify.ID + " type: " + notify.Type);
        }


        if (notificationsIds.Count < 1)
        {
            Debug.Log("Not found notification");
            return;
        }

        // Matching entries are passed to CancelNotification but stay in notificationsIds, so ID
        // numbering keeps counting from the last one.
        var lessonNotification = notificationsIds.FindAll(notif => notif.Type == NotificationType.LessonStart);

        Debug.Log("lessonNotification count: " + lessonNotification.Count);

        if (lessonNotification.Count < 1)
        {
            return;
        }

        lessonNotification.ForEach(notif => CancelNotification(notif.ID));
    }
}

/// <summary>
/// Pairs a notification ID with its type; both are set once by the constructor and only exposed
/// through getters.
/// </summary>
public class NotificationData
{
    private int id;
    private NotificationType type;

    public int ID => id;
    public NotificationType Type => type;

    public NotificationData(int id, NotificationType type)
        {
            this.id = id;
            this.type = type;
        }
}
