/*
 * Plays the market as a saved game. The constructor builds a post-tutorial GameData, play saves it
 * with the given gems and starts the program from the loading scene, and pick drives a shop dialog
 * through buy and confirm. The store fails, and Chartboost has no ad, unless a test turns them on;
 * Dispose turns ads off again so that the static setting does not carry into the next test.
 * Purchases end up in PersistentData's transaction records and are reported through ConnManager to
 * the test server.
 */
using System;
using System.Collections.Generic;
using ChartboostSDK;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The market's shops, the gem store and the ads, played from the start; the store and the ad networks pay or show only
// when a test says so, and purchases are reported to the server's stand-in.
public class MarketTests : ServerTests, IDisposable
{
	public MarketTests()
	{
		Singleton<GameManager>.Instance.init();
		UserPref.setLanguage(Const.Language.English);
		// A fresh session (no ad shown yet), and a game played past the tutorials and saved once.
		GameData.reset();
		GameData.instance.tutorialState = Tutorial.FINISH_STATE;
		GameData.instance.bNewGame = false;
		// With TempData cleared the session is fresh, so no ad has been shown yet.
		TempData.instance = null;
	}

	/// <summary>
	/// Because the class lists IDisposable again, the interface maps to this method rather than to
	/// GameTest's; it switches ads off and then runs the base clean-up.
	/// </summary>
	public new void Dispose()
	{
		Chartboost.SetAdsAvailableForTest(false);
		base.Dispose();
	}

	// Saves the game with these gems, starts the program, plays it, and goes to the market unless told not to.
	static void play(int gems, bool toMarket = true)
	{
		// The gems go onto the constructor's data before saving; clearing the instance makes the
		// loading scene read them from disk.
		GameData.instance.increaseGem(gems);
		GameData.save();
		GameData.instance = null;
		Assert.True(EngineHost.LoadScene("LoadingScene"));
		EngineHost.Wait(3);
		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(3);
		if (toMarket) {
			Assert.True(EngineHost.Call("GameScene", "doMarket"));
			EngineHost.Wait(3);
		}
	}

	// Picks a block's button in the list of the scene's dialog FIELD, presses doClickProduct for it and says yes.
	static void pick(string field, string block, string dialog)
	{
		Assert.True(EngineHost.Tap(field + "/displayPanel/" + block + "/Button"));
		Assert.True(EngineHost.Call(dialog, "doClickProduct"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
	}

	static string text(string name)
	{
		GameObject go = EngineHost.FindActive(name);
		// Returns null when no such object is active, so a test can check that an alert is absent.
		return go == null ? null : go.GetComponent<Text>().text;
	}

	static int gems()
	{
		return GameData.instance.getGem();
	}

	[Fact]
	public void PaidGemPackAndFullVersionAreCreditedRecordedReportedAndSaved()
	{
		// The user is registered on the server and stored as logged in, so that purchases can be
		// reported for "buyer".
		play(0);
		// logged in, as LoginDialog leaves it
		send(cb => ConnManager.Instance.registerUser("buyer", GameManager.generatePlayerToken("buyer", "pw"), Utils.getNow(), cb));
		UserPref.setUserId("buyer");
		UserPref.setToken(GameManager.generatePlayerToken("buyer", "pw"));
		Assert.True(EngineHost.Tap("gemShop/area"));
		EngineHost.Wait(1);

		// Without SucceedNextPurchaseForTest the purchase fails, and no gems are given.
		pick("iapDlg", "Product Gem 1", "IAPDialog");
		Assert.Equal("The purchase failed. (Simulator)", text("alertDlg/lblMessage"));
		Assert.Equal(0, gems());

		Store.SucceedNextPurchaseForTest();
		pick("iapDlg", "Product Gem 1", "IAPDialog");
		Assert.Equal("You got 100 gems!", text("alertDlg/lblMessage"));
		Store.SucceedNextPurchaseForTest();
		pick("iapDlg", "Product Full Version", "IAPDialog");
		Assert.True(GameManager.isFullVersion());
		// Gem 1 brings 100 gems and the full version 300 more, making 400.
		Assert.Equal(400, gems());

		// Both transactions are recorded in purchase order, the server holds both with the second
		// guid matching, and the save on disk has the full version and 400 gems.
		List<IAPTransaction> records = PersistentData.load(true).getTransactions();
		Assert.Equal(new[] { "com.example.shop.gem_1", "com.example.shop.full_version" }, records.ConvertAll(t => t.productId));
		JsonData reported = send(cb => ConnManager.Instance.retrievePWTransaction("buyer", cb)).Item3;
		Assert.Equal(2, reported.Count);
		Assert.Equal(records[1].guid, (string)reported[1]["guid"]);
		GameData saved = GameData.load(null, true);
		Assert.True(saved.bFullVersion);
		Assert.Equal(400, saved.getGem());
	}

	[Fact]
	public void RestoreFailsInTheStoreThenRecreditsTheOwnedFullVersionOnce()
	{
		play(0);
		// The full version was bought in the store before (another install).
		Store.SucceedNextPurchaseForTest();
		Store.InitiatePurchase("com.example.shop.full_version", null, null);
		Assert.True(EngineHost.Tap("gemShop/area"));
		EngineHost.Wait(1);

		Assert.True(EngineHost.Call("IAPDialog", "doRestorePurchase"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		Assert.Equal("Restoring purchases failed. (Simulator)", text("alertDlg/lblMessage"));
		Assert.False(GameManager.isFullVersion());

		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		Assert.True(EngineHost.Tap("gemShop/area"));
		EngineHost.Wait(1);
		// The second restore succeeds: it gives the full version with its 300 gems and records a
		// single transaction.
		Store.SucceedNextRestoreForTest();
		Assert.True(EngineHost.Call("IAPDialog", "doRestorePurchase"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		Assert.True(GameManager.isFullVersion());
		Assert.Equal(300, gems());
		Assert.Single(PersistentData.instance.getTransactions());

		// A second full version is not recorded.
		Assert.Null(PersistentData.instance.saveTransaction(IAPManager.instance.getProductById("com.example.shop.full_version")));
	}

	[Fact]
	public void RestoreIsRefusedForANewGame()
	{
		play(0);
		// With bNewGame set, the dialog refuses the restore at once, without showing a confirm.
		GameData.instance.bNewGame = true;
		Assert.True(EngineHost.Tap("gemShop/area"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("IAPDialog", "doRestorePurchase"));
		EngineHost.Wait(0.5f);
		Assert.Equal("Restoring purchases failed.", text("alertDlg/lblMessage"));
		Assert.Null(EngineHost.FindActive("confirmDlg"));
	}

	[Fact]
	public void ANewGamesFirstSaveRecreditsTheRecordedPurchases()
	{
		play(0, false);
		// Two purchases are recorded and then GameData is reset, which makes it a new game again.
		PersistentData.instance.saveTransaction(IAPManager.getInstnace().getProductById("com.example.shop.gem_2"));
		PersistentData.instance.saveTransaction(IAPManager.instance.getProductById("com.example.shop.full_version"));
		GameData.reset();

		// The first save credits 550 + 300 = 850 gems and the full version, clears the new-game
		// flag and lists both in the alert.
		GameData.save();
		Assert.True(GameManager.isFullVersion());
		Assert.Equal(850, gems());
		Assert.False(GameData.instance.bNewGame);
		Assert.Equal(Utils.getString("S_ALERT_RESTORE_TRANSACTIONS", "- A pouch of gems (550)\n- Full version (300)\n"), text("alertDlg/lblMessage"));
		// Only the first save does it.
		GameData.save();
		Assert.Equal(850, gems());
	}

	[Fact]
	public void GemsBuyGoldAtThePawnshopAndTooFewAreRefused()
	{
		play(20);
		Assert.True(EngineHost.Tap("pawnshop/area"));
		EngineHost.Wait(1);
		// Product 1 trades 4 gems for 1000 gold (20 → 16), and the gem label updates.
		pick("exGoldDlg", "Product 1", "ExchangeGoldDialog");
		Assert.Equal((16, 1000), (gems(), GameData.instance.playerData.money));
		Assert.Equal("16", text("playerInfoPanel/lblGem"));

		// Product 2 costs more than the 16 gems left, so both gems and gold stay unchanged.
		pick("exGoldDlg", "Product 2", "ExchangeGoldDialog");
		Assert.Equal("You don't have enough gems.", text("alertDlg/lblMessage"));
		Assert.Equal((16, 1000), (gems(), GameData.instance.playerData.money));
	}

	[Fact]
	public void GemsBuyMaterialsAndOneGemRefreshesTheOffers()
	{
		play(100);
		MaterialProduct offer = GameData.instance.getMaterialProducts()[0];
		int had = GameData.instance.getMaterialNumber(offer.type);
		Assert.True(EngineHost.Tap("materialShop/area"));
		EngineHost.Wait(1);

		// Buying removes the offer it used, leaving two of three, and the gem label follows the
		// new total.
		pick("exMatDlg", "Product 1", "ExchangeMaterialDialog");
		Assert.Equal(100 - offer.gems, gems());
		Assert.Equal(had + offer.amount, GameData.instance.getMaterialNumber(offer.type));
		Assert.Equal(2, GameData.instance.getMaterialProducts().Count);
		Assert.Equal(gems().ToString(), text("playerInfoPanel/lblGem"));

		// A refresh costs one gem and brings the list back to three offers.
		Assert.True(EngineHost.Call("ExchangeMaterialDialog", "doRefresh"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(2);
		Assert.Equal(99 - offer.gems, gems());
		Assert.Equal(3, GameData.instance.getMaterialProducts().Count);
		Assert.NotNull(EngineHost.FindActive("exMatDlg/displayPanel/Product 3"));
	}

	[Fact]
	public void TheTavernRenewsItsGuestsWithTimeOrGemsAndAHiredOneBecomesACustomer()
	{
		// The last tavern refresh lies five hours back, so entering the tavern renews the guests.
		GameData.instance.lastRefreshTavernTime = Utils.getNowDate().AddHours(-5);
		play(6);
		List<Monster> before = new List<Monster>(GameData.instance.getTavernMonsters());
		int customers = GameData.instance.getCustomers().Count;
		Assert.True(EngineHost.Tap("tavern/area"));
		EngineHost.Wait(1);
		Assert.DoesNotContain(GameData.instance.getTavernMonsters()[0], before);
		Monster guest = GameData.instance.getTavernMonsters()[1];

		Assert.True(EngineHost.Tap("tavernDlg/displayPanel/Monster Block[1]"));
		Assert.True(EngineHost.Call("TavernDialog", "doInvite"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		// The invitation costs 5 of the 6 gems; the hired guest goes to the front of the customer
		// list, leaving four guests.
		Assert.Equal(1, gems());
		Assert.Same(guest, GameData.instance.getCustomers()[0]);
		Assert.Equal(customers + 1, GameData.instance.getCustomers().Count);
		Assert.Equal(4, GameData.instance.getTavernMonsters().Count);
		Assert.NotNull(EngineHost.FindActive("Invited Monster"));

		Assert.True(EngineHost.Tap("tavern/area"));
		EngineHost.Wait(1);
		Assert.True(EngineHost.Call("TavernDialog", "doRefresh"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		// The plain refresh spends the last gem and fills the tavern back to five; the super
		// refresh then has no gems to spend.
		Assert.Equal(0, gems());
		Assert.Equal(5, GameData.instance.getTavernMonsters().Count);

		Assert.True(EngineHost.Call("TavernDialog", "doSuperRefresh"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(1);
		Assert.Equal("You don't have enough gems.", text("alertDlg/lblMessage"));
	}

	[Fact]
	public void RewardedVideoGivesThreeGemsOnlyWhenAnAdIsThere()
	{
		play(0, false);
		Assert.True(EngineHost.Tap("crystalBall"));
		EngineHost.Wait(4);
		// With no ad available, nothing is given, the remaining count stays at 10, and the mask is
		// cleared.
		Assert.Equal((0, 10), (gems(), GameData.instance.remainRewardVideo));
		Assert.Null(EngineHost.FindActive("mask"));

		Chartboost.SetAdsAvailableForTest(true);
		Assert.True(EngineHost.Tap("crystalBall"));
		EngineHost.Wait(4);
		// With an ad, 3 gems are given and the count drops to 9; the gems are saved to disk as
		// well.
		Assert.Equal((3, 9), (gems(), GameData.instance.remainRewardVideo));
		Assert.Equal(3, GameData.load(null, true).getGem());
	}

	[Fact]
	public void InterstitialShowsInTheFreeVersionAtMostHourly()
	{
		Chartboost.SetAdsAvailableForTest(true);
		play(0);
		// shown at the shop's start, which the market's back button goes to again
		Assert.False(Chartboost.hasInterstitial(CBLocation.Default));
		Assert.InRange(TempData.instance.getElapsedSecondsFromLastShowADTime(), 0, 10);

		// A newly cached ad is not shown on returning to the shop, because less than an hour has
		// passed.
		Chartboost.cacheInterstitial(CBLocation.Default);
		Assert.True(EngineHost.Call("MarketScene", "doBack"));
		EngineHost.Wait(3);
		Assert.NotNull(GameScene.instance);
		Assert.True(Chartboost.hasInterstitial(CBLocation.Default));
	}

	[Fact]
	public void NoInterstitialInTheFullVersion()
	{
		Chartboost.SetAdsAvailableForTest(true);
		GameManager.upgradeFullVersion();
		play(0, false);
		// In the full version the available interstitial stays cached and unshown.
		Assert.True(Chartboost.hasInterstitial(CBLocation.Default));
	}
}
