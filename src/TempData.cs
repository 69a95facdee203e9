/*
 * Holds in-memory session state shared through one static instance: the current land, companions,
 * last built items, presented monsters, per-monster kill and experience tallies, the companion
 * command, ad timing, and cached arena data with paging limits. getInstance creates the instance
 * lazily. reset swaps in a new one, so any caller still holding the old reference keeps stale
 * data. Nothing in this class writes to storage.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class TempData {

	
	#region properties

	public bool TESTING_SHOW_LAND_MATERIAL = false;
	public bool bLoadServerInfo = false;

	/// <summary>
	/// using when in mac editor for avoiding mouse event confused with left shift mouse event
	/// </summary>
	public bool bSkipMouseEvent = false;

	public Land currLand = null;
	/// <summary>
	/// Null until assigned; reset sets it back to null.
	/// </summary>
	public List<Monster> companions = null;
	
	public int tipIndex;
	
	public bool bCreditSkippable = false;

	public Item lastBuildingWeapon = null;
	public Item lastBuildingArmor = null;
	public Item lastBuildingPotion = null;
	public Item lastBuildingItem = null;

	/// <summary>
	/// Add does not check for duplicates, so the same monster can appear more than once; Remove
	/// takes out only the first match.
	/// </summary>
	public List<Monster> presentedMonsters = new List<Monster> ();	
	
	public Dictionary<Monster, int> killCountDic = new Dictionary<Monster, int> ();
	public Dictionary<Monster, int> earnedExpDic = new Dictionary<Monster, int> ();
	
	/// <summary>
	/// number of item to be build at last
	/// </summary>
	public int lastBuildNumber = 1;
	
	public int remainBuildNumber = 1;

	public Const.Command command = Const.Command.Follow;
	
	/// <summary>
	/// Holds DateTime.MinValue until resetLastShowADTime runs, so the elapsed time measured before
	/// the first ad is measured from that minimum.
	/// </summary>
	public DateTime lastShowADTime = default(DateTime);

	public bool bShopClosed = false;
	public bool bShowIAPDialog = false;
    public bool bShowExchangeGoldDialog = false;

    public Challenge arenaData = null;
	public List<Challenge> arenaOpponentList = null;
	
	public Dictionary<int, ArenaRanking> arenaRankingDic44 = new Dictionary<int, ArenaRanking> ();
	public Dictionary<int, ArenaRanking> arenaRankingDic88 = new Dictionary<int, ArenaRanking> ();

	public List<ArenaHistory> arenaHistoryActiveList = new List<ArenaHistory> ();
	public List<ArenaHistory> arenaHistoryPassiveList = new List<ArenaHistory> ();
	public List<ArenaReward> arenaRewardList = new List<ArenaReward> ();

	/// <summary>
	/// These page limits start at 999 and are not changed anywhere in this class.
	/// </summary>
	public int maxArenaRankPage = 999;
	public int maxArenaHistoryPage = 999;
	public int maxArenaRewardPage = 999;

	/// <summary>
	/// Starts at Const.AUTO_SAVE_INTERVAL and is not changed inside this class; reset leaves it at
	/// that initial value through the new instance.
	/// </summary>
	public int autoSaveRemain = Const.AUTO_SAVE_INTERVAL;

	public MonsterSprite focusedMonster = null;

	public int selectedBrushIndex = 1;

	#endregion

	#region constructors
	
	public TempData() {
	}
	
	#endregion

	#region methods
	
	/// <summary>
	/// Public and replaceable; reset assigns a new object here.
	/// </summary>
	public static TempData instance = null;

	public static TempData getInstance()
	{
		if (instance == null) {
			instance = new TempData();
		}

		return instance;
	}
	
	public static void reset()
	{
		// The new object already runs every field initializer, so fields not assigned below, such
		// as the arena data, bShowExchangeGoldDialog and selectedBrushIndex, also return to their
		// defaults.
		instance = new TempData();
		instance.bSkipMouseEvent = false;
		instance.currLand = null;
		instance.companions = null;
		
		instance.tipIndex = 0;
		
		instance.presentedMonsters = new List<Monster> ();
		instance.killCountDic = new Dictionary<Monster, int> ();
		instance.earnedExpDic = new Dictionary<Monster, int> ();
		
		instance.bCreditSkippable = false;

		instance.lastBuildingWeapon = null;
		instance.lastBuildingArmor = null;
		instance.lastBuildingPotion = null;
		instance.lastBuildingItem = null;

		instance.lastBuildNumber = 1;
		instance.remainBuildNumber = 1;
		
		instance.command = Const.Command.Follow;

		instance.lastShowADTime = default(DateTime);

		instance.bShopClosed = false;
		instance.bShowIAPDialog = false;
	}
	
	#region monsters
	
	public void clearPresentedMonsters()
	{
		presentedMonsters.Clear ();
	}
	
	public void addPresentedMonster(Monster m)
	{
		presentedMonsters.Add (m);
	}

	public void removePresentedMonster(Monster m)
	{
		presentedMonsters.Remove (m);
	}
	
	#endregion
	
	
	#region monster kill count

	/// <summary>
	/// A missing key starts at 0, so a monster's first kill stores 1.
	/// </summary>
	public void increaseMonsterKillCount(Monster m)
	{
		int count = 0;
		
		if (killCountDic.ContainsKey(m)) {
			count = killCountDic [m];
		}
		
		count ++;
		killCountDic[m] = count;
	}
	
	public void clearKillCountDic()
	{
		killCountDic.Clear ();
	}
	
	/// <summary>
	/// Returns the live dictionary, so callers' changes affect the stored tallies.
	/// </summary>
	public Dictionary<Monster, int> getKillCountDic()
	{
		return killCountDic;
	}
	
	#endregion
	
	#region player earned exp
	
	/// <summary>
	/// Adds to any earlier total; for example 30 and then 20 leaves 50.
	/// </summary>
	public void increaseMonsterEarnedExp(Monster m, int exp)
	{
		int earned = 0;
		
		if (earnedExpDic.ContainsKey(m)) {
			earned = earnedExpDic [m];
		}
		
		earned += exp;
		earnedExpDic[m] = earned;
	}
	
	public void clearEarnedExpDic()
	{
		earnedExpDic.Clear ();
	}
	
	public Dictionary<Monster, int> getEarnedExpDic()
	{
		return earnedExpDic;
	}
	
	#endregion
	
	#region player command
	
	/// <summary>
	/// Moves to the next command and wraps from Hold back to Follow. This relies on the enum
	/// members being consecutive, from Follow through Hold.
	/// </summary>
	public void switchCommand()
	{
		// Casting one past Hold gives an int that names no member; the check below replaces it
		// with Follow before it is used.
		command = (Const.Command)(((int)command) + 1);
		if ((int)command > (int)(Const.Command.Hold)) {
			command = Const.Command.Follow;
		}
	}
	
	#endregion

	#region ad

	public int getElapsedSecondsFromLastShowADTime()
	{
		return Utils.getElapsedSeconds(lastShowADTime);
	}

	public void resetLastShowADTime()
	{
		lastShowADTime = Utils.getNowDate();
	}

	#endregion

	#endregion

}
