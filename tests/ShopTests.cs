/*
 * Drives GameScene on a freshly reset game. openShop resets GameData and TempData and sets level
 * 25, 50000 gold, 50 gems and 30 of every material. It then runs the setup callback and loads
 * GameScene. guest makes level-20 Orcs with 5000 gold and a worn axe and adds them to TempData as
 * presented monsters at a given status and shop position. Tests pass time with waitFor or
 * EngineHost.Wait, tap scene objects by name, call dialog methods by name, and read results from
 * GameData, the customers and the counters in the saved JSON.
 */
using System;
using LitJson;
using UnityEngine;
using Xunit;

// The shop after the basic tutorial, driven through GameScene as the host does: crafting, makers, selling and
// services to customers, thieves, the ad board, the door and the pickups.
public class ShopTests : GameTest
{
	// A game past the shop and adventure tutorials, as a save (and the customers in the shop, as a scene change)
	// would hold it.
	static GameData openShop(Action<GameData> setup = null)
	{
		UserPref.setLanguage(Const.Language.English);
		Singleton<GameManager>.Instance.init();
		GameData.reset();
		TempData.reset();
		GameData d = GameData.instance;
		d.tutorialState = 115;
		d.playerData.level = 25;
		d.playerData.money = 50000;
		d.increaseGem(50);
		// Thirty of every material type is added, and later checks compare against these counts.
		foreach (ItemMaterial.Type t in Enum.GetValues(typeof(ItemMaterial.Type))) {
			d.increaseMaterial(t, 30);
		}
		if (setup != null) {
			setup(d);
		}
		// The callback has run by now, so the scene loads with its furniture and customers. Two
		// seconds of frames let it settle.
		Assert.True(EngineHost.LoadScene("GameScene"));
		EngineHost.Wait(2);
		return d;
	}

	// Furniture at x on the row the player stands by (customers stand at most 2.4 to either side).
	static void place(GameData d, Equipment.Type type, float x)
	{
		Equipment e = furniture(type);
		// The y of 50 puts the piece on the player's row. A machine at x = 2 is 0.5 from a guest
		// standing at the default 1.5.
		e.x = x;
		e.y = 50f;
		d.addEquipment(e);
	}

	// A customer back from adventures (level 20, 5000 gold, a worn axe) standing in the shop at x.
	static Monster guest(Monster.Status status, float x = 1.5f)
	{
		Monster m = Monster.getInstance(Monster.Type.Orc, 20, false);
		// Both money fields are set to 5000, and the service tests compare m.money against that.
		m.money = m.tmpMoney = 5000;
		m.status = status;
		m.shopPosition = new Vector3(x, 0f, 0f);
		Weapon axe = Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Normal, false);
		// The worn axe fed here is the m.weapon that the repair, enchant and upgrade tests act on.
		axe.durability = 10;
		m.feedItem(axe);
		TempData.instance.addPresentedMonster(m);
		return m;
	}

	static void tap(string name)
	{
		Assert.True(EngineHost.Tap(name), name);
	}

	static string text(string name)
	{
		return EngineHost.FindActive(name).GetComponent<UnityEngine.UI.Text>().text;
	}

	static void call(string type, string method)
	{
		Assert.True(EngineHost.Call(type, method), type + "." + method);
	}

	static bool waitFor(Func<bool> done, float seconds, float step = 0.5f)
	{
		// Polls every step seconds until done holds or the time runs out, then checks done once
		// more, so a condition met during the last wait still counts. With seconds 60 and step
		// 0.5, that is at most 120 waits.
		for (float t = 0; t < seconds && !done(); t += step) {
			EngineHost.Wait(step);
		}
		return done();
	}

	// The counters the game saves (totalRepairCount...).
	static int total(string key)
	{
		// Serialises the whole game and reads one top-level key as an int.
		return (int)JsonMapper.ToObject(GameData.getJsonString())[key];
	}

	static MonsterSprite sprite(Monster m)
	{
		return GameScene.instance.findMonsterSpriteByData(m);
	}

	// The player touches that creature (the N-th of its name in the monster layer).
	static void tapMonster(MonsterSprite ms)
	{
		// Counts the earlier active siblings with the same name, so the tap path reaches this
		// sprite when several share a name. A third Orc after two active ones is Orc[2].
		int n = 0;
		foreach (Transform t in GameScene.instance.monsterLayer) {
			if (t == ms.transform) {
				break;
			}
			n += (t.name == ms.name && t.gameObject.activeSelf) ? 1 : 0;
		}
		tap("monsterLayer/" + ms.name + "[" + n + "]");
	}

	// The player taps an unbuilt maker and accepts its price.
	static void build(string maker)
	{
		// Tapping an unbuilt maker brings up a price confirm. Four seconds of frames pass after
		// accepting it.
		tap(maker);
		EngineHost.Wait(1);
		call("MyConfirmDialog", "doOkay");
		EngineHost.Wait(4);
	}

	// The player answers the customer waiting at a repairer, enchanter or upgrader and picks its weapon.
	static void answer(Monster m, string action)
	{
		// Waits up to 60 s for the guest to await an answer. Only the first Orc in the layer is
		// tapped, so this fits tests with a single guest.
		Assert.True(waitFor(() => sprite(m).isWaitingResponse(), 60));
		tap("monsterLayer/Orc[0]");
		Assert.True(waitFor(() => GameScene.instance.monsterInfoDlg.isVisible(), 10));
		call("MonsterInfoDialog", "doShowEquipmentsDialog");
		// Opens the weapon slot, selects it and runs the given ItemInfoDialog action, such as
		// doRepair.
		tap("monsterEqDlg/weapon");
		call("MonsterEqDialog", "doSelectItem");
		call("ItemInfoDialog", action);
	}

	[Fact]
	public void CraftingABatchTakesGoldAndMaterialsForEachItem()
	{
		GameData d = openShop();
		int wood = d.getMaterialNumber(ItemMaterial.Type.Wood_1);
		build("weaponMaker");
		tap("weaponMaker");
		EngineHost.Wait(1);
		tap("displayPanel/Item Block[1]");
		call("ItemMakerDialog", "selectItem");
		// The slider is dragged left and the change is read. The checks below expect a batch of
		// three axes.
		Assert.True(EngineHost.Drag("numberSlider", "-28,0"));
		call("ItemPrototypeDialog", "onChangeBuildNumber");
		call("ItemPrototypeDialog", "doBuild");
		// Waits 120 s in 0.05 s steps so the whole batch finishes.
		EngineHost.Wait(120, 0.05f);

		Item axe = GameManager.getPrototypeItem(Item.Kind.Weapon, (int)Weapon.Type.Axe, 1);
		// Gold falls by 1000 for building the maker plus the axe price for each of three. If the
		// axe cost 100, that is 50000 - 1000 - 300 = 48700.
		Assert.Equal(50000 - 1000 - 3 * axe.price, d.playerData.money);
		Assert.Equal(3, d.getStashItems().Count);
		Assert.Equal(3, total("totalMadeWeapons"));
		// Each axe uses two Wood_1, so the count falls by 6.
		Assert.Equal(wood - 3 * 2, d.getMaterialNumber(ItemMaterial.Type.Wood_1));
		Assert.True(d.playerData.exp > 0);
	}

	[Fact]
	public void CraftingIsRefusedWithoutTheGoldOrTheMaterials()
	{
		// Herb_2 is emptied before the scene loads, so the first build is refused with the
		// materials message.
		GameData d = openShop(g => g.decreaseMaterial(ItemMaterial.Type.Herb_2, g.getMaterialNumber(ItemMaterial.Type.Herb_2)));
		build("potionMaker");
		tap("potionMaker");
		EngineHost.Wait(1);
		tap("displayPanel/Item Block[0]");
		call("ItemMakerDialog", "selectItem");
		call("ItemPrototypeDialog", "doBuild");
		Assert.Equal("Not enough materials.", text("lblGrowl"));

		// Materials are restored but gold drops to 5. The build then does nothing: money stays 5
		// and no potion is counted.
		d.playerData.money = 5;
		d.increaseMaterial(ItemMaterial.Type.Herb_2, 30);
		call("ItemPrototypeDialog", "doBuild");
		EngineHost.Wait(60, 0.05f);
		Assert.Equal(5, d.playerData.money);
		Assert.Equal(0, total("totalMadePotions"));
	}

	[Fact]
	public void MakerIsBuiltUpgradedAndResetOnlyAsItsLevelAllows()
	{
		GameData d = openShop();
		build("armorMaker");
		Assert.Equal(1, d.armorMaker.level);
		tap("armorMaker");
		EngineHost.Wait(1);
		call("ItemMakerDialog", "doUpgrade");
		call("UpgradeItemMakerDialog", "doUpgradeProductionSpeed");
		call("MyConfirmDialog", "doOkay");
		EngineHost.Wait(4);
		Assert.Equal(2, d.armorMaker.level);
		// The production speed upgrade costs 3000 on top of the 1000 build.
		Assert.Equal(50000 - 1000 - 3000, d.playerData.money);

		// level 2 wants a player of level 40: refused
		tap("armorMaker");
		EngineHost.Wait(1);
		call("ItemMakerDialog", "doUpgrade");
		Assert.True(GameScene.instance.alertDlg.isVisible());
		call("MyAlertDialog", "doOkay");
		// Resetting the level costs 15 gems (50 to 35) and puts the maker back at level 1.
		call("ItemMakerDialog", "doResetLevel");
		call("MyConfirmDialog", "doOkay");
		Assert.Equal(1, d.armorMaker.level);
		Assert.Equal(50 - 15, d.getGem());
	}

	[Fact]
	public void CustomerAtTheCounterPaysWhenServedAndLeavesAReview()
	{
		Monster m = null;
		Item axe = Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Normal, false);
		GameData d = openShop(g => {
			// Counter at -2 and guest at -1.5, 0.5 apart, with the axe already chosen.
			place(g, Equipment.Type.CheckoutCounter, -2f);
			m = guest(Monster.Status.CheckOut, -1.5f);
			m.chosenItems.Add(axe);
		});
		Assert.True(waitFor(() => sprite(m).isWaitingResponse(), 30));
		tap("monsterLayer/Orc[0]");
		EngineHost.Wait(5);

		// The price moves from customer to player, so each side differs from its start by
		// getAcutalPrice. One weapon is sold and one review is left.
		Assert.Equal(50000 + axe.getAcutalPrice(), d.playerData.money);
		Assert.Equal(5000 - axe.getAcutalPrice(), m.money);
		Assert.Equal(1, d.getTotalSoldWeapons());
		Assert.Single(d.getReviews());
	}

	[Fact]
	public void RepairerFixesTheCustomersItemForItsGold()
	{
		Monster m = null;
		GameData d = openShop(g => {
			place(g, Equipment.Type.Repairer, 2f);
			m = guest(Monster.Status.Coming);
		});
		// The cost is read before the service, while the axe is still worn.
		int cost = m.weapon.getRepairCost();
		answer(m, "doRepair");
		EngineHost.Wait(20);

		Assert.Equal(m.weapon.maxDurability, m.weapon.durability);
		Assert.Equal(50000 + cost, d.playerData.money);
		Assert.Equal(5000 - cost, m.money);
		Assert.Equal(1, total("totalRepairCount"));
	}

	[Fact]
	public void AdvanceRepairRaisesTheMaxDurabilityForGoldAndFiveGemsWhichThePlayerMustHave()
	{
		Monster m = null;
		GameData d = openShop(g => {
			place(g, Equipment.Type.AdvanceRepairer, 2f);
			// Taking 46 of the 50 gems leaves 4, one short of the five the title names.
			g.decreaseGem(46);
			m = guest(Monster.Status.Coming);
		});
		int max = m.weapon.maxDurability;
		// fee is what the guest pays and own, read with true, is what the player pays out, so the
		// player nets fee - own.
		int fee = m.weapon.getAdvanceRepairCost(false), own = m.weapon.getAdvanceRepairCost(true);
		answer(m, "doAdvanceRepair");
		call("MyConfirmDialog", "doOkay");
		// The first try is refused with an alert, and doAdvanceRepair is then called again on the
		// still-open item info dialog.
		Assert.Equal("You cannot afford it.", text("alertDlg/lblMessage"));
		call("MyAlertDialog", "doOkay");

		d.increaseGem(5);
		call("ItemInfoDialog", "doAdvanceRepair");
		call("MyConfirmDialog", "doOkay");
		EngineHost.Wait(20);
		Assert.True(m.weapon.maxDurability > max);
		Assert.Equal(m.weapon.maxDurability, m.weapon.durability);
		// 4 + 5 = 9 gems after the top-up, and 5 are spent, leaving 4.
		Assert.Equal(4, d.getGem());
		Assert.Equal(50000 + fee - own, d.playerData.money);
		Assert.Equal(5000 - fee, m.money);
	}

	[Fact]
	public void EnchanterAddsTheChosenAttributeForGoldAndMaterial()
	{
		Monster m = null;
		GameData d = openShop(g => {
			place(g, Equipment.Type.Enchanter, 2f);
			m = guest(Monster.Status.Coming);
		});
		int attrs = m.weapon.attrList.Count;
		answer(m, "doEnchant");
		Assert.True(GameScene.instance.enchantItemDlg.isVisible());
		// The first attribute block is chosen, and twenty seconds let the enchant finish.
		tap("enchantItemDlg/displayPanel/Attribute Block[0]");
		call("EnchantItemDialog", "doSelectAttr");
		EngineHost.Wait(20);

		Assert.Equal(attrs + 1, m.weapon.attrList.Count);
		// Whatever the guest paid is exactly what the player gained.
		Assert.True(m.money < 5000 && d.playerData.money == 50000 + 5000 - m.money);
		Assert.Equal(1, total("totalEnchantCount"));
	}

	[Fact]
	public void UpgraderRaisesTheItemLevelWithThePlayersMaterials()
	{
		Monster m = null;
		GameData d = openShop(g => {
			place(g, Equipment.Type.Upgrader, 2f);
			// The level-2 axe prototype is learned so the upgrade can take the axe to level 2.
			g.learnWeaponPrototype(Weapon.Type.Axe, 2);
			m = guest(Monster.Status.Coming);
		});
		int cost = m.weapon.getUpgradeCost();
		answer(m, "doUpgrade");
		call("MyConfirmDialog", "doOkay");
		EngineHost.Wait(20);

		Assert.Equal(2, m.weapon.level);
		Assert.Equal(5000 - cost, m.money);
		// The materials come from the player, so Wood_2 falls below the 30 given at start.
		Assert.True(d.getMaterialNumber(ItemMaterial.Type.Wood_2) < 30);
		Assert.Equal(1, total("totalUpgradeCount"));
	}

	[Fact]
	public void ShopperTakesARecommendedItemAndAPasserByIsInvitedIn()
	{
		// A shopper agrees two times in three at best (Salesman 5): the player asks while it browses the rack, on a
		// few shop days if need be.
		Monster[] shoppers = new Monster[4];
		Monster passer = null;
		GameData d = null;
		ItemListDialog list = null;
		// Up to five shop days. Each reopens the shop and, for 30 s, taps a shopper that is
		// browsing with a target equipment, until the item list opens.
		for (int day = 0; day < 5 && !(list != null && list.isVisible()); day++) {
			d = openShop(g => {
				place(g, Equipment.Type.WeaponRack, 2f);
				g.addStashItem(Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Normal, false));
				g.getSkillData()[PlayerSkill.Type.Salesman] = 5;
				g.getSkillData()[PlayerSkill.Type.Speecher] = 5;
				for (int i = 0; i < shoppers.Length; i++) {
					shoppers[i] = guest(Monster.Status.Coming);
				}
				// A passer-by at -1 with Unknown status, invited in later.
				passer = guest(Monster.Status.Unknown, -1f);
			});
			list = GameScene.instance.itemListDlg;
			// Polls every 1.5 s, and taps only while the list is closed and some shopper has a
			// target equipment.
			waitFor(() => {
				Monster s = Array.Find(shoppers, m => sprite(m).isShopping() && sprite(m).getTargetEquipment() != null);
				if (!list.isVisible() && s != null) {
					tapMonster(sprite(s));
				}
				return list.isVisible();
			}, 30, 1.5f);
		}
		Assert.Equal(ItemInfoDialog.Mode.PickForRecommend, list.getMode());
		tap("itemListDlg/displayPanel/Item Block[0]");
		call("ItemListDialog", "selectItem");
		call("ItemInfoDialog", "doChoose");
		// a worse item than the one the shopper holds is confirmed first
		if (GameScene.instance.confirmDlg.isVisible()) {
			call("MyConfirmDialog", "doOkay");
		}
		Assert.Equal(1, total("totalRecommendItems"));
		// The recommended axe leaves the stash.
		Assert.Empty(d.getStashItems());

		// Taps the passer-by every 2 s, for up to 120 s, until an invited customer is counted.
		Assert.True(waitFor(() => {
			if (total("totalInvitedCustomers") > 0) {
				return true;
			}
			tapMonster(sprite(passer));
			return false;
		}, 120, 2f));
		Assert.True(passer.bVisistedShop);
	}

	[Fact]
	public void TappedThiefDropsWhatItStole()
	{
		Monster thief = null;
		Item axe = Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Normal, false);
		GameData d = openShop(g => {
			// A leaving thief carrying the axe shows a thief icon. One tap makes it drop the axe
			// among the lost items.
			thief = guest(Monster.Status.Leaving);
			thief.customerType = Monster.CustomerType.Thief;
			thief.stolenItem = axe;
		});
		Assert.True(sprite(thief).isThiefIconExist());
		tapMonster(sprite(thief));
		EngineHost.Wait(1);

		Assert.Null(thief.stolenItem);
		Assert.Contains(axe, d.getLostItems());
		Assert.Equal(1, total("totalCatchedThieves"));
	}

	[Fact]
	public void ThiefThatStoleNothingComesBackIntoTheShopAsNoThief()
	{
		// a passer-by that rolled Thief and walked off without stealing, as the shop takes it back from a scene
		// change, with the thief tip not seen yet
		Monster passer = null;
		openShop(g => {
			g.tutorialState = Tutorial.FINISH_STATE;
			g.increaseTipCount(Tutorial.getTipKey(Tutorial.CLOSE_SHOP_TUTORIAL_STATE), 99);
			passer = guest(Monster.Status.Leaving, -1f);
			passer.customerType = Monster.CustomerType.Thief;
		});
		// A thief with no stolen item gets no icon and starts no thief tutorial.
		Assert.False(sprite(passer).isThiefIconExist());
		Assert.False(GameScene.instance.tutorial.isThiefTutorial());
	}

	[Fact]
	public void AdBoardRunsOnePromotionAtATimeAndBringsWavesOfCustomers()
	{
		GameData d = openShop(g => {
			for (int i = 0; i < 20; i++) {
				// Twenty customers are on record, and the three promotion waves must bring at
				// least 15 more sprites into the scene.
				g.addCustomer(GameManager.createNewMonsterData(0));
			}
		});
		int before = GameScene.instance.getMonsters().Count;
		tap("adBoard");
		call("MyConfirmDialog", "doOkay");
		// The ad is paid once, 750 gold (30 × 25), and money is unchanged after all three waves.
		Assert.Equal(50000 - 30 * 25, d.playerData.money);
		Assert.Equal(3, d.remainPromotionMonsterWaves);

		EngineHost.Wait(1);
		// A second tap while the promotion runs shows the already-running alert.
		tap("adBoard");
		Assert.StartsWith("A promotion is already running", text("alertDlg/lblMessage"));
		EngineHost.Wait(10);
		Assert.Equal(0, d.remainPromotionMonsterWaves);
		Assert.True(d.isInPromotion());
		Assert.True(GameScene.instance.getMonsters().Count >= before + 15);
		Assert.Equal(50000 - 30 * 25, d.playerData.money);
	}

	[Fact]
	public void ClosingTheShopSendsShoppersOutAndTheDoorsMustStopFirst()
	{
		Monster m = null;
		openShop(g => {
			place(g, Equipment.Type.WeaponRack, 2f);
			m = guest(Monster.Status.Coming);
		});
		// Closing sends the browsing guest into Leaving status. A tap right away opens no confirm,
		// and after 6 s the next tap can reopen the shop.
		tap("switcher");
		call("MyConfirmDialog", "doOkay");
		Assert.True(TempData.instance.bShopClosed);
		Assert.Equal(Monster.Status.Leaving, m.status);

		tap("switcher");
		Assert.False(GameScene.instance.confirmDlg.isVisible());
		EngineHost.Wait(6);
		tap("switcher");
		call("MyConfirmDialog", "doOkay");
		Assert.False(TempData.instance.bShopClosed);
	}

	[Fact]
	public void PlayerPicksUpGarbageGoldMaterialsAndLostItemsUnlessTheDepositoryIsFull()
	{
		Item axe = null;
		GameData d = openShop(g => {
			axe = Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Normal, false);
			Garbage garbage = Garbage.getInstance();
			garbage.x = 1f;
			g.addGarbage(garbage, true);
			g.addLostGold(40);
			g.addLostMaterial(ItemMaterial.Type.Herb_5);
			g.addLostItem(axe);
			for (int i = 0; i < 10; i++) {
				g.addStashItem(Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Normal, false));
			}
		});
		int money = d.playerData.money;
		int herbs = d.getMaterialNumber(ItemMaterial.Type.Herb_5);
		// Each pickup is tapped and waited on, up to 600 s, until it is gone. The axe stays, so
		// its wait runs out.
		foreach (string pickup in new[] { "Garbage(Clone)", "Gold(Clone)", "ItemMaterial(Clone)", "CollectableItem(Clone)" }) {
			tap(pickup);
			waitFor(() => EngineHost.FindActive(pickup) == null, 600, 5f);
		}
		Assert.Empty(d.getGarbages());
		Assert.Empty(d.getLostGolds());
		// The gain is more than the 40 lost gold alone.
		Assert.True(d.playerData.money > money + 40);
		Assert.Equal(herbs + 1, d.getMaterialNumber(ItemMaterial.Type.Herb_5));
		// ten items fill the depository: the lost axe stays on the floor
		Assert.Contains(axe, d.getLostItems());
		Assert.NotNull(EngineHost.FindActive("CollectableItem(Clone)"));
	}
}
