/*
 * Tests buying the paid pack in the cards market, first with the store declining it and then with
 * the store approving it. MarketOnAPaidPack builds the scene's singletons, an audio manager, an
 * inactive waiting window and a purchase controller whose private fields hold a one-pack
 * catalogue. It then waits until the controller's private storeController is set, and sets the
 * current product to that pack. Each test then calls BuyProduct and reads the outcome from three
 * places: the waiting window, the recorded events and the requests the world's server received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Start;
using Player;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Game.Tests.Start.StartWorld;

namespace Game.Tests.Cards
{
    /// <summary>
    /// Buying a paid pack in the cards app's market, with the store stand-in that answers
    /// unpaid and the game server stand-in on 127.0.0.1.
    /// </summary>
    [Collection("Cards")]
    public class PurchaseJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own world,
        /// which Dispose tears down.
        /// </summary>
        private readonly StartWorld world = new StartWorld();
        private GameObject waiting;

        public void Dispose() => world.Dispose();

        /// <summary>
        /// The market of the scene with one paid pack, once its store is initialised; the pack is
        /// the one the pupil opened in the market's list.
        /// </summary>
        private CardsAppPurchaseController MarketOnAPaidPack()
        {
            world.Singletons(BuildConfig.Cards);
            Build<AudioManager>("Audio", ("sounds", new List<Sound>()));
            waiting = new GameObject("Waiting");
            waiting.SetActive(false);
            var purchases = Build<CardsAppPurchaseController>("Market",
                ("textAsset", new TextAsset("{\"animals_pack\":{\"_id\":\"animals_pack\",\"tier\":1}}")),
                ("waitingWindow", Build<Window>("Waiting window", ("window", waiting))),
                ("swipeDetector", Build<SwipeDetector>("Swipes")), ("isPurchaseAvailable", true));
            // The store controller is private, so reflection reads it; WaitFor polls until store
            // initialisation has set it, and the assert fails the test if that never happens.
            var store = typeof(CardsAppPurchaseController).GetField("storeController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(WaitFor(() => store.GetValue(purchases) != null));
            // Writes the current product through the auto-property's backing field, so BuyProduct
            // acts on this pack.
            PreloaderScene.Set(purchases, "<currentProduct>k__BackingField", "animals_pack");
            return purchases;
        }

        [Fact]
        public void APaidPackIsRefusedByTheUnpaidStoreAndTheWaitingWindowCloses()
        {
            var purchases = MarketOnAPaidPack();

            purchases.BuyProduct();

            Assert.True(WaitFor(() => !waiting.activeSelf));
            // The persistent data is cast to EventRecord to look up the failure event by its type
            // and product id.
            Assert.True(((EventRecord)EventProcessor.Instance.PersistentData).TryFindEvent(UserEventType.EventType.UnSuccessfulPurchase, "animals_pack", out var failed));
            Assert.Contains("PaymentDeclined", failed.Details);
            Assert.False(purchases.PurchasesData["animals_pack"].purchasingProduct);
            // A declined payment stops before the receipt check, so no purchase path is ever
            // requested.
            Assert.DoesNotContain(world.Server.Requests, request => request.Path.StartsWith("/game/purchase/"));
        }

        [Fact]
        public void APaidPackApprovedByTheStoreIsRefusedByTheServersReceiptCheck()
        {
            var purchases = MarketOnAPaidPack();
            // With this set to the pack's id, the store approves this purchase, and the receipt
            // goes on to the server.
            UnityPurchasing.ApprovedProductId = "animals_pack";

            purchases.BuyProduct();

            Assert.True(WaitFor(() => world.Server.Requests.Any(request => request.Path == "/game/purchase/android")));
            Assert.False(waiting.activeSelf);
            Assert.Contains("animals_pack", world.Server.Requests.First(request => request.Path == "/game/purchase/android").Body);
            // Two more engine frames run before the state that follows the server's answer is
            // checked.
            EngineLoop.Run(2);
            Assert.False(purchases.PurchasesData["animals_pack"].purchasingProduct);
            Assert.Null(UnityPurchasing.ApprovedProductId);
        }
    }
}
