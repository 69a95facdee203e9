/*
 * Holds one arena entry: its rule, its team-size category, the owner's identity, the monsters and
 * the win/lose record. Static helpers supply localized rule texts, the gem reward for a win count
 * and the team size for a category.
 */
using System;
using System.Collections.Generic;

using LitJson;

public class Challenge : MyJsonObject
{
	public enum Rule {
		Unknown			= 0,
		Ranking			= 1,
		GemReward		= 2
	};
	public enum Category {
		Unknown			= 0,
		v22				= 1,
		v44				= 2,
		v88				= 3
	} 
	
	public const int MAX_WINS = 10;
	/// <summary>
	/// Indexed by win count minus one. One win pays 8 and MAX_WINS (10) pays 50.
	/// </summary>
	private static int[] REWARD_ARRAY = new int[]{ 8, 14, 20, 23, 27, 31, 35, 40, 45, 50 };
	
	public Challenge.Rule rule;
	public Challenge.Category category;
	public List<Monster> monsters;
	
	public int pkey;
	public string uid;
	public string nickname;
	public string countryCode;
	public int win;
	public int lose;
	public int score;
	
	public Challenge()
	{
	}
	
	public static Challenge getInstance(Challenge.Rule aRule, Challenge.Category aCategory)
	{
		Challenge tmpInstance = new Challenge();
		tmpInstance.rule = aRule;
		tmpInstance.category = aCategory;
		return tmpInstance;
	}
	
	public override string ToString()
	{
		int monstersCount = (monsters != null)? monsters.Count: 0;
		return "[Challenge][" + countryCode + "] rule: " + rule + ", category: " + category + ", monsters count: " + monstersCount + ", pkey: " + pkey + ", uid: " + uid + ", nickname: " + nickname + "score: " + score + ", win:lose = " + win + ":" + lose;
	}
	
	/// <summary>
	/// Monsters are copied one by one with copy(true). A null monster list stays null rather than
	/// becoming empty.
	/// </summary>
	public Challenge copy()
	{
		Challenge copy = new Challenge();
		copy.pkey = this.pkey;
		copy.uid = this.uid;
		copy.nickname = this.nickname;
		copy.countryCode = this.countryCode;
		copy.rule = this.rule;
		copy.category = this.category;
		copy.win = this.win;
		copy.lose = this.lose;
		copy.score = this.score;
		
		if (this.monsters != null)
		{
			copy.monsters = new List<Monster>();
			foreach (Monster m in this.monsters)
			{
				copy.monsters.Add(m.copy(true));
			}
		}
		
		return copy;
	}
	
	public static string getRuleName(Challenge.Rule rule)
	{
		string name = null;
		switch (rule)
		{
		case Challenge.Rule.Ranking:
			name = Utils.getString("S_ARENA_RULE_RANKING");
			break;
		case Challenge.Rule.GemReward:
			name = Utils.getString("S_ARENA_RULE_WITH_GEM");
			break;
		default:
			break;
		}
		return name;
	}
	
	public static string getRuleDescription(Challenge.Rule rule)
	{
		string desc = null;
		switch (rule)
		{
		case Challenge.Rule.Ranking:
			desc = Utils.getString("S_ARENA_RULE_DESC_RANKING");
			break;
		case Challenge.Rule.GemReward:
			int rewardForMaxWins = Challenge.getGemReward(Challenge.MAX_WINS);
			// The localized text takes three values in this order: the registration gem cost,
			// MAX_WINS and the reward for MAX_WINS.
			desc = Utils.getString("S_ARENA_RULE_DESC_WITH_GEM", new object[]{ Const.REGISTER_ARENA_PARTY_GEM_NUMBER, Challenge.MAX_WINS, rewardForMaxWins });
			break;
		default:
			break;
		}
		return desc;
	}
	
	/// <summary>
	/// For example, 3 wins gives REWARD_ARRAY[2] = 20. Zero, negative or more than 10 wins give 0,
	/// which also avoids indexing outside the array.
	/// </summary>
	public static int getGemReward(int winCount)
	{
		if ( winCount > 0 && winCount <= Challenge.MAX_WINS )
		{
			return Challenge.REWARD_ARRAY[winCount-1];
		}
		return 0;
	}
	
	public int getTeammateCount()
	{
		return Challenge.getTeammateCount(this.category);
	}
	
	/// <summary>
	/// v22, v44 and v88 give 2, 4 and 8. Unknown gives 0.
	/// </summary>
	public static int getTeammateCount(Challenge.Category aCategory)
	{
		int tmCount = 0;
		switch (aCategory)
		{
		case Challenge.Category.v22:
			tmCount = 2;
			break;
		case Challenge.Category.v44:
			tmCount = 4;
			break;
		case Challenge.Category.v88:
			tmCount = 8;
			break;
		default:
			break;
		}
		return tmCount;
	}
	
	public JsonData getMonstersJsonData()
	{
		if (this.monsters != null)
		{
			return List2JsonArray<Monster>(this.monsters);
		}
		return null;
	}
	
	/// <summary>
	/// Integer division truncates: levels 5 and 6 average to 5. A null or empty list gives 0, which
	/// avoids dividing by zero.
	/// </summary>
	public int calculateAvgMonstersLevel()
	{
		int avgLevel = 0;
		if ( this.monsters != null && this.monsters.Count > 0 )
		{
			int totalLevel = 0;
			foreach (Monster monster in this.monsters)
			{
				totalLevel += monster.level;
			}
			avgLevel = totalLevel / this.monsters.Count;
		}
		return avgLevel;
	}
	
	/// <summary>
	/// Falls back to uid when nickname is null or empty.
	/// </summary>
	public string getDisplayName()
	{
		if ( !String.IsNullOrEmpty(this.nickname) )
		{
			return this.nickname;
		}
		else
		{
			return this.uid;
		}
	}
}
