using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// A monster's special skill. Passive skills act through the monster's own checks (Anger when
/// hurt, Bloodlust and Batter when hitting, AngelBless when dying, the masteries on gear, Healer /
/// Warlock / Summoner on learning magic); active ones are performed in battle, auras every second.
/// </summary>
public class Skill
{
	public enum Type {
		Unknown			= 0,
		AngelBless		= 1,
		Anger			= 2,
		ArmorMastery	= 3,
		Batter			= 4,
		Berserk			= 5,
		Bloodlust		= 6,
		Charm			= 7,
		Healer			= 8,
		Illusion		= 9,
		Invisible		= 10,
		Summoner		= 11,
		Taunt			= 12,
		WarStomp		= 13,
		Warlock			= 14,
		WeaponMastery	= 15,
		MightyAura		= 16,
		DodgeAura		= 17,
		SpeedAura		= 18,
	}

	public const int TOTAL_TYPE = 18;
	public const int ILLUSION_COUNT = 2;

	public Skill.Type type;
	public Monster owner;
	public int effectPoints;
	public int duration;
	public int cooldown;

	public Skill()
	{
	}

	public override string ToString()
	{
		return "[Skill: " + type + "] effectPoints: " + effectPoints + ", duration: " + duration + ", cooldown: " + cooldown;
	}

	/// <summary>
	/// Keys of the skill data: effectPoints, duration, cooldown. A type without data keeps zeros.
	/// </summary>
	public static Skill getInstance(Skill.Type aType, Monster aOwner)
	{
		Skill skill = new Skill();
		skill.type = aType;
		skill.owner = aOwner;
		if (aType != Skill.Type.Unknown)
		{
			JsonData jsonData = Singleton<GameManager>.Instance.getSkillBasicData(aType);
			if (jsonData != null)
			{
				try
				{
					IDictionary<string, JsonData> dict = jsonData.AsObject;
					skill.effectPoints = dict["effectPoints"].AsInt;
					skill.duration = dict["duration"].AsInt;
					skill.cooldown = dict["cooldown"].AsInt;
				}
				catch (System.Exception e)
				{
					Utils.logError("get exception: " + e);
				}
			}
		}
		return skill;
	}

	/// <summary>
	/// A new list of every type, which the caller may change.
	/// </summary>
	public static List<Skill.Type> getAllTypeList()
	{
		List<Skill.Type> list = new List<Skill.Type>();
		for (int i = 1; i <= Skill.TOTAL_TYPE; i++)
		{
			list.Add((Skill.Type)i);
		}
		return list;
	}

	public string getName()
	{
		return Utils.getString("S_SKILL_NAME_" + type.ToString().ToUpper());
	}

	public string getDesc()
	{
		return Utils.getString("S_SKILL_DESC_" + type.ToString().ToUpper(), effectPoints, duration, cooldown);
	}

	public bool isActive()
	{
		switch (type)
		{
		case Skill.Type.Berserk:
		case Skill.Type.Charm:
		case Skill.Type.Illusion:
		case Skill.Type.Invisible:
		case Skill.Type.Taunt:
		case Skill.Type.WarStomp:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Aura skills are performed every second on the friends around the owner.
	/// </summary>
	public bool isAura()
	{
		return type == Skill.Type.MightyAura || type == Skill.Type.DodgeAura || type == Skill.Type.SpeedAura;
	}

	private Effect.Type getAuraEffectType()
	{
		switch (type)
		{
		case Skill.Type.MightyAura:
			return Effect.Type.MightyAura;
		case Skill.Type.DodgeAura:
			return Effect.Type.DodgeAura;
		case Skill.Type.SpeedAura:
			return Effect.Type.SpeedAura;
		default:
			return Effect.Type.Unknown;
		}
	}

	/// <summary>
	/// Passive bonus at the end of the owner's attribute calculation: Bloodlust frightens, with
	/// effectPoints percent (stored per mille) chance per hit.
	/// </summary>
	public void affectMonster()
	{
		if (owner != null && type == Skill.Type.Bloodlust)
		{
			owner.r_fearChance += effectPoints * 10;
		}
	}

	/// <summary>
	/// Uses an active or aura skill; false when it does not apply (a passive skill, no hostile
	/// target for a skill aimed at enemies, no friend for an aura).
	/// </summary>
	public bool perform(MonsterSprite self, List<MonsterSprite> friendlyTargets, List<MonsterSprite> hostileTargets)
	{
		bool bHasHostile = hostileTargets != null && hostileTargets.Count > 0;
		switch (type)
		{
		case Skill.Type.MightyAura:
		case Skill.Type.DodgeAura:
		case Skill.Type.SpeedAura:
			if (friendlyTargets == null || friendlyTargets.Count == 0)
				return false;
			foreach (MonsterSprite ms in friendlyTargets)
			{
				ms.affectEffect(getAuraEffectType(), duration, effectPoints);
			}
			return true;
		case Skill.Type.Berserk:
			self.affectEffect(Effect.Type.Berserk, duration, effectPoints);
			return true;
		case Skill.Type.Invisible:
			self.affectEffect(Effect.Type.Invisible, duration, 0);
			return true;
		case Skill.Type.Illusion:
			{
				List<MonsterSprite> illusions = self.createIllusions(Skill.ILLUSION_COUNT, effectPoints / 100f, duration);
				return illusions != null && illusions.Count > 0;
			}
		case Skill.Type.Taunt:
			if (!bHasHostile)
				return false;
			foreach (MonsterSprite ms in hostileTargets)
			{
				if (ms.affectEffect(Effect.Type.Taunt, duration, 0) != null)
				{
					ms.targetEnemy = self;
				}
			}
			return true;
		case Skill.Type.WarStomp:
			if (!bHasHostile)
				return false;
			foreach (MonsterSprite ms in hostileTargets)
			{
				ms.stun(duration);
			}
			return true;
		case Skill.Type.Charm:
			{
				if (!bHasHostile)
					return false;
				// effectPoints hostiles at most are confused into fighting their friends.
				int count = 0;
				foreach (MonsterSprite ms in hostileTargets)
				{
					if (count >= effectPoints)
						break;
					if (ms.affectEffect(Effect.Type.Chaos, duration, 0) != null)
						count++;
				}
				return count > 0;
			}
		default:
			return false;
		}
	}
}
