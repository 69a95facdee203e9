/*
 * Drives the game end to end through its own scenes: StartAtShop writes a save, clears the loaded
 * game and starts from LoadingScene, so every test plays a game read back from disk. Tests then
 * chain helpers in a fixed order: OpenLand, then optionally PickCompanions, then Depart, and
 * inside the trip WalkTo, StrikeDownEnemies or LeaveEarly. Every helper asserts that each call or
 * tap reached its target and waits so coroutines and scene loads finish before the next step.
 * Expected numbers (5000 gold, 100 stamina, 15 gems, level 20) all come from the save StartAtShop
 * writes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The map and the adventure: a land (or a quest) and a team are paid for on the map, the trip is played in
// AdventureScene, and what was picked is paid out on leaving.
public class AdventureTests : GameTest
{
	/// <summary>
	/// Tip states counted as already seen in the save; StartAtShop skips the first entry when bTips
	/// is true, so only that tip still shows.
	/// </summary>
	static readonly int[] tips = { 90000, 90100, 90200, 90300, 90400, 90500, 90600, 91000, Tutorial.CLOSE_SHOP_TUTORIAL_STATE };

	// A game saved past the tutorials (and, unless asked, the battle tips) with a hero of level 20 and two
	// customers of level 20, changed by setup, then started and played from the main menu.
	static GameData StartAtShop(System.Action<GameData> setup = null, bool bTips = false)
	{
		Singleton<GameManager>.Instance.init();
		UserPref.setLanguage(Const.Language.English);
		GameData.reset();
		GameData g = GameData.instance;
		g.bNewGame = false;
		g.tutorialState = Tutorial.FINISH_STATE;
		foreach (int s in tips.Skip(bTips ? 1 : 0)) {
			g.increaseTipCount(Tutorial.getTipKey(s));
		}
		g.playerData.money = 5000;
		// Grants exactly the experience for level 20; levelUp is then called until it returns
		// false, so the hero takes every level that experience pays for.
		g.playerData.increaseExp(Monster.calculateReqExp(20));
		while (g.playerData.levelUp()) {
		}
		// Fifteen gems: a stamina refill takes this to 5, and after decreaseGem(6) the 9 left are
		// too few.
		g.increaseGem(15);
		// Of another kind than the wild creature of land 1, which may join.
		foreach (Monster.Type t in new[] { Monster.Type.Ogre, Monster.Type.Stone_Golem, Monster.Type.Cyclops }.Where(t => t != g.getLandAssociatedMonster(1)).Take(2)) {
			g.addCustomer(Monster.getInstance(t, 20, true, false));
		}
		if (setup != null) {
			setup(g);
		}
		Assert.True(GameData.save());
		// Dropping the instance makes LoadingScene load the file just saved, as at a real program
		// start.
		GameData.instance = null;
		Assert.True(EngineHost.LoadScene("LoadingScene"));
		EngineHost.Wait(4);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(3);
		// The instance the game loaded, not g; later asserts read what the scenes change.
		return GameData.instance;
	}

	static void OpenLand(string name)
	{
		Assert.True(EngineHost.Call("GameScene", "doMap"));
		EngineHost.Wait(3);
		// Taps a map object by name, such as "Land 1" or "Quest 1".
		Assert.True(EngineHost.Tap(name));
		EngineHost.Wait(1);
	}

	static void PickCompanions(int count)
	{
		Assert.True(EngineHost.Call("LandInfoDialog", "doPickCompanions"));
		EngineHost.Wait(1);
		for (int i = 0; i < count; i++) {
			// Blocks are tapped by index, so count may not exceed the customers listed (two from
			// StartAtShop).
			Assert.True(EngineHost.Tap("displayPanel/MonsterBlock[" + i + "]"));
			Assert.True(EngineHost.Call("CompanionListDialog", "selectMonster"));
		}
		Assert.True(EngineHost.Call("CompanionListDialog", "doOkay"));
		EngineHost.Wait(1);
	}

	static void Depart()
	{
		Assert.True(EngineHost.Call("LandInfoDialog", "doAdventure"));
		EngineHost.Wait(3);
		Assert.Equal("AdventureScene", SceneManager.GetActiveScene().name);
	}

	// Leaves early (only part of what was picked is kept), shows the result and goes home.
	static void LeaveEarly()
	{
		// doBack asks for confirmation first; doOkay accepts it and the wait lets the result show
		// before doLeave.
		Assert.True(EngineHost.Call("AdventureScene", "doBack"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(5);
		Assert.True(EngineHost.Call("AdventureScene", "doLeave"));
		EngineHost.Wait(3);
	}

	[Fact]
	public void APickedTeamIsSavedAndTheTripIsPaidInGoldCommissionAndStamina()
	{
		GameData g = StartAtShop();
		OpenLand("Land 1");
		PickCompanions(2);
		Depart();

		// Both customers are on the team, so summing every customer's cost gives the team's
		// commission.
		int commission = g.getCustomers().Sum(m => m.getAdventureCost());
		Assert.Equal(5000 - Land.getInstance(1).getCost() - commission, g.playerData.money);
		// A land trip takes 5 of the starting 100 stamina.
		Assert.Equal(95, g.stamina);
		Assert.Equal(2, g.getTeamMonsterList(g.selectedTeamIndex).Count);
		Assert.Equal(2, TempData.instance.companions.Count);
		Assert.Contains(g.getCustomers()[0].getName() + " Lv 20", EngineHost.FindActive("monsterInfoPanel").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void TooLittleGoldIsRefusedAndNothingIsCharged()
	{
		// 100 gold is below the land's cost plus commission: the trip is refused before gold or
		// stamina is taken.
		GameData g = StartAtShop(d => d.playerData.money = 100);
		OpenLand("Land 1");
		PickCompanions(1);
		Assert.True(EngineHost.Call("LandInfoDialog", "doAdventure"));
		EngineHost.Wait(2);

		Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
		Assert.Equal(100, g.playerData.money);
		Assert.Equal(100, g.stamina);
		Assert.NotNull(EngineHost.FindActive("alertDlg"));
	}

	[Fact]
	public void StaminaComesBackWithTimeAndIsRefilledWithGems()
	{
		// Stamina 0 with the last regeneration 600 seconds back; opening the map yields 3 points
		// here.
		GameData g = StartAtShop(d => {
			d.stamina = 0;
			d.lastGenerateStaminaTime = System.DateTime.Now.AddSeconds(-600);
		});
		OpenLand("Land 1");
		Assert.Equal(3, g.stamina);

		Assert.True(EngineHost.Call("LandInfoDialog", "doAdventure"));
		// Short of stamina, doAdventure asks to refill with gems; accepting fills to 100 and takes
		// 10 of the 15 gems.
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		Assert.Equal(100, g.stamina);
		Assert.Equal(5, g.getGem());
		Depart();
		Assert.Equal(95, g.stamina);
	}

	[Fact]
	public void TooFewGemsForStaminaAreRefused()
	{
		GameData g = StartAtShop(d => {
			// Stamina 4 is under the 5 a trip needs; 15 − 6 leaves 9 gems, not enough for a
			// refill, so both stay unchanged.
			d.stamina = 4;
			d.decreaseGem(6);
		});
		OpenLand("Land 1");
		Assert.True(EngineHost.Call("LandInfoDialog", "doAdventure"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);

		Assert.Equal(4, g.stamina);
		Assert.Equal(9, g.getGem());
		Assert.NotNull(EngineHost.FindActive("alertDlg"));
		Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void QuestsComeWithTimeAndATakenQuestIsRemovedWhenItsTripEnds()
	{
		// Nine hours since the last quest generation make two quests appear.
		GameData g = StartAtShop(d => d.lastGenerateQuestTime = System.DateTime.Now.AddHours(-9));
		OpenLand("Quest 1");
		Assert.Equal(2, g.getQuests().Count);
		Quest quest = g.getQuests()[0];
		Depart();

		Assert.True(AdventureScene.instance.getLand().bFromQuest);
		// A Loot quest costs 7 stamina (100 → 93), any other quest type 10 (100 → 90).
		Assert.Equal(quest.type == Quest.Type.Loot ? 93 : 90, g.stamina);
		Assert.NotNull(EngineHost.FindActive("Carriage"));
		LeaveEarly();
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
		// Only the taken quest goes; the other of the two stays.
		Assert.DoesNotContain(quest, g.getQuests());
		Assert.Single(g.getQuests());
	}

	[Fact]
	public void TheBattleTipPointsAtItsButtonAndTheCommandsWork()
	{
		GameData g = StartAtShop(null, true);
		OpenLand("Land 1");
		PickCompanions(2);
		Depart();
		EngineHost.Wait(3);
		// With bTips true the battle tip runs; two doShowNextTutorial steps go through it before
		// the commands are used.
		Assert.True(EngineHost.Call("Tutorial", "doShowNextTutorial"));
		EngineHost.Wait(3);
		Assert.True(EngineHost.Call("Tutorial", "doShowNextTutorial"));
		EngineHost.Wait(3);
		int money = g.playerData.money;

		Assert.True(EngineHost.Call("AdventureScene", "doBribe"));
		EngineHost.Wait(1);
		// A bribe takes 2% of gold, truncated: with 4000 gold, 80 is paid.
		Assert.Equal(money - (int)(money * 0.02f), g.playerData.money);
		Assert.False(AdventureScene.instance.isPaused());
		Assert.True(EngineHost.Call("AdventureScene", "doSwitchCommand"));
		// One switch from the default command sets Fight, and its label shows the same text.
		Assert.Equal(Const.Command.Fight, TempData.instance.command);
		Assert.Equal("Fight", EngineHost.FindActive("lblCommand").GetComponent<UnityEngine.UI.Text>().text);
		Assert.True(EngineHost.Call("AdventureScene", "doTrap"));
		Assert.True(EngineHost.Call("AdventureScene", "doTotemHealing"));
		EngineHost.Wait(1);
		Assert.NotNull(EngineHost.FindActive("Trap"));
		Assert.NotNull(EngineHost.FindActive("Totem Healing"));
	}

	// The player walks to what is tapped, and stops on seeing an enemy: a further tap goes on.
	static void WalkTo(string name, System.Func<bool> bArrived)
	{
		// Up to 20 taps, each followed by a long wait; a tap is repeated because the player stops
		// on seeing an enemy.
		for (int i = 0; i < 20 && !bArrived(); i++) {
			Assert.True(EngineHost.Tap(name));
			EngineHost.Wait(45);
		}
		Assert.True(bArrived());
	}

	[Fact]
	public void MaterialsTouchedByThePlayerAreTakenHomeThroughTheExit()
	{
		GameData g = StartAtShop();
		OpenLand("Land 1");
		PickCompanions(2);
		Depart();
		WalkTo("objectLayer/ItemMaterial(Clone)", () => g.getPickedMaterials().Count > 0);
		WalkTo("exitArea", () => EngineHost.FindActive("confirmDlg") != null);
		// Expected totals after leaving: each picked count plus the stock already held, taken
		// before the trip is paid out.
		var picked = g.getPickedMaterials().ToDictionary(kv => kv.Key, kv => kv.Value + g.getMaterialNumber(kv.Key));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(5);
		Assert.NotNull(EngineHost.FindActive("resultDlg/displayPanel/Result Panel"));
		// Enemies are left: the next land stays locked.
		Assert.Equal(0, g.unlockedLandIndex);
		Assert.True(EngineHost.Call("AdventureScene", "doLeave"));
		EngineHost.Wait(3);
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
		// Picked materials are added to the stock on leaving and the picked list is emptied.
		Assert.All(picked, kv => Assert.Equal(kv.Value, g.getMaterialNumber(kv.Key)));
		Assert.Empty(g.getPickedMaterials());
	}

	[Fact]
	public void AWildCreatureTalkedToJoinsAndIsUnlocked()
	{
		GameData g = StartAtShop();
		OpenLand("Land 1");
		PickCompanions(2);
		Depart();
		Monster.Type wild = g.getLandAssociatedMonster(1);
		// The wild creature is found under monsterLayer by its type name and counts as joined once
		// it is among the customers.
		WalkTo("monsterLayer/" + wild, () => g.getCustomers().Exists(m => m.type == wild));
		Assert.Contains(wild, g.getUnlockedCreatureTypes());
	}

	[Fact]
	public void APortalLeadsIntoASecretWorld()
	{
		StartAtShop();
		OpenLand("Land 1");
		PickCompanions(1);
		Depart();
		// A portal shows on one trip in ten.
		while (EngineHost.FindActive("portal") == null) {
			// Reloading the scene rolls a new trip; Random is seeded in GameTest, so the reloads
			// follow one sequence.
			Assert.True(EngineHost.LoadScene("AdventureScene"));
			EngineHost.Wait(1);
		}
		WalkTo("portal", () => EngineHost.FindActive("confirmDlg/lblMessage")?.GetComponent<UnityEngine.UI.Text>().text == "Enter the portal?");
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(3);

		Land world = AdventureScene.instance.getLand();
		// The secret world is a Land with index 0 and its own enemy types.
		Assert.Equal(0, world.index);
		Assert.NotEmpty(world.enemyTypes);
	}

	// Each enemy of the land still standing falls to a blow of the player's.
	static void StrikeDownEnemies()
	{
		AdventureScene a = AdventureScene.instance;
		// The living enemies are copied to a list first; each takes damage equal to its whole hp
		// from the player.
		foreach (MonsterSprite ms in a.getEnemies().Where(ms => ms != null && ms.isAlive()).ToList()) {
			ms.hurt(ms.dataobj.hp, 0, a.player);
		}
		EngineHost.Wait(2);
	}

	[Fact]
	public void AMeteorHurtsTheEnemyItStrikesBeforeThoseBesideIt()
	{
		StartAtShop();
		OpenLand("Land 1");
		PickCompanions(1);
		Depart();
		AdventureScene a = AdventureScene.instance;
		// One enemy within the spell's reach; another beside it, beyond the reach; the rest far away.
		List<MonsterSprite> enemies = a.getEnemies().Where(ms => ms != null && ms.isAttackable).ToList();
		Vector2 from = a.player.transform.position;
		for (int i = 0; i < enemies.Count; i++) {
			enemies[i].transform.position = from + new Vector2(i == 0 ? 4.5f : i == 1 ? 5.2f : 1000f, 0);
		}
		int[] hp = { enemies[0].dataobj.hp, enemies[1].dataobj.hp };
		Magic meteor = Magic.getInstance(Magic.Type.Meteor, 1);
		meteor.magicSystem = a.magicSystem;
		// One target and mana exactly the spell's cost, so perform must succeed with nothing to
		// spare.
		meteor.targetNumber = 1;
		a.player.dataobj.mp = meteor.getActualManaCost();
		Assert.True(meteor.perform(a.player, null));
		EngineHost.Wait(1);
		Assert.True(enemies[0].dataobj.hp < hp[0]);
		Assert.Equal(hp[1], enemies[1].dataobj.hp);
	}

	[Fact]
	public void ClearingAnEarlierLandAgainKeepsTheLaterLandsOnTheMap()
	{
		// Lands up to index 3 already unlocked; clearing land 1 must not lower that index.
		GameData g = StartAtShop(d => d.unlockedLandIndex = 3);
		OpenLand("Land 1");
		PickCompanions(2);
		Depart();
		StrikeDownEnemies();
		WalkTo("exitArea", () => EngineHost.FindActive("confirmDlg") != null);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(5);
		Assert.Equal(3, g.unlockedLandIndex);
		Assert.True(EngineHost.Call("AdventureScene", "doLeave"));
		EngineHost.Wait(3);
		Assert.True(EngineHost.Call("GameScene", "doMap"));
		EngineHost.Wait(3);
		Assert.NotNull(EngineHost.FindActive("Land 3"));
	}

	[Fact]
	public void ALootQuestsCarriageOpensWhenTheLandsEnemiesAreDown()
	{
		// A Loot quest on land 1 is put straight into the save instead of waiting for generation.
		StartAtShop(d => d.addQuest(new Quest { type = Quest.Type.Loot, landIndex = 1 }));
		OpenLand("Quest 1");
		Depart();
		ItemMaterial[] load = EngineHost.FindActive("Carriage").GetComponentsInChildren<ItemMaterial>(true);
		Assert.NotEmpty(load);
		StrikeDownEnemies();

		Assert.Null(EngineHost.FindActive("Carriage"));
		// Once the enemies are down the carriage is removed and its materials move onto the
		// adventure's object layer.
		Assert.All(load, mat => Assert.Equal(AdventureScene.instance.getObjectLayer(), mat.transform.parent));
	}

	[Fact]
	public void EachVillageWaveSurvivedBringsTheNextAndIsRecorded()
	{
		GameData g = StartAtShop(d => d.addQuest(new Quest { type = Quest.Type.Attack_Village, landIndex = 1 }));
		OpenLand("Quest 1");
		Depart();
		// Each cleared wave is recorded as the highest village wave and a new wave follows, so
		// enemies remain.
		for (int wave = 1; wave <= 2; wave++) {
			StrikeDownEnemies();
			Assert.Equal(wave, g.getMaxVillageWave());
			Assert.False(AdventureScene.instance.isAllEnemiesDead());
		}
		LeaveEarly();
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void AfterTheFinalBossTheShopTellsTheFinalStory()
	{
		// With the King marked killed in the save, the shop opens straight onto the story view.
		StartAtShop(d => d.setBossKilled(Monster.Type.King));
		Assert.NotNull(EngineHost.FindActive("storyView"));
	}
}

