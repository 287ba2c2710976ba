// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that lists the products the builder
// added, priced from a host-given catalogue; a purchase answers unpaid unless a test paid for it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing;

public enum ProductType { Consumable, NonConsumable, Subscription }
public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled, PaymentDeclined, Unknown }
public enum PurchaseProcessingResult { Complete, Pending }

public interface IPurchasingModule { }
public interface IStoreExtension { }
public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

public interface IStoreController
{
    ProductCollection products { get; }
    void InitiatePurchase(Product product);
}

public interface IStoreListener
{
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
    void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
}

public class StandardPurchasingModule : IPurchasingModule
{
    static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
    public static StandardPurchasingModule Instance() => instance;
}

public class ProductDefinition
{
    public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    public string id { get; }
    public ProductType type { get; }
}

public class ProductMetadata
{
    internal ProductMetadata(decimal price, string priceString, string title) { localizedPrice = price; localizedPriceString = priceString; localizedTitle = title; }
    public decimal localizedPrice { get; }
    public string localizedPriceString { get; }
    public string localizedTitle { get; }
}

public class Product
{
    internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
    public ProductDefinition definition { get; }
    public ProductMetadata metadata { get; }
    /// <summary>
    /// Always true here, while in Unity IAP it follows the store's answer for that product.
    /// </summary>
    public bool availableToPurchase => true;
}

public class ProductCollection
{
    internal readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();
    public Product WithID(string id) => id != null && byId.TryGetValue(id, out Product p) ? p : null;
}

public class PurchaseEventArgs
{
    public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    public Product purchasedProduct { get; }
}

public class ConfigurationBuilder
{
    internal readonly Dictionary<string, ProductDefinition> definitions = new Dictionary<string, ProductDefinition>();

    public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
    {
        if (first == null) throw new ArgumentNullException(nameof(first));
        return new ConfigurationBuilder();
    }

    public ConfigurationBuilder AddProduct(string id, ProductType type)
    {
        if (string.IsNullOrEmpty(id)) throw new ArgumentException("Product id must not be empty");
        definitions[id] = new ProductDefinition(id, type);
        return this;
    }
}

public static class UnityPurchasing
{
    // Host-given store catalogue: product id -> (price, price text, store title). Unlisted ids cost 0 and are titled by their id.
    public static readonly Dictionary<string, (decimal price, string priceString, string title)> Catalog =
        new Dictionary<string, (decimal price, string priceString, string title)>();

    static readonly object gate = new object();
    static int paidPurchases;

    // Test-only: the next purchase is paid and succeeds (once).
    public static void PayNextPurchase() { lock (gate) paidPurchases++; }

    static bool TakePayment()
    {
        lock (gate)
        {
            if (paidPurchases == 0) return false;
            paidPurchases--;
            return true;
        }
    }

    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
    {
        if (listener == null) throw new ArgumentNullException(nameof(listener));
        var products = new ProductCollection();
        foreach (var d in builder.definitions.Values)
        {
            if (!Catalog.TryGetValue(d.id, out var entry)) entry = (0m, "0", d.id);
            products.byId[d.id] = new Product(d, new ProductMetadata(entry.price, entry.priceString, entry.title));
        }
        PlayerLoop.Post(() =>
        {
            if (products.byId.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else { var store = new Store(listener, products); listener.OnInitialized(store, store); }
        });
    }

    sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product)
            {
                PlayerLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            bool paid = TakePayment();
            // No payment sheet appears: without a token from PayNextPurchase the purchase fails as
            // UserCancelled, whereas Unity IAP waits for the player's choice in the store.
            PlayerLoop.Post(() =>
            {
                // The PurchaseProcessingResult returned by ProcessPurchase is ignored, so Pending
                // changes nothing here, while in Unity IAP a pending purchase waits for
                // ConfirmPendingPurchase and is handed to ProcessPurchase again after the next
                // initialization.
                if (paid) listener.ProcessPurchase(new PurchaseEventArgs(product));
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T ext ? ext : default(T);

        public void RestoreTransactions(Action<bool> callback)
        {
            // Restoring always reports false here, while Unity IAP reports whether the store's
            // restore succeeded.
            if (callback != null) PlayerLoop.Post(() => callback(false));
        }
    }
}
