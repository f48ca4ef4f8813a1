using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Authorization;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The offline licence check: the time it compares with, and its refusals of a stored licence
    /// made for another machine, another product, one past its expiry date, one read with the clock
    /// turned back, and a pupil licence on the teacher's edition. None of the licences here passes.
    /// </summary>
    [Collection("Start")]
    public class LicenceCheckTests : IDisposable
    {
        /// <summary>
        /// The product name used in every licence and check, except the cards_app licence.
        /// </summary>
        private const string SCHOOL = "school";

        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        /// <summary>
        /// Expiry dates are written as yyyy-MM-dd in the invariant culture, whatever the machine's
        /// culture is.
        /// </summary>
        private static string Date(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        [Fact]
        public void AStoredLicenceOfAnotherMachineIsRefusedAtTheStart()
        {
            // Apart from the machine id "another-machine", the licence looks current: 3600 past
            // TimeStampNow and an expiry a year ahead.
            var record = new LocalLicenseRecord
            {
                license = new License(SCHOOL, Statistics.TimeStampNow + 3600, "another-machine", false, Date(DateTime.Now.AddYears(1))),
                auth = new AuthResponse("token", "refresh-token", false, false, 0)
            };
            // Written as a JSON list of one encrypted record to common/license under the
            // persistent data path, in the world's own folder.
            string folder = Path.Combine(Application.persistentDataPath, "common");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "license"), JsonUtilityWrapper.ToJson(new List<string> { record.Encrypted }));

            world.Singletons();
            EngineLoop.Run(5);

            // The licence is found but not accepted.
            Assert.True(AuthorizationController.Instance.LicenseAvailable(SCHOOL));
            Assert.False(AuthorizationController.Instance.IsAuthorized);
            Assert.Empty(AuthorizationController.Instance.AllLoggedInProducts);
            Assert.DoesNotContain(world.Server.Requests, request => request.Path == "/pub/refresh");
        }

        [Fact]
        public async System.Threading.Tasks.Task TheServerTimeForTheCheckComesFromTheServerOnThisMachine()
        {
            world.Singletons();

            // The request runs on the thread pool, and WaitFor allows up to twenty seconds for it.
            var request = TimeChecker.GetTimeFromServicesInThreadPool();

            Assert.True(StartWorld.WaitFor(() => request.IsCompleted, 20000));
            var time = await request;
            Assert.True(TimeChecker.TimeCorrect(time));
            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Contains(world.Server.Requests, sent => sent.Method == GameServer.GameServerStandIn.SNTP);
        }

        [Fact]
        public void ALicenceOfAnotherProductIsRefused()
        {
            var license = new License(StatisticsProduct.cards_app.ToStringEnum(), Statistics.TimeStampNow + 3600,
                AuthorizationController.HardwareId, false, "");

            Assert.False(new LicenseChecker().Check(license, AuthorizationController.HardwareId, SCHOOL));
        }

        [Fact]
        public void ALicencePastItsExpiryDateIsRefused()
        {
            // Both time delegates return the same UTC time, and the expiry date is three days
            // before it.
            var serverTime = DateTime.UtcNow;
            var license = new License(SCHOOL, Statistics.TimeStampNow + 3600, AuthorizationController.HardwareId, false,
                Date(serverTime.AddDays(-3)));

            Assert.False(new SchoolLicenseChecker(() => serverTime, () => serverTime).Check(license, AuthorizationController.HardwareId, SCHOOL));
        }

        [Fact]
        public void WithoutServerTimeAClockTurnedBackIsRefused()
        {
            var license = new License(SCHOOL, Statistics.TimeStampNow + 3600, AuthorizationController.HardwareId, false,
                Date(DateTime.Now.AddYears(1)));
            var clockTurnedBack = new DateTime(1999, 12, 31, 12, 0, 0);

            // The first delegate returns TimeChecker.customDateTime and the second a clock set to
            // noon on 31 December 1999.
            Assert.False(new SchoolLicenseChecker(() => TimeChecker.customDateTime, () => clockTurnedBack)
                .Check(license, AuthorizationController.HardwareId, SCHOOL));
        }

        [Fact]
        public void APupilLicenceIsRefusedOnTheTeachersEdition()
        {
            // The master-build singletons are built before the checker is used.
            world.Singletons(BuildConfig.TaldaniaMaster);
            var license = new License(SCHOOL, Statistics.TimeStampNow + 3600, AuthorizationController.HardwareId, false,
                Date(DateTime.Now.AddYears(1)));

            Assert.False(new SchoolNaurashaLicenseChecker().Check(license, AuthorizationController.HardwareId, SCHOOL));
        }
    }
}
