/// <summary>
/// Kinds of notification, from test availability to lesson start.
/// </summary>
public enum NotificationType { TestAvailable, CardForgotten, EnergyReceived, DailyQuest, LessonStart }
