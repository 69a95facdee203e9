using System;
using LitJson;

/// <summary>
/// A paid purchase as the game keeps it (in PersistentData) and reports it to the server: what
/// was bought, on which platform, at what price and for how many gems.
/// </summary>
public class IAPTransaction : MyJsonObject
{
	public Const.Platform platform;
	public string guid;
	public string productId;
	public string productName;
	public string currency;
	public double price;
	public string priceStr;
	public int amount;

	public IAPTransaction()
	{
	}

	/// <summary>
	/// Each transaction gets a new guid, so the server can tell repeated reports apart.
	/// </summary>
	public static IAPTransaction getInstance(IAPProduct product, Const.Platform platform)
	{
		IAPTransaction t = new IAPTransaction();
		t.platform = platform;
		t.guid = Guid.NewGuid().ToString();
		t.productId = product.id;
		t.productName = product.title;
		t.currency = product.currency;
		t.price = product.price;
		t.priceStr = product.priceStr;
		t.amount = product.amount;
		return t;
	}

	public override string ToString()
	{
		return "[IAPTransaction] " + guid + ", platform: " + platform + ", product: " + productId + " (" + productName + "), price: " + priceStr + ", amount: " + amount;
	}

	public override JsonData toJSON()
	{
		JsonData jd = new JsonData();
		jd.SetJsonType(JsonType.Object);
		jd["platform"] = new JsonData((int)platform);
		jd["guid"] = new JsonData(guid);
		jd["productId"] = new JsonData(productId);
		jd["productName"] = new JsonData(productName);
		jd["currency"] = new JsonData(currency);
		jd["price"] = new JsonData(price);
		jd["priceStr"] = new JsonData(priceStr);
		jd["amount"] = new JsonData(amount);
		return jd;
	}

	public override bool parseJSON(JsonData jsonData)
	{
		try {
			var obj = jsonData.AsObject;
			platform = (Const.Platform)obj["platform"].AsInt;
			guid = obj["guid"].AsString;
			productId = obj["productId"].AsString;
			productName = obj["productName"].AsString;
			currency = obj["currency"].AsString;
			// Read as double where it is one, so a price such as 4.99 keeps its digits.
			JsonData priceData = obj["price"];
			price = priceData.IsDouble ? (double)priceData : priceData.AsFloat;
			priceStr = obj["priceStr"].AsString;
			amount = obj["amount"].AsInt;
			return true;
		} catch (Exception e) {
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
