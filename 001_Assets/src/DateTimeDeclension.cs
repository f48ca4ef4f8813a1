/*
 * Turns a time span into a localized phrase: a number plus the right plural form of the largest
 * nonzero unit among days, hours and minutes. Only that unit counts, and its value is raised by
 * one, so 2 hours 30 minutes gives 3 with the second hours form. Seconds only, or no positive part
 * at all, gives the LESS_MINUTE phrase, and more than 7 days gives OVER_A_WEEK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DateTimeDeclension : MonoBehaviour
{
    private const string LESS_MINUTE = "interface_label_348";
    private const string OVER_A_WEEK = "interface_label_349";

    public string GetPhraseByTimeSpan(System.TimeSpan timeSpan)
    {
        // All four entries are overwritten on each call, so nothing carries over from the previous
        // span.
        this.timeElements[1] = timeSpan.Days;
        this.timeElements[2] = timeSpan.Hours;
        this.timeElements[3] = timeSpan.Minutes;
        this.timeElements[4] = timeSpan.Seconds;

        if (!this.timeElements.Any(elem => elem.Value > 0))
            return LanguageControl.languagecontrol.GetbyIndex(LESS_MINUTE);

        // Entries were inserted in key order from days down to seconds, so the first positive one
        // is the largest unit present.
        var firstSetting = timeElements.First(elem => elem.Value > 0);
        if (firstSetting.Key == 4)
            return LanguageControl.languagecontrol.GetbyIndex(LESS_MINUTE);
        else if (firstSetting.Key == 1 && firstSetting.Value > 7)
            return LanguageControl.languagecontrol.GetbyIndex(OVER_A_WEEK);

        int digit = firstSetting.Value + 1;
        // Values 5 to 20 always take form 3. For example, 10 minutes gives 11 and form 3, which
        // covers the teens.
        if (digit >= 5 && digit <= 20)
            return $"{digit.ToString()} {LanguageControl.languagecontrol.GetbyIndex(mainDict[firstSetting.Key][3])}";
        else
        {
            string digitVariation = "";
            // Outside that range the last decimal digit picks the form: 20 minutes gives 21 and
            // form 1, 21 hours gives 22 and form 2, and 7 days gives 8 and form 3.
            var lastDigit = digit.ToString().Select(digitChar => Convert.ToInt32(digitChar.ToString())).Last();
            if (lastDigit == 1)
                digitVariation = mainDict[firstSetting.Key][1];
            if (lastDigit >= 2 && lastDigit <= 4)
                digitVariation = mainDict[firstSetting.Key][2];
            if (lastDigit == 0 || lastDigit >= 5 && lastDigit <= 9)
                digitVariation = mainDict[firstSetting.Key][3];

            return $"{digit.ToString()} {LanguageControl.languagecontrol.GetbyIndex(digitVariation)}";
        }
    }

    private static readonly Dictionary<int, string> minutesVariation = new Dictionary<int, string>
    {
        [1] = "interface_label_333", //Минута
        [2] = "interface_label_334", //Минуты
        [3] = "interface_label_335"  //Минут
    };

    private static readonly Dictionary<int, string> hoursVariation = new Dictionary<int, string>
    {
        [1] = "interface_label_336", //Час
        [2] = "interface_label_337", //Часа
        [3] = "interface_label_338"  //Часов
    };

    private static readonly Dictionary<int, string> daysVariation = new Dictionary<int, string>
    {
        [1] = "interface_label_339", //День
        [2] = "interface_label_340", //Дня
        [3] = "interface_label_341"  //Дней
    };

    private static readonly Dictionary<int, string> weeksVariation = new Dictionary<int, string>
    {
        [1] = "interface_label_342", //Неделя
        [2] = "interface_label_343", //Недели
        [3] = "interface_label_344"  //Недель
    };


    /// <summary>
    /// Keys match timeElements. Key 4 there is seconds, which returns LESS_MINUTE before this table
    /// is read.
    /// </summary>
    private readonly Dictionary<int, Dictionary<int, string>> mainDict = new Dictionary<int, Dictionary<int, string>>
    {
        [1] = daysVariation,
        [2] = hoursVariation,
        [3] = minutesVariation,
        [4] = weeksVariation,
    };


    private readonly Dictionary<int, int> timeElements = new Dictionary<int, int>
    {
        [1] = 0, //days
        [2] = 0, //hours
        [3] = 0, //minutes
        [4] = 0  //seconds
    };
}
