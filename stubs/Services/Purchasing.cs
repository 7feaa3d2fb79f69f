// Stand-in for the in-app billing API (UnityEngine.Purchasing): a local store with the game's products (prices from the back-end catalog); purchases answer unpaid unless a test sets PurchasingStandIn.Paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    // The stand-in's own switch (tests only) and its store signing key.
    public static class PurchasingStandIn
    {
        public static bool Paid;
        /// <summary>
        /// The receipt signature here is an HMAC-SHA256 under a key drawn afresh each run, unlike
        /// Google Play's RSA signature, so it checks against nothing but this process's key.
        /// </summary>
        static readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        internal static string Sign(string json) => Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(json)));
    }

    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, UserCancelled, PaymentDeclined }
    public enum InitializationFailureReason { NoProductsAvailable }

    public class StandardPurchasingModule { public static StandardPurchasingModule Instance() => new StandardPurchasingModule(); }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { definitions.Add(new ProductDefinition { id = id, type = type }); return this; }
    }

    public class ProductDefinition { public string id { get; internal set; } public ProductType type { get; internal set; } }
    public class ProductMetadata { public string localizedPriceString { get; internal set; } public decimal localizedPrice { get; internal set; } public string isoCurrencyCode { get; internal set; } }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal List<Product> all;
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs { public Product purchasedProduct { get; internal set; } }
    public interface IExtensionProvider { }
    public interface IStoreController { ProductCollection products { get; } void InitiatePurchase(Product product); }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) => Host.Later(() =>
        {
            var products = builder.definitions.Select(d =>
            {
                var cents = PlayFab.PlayFabStandIn.RealMoneyCents(d.id);
                var price = (cents ?? 0) / 100m;
                // Prices come from PlayFabStandIn.RealMoneyCents, always in USD, so 199 cents
                // gives 1.99 and "$1.99". A product with no price is unavailable and has an empty
                // string, whereas the real store reads prices from Google Play.
                return new Product { definition = d, availableToPurchase = cents != null, metadata = new ProductMetadata { localizedPrice = price, isoCurrencyCode = "USD", localizedPriceString = cents == null ? "" : "$" + price.ToString("0.00", CultureInfo.InvariantCulture) } };
            }).ToList();
            if (!products.Any(p => p.availableToPurchase)) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(new StoreController { listener = listener, products = new ProductCollection { all = products } }, new Extensions());
        });

        class Extensions : IExtensionProvider { }

        class StoreController : IStoreController
        {
            internal IStoreListener listener;
            public ProductCollection products { get; internal set; }

            public void InitiatePurchase(Product product) => Host.Later(() =>
            {
                if (product == null || !product.availableToPurchase) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
                // With Paid unset, every purchase fails as PaymentDeclined on a later frame; the
                // real store shows its payment flow instead.
                if (!PurchasingStandIn.Paid) { Debug.Log("Purchasing: '" + product.definition.id + "' not paid"); listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                var orderId = "GPA." + Guid.NewGuid().ToString("N");
                var json = JsonConvert.SerializeObject(new { orderId, packageName = "local.game", productId = product.definition.id, purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = 0, purchaseToken = Guid.NewGuid().ToString("N") });
                var payload = JsonConvert.SerializeObject(new { json, signature = PurchasingStandIn.Sign(json) });
                product.transactionID = orderId;
                product.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = orderId, Payload = payload });
                Debug.Log("Purchasing: '" + product.definition.id + "' paid, order " + orderId);
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            });
        }
    }
}
