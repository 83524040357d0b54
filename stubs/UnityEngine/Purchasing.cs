// Stand-in for Unity IAP (UnityEngine.Purchasing; store not available here): a store selling the products it is
// initialised with at a plain price. Unpaid unless a test sets Store.Pays: purchases are declined, restore restores nothing.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; }
		public ProductType type { get; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, decimal price, string currencyCode)
		{
			localizedPriceString = priceString;
			localizedPrice = price;
			isoCurrencyCode = currencyCode;
		}

		public decimal localizedPrice { get; }
		public string localizedPriceString { get; }
		public string isoCurrencyCode { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; }
	}

	public class ProductCollection
	{
		internal ProductCollection(Product[] all) { this.all = all; }

		public Product[] all { get; }

		public Product WithID(string id) { return Array.Find(all, product => product.definition.id == id); }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		/// <summary>Unity has this on the store extensions (RestoreTransactions(Action&lt;bool&gt;)).</summary>
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IStoreListener
	{
		/// <summary>
		/// Unity's listener also receives an IExtensionProvider and has OnInitializeFailed; here
		/// only the controller is passed.
		/// </summary>
		void OnInitialized(IStoreController controller);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public static class Store
	{
		/// <summary>Set only by a test: the store then takes payment and restores the non-consumables.</summary>
		public static bool Pays = false;

		public static void Initialize(IStoreListener listener, params ProductDefinition[] definitions)
		{
			// Every product gets the same fixed price, 0.99 USD, where Unity reads localized
			// prices from the store; OnInitialized runs before Initialize returns.
			Product[] products = Array.ConvertAll(definitions, definition => new Product(definition, new ProductMetadata("$0.99", 0.99m, "USD")));
			Debug.Log("Store: initialized with " + products.Length + " products");
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products)));
		}

		sealed class StoreController : IStoreController
		{
			static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			readonly IStoreListener listener;

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; }

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (product == null)
				{
					Debug.Log("Store: purchase " + productId + " failed: unknown product");
					listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
				}
				else if (!Pays)
				{
					Debug.Log("Store: purchase " + productId + " failed: payment declined");
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
				else
				{
					Debug.Log("Store: purchase " + productId + " paid");
					Deliver(product);
				}
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				Debug.Log(Pays ? "Store: restoring non-consumables" : "Store: restore found nothing");
				if (Pays)
				{
					foreach (Product product in products.all)
					{
						if (product.definition.type == ProductType.NonConsumable)
						{
							Deliver(product);
						}
					}
				}
				callback?.Invoke(Pays);
			}

			/// <summary>Gives the product a Google Play shaped receipt and hands it to the listener.</summary>
			void Deliver(Product product)
			{
				product.transactionID = Guid.NewGuid().ToString("N");
				string json = JsonSerializer.Serialize(new
				{
					orderId = "GPA." + product.transactionID.Substring(0, 16),
					packageName = Application.identifier,
					productId = product.definition.id,
					purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					purchaseState = 0,
					purchaseToken = product.transactionID
				}, jsonOptions);
				// The signature is a base64 SHA-256 hash of the json, not one made with the
				// store's key, so Google Play signature checks would not accept it.
				string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
				string payload = JsonSerializer.Serialize(new { json, signature }, jsonOptions);
				product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = product.transactionID, Payload = payload }, jsonOptions);
				// A Pending result is only logged; Unity would keep such a purchase open until
				// ConfirmPendingPurchase, which this controller lacks.
				PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs(product));
				Debug.Log("Store: " + product.definition.id + " " + result);
			}
		}
	}
}
