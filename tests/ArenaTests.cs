/*
 * Drives the arena through the engine host the way a player would. start writes a save with the
 * game's own code, restarts the program into the main menu and can register an account with the
 * test server; enterArena, pickTeam and fight then walk the scene's dialogs in that order. Each
 * uid gets its own folder under dataDir, so restart switches players by pointing GAME_DATA_DIR
 * elsewhere and clearing the static data instances. A test that needs an opponent registers that
 * player first, so the server already holds a party when the second player enters.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The arena (ArenaScene, reached from GameScene) against the game server's stand-in: each player is a program start
// of its own, with a level-30 save that the game's code wrote, an account registered in the main menu, and a party.
public class ArenaTests : ServerTests
{
	// Player uid's save (player level, nine customers of monsterLv), written by the game's code; then the program starts.
	void start(string uid, int level = 30, int monsterLv = 4, bool login = true)
	{
		// With run false, restart only resets the engine and points the data directory at this
		// player's folder, so the save below lands there without any scene being loaded.
		restart(uid, false);
		// The manager is set up and both stores are loaded so that GameData.instance exists for
		// the edits below.
		Singleton<GameManager>.Instance.init();
		GameData.load();
		PersistentData.load();
		GameData.instance.playerData.level = level;
		// Only the main tutorial is marked finished; the arena's own tutorial still plays, and
		// enterArena steps through it.
		GameData.instance.tutorialState = Tutorial.FINISH_STATE;
		// Monster types 1 to 9 are cast from the loop counter, giving the party dialog nine
		// customers; an 8v8 team needs eight of them.
		for (int i = 1; i <= 9; i++) {
			GameData.instance.addCustomer(Monster.getInstance((Monster.Type)i, monsterLv, false));
		}
		// Two saves are needed: the first still writes the new-game flag, and Play continues a
		// saved game only after the second one.
		GameData.save();
		GameData.save();
		// Now the program really starts, and the loading scene reads the save just written.
		restart(uid, true);
		if (login) {
			// Registration goes from the main menu's login to the register dialog, typing the uid
			// and a matching password and confirmation, so the server's records and rankings carry
			// the uid.
			Assert.True(EngineHost.Call("MainScene", "doLogin"));
			Assert.True(EngineHost.Call("LoginDialog", "doRegister"));
			EngineHost.Type("idInputer", uid);
			EngineHost.Type("pwdInputer", "secret1");
			EngineHost.Type("cfmInputer", "secret1");
			Assert.True(EngineHost.Call("RegisterDialog", "doRegister"));
			// The wait lets the server's answer come back; the stored user id shows the
			// registration went through.
			EngineHost.Wait(2);
			Assert.Equal(uid, UserPref.getUserId());
		}
	}

	// A program start with player uid's data, up to the main menu.
	void restart(string uid, bool run)
	{
		EngineHost.Reset();
		// CreateDirectory returns the existing folder when it is called again, so restarting an
		// earlier player reads that player's save once more.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateDirectory(Path.Combine(dataDir, uid)).FullName);
		// With the static instances cleared, the next load reads from disk, as a fresh program
		// start does.
		GameData.instance = null;
		PersistentData.instance = null;
		TempData.instance = null;
		if (run) {
			// English is set so that the text assertions can compare English strings.
			UserPref.setLanguage(Const.Language.English);
			EngineHost.LoadScene("LoadingScene");
			// The wait gives the loading scene time to hand over to the main menu; the assert
			// fails if it has not.
			EngineHost.Wait(6);
			Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		}
	}

	// From the shop to the arena; its tutorial plays on the first visit.
	static void enterArena()
	{
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(5);
		Assert.True(EngineHost.Call("GameScene", "doArena"));
		EngineHost.Wait(5);
		// The tutorial advances one page per call until the scene reports it over; on later visits
		// this loop does not run at all.
		while (ArenaScene.instance.isShowingTutorial()) {
			EngineHost.Call("Tutorial", "doShowNextTutorial");
			EngineHost.Wait(3);
		}
		EngineHost.Wait(2);
	}

	// Ranking rule, 4v4 (category 1) or 8v8 (2), the first count customers.
	static void pickTeam(int category, int count)
	{
		// Every choice is a tap on a block followed by the dialog's own handler; the same pair is
		// used for the rule, the category and each monster.
		Assert.True(EngineHost.Tap("displayPanel/Rule 1"));
		Assert.True(EngineHost.Call("ArenaRuleDialog", "doClickBlock"));
		Assert.True(EngineHost.Tap("displayPanel/Category " + category));
		Assert.True(EngineHost.Call("ArenaCategoryDialog", "doClickBlock"));
		EngineHost.Wait(2);
		// Monster blocks are numbered from 1, so blocks 1 to count get picked; with category 2 and
		// a count of 7, doOkay refuses the team.
		for (int i = 1; i <= count; i++) {
			Assert.True(EngineHost.Tap("displayPanel/MonsterBlock[" + i + "]"));
			Assert.True(EngineHost.Call("CompanionListDialog", "selectMonster"));
		}
		Assert.True(EngineHost.Call("CompanionListDialog", "doOkay"));
		EngineHost.Wait(3);
	}

	/// <summary>
	/// The usual arena player: level 30, logged in, and holding a registered 4v4 ranking team made
	/// of the first four customers, whose monster level sets the party's strength.
	/// </summary>
	void registeredPlayer(string uid, int monsterLv = 4)
	{
		start(uid, 30, monsterLv);
		enterArena();
		pickTeam(1, 4);
	}

	// The first opponent offered is fought to the end; gives the result's alert.
	static string fight()
	{
		// Selecting opponent 0, the first one offered, starts the fight, and waitFor then lets it
		// run.
		Assert.True(EngineHost.Tap("Opponent 0/Select Button"));
		Assert.True(EngineHost.Call("ArenaOpponentDialog", "doSelect"));
		waitFor(ArenaScene.instance.alertDlg);
		EngineHost.Wait(1);
		// The message is returned as shown, so callers compare it with "Victory!".
		return ArenaScene.instance.alertDlg.lblMessage.GetComponent<Text>().text;
	}

	// Lets game time pass until the dialog shows (a fight or the server's answer ends).
	static void waitFor(MyDialog dlg)
	{
		// The loop waits at most 300 times; if the dialog never shows, it ends and the caller's
		// next assertion fails rather than hanging.
		for (int t = 0; t < 300 && !dlg.isVisible(); t++) {
			EngineHost.Wait(1);
		}
	}

	/// <summary>
	/// Reads the Text of the active object at the path; if nothing there is active, the call fails
	/// on a null reference.
	/// </summary>
	static string text(string path)
	{
		return EngineHost.FindActive(path).GetComponent<Text>().text;
	}

	[Fact]
	public void TeamIsRegisteredWithExactlyTheCategorysTeammates()
	{
		// A new player's first visit opens the rule dialog, because no challenge exists yet.
		start("hero1");
		enterArena();
		Assert.True(ArenaScene.instance.ruleDlg.isVisible());

		// Seven teammates for 8v8 must be refused, and no challenge may be stored.
		pickTeam(2, 7);
		Assert.Equal("You need more teammates.", text("alertDlg/lblMessage"));
		Assert.Null(TempData.instance.arenaData);

		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		EngineHost.Wait(1);
		// After the alert the dialog is still open with seven picked, so tapping block 8 completes
		// the team.
		Assert.True(EngineHost.Tap("displayPanel/MonsterBlock[8]"));
		Assert.True(EngineHost.Call("CompanionListDialog", "selectMonster"));
		Assert.True(EngineHost.Call("CompanionListDialog", "doOkay"));
		EngineHost.Wait(3);
		Challenge c = TempData.instance.arenaData;
		// The stored challenge holds the rule, the category, all eight monsters and the player's
		// uid.
		Assert.Equal(new object[] { Challenge.Rule.Ranking, Challenge.Category.v88, 8, "hero1" }, new object[] { c.rule, c.category, c.monsters.Count, c.uid });
		Assert.True(ArenaScene.instance.opponentDlg.isVisible());
	}

	[Theory]
	[InlineData(29, true, "The arena opens at player level 30.")]
	[InlineData(30, false, "Cannot reach your account.")]
	public void ArenaNeedsLevel30AndALogin(int level, bool login, string refusal)
	{
		// Level 29 while logged in is refused for its level, and level 30 without a login is
		// refused for the account; both cases leave the player in GameScene with no challenge.
		start("hero1", level, 4, login);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(5);
		Assert.True(EngineHost.Call("GameScene", "doArena"));
		EngineHost.Wait(3);
		Assert.Equal(refusal, text("alertDlg/lblMessage"));

		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		EngineHost.Wait(3);
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
		Assert.Null(TempData.instance.arenaData);
	}

	[Fact]
	public void FightAgainstAnotherPlayersPartyIsRecorded()
	{
		// rival2 registers first with level-2 monsters, so it is already on the server when hero1
		// arrives with level-6 monsters and can be the only opponent offered.
		registeredPlayer("rival2", 2);
		registeredPlayer("hero1", 6);
		Assert.Equal("rival2", Assert.Single(TempData.instance.arenaOpponentList).uid);

		// The stronger party mostly wins; either end is recorded.
		int won = fight() == "Victory!" ? 1 : 0;
		// Exactly one of win and lose is counted, and it matches the alert's text.
		Assert.Equal(new[] { won, 1 - won }, new[] { TempData.instance.arenaData.win, TempData.instance.arenaData.lose });
		// The opponent's uid is written to disk, since GameData.load reads it back.
		Assert.Contains("rival2", GameData.load().matchedArenaUidList);
		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		// After the alert, the opponent dialog shows again with a list that has been fetched anew.
		waitFor(ArenaScene.instance.opponentDlg);
		// A met opponent is not offered again.
		Assert.Empty(TempData.instance.arenaOpponentList);
	}

	[Fact]
	public void GivingUpDropsTheChallenge()
	{
		// Cancelling the confirm keeps the challenge; only doOkay drops it.
		registeredPlayer("hero1");
		Assert.True(EngineHost.Call("ArenaOpponentDialog", "doGiveup"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doCancel"));
		Assert.NotNull(TempData.instance.arenaData);

		Assert.True(EngineHost.Call("ArenaOpponentDialog", "doGiveup"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(2);
		Assert.Null(TempData.instance.arenaData);
		Assert.True(ArenaScene.instance.ruleDlg.isVisible());
		// The server holds no challenge of the player's either: the next visit offers the rules again.
		Assert.True(EngineHost.Call("ArenaRuleDialog", "doClose"));
		Assert.True(EngineHost.Call("ArenaScene", "doBack"));
		EngineHost.Wait(3);
		Assert.True(EngineHost.Call("GameScene", "doArena"));
		EngineHost.Wait(4);
		Assert.True(ArenaScene.instance.ruleDlg.isVisible());
	}

	[Fact]
	public void RankingsHistoryAndAnOpponentsParty()
	{
		// After hero1's fight the program restarts as rival2, so the ranking and the history are
		// seen from the defender's data.
		registeredPlayer("rival2", 2);
		registeredPlayer("hero1", 6);
		bool won = fight() == "Victory!";
		restart("rival2", true);
		enterArena();
		Assert.True(EngineHost.Call("ArenaScene", "doShowRanking"));
		EngineHost.Wait(3);
		// hero1's score went up or down by 10 from the 1000 both started with.
		Assert.Equal(won ? new[] { "hero1", "1010", "rival2", "1000" } : new[] { "rival2", "1000", "hero1", "990" },
			new[] { text("Data 0/Name"), text("Data 0/Score Panel/Value"), text("Data 1/Name"), text("Data 1/Score Panel/Value") });
		// Row 0's party, shown in 4v4, has four monster children.
		Assert.True(EngineHost.Tap("Data 0"));
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doClickBlock"));
		EngineHost.Wait(2);
		Assert.Equal(4, EngineHost.FindActive("partyInfoPanel/Display Panel").transform.childCount);
		// No party of 8v8 yet.
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doSwitchCategory"));
		EngineHost.Wait(2);
		Assert.Equal("No data", text("alertDlg/lblMessage"));
		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doClose"));

		Assert.True(EngineHost.Call("ArenaScene", "doShowHistory"));
		EngineHost.Wait(3);
		// rival2 started no fight, so its own history is empty, and the passive list holds hero1's
		// attack.
		Assert.Empty(TempData.instance.arenaHistoryActiveList);
		Assert.True(EngineHost.Call("ArenaHistoryDialog", "doSwitch"));
		EngineHost.Wait(3);
		ArenaHistory h = Assert.Single(TempData.instance.arenaHistoryPassiveList);
		// The record keeps the attacker's result: both bVictory and the shown text follow hero1's
		// outcome.
		Assert.Equal(new object[] { "hero1", won, won ? "Win" : "Lose" }, new object[] { h.uid, h.bVictory, text("Data 0/Result Panel/Text") });
	}

	[Fact]
	public void TheOwnRowShowsBelowTheTopThree()
	{
		// Four players with equal parties register and nobody fights; hero1, registered last, sits
		// in row index 3 with rank "4".
		foreach (string uid in new[] { "rival1", "rival2", "rival3", "hero1" }) {
			registeredPlayer(uid);
		}
		Assert.True(EngineHost.Call("ArenaScene", "doShowRanking"));
		EngineHost.Wait(3);
		Assert.Equal(new[] { "4", "hero1" }, new[] { text("Data 3/Ranking Panel/Text"), text("Data 3/Name") });
	}

	[Fact]
	public void AFailedRankingPageStillLetsThePlayerPageBack()
	{
		registeredPlayer("hero1");
		Assert.True(EngineHost.Call("ArenaScene", "doShowRanking"));
		EngineHost.Wait(3);
		// Switching the category there and back opens paging again.
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doSwitchCategory"));
		EngineHost.Wait(2);
		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doSwitchCategory"));
		EngineHost.Wait(2);
		// With the server stopped, doNextPage cannot load a page.
		server.Stop();
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doNextPage"));
		EngineHost.Wait(3);
		// The previous-page button stays enabled after the failed load, and pressing it shows
		// hero1's page again.
		Assert.True(ArenaScene.instance.rankingDlg.btnPrevPage.GetComponent<Button>().interactable);
		Assert.True(EngineHost.Call("ArenaRankingDialog", "doPrevPage"));
		EngineHost.Wait(2);
		Assert.Equal("hero1", text("Data 0/Name"));
	}

	[Fact]
	public void RankingRewardIsClaimedOnce()
	{
		registeredPlayer("hero1");
		// Closing the season on the test server gives the player a reward to claim.
		server.CloseSeason();
		Assert.True(EngineHost.Call("ArenaScene", "doShowReward"));
		EngineHost.Wait(3);
		Assert.True(EngineHost.Tap("Data 0/Claim Button"));
		Assert.True(EngineHost.Call("ArenaRewardDialog", "doClaimReward"));
		EngineHost.Wait(3);
		// 15 gems are expected both in memory and on disk; the saving mask being gone shows the
		// save has finished.
		Assert.Equal(15, GameData.instance.getGem());
		Assert.Null(EngineHost.FindActive("savingMask"));
		Assert.Equal(15, GameData.load().getGem());

		// After a restart, the claimed state comes back: the row reads "Claimed" and has no claim
		// button to tap.
		restart("hero1", true);
		Assert.Equal(15, GameData.instance.getGem());
		enterArena();
		Assert.True(EngineHost.Call("ArenaScene", "doShowReward"));
		EngineHost.Wait(3);
		Assert.Equal("Claimed", text("Data 0/Claimed Text"));
		Assert.False(EngineHost.Tap("Data 0/Claim Button"));
	}
}
