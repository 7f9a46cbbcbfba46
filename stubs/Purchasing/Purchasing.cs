// Stand-in for Unity IAP (UnityEngine.Purchasing): a store holding the products the game registers,
// answering through the game's IStoreListener inside each call (IAPManager sets its pending callback
// before every store call and does nothing after it, so an answer inside the call is safe).
// Every product is available, priced "0,99 €" (0.99 EUR) and unpaid. A purchase answers
// OnPurchaseFailed(UserCancelled) unless a test has called TestStore.PayNext(productId); only then does
// the product get a receipt and ProcessPurchase run. No start option, setting or date pays.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public enum ProductType { NonConsumable }

    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { UserCancelled }

    public enum PurchaseProcessingResult { Complete }

    /// <summary>A product's store-specific ids, by store name.</summary>
    public class IDs : IEnumerable
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) byStore[store] = id;
        }

        internal string For(string store) { return byStore.TryGetValue(store, out string id) ? id : null; }

        IEnumerator IEnumerable.GetEnumerator() { return byStore.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (products.Find(p => p.definition.id == id) == null)
                products.Add(new Product(new ProductDefinition(id, storeIDs?.For(GooglePlay.Name) ?? id)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        internal ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString => "0,99 €";
        public decimal localizedPrice => 0.99m;
        public string isoCurrencyCode => "EUR";
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public bool hasReceipt => receipt != null;
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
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
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.products.ToArray()));
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }

            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

            public void InitiatePurchase(Product product)
            {
                if (TestStore.TakePayment(product.definition.id))
                {
                    product.receipt = TestStore.IssueReceipt(product.definition.id);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension { return this is T extension ? extension : default; }

            public void RestoreTransactions(Action<bool> callback) { callback?.Invoke(true); }
        }
    }

    /// <summary>
    /// For tests only: what a test's own call says the player paid. Nothing else makes a purchase succeed.
    /// </summary>
    public static class TestStore
    {
        static readonly HashSet<string> toPay = new HashSet<string>();
        static readonly HashSet<string> validReceipts = new HashSet<string>();
        static int receiptCount;

        /// <summary>The next purchase of this product is paid: it gets a receipt and ProcessPurchase is called.</summary>
        public static void PayNext(string productId) { toPay.Add(productId); }

        internal static bool TakePayment(string productId) { return toPay.Remove(productId); }

        internal static string IssueReceipt(string productId)
        {
            string receipt = "{\"Store\":\"TestStore\",\"TransactionID\":\"" + ++receiptCount + "\",\"Payload\":\"" + productId + "\"}";
            validReceipts.Add(receipt);
            return receipt;
        }

        internal static bool IsValid(string receipt) { return receipt != null && validReceipts.Contains(receipt); }

        /// <summary>Forgets what was paid and the receipts issued, as a fresh start of the player (Engine.Reset).</summary>
        internal static void Clear() { toPay.Clear(); validReceipts.Clear(); }
    }
}
