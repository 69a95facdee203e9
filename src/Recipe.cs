/*
 * Holds an item kind, a type number and a level. process casts the type number to the enum of that
 * kind and passes it, with the level, to GameData's matching learn call. toJSON and parseJSON keep
 * the three fields as integers under keys named after them.
 */
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A recipe found in an adventure. Processing it afterwards teaches the player the prototype of
/// its item kind, type and level.
/// </summary>
public class Recipe : MyJsonObject
{
	public Item.Kind itemKind;
	public int itemType;
	public int itemLevel;

	public Recipe()
	{
	}

	public override string ToString()
	{
		return "[Recipe: " + itemKind + "] type: " + itemType + ", level: " + itemLevel;
	}

	public static Recipe getInstance(Item.Kind kind, int type, int level)
	{
		return new Recipe() { itemKind = kind, itemType = type, itemLevel = level };
	}

	public void process()
	{
		switch (itemKind)
		{
		case Item.Kind.Weapon:
			// The same itemType number names a different type for each kind, since it is cast to
			// that kind's own enum.
			GameData.instance.learnWeaponPrototype((Weapon.Type)itemType, itemLevel);
			break;
		case Item.Kind.Armor:
			GameData.instance.learnArmorPrototype((Armor.Type)itemType, itemLevel);
			break;
		case Item.Kind.Potion:
			GameData.instance.learnPotionPrototype((Potion.Type)itemType, itemLevel);
			break;
		// Unknown or any other kind teaches nothing.
		default:
			Utils.logWarning("unknown recipe kind: " + itemKind);
			break;
		}
	}

	public override JsonData toJSON()
	{
		JsonData jsonData = new JsonData();
		jsonData["itemKind"] = new JsonData((int)itemKind);
		jsonData["itemType"] = new JsonData(itemType);
		jsonData["itemLevel"] = new JsonData(itemLevel);
		return jsonData;
	}

	public override bool parseJSON(JsonData jsonData)
	{
		try
		{
			IDictionary<string, JsonData> jsonObj = jsonData.AsObject;
			// A missing key throws and parseJSON returns false, but any field read before it keeps
			// its new value: with "itemType" absent, itemKind has already changed.
			itemKind = (Item.Kind)jsonObj["itemKind"].AsInt;
			itemType = jsonObj["itemType"].AsInt;
			itemLevel = jsonObj["itemLevel"].AsInt;
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
