using System;
using System.Reflection;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The server time that the schedules, daily quests and cooldowns read: TimeChecker on the
    /// Preloader scene's object asks the time server (NtpServerInteraction) on this machine.
    /// </summary>
    [Collection("Start")]
    public class TimeJobTests : IDisposable
    {
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        [Fact]
        public void TheTimeCheckerTakesTheServerTimeFromTheTimeServerOnThisMachine()
        {
            // A fresh start: an earlier world's quit (Statistics.OnDestroy) stopped the checks.
            typeof(TimeChecker).GetField("shouldStopThread", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            TimeChecker.LastTimeFromServer = default;
            bool updated = false;
            TimeChecker.CheckCorrectTimeOtherLink(() => updated = true);
            var root = world.Singletons();

            root.AddComponent<TimeChecker>();

            Assert.True(StartWorld.WaitFor(() => updated));
            Assert.True(TimeChecker.CurrentTimeCorrect);
            Assert.InRange(TimeChecker.LastTimeFromServerWithTicks, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
            Assert.Contains(world.Server.Requests, sent => sent.Method == GameServer.GameServerStandIn.SNTP);
        }
    }
}
