using System;
using System.Globalization;
using Newtonsoft.Json;
using UniRx.Async;
using Authorization;

/// <summary>
/// Keeps the last known server time as a key-value pair in the hard-disk settings.
/// </summary>
public class SavedServerTime : OnlyHddSavable
{
    private Pair LastSavedTime;
    
    private const string LAST_SAVED_TIME_KEY = "LastSavedServerTime";
    private DateTime currentServerTime;

    public SavedServerTime()
    {
        // Starts at DateTime.MinValue, which is always earlier than any real server time.
        LastSavedTime = new Pair(LAST_SAVED_TIME_KEY, DateTime.MinValue.ToString("dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture));
    }
    
    public override string SavableObject => JsonConvert.SerializeObject(LastSavedTime);

    /// <summary>
    /// The server time kept; a value that does not parse counts as the latest time there is.
    /// </summary>
    public DateTime LastServerTime => DateTime.TryParseExact(LastSavedTime.Value, OfflineLicenseController.SYSTEM_DATE_FORMAT,
        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time) ? time : DateTime.MaxValue;

    protected override void Start()
    {
    }

    public override void ParseSavableObject()
    {
        try
        {
            string serverTime = JsonConvert.DeserializeObject<Pair>(SettingsController.Instance.OnlyHddObjectsAfterParse.Find( str =>
                str.Contains(LAST_SAVED_TIME_KEY))).Value;

            // A fresh server time from this session replaces the stored value.
            if (currentServerTime != TimeChecker.customDateTime && currentServerTime !=
                            DateTime.MinValue)
            {
                serverTime = currentServerTime.ToString(OfflineLicenseController.SYSTEM_DATE_FORMAT, CultureInfo.InvariantCulture);
            }
            
            LastSavedTime.SetValue(serverTime);
           
        }
        catch (Exception e)
        {
            // With no stored value, or one that fails to parse, the value falls back to this
            // session's time, which is MinValue if none was fetched.
            LastSavedTime.SetValue( currentServerTime.ToString(OfflineLicenseController.SYSTEM_DATE_FORMAT, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Online it fetches the server time, stores it and returns it; offline it keeps the stored
    /// time and returns TimeChecker.customDateTime.
    /// </summary>
    public async UniTask<DateTime> GetLastServerTime()
    {
        if (await InternetChecker.CheckInternet())
        {
            currentServerTime = await TimeChecker.GetTimeFromServicesInThreadPool();
            // A real server time replaces the stored value; a failed fetch keeps it.
            ParseSavableObject();
            
            // Init is called after each update, presumably so the new value is saved.
            Init();
            
            return currentServerTime;
        }
        
        ParseSavableObject();
        
        Init();
        
        return TimeChecker.customDateTime;
    }
}
