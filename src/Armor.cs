/*
 * Creates, scales, equips and saves armor items. getInstance picks a type (random if Unknown), and
 * initWithType loads that type's prototype JSON through loadPrototypeData, which first zeroes
 * every stat. The factory then sets level and quality, optionally rolls factors, and calls
 * feedAttributes and evalPrice. feedAttributes multiplies the stat fields in place, so it expects
 * the raw values that loadPrototypeData just loaded. affectMonster adds the finished stats onto a
 * monster. toJSON and parseJSON save and restore the scaled values, not the prototype values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Armor : Item
{
	/// <summary>
	/// TOTAL_TYPE counts the non-Unknown Type values, Body (1) through Shield (8). getRandomType
	/// and getPrototypeList build types as 1 + index, so they depend on these values staying
	/// contiguous from 1.
	/// </summary>
	public const int TOTAL_TYPE     = 8;
	public const int MAX_LEVEL      = 10;
	/// <summary>
	/// This is the upper cap on each of the four elemental resistances, applied at the end of
	/// feedAttributes. For example, a fire resist of 180 is stored as 150.
	/// </summary>
	public const int ELEMENTAL_RESIST   = 150;
	/// <summary>
	/// initWithType assigns this to baseCraftedExp for every armor type.
	/// </summary>
	public const int BASE_EXP       = 40;
	public const float DISPLAY_SCALE= 0.5f;

	public enum Type {
		Unknown			= 0,
		Body			= 1,
		Helm			= 2,
		Pauldron		= 3,
		Bracer			= 4,
		Belt			= 5,
		Pants			= 6,
		Boots			= 7,
		Shield			= 8
	}

	public Armor.Type type;
	public int ac;
	public int r_dodgeChance;
	public int r_moveSpeed;
	/// <summary>
	/// Read from the prototype's "basePrice" key and returned by getBasePrice. copy carries it
	/// over, but toJSON does not write it.
	/// </summary>
	private int basePrice;

	// Resistance of magic.
	public int r_fireResist;
	public int r_iceResist;
	public int r_lightningResist;
	public int r_poisonResist;

	public int regenHp;
	public int regenMp;

	public Armor()
	{
	}

	/// <summary>
	/// Steps run in a fixed order: the prototype is loaded before the level is set, and
	/// feedAttributes runs after level, quality and factors are known, because it reads them.
	/// Unknown quality falls back to decideQuality. Passing bRandomFactors = false skips
	/// decideFactors, which copy uses.
	/// </summary>
	public static Armor getInstance(Armor.Type type = Armor.Type.Unknown, int level = 1, Item.Quality quality = Item.Quality.Unknown, bool bRandomFactors = true)
	{
		Armor theInstance = new Armor();
		theInstance.kind = Item.Kind.Armor;
		if ( type == Armor.Type.Unknown )
		{
			type = Armor.getRandomType();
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
		this.initWithType((Armor.Type)typeVal);
	}

	/// <summary>
	/// With an Unknown type it only logs a warning, so no prototype is loaded and the stats keep
	/// their current values.
	/// </summary>
	void initWithType(Armor.Type type)
	{
		if ( type != Armor.Type.Unknown )
		{
			this.type = type;
			JsonData jsonData = Singleton<GameManager>.Instance.getArmorBasicData(type);
			this.loadPrototypeData(jsonData);
			this.baseCraftedExp = Armor.BASE_EXP;
		}
		else
		{
			MyJsonObject.logWarning("type is unknown!");
		}
	}

	public override void init()
	{
	}

	public override string ToString()
	{
		return "[Armor: " + guid + "][" + type + "][" + filename + "][" + name + "][" + hp + "/" + mp + "][" + con + "," + str + "," + dex + "," + inte + "];, elemental resist: [" + r_fireResist + "," + r_iceResist + "," + r_lightningResist + "," + r_poisonResist + "]";
	}

	/// <summary>
	/// Returns null for Unknown or any value outside Body..Shield.
	/// </summary>
	public static string getDefaultNameByType(Armor.Type type)
	{
		string defaultName = null;
		switch ( type )
		{
		case Armor.Type.Body:
			defaultName = Utils.getString("S_ARMOR_NAME_BODY");
			break;
		case Armor.Type.Helm:
			defaultName = Utils.getString("S_ARMOR_NAME_HELM");
			break;
		case Armor.Type.Pauldron:
			defaultName = Utils.getString("S_ARMOR_NAME_PAULDRON");
			break;
		case Armor.Type.Bracer:
			defaultName = Utils.getString("S_ARMOR_NAME_BRACER");
			break;
		case Armor.Type.Belt:
			defaultName = Utils.getString("S_ARMOR_NAME_BELT");
			break;
		case Armor.Type.Pants:
			defaultName = Utils.getString("S_ARMOR_NAME_PANTS");
			break;
		case Armor.Type.Boots:
			defaultName = Utils.getString("S_ARMOR_NAME_BOOTS");
			break;
		case Armor.Type.Shield:
			defaultName = Utils.getString("S_ARMOR_NAME_SHIELD");
			break;
		default:
			break;
		}
		return defaultName;
	}

	public override string getDefaultName()
	{
		return Armor.getDefaultNameByType(type);
	}

	/// <summary>
	/// Walks levels 1 to 10 and, inside each level, all eight types, so results are ordered by
	/// level and then by type. minLv and maxLv only filter the fixed 1–10 loop. For example, minLv
	/// 2 and maxLv 3 give at most 16 prototypes. Unless bAll is set, only those GameData reports as
	/// learned are kept.
	/// </summary>
	public static List<Armor> getPrototypeList(bool bAll = false, int minLv = 1, int maxLv = 10)
	{
		List<Armor> listItem = new List<Armor>();
		for ( int lv = 1; lv <= 10; lv++ )
		{
			for ( int i = 0; i < Armor.TOTAL_TYPE; i++ )
			{
				bool bInRange = (lv >= minLv && lv <= maxLv);
				if (bInRange)
				{
					Armor.Type type = (Armor.Type)( 1 + i);
					
					Armor armor = Armor.getPrototype(type, lv);
					bool bAdd = true;
					if (!bAll)
					{
						bool bLearnedBefore = GameData.instance.isLearnedArmorPrototype(type, lv);
						if (!bLearnedBefore)
						{
							bAdd = false;
						}
					}
					if (bAdd)
					{
						listItem.Add(armor);
					}
				}
			}
		}
		return listItem;
	}

	/// <summary>
	/// A prototype gets no quality and no random factors. Its price is half the base price scaled
	/// by the level factor: basePrice 100 with factor 1.5 gives round(75) = 75.
	/// </summary>
	public static Armor getPrototype(Armor.Type type, int level)
	{
		Armor armor = new Armor();
		armor.bPrototype = true;
		armor.kind = Item.Kind.Armor;
		armor.initWithType(type);
		armor.level = level;
		armor.feedAttributes(true, true);

		armor.price = Mathf.RoundToInt(armor.getBasePrice() * armor.getPriceLevelFactor() / 2f);
		return armor;
	}

	public static Armor.Type getRandomType()
	{
		// Adding 1 keeps the result away from Unknown (0), as long as randomInt returns a value
		// from 0 up to one less than its argument.
		int typeVal = Utils.randomInt(Armor.TOTAL_TYPE) + 1;
		return (Armor.Type)typeVal;
	}

	public override float getDisplayScale()
	{
		return Armor.DISPLAY_SCALE;
	}

	public override string getSpriteFilename()
	{
		return Armor.getSpriteFilenameByTypeAndLevel(this.type, this.level);
	}

	public static string getSpriteFilenameByTypeAndLevel(Armor.Type type, int level)
	{
		// For example, a Helm (2) at level 3 gives "armor_2_3".
		return "armor_" + (int)type + "_" + level;
	}

	public override Sprite getSprite()
	{
		return Armor.getSpriteByTypeAndLevel(this.type, this.level);
	}

	public static Sprite getSpriteByTypeAndLevel(Armor.Type type, int level)
	{
		string spriteName = Armor.getSpriteFilenameByTypeAndLevel(type, level);
		return Utils.getSpriteFromSheet(spriteName, "items_atlas");
	}

	/// <summary>
	/// getInstance builds a fresh item of the same type, level and quality without random factors.
	/// copyAttr and the assignments below then overwrite its computed stats with this item's
	/// values, so the copy matches the source rather than a recomputed prototype.
	/// </summary>
	public Armor copy()
	{
		Armor armor = Armor.getInstance(this.type, this.level, this.quality, false);
		copyAttr(armor);
		armor.ac = this.ac;
		armor.r_dodgeChance = this.r_dodgeChance;
		armor.r_moveSpeed = this.r_moveSpeed;
		armor.r_fireResist = this.r_fireResist;
		armor.r_iceResist = this.r_iceResist;
		armor.r_lightningResist = this.r_lightningResist;
		armor.r_poisonResist = this.r_poisonResist;
		armor.regenHp = this.regenHp;
		armor.regenMp = this.regenMp;
		armor.basePrice = this.basePrice;

		return armor;
	}

	bool isShield()
	{
		return (this.type == Armor.Type.Shield);
	}

	/// <summary>
	/// Maps the armor type to its matching mastery skill and adds that skill's effect value as a
	/// fraction to extraFactor. For example, 15 adds 0.15. extraFactor is part of finalFactor in
	/// feedAttributes, and repeated calls keep adding.
	/// </summary>
	public override void affectByPlayerSkill()
	{
		PlayerSkill.Type skillType = PlayerSkill.Type.Unknown;
		switch ( type )
		{
		case Armor.Type.Body:
			skillType = PlayerSkill.Type.Body_Master;
			break;
		case Armor.Type.Helm:
			skillType = PlayerSkill.Type.Helm_Master;
			break;
		case Armor.Type.Pauldron:
			skillType = PlayerSkill.Type.Pauldron_Master;
			break;
		case Armor.Type.Bracer:
			skillType = PlayerSkill.Type.Bracer_Master;
			break;
		case Armor.Type.Belt:
			skillType = PlayerSkill.Type.Belt_Master;
			break;
		case Armor.Type.Pants:
			skillType = PlayerSkill.Type.Pants_Master;
			break;
		case Armor.Type.Boots:
			skillType = PlayerSkill.Type.Boots_Master;
			break;
		case Armor.Type.Shield:
			skillType = PlayerSkill.Type.Shield_Master;
			break;
		default:
			break;
		}
		if ( skillType != PlayerSkill.Type.Unknown )
		{
			PlayerSkill armorMasterSkill = PlayerSkill.getInstance(skillType);
			int effectVal = armorMasterSkill.getEffectValue();
			this.extraFactor += (float)effectVal/ 100F;
		}
	}

	/// <summary>
	/// The base class is called without bConsiderQuality. Every armor stat is scaled by finalFactor
	/// = (mainAttrFactor + extraFactor) * levelFactor. For example, 1.2 + 0.1 with levelFactor 1.5
	/// gives 1.95, so ac 12 becomes round(23.4) = 23.
	/// </summary>
	public override void feedAttributes(bool bNew, bool bConsiderLevel, bool bConsiderQuality = true)
	{
		base.feedAttributes(bNew, bConsiderLevel);

		float levelFactor = (bConsiderLevel)? this.getLevelFactor(false): 1F;
		float finalFactor = (mainAttrFactor + extraFactor) * levelFactor;
		this.ac = Mathf.RoundToInt(finalFactor * this.ac);
		this.r_dodgeChance = Mathf.RoundToInt(finalFactor * this.r_dodgeChance);
		this.r_moveSpeed = Mathf.RoundToInt(finalFactor * this.r_moveSpeed);

		this.r_fireResist = Mathf.RoundToInt(finalFactor * this.r_fireResist);
		this.r_iceResist = Mathf.RoundToInt(finalFactor * this.r_iceResist);
		this.r_lightningResist = Mathf.RoundToInt(finalFactor * this.r_lightningResist);
		this.r_poisonResist = Mathf.RoundToInt(finalFactor * this.r_poisonResist);

		this.regenHp = Mathf.RoundToInt(finalFactor * this.regenHp);
		this.regenMp = Mathf.RoundToInt(finalFactor * this.regenMp);

		// The tiers add up because each check is >=. Normal adds one defensive roll. Special adds
		// two defensive rolls and one extra roll. Rare or above adds four defensive rolls and two
		// extra rolls.
		if (bConsiderQuality)
		{
			if ( this.quality >= Item.Quality.Normal )
			{
				this.feedDefensiveAttr();
			}
			if ( this.quality >= Item.Quality.Special )
			{
				this.feedDefensiveAttr();
				this.feedExtraAttr();
			}
			if ( this.quality >= Item.Quality.Rare )
			{
				for ( int i = 0; i < 2; i++ )
				{
					this.feedDefensiveAttr();
				}
				this.feedExtraAttr();
			}
		}

		// The caps below come after these calls, so they also bound anything the calls added. The
		// name is generated after the attributes are final.
		this.calculateAdditionalAttrs();
		this.name = this.generateName();

		// Only upper limits are enforced. Negative values pass through unchanged.
		this.r_dodgeChance = (this.r_dodgeChance > Monster.MAX_DODGE_RATE)? Monster.MAX_DODGE_RATE: this.r_dodgeChance;
		this.r_moveSpeed = (this.r_moveSpeed > Monster.MAX_MOVE_SPEED_RATE)? Monster.MAX_MOVE_SPEED_RATE: this.r_moveSpeed;
		if ( this.r_fireResist > Armor.ELEMENTAL_RESIST ) 
		{
			this.r_fireResist = Armor.ELEMENTAL_RESIST;
		}
		if ( this.r_iceResist > Armor.ELEMENTAL_RESIST )
		{
			this.r_iceResist = Armor.ELEMENTAL_RESIST;
		}
		if ( this.r_lightningResist > Armor.ELEMENTAL_RESIST )
		{
			this.r_lightningResist = Armor.ELEMENTAL_RESIST;
		}
		if ( this.r_poisonResist > Armor.ELEMENTAL_RESIST )
		{
			this.r_poisonResist = Armor.ELEMENTAL_RESIST;
		}
	}

	/// <summary>
	/// The base class handles the attribute first. Then the value is added to the matching armor
	/// stat. Attribute types not listed here change nothing at this level, and a null attr only
	/// logs a warning.
	/// </summary>
	override protected void adjustByAdditionalAttr(ItemAttr attr)
	{
		if (attr != null)
		{
			base.adjustByAdditionalAttr(attr);
			
			switch ( attr.type )
			{
			case ItemAttr.Type.DodgeChance:
				this.r_dodgeChance += attr.value;
				break;
			case ItemAttr.Type.RegenHp:
				this.regenHp += attr.value;
				break;
			case ItemAttr.Type.RegenMp:
				this.regenMp += attr.value;
				break;
			case ItemAttr.Type.FireResist:
				this.r_fireResist += attr.value;
				break;
			case ItemAttr.Type.IceResist:
				this.r_iceResist += attr.value;
				break;
			case ItemAttr.Type.LightningResist:
				this.r_lightningResist += attr.value;
				break;
			case ItemAttr.Type.PoisonResist:
				this.r_poisonResist += attr.value;
				break;
			case ItemAttr.Type.ArmorClass:
				this.ac += attr.value;
				break;
			case ItemAttr.Type.MoveSpeed:
				this.r_moveSpeed += attr.value;
				break;
			default:
				break;
			}
		}
		else
		{
			Utils.logWarning("the attr parameter is null!");
		}
	}

	public override Int32 getBasePrice()
	{
		return this.basePrice;
	}

	public override Int32 getMaxLevel()
	{
		return Armor.MAX_LEVEL;
	}

	public override Int32 getRequiredLevel()
	{
		// Level 1 needs 0, level 5 needs 40, and level 10 needs 90.
		return (level - 1) * 10;
	}

	/// <summary>
	/// Stats are applied only when the base class accepts the monster. An ArmorMastery skill scales
	/// only AC: ac 20 with 25 effect points gives round(20 * 1.25) = 25. The three attribute types
	/// in the loop have no armor field of their own, so they are read straight from attrList.
	/// </summary>
	public override bool affectMonster(Monster monster)
	{
		if ( base.affectMonster(monster) )
		{
			int targetAC = this.ac;
			if (monster.skill != null && monster.skill.type == Skill.Type.ArmorMastery)
			{
				float skillEffectRatio = 1f + (monster.skill.effectPoints/100F);
				targetAC = Mathf.RoundToInt(ac * skillEffectRatio);
			}
			monster.ac += targetAC;
			monster.r_dodgeChance += this.r_dodgeChance;
			monster.r_moveSpeed += this.r_moveSpeed;
			monster.r_fireResist += this.r_fireResist;
			monster.r_iceResist += this.r_iceResist;
			monster.r_lightningResist += this.r_lightningResist;
			monster.r_poisonResist += this.r_poisonResist;
			monster.regenHp += this.regenHp;
			monster.regenMp += this.regenMp;

			foreach (ItemAttr attr in this.attrList)
			{
				switch (attr.type)
				{
				case ItemAttr.Type.MagicalShield:
					monster.magicalShieldPts += attr.value;
					break;
				case ItemAttr.Type.PhysicalDamageReflection:
					monster.r_physicalDmgReflection += attr.value;
					break;
				case ItemAttr.Type.MagicalDamageReflection:
					monster.r_magicDmgReflection += attr.value;
					break;
				default:
					break;
				}
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Stats are zeroed first, so any key missing from the JSON leaves that stat at 0; basePrice is
	/// not zeroed. The method returns true only when the base load succeeds and the data is an
	/// object. Any exception is logged and yields false.
	/// </summary>
	override protected bool loadPrototypeData(JsonData jsonData)
	{
		this.ac = 0;
		this.r_dodgeChance = 0;
		this.r_moveSpeed = 0;
		this.r_fireResist = 0;
		this.r_iceResist = 0;
		this.r_lightningResist = 0;
		this.r_poisonResist = 0;
		this.regenHp = 0;
		this.regenMp = 0;

		try
		{
			if (base.loadPrototypeData(jsonData))
			{
				IDictionary<string, JsonData> dict = jsonData.AsObject;
				if (dict != null)
				{
					if (dict.ContainsKey("ac"))
					{
						this.ac = dict["ac"].AsInt;
					}
					if (dict.ContainsKey("r_dodgeChance"))
					{
						this.r_dodgeChance = dict["r_dodgeChance"].AsInt;
					}
					if (dict.ContainsKey("r_moveSpeed"))
					{
						this.r_moveSpeed = dict["r_moveSpeed"].AsInt;
					}
					if (dict.ContainsKey("basePrice"))
					{
						this.basePrice = dict["basePrice"].AsInt;
					}
					if (dict.ContainsKey("r_elementalResist"))
					{
						// The array is read by position as fire, ice, lightning, poison. Fewer
						// than four entries throws, which ends in the catch below.
						List<JsonData> listResists = dict["r_elementalResist"].AsArray;
						r_fireResist = listResists[0].AsInt;
						r_iceResist = listResists[1].AsInt;
						r_lightningResist = listResists[2].AsInt;
						r_poisonResist = listResists[3].AsInt;
					}

					return true;
				}
			}
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
	
	/// <summary>
	/// Type is stored as its integer value. The stats are written as already scaled.
	/// </summary>
	override public JsonData toJSON()
	{
		JsonData jsonData = base.toJSON();
		jsonData["type"] = new JsonData((int)type);
		jsonData["ac"] = new JsonData(ac);
		jsonData["r_dodgeChance"] = new JsonData(r_dodgeChance);
		jsonData["r_moveSpeed"] = new JsonData(r_moveSpeed);
		jsonData["r_fireResist"] = new JsonData(r_fireResist);
		jsonData["r_iceResist"] = new JsonData(r_iceResist);
		jsonData["r_lightningResist"] = new JsonData(r_lightningResist);
		jsonData["r_poisonResist"] = new JsonData(r_poisonResist);
		jsonData["regenHp"] = new JsonData(regenHp);
		jsonData["regenMp"] = new JsonData(regenMp);
		return jsonData;	
	}
	
	/// <summary>
	/// Only r_moveSpeed is optional; it keeps its current value when absent. Any other missing key
	/// throws, is logged, and returns false, and fields assigned before the failure stay changed.
	/// </summary>
	override public bool parseJSON(JsonData data)
	{
		try
		{
			if (base.parseJSON(data))
			{
				IDictionary<string, JsonData> dict = data.AsObject;
				
				this.type = (Armor.Type)dict["type"].AsInt;
				this.ac = dict["ac"].AsInt;
				this.r_dodgeChance = dict["r_dodgeChance"].AsInt;
				if (dict.ContainsKey("r_moveSpeed"))
				{
					this.r_moveSpeed = dict["r_moveSpeed"].AsInt;
				}
				this.r_fireResist = dict["r_fireResist"].AsInt;
				this.r_iceResist = dict["r_iceResist"].AsInt;
				this.r_lightningResist = dict["r_lightningResist"].AsInt;
				this.r_poisonResist = dict["r_poisonResist"].AsInt;
				this.regenHp = dict["regenHp"].AsInt;
				this.regenMp = dict["regenMp"].AsInt;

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
