using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A crafting material lying in the shop or an adventure; collecting it adds one to the player's
/// materials (shop) or to the materials picked in this run (adventure). The static part describes
/// the material types.
/// </summary>
public class ItemMaterial : CollectableObject
{
	public enum Kind {
		Unknown			= 0,
		Wood			= 1,
		Ore				= 2,
		Herb			= 3,
		Special			= 4
	}

	/// <summary>
	/// Each family is consecutive from its first tier: woods 100..109, ores 200..209, herbs
	/// 300..311, and the 28 special materials from CrystalRed (400..427). The code adds tier
	/// offsets to the first value of a family.
	/// </summary>
	public enum Type {
		Unknown				= 0,

		Wood_1				= 100,
		Wood_2, Wood_3, Wood_4, Wood_5, Wood_6, Wood_7, Wood_8, Wood_9, Wood_10,

		Ore_1				= 200,
		Ore_2, Ore_3, Ore_4, Ore_5, Ore_6, Ore_7, Ore_8, Ore_9, Ore_10,

		Herb_1				= 300,
		Herb_2, Herb_3, Herb_4, Herb_5, Herb_6, Herb_7, Herb_8, Herb_9, Herb_10, Herb_11, Herb_12,

		CrystalRed			= 400,
		CrystalBlue,
		CrystalYellow,
		CrystalGreen,
		HeatOfTreeRed,
		HeatOfTreeBlue,
		HeatOfTreeYellow,
		HeatOfTreeGreen,
		RuneStoneFehu,
		RuneStoneRaido,
		RuneStoneJera,
		RuneStoneAlgiz,
		RuneStoneMannaz,
		RuneStoneOthila,
		RuneStoneBerkana,
		FeatherManticore,
		FeatherOwlbear,
		FeatherGriffin,
		FeatherPhoenix,
		FeatherAngel,
		FeatherThunderBird,
		MagicalDustOrange,
		MagicalDustPurple,
		MagicalDustGreen,
		MagicalDustRed,
		MagicalDustYellow,
		MagicalDustBlue,
		MagicalStoneLeo,

		// the three main families by their first tier
		VineBegin			= Wood_1,
		BodyBegin			= Ore_1,
		BacteriaBegin		= Herb_1,
	}

	public const int WOOD_LEVELS = 10;
	public const int ORE_LEVELS = 10;
	public const int HERB_LEVELS = 12;
	public const int SPECIAL_TYPES = 28;
	public const int SPECIAL_PRICE = 100;

	public ItemMaterial.Type type;

	public static ItemMaterial getInstance(ItemMaterial.Type aType)
	{
		GameObject prefab = Resources.Load("Prefabs/ItemMaterial", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			ItemMaterial obj = clone.GetComponent<ItemMaterial>();
			obj.type = aType;

			Sprite sp = ItemMaterial.getSpriteByType(aType);
			if (sp != null)
			{
				Utils.changeSprite(clone, sp);
			}
			return obj;
		}

		Utils.logWarning("cannot load prefab");

		return null;
	}

	public static ItemMaterial.Kind getKindByType(ItemMaterial.Type aType)
	{
		int val = (int)aType;
		if (val >= (int)Type.Wood_1 && val < (int)Type.Wood_1 + WOOD_LEVELS)
		{
			return Kind.Wood;
		}
		if (val >= (int)Type.Ore_1 && val < (int)Type.Ore_1 + ORE_LEVELS)
		{
			return Kind.Ore;
		}
		if (val >= (int)Type.Herb_1 && val < (int)Type.Herb_1 + HERB_LEVELS)
		{
			return Kind.Herb;
		}
		if (val >= (int)Type.CrystalRed && val < (int)Type.CrystalRed + SPECIAL_TYPES)
		{
			return Kind.Special;
		}
		return Kind.Unknown;
	}

	public static bool isHerb(ItemMaterial.Type aType)
	{
		return getKindByType(aType) == Kind.Herb;
	}

	public static bool isSpecial(ItemMaterial.Type aType)
	{
		return getKindByType(aType) == Kind.Special;
	}

	/// <summary>
	/// The tier of a family material, 1 for the first; special materials count as tier 1.
	/// </summary>
	private static int getTier(ItemMaterial.Type aType)
	{
		switch (getKindByType(aType))
		{
		case Kind.Wood:
			return (int)aType - (int)Type.Wood_1 + 1;
		case Kind.Ore:
			return (int)aType - (int)Type.Ore_1 + 1;
		case Kind.Herb:
			return (int)aType - (int)Type.Herb_1 + 1;
		default:
			return 1;
		}
	}

	/// <summary>
	/// The top tier of a family, and every special material, has no next tier to exchange into.
	/// </summary>
	public static bool isMaxLevelType(ItemMaterial.Type aType)
	{
		switch (getKindByType(aType))
		{
		case Kind.Wood:
			return getTier(aType) >= WOOD_LEVELS;
		case Kind.Ore:
			return getTier(aType) >= ORE_LEVELS;
		case Kind.Herb:
			return getTier(aType) >= HERB_LEVELS;
		default:
			return true;
		}
	}

	public static List<ItemMaterial.Type> getSpecialMaterialTypeList()
	{
		List<ItemMaterial.Type> list = new List<ItemMaterial.Type>();
		for (int i = 0; i < SPECIAL_TYPES; i++)
		{
			list.Add(Type.CrystalRed + i);
		}
		return list;
	}

	public static ItemMaterial.Type getRandomSpecialType()
	{
		return Type.CrystalRed + Utils.randomInt(SPECIAL_TYPES);
	}

	public static string getSpriteFilenameByType(ItemMaterial.Type aType)
	{
		// material_<type>, e.g. Ore_3 gives "material_202".
		return "material_" + (int)aType;
	}

	public static Sprite getSpriteByType(ItemMaterial.Type aType)
	{
		return Utils.getSpriteFromSheet(getSpriteFilenameByType(aType), Const.ITEM_SPRITE_SHEET_NAME);
	}

	public static string getNameByType(ItemMaterial.Type aType)
	{
		return Utils.getString("S_MATERIAL_NAME_" + (int)aType);
	}

	public static string getDescByType(ItemMaterial.Type aType)
	{
		return Utils.getString("S_MATERIAL_DESC_" + (int)aType);
	}

	/// <summary>
	/// Gold value of one unit: 10 per tier for the families, SPECIAL_PRICE for the specials.
	/// </summary>
	public static int evalPriceByType(ItemMaterial.Type aType)
	{
		if (isSpecial(aType))
		{
			return SPECIAL_PRICE;
		}
		return 10 * getTier(aType);
	}

	public int evalPrice()
	{
		return ItemMaterial.evalPriceByType(this.type);
	}

	/// <summary>
	/// In the shop the material leaves the lost list and joins the player's materials; in an
	/// adventure it counts toward the materials picked in this run.
	/// </summary>
	protected override void OnCollect()
	{
		if (adventureScene != null)
		{
			GameData.instance.increasePickedMaterial(type, 1);
			if (isHerb(type))
			{
				GameData.instance.increaseTotalCollectedHerbs();
			}
			adventureScene.showPlayerInfo(true);
		}
		else if (gameScene != null)
		{
			GameData.instance.removeLostMaterial(type);
			gameScene.removeLostMaterial(this);
			GameData.instance.increaseMaterial(type, 1);
			gameScene.showPlayerInfo(true);
		}
		SoundManager.playPickUp();
	}
}
