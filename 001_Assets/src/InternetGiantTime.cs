using System;
using System.Net;
using UnityEngine;

/// <summary>
/// Base for time sources that read the HTTP Date header of a large site. Subclasses supply only the
/// URL.
/// </summary>
public abstract class InternetGiantTime : IGetTime
{
    protected abstract string url { get; }

    protected InternetGiantTime()
    {
    }

    public (bool getSuccess, DateTime dateTime) GetTime()
    {
        try
        {
            // A build whose server setting points at this machine takes the time (the Date header)
            // from that server.
            using (var response = WebRequest.Create(Statistics.LocalServer ? Statistics.statistics.BASE_URL + "/" : url).GetResponse())
            {
                var todaysDates = response.Headers["date"];
                var getSuccess = true;
                // Parse turns the GMT header into local time, and ToUniversalTime then converts it
                // back to UTC.
                var dateTime = DateTime.Parse(todaysDates);
                //Такой способ получения времени не учитывает дату и время таймзоны,
                //соответственно мы делаем Utc, хотя на самом деле получаем дату относительно таймзоны
                return (getSuccess, dateTime.ToUniversalTime());
            }
        }
        catch (Exception e)
        {
            Debug.Log($"GetTimeFromYandex exception: {e}");
            // Any failure, including a missing Date header, returns false together with
            // TimeChecker.customDateTime.
            return (false, TimeChecker.customDateTime);
        }
    }
}
