using System.Collections.Generic;
using LitJson;

/// <summary>
/// A land of the map, read from the land data by its 1-based index: its terrain type, the levels
/// and kinds of its enemies, the materials of its trees, rocks and herbs, and its chests. A land
/// made for a quest carries the quest and a description.
/// </summary>
public class Land
{
	public enum Type {
		Plain			= 0,
		Rocky			= 1,
		Forest			= 2,
		Swamp			= 3,
	}

	public int index;
	public string name;
	public string desc;
	public Land.Type type;
	public int minMonsterLv = 1;
	public int maxMonsterLv = 1;
	public List<Monster.Type> enemyTypes = new List<Monster.Type>();
	public List<ItemMaterial.Type> woodTypes = new List<ItemMaterial.Type>();
	public List<ItemMaterial.Type> oreTypes = new List<ItemMaterial.Type>();
	public List<ItemMaterial.Type> herbTypes = new List<ItemMaterial.Type>();
	public int chestCount;
	public int treeCount;
	public int rockCount;
	public int herbCount;
	public bool bFromQuest = false;
	public Quest quest;

	public Land()
	{
	}

	/// <summary>
	/// Keys of the land data: type, min_lv, max_lv, enemies (monster types), woods, ores, herbs
	/// (material types) and chests.
	/// </summary>
	public static Land getInstance(int aIndex)
	{
		Land land = new Land();
		land.index = aIndex;
		land.name = Utils.getString("S_LAND_NAME_" + aIndex);
		try
		{
			JsonData jsonData = Singleton<GameManager>.Instance.getLandBasicData(aIndex);
			IDictionary<string, JsonData> dict = jsonData.AsObject;
			land.type = (Land.Type)dict["type"].AsInt;
			land.minMonsterLv = dict["min_lv"].AsInt;
			land.maxMonsterLv = dict["max_lv"].AsInt;
			foreach (JsonData val in dict["enemies"].AsArray)
			{
				land.enemyTypes.Add((Monster.Type)val.AsInt);
			}
			foreach (JsonData val in dict["woods"].AsArray)
			{
				land.woodTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			foreach (JsonData val in dict["ores"].AsArray)
			{
				land.oreTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			foreach (JsonData val in dict["herbs"].AsArray)
			{
				land.herbTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			land.chestCount = dict["chests"].AsInt;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return land;
	}

	/// <summary>
	/// Rolls how many trees, rocks and herbs the land holds. Forests are rich in trees, rocky
	/// lands in rocks, swamps in herbs; plains have some of each.
	/// </summary>
	public void initResourceAmount()
	{
		int trees = Utils.randomIntWithin(2, 4);
		int rocks = Utils.randomIntWithin(2, 4);
		int herbs = Utils.randomIntWithin(10, 20);
		switch (type)
		{
		case Land.Type.Forest:
			trees = Utils.randomIntWithin(5, 8);
			rocks = Utils.randomIntWithin(1, 2);
			break;
		case Land.Type.Rocky:
			rocks = Utils.randomIntWithin(5, 8);
			trees = Utils.randomIntWithin(1, 2);
			break;
		case Land.Type.Swamp:
			herbs = Utils.randomIntWithin(25, 40);
			trees = Utils.randomIntWithin(1, 3);
			rocks = Utils.randomIntWithin(1, 3);
			break;
		}
		treeCount = trees;
		rockCount = rocks;
		herbCount = herbs;
	}

	public void logData()
	{
		Utils.log("[Land " + index + "] " + name + ", type: " + type + ", lv: " + minMonsterLv + " ~ " + maxMonsterLv
			+ ", enemies: " + enemyTypes.Count + ", chests: " + chestCount
			+ ", resources: " + treeCount + "/" + rockCount + "/" + herbCount);
	}

	/// <summary>
	/// Gold for the trip: 50 plus 10 per level of the weakest enemy.
	/// </summary>
	public int getCost()
	{
		return 50 + minMonsterLv * 10;
	}

	public string getTypeDesc()
	{
		return Utils.getString("S_LAND_TYPE_DESC_" + type.ToString().ToUpper());
	}

	public string getTypeIconSpriteName()
	{
		return "icon_land_" + type.ToString().ToLower();
	}
}
