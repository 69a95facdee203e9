using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Base of Weapon, Armor and Potion. The subclass loads its prototype data by type; every
/// feedAttributes call starts again from that data, then scales it by level, quality and the
/// factors, and applies the additional attributes, so recalculating never compounds.
/// </summary>
public abstract class Item : MyJsonObject
{
	public enum Kind {
		Unknown			= 0,
		Weapon			= 1,
		Armor			= 2,
		Potion			= 3
	}

	// Normal to Epic are consecutive (GameEvent offsets from Normal); Special is the old name of Magic.
	public enum Quality {
		Unknown			= 0,
		Normal			= 1,
		Magic			= 2,
		Special			= 2,
		Rare			= 3,
		Epic			= 4,
		Legendary		= 5
	}

	// durability is stored at ten times the shown value
	public const int DEFAULT_DURABILITY		= 1000;
	public const int MAX_DURABILITY			= 9990;
	public const int INCR_MAX_DURABILITY	= 100;
	public const int MAX_ENCHANT_CAPACITY	= 10;
	public const int MAX_FAMILIARITY		= 3;
	public const float FAMILIARITY_FACTOR	= 0.1f;	// 10% per familiarity step
	public const float RACK_SELLING_FACTOR_PER_LEVEL = 0.1f;

	public Item.Kind kind;
	public string guid;
	public string filename;
	public string name;
	public string displayName;
	public int level = 1;
	public Item.Quality quality = Item.Quality.Unknown;

	public int hp;
	public int mp;
	public int con;
	public int str;
	public int dex;
	public int inte;
	public int r_extraExp;

	public int price;
	public int baseCraftedExp;

	public float mainAttrFactor = 1f;
	public float subAttrFactor = 1f;
	public float extraFactor = 0f;

	public int durability = DEFAULT_DURABILITY;
	public int maxDurability = DEFAULT_DURABILITY;

	public Monster owner;
	public Rack rack;

	public List<ItemAttr> attrList = new List<ItemAttr>();

	public bool bPrototype = false;
	public bool bDisappear = false;
	public bool bHasOwner = false;
	public bool bRecommended = false;
	public bool bTransformed = false;

	// prototype values of the base stats, reloaded with the type data
	private int protoHp;
	private int protoMp;
	private int protoCon;
	private int protoStr;
	private int protoDex;
	private int protoInte;
	private int protoDurability = DEFAULT_DURABILITY;

	public bool isWeapon {
		get { return this.kind == Item.Kind.Weapon; }
	}

	public bool isArmor {
		get { return this.kind == Item.Kind.Armor; }
	}

	public bool isPotion {
		get { return this.kind == Item.Kind.Potion; }
	}

	public bool isEpic {
		get { return this.quality >= Item.Quality.Epic; }
	}

	/// <summary>
	/// A broken item (durability 0) no longer works, unless it is indestructible.
	/// </summary>
	public bool isAvailable {
		get { return this.durability > 0 || this.hasAttr(ItemAttr.Type.Indestructible); }
	}

	public abstract void initWithTypeValue(int typeVal);
	public abstract void init();
	public abstract string getDefaultName();
	public abstract float getDisplayScale();
	public abstract string getSpriteFilename();
	public abstract Sprite getSprite();
	public abstract int getBasePrice();
	public abstract int getMaxLevel();
	public abstract int getRequiredLevel();

	/// <summary>
	/// Builds the subclass named by "kind", loads its prototype data by "type" (for the values
	/// that are not saved), then reads the saved values over it.
	/// </summary>
	public static Item getInstanceFromJSON(JsonData jsonData)
	{
		try
		{
			IDictionary<string, JsonData> dict = jsonData.AsObject;
			Item.Kind aKind = (Item.Kind)dict["kind"].AsInt;
			Item item = null;
			switch ( aKind )
			{
			case Item.Kind.Weapon:
				item = new Weapon();
				break;
			case Item.Kind.Armor:
				item = new Armor();
				break;
			case Item.Kind.Potion:
				item = new Potion();
				break;
			default:
				break;
			}
			if (item != null)
			{
				item.kind = aKind;
				item.initWithTypeValue(dict["type"].AsInt);
				if (item.parseJSON(jsonData))
				{
					return item;
				}
			}
			else
			{
				Utils.logWarning("unknown item kind: " + aKind);
			}
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return null;
	}

	/// <summary>
	/// The int value of the subclass type, 0 when unknown.
	/// </summary>
	public static int getType(Item item)
	{
		if (item is Weapon)
		{
			return (int)((Weapon)item).type;
		}
		if (item is Armor)
		{
			return (int)((Armor)item).type;
		}
		if (item is Potion)
		{
			return (int)((Potion)item).type;
		}
		return 0;
	}

	/// <summary>
	/// Stats grow by half of the level-1 value per level for weapons and armors (level 10 gives
	/// 5.5) and by a whole one for potions, which only have 5 levels (level 5 gives 5).
	/// </summary>
	public static float getLevelFactor(Item.Kind aKind, int aLevel)
	{
		float step = (aKind == Item.Kind.Potion) ? 1f : 0.5f;
		int lv = (aLevel < 1) ? 1 : aLevel;
		return 1f + (lv - 1) * step;
	}

	public static float getQualityFactor(Item.Quality aQuality)
	{
		switch ( aQuality )
		{
		case Item.Quality.Magic:
			return 1.2f;
		case Item.Quality.Rare:
			return 1.5f;
		case Item.Quality.Epic:
			return 2f;
		case Item.Quality.Legendary:
			return 3f;
		default:
			return 1f;
		}
	}

	public static string getQualityString(Item.Quality aQuality, Item.Kind aKind)
	{
		if (aQuality == Item.Quality.Unknown)
		{
			return Utils.getString("S_UNKNOWN");
		}
		// One word per quality for every kind, e.g. "S_QUALITY_RARE". The names are spelt out
		// because Magic and Special share a value.
		string qualityName = null;
		switch ( aQuality )
		{
		case Item.Quality.Normal:
			qualityName = "NORMAL";
			break;
		case Item.Quality.Magic:
			qualityName = "MAGIC";
			break;
		case Item.Quality.Rare:
			qualityName = "RARE";
			break;
		case Item.Quality.Epic:
			qualityName = "EPIC";
			break;
		default:
			qualityName = "LEGENDARY";
			break;
		}
		return Utils.getString("S_QUALITY_" + qualityName);
	}

	/// <summary>
	/// Background colour of a quality.
	/// </summary>
	public static Color getColorByQuality(Item.Quality aQuality)
	{
		switch ( aQuality )
		{
		case Item.Quality.Magic:
			return MyColor.skyblue;
		case Item.Quality.Rare:
			return MyColor.gold;
		case Item.Quality.Epic:
			return MyColor.purple;
		case Item.Quality.Legendary:
			return MyColor.orange;
		default:
			return MyColor.white;
		}
	}

	/// <summary>
	/// Text and icon colour drawn over getColorByQuality.
	/// </summary>
	public static Color getIconColorByQuality(Item.Quality aQuality)
	{
		switch ( aQuality )
		{
		case Item.Quality.Magic:
		case Item.Quality.Epic:
		case Item.Quality.Legendary:
			return MyColor.textColor;
		default:
			return MyColor.textColorDark;
		}
	}

	public static bool isLearnedPrototype(Item.Kind aKind, int aType, int aLevel)
	{
		switch ( aKind )
		{
		case Item.Kind.Weapon:
			return GameData.instance.isLearnedWeaponPrototype((Weapon.Type)aType, aLevel);
		case Item.Kind.Armor:
			return GameData.instance.isLearnedArmorPrototype((Armor.Type)aType, aLevel);
		case Item.Kind.Potion:
			return GameData.instance.isLearnedPotionPrototype((Potion.Type)aType, aLevel);
		default:
			return false;
		}
	}

	public bool isLearnedPrototype()
	{
		return Item.isLearnedPrototype(this.kind, Item.getType(this), this.level);
	}

	public string generateGUID()
	{
		if (this.guid == null)
		{
			this.guid = System.Guid.NewGuid().ToString("N");
		}
		return this.guid;
	}

	public string getName()
	{
		if (!string.IsNullOrEmpty(this.displayName))
		{
			return this.displayName;
		}
		if (!string.IsNullOrEmpty(this.name))
		{
			return this.name;
		}
		return this.getDefaultName();
	}

	public bool hasAttr(ItemAttr.Type aType)
	{
		foreach (ItemAttr attr in this.attrList)
		{
			if (attr.type == aType)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Level factor of the stats; with bConsiderQuality the quality multiplies it as well.
	/// </summary>
	public float getLevelFactor(bool bConsiderQuality)
	{
		float factor = Item.getLevelFactor(this.kind, this.level);
		if (bConsiderQuality)
		{
			factor *= Item.getQualityFactor(this.quality);
		}
		return factor;
	}

	public float getPriceLevelFactor()
	{
		return Item.getLevelFactor(this.kind, this.level);
	}

	/// <summary>
	/// Strength of a new attribute on this item: the level factor times the main and extra factors.
	/// </summary>
	public float getAttrFactor()
	{
		return Item.getLevelFactor(this.kind, this.level) * (this.mainAttrFactor + this.extraFactor);
	}

	/// <summary>
	/// Normal 65%, Magic 25%, Rare 8%, Epic 2%.
	/// </summary>
	public void decideQuality()
	{
		int rnd = Utils.randomInt(100);
		if (rnd < 2)
		{
			this.quality = Item.Quality.Epic;
		}
		else if (rnd < 10)
		{
			this.quality = Item.Quality.Rare;
		}
		else if (rnd < 35)
		{
			this.quality = Item.Quality.Magic;
		}
		else
		{
			this.quality = Item.Quality.Normal;
		}
	}

	/// <summary>
	/// Rolls the main and sub factors between 0.8 and 1.2; epic items roll between 1.1 and 1.3.
	/// </summary>
	public void decideFactors()
	{
		float min = this.isEpic ? 1.1f : 0.8f;
		float max = this.isEpic ? 1.3f : 1.2f;
		this.mainAttrFactor = Utils.randomWithin(min, max);
		this.subAttrFactor = Utils.randomWithin(min, max);
	}

	/// <summary>
	/// The maker that builds this kind may turn the item epic (its chance is per mille) and adds
	/// its extra quality factor.
	/// </summary>
	public void affectByItemMaker()
	{
		ItemMaker maker = this.getItemMaker();
		if (maker != null && maker.isAlreadyBuilt())
		{
			if (this.quality < Item.Quality.Epic && Utils.randomInt(1000) < maker.getEpicItemChance())
			{
				this.quality = Item.Quality.Epic;
			}
			this.extraFactor += maker.getExtraQualityFactor();
		}
	}

	private ItemMaker getItemMaker()
	{
		if (GameData.instance == null)
		{
			return null;
		}
		switch ( this.kind )
		{
		case Item.Kind.Weapon:
			return GameData.instance.weaponMaker;
		case Item.Kind.Armor:
			return GameData.instance.armorMaker;
		case Item.Kind.Potion:
			return GameData.instance.potionMaker;
		default:
			return null;
		}
	}

	/// <summary>
	/// Each familiarity step with the prototype adds 10% to the extra factor.
	/// </summary>
	public void affectByFamiliarity()
	{
		int familiar = GameData.instance.getPrototypeFamiliar(this.kind, Item.getType(this), this.level);
		this.extraFactor += familiar * Item.FAMILIARITY_FACTOR;
	}

	/// <summary>
	/// Armor has a mastery skill per type; weapons and potions have none.
	/// </summary>
	public virtual void affectByPlayerSkill()
	{
		Utils.log("no player skill affects " + this.kind);
	}

	/// <summary>
	/// Reloads the prototype data, then scales the base stats by getBaseStatFactor. A new item clears its attributes and gets full durability; otherwise the
	/// attributes and durability are kept.
	/// </summary>
	public virtual void feedAttributes(bool bNew, bool bConsiderLevel = true, bool bConsiderQuality = true)
	{
		this.initWithTypeValue(Item.getType(this));

		if (bNew)
		{
			this.attrList.Clear();
			this.maxDurability = this.protoDurability;
			this.durability = this.maxDurability;
			this.generateGUID();
		}

		float finalFactor = this.getBaseStatFactor(bConsiderLevel);
		this.hp = Mathf.RoundToInt(finalFactor * this.protoHp);
		this.mp = Mathf.RoundToInt(finalFactor * this.protoMp);
		this.con = Mathf.RoundToInt(finalFactor * this.protoCon);
		this.str = Mathf.RoundToInt(finalFactor * this.protoStr);
		this.dex = Mathf.RoundToInt(finalFactor * this.protoDex);
		this.inte = Mathf.RoundToInt(finalFactor * this.protoInte);
		this.r_extraExp = 0;
	}

	/// <summary>
	/// Scale of hp, mp, con, str, dex and inte: (subAttrFactor + extraFactor) times the level
	/// factor.
	/// </summary>
	protected virtual float getBaseStatFactor(bool bConsiderLevel)
	{
		float levelFactor = (bConsiderLevel)? this.getLevelFactor(false): 1F;
		return (this.subAttrFactor + this.extraFactor) * levelFactor;
	}

	/// <summary>
	/// Recomputes every stat from the prototype with the current level, factors and attributes,
	/// without rolling new attributes.
	/// </summary>
	public void reCalculateAttributes()
	{
		this.feedAttributes(false, true, false);
	}

	protected void feedOffensiveAttr()
	{
		this.attrList.Add(ItemAttr.getRandomOffensiveInstance(this.getRandomAttrFactor()));
	}

	protected void feedDefensiveAttr()
	{
		this.attrList.Add(ItemAttr.getRandomDefensiveInstance(this.getRandomAttrFactor()));
	}

	protected void feedExtraAttr()
	{
		this.attrList.Add(ItemAttr.getRandomExtraInstance(this.getRandomAttrFactor()));
	}

	private float getRandomAttrFactor()
	{
		return this.getAttrFactor() * Utils.randomWithin(0.5f, 1.5f);
	}

	protected void calculateAdditionalAttrs()
	{
		foreach (ItemAttr attr in this.attrList)
		{
			this.adjustByAdditionalAttr(attr);
		}
	}

	/// <summary>
	/// The attributes every kind adds to its own base stats.
	/// </summary>
	protected virtual void adjustByAdditionalAttr(ItemAttr attr)
	{
		switch ( attr.type )
		{
		case ItemAttr.Type.ExtraHp:
			this.hp += attr.value;
			break;
		case ItemAttr.Type.ExtraMp:
			this.mp += attr.value;
			break;
		case ItemAttr.Type.ExtraCon:
			this.con += attr.value;
			break;
		case ItemAttr.Type.ExtraStr:
			this.str += attr.value;
			break;
		case ItemAttr.Type.ExtraDex:
			this.dex += attr.value;
			break;
		case ItemAttr.Type.ExtraInt:
			this.inte += attr.value;
			break;
		case ItemAttr.Type.ExtraExp:
			this.r_extraExp += attr.value;
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Name from the first attribute that has an adjective, e.g. "Sharp Sword" or, for the English
	/// suffix ones, "Armor of Healing"; elemental attributes use the element's adjective. Without
	/// one the default name is used.
	/// </summary>
	protected string generateName()
	{
		string defaultName = this.getDefaultName();
		string adj = null;
		ItemAttr.Type adjType = ItemAttr.Type.Unknown;
		foreach (ItemAttr attr in this.attrList)
		{
			adj = ItemAttr.getRelatedAdjString(attr.type);
			if (adj == null)
			{
				adj = Item.getElementalAdjString(attr.type);
			}
			if (adj != null)
			{
				adjType = attr.type;
				break;
			}
		}
		if (adj == null)
		{
			return defaultName;
		}
		if (GameManager.isAsiaLanguage())
		{
			return adj + defaultName;
		}
		// English puts some adjectives after the name, e.g. "Armor of Healing".
		if (ItemAttr.isEnglishSuffixName(adjType))
		{
			return defaultName + " " + adj;
		}
		return adj + " " + defaultName;
	}

	private static string getElementalAdjString(ItemAttr.Type aType)
	{
		switch ( aType )
		{
		case ItemAttr.Type.FireDmg:
		case ItemAttr.Type.FireResist:
			return Utils.getString("S_ELEMENTAL_ADJ_FIRE");
		case ItemAttr.Type.IceDmg:
		case ItemAttr.Type.IceResist:
			return Utils.getString("S_ELEMENTAL_ADJ_ICE");
		case ItemAttr.Type.LightningDmg:
		case ItemAttr.Type.LightningResist:
			return Utils.getString("S_ELEMENTAL_ADJ_LIGHTNING");
		case ItemAttr.Type.PoisonDmg:
		case ItemAttr.Type.PoisonResist:
			return Utils.getString("S_ELEMENTAL_ADJ_POISON");
		default:
			return null;
		}
	}

	/// <summary>
	/// Enchants one more attribute of the given type at this item's attribute strength.
	/// </summary>
	public void feedNewAttr(ItemAttr.Type aType)
	{
		this.attrList.Add(ItemAttr.getInstance(aType, this.getAttrFactor()));
		this.reCalculateAttributes();
	}

	/// <summary>
	/// Raises the extra factor (e.g. by the Transformer) and recomputes the stats and the price.
	/// </summary>
	public void increaseExtraAttr(float val)
	{
		this.extraFactor += val;
		this.reCalculateAttributes();
		this.evalPrice();
	}

	/// <summary>
	/// Value of the item: base price x level factor x quality factor x (main + extra factor), plus
	/// 10% per enchant capacity used. It is stored in price and returned; bRound rounds it to tens.
	/// </summary>
	public int evalPrice(bool bRound = true)
	{
		float value = this.getBasePrice() * this.getLevelFactor(true) * (this.mainAttrFactor + this.extraFactor);
		value *= 1f + 0.1f * this.getAttrConsumedCapacity();
		int result = Mathf.RoundToInt(value);
		if (bRound)
		{
			result = Mathf.RoundToInt(value / 10f) * 10;
		}
		if (result < 1)
		{
			result = 1;
		}
		this.price = result;
		return result;
	}

	/// <summary>
	/// A higher-level rack sells its items dearer: 10% per level above 1.
	/// </summary>
	public float getSellingFactor()
	{
		if (this.rack != null)
		{
			return 1f + (this.rack.level - 1) * Item.RACK_SELLING_FACTOR_PER_LEVEL;
		}
		return 1f;
	}

	public int getAcutalPrice()
	{
		return Mathf.RoundToInt(this.price * this.getSellingFactor());
	}

	public int getAttrConsumedCapacity()
	{
		int capacity = 0;
		foreach (ItemAttr attr in this.attrList)
		{
			capacity += attr.getConsumedEnchantCapacity();
		}
		return capacity;
	}

	/// <summary>
	/// Total value per attribute type, e.g. two FireDmg attributes of 6 give FireDmg 12.
	/// </summary>
	public Dictionary<ItemAttr.Type, int> getOverallAttrValueDic()
	{
		Dictionary<ItemAttr.Type, int> dic = new Dictionary<ItemAttr.Type, int>();
		foreach (ItemAttr attr in this.attrList)
		{
			if (dic.ContainsKey(attr.type))
			{
				dic[attr.type] += attr.value;
			}
			else
			{
				dic.Add(attr.type, attr.value);
			}
		}
		return dic;
	}

	public Color getColorByQuality()
	{
		return Item.getColorByQuality(this.quality);
	}

	/// <summary>
	/// Gear is coloured by its attribute count: none Normal, 1-2 Magic, 3-4 Rare, 5 or more Epic.
	/// </summary>
	public Color getColorByAttrCount()
	{
		int count = this.attrList.Count;
		Item.Quality q = Item.Quality.Normal;
		if (count >= 5)
		{
			q = Item.Quality.Epic;
		}
		else if (count >= 3)
		{
			q = Item.Quality.Rare;
		}
		else if (count >= 1)
		{
			q = Item.Quality.Magic;
		}
		return Item.getColorByQuality(q);
	}

	// ---------------- services ----------------

	private int getServiceBaseCost()
	{
		return Mathf.RoundToInt(this.getBasePrice() * this.getPriceLevelFactor());
	}

	/// <summary>
	/// 20% of the level-scaled base price per enchant capacity the attribute takes.
	/// </summary>
	public int getEnchantCost(ItemAttr.Type aType = ItemAttr.Type.Unknown)
	{
		int capacity = ItemAttr.getConsumedEnchantCapacity(aType);
		return Mathf.Max(1, Mathf.RoundToInt(this.getServiceBaseCost() * 0.2f * capacity));
	}

	/// <summary>
	/// One material per two item levels (rounded up), times the enchant capacity it takes.
	/// </summary>
	public int getEnchantMaterialNumber(ItemAttr.Type aType)
	{
		int capacity = ItemAttr.getConsumedEnchantCapacity(aType);
		return Mathf.CeilToInt(this.level / 2f) * capacity;
	}

	/// <summary>
	/// Half the level-scaled base price for a fully broken item, in proportion to the lost
	/// durability.
	/// </summary>
	public int getRepairCost()
	{
		if (this.maxDurability <= 0 || this.durability >= this.maxDurability)
		{
			return 0;
		}
		float lostRate = (float)(this.maxDurability - this.durability) / this.maxDurability;
		return Mathf.Max(1, Mathf.RoundToInt(this.getServiceBaseCost() * 0.5f * lostRate));
	}

	/// <summary>
	/// Raising the maximum durability: the monster pays the repair plus half the base cost
	/// (bExtra false); the player adds a quarter of it (bExtra true).
	/// </summary>
	public int getAdvanceRepairCost(bool bExtra)
	{
		int incrCost = this.getServiceBaseCost();
		if (bExtra)
		{
			return Mathf.RoundToInt(incrCost * 0.25f);
		}
		return this.getRepairCost() + Mathf.RoundToInt(incrCost * 0.5f);
	}

	public int getUpgradeCost()
	{
		float nextFactor = Item.getLevelFactor(this.kind, this.level + 1);
		return Mathf.RoundToInt(this.getBasePrice() * nextFactor * 0.5f);
	}

	public void repair()
	{
		this.durability = this.maxDurability;
	}

	public void repairMaxDurability()
	{
		this.maxDurability += Item.INCR_MAX_DURABILITY;
		if (this.maxDurability > Item.MAX_DURABILITY)
		{
			this.maxDurability = Item.MAX_DURABILITY;
		}
		this.durability = this.maxDurability;
	}

	/// <summary>
	/// One level up, keeping the attributes; the stats and price follow the new level.
	/// </summary>
	public void upgrade()
	{
		if (this.level < this.getMaxLevel())
		{
			this.level++;
			this.reCalculateAttributes();
			this.evalPrice(false);
		}
	}

	/// <summary>
	/// At 0 the item breaks and its owner's attributes are recalculated. Indestructible items
	/// lose nothing.
	/// </summary>
	public void decreaseDurability(int pts = 1)
	{
		if (this.hasAttr(ItemAttr.Type.Indestructible) || this.durability <= 0)
		{
			return;
		}
		this.durability -= pts;
		if (this.durability <= 0)
		{
			this.durability = 0;
			if (this.owner != null)
			{
				this.owner.equippedItemBroken(this);
			}
		}
	}

	public int getCraftedExp()
	{
		return Mathf.RoundToInt(this.baseCraftedExp * Item.getLevelFactor(this.kind, this.level));
	}

	public int getEnchantedExp()
	{
		return Mathf.RoundToInt(this.getCraftedExp() / 2f);
	}

	public int getRepairExp()
	{
		return Mathf.RoundToInt(this.getCraftedExp() / 4f);
	}

	public int getUpgradeExp()
	{
		return Mathf.RoundToInt(this.getCraftedExp() / 2f);
	}

	// ---------------- materials ----------------

	public Dictionary<ItemMaterial.Type, int> getMaterials()
	{
		return Item.getMaterialsOf(this.kind, this.level, Item.getType(this));
	}

	/// <summary>
	/// Upgrading needs the materials of the next level.
	/// </summary>
	public Dictionary<ItemMaterial.Type, int> getMaterialsForUpgrade()
	{
		return Item.getMaterialsOf(this.kind, this.level + 1, Item.getType(this));
	}

	/// <summary>
	/// Decomposing gives back half of the crafting materials, at least one of each.
	/// </summary>
	public Dictionary<ItemMaterial.Type, int> getMaterialsForDecompose()
	{
		Dictionary<ItemMaterial.Type, int> result = new Dictionary<ItemMaterial.Type, int>();
		foreach (KeyValuePair<ItemMaterial.Type, int> kvp in this.getMaterials())
		{
			result.Add(kvp.Key, Mathf.Max(1, kvp.Value / 2));
		}
		return result;
	}

	private static Dictionary<ItemMaterial.Type, int> getMaterialsOf(Item.Kind aKind, int aLevel, int aType)
	{
		Dictionary<ItemMaterial.Type, int> dic = Singleton<GameManager>.Instance.getItemMaterials(aKind, aLevel, aType);
		if (dic == null)
		{
			dic = new Dictionary<ItemMaterial.Type, int>();
		}
		return dic;
	}

	/// <summary>
	/// Crafting takes the materials and the prototype's price from the player. Nothing is taken
	/// when either is short.
	/// </summary>
	public bool consumeResource()
	{
		GameData gameData = GameData.instance;
		if (gameData.playerData.money < this.price)
		{
			return false;
		}
		Dictionary<ItemMaterial.Type, int> mats = this.getMaterials();
		foreach (KeyValuePair<ItemMaterial.Type, int> kvp in mats)
		{
			if (gameData.getMaterialNumber(kvp.Key) < kvp.Value)
			{
				return false;
			}
		}
		foreach (KeyValuePair<ItemMaterial.Type, int> kvp in mats)
		{
			gameData.decreaseMaterial(kvp.Key, kvp.Value);
		}
		gameData.playerData.decreaseMoney(this.price);
		return true;
	}

	// ---------------- owner ----------------

	/// <summary>
	/// Arena items follow the owner: one level per 10 owner levels (20 for potions).
	/// </summary>
	public void assignLevelByOwner()
	{
		if (this.owner != null)
		{
			int gap = this.isPotion ? 20 : 10;
			int lv = this.owner.level / gap + 1;
			this.level = Mathf.Clamp(lv, 1, this.getMaxLevel());
			this.reCalculateAttributes();
		}
	}

	public void affectMonsterBasicAttributes(Monster monster)
	{
		if (this.isAvailable)
		{
			monster.con += this.con;
			monster.str += this.str;
			monster.dex += this.dex;
			monster.inte += this.inte;
		}
	}

	/// <summary>
	/// Adds the hp, mp, extra exp and the attributes that act on the monster itself. Returns false
	/// for a broken item, which adds nothing.
	/// </summary>
	public virtual bool affectMonster(Monster monster)
	{
		if (!this.isAvailable)
		{
			return false;
		}
		monster.maxHp += this.hp;
		monster.hp += this.hp;
		monster.maxMp += this.mp;
		monster.mp += this.mp;
		monster.r_extraExp += this.r_extraExp;
		foreach (ItemAttr attr in this.attrList)
		{
			switch ( attr.type )
			{
			case ItemAttr.Type.LifeSteal:
				monster.lifeSteal += attr.value;
				break;
			case ItemAttr.Type.AbsorbMP:
				monster.absorbMp += attr.value;
				break;
			case ItemAttr.Type.AbsorbCon:
				monster.absorbCon += attr.value;
				break;
			case ItemAttr.Type.AbsorbStr:
				monster.absorbStr += attr.value;
				break;
			case ItemAttr.Type.AbsorbDex:
				monster.absorbDex += attr.value;
				break;
			case ItemAttr.Type.AbsorbInt:
				monster.absorbInt += attr.value;
				break;
			case ItemAttr.Type.BreakArmor:
				monster.breakArmorPts += attr.value;
				break;
			case ItemAttr.Type.Slow:
				monster.r_slowEffect += attr.value;
				break;
			case ItemAttr.Type.Curse:
				monster.r_curseEffect += attr.value;
				break;
			case ItemAttr.Type.Knockback:
				monster.r_knockbackChance += attr.value;
				break;
			default:
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// True when the item is consistent. With bAdjust the level and durability are put back in
	/// range.
	/// </summary>
	public bool verify(bool bAdjust = false)
	{
		bool bOK = true;
		if (Item.getType(this) == 0)
		{
			MyJsonObject.logWarning("item type is unknown! " + this);
			bOK = false;
		}
		if (this.level < 1 || this.level > this.getMaxLevel())
		{
			bOK = false;
			if (bAdjust)
			{
				this.level = Mathf.Clamp(this.level, 1, this.getMaxLevel());
			}
		}
		if (this.durability > this.maxDurability || this.durability < 0)
		{
			bOK = false;
			if (bAdjust)
			{
				this.durability = Mathf.Clamp(this.durability, 0, this.maxDurability);
			}
		}
		return bOK;
	}

	/// <summary>
	/// Copies the common values onto target (a fresh instance of the same type).
	/// </summary>
	protected void copyAttr(Item target)
	{
		target.guid = null;
		target.generateGUID();
		target.filename = this.filename;
		target.name = this.name;
		target.displayName = this.displayName;
		target.level = this.level;
		target.quality = this.quality;
		target.hp = this.hp;
		target.mp = this.mp;
		target.con = this.con;
		target.str = this.str;
		target.dex = this.dex;
		target.inte = this.inte;
		target.r_extraExp = this.r_extraExp;
		target.price = this.price;
		target.baseCraftedExp = this.baseCraftedExp;
		target.mainAttrFactor = this.mainAttrFactor;
		target.subAttrFactor = this.subAttrFactor;
		target.extraFactor = this.extraFactor;
		target.durability = this.durability;
		target.maxDurability = this.maxDurability;
		target.bPrototype = this.bPrototype;
		target.bTransformed = this.bTransformed;
		target.attrList = new List<ItemAttr>();
		foreach (ItemAttr attr in this.attrList)
		{
			target.attrList.Add(ItemAttr.getInstance(attr.type, attr.factor));
			target.attrList[target.attrList.Count - 1].value = attr.value;
		}
	}

	/// <summary>
	/// Common prototype keys, all optional: hp, mp, con, str, dex, inte, durability.
	/// </summary>
	protected virtual bool loadPrototypeData(JsonData jsonData)
	{
		if (jsonData == null)
		{
			MyJsonObject.logWarning("prototype data is null!");
			return false;
		}
		try
		{
			IDictionary<string, JsonData> dict = jsonData.AsObject;
			this.protoHp = dict.ContainsKey("hp") ? dict["hp"].AsInt : 0;
			this.protoMp = dict.ContainsKey("mp") ? dict["mp"].AsInt : 0;
			this.protoCon = dict.ContainsKey("con") ? dict["con"].AsInt : 0;
			this.protoStr = dict.ContainsKey("str") ? dict["str"].AsInt : 0;
			this.protoDex = dict.ContainsKey("dex") ? dict["dex"].AsInt : 0;
			this.protoInte = dict.ContainsKey("inte") ? dict["inte"].AsInt : 0;
			this.protoDurability = dict.ContainsKey("durability") ? dict["durability"].AsInt : Item.DEFAULT_DURABILITY;
			this.hp = this.protoHp;
			this.mp = this.protoMp;
			this.con = this.protoCon;
			this.str = this.protoStr;
			this.dex = this.protoDex;
			this.inte = this.protoInte;
			this.filename = this.getSpriteFilename();
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}

	override public JsonData toJSON()
	{
		JsonData jsonData = new JsonData();
		jsonData["kind"] = new JsonData((int)this.kind);
		jsonData["guid"] = new JsonData(this.generateGUID());
		jsonData["level"] = new JsonData(this.level);
		jsonData["quality"] = new JsonData((int)this.quality);
		if (this.name != null)
		{
			jsonData["name"] = new JsonData(this.name);
		}
		if (this.displayName != null)
		{
			jsonData["displayName"] = new JsonData(this.displayName);
		}
		jsonData["hp"] = new JsonData(this.hp);
		jsonData["mp"] = new JsonData(this.mp);
		jsonData["con"] = new JsonData(this.con);
		jsonData["str"] = new JsonData(this.str);
		jsonData["dex"] = new JsonData(this.dex);
		jsonData["inte"] = new JsonData(this.inte);
		jsonData["r_extraExp"] = new JsonData(this.r_extraExp);
		jsonData["price"] = new JsonData(this.price);
		jsonData["mainAttrFactor"] = new JsonData((double)this.mainAttrFactor);
		jsonData["subAttrFactor"] = new JsonData((double)this.subAttrFactor);
		jsonData["extraFactor"] = new JsonData((double)this.extraFactor);
		jsonData["durability"] = new JsonData(this.durability);
		jsonData["maxDurability"] = new JsonData(this.maxDurability);
		jsonData["bTransformed"] = new JsonData(this.bTransformed);
		jsonData["bDisappear"] = new JsonData(this.bDisappear);
		jsonData["attrList"] = MyJsonObject.List2JsonArray<ItemAttr>(this.attrList);
		return jsonData;
	}

	/// <summary>
	/// Factors are read as doubles (written with a decimal point); name, displayName, bDisappear
	/// and r_extraExp are optional.
	/// </summary>
	override public bool parseJSON(JsonData data)
	{
		try
		{
			IDictionary<string, JsonData> dict = data.AsObject;
			this.kind = (Item.Kind)dict["kind"].AsInt;
			this.guid = dict["guid"].AsString;
			this.level = dict["level"].AsInt;
			this.quality = (Item.Quality)dict["quality"].AsInt;
			if (dict.ContainsKey("name") && dict["name"] != null)
			{
				this.name = dict["name"].AsString;
			}
			if (dict.ContainsKey("displayName") && dict["displayName"] != null)
			{
				this.displayName = dict["displayName"].AsString;
			}
			this.hp = dict["hp"].AsInt;
			this.mp = dict["mp"].AsInt;
			this.con = dict["con"].AsInt;
			this.str = dict["str"].AsInt;
			this.dex = dict["dex"].AsInt;
			this.inte = dict["inte"].AsInt;
			if (dict.ContainsKey("r_extraExp"))
			{
				this.r_extraExp = dict["r_extraExp"].AsInt;
			}
			this.price = dict["price"].AsInt;
			this.mainAttrFactor = dict["mainAttrFactor"].AsFloat;
			this.subAttrFactor = dict["subAttrFactor"].AsFloat;
			this.extraFactor = dict["extraFactor"].AsFloat;
			this.durability = dict["durability"].AsInt;
			this.maxDurability = dict["maxDurability"].AsInt;
			this.bTransformed = dict["bTransformed"].AsBool;
			if (dict.ContainsKey("bDisappear"))
			{
				this.bDisappear = dict["bDisappear"].AsBool;
			}
			this.attrList = new List<ItemAttr>();
			foreach (JsonData attrJson in dict["attrList"].AsArray)
			{
				ItemAttr attr = new ItemAttr();
				if (attr.parseJSON(attrJson))
				{
					this.attrList.Add(attr);
				}
			}
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
