using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// A customer's review of the shop: who wrote it (monster type, style and colour), the message
/// and the score from Poor (1) to Excellent (5).
/// </summary>
public class Review : MyJsonObject
{
	public enum Score {
		Unknown			= 0,
		Poor			= 1,
		Bad				= 2,
		Normal			= 3,
		Good			= 4,
		Excellent		= 5,
	}

	public Monster.Type type;
	public int style = 1;
	public Color color = Color.white;
	public string message;
	public Review.Score score = Review.Score.Normal;
	public DateTime createdTime = Utils.getNowDate();

	public Review()
	{
	}

	public override string ToString()
	{
		return "[Review: " + score + "] " + type + ": " + message;
	}

	public static Review getInstance(Monster.Type aType, int aStyle, Color aColor, string aMsg, Review.Score aScore)
	{
		return new Review() { type = aType, style = aStyle, color = aColor, message = aMsg, score = aScore };
	}

	/// <summary>
	/// What a customer says about an item bought, e.g. "S_REVIEW_ITEM_5" with the item's name.
	/// </summary>
	public static string generateMessageByScoreAndItem(Review.Score aScore, Item item)
	{
		string itemName = (item != null) ? item.getName() : string.Empty;
		return Utils.getString("S_REVIEW_ITEM_" + (int)aScore, itemName);
	}

	/// <summary>
	/// What a customer who could not check out says.
	/// </summary>
	public static string generateMessageByNoCheckoutScore(Review.Score aScore)
	{
		return Utils.getString("S_REVIEW_NO_CHECKOUT_" + (int)aScore);
	}

	/// <summary>
	/// What a customer who found nothing to buy says.
	/// </summary>
	public static string generateMessageByNoPurchaseScore(Review.Score aScore)
	{
		return Utils.getString("S_REVIEW_NO_PURCHASE_" + (int)aScore);
	}

	public override JsonData toJSON()
	{
		JsonData jsonData = new JsonData();
		jsonData["type"] = new JsonData((int)type);
		jsonData["style"] = new JsonData(style);
		List<double> colorItems = new List<double>() { color.r, color.g, color.b };
		jsonData["color"] = MyJsonObject.List2JsonArray<double>(colorItems);
		jsonData["message"] = new JsonData(message ?? string.Empty);
		jsonData["score"] = new JsonData((int)score);
		jsonData["createdTime"] = new JsonData(Utils.getTimestamp(createdTime));
		return jsonData;
	}

	public override bool parseJSON(JsonData jsonData)
	{
		try
		{
			IDictionary<string, JsonData> jsonObj = jsonData.AsObject;
			type = (Monster.Type)jsonObj["type"].AsInt;
			style = jsonObj["style"].AsInt;
			List<double> colorItems = MyJsonObject.JsonArray2DoubleList(jsonObj["color"]);
			color = new Color((float)colorItems[0], (float)colorItems[1], (float)colorItems[2], 1f);
			message = jsonObj["message"].AsString;
			score = (Review.Score)jsonObj["score"].AsInt;
			createdTime = Utils.parseTimestamp(jsonObj["createdTime"].ToString());
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
