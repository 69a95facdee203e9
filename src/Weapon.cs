/*
 * Builds weapons from per-type JSON prototype data, scales their stats, saves and restores them,
 * and adds their stats to a monster. getInstance and getPrototype both load the type's prototype
 * values through initWithType, set the level, then call feedAttributes. feedAttributes multiplies
 * whatever is currently in the damage fields, so it must run after the prototype values are
 * loaded. A weapon read back with parseJSON needs init afterwards, because toJSON writes neither
 * the sound nor the base price; affectMonster then adds the weapon's stats to a monster's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Weapon with offensive stats. Base values come from per-type prototype data and are then scaled
/// by level, quality and the factors before being added to a monster.
/// </summary>
public class Weapon : Item
{
	/// <summary>
	/// Counts the real types Sword through Staff; getRandomType and getPrototypeList turn indices
	/// 0..7 into enum values 1..8, so a new type needs both an enum entry and a higher count here.
	/// </summary>
	public const int TOTAL_TYPE     = 8;
	public const int MAX_LEVEL      = 10;
	public const int BASE_EXP       = 40;
	public const float DISPLAY_SCALE= 0.6f;

	public enum Type {
		Unknown			= 0,
		/// <summary>
		/// None shares the value 0 with Unknown, so every comparison against Unknown also matches
		/// None.
		/// </summary>
		None			= 0,
		Sword			= 1,
		Axe				= 2,
		Spear			= 3,
		Maul			= 4,
		Dagger			= 5,
		Bow				= 6,
		Crossbow		= 7,
		Staff			= 8
	}

	public Weapon.Type type;
	public int dmgMin;
	public int dmgMax;
	public int fireDmg;
	public int iceDmg;
	public int lightningDmg;
	public int poisonDmg;
	public int r_accuracy;
	public int r_attackSpeed;
	public int r_criticalChance;
	public int r_stunChance;
	public int attackRange;
	/// <summary>
	/// Stays 1 unless prototype or saved data says otherwise; affectMonster treats any value of 1
	/// or less as a single target.
	/// </summary>
	public int targetNumber = 1;
	public string soundName;
	/// <summary>
	/// Not written by toJSON; after loading from save it is only restored by init.
	/// </summary>
	private int basePrice;

	public bool isStaff {
		get { return this.type == Weapon.Type.Staff; }
	}

	public Weapon()
	{
	}

	/// <summary>
	/// Builds a ready-to-use weapon, in the same order as Armor.getInstance. Unknown type or
	/// quality is picked at random.
	/// </summary>
	public static Weapon getInstance(Weapon.Type type = Weapon.Type.Unknown, int level = 1, Item.Quality quality = Item.Quality.Unknown, bool bRandomFactors = true)
	{
		Weapon theInstance = new Weapon();
		theInstance.kind = Item.Kind.Weapon;
		// The type has to be settled here, because initWithType loads the prototype values for
		// that type.
		if ( type == Weapon.Type.Unknown )
		{
			type = Weapon.getRandomType();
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

		// With false the factors keep whatever values the new instance has; copy relies on this
		// path and then overwrites the stats.
		if ( bRandomFactors )
			theInstance.decideFactors();

		// Turns the freshly loaded prototype values into level- and quality-scaled stats and extra
		// attributes.
		theInstance.feedAttributes(true, true);
		theInstance.evalPrice(false);
		return theInstance;
	}

	public override void initWithTypeValue(int typeVal)
	{
		this.initWithType((Weapon.Type)typeVal);
	}

	void initWithType(Weapon.Type type)
	{
		// An Unknown or None type leaves every field as it was and only logs a warning.
		if ( type != Weapon.Type.Unknown )
		{
			this.type = type;
			JsonData jsonData = Singleton<GameManager>.Instance.getWeaponBasicData(type);
			this.loadPrototypeData(jsonData);
			this.baseCraftedExp = Weapon.BASE_EXP;
		}
		else
		{
			MyJsonObject.logWarning("type is unknown!");
		}
	}

	/// <summary>
	/// A weapon read from saved data gets back the values that are not saved: its sound and base
	/// price.
	/// </summary>
	public override void init()
	{
		// Only the two unsaved values are refreshed; a missing prototype entry, or a missing key
		// in it, leaves them unchanged.
		if ( this.type != Weapon.Type.Unknown )
		{
			JsonData jsonData = Singleton<GameManager>.Instance.getWeaponBasicData(this.type);
			if (jsonData != null)
			{
				IDictionary<string, JsonData> dict = jsonData.AsObject;
				if (dict.ContainsKey("soundName"))
				{
					this.soundName = dict["soundName"].AsString;
				}
				if (dict.ContainsKey("basePrice"))
				{
					this.basePrice = dict["basePrice"].AsInt;
				}
			}
		}
	}

	public override string ToString()
	{
		return "[Weapon: " + guid + "][" + type + "][" + name + "][lv " + level + "][" + quality + "] dmg: " + dmgMin + "~" + dmgMax + ", elemental dmg: [" + fireDmg + "," + iceDmg + "," + lightningDmg + "," + poisonDmg + "]";
	}

	public static string getDefaultNameByType(Weapon.Type type)
	{
		// Unknown has no localized name, so callers get null.
		if ( type == Weapon.Type.Unknown )
		{
			return null;
		}
		// e.g. Crossbow uses "S_WEAPON_NAME_CROSSBOW".
		return Utils.getString("S_WEAPON_NAME_" + type.ToString().ToUpper());
	}

	public override string getDefaultName()
	{
		return Weapon.getDefaultNameByType(type);
	}

	/// <summary>
	/// Prototypes of every type for each level from 1 to 10 within [minLv, maxLv]; unless bAll is
	/// set only the learned ones.
	/// </summary>
	public static List<Weapon> getPrototypeList(bool bAll = false, int minLv = 1, int maxLv = 10)
	{
		List<Weapon> listItem = new List<Weapon>();
		// Levels outside minLv..maxLv are skipped rather than looped over. For example, minLv 3
		// and maxLv 20 give levels 3..10 only, with up to 8 types each, so up to 64 prototypes.
		for ( int lv = 1; lv <= Weapon.MAX_LEVEL; lv++ )
		{
			if (lv < minLv || lv > maxLv)
			{
				continue;
			}
			for ( int i = 0; i < Weapon.TOTAL_TYPE; i++ )
			{
				// Index 0 maps to Sword and index 7 maps to Staff, which skips the value 0.
				Weapon.Type type = (Weapon.Type)( 1 + i);
				if (bAll || GameData.instance.isLearnedWeaponPrototype(type, lv))
				{
					listItem.Add(Weapon.getPrototype(type, lv));
				}
			}
		}
		return listItem;
	}

	/// <summary>
	/// Prototype with level scaling and no random factors; its price, the crafting cost, is half
	/// the level-scaled base price.
	/// </summary>
	public static Weapon getPrototype(Weapon.Type type, int level)
	{
		Weapon weapon = new Weapon();
		// Marks the weapon as a prototype. It gets no quality decision and no random factors, and
		// evalPrice is never called.
		weapon.bPrototype = true;
		weapon.kind = Item.Kind.Weapon;
		weapon.initWithType(type);
		weapon.level = level;
		weapon.feedAttributes(true, true);

		// For example, a base price of 100 with a price level factor of 1.5 gives round(150 / 2) =
		// 75.
		weapon.price = Mathf.RoundToInt(weapon.getBasePrice() * weapon.getPriceLevelFactor() / 2f);
		return weapon;
	}

	public static Weapon.Type getRandomType()
	{
		// The +1 keeps the result out of value 0, so it is never Unknown or None.
		int typeVal = Utils.randomInt(Weapon.TOTAL_TYPE) + 1;
		return (Weapon.Type)typeVal;
	}

	public override float getDisplayScale()
	{
		return Weapon.DISPLAY_SCALE;
	}

	public override string getSpriteFilename()
	{
		return Weapon.getSpriteFilenameByTypeAndLevel(this.type, this.level);
	}

	public static string getSpriteFilenameByTypeAndLevel(Weapon.Type type, int level)
	{
		// weapon_<type>_<level>, e.g. a level-3 Axe gives "weapon_2_3".
		return "weapon_" + (int)type + "_" + level;
	}

	public override Sprite getSprite()
	{
		return Weapon.getSpriteByTypeAndLevel(this.type, this.level);
	}

	public static Sprite getSpriteByTypeAndLevel(Weapon.Type type, int level)
	{
		string spriteName = Weapon.getSpriteFilenameByTypeAndLevel(type, level);
		return Utils.getSpriteFromSheet(spriteName, "items_atlas");
	}

	public Weapon copy()
	{
		// getInstance runs the full scaling pipeline, then every stat below is overwritten with
		// this weapon's final values. The copy therefore matches the source instead of being
		// recomputed.
		Weapon weapon = Weapon.getInstance(this.type, this.level, this.quality, false);
		copyAttr(weapon);
		weapon.dmgMin = this.dmgMin;
		weapon.dmgMax = this.dmgMax;
		weapon.fireDmg = this.fireDmg;
		weapon.iceDmg = this.iceDmg;
		weapon.lightningDmg = this.lightningDmg;
		weapon.poisonDmg = this.poisonDmg;
		weapon.r_accuracy = this.r_accuracy;
		weapon.r_attackSpeed = this.r_attackSpeed;
		weapon.r_criticalChance = this.r_criticalChance;
		weapon.r_stunChance = this.r_stunChance;
		weapon.attackRange = this.attackRange;
		weapon.targetNumber = this.targetNumber;
		weapon.soundName = this.soundName;
		weapon.basePrice = this.basePrice;
		return weapon;
	}

	/// <summary>
	/// Bows, crossbows and staffs shoot; their swing hurts nobody.
	/// </summary>
	public bool isRangedWeapon()
	{
		return this.type == Weapon.Type.Bow || this.type == Weapon.Type.Crossbow || this.type == Weapon.Type.Staff;
	}

	/// <summary>
	/// Damage is scaled by (main + extra factor) times the level factor; the chances by the
	/// factors only. Normal gives 1 offensive attribute, Magic 2 offensive and 1 extra, Rare 4
	/// offensive and 2 extra.
	/// </summary>
	public override void feedAttributes(bool bNew, bool bConsiderLevel = true, bool bConsiderQuality = true)
	{
		base.feedAttributes(bNew, bConsiderLevel);

		// When bConsiderLevel is false the level factor is 1, so only the attribute factors apply.
		float levelFactor = (bConsiderLevel)? this.getLevelFactor(false): 1F;
		float attrFactor = mainAttrFactor + extraFactor;
		float finalFactor = attrFactor * levelFactor;
		// Example: mainAttrFactor 1.0, extraFactor 0.2 and level factor 1.5 give finalFactor 1.8.
		// dmgMin 10 becomes 18, dmgMax 15 becomes 27, and a critical chance of 5 becomes round(1.2
		// * 5) = 6.
		this.dmgMin = Mathf.RoundToInt(finalFactor * this.dmgMin);
		this.dmgMax = Mathf.RoundToInt(finalFactor * this.dmgMax);
		this.fireDmg = Mathf.RoundToInt(finalFactor * this.fireDmg);
		this.iceDmg = Mathf.RoundToInt(finalFactor * this.iceDmg);
		this.lightningDmg = Mathf.RoundToInt(finalFactor * this.lightningDmg);
		this.poisonDmg = Mathf.RoundToInt(finalFactor * this.poisonDmg);
		this.r_criticalChance = Mathf.RoundToInt(attrFactor * this.r_criticalChance);
		this.r_stunChance = Mathf.RoundToInt(attrFactor * this.r_stunChance);

		if (bConsiderQuality)
		{
			// The thresholds are cumulative. A Rare weapon passes all three checks, which is how
			// it ends up with the counts described above.
			if ( this.quality >= Item.Quality.Normal )
			{
				this.feedOffensiveAttr();
			}
			if ( this.quality >= Item.Quality.Magic )
			{
				this.feedOffensiveAttr();
				this.feedExtraAttr();
			}
			if ( this.quality >= Item.Quality.Rare )
			{
				for ( int i = 0; i < 2; i++ )
				{
					this.feedOffensiveAttr();
				}
				this.feedExtraAttr();
			}
		}

		// Added attributes are applied only after the multiplicative scaling, so they add flat
		// amounts and are never multiplied.
		this.calculateAdditionalAttrs();
		this.name = this.generateName();

		// Rounding or added attributes can leave max below min, so max is raised to min. For
		// example, min 12 and max 11 end as 12 and 12.
		if (this.dmgMax < this.dmgMin)
		{
			this.dmgMax = this.dmgMin;
		}
	}

	override protected void adjustByAdditionalAttr(ItemAttr attr)
	{
		if (attr != null)
		{
			base.adjustByAdditionalAttr(attr);

			// Each attribute type adds its value to exactly one field, except ExtraDamage, which
			// raises both ends of the damage range by the same amount. Other types get only the
			// base class handling.
			switch ( attr.type )
			{
			case ItemAttr.Type.CriticalChance:
				this.r_criticalChance += attr.value;
				break;
			case ItemAttr.Type.StunChance:
				this.r_stunChance += attr.value;
				break;
			case ItemAttr.Type.FireDmg:
				this.fireDmg += attr.value;
				break;
			case ItemAttr.Type.IceDmg:
				this.iceDmg += attr.value;
				break;
			case ItemAttr.Type.LightningDmg:
				this.lightningDmg += attr.value;
				break;
			case ItemAttr.Type.PoisonDmg:
				this.poisonDmg += attr.value;
				break;
			case ItemAttr.Type.ExtraDamage:
				this.dmgMin += attr.value;
				this.dmgMax += attr.value;
				break;
			case ItemAttr.Type.Accuracy:
				this.r_accuracy += attr.value;
				break;
			case ItemAttr.Type.AttackSpeed:
				this.r_attackSpeed += attr.value;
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
		return Weapon.MAX_LEVEL;
	}

	public override Int32 getRequiredLevel()
	{
		// Level 1 needs 0, level 2 needs 10, and level 10 needs 90.
		return (level - 1) * 10;
	}

	/// <summary>
	/// The weapon's attack speed replaces the bare-hand 1000; its damage, range, accuracy and
	/// chances add to the monster's, and its target number sets the multi-attack.
	/// </summary>
	public override bool affectMonster(Monster monster)
	{
		if ( base.affectMonster(monster) )
		{
			// An attack speed of 0 leaves the monster's current speed untouched instead of passing
			// 0 on.
			if (this.r_attackSpeed > 0)
			{
				monster.calculateAttackSpeed(this.r_attackSpeed);
			}
			monster.dmgMin += this.dmgMin;
			monster.dmgMax += this.dmgMax;
			monster.fireDmg += this.fireDmg;
			monster.iceDmg += this.iceDmg;
			monster.lightningDmg += this.lightningDmg;
			monster.poisonDmg += this.poisonDmg;
			monster.attackRange += this.attackRange;
			monster.r_accuracy += this.r_accuracy;
			monster.r_criticalChance += this.r_criticalChance;
			monster.r_stunChance += this.r_stunChance;
			// The multi-attack count is set rather than added, so equipping replaces any earlier
			// value.
			monster.maxAttackNumber = (this.targetNumber > 1) ? this.targetNumber : 1;
			return true;
		}
		// When the base class refuses the weapon, the monster falls back to a single target and
		// gets none of the stats.
		monster.maxAttackNumber = 1;
		return false;
	}

	/// <summary>
	/// Keys: dmgMin, dmgMax, r_accuracy, r_attackSpeed, r_criticalChance, r_stunChance,
	/// attackRange, targetNumber, basePrice, soundName, and r_elementalDmg (fire, ice, lightning,
	/// poison). All are optional and default to 0 (targetNumber to 1).
	/// </summary>
	override protected bool loadPrototypeData(JsonData jsonData)
	{
		// Every field is reset first, so values from a previously loaded type never carry over
		// when a key is absent.
		this.dmgMin = 0;
		this.dmgMax = 0;
		this.fireDmg = 0;
		this.iceDmg = 0;
		this.lightningDmg = 0;
		this.poisonDmg = 0;
		this.r_accuracy = 0;
		this.r_attackSpeed = 0;
		this.r_criticalChance = 0;
		this.r_stunChance = 0;
		this.attackRange = 0;
		this.targetNumber = 1;

		try
		{
			if (base.loadPrototypeData(jsonData))
			{
				IDictionary<string, JsonData> dict = jsonData.AsObject;
				if (dict.ContainsKey("dmgMin"))
					this.dmgMin = dict["dmgMin"].AsInt;
				if (dict.ContainsKey("dmgMax"))
					this.dmgMax = dict["dmgMax"].AsInt;
				if (dict.ContainsKey("r_accuracy"))
					this.r_accuracy = dict["r_accuracy"].AsInt;
				if (dict.ContainsKey("r_attackSpeed"))
					this.r_attackSpeed = dict["r_attackSpeed"].AsInt;
				if (dict.ContainsKey("r_criticalChance"))
					this.r_criticalChance = dict["r_criticalChance"].AsInt;
				if (dict.ContainsKey("r_stunChance"))
					this.r_stunChance = dict["r_stunChance"].AsInt;
				if (dict.ContainsKey("attackRange"))
					this.attackRange = dict["attackRange"].AsInt;
				if (dict.ContainsKey("targetNumber"))
					this.targetNumber = dict["targetNumber"].AsInt;
				if (dict.ContainsKey("basePrice"))
					this.basePrice = dict["basePrice"].AsInt;
				if (dict.ContainsKey("soundName"))
					this.soundName = dict["soundName"].AsString;
				if (dict.ContainsKey("r_elementalDmg"))
				{
					// The array must hold at least four entries in the order fire, ice, lightning,
					// poison. A shorter array throws partway through, leaving the earlier fields
					// already set, and the method returns false.
					List<JsonData> listDmgs = dict["r_elementalDmg"].AsArray;
					this.fireDmg = listDmgs[0].AsInt;
					this.iceDmg = listDmgs[1].AsInt;
					this.lightningDmg = listDmgs[2].AsInt;
					this.poisonDmg = listDmgs[3].AsInt;
				}
				return true;
			}
		}
		catch (System.Exception e)
		{
			// The exception is only logged, so callers see failure through the false return alone.
			Utils.logError("get exception: " + e);
		}
		return false;
	}

	override public JsonData toJSON()
	{
		JsonData jsonData = base.toJSON();
		// The type is stored as its integer value, which parseJSON casts back to the enum.
		jsonData["type"] = new JsonData((int)type);
		jsonData["dmgMin"] = new JsonData(dmgMin);
		jsonData["dmgMax"] = new JsonData(dmgMax);
		jsonData["fireDmg"] = new JsonData(fireDmg);
		jsonData["iceDmg"] = new JsonData(iceDmg);
		jsonData["lightningDmg"] = new JsonData(lightningDmg);
		jsonData["poisonDmg"] = new JsonData(poisonDmg);
		jsonData["r_accuracy"] = new JsonData(r_accuracy);
		jsonData["r_attackSpeed"] = new JsonData(r_attackSpeed);
		jsonData["r_criticalChance"] = new JsonData(r_criticalChance);
		jsonData["r_stunChance"] = new JsonData(r_stunChance);
		jsonData["attackRange"] = new JsonData(attackRange);
		jsonData["targetNumber"] = new JsonData(targetNumber);
		return jsonData;
	}

	override public bool parseJSON(JsonData data)
	{
		try
		{
			if (base.parseJSON(data))
			{
				IDictionary<string, JsonData> dict = data.AsObject;
				// Unlike loadPrototypeData, every key here is required. A missing key throws, is
				// logged below, and returns false with the fields before it already overwritten.
				this.type = (Weapon.Type)dict["type"].AsInt;
				this.dmgMin = dict["dmgMin"].AsInt;
				this.dmgMax = dict["dmgMax"].AsInt;
				this.fireDmg = dict["fireDmg"].AsInt;
				this.iceDmg = dict["iceDmg"].AsInt;
				this.lightningDmg = dict["lightningDmg"].AsInt;
				this.poisonDmg = dict["poisonDmg"].AsInt;
				this.r_accuracy = dict["r_accuracy"].AsInt;
				this.r_attackSpeed = dict["r_attackSpeed"].AsInt;
				this.r_criticalChance = dict["r_criticalChance"].AsInt;
				this.r_stunChance = dict["r_stunChance"].AsInt;
				this.attackRange = dict["attackRange"].AsInt;
				this.targetNumber = dict["targetNumber"].AsInt;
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
