using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Tests.Start;
using Player;
using UnityEngine;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// The cards app's own jobs on a card, a quiz and the rate button, through the program's components.
    /// </summary>
    [Collection("Cards")]
    public class CardJobTests : IDisposable
    {
        private readonly StartWorld world = new StartWorld();

        public void Dispose() => world.Dispose();

        [Fact]
        public void RateOpensTheStorePageOfTheApp()
        {
            world.Singletons(BuildConfig.Cards);
            // The rate-us window's button calls the main control; its scene-bound Awake is not needed.
            var inactive = new GameObject("Main");
            inactive.SetActive(false);
            var control = inactive.AddComponent<CardsMainControl>();

            control.RateApp();

            Assert.Equal("market://details?id=" + Application.identifier, Assert.Single(Application.OpenedUrls));
        }
    }
}
