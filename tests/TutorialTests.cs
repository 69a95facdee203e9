/*
 * Each test drives the running game through EngineHost: it loads scenes, calls named methods on
 * named objects, taps and drags, then checks the active scene, the tutorial state and the saved
 * data. Steps pass only in order, because a Call or Tap on a dialog needs the step before it to
 * have opened that dialog, so each step is followed by a Wait. Tests that start at a later
 * checkpoint first use saveGame to write a game at a chosen tutorial state and level, then use
 * playFromMenu to start it. The first two tests make no such save and go through the story
 * instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The story, the tutorial, the EXP dialog and the travel between scenes, played from the shop.
public class TutorialTests : GameTest
{
	// A game that the game's own code started and saved, with its tutorial at STATE.
	static void saveGame(int state, int level = 1)
	{
		Singleton<GameManager>.Instance.init();
		UserPref.setLanguage(Const.Language.English);
		GameData.load();
		PersistentData.load();
		GameData.instance.tutorialState = state;
		GameData.instance.playerData.level = level;
		Assert.True(GameData.save());
		Assert.True(GameData.save());
		// Clearing the instance leaves no in-memory game behind when the next play starts, so only
		// what was saved above remains.
		GameData.instance = null;
	}

	/// <summary>
	/// Starts the game with the menu's play button. Wait(6) gives the scene change time, and the
	/// tests that use this then expect GameScene.
	/// </summary>
	static void playFromMenu()
	{
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(6);
	}

	/// <summary>
	/// Advances the tutorial TIMES steps, each through the Tutorial's own next-step call followed
	/// by Wait(3). For example, next(6) makes six calls and waits 18 units in all, and the first
	/// failed call stops the test at that step.
	/// </summary>
	static void next(int times = 1)
	{
		for (int i = 0; i < times; i++) {
			Assert.True(EngineHost.Call("Tutorial", "doShowNextTutorial"));
			EngineHost.Wait(3);
		}
	}

	static string scene()
	{
		return SceneManager.GetActiveScene().name;
	}

	[Fact]
	public void TheOpeningStoryPlaysToItsEndAndATapEntersTheShop()
	{
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		// The story scene is checked only after the first long wait. The tap that leaves it comes
		// only after the second wait.
		EngineHost.Wait(60);
		Assert.Equal("StoryScene", scene());
		EngineHost.Wait(30);
		Assert.True(EngineHost.Tap("StoryScene"));
		EngineHost.Wait(5);
		Assert.Equal("GameScene", scene());
	}

	[Fact]
	public void TheBasicTutorialBuildsBuysAndPlacesTheFurnitureByDrag()
	{
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(5);
		// Calling exit skips the story, so the test reaches GameScene with the tutorial at its
		// start.
		Assert.True(EngineHost.Call("StoryScene", "exit"));
		EngineHost.Wait(5);
		Tutorial tutorial = GameScene.instance.tutorial;

		next(4);
		Assert.True(EngineHost.Call("GameScene", "doShowMaterials"));
		EngineHost.Wait(1);
		next(6);
		// The money is checked before any purchase, so the prices paid below come out of 5000.
		Assert.Equal(5000, GameData.instance.playerData.money);
		Assert.True(EngineHost.Tap("weaponMaker"));
		EngineHost.Wait(2);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(4);
		next(2);
		Assert.True(EngineHost.Call("GameScene", "doShowEquipmentListDialog"));
		EngineHost.Wait(1);
		next(2);
		// Blocks 0 and 9 are bought in turn, each with its own confirm. After both purchases the
		// state must be 17 with no next() call, so the purchases themselves move the tutorial on.
		foreach (int block in new[] { 0, 9 }) {
			Assert.True(EngineHost.Tap("displayPanel/Equipment Block[" + block + "]"));
			Assert.True(EngineHost.Call("EquipmentListDialog", "doBuy"));
			EngineHost.Wait(1);
			Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
			EngineHost.Wait(3);
		}
		Assert.Equal(17, tutorial.state);
		next();
		Assert.True(EngineHost.Call("GameScene", "doSwitchEditMode"));
		EngineHost.Wait(3);
		next();
		Assert.Equal(20, tutorial.state);

		// Dropped outside the shop floor, the rack springs back into the stash.
		Assert.True(EngineHost.Drag("weapon_rack(Clone)", "0,5000"));
		EngineHost.Wait(1);
		Assert.True(GameData.instance.getEquipments(Equipment.Type.WeaponRack)[0].bStashed);

		// Placing both pieces on grid cells unstashes them. The state then goes from 20 to 21 with
		// no next() call.
		Assert.True(EngineHost.Drag("weapon_rack(Clone)", "gridArea/Grid(Clone)[40]"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Drag("checkout_counter(Clone)", "gridArea/Grid(Clone)[80]"));
		EngineHost.Wait(1);
		Assert.False(GameData.instance.getEquipments(Equipment.Type.WeaponRack)[0].bStashed);
		Assert.False(GameData.instance.getEquipments(Equipment.Type.CheckoutCounter)[0].bStashed);
		Assert.Equal(21, tutorial.state);
	}

	[Fact]
	public void TheMarketStepLeadsBackToTheShopOnceItsLastLineIsTapped()
	{
		saveGame(40);
		playFromMenu();
		Assert.True(EngineHost.Call("GameScene", "doMarket"));
		EngineHost.Wait(5);
		next();
		Assert.True(EngineHost.Tap("tavern/area"));
		EngineHost.Wait(3);
		next(2);
		Assert.True(EngineHost.Tap("tavernDlg/displayPanel/Monster Block"));
		Assert.True(EngineHost.Call("TavernDialog", "doInvite"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(5);
		// The invite itself brings the state to PubToolsDone. Only after the one further next()
		// does doBack return to GameScene with state 57.
		Assert.Equal((int)Tutorial.State.PubToolsDone, MarketScene.instance.tutorial.state);
		next();
		Assert.True(EngineHost.Call("MarketScene", "doBack"));
		EngineHost.Wait(5);
		Assert.Equal("GameScene", scene());
		Assert.Equal(57, GameScene.instance.tutorial.state);
	}

	[Fact]
	public void TheMarketCheckpointResumesInTheShopAndGoesOn()
	{
		// GoBack resumes straight in GameScene at 57, the state the market test ends with, so this
		// test goes on from where that one stops.
		saveGame((int)Tutorial.State.GoBack);
		playFromMenu();

		Assert.Equal("GameScene", scene());
		Assert.Equal(57, GameScene.instance.tutorial.state);
		next(3);
		Assert.Equal(60, GameScene.instance.tutorial.state);
		// Only the customer list moves the hidden step on.
		Assert.True(EngineHost.Call("GameScene", "doMarket"));
		EngineHost.Wait(1);
		Assert.Equal("GameScene", scene());
		Assert.True(EngineHost.Call("GameScene", "doShowCustomers"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MonsterListDialog", "doClose"));
		EngineHost.Wait(3);
		// Six steps after the customer list end at 67, as stored in GameData, and isFinishedBasic
		// then holds.
		next(6);
		Assert.Equal(67, GameData.instance.tutorialState);
		Assert.True(Tutorial.isFinishedBasic());
	}

	[Fact]
	public void TheCloseShopTipShowsOnceFromLevelSeven()
	{
		// At level 7 with the basic tutorial finished, the first play sets the close-shop state
		// and saves it. After the instance is cleared, a second play must not set it again.
		saveGame(Tutorial.FINISH_STATE, 7);
		playFromMenu();
		Assert.Equal(Tutorial.CLOSE_SHOP_TUTORIAL_STATE, GameScene.instance.tutorial.state);
		Assert.True(GameData.save());

		GameData.instance = null;
		playFromMenu();
		Assert.NotEqual(Tutorial.CLOSE_SHOP_TUTORIAL_STATE, GameScene.instance.tutorial.state);
	}

	[Fact]
	public void APlacedDecomposerShowsItsTipWhenTheEditModeEnds()
	{
		saveGame(Tutorial.FINISH_STATE, 5);
		playFromMenu();
		// Money is set to 5000 so the purchase is affordable. Since 5000 falls to the checked
		// 3500, block 12 costs 1500.
		GameData.instance.playerData.money = 5000;

		Assert.True(EngineHost.Call("GameScene", "doShowEquipmentListDialog"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Tap("displayPanel/Equipment Block[12]"));
		Assert.True(EngineHost.Call("EquipmentListDialog", "doBuy"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("EquipmentListDialog", "doClose"));
		EngineHost.Wait(1);
		Assert.Equal(3500, GameData.instance.playerData.money);

		// Edit mode is entered, the decomposer is placed on cell 60, and edit mode is switched off
		// again. The decomposer tip state is expected only after that second switch.
		Assert.True(EngineHost.Call("GameScene", "doSwitchEditMode"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Drag("decomposer(Clone)", "gridArea/Grid(Clone)[60]"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("GameScene", "doSwitchEditMode"));
		EngineHost.Wait(1);
		Assert.Equal(Tutorial.DECOMPOSER_TUTORIAL_STATE, GameScene.instance.tutorial.state);
	}

	[Fact]
	public void ExpDialogShowsThePlayersExpAndHidesAfterThreeSeconds()
	{
		saveGame(Tutorial.FINISH_STATE);
		playFromMenu();

		Assert.True(EngineHost.Call("PlayerInfoPanel", "doShowExp"));
		EngineHost.Wait(1);
		GameObject value = EngineHost.FindActive("expDialog/EXP Value");
		// The text shown must equal the player's exp as a plain integer string. After the further
		// Wait(3), no expDialog may be active.
		Assert.Equal(GameData.instance.playerData.exp.ToString(), value.GetComponent<UnityEngine.UI.Text>().text);
		EngineHost.Wait(3);
		Assert.Null(EngineHost.FindActive("expDialog"));
	}

	[Fact]
	public void TheShopLeadsToTheMarketTheMapTheArenaAndTheMenuAndBack()
	{
		saveGame(Tutorial.FINISH_STATE);
		playFromMenu();

		// Each trip gives the object and method that leave the shop, the scene expected, and the
		// object and method that return. Every trip must end back in GameScene before the next one
		// starts.
		foreach (string[] trip in new[] {
			new[] { "GameScene", "doMarket", "MarketScene", "MarketScene", "doBack" },
			new[] { "GameScene", "doMap", "MapScene", "MapScene", "doBack" },
			new[] { "PlayerInfoPanel", "doExchangeGold", "MarketScene", "MarketScene", "doBack" },
		}) {
			Assert.True(EngineHost.Call(trip[0], trip[1]));
			// Only the gold exchange asks for confirmation, so only that trip taps okay before the
			// wait.
			if (trip[0] == "PlayerInfoPanel") {
				Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
			}
			EngineHost.Wait(5);
			Assert.Equal(trip[2], scene());
			Assert.True(EngineHost.Call(trip[3], trip[4]));
			EngineHost.Wait(5);
			Assert.Equal("GameScene", scene());
		}

		// The arena needs level 30: its alert leads back to the shop.
		Assert.True(EngineHost.Call("GameScene", "doArena"));
		EngineHost.Wait(5);
		Assert.Equal("ArenaScene", scene());
		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		EngineHost.Wait(5);
		Assert.Equal("GameScene", scene());

		// Going back from the shop ends at MainScene, so the test finishes where a play starts.
		Assert.True(EngineHost.Call("GameScene", "doBack"));
		EngineHost.Wait(5);
		Assert.Equal("MainScene", scene());
	}
}
