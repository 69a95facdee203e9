/*
 * Tracks one achievement's progress as a value measured against tiered goals, with condition as
 * the index of the current tier. Setting or advancing the condition refreshes the localized name
 * and description for that tier's goal. Once condition reaches the goal count the achievement
 * counts as won, and goal lookups past the end clamp to the last tier.
 */
using UnityEngine;

public class Achievement {
	public string key;
	public string name;
	public string desc;
	private int value;
	private int condition;
	
	/// <summary>
	/// Goals and rewards are indexed by condition, one entry per tier.
	/// </summary>
	public int[] goalArray = new int[3];
	public int[] rewardArray = new int[3];
	
	public Achievement ()
	{
	}
	
	public override string ToString()
	{
		return "[Achievement: " + key + "], name: " + name + ", desc: " + desc + 
				", goals: [" + goalArray [0] + "," + goalArray [1] + "," + goalArray [2] + "]" +
				", rewards: [" + rewardArray [0] + "," + rewardArray [1] + "," + rewardArray [2] + "]" +
				" value: " + value;
	}

	public void initByCondition()
	{
		int goal = this.getGoalByCondition ();
		this.name = Utils.getString ("S_ACH_"+key.ToUpper()+"_NAME");
		this.desc = Utils.getString ("S_ACH_" + key.ToUpper () + "_DESC", goal);

		// For good_rating the goal is held in tenths, so a goal of 45 becomes "4.5" and the
		// description is rebuilt with one decimal.
		if (key.CompareTo("good_rating") == 0) { // str equal
			float goalRating = goal / 10f;
			this.desc = Utils.getString ("S_ACH_" + key.ToUpper () + "_DESC", goalRating.ToString("F1"));
		}
	}

	public void setValue(int aValue) {
		value = aValue;
	} 

	public int getValue() {
		return value;
	}

	public int getCondition() {
		return condition;
	}

	public void setCondition(int number) {
		condition = number;
		initByCondition ();
	}

	public void increaseCondition() {
		condition++;
		initByCondition ();
	}

	public bool isReachGoal()	{
		int goal = getGoal (condition);
		return value >= goal;
	}

	// is Won
	public bool isWon()	{
		return condition >= goalArray.Length;
	}
	
	/// <summary>
	/// Indices at or beyond the end return the last goal, so getGoal(5) with three goals returns
	/// goalArray[2].
	/// </summary>
	public int getGoal(int index)	{		
		int arrayLength = goalArray.Length;

		if (index < arrayLength) {
			return goalArray [index];	
		} else {
			return goalArray[arrayLength-1];	
		}
	}
	
	/// <summary>
	/// Past the end the reward is 0 rather than the last entry.
	/// </summary>
	public int getReward(int index)	{
		if (index < rewardArray.Length) {
			return rewardArray [index];	
		} else {
			return 0;	
		}
	}
	
	public int getGoalByCondition()	{
		return getGoal (condition);
	}
	
	public int getRewardByCondition()	{
		return getReward (condition);
	}
}
