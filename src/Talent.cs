using System.Collections.Generic;
using LitJson;

/// <summary>
/// A monster's inborn talent (types 1..39). Its data lists the points it adds: the basic
/// attributes (con, str, dex, inte) before the derived values are computed, the rest (maxHp,
/// maxMp, ac, r_dodgeChance, r_criticalChance, r_accuracy, regenHp, regenMp) after them.
/// </summary>
public class Talent
{
	public enum Type {
		Unknown			= 0,
	}

	public const int TOTAL_TYPE = 39;

	public Talent.Type type;
	public Monster owner;
	private Dictionary<string, int> points = new Dictionary<string, int>();

	public Talent()
	{
	}

	public static Talent getInstance(Talent.Type aType, Monster aOwner)
	{
		Talent talent = new Talent();
		talent.type = aType;
		talent.owner = aOwner;
		JsonData jsonData = Singleton<GameManager>.Instance.getTalentBasicData(aType);
		if (jsonData != null)
		{
			try
			{
				IDictionary<string, JsonData> dict = jsonData.AsObject;
				foreach (string key in dict.Keys)
				{
					talent.points[key] = dict[key].AsInt;
				}
			}
			catch (System.Exception e)
			{
				Utils.logError("get exception: " + e);
			}
		}
		return talent;
	}

	public static string getNameByType(Talent.Type aType)
	{
		if (aType == Talent.Type.Unknown)
		{
			return Utils.getString("S_NONE");
		}
		return Utils.getString("S_TALENT_NAME_" + (int)aType);
	}

	public string getName()
	{
		return Talent.getNameByType(type);
	}

	public string getDesc()
	{
		return Utils.getString("S_TALENT_DESC_" + (int)type);
	}

	public override string ToString()
	{
		string str = "[Talent: " + (int)type + "] " + getName();
		foreach (KeyValuePair<string, int> kvp in points)
		{
			str += ", " + kvp.Key + ": " + kvp.Value;
		}
		return str;
	}

	private int getPoints(string key)
	{
		return points.ContainsKey(key) ? points[key] : 0;
	}

	/// <summary>
	/// bBasic adds the basic attributes; otherwise the derived values.
	/// </summary>
	public void affectMonster(bool bBasic)
	{
		if (owner == null)
		{
			return;
		}
		if (bBasic)
		{
			owner.con += getPoints("con");
			owner.str += getPoints("str");
			owner.dex += getPoints("dex");
			owner.inte += getPoints("inte");
		}
		else
		{
			int hp = getPoints("maxHp");
			owner.maxHp += hp;
			owner.hp += hp;
			int mp = getPoints("maxMp");
			owner.maxMp += mp;
			owner.mp += mp;
			owner.ac += getPoints("ac");
			owner.r_dodgeChance += getPoints("r_dodgeChance");
			owner.r_criticalChance += getPoints("r_criticalChance");
			owner.r_accuracy += getPoints("r_accuracy");
			owner.regenHp += getPoints("regenHp");
			owner.regenMp += getPoints("regenMp");
		}
	}
}
