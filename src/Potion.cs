using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Potion: restores hp/mp at once and, when effectTime is above 0, lends timed boosts while it is
/// the monster's working potion. Values come from per-type prototype data scaled by level, quality
/// and the factors.
/// </summary>
public class Potion : Item
{
	public const int TOTAL_TYPE     = 18;
	public const int MAX_LEVEL      = 5;
	public const int BASE_EXP       = 30;
	public const float DISPLAY_SCALE= 0.5f;
	/// <summary>
	/// A potion decays after a week: its durability falls from the maximum to 0 over this many
	/// hours.
	/// </summary>
	public const int LIFE_HOURS     = 7 * 24;

	public enum Type {
		Unknown			= 0,
		None			= 0,
		Red				= 1,	// hp
		Blue			= 2,	// mp
		Red_Blue		= 3,	// hp and mp
		Pink			= 4,	// regenerates hp
		White			= 5,	// resurrects once with its hp
		Giant			= 6,	// giant size
		Revive			= 7,	// large hp, drunk when near death
		Green_Teal		= 8,	// ac and dodge
		Yellow_Pink		= 9,	// damage
		Yellow_Orange	= 10,	// accuracy and critical hit
		Green_Purple	= 11,	// transforms the drinker
		Orange			= 12,	// str
		Yellow			= 13,	// dex
		Green			= 14,	// con
		Purple			= 15,	// int
		Teal			= 16,	// elemental resists
		Purple_Blue		= 17,	// regenerates mp
		Black			= 18	// damage and critical hit
	}

	public Potion.Type type;
	public int effectTime;
	public int dmg;
	public int ac;
	public int r_accuracy;
	public int r_criticalChance;
	public int r_dodgeChance;
	public int r_fireResist;
	public int r_iceResist;
	public int r_lightningResist;
	public int r_poisonResist;
	public int regenHp;
	public int regenMp;
	public bool bResurrect;
	public bool bTransform;
	public bool bGiant;
	private int basePrice;

	public DateTime createdTime = Utils.getNowDate();

	// the timed effect, while this is a working potion
	private float effectRemainTime;
	private MonsterSprite affectedSprite;
	private bool bEffectApplied;

	public Potion()
	{
	}

	public static Potion getInstance(Potion.Type type = Potion.Type.Unknown, int level = 1, Item.Quality quality = Item.Quality.Unknown, bool bRandomFactors = true)
	{
		Potion theInstance = new Potion();
		theInstance.kind = Item.Kind.Potion;
		if ( type == Potion.Type.Unknown )
		{
			type = Potion.getRandomType();
		}
		theInstance.initWithType(type);
		theInstance.level = level;
		if ( quality == Quality.Unknown )
		{
			theInstance.decideQuality();
		}
		else
		{
			theInstance.quality = quality;
		}

		if ( bRandomFactors )
			theInstance.decideFactors();

		theInstance.feedAttributes(true, true);
		theInstance.evalPrice(false);
		return theInstance;
	}

	public override void initWithTypeValue(int typeVal)
	{
		this.initWithType((Potion.Type)typeVal);
	}

	void initWithType(Potion.Type type)
	{
		if ( type != Potion.Type.Unknown )
		{
			this.type = type;
			JsonData jsonData = Singleton<GameManager>.Instance.getPotionBasicData(type);
			this.loadPrototypeData(jsonData);
			this.baseCraftedExp = Potion.BASE_EXP;
		}
		else
		{
			MyJsonObject.logWarning("type is unknown!");
		}
	}

	/// <summary>
	/// A potion read from saved data gets back its base price, which is not saved.
	/// </summary>
	public override void init()
	{
		if ( this.type != Potion.Type.Unknown )
		{
			JsonData jsonData = Singleton<GameManager>.Instance.getPotionBasicData(this.type);
			if (jsonData != null && jsonData.AsObject.ContainsKey("basePrice"))
			{
				this.basePrice = jsonData["basePrice"].AsInt;
			}
		}
	}

	public override string ToString()
	{
		return "[Potion: " + guid + "][" + type + "][" + name + "][lv " + level + "][" + hp + "/" + mp + "] effectTime: " + effectTime;
	}

	public static string getDefaultNameByType(Potion.Type type)
	{
		if ( type == Potion.Type.Unknown )
		{
			return null;
		}
		// e.g. Red_Blue uses "S_POTION_NAME_RED_BLUE".
		return Utils.getString("S_POTION_NAME_" + type.ToString().ToUpper());
	}

	public override string getDefaultName()
	{
		return Potion.getDefaultNameByType(type);
	}

	public static List<Potion> getPrototypeList(bool bAll = false, int minLv = 1, int maxLv = 5)
	{
		List<Potion> listItem = new List<Potion>();
		for ( int lv = 1; lv <= Potion.MAX_LEVEL; lv++ )
		{
			if (lv < minLv || lv > maxLv)
			{
				continue;
			}
			for ( int i = 0; i < Potion.TOTAL_TYPE; i++ )
			{
				Potion.Type type = (Potion.Type)( 1 + i);
				if (bAll || GameData.instance.isLearnedPotionPrototype(type, lv))
				{
					listItem.Add(Potion.getPrototype(type, lv));
				}
			}
		}
		return listItem;
	}

	public static Potion getPrototype(Potion.Type type, int level)
	{
		Potion potion = new Potion();
		potion.bPrototype = true;
		potion.kind = Item.Kind.Potion;
		potion.initWithType(type);
		potion.level = level;
		potion.feedAttributes(true, true);

		potion.price = Mathf.RoundToInt(potion.getBasePrice() * potion.getPriceLevelFactor() / 2f);
		return potion;
	}

	public static Potion.Type getRandomType()
	{
		int typeVal = Utils.randomInt(Potion.TOTAL_TYPE) + 1;
		return (Potion.Type)typeVal;
	}

	public override float getDisplayScale()
	{
		return Potion.DISPLAY_SCALE;
	}

	public override string getSpriteFilename()
	{
		return Potion.getSpriteFilenameByTypeAndLevel(this.type, this.level);
	}

	public static string getSpriteFilenameByTypeAndLevel(Potion.Type type, int level)
	{
		// potion_<type>_<level>, e.g. a level-2 Blue gives "potion_2_2".
		return "potion_" + (int)type + "_" + level;
	}

	public override Sprite getSprite()
	{
		return Potion.getSpriteByTypeAndLevel(this.type, this.level);
	}

	public static Sprite getSpriteByTypeAndLevel(Potion.Type type, int level)
	{
		string spriteName = Potion.getSpriteFilenameByTypeAndLevel(type, level);
		return Utils.getSpriteFromSheet(spriteName, "items_atlas");
	}

	public Potion copy()
	{
		Potion potion = Potion.getInstance(this.type, this.level, this.quality, false);
		copyAttr(potion);
		potion.effectTime = this.effectTime;
		potion.dmg = this.dmg;
		potion.ac = this.ac;
		potion.r_accuracy = this.r_accuracy;
		potion.r_criticalChance = this.r_criticalChance;
		potion.r_dodgeChance = this.r_dodgeChance;
		potion.r_fireResist = this.r_fireResist;
		potion.r_iceResist = this.r_iceResist;
		potion.r_lightningResist = this.r_lightningResist;
		potion.r_poisonResist = this.r_poisonResist;
		potion.regenHp = this.regenHp;
		potion.regenMp = this.regenMp;
		potion.bResurrect = this.bResurrect;
		potion.bTransform = this.bTransform;
		potion.bGiant = this.bGiant;
		potion.basePrice = this.basePrice;
		potion.createdTime = this.createdTime;
		return potion;
	}

	// ---------------- kinds of potion ----------------

	/// <summary>
	/// Restores hp at once; the revive and resurrect potions are kept for their own moments.
	/// </summary>
	public bool isHealingPotion()
	{
		return this.hp > 0 && !this.bResurrect && this.type != Potion.Type.Revive;
	}

	public bool isManaPotion()
	{
		return this.mp > 0;
	}

	public bool isPowerUpPotion()
	{
		return this.effectTime > 0 && (this.dmg > 0 || this.str > 0 || this.r_criticalChance > 0 || this.r_accuracy > 0 || this.bGiant);
	}

	public bool isDefenceUpPotion()
	{
		return this.effectTime > 0 && (this.ac > 0 || this.r_dodgeChance > 0 || this.con > 0
			|| this.r_fireResist > 0 || this.r_iceResist > 0 || this.r_lightningResist > 0 || this.r_poisonResist > 0);
	}

	/// <summary>
	/// Giant and transforming potions play their own animation, which reactivates the drinker.
	/// </summary>
	public bool willPlayAnimation()
	{
		return this.bGiant || this.bTransform;
	}

	// ---------------- the timed effect ----------------

	/// <summary>
	/// Restores hp (except the resurrect potion, whose hp is used on resurrection) and mp, then,
	/// for a timed potion, lends its boosts to the drinker for effectTime seconds: attributes
	/// through the Incr effects, the rest added to the monster's values.
	/// </summary>
	public void affectEffectWithMonster(MonsterSprite ms)
	{
		Monster m = ms.dataobj;
		this.affectedSprite = ms;

		if (this.hp > 0 && !this.bResurrect)
		{
			m.increaseHp(this.hp);
		}
		if (this.mp > 0)
		{
			m.increaseMp(this.mp);
		}

		if (this.effectTime > 0)
		{
			this.effectRemainTime = this.effectTime;

			if (this.con > 0)
				ms.affectEffect(Effect.Type.IncrCon, this.effectTime, this.con);
			if (this.str > 0)
				ms.affectEffect(Effect.Type.IncrStr, this.effectTime, this.str);
			if (this.dex > 0)
				ms.affectEffect(Effect.Type.IncrDex, this.effectTime, this.dex);
			if (this.inte > 0)
				ms.affectEffect(Effect.Type.IncrInt, this.effectTime, this.inte);
			if (this.regenHp > 0)
				ms.affectEffect(Effect.Type.RestoreHp, this.effectTime, this.regenHp);

			this.changeMonsterValues(m, 1);
			this.bEffectApplied = true;

			if (this.bGiant)
			{
				ms.becomeGiant();
			}
			if (this.bTransform)
			{
				ms.changeShape();
			}
		}
	}

	private void changeMonsterValues(Monster m, int sign)
	{
		m.dmgMin += sign * this.dmg;
		m.dmgMax += sign * this.dmg;
		m.ac += sign * this.ac;
		m.r_accuracy += sign * this.r_accuracy;
		m.r_criticalChance += sign * this.r_criticalChance;
		m.r_dodgeChance += sign * this.r_dodgeChance;
		m.r_fireResist += sign * this.r_fireResist;
		m.r_iceResist += sign * this.r_iceResist;
		m.r_lightningResist += sign * this.r_lightningResist;
		m.r_poisonResist += sign * this.r_poisonResist;
		m.regenMp += sign * this.regenMp;
	}

	/// <summary>
	/// Ends the timed effect on the drinker: its values are taken back, and the giant size or the
	/// changed shape is restored after the delay.
	/// </summary>
	public void removeEffectWithMonster(float delay = 1.0f)
	{
		if (this.affectedSprite != null)
		{
			MonsterSprite ms = this.affectedSprite;
			if (this.bEffectApplied && ms.dataobj != null)
			{
				this.changeMonsterValues(ms.dataobj, -1);
			}
			if (this.bGiant && ms.bGiant)
			{
				ms.restoreNormalSize(delay);
			}
			if (this.bTransform && ms.bTransform)
			{
				ms.restoreShape(delay);
			}
		}
		this.bEffectApplied = false;
		this.effectRemainTime = 0;
		this.affectedSprite = null;
	}

	public float getEffectRemainTime()
	{
		return this.effectRemainTime;
	}

	/// <summary>
	/// Called once a second; returns true when the effect has just run out (and is removed).
	/// </summary>
	public bool decreseEffectRemainTime()
	{
		if (this.effectRemainTime > 0)
		{
			this.effectRemainTime -= 1f;
			if (this.effectRemainTime <= 0)
			{
				this.removeEffectWithMonster();
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Durability falls with age from the maximum to 0 over LIFE_HOURS; below 0 the potion has
	/// decayed.
	/// </summary>
	public int calculateDurability()
	{
		int elapsedHours = Utils.getElapsedSeconds(this.createdTime) / 3600;
		int loss = Mathf.RoundToInt((float)this.maxDurability * elapsedHours / Potion.LIFE_HOURS);
		this.durability = this.maxDurability - loss;
		return this.durability;
	}

	// ---------------- attributes ----------------

	/// <summary>
	/// Every value but the effect time is scaled by (main + extra factor) and the level factor
	/// with quality, so a better potion works harder rather than gaining attributes.
	/// </summary>
	public override void feedAttributes(bool bNew, bool bConsiderLevel = true, bool bConsiderQuality = true)
	{
		base.feedAttributes(bNew, bConsiderLevel);

		float levelFactor = (bConsiderLevel)? this.getLevelFactor(true): 1F;
		float attrFactor = mainAttrFactor + extraFactor;
		float finalFactor = attrFactor * levelFactor;
		this.dmg = Mathf.RoundToInt(finalFactor * this.dmg);
		this.ac = Mathf.RoundToInt(finalFactor * this.ac);
		this.r_accuracy = Mathf.RoundToInt(finalFactor * this.r_accuracy);
		this.r_criticalChance = Mathf.RoundToInt(finalFactor * this.r_criticalChance);
		this.r_dodgeChance = Mathf.RoundToInt(finalFactor * this.r_dodgeChance);
		this.r_fireResist = Mathf.RoundToInt(finalFactor * this.r_fireResist);
		this.r_iceResist = Mathf.RoundToInt(finalFactor * this.r_iceResist);
		this.r_lightningResist = Mathf.RoundToInt(finalFactor * this.r_lightningResist);
		this.r_poisonResist = Mathf.RoundToInt(finalFactor * this.r_poisonResist);
		this.regenHp = Mathf.RoundToInt(finalFactor * this.regenHp);
		this.regenMp = Mathf.RoundToInt(finalFactor * this.regenMp);

		if (bNew)
		{
			this.createdTime = Utils.getNowDate();
		}

		this.calculateAdditionalAttrs();
		this.name = this.generateName();
	}

	/// <summary>
	/// hp and mp (and the attributes) follow the same scale as the potion's other values.
	/// </summary>
	protected override float getBaseStatFactor(bool bConsiderLevel)
	{
		float levelFactor = (bConsiderLevel)? this.getLevelFactor(true): 1F;
		return (mainAttrFactor + extraFactor) * levelFactor;
	}

	public override Int32 getBasePrice()
	{
		return this.basePrice;
	}

	public override Int32 getMaxLevel()
	{
		return Potion.MAX_LEVEL;
	}

	public override Int32 getRequiredLevel()
	{
		// Level 1 needs 0 and level 5 needs 80.
		return (level - 1) * 20;
	}

	/// <summary>
	/// Keys: effectTime, dmg, ac, r_accuracy, r_criticalChance, r_dodgeChance, regenHp, regenMp,
	/// basePrice, bResurrect, bTransform, bGiant and r_elementalResist (fire, ice, lightning,
	/// poison); all optional.
	/// </summary>
	override protected bool loadPrototypeData(JsonData jsonData)
	{
		this.effectTime = 0;
		this.dmg = 0;
		this.ac = 0;
		this.r_accuracy = 0;
		this.r_criticalChance = 0;
		this.r_dodgeChance = 0;
		this.r_fireResist = 0;
		this.r_iceResist = 0;
		this.r_lightningResist = 0;
		this.r_poisonResist = 0;
		this.regenHp = 0;
		this.regenMp = 0;
		this.bResurrect = false;
		this.bTransform = false;
		this.bGiant = false;

		try
		{
			if (base.loadPrototypeData(jsonData))
			{
				IDictionary<string, JsonData> dict = jsonData.AsObject;
				if (dict.ContainsKey("effectTime"))
					this.effectTime = dict["effectTime"].AsInt;
				if (dict.ContainsKey("dmg"))
					this.dmg = dict["dmg"].AsInt;
				if (dict.ContainsKey("ac"))
					this.ac = dict["ac"].AsInt;
				if (dict.ContainsKey("r_accuracy"))
					this.r_accuracy = dict["r_accuracy"].AsInt;
				if (dict.ContainsKey("r_criticalChance"))
					this.r_criticalChance = dict["r_criticalChance"].AsInt;
				if (dict.ContainsKey("r_dodgeChance"))
					this.r_dodgeChance = dict["r_dodgeChance"].AsInt;
				if (dict.ContainsKey("regenHp"))
					this.regenHp = dict["regenHp"].AsInt;
				if (dict.ContainsKey("regenMp"))
					this.regenMp = dict["regenMp"].AsInt;
				if (dict.ContainsKey("basePrice"))
					this.basePrice = dict["basePrice"].AsInt;
				if (dict.ContainsKey("bResurrect"))
					this.bResurrect = dict["bResurrect"].AsBool;
				if (dict.ContainsKey("bTransform"))
					this.bTransform = dict["bTransform"].AsBool;
				if (dict.ContainsKey("bGiant"))
					this.bGiant = dict["bGiant"].AsBool;
				if (dict.ContainsKey("r_elementalResist"))
				{
					List<JsonData> listResists = dict["r_elementalResist"].AsArray;
					this.r_fireResist = listResists[0].AsInt;
					this.r_iceResist = listResists[1].AsInt;
					this.r_lightningResist = listResists[2].AsInt;
					this.r_poisonResist = listResists[3].AsInt;
				}
				return true;
			}
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}

	override public JsonData toJSON()
	{
		JsonData jsonData = base.toJSON();
		jsonData["type"] = new JsonData((int)type);
		jsonData["effectTime"] = new JsonData(effectTime);
		jsonData["dmg"] = new JsonData(dmg);
		jsonData["ac"] = new JsonData(ac);
		jsonData["r_accuracy"] = new JsonData(r_accuracy);
		jsonData["r_criticalChance"] = new JsonData(r_criticalChance);
		jsonData["r_dodgeChance"] = new JsonData(r_dodgeChance);
		jsonData["r_fireResist"] = new JsonData(r_fireResist);
		jsonData["r_iceResist"] = new JsonData(r_iceResist);
		jsonData["r_lightningResist"] = new JsonData(r_lightningResist);
		jsonData["r_poisonResist"] = new JsonData(r_poisonResist);
		jsonData["regenHp"] = new JsonData(regenHp);
		jsonData["regenMp"] = new JsonData(regenMp);
		jsonData["bResurrect"] = new JsonData(bResurrect);
		jsonData["bTransform"] = new JsonData(bTransform);
		jsonData["bGiant"] = new JsonData(bGiant);
		jsonData["createdTime"] = new JsonData(Utils.getTimestamp(createdTime));
		return jsonData;
	}

	override public bool parseJSON(JsonData data)
	{
		try
		{
			if (base.parseJSON(data))
			{
				IDictionary<string, JsonData> dict = data.AsObject;
				this.type = (Potion.Type)dict["type"].AsInt;
				this.effectTime = dict["effectTime"].AsInt;
				this.dmg = dict["dmg"].AsInt;
				this.ac = dict["ac"].AsInt;
				this.r_accuracy = dict["r_accuracy"].AsInt;
				this.r_criticalChance = dict["r_criticalChance"].AsInt;
				this.r_dodgeChance = dict["r_dodgeChance"].AsInt;
				this.r_fireResist = dict["r_fireResist"].AsInt;
				this.r_iceResist = dict["r_iceResist"].AsInt;
				this.r_lightningResist = dict["r_lightningResist"].AsInt;
				this.r_poisonResist = dict["r_poisonResist"].AsInt;
				this.regenHp = dict["regenHp"].AsInt;
				this.regenMp = dict["regenMp"].AsInt;
				this.bResurrect = dict["bResurrect"].AsBool;
				this.bTransform = dict["bTransform"].AsBool;
				this.bGiant = dict["bGiant"].AsBool;
				// Older data without a creation time counts as made now.
				if (dict.ContainsKey("createdTime"))
				{
					this.createdTime = Utils.parseTimestamp(dict["createdTime"].ToString());
				}
				return true;
			}
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
