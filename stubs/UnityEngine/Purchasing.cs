// Stand-in for Unity IAP 1.x (UnityEngine.Purchasing, .Extension, .Security): the controller runs the registered store; billing answers unpaid.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only Consumable exists here; Unity IAP also has NonConsumable and Subscription.
    /// </summary>
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { ExistingPurchasePending, ProductUnavailable, PaymentDeclined, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }
    /// <summary>
    /// Empty in this stub, while Unity IAP's provider offers GetExtension&lt;T&gt; for
    /// store-specific extensions.
    /// </summary>
    public interface IExtensionProvider { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    public class ProductDefinition
    {
        /// <summary>
        /// The store-specific id always equals the product id here, while Unity IAP can map a
        /// product to a different id per store.
        /// </summary>
        public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Description, currency code and price are dropped here, while Unity IAP's metadata keeps
        /// them as localizedDescription, isoCurrencyCode and localizedPrice.
        /// </summary>
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice) { localizedPriceString = priceString; localizedTitle = title; }
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata("", "", "", "", 0m); }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(IEnumerable<Product> products) { list = products.ToList(); }
        public Product[] all { get { return list.ToArray(); } }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return list.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    /// <summary>The modules configure at once (stores and configurations go to the builder's binder); products are added by id.</summary>
    public class ConfigurationBuilder
    {
        internal readonly Binder binder = new Binder();
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            var builder = new ConfigurationBuilder();
            foreach (var module in new[] { first }.Concat(rest)) module.Configure(builder.binder);
            return builder;
        }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
        public T Configure<T>() where T : IStoreConfiguration
        {
            foreach (var c in binder.configurations) if (c is T found) return found;
            throw new ArgumentException("No store registered a configuration " + typeof(T).Name);
        }

        internal sealed class Binder : IPurchasingBinder
        {
            internal readonly List<KeyValuePair<string, IStore>> stores = new List<KeyValuePair<string, IStore>>();
            internal readonly List<IStoreConfiguration> configurations = new List<IStoreConfiguration>();
            public void RegisterStore(string name, IStore store) { stores.Add(new KeyValuePair<string, IStore>(name, store)); }
            public void RegisterConfiguration<T>(T instance) where T : IStoreConfiguration { configurations.Add(instance); }
        }
    }

    /// <summary>Runs the first store the modules registered (the game's editor module registers its own simulator).</summary>
    public abstract class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.binder.stores.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable); return; }
            // Only the first registered store is run, while Unity IAP picks the store of the
            // running platform.
            var store = builder.binder.stores[0];
            var controller = new Controller(listener, store.Key, store.Value, builder.definitions);
            store.Value.Initialize(controller);
            store.Value.RetrieveProducts(new ReadOnlyCollection<ProductDefinition>(builder.definitions.ToList()));
        }

        sealed class Controller : IStoreController, IStoreCallback, IExtensionProvider
        {
            readonly IStoreListener listener;
            readonly string storeName;
            readonly IStore store;
            bool initialized;
            Product purchasing;

            internal Controller(IStoreListener listener, string storeName, IStore store, IEnumerable<ProductDefinition> definitions)
            {
                this.listener = listener; this.storeName = storeName; this.store = store;
                products = new ProductCollection(definitions.Select(d => new Product(d)));
            }
            public ProductCollection products { get; private set; }

            public void OnSetupFailed(InitializationFailureReason reason) { listener.OnInitializeFailed(reason); }
            public void OnProductsRetrieved(List<ProductDescription> descriptions)
            {
                foreach (var d in descriptions)
                {
                    var p = products.WithStoreSpecificID(d.storeSpecificId);
                    if (p == null) continue;
                    p.metadata = d.metadata;
                    p.availableToPurchase = true;
                }
                if (initialized) return;
                initialized = true;
                if (products.all.Any(p => p.availableToPurchase)) listener.OnInitialized(this, this);
                else listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null) return;
                if (purchasing != null) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!product.availableToPurchase) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
                purchasing = product;
                store.Purchase(product.definition, "");
            }
            public void OnPurchaseSucceeded(string storeSpecificId, string receipt, string transactionIdentifier)
            {
                var p = products.WithStoreSpecificID(storeSpecificId);
                if (p == null) return;
                if (purchasing == p) purchasing = null;
                p.transactionID = transactionIdentifier;
                p.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { ["Store"] = storeName, ["TransactionID"] = transactionIdentifier, ["Payload"] = receipt });
                if (listener.ProcessPurchase(new PurchaseEventArgs(p)) == PurchaseProcessingResult.Complete) store.FinishTransaction(p.definition, transactionIdentifier);
            }
            public void OnPurchaseFailed(PurchaseFailureDescription description)
            {
                var p = products.WithStoreSpecificID(description.productId);
                if (p == null) return;
                if (purchasing == p) purchasing = null;
                listener.OnPurchaseFailed(p, description.reason);
            }
            public void ConfirmPendingPurchase(Product product) { if (product != null) store.FinishTransaction(product.definition, product.transactionID); }
        }
    }

    /// <summary>Registers the stand-in's own store: it lists every product (no price) and declines every purchase, unless a test sets TestPurchasesSucceed.</summary>
    public class StandardPurchasingModule : AbstractPurchasingModule
    {
        /// <summary>For tests only: the stand-in store then pays, with an unsigned receipt (which no receipt check passes).</summary>
        public static bool TestPurchasesSucceed;
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
        public override void Configure(IPurchasingBinder binder)
        {
            var store = new Store();
            binder.RegisterStore("GooglePlay", store);
            binder.RegisterConfiguration<IGooglePlayConfiguration>(store);
        }

        sealed class Store : IStore, IGooglePlayConfiguration
        {
            IStoreCallback callback;
            /// <summary>
            /// The key is discarded here, while Unity IAP's Google Play configuration keeps it.
            /// </summary>
            public void SetPublicKey(string key) { }
            public void Initialize(IStoreCallback callback) { this.callback = callback; }
            public void RetrieveProducts(ReadOnlyCollection<ProductDefinition> products)
            {
                // Each product is listed with its id as title and no price, not a store listing,
                // and OnProductsRetrieved then marks every listed product available.
                callback.OnProductsRetrieved(products.Select(p => new ProductDescription(p.storeSpecificId, new ProductMetadata("", p.id, "", "", 0m))).ToList());
            }
            public void Purchase(ProductDefinition product, string developerPayload)
            {
                // With TestPurchasesSucceed false, every purchase fails at once with
                // PaymentDeclined, with no billing flow as on Google Play.
                if (!TestPurchasesSucceed) { callback.OnPurchaseFailed(new PurchaseFailureDescription(product.storeSpecificId, PurchaseFailureReason.PaymentDeclined, "declined: the stand-in store takes no payment")); return; }
                var order = Guid.NewGuid().ToString();
                var json = JsonSerializer.Serialize(new Dictionary<string, string> { ["orderId"] = order, ["productId"] = product.storeSpecificId, ["purchaseToken"] = order });
                // The Google Play style receipt has an empty signature, and one new order id
                // serves as order id, purchase token and transaction id.
                callback.OnPurchaseSucceeded(product.storeSpecificId, JsonSerializer.Serialize(new Dictionary<string, string> { ["json"] = json, ["signature"] = "" }), order);
            }
            /// <summary>
            /// Does nothing here, so neither a Complete result from ProcessPurchase nor
            /// ConfirmPendingPurchase reaches a store, unlike Google Play, where finishing
            /// acknowledges or consumes the purchase.
            /// </summary>
            public void FinishTransaction(ProductDefinition product, string transactionId) { }
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IStore
    {
        void Initialize(IStoreCallback callback);
        void RetrieveProducts(ReadOnlyCollection<ProductDefinition> products);
        void Purchase(ProductDefinition product, string developerPayload);
        void FinishTransaction(ProductDefinition product, string transactionId);
    }
    public interface IStoreCallback
    {
        void OnSetupFailed(InitializationFailureReason reason);
        void OnProductsRetrieved(List<ProductDescription> products);
        void OnPurchaseSucceeded(string storeSpecificId, string receipt, string transactionIdentifier);
        void OnPurchaseFailed(PurchaseFailureDescription desc);
    }
    public interface IStoreConfiguration { }
    public interface IPurchasingModule { void Configure(IPurchasingBinder binder); }
    public interface IPurchasingBinder
    {
        void RegisterStore(string name, IStore store);
        void RegisterConfiguration<T>(T instance) where T : IStoreConfiguration;
    }
    public abstract class AbstractPurchasingModule : IPurchasingModule
    {
        public abstract void Configure(IPurchasingBinder binder);
    }

    public class ProductDescription
    {
        public ProductDescription(string id, ProductMetadata metadata) { storeSpecificId = id; this.metadata = metadata; }
        public string storeSpecificId { get; private set; }
        public ProductMetadata metadata { get; private set; }
    }

    public class PurchaseFailureDescription
    {
        public PurchaseFailureDescription(string productId, PurchaseFailureReason reason, string message) { this.productId = productId; this.reason = reason; this.message = message; }
        public string productId { get; private set; }
        public PurchaseFailureReason reason { get; private set; }
        public string message { get; private set; }
    }
}

namespace UnityEngine.Purchasing.Security { static class NamespacePlaceholder { } }
