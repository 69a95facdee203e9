using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// A spell at a level. Its values come from the magic data of its type; perform spends the mana
/// and lets the scene's MagicSystem play the spell.
/// </summary>
public class Magic
{
	public enum Kind {
		Unknown			= 0,
		Destructive		= 1,
		Postive			= 2,
		Summon			= 3
	}

	/// <summary>
	/// Destructive 1-5, positive 6-9, summon 10-13, each block consecutive. Slash and Ice_Bolt
	/// name the first destructive spell, Healings the first positive and Special_Moves the first
	/// summon.
	/// </summary>
	public enum Type {
		Unknown				= 0,
		None				= 0,
		NONE				= 0,

		Arrow_Rain			= 1,
		Meteor				= 2,
		Icicle				= 3,
		Chain_Lightning		= 4,
		Swarm				= 5,

		Heal				= 6,
		Cure_Chain			= 7,
		Rejuvenation		= 8,
		Resurrect			= 9,

		Summon_Bat			= 10,
		Summon_Imp			= 11,
		Summon_Hellhound	= 12,
		Summon_Dragon		= 13,

		Slash				= Arrow_Rain,
		Ice_Bolt			= Arrow_Rain,
		Healings			= Heal,
		Special_Moves		= Summon_Bat,
	}

	public const int TOTAL_TYPE = 13;
	public const int MAX_LEVEL = 5;

	public Magic.Type type;
	public int level = 1;
	public string name;
	public float range;
	public int targetNumber = 1;
	public float effectFactor;
	public int effectTime;
	public int cooldownTime;
	public int manaCost;

	public MagicSystem magicSystem;

	public Magic()
	{
	}

	public override string ToString()
	{
		return "[Magic: " + type + "] level: " + level + ", range: " + range + ", targets: " + targetNumber + ", effect: " + effectFactor + ", mana: " + manaCost;
	}

	/// <summary>
	/// Keys of the magic data: range (float), targetNumber, effectFactor (float), effectTime,
	/// cooldownTime, manaCost.
	/// </summary>
	public static Magic getInstance(Magic.Type aType, int aLevel)
	{
		Magic magic = new Magic();
		magic.type = aType;
		magic.level = Mathf.Clamp(aLevel, 1, Magic.MAX_LEVEL);
		magic.name = Utils.getString("S_MAGIC_NAME_" + (int)aType);

		JsonData jsonData = Singleton<GameManager>.Instance.getMagicBasicData(aType);
		try
		{
			IDictionary<string, JsonData> dict = jsonData.AsObject;
			magic.range = dict["range"].AsFloat;
			magic.targetNumber = dict["targetNumber"].AsInt;
			magic.effectFactor = dict["effectFactor"].AsFloat;
			magic.effectTime = dict["effectTime"].AsInt;
			magic.cooldownTime = dict["cooldownTime"].AsInt;
			magic.manaCost = dict["manaCost"].AsInt;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return magic;
	}

	public static Magic.Kind getKindByType(Magic.Type aType)
	{
		int val = (int)aType;
		if (val >= (int)Type.Arrow_Rain && val <= (int)Type.Swarm)
		{
			return Kind.Destructive;
		}
		if (val >= (int)Type.Heal && val <= (int)Type.Resurrect)
		{
			return Kind.Postive;
		}
		if (val >= (int)Type.Summon_Bat && val <= (int)Type.Summon_Dragon)
		{
			return Kind.Summon;
		}
		return Kind.Unknown;
	}

	public static bool isDestructiveKind(Magic.Type aType)
	{
		return getKindByType(aType) == Kind.Destructive;
	}

	public static bool isSummonKind(Magic.Type aType)
	{
		return getKindByType(aType) == Kind.Summon;
	}

	private static List<Magic.Type> getTypesWithin(Magic.Type first, Magic.Type last)
	{
		List<Magic.Type> list = new List<Magic.Type>();
		for (int i = (int)first; i <= (int)last; i++)
		{
			list.Add((Magic.Type)i);
		}
		return list;
	}

	public static List<Magic.Type> getAllTypes()
	{
		return getTypesWithin(Type.Arrow_Rain, Type.Summon_Dragon);
	}

	public static List<Magic.Type> getDestructiveTypes()
	{
		return getTypesWithin(Type.Arrow_Rain, Type.Swarm);
	}

	public static List<Magic.Type> getPositiveTypes()
	{
		return getTypesWithin(Type.Heal, Type.Resurrect);
	}

	public static List<Magic.Type> getSummonTypes()
	{
		return getTypesWithin(Type.Summon_Bat, Type.Summon_Dragon);
	}

	/// <summary>
	/// Each level above 1 adds 25%: level 5 gives 2.
	/// </summary>
	public float getLevelFactor()
	{
		return 1f + (level - 1) * 0.25f;
	}

	/// <summary>
	/// Summoned creatures grow slower with the level: 15% per level above 1.
	/// </summary>
	public float getLevelFactorForSummon()
	{
		return 1f + (level - 1) * 0.15f;
	}

	/// <summary>
	/// Higher levels cost more mana: 20% per level above 1.
	/// </summary>
	public float getManaCostFactor()
	{
		return 1f + (level - 1) * 0.2f;
	}

	public int getActualManaCost()
	{
		return Mathf.RoundToInt(manaCost * getManaCostFactor());
	}

	public string getIconName()
	{
		return "icon_magic_" + (int)type;
	}

	public string getDescription()
	{
		return Utils.getString("S_MAGIC_DESC_" + (int)type);
	}

	/// <summary>
	/// Casts the spell through magicSystem. Positive spells need a target. Fails, spending
	/// nothing, when the caster lacks the mana; otherwise the mana is spent. The caster's magic
	/// power of the spell's kind strengthens it.
	/// </summary>
	public bool perform(MonsterSprite caster, MonsterSprite target)
	{
		if (magicSystem == null || caster == null || caster.dataobj == null)
		{
			Utils.logWarning("cannot perform magic " + type + " without a magic system or caster");
			return false;
		}
		Monster m = caster.dataobj;
		int cost = getActualManaCost();
		if (m.mp < cost)
		{
			return false;
		}

		Kind magicKind = getKindByType(type);
		if (magicKind == Kind.Postive && target == null)
		{
			return false;
		}

		switch (type)
		{
		case Type.Arrow_Rain:
			magicSystem.performArrowRain(caster, this, m.getDestructiveMagicFactor());
			break;
		case Type.Meteor:
			magicSystem.performMeteor(caster, this, m.getDestructiveMagicFactor());
			break;
		case Type.Icicle:
			magicSystem.performIcicle(caster, this, m.getDestructiveMagicFactor());
			break;
		case Type.Chain_Lightning:
			magicSystem.performChainLightning(caster, this, m.getDestructiveMagicFactor());
			break;
		case Type.Swarm:
			magicSystem.performSwarm(caster, this, m.getDestructiveMagicFactor());
			break;
		case Type.Heal:
			magicSystem.performHeal(caster, target, this, m.getPositiveeMagicFactor());
			break;
		case Type.Cure_Chain:
			magicSystem.performCureChain(caster, target, this, m.getPositiveeMagicFactor());
			break;
		case Type.Rejuvenation:
			magicSystem.performRejuvenation(caster, target, this, m.getPositiveeMagicFactor());
			break;
		case Type.Resurrect:
			magicSystem.performResurrect(caster, target, this, m.getPositiveeMagicFactor());
			break;
		case Type.Summon_Bat:
			magicSystem.performSummonBat(caster, this, m.getSummonMagicFactor());
			break;
		case Type.Summon_Imp:
			magicSystem.performSummonImp(caster, this, m.getSummonMagicFactor());
			break;
		case Type.Summon_Hellhound:
			magicSystem.performSummonHellhound(caster, this, m.getSummonMagicFactor());
			break;
		case Type.Summon_Dragon:
			magicSystem.performSummonDragon(caster, this, m.getSummonMagicFactor());
			break;
		default:
			return false;
		}

		m.decreaseMp(cost);
		return true;
	}
}
