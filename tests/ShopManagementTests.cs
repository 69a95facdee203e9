/*
 * Drives the shop through EngineHost as a player would. openShop prepares GameData.instance on
 * MainScene, saves it and presses play, so GameScene starts from that save. Each test then taps,
 * drags and types, calls dialog methods by name and checks the outcome in GameData. The setup
 * callback runs after the shared defaults and before the save, so the furniture, customers,
 * materials and events it adds are part of the loaded game. Helpers place furniture, stock racks
 * and pick list blocks, and tapPaused pauses the shop before a tap.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The shop after the tutorials: furniture, stock, machines, drawings, customers, info screens,
// skills, rewards and events, as the player drives them.
public class ShopManagementTests : GameTest
{
	/// <summary>
	/// A property, not a cached field, so every use reads whatever GameData.instance holds at that
	/// moment.
	/// </summary>
	static GameData data => GameData.instance;

	// A game the game's own code saved: all tutorials seen, level 30, gold; GameScene loads it.
	static GameScene openShop(Action<GameData> setup = null)
	{
		// English is set first so the alert texts the tests compare match.
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
		// Marks the tutorial finished and adds 99 to the tip count of each listed tutorial state,
		// as for a player who has seen them all.
		data.tutorialState = Tutorial.FINISH_STATE;
		foreach (int t in new[] { Tutorial.THIEF_TUTORIAL_STATE, Tutorial.RICHMAN_TUTORIAL_STATE, Tutorial.CLOSE_SHOP_TUTORIAL_STATE, Tutorial.DECOMPOSER_TUTORIAL_STATE, Tutorial.REPAIRER_TUTORIAL_STATE, Tutorial.TRANSFORMER_TUTORIAL_STATE }) {
			data.increaseTipCount(Tutorial.getTipKey(t), 99);
		}
		data.playerData.level = 30;
		data.playerData.money = 100000;
		// the shopkeeper last stood by the door, away from where the dialogs are touched
		data.playerData.shopPosition = new Vector3(-600, -400, 0);
		// The callback may override any of the defaults above, and its changes are in the file
		// GameScene loads.
		setup?.Invoke(data);
		GameData.save(null);
		// doPlay opens the shop. Three seconds of frames pass before GameScene.instance is read.
		call("MainScene", "doPlay");
		EngineHost.Wait(3);
		return GameScene.instance;
	}

	static Equipment place(Equipment.Type type, bool bStashed = false)
	{
		Equipment e = furniture(type);
		e.bStashed = bStashed;
		// each piece stands apart, clear of the shopkeeper's reach
		e.x = 150 * data.getEquipments().Count;
		e.y = 700;
		data.addEquipment(e);
		return e;
	}

	static Rack rackWithSwords(int n)
	{
		Rack r = (Rack)place(Equipment.Type.WeaponRack);
		for (int i = 0; i < n; i++) {
			r.addItem(Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Normal));
		}
		return r;
	}

	static void call(string type, string method) => Assert.True(EngineHost.Call(type, method));

	/// <summary>
	/// Taps the named block, calls the given method on the given type, then lets one second of
	/// frames pass.
	/// </summary>
	static void pick(string block, string type, string method)
	{
		Assert.True(EngineHost.Tap(block));
		call(type, method);
		EngineHost.Wait(1);
	}

	/// <summary>
	/// n is the index of the item block in the item list dialog's display panel.
	/// </summary>
	static void pickItem(int n) => pick("itemListDlg/displayPanel/Item Block[" + n + "]", "ItemListDialog", "selectItem");

	// furniture answers a tap while the shop is paused
	static void tapPaused(string name)
	{
		call("GameScene", "doSwitchPause");
		EngineHost.Wait(0.5f);
		Assert.True(EngineHost.Tap(name));
		EngineHost.Wait(1);
	}

	/// <summary>
	/// Reads the message label of the scene's alert dialog and does not check that the dialog is
	/// visible.
	/// </summary>
	static string alertText() => GameScene.instance.alertDlg.lblMessage.GetComponent<UnityEngine.UI.Text>().text;

	[Fact]
	public void BoughtEquipmentIsStashedButTheOperatingTableNeedsTheFullVersion()
	{
		// The repairer on the floor is tapped at the end to check that its info dialog still opens
		// once the shop dialogs are closed.
		openShop(d => place(Equipment.Type.Repairer));
		call("GameScene", "doShowEquipmentListDialog");
		EngineHost.Wait(1);
		pick("eqListDlg/displayPanel/Equipment Block[12]", "EquipmentListDialog", "doBuy");
		call("MyConfirmDialog", "doOkay");
		Assert.True(data.getEquipments(Equipment.Type.Decomposer)[0].bStashed);
		// The price shows in the money change: 100000 - 1500 = 98500 after the first purchase, and
		// the new decomposer starts in the stash.
		Assert.Equal(100000 - 1500, data.playerData.money);
		// a second one is a piece of its own
		pick("eqListDlg/displayPanel/Equipment Block[12]", "EquipmentListDialog", "doBuy");
		call("MyConfirmDialog", "doOkay");
		// Buying from the same block twice gives two Decomposer entries with different guids.
		Assert.NotEqual(data.getEquipments(Equipment.Type.Decomposer)[0].guid, data.getEquipments(Equipment.Type.Decomposer)[1].guid);

		// The operating table (and its face redrawing) is refused while unpaid
		pick("eqListDlg/displayPanel/Equipment Block[22]", "EquipmentListDialog", "doBuy");
		Assert.Equal("This needs the full version.", alertText());
		Assert.Empty(data.getEquipments(Equipment.Type.OperatingTable));

		call("MyAlertDialog", "doOkay");
		call("EquipmentListDialog", "doClose");
		tapPaused("repairer(Clone)");
		Assert.True(GameScene.instance.eqInfoDlg.isVisible());
	}

	[Fact]
	public void EditModeMovesFurnitureBetweenStashAndFloor()
	{
		// The decomposer and the repairer start in the stash, and the rack starts on the floor
		// with two swords.
		openShop(d => { place(Equipment.Type.Decomposer, true); place(Equipment.Type.Repairer, true); rackWithSwords(2); });
		call("GameScene", "doSwitchEditMode");
		EngineHost.Wait(1);
		// Dragging onto a grid cell puts the piece on the floor, and dragging it to the point 0,50
		// puts it back in the stash.
		Assert.True(EngineHost.Drag("decomposer(Clone)", "gridArea/Grid(Clone)[125]"));
		EngineHost.Wait(1);
		Assert.False(data.getEquipments(Equipment.Type.Decomposer)[0].bStashed);
		Assert.True(EngineHost.Drag("decomposer(Clone)", "0,50"));
		EngineHost.Wait(1);
		Assert.True(data.getEquipments(Equipment.Type.Decomposer)[0].bStashed);
		// The decomposer was added first, yet after stashing it is at index 2, last in the
		// equipment list.
		Assert.Equal(Equipment.Type.Decomposer, data.getEquipments()[2].type);
		// a stocked rack put away drops its swords and keeps none
		Assert.True(EngineHost.Drag("weapon_rack(Clone)", "0,50"));
		EngineHost.Wait(1);
		Assert.Empty(((Rack)data.getEquipments(Equipment.Type.WeaponRack)[0]).getItems());
		// Both swords the rack held end up in the lost items.
		Assert.Equal(2, data.getLostItems().Count);
	}

	[Fact]
	public void ARackBlacklistsCustomersAndSwitchesItsTarget()
	{
		Equipment rack = null;
		// Two Orc customers are added. Blacklist block 1 is the second one, and only that customer
		// ends up blacklisted.
		openShop(d => { rack = rackWithSwords(1); for (int i = 0; i < 2; i++) d.addCustomer(Monster.getInstance(Monster.Type.Orc)); });
		tapPaused("weapon_rack(Clone)");
		call("ItemListDialog", "doBlacklist");
		EngineHost.Wait(1);
		pick("monsterBlacklistDlg/displayPanel/MonsterBlock[1]", "MonsterBlacklistDialog", "selectMonster");
		call("MonsterBlacklistDialog", "doSwitchTarget");
		Assert.True(rack.isContainBlacklist(data.getCustomers()[1]));
		Assert.False(rack.isContainBlacklist(data.getCustomers()[0]));
		// One switch moves the rack's target type to Vip.
		Assert.Equal(Equipment.TargetType.Vip, rack.targetType);
	}

	[Fact]
	public void StockIsStashedRenamedAndDiscarded()
	{
		Rack rack = null;
		openShop(d => rack = rackWithSwords(3));
		tapPaused("weapon_rack(Clone)");
		pickItem(0);
		call("ItemInfoDialog", "doRename");
		Assert.True(EngineHost.Type("inputerName", "Moonblade"));
		call("ItemInfoDialog", "doFinishRename");
		// The renamed sword goes to the stash, leaving two swords on the rack.
		call("ItemInfoDialog", "doPutStash");
		EngineHost.Wait(1);
		Assert.Equal("Moonblade", data.getStashItems()[0].displayName);

		// the list follows the move, so the next block is an item still on the rack
		pickItem(0);
		// Discarding the next sword leaves one on the rack and the stash unchanged at one item.
		call("ItemInfoDialog", "doDiscard");
		call("MyConfirmDialog", "doOkay");
		EngineHost.Wait(1);
		Assert.Single(rack.getItems());
		Assert.Single(data.getStashItems());
		// Auto arrange moves the last sword into the stash: 1 + 1 = 2.
		call("ItemListDialog", "doAutoArrangeIntoStash");
		Assert.Empty(rack.getItems());
		Assert.Equal(2, data.getStashItems().Count);
	}

	[Fact]
	public void TheDepositoryUpgradeCostsGoldThenNeedsALevel()
	{
		openShop();
		// Capacity is read before the upgrade, and one paid upgrade adds 10 to it.
		int cap = data.getDepositoryCapacity();
		tapPaused("depository");
		call("ItemListDialog", "doUpgrade");
		call("MyConfirmDialog", "doOkay");
		Assert.Equal(cap + 10, data.getDepositoryCapacity());
		Assert.True(data.playerData.money < 100000);

		EngineHost.Wait(1);
		Assert.True(EngineHost.Tap("depository"));
		EngineHost.Wait(1);
		// A second upgrade is refused at player level 30, with a message that names level 40.
		call("ItemListDialog", "doUpgrade");
		Assert.Contains("level 40", alertText());
	}

	[Fact]
	public void TheDecomposerTurnsChosenItemsIntoMaterials()
	{
		Rack rack = null;
		openShop(d => { rack = rackWithSwords(3); place(Equipment.Type.Decomposer); });
		tapPaused("decomposer(Clone)");
		// Deciding with nothing picked shows an alert. Then two of the three swords are picked and
		// decomposed.
		call("ItemListDialog", "doDecompose");
		Assert.True(GameScene.instance.alertDlg.isVisible());
		call("MyAlertDialog", "doOkay");
		pickItem(0);
		pickItem(1);
		call("ItemListDialog", "doDecompose");
		call("MyConfirmDialog", "doOkay");
		// After thirty seconds of frames, one sword remains, and at least two lost materials are
		// expected from the two decomposed swords.
		EngineHost.Wait(30);
		Assert.Single(rack.getItems());
		Assert.True(data.getLostMaterials().Count >= 2);
	}

	[Fact]
	public void TheTransformerFeedsOneItemIntoAMatchingOne()
	{
		Rack rack = null;
		openShop(d => { rack = rackWithSwords(2); place(Equipment.Type.Transformer); });
		tapPaused("transformer(Clone)");
		// The target is the first sword and the additive the second, each confirmed through the
		// item info dialog.
		call("TransformDialog", "doPickTarget");
		EngineHost.Wait(1);
		pickItem(0);
		call("ItemInfoDialog", "doChoose");
		call("TransformDialog", "doPickAdditive");
		EngineHost.Wait(1);
		pickItem(1);
		call("ItemInfoDialog", "doChoose");
		call("TransformDialog", "doTransform");
		// Unpausing lets the transform run. Afterwards the rack is empty, and its one lost item is
		// marked transformed.
		call("GameScene", "doSwitchPause");
		EngineHost.Wait(7);
		Assert.Empty(rack.getItems());
		Assert.True(Assert.Single(data.getLostItems()).bTransformed);
	}

	[Fact]
	public void TheExchangerTradesThreeOfAMaterialForTheNextTier()
	{
		// The seven Wood_1 are added to whatever the game already holds, so the count is read back
		// rather than assumed.
		openShop(d => { place(Equipment.Type.MaterialExchanger); place(Equipment.Type.Duplicator); d.increaseMaterial(ItemMaterial.Type.Wood_1, 7); d.increaseMaterial(ItemMaterial.Type.Ore_1, 1); });
		int wood = data.getMaterialNumber(ItemMaterial.Type.Wood_1);
		tapPaused("material_exchanger(Clone)");
		pick("materialListDlg/displayPanel/MaterialBlock[0]", "MaterialListDialog", "doSelectMaterial");
		call("GameScene", "doSwitchPause");
		// Five seconds pass per unit of wood. Each three Wood_1 become one Wood_2 on the floor:
		// with wood = 7, that gives 7 / 3 = 2 Wood_2 and leaves 7 % 3 = 1.
		EngineHost.Wait(5 * wood);
		Assert.Equal(wood % 3, data.getMaterialNumber(ItemMaterial.Type.Wood_1));
		Assert.Equal(wood / 3, data.getLostMaterials().FindAll(t => t == ItemMaterial.Type.Wood_2).Count);

		EngineHost.Wait(1);
		tapPaused("duplicator(Clone)");
		// The duplicator's block 10 selects Ore_1, the material given once in setup.
		pick("materialListDlg/displayPanel/MaterialBlock[10]", "MaterialListDialog", "doSelectMaterial");
		Assert.Equal(ItemMaterial.Type.Ore_1, data.getEquipments(Equipment.Type.Duplicator)[0].chosenMaterialType);
	}

	[Fact]
	public void ThePaintedBoardIsSavedAsAPngAndHungInTheShop()
	{
		GameScene scene = openShop();
		Assert.True(EngineHost.Tap("drawingBoard"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Drag("drawBoardDlg/displayPanel", "3,2"));
		EngineHost.Wait(1);
		call("DrawBoardDialog", "doOkay");
		EngineHost.Wait(1);
		// dataDir comes from the test base, and the board is written there under
		// UserData/DrawingBoard.png.
		string png = Path.Combine(dataDir, "UserData", "DrawingBoard.png");
		Assert.True(File.Exists(png));
		// The drawn picture hangs as the single child of the scene's drawing board.
		Assert.Equal(1, scene.drawingBoard.transform.childCount);

		// a cleared board is not kept
		Assert.True(EngineHost.Tap("drawingBoard"));
		EngineHost.Wait(1);
		call("DrawBoardDialog", "doClear");
		// Clearing and then confirming deletes the PNG written before.
		call("DrawBoardDialog", "doOkay");
		Assert.False(File.Exists(png));
	}

	[Fact]
	public void CustomersAreFavouredRenamedAndKicked()
	{
		openShop(d => { for (int i = 0; i < 3; i++) d.addCustomer(Monster.getInstance(Monster.Type.Orc)); });
		Monster first = data.getCustomers()[0];
		call("GameScene", "doShowCustomers");
		EngineHost.Wait(1);
		// Block 0 is the first customer. Favourite, rename and the extra info dialog are done
		// before the kick removes it, leaving two customers.
		pick("monsterListDlg/displayPanel/MonsterBlock[0]", "MonsterListDialog", "selectMonster");
		call("MonsterInfoDialog", "doSwitchFavorite");
		call("MonsterInfoDialog", "doRename");
		Assert.True(EngineHost.Type("inputerName", "Grunt"));
		call("MonsterInfoDialog", "doFinishRename");
		call("MonsterInfoDialog", "doShowExtraInfoDialog");
		Assert.True(GameScene.instance.monsterExtraInfoDlg.isVisible());
		call("MonsterInfoDialog", "doKick");
		call("MyConfirmDialog", "doOkay");
		Assert.True(first.bFavorite);
		Assert.Equal("Grunt", first.getName());
		Assert.Equal(2, data.getCustomers().Count);
		Assert.DoesNotContain(first, data.getCustomers());
	}

	[Fact]
	public void InfoScreensOpen()
	{
		// With Wood_1 in hand, material block 0 opens the info dialog, while block 1 gives the
		// locked alert.
		GameScene scene = openShop(d => d.increaseMaterial(ItemMaterial.Type.Wood_1, 3));
		Assert.True(EngineHost.Tap("handbook"));
		EngineHost.Wait(3);
		pick("monsterListDlg/displayPanel/MonsterBlock[0]", "MonsterListDialog", "selectMonster");
		Assert.True(scene.monsterHandbookDlg.isVisible());
		call("MonsterListDialog", "doClose");
		call("GameScene", "doShowMaterials");
		EngineHost.Wait(1);
		pick("materialListDlg/displayPanel/MaterialBlock[1]", "MaterialListDialog", "doSelectMaterial");
		Assert.Equal("This material is locked.", alertText());
		call("MyAlertDialog", "doOkay");
		pick("materialListDlg/displayPanel/MaterialBlock[0]", "MaterialListDialog", "doSelectMaterial");
		Assert.True(scene.materialInfoDlg.isVisible());
		call("MaterialListDialog", "doClose");
		Assert.True(EngineHost.Tap("storeSign"));
		EngineHost.Wait(1);
		Assert.True(scene.reviewListDlg.isVisible());
		call("ReviewListDialog", "doClose");
		call("GameScene", "doShowAnalyticsDialog");
		Assert.True(scene.analyticsDlg.isVisible());
	}

	[Fact]
	public void ALevelUpGivesASkillPointThatRaisesASkillEffect()
	{
		// The exp is one short of what level 30 needs, so 10 more exp crosses it and grants
		// exactly one skill point.
		GameScene scene = openShop(d => { d.playerData.level = 29; d.playerData.exp = Monster.calculateReqExp(30) - 1; });
		scene.getPlayer().increaseExp(10);
		Assert.Equal(1, data.getSkillPoints());
		call("GameScene", "doShowSkillTreeDialog");
		EngineHost.Wait(1);
		pick("skillTreeDlg/displayPanel/Fame", "SkillTreeDialog", "doSelectSkill");
		call("SkillTreeDialog", "doLearn");
		// One point in Fame gives an effect value of 2.
		Assert.Equal(2, PlayerSkill.getInstance(PlayerSkill.Type.Fame).getEffectValue());
		pick("skillTreeDlg/displayPanel/Speecher", "SkillTreeDialog", "doSelectSkill");
		call("SkillTreeDialog", "doLearn");
		// With the only point spent, Speecher cannot be learned and stays at level 0.
		Assert.Equal("Not enough skill points.", alertText());
		Assert.Equal(0, data.getSkillLevel(PlayerSkill.Type.Speecher));
		// closing the tree resumes the shop, without the "Paused" label
		call("MyAlertDialog", "doOkay");
		call("SkillTreeDialog", "doClose");
		EngineHost.Wait(1);
		Assert.False(scene.isPaused());
		Assert.Null(EngineHost.FindActive("lblPaused"));
		Assert.True(scene.btnPause.GetComponent<UnityEngine.UI.Button>().interactable);
	}

	[Fact]
	public void TheDailyRewardOfTheNextDayIsClaimedOnce()
	{
		// A last check one day back makes the daily reward dialog show at start. Claiming day 1
		// pays 200 gold (100000 to 100200), and a second check finds nothing due.
		openShop(d => d.lastDailyRewardCheckedDate = DateTime.Now.AddDays(-1));
		Assert.True(GameScene.instance.dailyRewardDlg.isVisible());
		pick("dailyRewardDlg/displayPanel/templateBlock(Clone)[0]/Claim Button", "DailyRewardDialog", "doGetReward");
		Assert.Equal(100200, data.playerData.money);
		Assert.True(data.getDailyRewardClaimed(1));
		Assert.False(data.checkDailyReward());
	}

	[Fact]
	public void AReachedAchievementPaysGemsAndMovesToItsNextGoal()
	{
		openShop(d => d.increaseGem(20));
		Assert.True(EngineHost.Tap("prizeCup"));
		EngineHost.Wait(1);
		pick("achievementDlg/displayPanel/templateBlock(Clone)[0]/Reward Panel/Button", "AchievementDialog", "doGetReward");
		// 20 gems given in setup plus the 10 paid by the claim make 30.
		Assert.Equal(30, data.getGem());
		Achievement claimed = Assert.Single(data.getAchievementList(), a => a.getCondition() == 1);
		Assert.Equal(claimed.getGoal(1), claimed.getGoalByCondition());
	}

	[Fact]
	public void AnOrderFailsWithoutTheGoodsAndIsAbandoned()
	{
		// With the last event generation three hours back, an order is offered at start. It is
		// accepted with no goods at hand, so doGive fails.
		GameScene scene = openShop(d => d.lastGenerateEventTime = DateTime.Now.AddHours(-3));
		call("EventView", "doAcceptOrder");
		Assert.NotNull(data.getEvent());
		call("GameScene", "doViewEventInfo");
		EngineHost.Wait(1);
		call("EventInfoDialog", "doGive");
		Assert.Equal("The event could not be finished.", alertText());
		call("MyAlertDialog", "doOkay");
		call("EventInfoDialog", "doAbandon");
		call("MyConfirmDialog", "doOkay");
		Assert.Null(data.getEvent());

		// the learn-attribute notice unlocks the attribute it announces
		int unlocked = data.getUnlockedItemAttrTypes().Count;
		EngineHost.Wait(1);
		// The notice is shown directly on the scene, and accepting it adds one unlocked attribute
		// type.
		scene.showLearnItemAttrEvent();
		call("EventView", "doAcceptNotify");
		Assert.Equal(unlocked + 1, data.getUnlockedItemAttrTypes().Count);
	}

	[Fact]
	public void NothingIsBoughtOrResetWithoutTheGoldOrGems()
	{
		// With 100 gold, equipment block 0 cannot be bought. Money and equipment stay as they
		// were, and an alert is left to dismiss.
		openShop(d => d.playerData.money = 100);
		call("GameScene", "doShowEquipmentListDialog");
		EngineHost.Wait(1);
		pick("eqListDlg/displayPanel/Equipment Block[0]", "EquipmentListDialog", "doBuy");
		call("MyConfirmDialog", "doOkay");
		Assert.Empty(data.getEquipments());
		Assert.Equal(100, data.playerData.money);
		call("MyAlertDialog", "doOkay");
		call("EquipmentListDialog", "doClose");
		call("GameScene", "doShowSkillTreeDialog");
		// The reset ends in an alert, and the skill points stay at 0.
		call("SkillTreeDialog", "doReset");
		call("MyConfirmDialog", "doOkay");
		Assert.True(GameScene.instance.alertDlg.isVisible());
		Assert.Equal(0, data.getSkillPoints());
	}

	[Fact]
	public void TheBasicTutorialGoesOnFromTheMarketCheckpoint()
	{
		// A saved state of 56 resumes at 57.
		openShop(d => d.tutorialState = 56);
		Assert.Equal(57, GameScene.instance.tutorial.state);
	}

	[Fact]
	public void AnAcceptedMaterialOrderIsDeliveredForItsReward()
	{
		GameEvent ev = null;
		// The event is made first so its target material and count can be read. One more than
		// asked is given: a target of 5 means 6 are held and 1 remains after delivery, and money
		// rises by ev.money.
		openShop(d => { d.setEvent(ev = GameEvent.getInstance(GameEvent.Type.OrderMaterials)); d.increaseMaterial(ev.targetMaterialType, ev.targetNumber + 1); });
		call("GameScene", "doViewEventInfo");
		EngineHost.Wait(1);
		call("EventInfoDialog", "doGive");
		Assert.Null(data.getEvent());
		Assert.Equal(1, data.getMaterialNumber(ev.targetMaterialType));
		Assert.Equal(100000 + ev.money, data.playerData.money);
	}
}
