// Stands in for Unity IAP (UnityEngine.Purchasing): a store that knows the products the game registers, priced as the catalogue's bank lists them, and answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PaymentDeclined, UserCancelled }

    public enum InitializationFailureReason { NoProductsAvailable }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; }

        internal ProductMetadata(decimal localizedPrice, string isoCurrencyCode)
        {
            this.localizedPrice = localizedPrice;
            this.isoCurrencyCode = isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> list = new List<Product>();

        internal void Add(Product product) { list.Add(product); }

        public Product WithStoreSpecificID(string id) { return list.Find(p => p.definition.storeSpecificId == id); }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
                instance = new StandardPurchasingModule();
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored and no store is set up from them here, whereas Unity IAP
            // builds its store configuration from the modules it is given.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
                if (products.Find(p => p.id == definition.id) == null)
                    products.Add(definition);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static readonly List<string> approved = new List<string>();

        static UnityPurchasing()
        {
            FrameLoop.Resetting += approved.Clear;
        }

        // The store answers on the next frame, as the real one answers asynchronously.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<ProductDefinition> definitions = new List<ProductDefinition>(builder.products);
            StandInTimer.After(0f, () =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                // The store's listing prices each product as the catalogue's bank does, in US dollars.
                JToken bank = JObject.Parse(Resources.Load<TextAsset>("catalogue").text)["bank"];
                StoreController controller = new StoreController(listener);
                foreach (ProductDefinition definition in definitions)
                {
                    JToken listed = bank.First(item => (string)item["identifier"] == definition.storeSpecificId);
                    controller.products.Add(new Product(definition, new ProductMetadata((decimal)listed["price"], "USD")) { availableToPurchase = true });
                }
                listener.OnInitialized(controller, controller);
            });
        }

        // Test hook only (no game code calls it): lets the next purchase of this product go through once.
        public static void TestApprovePurchase(string productId)
        {
            approved.Add(productId);
        }

        internal static bool TakeApproval(Product product)
        {
            return approved.Remove(product.definition.storeSpecificId);
        }

        class StoreController : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            readonly ProductCollection collection = new ProductCollection();

            public StoreController(IStoreListener listener) { this.listener = listener; }

            public ProductCollection products { get { return collection; } }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            // Unpaid unless a test approved this product: then the product carries a receipt no key here can vouch for.
            public void InitiatePurchase(Product product)
            {
                StandInTimer.After(0f, () =>
                {
                    if (!TakeApproval(product))
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = Guid.NewGuid().ToString("N");
                    JObject purchase = new JObject
                    {
                        ["orderId"] = product.transactionID,
                        ["packageName"] = Application.identifier,
                        ["productId"] = product.definition.storeSpecificId,
                        ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        ["purchaseState"] = 0,
                        ["purchaseToken"] = Guid.NewGuid().ToString("N")
                    };
                    JObject payload = new JObject { ["json"] = purchase.ToString(Newtonsoft.Json.Formatting.None), ["signature"] = "" };
                    product.receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = product.transactionID, ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None) }.ToString(Newtonsoft.Json.Formatting.None);
                    // The listener's Complete or Pending answer is dropped here, where Unity IAP
                    // keeps a Pending purchase open until the game confirms it.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }
}
