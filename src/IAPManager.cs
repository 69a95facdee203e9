using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases over the app store: lists the full version and the gem packs, buys and
/// restores them, and reports every outcome through purchaseCB (null when nothing was paid).
/// Crediting the player is left to the callback's owner (IAPDialog).
/// </summary>
public class IAPManager
{
	public delegate void InitCallback(bool result);
	public delegate void PurchaseCallback(IAPProduct product);

	private const string PRODUCT_ID_PREFIX = "com.example.shop.";
	private const string FULL_VERSION_PRODUCT_ID = PRODUCT_ID_PREFIX + "full_version";
	private const string GEM_PRODUCT_ID_PREFIX = PRODUCT_ID_PREFIX + "gem_";

	// The full version is bought once and comes with gems.
	private const int FULL_VERSION_GEMS = 300;
	private const decimal FULL_VERSION_PRICE = 4.99m;
	// Gem pack n (from 1) gives GEM_AMOUNTS[n-1] gems for GEM_PRICES[n-1].
	private static readonly int[] GEM_AMOUNTS = new int[] { 100, 550, 1200, 2500, 6500 };
	private static readonly decimal[] GEM_PRICES = new decimal[] { 0.99m, 4.99m, 9.99m, 19.99m, 49.99m };

	public static IAPManager instance = null;

	public InitCallback initCB;
	public PurchaseCallback purchaseCB;

	private List<IAPProduct> products = new List<IAPProduct>();

	/// <summary>
	/// The one manager, created and connected to the store on first use.
	/// </summary>
	public static IAPManager getInstnace()
	{
		if (instance == null) {
			instance = new IAPManager();
			instance.initStore();
		}
		return instance;
	}

	#region product ids

	public static bool isFullVersionProduct(string productId)
	{
		return productId == FULL_VERSION_PRODUCT_ID;
	}

	public static bool isGemProduct(string productId)
	{
		return getGemProductIndex(productId) > 0;
	}

	/// <summary>
	/// The pack number in a gem product's id, or 0 when the id is not a known gem pack.
	/// </summary>
	public static int getGemProductIndex(string productId)
	{
		if (productId != null && productId.StartsWith(GEM_PRODUCT_ID_PREFIX)) {
			int index = 0;
			if (int.TryParse(productId.Substring(GEM_PRODUCT_ID_PREFIX.Length), out index)
				&& index >= 1 && index <= GEM_AMOUNTS.Length) {
				return index;
			}
		}
		return 0;
	}

	/// <summary>
	/// Gems the product gives.
	/// </summary>
	public static int getGemAmount(string productId)
	{
		if (isFullVersionProduct(productId)) {
			return FULL_VERSION_GEMS;
		}
		int index = getGemProductIndex(productId);
		return index > 0 ? GEM_AMOUNTS[index - 1] : 0;
	}

	#endregion

	#region store

	private void initStore()
	{
		List<ProductDefinition> definitions = new List<ProductDefinition>();
		definitions.Add(new ProductDefinition(FULL_VERSION_PRODUCT_ID, ProductType.NonConsumable,
			Utils.getString("S_IAP_PRODUCT_FULL_VERSION"), FULL_VERSION_PRICE));
		for (int i = 0; i < GEM_AMOUNTS.Length; i++) {
			int index = i + 1;
			definitions.Add(new ProductDefinition(GEM_PRODUCT_ID_PREFIX + index, ProductType.Consumable,
				Utils.getString("S_IAP_PRODUCT_GEM_" + index), GEM_PRICES[i]));
		}
		Store.Initialize(definitions, didInitStore);
	}

	private void didInitStore(bool result)
	{
		products.Clear();
		if (result) {
			foreach (Product p in Store.Products) {
				products.Add(IAPProduct.getInstance(p));
			}
		} else {
			Utils.logWarning("the store cannot list the products.");
		}

		if (initCB != null) {
			initCB(result);
		}
	}

	/// <summary>
	/// Run when the game comes back to the foreground with the shop open: a store that could not
	/// list its products is asked again.
	/// </summary>
	public void checkPaymentCondition()
	{
		if (!Store.IsInitialized) {
			initStore();
		}
	}

	public List<IAPProduct> getProducts()
	{
		return products;
	}

	public IAPProduct getProductById(string productId)
	{
		foreach (IAPProduct p in products) {
			if (p.id == productId) {
				return p;
			}
		}
		return null;
	}

	#endregion

	#region buy and restore

	public void BuyProductID(string productId)
	{
		Utils.log("buy product: " + productId);
		Store.InitiatePurchase(productId, didPurchase, didFailPurchase);
	}

	/// <summary>
	/// Only a purchase that comes with the store's receipt for a listed product is delivered.
	/// </summary>
	private void didPurchase(Product storeProduct)
	{
		IAPProduct product = getProductById(storeProduct.definition.id);
		if (product == null || !storeProduct.hasReceipt) {
			Utils.logWarning("purchase without a receipt or of an unlisted product: " + storeProduct.definition.id);
			product = null;
		}
		if (purchaseCB != null) {
			purchaseCB(product);
		}
	}

	private void didFailPurchase(Product storeProduct, PurchaseFailureReason reason)
	{
		Utils.logWarning("purchase failed: " + (storeProduct != null ? storeProduct.definition.id : null) + ", reason: " + reason);
		if (purchaseCB != null) {
			purchaseCB(null);
		}
	}

	/// <summary>
	/// The store delivers each owned full version again through purchaseCB; a failed restore is
	/// reported as null.
	/// </summary>
	public void RestorePurchases()
	{
		Store.RestoreTransactions(didPurchase, didFinishRestore);
	}

	private void didFinishRestore(bool result)
	{
		if (!result) {
			Utils.logWarning("restore purchases failed.");
			if (purchaseCB != null) {
				purchaseCB(null);
			}
		}
	}

	#endregion
}
