using System.Collections.Generic;
using LitJson;

/// <summary>
/// A skill of the shop owner's skill tree at the level learned (GameData.getSkillLevel). Its data
/// holds the effect value of each level; an unlearned skill has no effect.
/// </summary>
public class PlayerSkill
{
	public enum Type {
		Unknown			= 0,
		Adventurer		= 1,
		Belt_Master		= 2,
		Body_Master		= 3,
		Boots_Master	= 4,
		Bracer_Master	= 5,
		Calm			= 6,
		Fame			= 7,
		Helm_Master		= 8,
		Luck			= 9,
		Miner			= 10,
		Monitor			= 11,
		Pants_Master	= 12,
		Pauldron_Master	= 13,
		Picker			= 14,
		Salesman		= 15,
		Shield_Master	= 16,
		Speecher		= 17,
		Woodcutter		= 18,
	}

	public PlayerSkill.Type type;
	public int level;

	// effect value per level, from level 1
	private List<int> effectValues = new List<int>();

	public PlayerSkill()
	{
	}

	public override string ToString()
	{
		return "[PlayerSkill: " + type + "] level: " + level + ", effect value: " + getEffectValue();
	}

	/// <summary>
	/// The data of a type is { "effect_values": [level 1, level 2, ...] }.
	/// </summary>
	public static PlayerSkill getInstance(PlayerSkill.Type aType)
	{
		PlayerSkill skill = new PlayerSkill();
		skill.type = aType;
		skill.level = (GameData.instance != null) ? GameData.instance.getSkillLevel(aType) : 0;
		JsonData jsonData = Singleton<GameManager>.Instance.getPlayerSkillBasicData(aType);
		if (jsonData != null)
		{
			try
			{
				foreach (JsonData val in jsonData["effect_values"].AsArray)
				{
					skill.effectValues.Add(val.AsInt);
				}
			}
			catch (System.Exception e)
			{
				Utils.logError("get exception: " + e);
			}
		}
		return skill;
	}

	/// <summary>
	/// The whole-number effect of the learned level (a percentage or a chance), 0 when unlearned.
	/// Levels above the data use the last value.
	/// </summary>
	public int getEffectValue()
	{
		if (level <= 0 || effectValues.Count == 0)
		{
			return 0;
		}
		int index = (level > effectValues.Count) ? effectValues.Count - 1 : level - 1;
		return effectValues[index];
	}

	/// <summary>
	/// The effect as a fraction: a value of 10 gives 0.1.
	/// </summary>
	public float getEffectFactor()
	{
		return getEffectValue() / 100f;
	}
}
