using System;
using System.Globalization;
using UnityEngine;

namespace Authorization
{
    /// <summary>
    /// School licences also end on their expiry date (yyyy-MM-dd). The date is compared with the
    /// server time when one is known, otherwise with this machine's clock, which must then be ahead
    /// of the last server time, and of the one kept in the settings, by more than the local UTC
    /// offset (a clock turned back fails).
    /// </summary>
    public class SchoolLicenseChecker : LicenseChecker
    {
        private const int MAX_DAYS_BEFORE_EXPIRED = 7;
        private const int MIN_DAYS_BEFORE_EXPIRED = -1;
        private const string SERVER_DATE_FORMAT = "yyyy-MM-dd";
        private const string EXPIRES_SOON_TEXT = "interface_label_750";
        private const string LICENSE_EXPIRED = "net.example.util.exceptions.LicenseExpiredException";

        private readonly Func<DateTime> lastServerTime;
        private readonly Func<DateTime> localNow;
        private readonly Func<DateTime> savedServerTime = () => DateTime.MinValue;

        public SchoolLicenseChecker() : this(() => TimeChecker.LastTimeFromServerWithTicks, () => DateTime.Now)
        {
            savedServerTime = () => SettingsController.Instance.SavedServerTime.LastServerTime;
        }

        public SchoolLicenseChecker(Func<DateTime> lastServerTime, Func<DateTime> localNow)
        {
            this.lastServerTime = lastServerTime;
            this.localNow = localNow;
        }

        public override bool Check(License license, string hardwareId, string product)
        {
            return base.Check(license, hardwareId, product)
                   && TryGetDateTimeForCheck(out DateTime dateTimeForCheck)
                   && CheckLicenseExpired(license, dateTimeForCheck);
        }

        private bool TryGetDateTimeForCheck(out DateTime dateTimeForCheck)
        {
            DateTime serverTime = lastServerTime();
            if (serverTime > TimeChecker.customDateTimeForControl)
            {
                dateTimeForCheck = serverTime;
                return true;
            }

            dateTimeForCheck = localNow();
            serverTime = savedServerTime() > serverTime ? savedServerTime() : serverTime;
            TimeSpan timeZone = TimeZoneInfo.Local.GetUtcOffset(serverTime);
            return dateTimeForCheck.Subtract(serverTime).TotalHours > timeZone.TotalHours;
        }

        /// <summary>
        /// Less than 7 days left: valid, with an "expires soon" message; past the day after the
        /// date, or an unreadable date: refused.
        /// </summary>
        private bool CheckLicenseExpired(License license, DateTime dateTimeForCheck)
        {
            if (!DateTime.TryParseExact(license.expired, SERVER_DATE_FORMAT, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime expired))
            {
                Debug.Log("Can't parse the licence expiry date: " + license.expired);
                return false;
            }

            double difference = expired.Subtract(dateTimeForCheck).TotalDays;
            if (difference > MAX_DAYS_BEFORE_EXPIRED)
            {
                return true;
            }

            if (difference > MIN_DAYS_BEFORE_EXPIRED)
            {
                if (LoadingProgress.instance != null)
                {
                    LoadingProgress.instance.RedProgramMessageShow($"{LanguageControl.languagecontrol.GetbyIndex(EXPIRES_SOON_TEXT)} {expired.Date:d}");
                }
                if (ConnectionStatus.Instance != null)
                {
                    ConnectionStatus.Instance.ShowSupportContacts();
                }
                return true;
            }

            if (ConnectionStatus.Instance != null)
            {
                ConnectionStatus.Instance.ShowRedMessage(LICENSE_EXPIRED, ConnectionStatus.ExсeptionType.Default);
            }
            return false;
        }
    }
}
