/*
 * Stores when the registration window was last shown, saved to disk as a key/value Pair with an
 * invariant-culture date string. Start subscribes ParseSavableObject to TimeChecker.UpdatedTime.
 * Once the current time is correct, that method unsubscribes, loads the saved value or stores the
 * server time, and then asks CardsMainControl to check the registration window.
 */
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

public class SpamUserRegistration : OnlyHddSavable
{
    const string KEY = "lastShowUserRegistration";
    public System.DateTime lastShowUserRegistration { get; private set; }

    /// <summary>
    /// The 12-hour format with AM/PM must match the ParseExact call in ParseSavableObject, or a
    /// saved value will not read back.
    /// </summary>
    public override string SavableObject => JsonConvert.SerializeObject(new Pair(KEY, lastShowUserRegistration.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture)));

    public override void ParseSavableObject()
    {
        // Returns while still subscribed, so the check runs again on the next time update.
        if (!TimeChecker.CurrentTimeCorrect)
        {
            return;
        }
        TimeChecker.UpdatedTime -= ParseSavableObject;
        if (SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(KEY)) < 0)
        {// Такого настройки нет значит устанавливаем и писуем (первый запуск после обновления или просто первый запуск использующий данные фичи сохранения)
            SetLastShowDateTime(TimeChecker.LastTimeFromServer);
            SettingsController.Instance.Save();
        }
        else
        {// Есть настройка, считываем текст и десериализуем ее в пару ключ - значение
            SetLastShowDateTime(System.DateTime.ParseExact(JsonConvert.DeserializeObject<Pair>(SettingsController.Instance.OnlyHddObjectsAfterParse.Find(str => str.Contains(KEY))).Value, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture));
        }
        CardsMainControl.instance.CheckAndShowRegWindow();
    }

    protected override void Start()
    {
        TimeChecker.UpdatedTime += ParseSavableObject;
        base.Start();
    }

    public void SetLastShowDateTime(System.DateTime newTime)
    {
        lastShowUserRegistration = newTime;
    }
}
