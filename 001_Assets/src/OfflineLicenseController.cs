/*
 * Keeps one license record per product, loaded from a license file under the given data path. It
 * answers questions about each record's tokens, ttl and master flag. The constructor creates the
 * folder and loads the file; Set, ClearTokens and ClearAllTokens change records and rewrite the
 * whole file. For products that do not use login and password, Check awaits
 * CheckLastSavedServerTime, which sets dateTimeForCheck, before CheckLicenseExpired reads that
 * field, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UniRx.Async;

public class OfflineLicenseController
{
    private string _path;
    
    private const string PATH = "/common/license";
    private const string DIR = "/common";
    private const int MAX_DAYS_BEFORE_EXPIRED = 7;
    private const int MIN_DAYS_BEFORE_EXPIRED = -1;
    private const string SERVER_DATE_FORMAT = "yyyy-MM-dd";
    public const string SYSTEM_DATE_FORMAT = "dd.MM.yyyy H:mm:ss";
    private const string EXPIRES_SOON_TEXT = "interface_label_750";
    
    private Dictionary<string, LocalLicenseRecord> localLicenses;

    private DateTime dateTimeForCheck;
        
    public string[] Products => localLicenses.Keys.ToArray();
        
    /// <summary>
    /// These accessors index the dictionary directly, so an unknown product throws
    /// KeyNotFoundException; TokensAvailable checks ContainsKey first.
    /// </summary>
    public string Token(string product) => localLicenses[product].auth?.token;
    
    public string RefreshToken(string product) => localLicenses[product].auth?.refreshToken;

    public bool TokensAvailable(string product) =>
        !string.IsNullOrEmpty(product) && localLicenses.ContainsKey(product) && !string.IsNullOrEmpty(Token(product)) &&
        !string.IsNullOrEmpty(RefreshToken(product));

    public bool VerificationRequired(string product)
    {
        return localLicenses != null && localLicenses[product].auth.verificationRequired;
    }

    public bool Bounced(string product) => localLicenses[product].auth != null && localLicenses[product].auth.bounced;
    public int BounceCount(string product) => localLicenses[product].auth?.bounceCount ?? 0 ;

    /// <summary>
    /// A ttl of 0 or less never counts as overdue; a ttl of 100 counts as overdue once TimeStampNow
    /// reaches 100.
    /// </summary>
    public bool IsOverdue(string product) =>
        localLicenses[product].license.ttl > 0 && localLicenses[product].license.ttl <= Statistics.TimeStampNow;

    public OfflineLicenseController(string dataPath)
    {
        Directory.CreateDirectory(dataPath + DIR);
        _path = dataPath + PATH;
        Load();
    }

    /// <summary>
    /// Загружает все локальные лицензии из файла license.
    /// </summary>
    public void Load()
    {
        // The fallback branches below need a dictionary to write into when the first parse fails
        // on the first load.
        if (localLicenses == null)
        {
            localLicenses = new Dictionary<string, LocalLicenseRecord>();
        }
            
        try
        {
            // The file is first read as a JSON list of encrypted records keyed by product. A
            // duplicate product makes ToDictionary throw, which also sends control to the
            // fallbacks.
            localLicenses = File.ReadAllText(_path, System.Text.Encoding.UTF8).GetJsonList<string>()
                .Select(LocalLicenseRecord.Decrypt).ToDictionary(obj => obj.license.product, obj => obj);
        } catch (Exception)
        {
            try
            {
                // This fallback reads a file that holds a single encrypted record instead of a
                // list.
                LocalLicenseRecord license = LocalLicenseRecord.Decrypt(File.ReadAllText(_path, System.Text.Encoding.UTF8));
                localLicenses[license.license.product] = license;
            }
            catch (Exception)
            {
                // When the file is missing or unreadable, the main product gets an empty record,
                // so lookups for that product still find an entry.
                localLicenses[Statistics.statistics.MainProduct] = LocalLicenseRecord.EmptyLicense();
            }
        }
    }
        
    public async UniTask<bool> Check(string hardwareId, string product)
    {
        License license = localLicenses[product].license;
        
        bool isHardwareIDCorrect = license.hardwareId == hardwareId;
        bool isProductCorrect = license.product == product;
        // Unlike IsOverdue, this test needs a ttl strictly in the future, so a ttl of 0 fails
        // here.
        bool isTimeStampCorrect = license.ttl > Statistics.TimeStampNow;
        bool isVersionCorrect = CheckCorrectnessVersion(product);
        bool isLicenseCorrect = true;

        if (!VersionController.Instance.LoginPasswordProduct)
        {
            // The && skips CheckLicenseExpired when the saved-time check fails, so no expiry
            // message is shown in that case.
            isLicenseCorrect = await CheckLastSavedServerTime() && CheckLicenseExpired(product);
        }

        return isHardwareIDCorrect & isProductCorrect & isTimeStampCorrect & isVersionCorrect & isLicenseCorrect;
    }

    public bool CheckCorrectnessVersion(string product)
    {
        // A master license passes in any build. A non-master license passes only when
        // IsMasterNaurasha is false: master false with IsMasterNaurasha true fails.
        if (localLicenses[product].license.master) return true;

        return localLicenses[product].license.master == VersionController.Instance.IsMasterNaurasha;
    }

    public bool IsMasterLicense(string product)
    {
        return localLicenses[product].license.master;
    }

    private async UniTask<bool> CheckLastSavedServerTime()
    {
        DateTime serverTime = await SettingsController.Instance.SavedServerTime.GetLastServerTime();

        // A server time later than the control value becomes the date that CheckLicenseExpired
        // measures from.
        if (serverTime > TimeChecker.customDateTimeForControl)
        {
            dateTimeForCheck = serverTime;
            return true;
        }
        else
        {
            // Otherwise the local clock is used, and the check passes only if it runs ahead of the
            // saved server time by more hours than the local UTC offset. With an offset of +3h, a
            // 5h gap passes and a 2h gap fails.
            dateTimeForCheck = DateTime.Now;
        
            TimeSpan timeZone = TimeZoneInfo.Local.GetUtcOffset(serverTime);
        
            return (dateTimeForCheck.Subtract(serverTime)).TotalHours > (timeZone).TotalHours;
        }
    }
    
    private bool CheckLicenseExpired(string product)
    {
        DateTime parsedDateTime = DateTime.MinValue;
        
        try
        {
            parsedDateTime = DateTime.ParseExact(localLicenses[product].license.expired,SERVER_DATE_FORMAT, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            Debug.Log("Can't parse date from Statistics.statistics.LicenseExpiredDate (date format isn't valid)");
        }

        if (parsedDateTime != DateTime.MinValue)
        {
            // These are the days from dateTimeForCheck to expiry. More than 7 passes silently.
            // Between -1 and 7 passes and shows the expires-soon message with the support
            // contacts. Anything else, including exactly 7 or -1, shows the expired message and
            // fails.
            double difference = parsedDateTime.Subtract(dateTimeForCheck).TotalDays;
        
            if (difference > MAX_DAYS_BEFORE_EXPIRED)
            {
                return true;
            }
            else if (difference < MAX_DAYS_BEFORE_EXPIRED && difference > MIN_DAYS_BEFORE_EXPIRED)
            {
                LoadingProgress.instance.RedProgramMessageShow($"{LanguageControl.languagecontrol.GetbyIndex(EXPIRES_SOON_TEXT)} {parsedDateTime.Date:d}");
                
                ConnectionStatus.Instance.ShowSupportContacts();
                
                return true;
            }
            else
            {
                ConnectionStatus.Instance.ShowRedMessage("net.example.util.exceptions.LicenseExpiredException", ConnectionStatus.ExсeptionType.Default);
                
                return false;
            }
        }
        
        // A failed parse leaves MinValue, which ends here as a failure.
        return false;
    }

    /// <summary>
    /// Устанавливает лицензию продукта и сохраняет данные в JSON.
    /// </summary>
    public void Set(string data)
    {
        try
        {
            // The input is plain JSON for one record. Any error is logged; a record added before a
            // failed write stays in memory.
            LocalLicenseRecord license = JsonConvert.DeserializeObject<LocalLicenseRecord>(data);
            localLicenses[license.license.product] = license;
            Save();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("unable to save licenses: " + e.Message);
        }
    }

    /// <summary>
    /// Удаляет refresh и access токены из всех лицензий и сохраняет данные в JSON.
    /// </summary>
    public void ClearAllTokens()
    {
        // Records without auth are skipped, and the file is rewritten even when nothing changed.
        foreach (var license in localLicenses.Values.Where(lic => lic.auth != null))
        {
            license.auth.token = "";
            license.auth.refreshToken = "";
        }
        Save();
    }

    /// <summary>
    /// Удаляет refresh и access токены из лицензии продукта и сохраняет данные в JSON.
    /// </summary>
    public void ClearTokens(string product)
    {
        if (localLicenses.ContainsKey(product) && localLicenses[product].auth != null)
        {
            localLicenses[product].auth.token = "";
            localLicenses[product].auth.refreshToken = "";
            Save();
        }
    }

    /// <summary>
    /// Сохраняет локальные лицензии в JSON.
    /// </summary>
    private void Save()
    {
        // Each record is written in its encrypted form into one JSON list, which is the shape Load
        // tries first.
        File.WriteAllText(_path, localLicenses.Values.Select(license => license.Encrypted).ToList().ToJson());
    }
}
