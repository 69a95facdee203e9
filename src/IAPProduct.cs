using UnityEngine.Purchasing;

/// <summary>
/// A product of the in-app store as the gem shop shows it: the store's id, title and price, and
/// the number of gems it gives.
/// </summary>
public class IAPProduct
{
	public string id;
	public string title;
	// Gems the product gives; the full version also comes with gems.
	public int amount;
	public double price;
	public string currency;
	// The price as the store words it for the player.
	public string priceStr;

	public IAPProduct()
	{
	}

	public static IAPProduct getInstance(Product storeProduct)
	{
		IAPProduct product = new IAPProduct();
		product.id = storeProduct.definition.id;
		product.title = storeProduct.metadata.localizedTitle;
		product.price = (double)storeProduct.metadata.localizedPrice;
		product.currency = storeProduct.metadata.isoCurrencyCode;
		product.priceStr = storeProduct.metadata.localizedPriceString;
		product.amount = IAPManager.getGemAmount(product.id);
		return product;
	}

	public override string ToString()
	{
		return "[IAPProduct] id: " + id + ", title: " + title + ", amount: " + amount + ", price: " + priceStr;
	}

	public bool isFullVersionProduct()
	{
		return IAPManager.isFullVersionProduct(id);
	}

	public bool isGemProduct()
	{
		return IAPManager.isGemProduct(id);
	}

	/// <summary>
	/// The pack number of a gem product (1 is the smallest), 0 for any other product.
	/// </summary>
	public int getGemProductIndex()
	{
		return IAPManager.getGemProductIndex(id);
	}

	/// <summary>
	/// The store's wording of the price, or the currency and the price with two decimals when the
	/// store gave none.
	/// </summary>
	public string getBeautifulPriceString()
	{
		if (!string.IsNullOrEmpty(priceStr)) {
			return priceStr;
		}
		return currency + " " + price.ToString("0.00");
	}
}
