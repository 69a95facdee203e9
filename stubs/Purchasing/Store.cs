// Stand-in for the app store behind Unity IAP (namespace UnityEngine.Purchasing): lists products, but nothing is ever paid unless a test says so.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
		PaymentDeclined,
	}

	/// <summary>A product as set up in the store's console: its id, kind, title and price.</summary>
	public sealed class ProductDefinition
	{
		public readonly string id;
		public readonly ProductType type;
		public readonly string title;
		public readonly decimal price;
		public readonly string isoCurrencyCode;

		public ProductDefinition(string id, ProductType type, string title, decimal price, string isoCurrencyCode = "USD")
		{
			this.id = id;
			this.type = type;
			this.title = title;
			this.price = price;
			this.isoCurrencyCode = isoCurrencyCode;
		}
	}

	/// <summary>What the store tells about a product, in the player's currency.</summary>
	public sealed class ProductMetadata
	{
		/// <summary>The price as shown to the player, e.g. "USD 0.99".</summary>
		public readonly string localizedPriceString;
		public readonly string localizedTitle;
		public readonly decimal localizedPrice;
		public readonly string isoCurrencyCode;

		internal ProductMetadata(ProductDefinition definition)
		{
			localizedTitle = definition.title;
			localizedPrice = definition.price;
			isoCurrencyCode = definition.isoCurrencyCode;
			localizedPriceString = definition.isoCurrencyCode + " " + definition.price.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A product of the store; after a purchase it carries the transaction's id and receipt.</summary>
	public sealed class Product
	{
		public readonly ProductDefinition definition;
		public readonly ProductMetadata metadata;
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }

		public bool hasReceipt {
			get { return receipt != null; }
		}

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata(definition);
		}
	}

	/// <summary>
	/// The store. Initialize lists the products. A purchase is declined (unpaid) and a restore fails,
	/// unless a test has called SucceedNextPurchaseForTest / SucceedNextRestoreForTest. The store
	/// remembers the non-consumables bought through it; a successful restore delivers them again.
	/// Callbacks are called before the method returns.
	/// </summary>
	public static class Store
	{
		private static readonly List<Product> products = new List<Product>();
		private static readonly HashSet<string> ownedNonConsumables = new HashSet<string>();
		private static bool nextPurchaseSucceedsForTest;
		private static bool nextRestoreSucceedsForTest;

		public static bool IsInitialized { get; private set; }

		/// <summary>The listed products, in the order given to Initialize.</summary>
		public static List<Product> Products {
			get { return new List<Product>(products); }
		}

		/// <summary>Lists the given products and reports whether any could be listed.</summary>
		public static void Initialize(IEnumerable<ProductDefinition> definitions, Action<bool> onInitialized)
		{
			products.Clear();
			foreach (ProductDefinition definition in definitions) {
				if (definition != null && !string.IsNullOrEmpty(definition.id) && GetProduct(definition.id) == null) {
					products.Add(new Product(definition));
				}
			}
			IsInitialized = products.Count > 0;
			if (onInitialized != null) {
				onInitialized(IsInitialized);
			}
		}

		public static Product GetProduct(string productId)
		{
			foreach (Product product in products) {
				if (product.definition.id == productId) {
					return product;
				}
			}
			return null;
		}

		/// <summary>
		/// Asks the player to pay for productId. Calls onPurchased with the product (with a new
		/// transaction id and receipt) when paid, otherwise onFailed with the reason.
		/// </summary>
		public static void InitiatePurchase(string productId, Action<Product> onPurchased, Action<Product, PurchaseFailureReason> onFailed)
		{
			Product product = GetProduct(productId);
			PurchaseFailureReason reason;
			if (!IsInitialized) {
				reason = PurchaseFailureReason.PurchasingUnavailable;
			} else if (product == null) {
				reason = PurchaseFailureReason.ProductUnavailable;
			} else if (nextPurchaseSucceedsForTest) {
				nextPurchaseSucceedsForTest = false;
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + product.transactionID + "\",\"ProductId\":\"" + productId + "\"}";
				if (product.definition.type == ProductType.NonConsumable) {
					ownedNonConsumables.Add(productId);
				}
				if (onPurchased != null) {
					onPurchased(product);
				}
				return;
			} else {
				reason = PurchaseFailureReason.PaymentDeclined;
			}
			if (onFailed != null) {
				onFailed(product, reason);
			}
		}

		/// <summary>
		/// Restores earlier purchases: on success calls onRestoredProduct for each owned
		/// non-consumable, then onFinished(true); otherwise onFinished(false).
		/// </summary>
		public static void RestoreTransactions(Action<Product> onRestoredProduct, Action<bool> onFinished)
		{
			bool success = IsInitialized && nextRestoreSucceedsForTest;
			nextRestoreSucceedsForTest = false;
			if (success && onRestoredProduct != null) {
				foreach (Product product in products) {
					if (ownedNonConsumables.Contains(product.definition.id)) {
						onRestoredProduct(product);
					}
				}
			}
			if (onFinished != null) {
				onFinished(success);
			}
		}

		/// <summary>For tests only: the next purchase is paid.</summary>
		public static void SucceedNextPurchaseForTest()
		{
			nextPurchaseSucceedsForTest = true;
		}

		/// <summary>For tests only: the next restore succeeds.</summary>
		public static void SucceedNextRestoreForTest()
		{
			nextRestoreSucceedsForTest = true;
		}
	}
}
