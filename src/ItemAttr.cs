/*
 * Models one item attribute: a Type, a float factor and an integer value, where the value is
 * derived from the factor by a fixed multiplier for each type. Static lists sort the 39 real types
 * into offensive, defensive, extra and special groups, and these four groups together hold each
 * type exactly once; the elemental and absorb lists are subsets of them. The random factories pick
 * a type from one list and build an instance through getInstance, which computes the value. The
 * other static lookups map a type to localized name and description text, a crafting material, a
 * related Effect type and an enchant capacity cost. Instances round-trip through LitJson with all
 * three fields, so a stored value is kept as written until calculateValue() is called again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Implements the toJSON/parseJSON pair that MyJsonObject declares, so it can be saved and loaded
/// with the rest of the game data.
/// </summary>
public class ItemAttr : MyJsonObject
{
	/// <summary>
	/// Equals the number of enum members after Unknown. getAllTypeList and getLockedAttrTypeList
	/// loop over the literal 39 and cast i + 1, giving values 1 to 39. A member appended to the
	/// enum would be left out of both loops unless that bound grows with it.
	/// </summary>
	public const int TOTAL_TYPE = 39;

	/// <summary>
	/// Matches the 6f multiplier that calculateValue applies to the four elemental damage types;
	/// calculateValue uses the literal, not this constant.
	/// </summary>
	public const int BASE_ELEMENTAL_DMG = 6;

	/// <summary>
	/// Matches the 40f multiplier that calculateValue applies to the four elemental resist types;
	/// as with the damage constant, calculateValue uses the literal.
	/// </summary>
	public const int BASE_ELEMENTAL_RESIST = 40;

	/// <summary>
	/// Selects the multiplier, the display text, the material and the category for this attribute;
	/// Unknown (0) matches none of the switches.
	/// </summary>
	public ItemAttr.Type type;

	/// <summary>
	/// Scale of the attribute, set by the caller; value is derived from it.
	/// </summary>
	public float factor;

	/// <summary>
	/// Cached result of calculateValue(type, factor). It is not refreshed when type or factor
	/// change, so call calculateValue() after editing either field.
	/// </summary>
	public int value;

	/// <summary>
	/// Produces, for example, "[ItemAttr: CriticalChance] factor: 1.5, value: 45", with the enum
	/// name rather than its number.
	/// </summary>
	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"[ItemAttr: ",
			this.type,
			"] factor: ",
			this.factor,
			", value: ",
			this.value
		});
	}

	/// <summary>
	/// Computes value once from the given type and factor, so the new instance starts with its
	/// three fields consistent.
	/// </summary>
	public static ItemAttr getInstance(ItemAttr.Type aType, float aFactor)
	{
		return new ItemAttr
		{
			factor = aFactor,
			type = aType,
			value = ItemAttr.calculateValue(aType, aFactor)
		};
	}

	/// <summary>
	/// Picks one of the 19 offensive types and scales it by factor; each random factory below works
	/// the same way with its own list.
	/// </summary>
	public static ItemAttr getRandomOffensiveInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getOffensiveAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	public static ItemAttr getRandomDefensiveInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getDefensiveAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	public static ItemAttr getRandomElementalDamageInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getElementalDamageAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	public static ItemAttr getRandomElementalResistInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getElementalResistAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	public static ItemAttr getRandomExtraInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getExtraAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	public static ItemAttr getRandomSpecialInstance(float factor)
	{
		ItemAttr.Type type = ItemAttr.getRandomTypeByList(ItemAttr.getSpecialAttrTypeList());
		return ItemAttr.getInstance(type, factor);
	}

	/// <summary>
	/// Recomputes value from the current type and factor, stores it in the field and returns it;
	/// needed after parseJSON or after factor is changed by hand.
	/// </summary>
	public int calculateValue()
	{
		this.value = ItemAttr.calculateValue(this.type, this.factor);
		return this.value;
	}

	/// <summary>
	/// Multiplies the factor by a constant for each type and rounds to the nearest int with
	/// Mathf.RoundToInt, so negative factors give negative values. For example, CriticalChance with
	/// factor 1.5 gives 30 × 1.5 = 45, and FireDmg with factor 2.2 gives 6 × 2.2 = 13.2, which
	/// rounds to 13. Unknown and any undefined enum number fall through the switch and return 0.
	/// </summary>
	public static int calculateValue(ItemAttr.Type aType, float aFactor)
	{
		int num = 0;
		switch (aType)
		{
		case ItemAttr.Type.CriticalChance:
			num = Mathf.RoundToInt(30f * aFactor);
			break;
		case ItemAttr.Type.StunChance:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.DodgeChance:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.RegenHp:
			num = Mathf.RoundToInt(2f * aFactor);
			break;
		case ItemAttr.Type.RegenMp:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.FireDmg:
		case ItemAttr.Type.IceDmg:
		case ItemAttr.Type.LightningDmg:
		case ItemAttr.Type.PoisonDmg:
			num = Mathf.RoundToInt(6f * aFactor);
			break;
		case ItemAttr.Type.FireResist:
		case ItemAttr.Type.IceResist:
		case ItemAttr.Type.LightningResist:
		case ItemAttr.Type.PoisonResist:
			num = Mathf.RoundToInt(40f * aFactor);
			break;
		case ItemAttr.Type.ExtraHp:
			num = Mathf.RoundToInt(50f * aFactor);
			break;
		case ItemAttr.Type.ExtraMp:
			num = Mathf.RoundToInt(12f * aFactor);
			break;
		case ItemAttr.Type.ExtraCon:
		case ItemAttr.Type.ExtraStr:
		case ItemAttr.Type.ExtraDex:
		case ItemAttr.Type.ExtraInt:
			num = Mathf.RoundToInt(3f * aFactor);
			break;
		case ItemAttr.Type.ExtraExp:
			num = Mathf.RoundToInt(50f * aFactor);
			break;
		case ItemAttr.Type.ExtraDamage:
			num = Mathf.RoundToInt(20f * aFactor);
			break;
		case ItemAttr.Type.Accuracy:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.AttackSpeed:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.ArmorClass:
			num = Mathf.RoundToInt(3f * aFactor);
			break;
		case ItemAttr.Type.MoveSpeed:
			num = Mathf.RoundToInt(20f * aFactor);
			break;
		case ItemAttr.Type.MagicalShield:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.PhysicalDamageReflection:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.MagicalDamageReflection:
			num = Mathf.RoundToInt(10f * aFactor);
			break;
		case ItemAttr.Type.Knockback:
			num = Mathf.RoundToInt(30f * aFactor);
			break;
		case ItemAttr.Type.Curse:
			num = Mathf.RoundToInt(20f * aFactor);
			break;
		case ItemAttr.Type.Slow:
			num = Mathf.RoundToInt(30f * aFactor);
			break;
		case ItemAttr.Type.BreakArmor:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.LifeSteal:
			num = Mathf.RoundToInt(3f * aFactor);
			break;
		case ItemAttr.Type.AbsorbMP:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.AbsorbCon:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.AbsorbStr:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.AbsorbDex:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.AbsorbInt:
			num = Mathf.RoundToInt(1f * aFactor);
			break;
		case ItemAttr.Type.Indestructible:
			// Indestructible ignores the factor entirely and always yields 999; isNoValue reports
			// it as having no value to show.
			num = 999;
			break;
		}
		return num;
	}

	/// <summary>
	/// Returns the localized adjective for a type, or null when the type has no adjective key. That
	/// covers the eight elemental damage and resist types as well as Unknown, so callers must check
	/// for null.
	/// </summary>
	public static string getRelatedAdjString(ItemAttr.Type aType)
	{
		string text = null;
		switch (aType)
		{
		case ItemAttr.Type.CriticalChance:
			text = "S_SUB_ADJ_CRITICAL";
			break;
		case ItemAttr.Type.StunChance:
			text = "S_SUB_ADJ_STUN";
			break;
		case ItemAttr.Type.DodgeChance:
			text = "S_SUB_ADJ_DODGE";
			break;
		case ItemAttr.Type.RegenHp:
			text = "S_SUB_ADJ_REGEN_HP";
			break;
		case ItemAttr.Type.RegenMp:
			text = "S_SUB_ADJ_REGEN_MP";
			break;
		case ItemAttr.Type.FireDmg:
		case ItemAttr.Type.IceDmg:
		case ItemAttr.Type.LightningDmg:
		case ItemAttr.Type.PoisonDmg:
			// Elemental types deliberately fall through to the null result below instead of having
			// their own adjective key.
			text = null;
			break;
		case ItemAttr.Type.FireResist:
		case ItemAttr.Type.IceResist:
		case ItemAttr.Type.LightningResist:
		case ItemAttr.Type.PoisonResist:
			text = null;
			break;
		case ItemAttr.Type.ExtraHp:
			text = "S_SUB_ADJ_EXTRA_HP";
			break;
		case ItemAttr.Type.ExtraMp:
			text = "S_SUB_ADJ_EXTRA_MP";
			break;
		case ItemAttr.Type.ExtraCon:
			text = "S_SUB_ADJ_EXTRA_CON";
			break;
		case ItemAttr.Type.ExtraStr:
			text = "S_SUB_ADJ_EXTRA_STR";
			break;
		case ItemAttr.Type.ExtraDex:
			text = "S_SUB_ADJ_EXTRA_DEX";
			break;
		case ItemAttr.Type.ExtraInt:
			text = "S_SUB_ADJ_EXTRA_INT";
			break;
		case ItemAttr.Type.ExtraExp:
			text = "S_SUB_ADJ_EXTRA_EXP";
			break;
		case ItemAttr.Type.ExtraDamage:
			text = "S_SUB_ADJ_EXTRA_DAMAGE";
			break;
		case ItemAttr.Type.Accuracy:
			text = "S_SUB_ADJ_ACCURACY";
			break;
		case ItemAttr.Type.AttackSpeed:
			text = "S_SUB_ADJ_ATTACK_SPEED";
			break;
		case ItemAttr.Type.ArmorClass:
			text = "S_SUB_ADJ_ARMOR_CLASS";
			break;
		case ItemAttr.Type.MoveSpeed:
			text = "S_SUB_ADJ_MOVE_SPEED";
			break;
		case ItemAttr.Type.MagicalShield:
			text = "S_SUB_ADJ_MAGIC_SHIELD";
			break;
		case ItemAttr.Type.PhysicalDamageReflection:
			text = "S_SUB_ADJ_PHY_DMG_REFLECTION";
			break;
		case ItemAttr.Type.MagicalDamageReflection:
			text = "S_SUB_ADJ_MAG_DMG_REFLECTION";
			break;
		case ItemAttr.Type.Knockback:
			text = "S_SUB_ADJ_KNOCKBACK";
			break;
		case ItemAttr.Type.Curse:
			text = "S_SUB_ADJ_CURSE";
			break;
		case ItemAttr.Type.Slow:
			text = "S_SUB_ADJ_SLOW";
			break;
		case ItemAttr.Type.BreakArmor:
			text = "S_SUB_ADJ_BREAK_ARMOR";
			break;
		case ItemAttr.Type.LifeSteal:
			text = "S_SUB_ADJ_LIFE_STEAL";
			break;
		case ItemAttr.Type.AbsorbMP:
			text = "S_SUB_ADJ_ABSORB_MP";
			break;
		case ItemAttr.Type.AbsorbCon:
			text = "S_SUB_ADJ_ABSORB_CON";
			break;
		case ItemAttr.Type.AbsorbStr:
			text = "S_SUB_ADJ_ABSORB_STR";
			break;
		case ItemAttr.Type.AbsorbDex:
			text = "S_SUB_ADJ_ABSORB_DEX";
			break;
		case ItemAttr.Type.AbsorbInt:
			text = "S_SUB_ADJ_ABSORB_INT";
			break;
		case ItemAttr.Type.Indestructible:
			text = "S_SUB_ADJ_INDESTRUCTIBLE";
			break;
		}
		// Only a real key is passed to Utils.getString; a null key skips the lookup and returns
		// null.
		if (text != null)
		{
			return Utils.getString(text, new object[0]);
		}
		return null;
	}

	/// <summary>
	/// Returns a new list of the 39 types in enum order, from CriticalChance to Indestructible,
	/// leaving out Unknown.
	/// </summary>
	public static List<ItemAttr.Type> getAllTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		for (int i = 0; i < 39; i++)
		{
			// Shifting by one skips Unknown, which is value 0.
			ItemAttr.Type item = (ItemAttr.Type)(i + 1);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Each call builds a fresh list, so callers may change it without affecting later calls. The
	/// 19 offensive types include all four elemental damage types, the four stat absorb types,
	/// AbsorbMP and LifeSteal.
	/// </summary>
	public static List<ItemAttr.Type> getOffensiveAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.FireDmg);
		list.Add(ItemAttr.Type.IceDmg);
		list.Add(ItemAttr.Type.LightningDmg);
		list.Add(ItemAttr.Type.PoisonDmg);
		list.Add(ItemAttr.Type.ExtraDamage);
		list.Add(ItemAttr.Type.Accuracy);
		list.Add(ItemAttr.Type.AttackSpeed);
		list.Add(ItemAttr.Type.CriticalChance);
		list.Add(ItemAttr.Type.StunChance);
		list.Add(ItemAttr.Type.Knockback);
		list.Add(ItemAttr.Type.Curse);
		list.Add(ItemAttr.Type.Slow);
		list.Add(ItemAttr.Type.BreakArmor);
		list.Add(ItemAttr.Type.LifeSteal);
		list.Add(ItemAttr.Type.AbsorbMP);
		list.Add(ItemAttr.Type.AbsorbCon);
		list.Add(ItemAttr.Type.AbsorbStr);
		list.Add(ItemAttr.Type.AbsorbDex);
		list.Add(ItemAttr.Type.AbsorbInt);
		return list;
	}

	/// <summary>
	/// Holds 12 types, including the four elemental resists. None of them appear in the offensive,
	/// extra or special lists.
	/// </summary>
	public static List<ItemAttr.Type> getDefensiveAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.FireResist);
		list.Add(ItemAttr.Type.IceResist);
		list.Add(ItemAttr.Type.LightningResist);
		list.Add(ItemAttr.Type.PoisonResist);
		list.Add(ItemAttr.Type.DodgeChance);
		list.Add(ItemAttr.Type.RegenHp);
		list.Add(ItemAttr.Type.RegenMp);
		list.Add(ItemAttr.Type.ArmorClass);
		list.Add(ItemAttr.Type.MoveSpeed);
		list.Add(ItemAttr.Type.MagicalShield);
		list.Add(ItemAttr.Type.MagicalDamageReflection);
		list.Add(ItemAttr.Type.PhysicalDamageReflection);
		return list;
	}

	/// <summary>
	/// Subset of the offensive list; drives getRandomElementalDamageInstance and isElementalDamage.
	/// </summary>
	public static List<ItemAttr.Type> getElementalDamageAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.FireDmg);
		list.Add(ItemAttr.Type.IceDmg);
		list.Add(ItemAttr.Type.LightningDmg);
		list.Add(ItemAttr.Type.PoisonDmg);
		return list;
	}

	/// <summary>
	/// Subset of the defensive list; drives getRandomElementalResistInstance and isElementalResist.
	/// </summary>
	public static List<ItemAttr.Type> getElementalResistAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.FireResist);
		list.Add(ItemAttr.Type.IceResist);
		list.Add(ItemAttr.Type.LightningResist);
		list.Add(ItemAttr.Type.PoisonResist);
		return list;
	}

	/// <summary>
	/// Holds only the four stat absorbs. AbsorbMP is not in it, so AbsorbMP neither costs 2 enchant
	/// capacity nor takes the absorb branch of getDescription.
	/// </summary>
	public static List<ItemAttr.Type> getAbsorbAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.AbsorbCon);
		list.Add(ItemAttr.Type.AbsorbStr);
		list.Add(ItemAttr.Type.AbsorbDex);
		list.Add(ItemAttr.Type.AbsorbInt);
		return list;
	}

	/// <summary>
	/// Holds the seven Extra types, including ExtraHp, ExtraMp and ExtraExp. ExtraDamage is not
	/// here; it sits in the offensive list instead.
	/// </summary>
	public static List<ItemAttr.Type> getExtraAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.ExtraCon);
		list.Add(ItemAttr.Type.ExtraStr);
		list.Add(ItemAttr.Type.ExtraDex);
		list.Add(ItemAttr.Type.ExtraInt);
		list.Add(ItemAttr.Type.ExtraHp);
		list.Add(ItemAttr.Type.ExtraMp);
		list.Add(ItemAttr.Type.ExtraExp);
		return list;
	}

	/// <summary>
	/// Indestructible is the only special type.
	/// </summary>
	public static List<ItemAttr.Type> getSpecialAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		list.Add(ItemAttr.Type.Indestructible);
		return list;
	}

	/// <summary>
	/// Lists the real types that are absent from the game's unlocked list, in enum order.
	/// Duplicates in the unlocked list do not matter to the Contains test.
	/// </summary>
	public static List<ItemAttr.Type> getLockedAttrTypeList()
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		List<ItemAttr.Type> unlockedItemAttrTypes = GameData.instance.getUnlockedItemAttrTypes();
		// When the unlocked list already holds 39 or more entries, the scan is skipped and an
		// empty list is returned.
		if (unlockedItemAttrTypes.Count < 39)
		{
			for (int i = 0; i < 39; i++)
			{
				ItemAttr.Type type = (ItemAttr.Type)(i + 1);
				if (!unlockedItemAttrTypes.Contains(type))
				{
					list.Add(type);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Picks one still-locked type at random without unlocking it, and returns Unknown once every
	/// type is unlocked. The caller must record the unlock itself.
	/// </summary>
	public static ItemAttr.Type getNewUnlockedAttrType()
	{
		ItemAttr.Type result = ItemAttr.Type.Unknown;
		List<ItemAttr.Type> lockedAttrTypeList = ItemAttr.getLockedAttrTypeList();
		if (lockedAttrTypeList.Count > 0)
		{
			int index = Utils.randomInt(lockedAttrTypeList.Count);
			result = lockedAttrTypeList[index];
		}
		return result;
	}

	/// <summary>
	/// Draws one entry using Utils.randomInt(list.Count) as the index. An empty list throws from
	/// the indexer whatever index is drawn, so every caller must pass a non-empty list; all the
	/// lists built in this class are non-empty.
	/// </summary>
	public static ItemAttr.Type getRandomTypeByList(List<ItemAttr.Type> list)
	{
		int num = list.Count;
		int index = Utils.randomInt(num);
		return list[index];
	}

	/// <summary>
	/// Each is* predicate rebuilds its category list and does a linear Contains. Because the lists
	/// overlap, one type can pass several tests; for example, FireDmg passes both isOffensive and
	/// isElementalDamage.
	/// </summary>
	public static bool isOffensive(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> offensiveAttrTypeList = ItemAttr.getOffensiveAttrTypeList();
		return offensiveAttrTypeList.Contains(aType);
	}

	public static bool isDefensive(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> defensiveAttrTypeList = ItemAttr.getDefensiveAttrTypeList();
		return defensiveAttrTypeList.Contains(aType);
	}

	public static bool isElementalDamage(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> elementalDamageAttrTypeList = ItemAttr.getElementalDamageAttrTypeList();
		return elementalDamageAttrTypeList.Contains(aType);
	}

	public static bool isElementalResist(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> elementalResistAttrTypeList = ItemAttr.getElementalResistAttrTypeList();
		return elementalResistAttrTypeList.Contains(aType);
	}

	public static bool isExtra(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> extraAttrTypeList = ItemAttr.getExtraAttrTypeList();
		return extraAttrTypeList.Contains(aType);
	}

	public static bool isAbsorbAttributes(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> absorbAttrTypeList = ItemAttr.getAbsorbAttrTypeList();
		return absorbAttrTypeList.Contains(aType);
	}

	public static bool isSpecial(ItemAttr.Type aType)
	{
		List<ItemAttr.Type> specialAttrTypeList = ItemAttr.getSpecialAttrTypeList();
		return specialAttrTypeList.Contains(aType);
	}

	/// <summary>
	/// Instance shortcut that tests this attribute's own type.
	/// </summary>
	public bool isValuePercentage()
	{
		return ItemAttr.isValuePercentage(this.type);
	}

	/// <summary>
	/// True for 17 types whose value is shown as tenths of a percent (value 45 is shown as "4.5%").
	/// The rest, such as ExtraHp or ArmorClass, are shown as points in getDescription.
	/// </summary>
	public static bool isValuePercentage(ItemAttr.Type aType)
	{
		bool result = false;
		switch (aType)
		{
		case ItemAttr.Type.CriticalChance:
		case ItemAttr.Type.StunChance:
		case ItemAttr.Type.DodgeChance:
		case ItemAttr.Type.FireResist:
		case ItemAttr.Type.IceResist:
		case ItemAttr.Type.LightningResist:
		case ItemAttr.Type.PoisonResist:
		case ItemAttr.Type.ExtraExp:
		case ItemAttr.Type.ExtraDamage:
		case ItemAttr.Type.Accuracy:
		case ItemAttr.Type.AttackSpeed:
		case ItemAttr.Type.Knockback:
		case ItemAttr.Type.Curse:
		case ItemAttr.Type.Slow:
		case ItemAttr.Type.MoveSpeed:
		case ItemAttr.Type.PhysicalDamageReflection:
		case ItemAttr.Type.MagicalDamageReflection:
			result = true;
			break;
		}
		return result;
	}

	public bool isNoValue()
	{
		return ItemAttr.isNoValue(this.type);
	}

	/// <summary>
	/// Only Indestructible counts as having no value; every other type, Unknown included, returns
	/// false.
	/// </summary>
	public static bool isNoValue(ItemAttr.Type aType)
	{
		bool result = false;
		if (aType != ItemAttr.Type.Indestructible)
		{
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Three groups of types return true, 25 in all. LifeSteal, Knockback, Curse, Slow, BreakArmor,
	/// MagicalShield, both reflections, all five absorbs, Indestructible and Unknown return false.
	/// </summary>
	public static bool isAbleToAdjustItem(ItemAttr.Type aType)
	{
		bool result = false;
		switch (aType)
		{
		case ItemAttr.Type.ExtraHp:
		case ItemAttr.Type.ExtraMp:
		case ItemAttr.Type.ExtraCon:
		case ItemAttr.Type.ExtraStr:
		case ItemAttr.Type.ExtraDex:
		case ItemAttr.Type.ExtraInt:
		case ItemAttr.Type.ExtraExp:
			result = true;
			break;
		case ItemAttr.Type.CriticalChance:
		case ItemAttr.Type.StunChance:
		case ItemAttr.Type.FireDmg:
		case ItemAttr.Type.IceDmg:
		case ItemAttr.Type.LightningDmg:
		case ItemAttr.Type.PoisonDmg:
		case ItemAttr.Type.ExtraDamage:
		case ItemAttr.Type.Accuracy:
		case ItemAttr.Type.AttackSpeed:
			result = true;
			break;
		case ItemAttr.Type.DodgeChance:
		case ItemAttr.Type.RegenHp:
		case ItemAttr.Type.RegenMp:
		case ItemAttr.Type.FireResist:
		case ItemAttr.Type.IceResist:
		case ItemAttr.Type.LightningResist:
		case ItemAttr.Type.PoisonResist:
		case ItemAttr.Type.ArmorClass:
		case ItemAttr.Type.MoveSpeed:
			result = true;
			break;
		}
		return result;
	}

	/// <summary>
	/// Marks the four types whose localized names get a leading space before the value in Asian
	/// languages, as getDescription applies.
	/// </summary>
	public static bool isEnglishSuffixName(ItemAttr.Type aType)
	{
		bool result = false;
		switch (aType)
		{
		case ItemAttr.Type.RegenHp:
		case ItemAttr.Type.RegenMp:
		case ItemAttr.Type.ExtraHp:
		case ItemAttr.Type.ExtraMp:
			result = true;
			break;
		}
		return result;
	}

	public ItemMaterial.Type getRequiredMaterialType()
	{
		return ItemAttr.getRequiredMaterialType(this.type);
	}

	/// <summary>
	/// Maps each type to the material it requires. The mapping is many-to-one: FeatherManticore
	/// serves both CriticalChance and ExtraDamage, and FeatherPhoenix serves both regen types. A
	/// material therefore cannot be mapped back to a unique type. Unknown yields
	/// ItemMaterial.Type.Unknown.
	/// </summary>
	public static ItemMaterial.Type getRequiredMaterialType(ItemAttr.Type aType)
	{
		ItemMaterial.Type result = ItemMaterial.Type.Unknown;
		switch (aType)
		{
		case ItemAttr.Type.CriticalChance:
			result = ItemMaterial.Type.FeatherManticore;
			break;
		case ItemAttr.Type.StunChance:
			result = ItemMaterial.Type.FeatherOwlbear;
			break;
		case ItemAttr.Type.DodgeChance:
			result = ItemMaterial.Type.FeatherGriffin;
			break;
		case ItemAttr.Type.RegenHp:
			result = ItemMaterial.Type.FeatherPhoenix;
			break;
		case ItemAttr.Type.RegenMp:
			result = ItemMaterial.Type.FeatherPhoenix;
			break;
		case ItemAttr.Type.FireDmg:
			result = ItemMaterial.Type.CrystalRed;
			break;
		case ItemAttr.Type.IceDmg:
			result = ItemMaterial.Type.CrystalBlue;
			break;
		case ItemAttr.Type.LightningDmg:
			result = ItemMaterial.Type.CrystalYellow;
			break;
		case ItemAttr.Type.PoisonDmg:
			result = ItemMaterial.Type.CrystalGreen;
			break;
		case ItemAttr.Type.FireResist:
			result = ItemMaterial.Type.HeatOfTreeRed;
			break;
		case ItemAttr.Type.IceResist:
			result = ItemMaterial.Type.HeatOfTreeBlue;
			break;
		case ItemAttr.Type.LightningResist:
			result = ItemMaterial.Type.HeatOfTreeYellow;
			break;
		case ItemAttr.Type.PoisonResist:
			result = ItemMaterial.Type.HeatOfTreeGreen;
			break;
		case ItemAttr.Type.ExtraCon:
			result = ItemMaterial.Type.RuneStoneFehu;
			break;
		case ItemAttr.Type.ExtraStr:
			result = ItemMaterial.Type.RuneStoneRaido;
			break;
		case ItemAttr.Type.ExtraDex:
			result = ItemMaterial.Type.RuneStoneJera;
			break;
		case ItemAttr.Type.ExtraInt:
			result = ItemMaterial.Type.RuneStoneAlgiz;
			break;
		case ItemAttr.Type.ExtraHp:
			result = ItemMaterial.Type.RuneStoneMannaz;
			break;
		case ItemAttr.Type.ExtraMp:
			result = ItemMaterial.Type.RuneStoneOthila;
			break;
		case ItemAttr.Type.ExtraExp:
			result = ItemMaterial.Type.RuneStoneBerkana;
			break;
		case ItemAttr.Type.ExtraDamage:
			result = ItemMaterial.Type.FeatherManticore;
			break;
		case ItemAttr.Type.Accuracy:
			result = ItemMaterial.Type.FeatherAngel;
			break;
		case ItemAttr.Type.AttackSpeed:
			result = ItemMaterial.Type.FeatherAngel;
			break;
		case ItemAttr.Type.ArmorClass:
			result = ItemMaterial.Type.FeatherGriffin;
			break;
		case ItemAttr.Type.MoveSpeed:
			result = ItemMaterial.Type.FeatherThunderBird;
			break;
		case ItemAttr.Type.MagicalShield:
			result = ItemMaterial.Type.RuneStoneRaido;
			break;
		case ItemAttr.Type.PhysicalDamageReflection:
			result = ItemMaterial.Type.RuneStoneAlgiz;
			break;
		case ItemAttr.Type.MagicalDamageReflection:
			result = ItemMaterial.Type.RuneStoneBerkana;
			break;
		case ItemAttr.Type.Knockback:
			result = ItemMaterial.Type.RuneStoneFehu;
			break;
		case ItemAttr.Type.Curse:
			result = ItemMaterial.Type.RuneStoneJera;
			break;
		case ItemAttr.Type.Slow:
			result = ItemMaterial.Type.RuneStoneOthila;
			break;
		case ItemAttr.Type.BreakArmor:
			result = ItemMaterial.Type.RuneStoneMannaz;
			break;
		case ItemAttr.Type.LifeSteal:
			result = ItemMaterial.Type.MagicalDustOrange;
			break;
		case ItemAttr.Type.AbsorbMP:
			result = ItemMaterial.Type.MagicalDustPurple;
			break;
		case ItemAttr.Type.AbsorbCon:
			result = ItemMaterial.Type.MagicalDustGreen;
			break;
		case ItemAttr.Type.AbsorbStr:
			result = ItemMaterial.Type.MagicalDustRed;
			break;
		case ItemAttr.Type.AbsorbDex:
			result = ItemMaterial.Type.MagicalDustYellow;
			break;
		case ItemAttr.Type.AbsorbInt:
			result = ItemMaterial.Type.MagicalDustBlue;
			break;
		case ItemAttr.Type.Indestructible:
			result = ItemMaterial.Type.MagicalStoneLeo;
			break;
		}
		return result;
	}

	public string getName()
	{
		return ItemAttr.getName(this.type, false);
	}

	/// <summary>
	/// Formats a value held in tenths as a percent with precise decimals; for example, val 45 with
	/// precise 1 gives "4.5%", and with precise 0 gives "5%" under standard float formatting.
	/// </summary>
	private static string getPercentageValueStr(int val, int precise = 0)
	{
		string format = "F" + precise;
		return ((float)val / 10f).ToString(format) + "%";
	}

	/// <summary>
	/// Appends a trailing space only for non-Asian languages, so the prefix joins directly to the
	/// following word in Asian scripts.
	/// </summary>
	private static string getExtraPrefix()
	{
		string text = Utils.getString("S_EXTRA", new object[0]);
		if (!GameManager.isAsiaLanguage())
		{
			text += " ";
		}
		return text;
	}

	/// <summary>
	/// Builds the localized display name piece by piece, starting from an empty string, so Unknown
	/// returns "". bForEnchant only affects the six Extra stat types Hp, Mp, Con, Str, Dex and Int,
	/// which then get the increase prefix; ExtraExp ignores it.
	/// </summary>
	public static string getName(ItemAttr.Type aType, bool bForEnchant = false)
	{
		string text = string.Empty;
		switch (aType)
		{
		case ItemAttr.Type.CriticalChance:
			text += Utils.getString("S_ATTR_CRITICAL_HIT_CHANCE", new object[0]);
			break;
		case ItemAttr.Type.StunChance:
			text += Utils.getString("S_ATTR_STUN_CHANCE", new object[0]);
			break;
		case ItemAttr.Type.LifeSteal:
			text += Utils.getString("S_ATTR_LIFE_STEAL", new object[0]);
			break;
		case ItemAttr.Type.DodgeChance:
			text += Utils.getString("S_ATTR_DODGE", new object[0]);
			break;
		case ItemAttr.Type.RegenHp:
			text += Utils.getString("S_ATTR_REGEN_HP", new object[0]);
			break;
		case ItemAttr.Type.RegenMp:
			text += Utils.getString("S_ATTR_REGEN_MP", new object[0]);
			break;
		case ItemAttr.Type.FireDmg:
			text += Utils.getString("S_ELEMENTAL_ADJ_FIRE", new object[0]);
			// Elemental names join an element adjective and a noun, with a space between them only
			// in non-Asian languages; all eight elemental cases repeat this pattern.
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_DAMAGE", new object[0]);
			break;
		case ItemAttr.Type.IceDmg:
			text += Utils.getString("S_ELEMENTAL_ADJ_ICE", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_DAMAGE", new object[0]);
			break;
		case ItemAttr.Type.LightningDmg:
			text += Utils.getString("S_ELEMENTAL_ADJ_LIGHTNING", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_DAMAGE", new object[0]);
			break;
		case ItemAttr.Type.PoisonDmg:
			text += Utils.getString("S_ELEMENTAL_ADJ_POISON", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_DAMAGE", new object[0]);
			break;
		case ItemAttr.Type.FireResist:
			text += Utils.getString("S_ELEMENTAL_ADJ_FIRE", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_RESIST", new object[0]);
			break;
		case ItemAttr.Type.IceResist:
			text += Utils.getString("S_ELEMENTAL_ADJ_ICE", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_RESIST", new object[0]);
			break;
		case ItemAttr.Type.LightningResist:
			text += Utils.getString("S_ELEMENTAL_ADJ_LIGHTNING", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_RESIST", new object[0]);
			break;
		case ItemAttr.Type.PoisonResist:
			text += Utils.getString("S_ELEMENTAL_ADJ_POISON", new object[0]);
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_RESIST", new object[0]);
			break;
		case ItemAttr.Type.ExtraHp:
			// The increase prefix adds its own trailing space based on isEnglish, not
			// isAsiaLanguage like the other joins in this method.
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_HP", new object[0]);
			break;
		case ItemAttr.Type.ExtraMp:
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_MP", new object[0]);
			break;
		case ItemAttr.Type.ExtraCon:
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_CON", new object[0]);
			break;
		case ItemAttr.Type.ExtraStr:
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_STR", new object[0]);
			break;
		case ItemAttr.Type.ExtraDex:
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_DEX", new object[0]);
			break;
		case ItemAttr.Type.ExtraInt:
			if (bForEnchant)
			{
				text += ItemAttr.getIncreasePrefix(false);
			}
			text += Utils.getString("S_INT", new object[0]);
			break;
		case ItemAttr.Type.ExtraExp:
			text += Utils.getString("S_ATTR_EXTRA_EXP", new object[0]);
			break;
		case ItemAttr.Type.ExtraDamage:
			// These five types use the shared extra prefix instead of a dedicated key for the
			// whole phrase.
			text = text + ItemAttr.getExtraPrefix() + Utils.getString("S_ATTR_WEAPON_DAMAGE", new object[0]);
			break;
		case ItemAttr.Type.Accuracy:
			text = text + ItemAttr.getExtraPrefix() + Utils.getString("S_ATTR_ACCURACY", new object[0]);
			break;
		case ItemAttr.Type.AttackSpeed:
			text = text + ItemAttr.getExtraPrefix() + Utils.getString("S_ATTR_ATTACK_SPEED", new object[0]);
			break;
		case ItemAttr.Type.ArmorClass:
			text = text + ItemAttr.getExtraPrefix() + Utils.getString("S_ATTR_ARMOR_CLASS", new object[0]);
			break;
		case ItemAttr.Type.MoveSpeed:
			text = text + ItemAttr.getExtraPrefix() + Utils.getString("S_ATTR_MOVE_SPEED", new object[0]);
			break;
		case ItemAttr.Type.MagicalShield:
			text += Utils.getString("S_ATTR_MAGICAL_SHIELD", new object[0]);
			break;
		case ItemAttr.Type.PhysicalDamageReflection:
			text += Utils.getString("S_ATTR_PHYSICAL_DAMAGE_REFLECTION", new object[0]);
			break;
		case ItemAttr.Type.MagicalDamageReflection:
			text += Utils.getString("S_ATTR_MAGICAL_DAMAGE_REFLECTION", new object[0]);
			break;
		case ItemAttr.Type.Knockback:
			text += Utils.getString("S_ATTR_KNOCKBACK", new object[0]);
			break;
		case ItemAttr.Type.Curse:
			text += Utils.getString("S_ATTR_CURSE", new object[0]);
			break;
		case ItemAttr.Type.Slow:
			text += Utils.getString("S_ATTR_SLOW", new object[0]);
			break;
		case ItemAttr.Type.BreakArmor:
			text += Utils.getString("S_ATTR_BREAK_ARMOR", new object[0]);
			break;
		case ItemAttr.Type.AbsorbMP:
			text += Utils.getString("S_ATTR_ABSORB_MP", new object[0]);
			break;
		case ItemAttr.Type.AbsorbCon:
			text += Utils.getString("S_ATTR_ABSORB_CON", new object[0]);
			break;
		case ItemAttr.Type.AbsorbStr:
			text += Utils.getString("S_ATTR_ABSORB_STR", new object[0]);
			break;
		case ItemAttr.Type.AbsorbDex:
			text += Utils.getString("S_ATTR_ABSORB_DEX", new object[0]);
			break;
		case ItemAttr.Type.AbsorbInt:
			text += Utils.getString("S_ATTR_ABSORB_INT", new object[0]);
			break;
		case ItemAttr.Type.Indestructible:
			text += Utils.getString("S_ATTR_INDESTRUCTIBLE", new object[0]);
			break;
		}
		return text;
	}

	/// <summary>
	/// Builds the enchant help text for a type using the factor of relatedItem, which is
	/// dereferenced and so must not be null. The value is formatted as a percent or as points,
	/// inserted with the name into S_ENCHANT_ATTR_INFO, and then extended or replaced for certain
	/// types. Finally a capacity note is appended when the type costs more than 1.
	/// </summary>
	public static string getDescription(ItemAttr.Type aType, Item relatedItem)
	{
		string name = ItemAttr.getName(aType, false);
		// The value is computed from the item's factor, not taken from any stored ItemAttr, so the
		// text previews what this item would get.
		float attrFactor = relatedItem.getAttrFactor();
		int value = ItemAttr.calculateValue(aType, attrFactor);
		string text = string.Empty;
		// Percent types divide by 10 with one decimal place; for example, Slow with factor 1.0
		// gives value 30 and text "3.0%".
		if (ItemAttr.isValuePercentage(aType))
		{
			text = ((float)value / 10f).ToString("F1") + "%";
		}
		else
		{
			// Point types produce, for example, "13" followed by a space in non-Asian languages,
			// then the S_POINTS string formatted with the same value.
			text = value.ToString();
			if (!GameManager.isAsiaLanguage())
			{
				text += " ";
			}
			text += Utils.getString("S_POINTS", new object[]
			{
				value
			});
		}
		// Gives a separating space in Asian languages only for the four types whose names are
		// marked as English-suffix.
		if (GameManager.isAsiaLanguage() && ItemAttr.isEnglishSuffixName(aType))
		{
			text = " " + text;
		}
		string text2 = Utils.getString("S_ENCHANT_ATTR_INFO", new object[]
		{
			name,
			text
		});
		// Separator between the base line and any extra sentence: a space, or nothing in Asian
		// languages.
		string text3 = (!GameManager.isAsiaLanguage()) ? " " : string.Empty;
		if (aType == ItemAttr.Type.CriticalChance)
		{
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_CRITICAL_HIT", new object[0]);
		}
		else if (aType == ItemAttr.Type.StunChance)
		{
			int defaultDuration = Effect.getDefaultDuration(ItemAttr.getRelatedEffectType(aType));
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_STUN", new object[]
			{
				defaultDuration
			});
		}
		else if (aType == ItemAttr.Type.Curse)
		{
			int defaultDuration2 = Effect.getDefaultDuration(ItemAttr.getRelatedEffectType(aType));
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_CURSE", new object[]
			{
				defaultDuration2
			});
		}
		else if (aType == ItemAttr.Type.Slow)
		{
			int defaultDuration3 = Effect.getDefaultDuration(ItemAttr.getRelatedEffectType(aType));
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_SLOW", new object[]
			{
				defaultDuration3
			});
		}
		else if (aType == ItemAttr.Type.BreakArmor)
		{
			int defaultDuration4 = Effect.getDefaultDuration(ItemAttr.getRelatedEffectType(aType));
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_BREAK_ARMOR", new object[]
			{
				defaultDuration4
			});
		}
		else if (ItemAttr.isAbsorbAttributes(aType))
		{
			int defaultDuration5 = Effect.getDefaultDuration(ItemAttr.getRelatedEffectType(aType));
			text2 = text2 + text3 + Utils.getString("S_ENCHANT_ATTR_INFO_ABSORB_ATTRBIUTE", new object[]
			{
				defaultDuration5
			});
		}
		else if (aType == ItemAttr.Type.MagicalShield)
		{
			// MagicalShield and Indestructible replace the whole text, dropping the name and value
			// built above; the shield text takes the fixed arguments 45 and "50".
			string text4 = 50f.ToString("F0");
			text2 = Utils.getString("S_ENCHANT_ATTR_INFO_MAGICAL_SHIELD", new object[]
			{
				45,
				text4
			});
		}
		else if (aType == ItemAttr.Type.Indestructible)
		{
			text2 = Utils.getString("S_ENCHANT_ATTR_INFO_INDESTRUCTIBLE", new object[0]);
		}
		// Only types costing more than the default 1 get the extra paragraph, separated by a blank
		// line; for example, PhysicalDamageReflection adds it with 2.
		int consumedEnchantCapacity = ItemAttr.getConsumedEnchantCapacity(aType);
		if (consumedEnchantCapacity > 1)
		{
			text2 = text2 + "\n\n" + Utils.getString("S_ENCHANT_ATTR_INFO_CONSUME_ENCHANT_CAPACITY", new object[]
			{
				consumedEnchantCapacity
			});
		}
		return text2;
	}

	/// <summary>
	/// Only eight types map to an Effect; everything else, including LifeSteal and AbsorbMP,
	/// returns Effect.Type.Unknown. The stat absorb types map to the matching Incr effect, which is
	/// whose duration getDescription shows.
	/// </summary>
	public static Effect.Type getRelatedEffectType(ItemAttr.Type aType)
	{
		Effect.Type result = Effect.Type.Unknown;
		switch (aType)
		{
		case ItemAttr.Type.StunChance:
			result = Effect.Type.Stunned;
			break;
		case ItemAttr.Type.Curse:
			result = Effect.Type.Curse;
			break;
		case ItemAttr.Type.Slow:
			result = Effect.Type.Slow;
			break;
		case ItemAttr.Type.BreakArmor:
			result = Effect.Type.BreakArmor;
			break;
		case ItemAttr.Type.AbsorbCon:
			result = Effect.Type.IncrCon;
			break;
		case ItemAttr.Type.AbsorbStr:
			result = Effect.Type.IncrStr;
			break;
		case ItemAttr.Type.AbsorbDex:
			result = Effect.Type.IncrDex;
			break;
		case ItemAttr.Type.AbsorbInt:
			result = Effect.Type.IncrInt;
			break;
		}
		return result;
	}

	/// <summary>
	/// Instance shortcut that looks up the capacity cost of this attribute's own type.
	/// </summary>
	public int getConsumedEnchantCapacity()
	{
		return ItemAttr.getConsumedEnchantCapacity(this.type);
	}

	/// <summary>
	/// The default cost is 1. The four stat absorbs and both reflection types cost 2, and
	/// Indestructible costs 4; the absorb test runs first, but the groups do not overlap.
	/// </summary>
	public static int getConsumedEnchantCapacity(ItemAttr.Type aType)
	{
		int result = 1;
		if (ItemAttr.isAbsorbAttributes(aType) || aType == ItemAttr.Type.PhysicalDamageReflection || aType == ItemAttr.Type.MagicalDamageReflection)
		{
			result = 2;
		}
		else if (aType == ItemAttr.Type.Indestructible)
		{
			result = 4;
		}
		return result;
	}

	/// <summary>
	/// bShorter picks the short key; every call shown in this class passes false. The trailing
	/// space is added only when GameManager.isEnglish() is true.
	/// </summary>
	private static string getIncreasePrefix(bool bShorter = false)
	{
		string aKey = (!bShorter) ? "S_INCREASE" : "S_INCREASE_SHORT";
		return Utils.getString(aKey, new object[0]) + ((!GameManager.isEnglish()) ? string.Empty : " ");
	}

	/// <summary>
	/// Writes type as its int, factor widened to double, and the cached value. parseJSON reads the
	/// same three keys back.
	/// </summary>
	public override LitJson.JsonData toJSON()
	{
		LitJson.JsonData jsonData = new LitJson.JsonData();
		jsonData["type"] = new LitJson.JsonData((int)this.type);
		jsonData["factor"] = new LitJson.JsonData((double)this.factor);
		jsonData["value"] = new LitJson.JsonData(this.value);
		return jsonData;
	}

	/// <summary>
	/// Returns true when all three fields are read, and false after logging any exception. Fields
	/// assigned before the failing read keep their new values, so a failed parse can leave the
	/// object partly updated.
	/// </summary>
	public override bool parseJSON(LitJson.JsonData obj)
	{
		try
		{
			// The int is cast without range checks; a number outside the enum is kept as is and
			// gets 0 from calculateValue and empty or default results from the lookups.
			this.type = (ItemAttr.Type)obj["type"].AsInt;
			// factor is read back with its fractional part, matching the double that toJSON
			// writes. value is read from its own field and not recomputed, so
			// the loaded value and factor can disagree until calculateValue() runs.
			this.factor = obj["factor"].AsFloat;
			this.value = obj["value"].AsInt;
			return true;
		}
		catch (Exception ex)
		{
			// The exception is swallowed after logging, so callers learn of the failure only from
			// the false return.
			Utils.logError("get exception: " + ex);
		}
		return false;
	}

	/// <summary>
	/// Numbering matters: each value is stored as its int by toJSON, and the loops over 1 to 39
	/// depend on these positions. Inserting or reordering members would change what saved data and
	/// those loops refer to.
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// Value 0 serves as the "none" result of getNewUnlockedAttrType and is never produced by
		/// getAllTypeList.
		/// </summary>
		Unknown,
		CriticalChance,
		StunChance,
		LifeSteal,
		DodgeChance,
		RegenHp,
		RegenMp,
		FireDmg,
		IceDmg,
		LightningDmg,
		PoisonDmg,
		FireResist,
		IceResist,
		LightningResist,
		PoisonResist,
		ExtraHp,
		ExtraMp,
		ExtraCon,
		ExtraStr,
		ExtraDex,
		ExtraInt,
		ExtraExp,
		ExtraDamage,
		Accuracy,
		AttackSpeed,
		Knockback,
		Curse,
		Slow,
		BreakArmor,
		ArmorClass,
		MoveSpeed,
		MagicalShield,
		PhysicalDamageReflection,
		MagicalDamageReflection,
		AbsorbMP,
		AbsorbCon,
		AbsorbStr,
		AbsorbDex,
		AbsorbInt,
		Indestructible
	}
}
