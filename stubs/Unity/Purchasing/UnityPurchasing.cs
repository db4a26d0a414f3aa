// Stand-in for Unity IAP (the billing service): a plain stand-in; purchases started by the game are declined.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { UserCancelled }
    /// <summary>
    /// Has no members in this stub, whose Initialize never calls OnInitializeFailed; Unity's enum
    /// names reasons such as PurchasingUnavailable.
    /// </summary>
    public enum InitializationFailureReason { }

    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product p);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product p);
    }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        private readonly GooglePlayConfiguration _google = new GooglePlayConfiguration();

        /// <summary>
        /// The module argument is ignored in this stub; in Unity IAP the modules decide which
        /// stores the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first) { return new ConfigurationBuilder(); }

        public T Configure<T>() where T : IStoreConfiguration { return (T)(object)_google; }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }

        private class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            /// <summary>
            /// The key is ignored in this stub; Unity IAP uses it to verify Google Play purchases.
            /// </summary>
            public void SetPublicKey(string key) { }
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; }
        public string localizedPriceString { get; }
        public string localizedDescription { get; }
        internal ProductMetadata(string title, string price, string description)
        {
            localizedTitle = title;
            localizedPriceString = price;
            localizedDescription = description;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
        internal Product(ProductDefinition d, ProductMetadata m) { definition = d; metadata = m; }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Reports the configured products, with metadata from StandInStore, to the listener at once.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.Products.Select(d => new Product(d, StandInStore.Metadata(d.id))).ToArray();
            var controller = new StandInController(listener, new ProductCollection(products));
            StandInStore.Controller = controller;
            listener.OnInitialized(controller, controller);
        }
    }

    internal class StandInController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal readonly IStoreListener Listener;
        public ProductCollection products { get; }

        internal StandInController(IStoreListener listener, ProductCollection products)
        {
            Listener = listener;
            this.products = products;
        }

        // The stand-in never takes payment: every purchase the game starts is declined.
        public void InitiatePurchase(Product p) { Listener.OnPurchaseFailed(p, PurchaseFailureReason.UserCancelled); }
        public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }

        /// <summary>
        /// Only records the id for tests in this stub; Unity IAP tells the store to finish the
        /// pending transaction.
        /// </summary>
        public void ConfirmPendingPurchase(Product p)
        {
            StandInStore.Pending.Remove(p.definition.id);
            StandInStore.Confirmed.Add(p.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
        /// <summary>
        /// Reports failure at once and restores nothing in this stub; Unity IAP asks the App Store
        /// to deliver earlier purchases again through ProcessPurchase.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { callback(false); }
    }
}
