// Stand-in for the app store behind Unity IAP: a plain stand-in holding the product catalogue and the test-only paid delivery.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        private static readonly Dictionary<string, ProductMetadata> _catalogue = new Dictionary<string, ProductMetadata>();
        internal static StandInController Controller;

        /// <summary>Ids of delivered purchases the listener left Pending and the game has not confirmed yet.</summary>
        public static readonly List<string> Pending = new List<string>();
        /// <summary>Ids passed to IStoreController.ConfirmPendingPurchase, in order.</summary>
        public static readonly List<string> Confirmed = new List<string>();

        /// <summary>Sets the store metadata that products get at UnityPurchasing.Initialize.</summary>
        public static void SetProduct(string id, string title, string price, string description)
        {
            _catalogue[id] = new ProductMetadata(title, price, description);
        }

        internal static ProductMetadata Metadata(string id)
        {
            ProductMetadata m;
            return _catalogue.TryGetValue(id, out m) ? m : new ProductMetadata(id, "$0.99", "");
        }

        /// <summary>
        /// Only tests call this: delivers a paid purchase of a configured product to the listener, with a
        /// receipt signed by this stand-in, and returns the listener's answer.
        /// </summary>
        public static PurchaseProcessingResult DeliverPaidPurchase(string productId)
        {
            if (Controller == null) throw new InvalidOperationException("UnityPurchasing is not initialized");
            Product p = Controller.products.WithID(productId);
            if (p == null) throw new ArgumentException("Product not configured: " + productId);
            p.receipt = CrossPlatformValidator.MakeReceipt(productId);
            PurchaseProcessingResult r = Controller.Listener.ProcessPurchase(new PurchaseEventArgs(p));
            if (r == PurchaseProcessingResult.Pending) Pending.Add(productId);
            return r;
        }
    }
}
