/*
 * These tests drive the main menu through EngineHost. Each test sets up state, either with
 * savedGame or from a fresh start, and opens the menu. It then fires dialog handlers by type and
 * method name and checks UI text, GameData and the save files. savedGame writes saves and then
 * calls restart, which resets the engine and clears the three data singletons, so later checks do
 * not see the in-memory game that wrote them. Each call waits half a second so that dialogs can
 * open or close before the next step.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu's data menu (save now, load a local save, reset), the autosave, and the kept options.
public class LocalDataTests : GameTest
{
	// A game played past its tutorials and saved once for each money, oldest first, then a restart.
	static void savedGame(params int[] moneys)
	{
		Singleton<GameManager>.Instance.init();
		GameData.load();
		PersistentData.load();
		// Marking the tutorials finished makes this count as a played game rather than a new one.
		GameData.instance.tutorialState = Tutorial.FINISH_STATE;
		foreach (int money in moneys) {
			GameData.instance.playerData.money = money;
			// Each save is named by its money, so tests can tell the saves apart: savedGame(100,
			// 200) writes Data_100.gd and then Data_200.gd.
			Assert.True(GameData.save(GameData.getDirPath() + "/Data_" + money + ".gd"));
			// Saves are listed by creation time, which the file system counts in ticks of a few milliseconds.
			System.Threading.Thread.Sleep(50);
		}
		restart();
	}

	static void restart()
	{
		EngineHost.Reset();
		// The engine reset comes first, and then all three data singletons are cleared together.
		GameData.instance = null;
		PersistentData.instance = null;
		TempData.instance = null;
	}

	static void mainMenu()
	{
		// The language is fixed to English so that asserted strings such as "Saved." and "LV"
		// match.
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
	}

	static void call(string type, string method)
	{
		Assert.True(EngineHost.Call(type, method));
		// Without this wait, the next step could read a dialog before the handler has opened or
		// closed it.
		EngineHost.Wait(0.5f);
	}

	static string text(string path)
	{
		return EngineHost.FindActive(path).GetComponent<Text>().text;
	}

	static int money()
	{
		return GameData.instance.playerData.money;
	}

	[Fact]
	public void OptionsAndMonsterSortingAreReadBackAfterARestart()
	{
		savedGame(100, 200);
		mainMenu();
		call("MainScene", "doSettings");
		call("AdventureSettingsDialog", "doSwitchShowDamage");
		call("AdventureSettingsDialog", "doSwitchShowMiniMap");
		call("AdventureSettingsDialog", "doSwitchShowMiniMap");
		call("AdventureSettingsDialog", "doSwitchShowHurtEffect");
		call("AdventureSettingsDialog", "doClose");
		call("MainScene", "doPlay");
		EngineHost.Wait(2);
		call("GameScene", "doShowCustomers");
		// The sorting button is pressed three times, and after the restart its label must read
		// "LV".
		for (int i = 0; i < 3; i++) {
			call("MonsterListDialog", "doSorting");
		}

		restart();
		mainMenu();
		call("MainScene", "doSettings");
		Assert.Equal(MyColor.red, EngineHost.FindActive("btnShowDamage/Checked Icon").GetComponent<Image>().color);
		Assert.Equal(MyColor.green, EngineHost.FindActive("btnShowMiniMap/Checked Icon").GetComponent<Image>().color);
		Assert.Equal(new[] { false, true, false, true }, new[] { UserPref.getShowDamageText(), UserPref.getShowMiniMap(), UserPref.getShowHurtEffect(), UserPref.getShowRestoreHpText() });
		call("AdventureSettingsDialog", "doClose");
		call("MainScene", "doPlay");
		EngineHost.Wait(2);
		call("GameScene", "doShowCustomers");
		Assert.Equal("LV", text("btnSorting/Text"));
	}

	[Fact]
	public void SaveNowWritesTheGameInPlayAndKeepsTheNewestThree()
	{
		savedGame(100, 200, 300);
		mainMenu();
		GameData.instance.playerData.money = 400;
		call("MainScene", "doData");
		call("DataMenuDialog", "doSaveNow");

		FileInfo[] files = GameData.getFileList();
		// Four saves with room for three drops the oldest, Data_100, and the list runs oldest
		// first with the autosave last.
		Assert.Equal(new[] { "Data_200.gd", "Data_300.gd" }, new[] { files[0].Name, files[1].Name });
		Assert.StartsWith("Data_AutoSave_", files[2].Name);
		Assert.Equal("Saved.", text("alertDlg/lblMessage"));
		// The new file holds 400, not the 333-style value loaded from disk, which shows it saved
		// the game in play.
		Assert.Equal(400, GameData.load(files[2].FullName, true).playerData.money);
	}

	[Fact]
	public void LoadingAPickedSaveReplacesTheGameInPlay()
	{
		savedGame(111, 222, 333);
		mainMenu();
		Assert.Equal(333, money());
		call("MainScene", "doData");
		call("DataMenuDialog", "doLoadFromLocal");
		// Record 1 is the save that holds 222, so loading it must change money from 333.
		Assert.True(EngineHost.Tap("displayPanel/Record 1/Button"));
		call("RecordDialog", "doSelectRecord");
		// Cancelling must leave the game in play at 333.
		call("MyConfirmDialog", "doCancel");
		Assert.Equal(333, money());

		Assert.True(EngineHost.Tap("displayPanel/Record 1/Button"));
		call("RecordDialog", "doSelectRecord");
		Assert.Equal("Load the record \"" + text("Record 1/Title") + "\"?", text("confirmDlg/lblMessage"));
		call("MyConfirmDialog", "doOkay");
		Assert.Equal(222, money());
		Assert.Equal("Data loaded.", text("alertDlg/lblMessage"));
	}

	[Fact]
	public void ResetDeletesSavesAndDrawingsAndStartsANewGame()
	{
		savedGame(500, 600);
		Directory.CreateDirectory(GameData.getUserDataDirPath());
		// This drawing file gives the user data directory content, so the test can check that
		// reset removes the whole directory.
		Utils.writeBinaryFile(DrawBoardDialog.getStaticFilePath(), new byte[] { 1 });
		mainMenu();
		Assert.Equal("Continue", text("btnPlay/Text"));
		call("MainScene", "doData");
		call("DataMenuDialog", "doClearData");
		call("MyConfirmDialog", "doCancel");
		// A cancelled reset keeps both saves.
		Assert.Equal(2, GameData.getFileCount());

		call("DataMenuDialog", "doClearData");
		call("MyConfirmDialog", "doOkay");
		Assert.Null(GameData.getFileList());
		Assert.False(Directory.Exists(GameData.getUserDataDirPath()));
		GameData g = GameData.instance;
		Assert.True(g.bNewGame);
		// A new game starts at level 1 with no money, 8 weapons, 8 armors, 2 potions and only land
		// 1 unlocked.
		Assert.Equal(new[] { 1, 0, 8, 8, 2 }, new[] { g.playerData.level, g.playerData.money, g.getLearnedWeaponPrototypes().Count, g.getLearnedArmorPrototypes().Count, g.getLearnedPotionPrototypes().Count });
		Assert.Equal(new[] { 1 }, g.getUnlockedLandIndexs());
		Assert.Equal("New game", text("btnPlay/Text"));
	}

	[Fact]
	public void SaveNowIsRefusedForANewGame()
	{
		// No savedGame call here, so the game is new.
		mainMenu();
		call("MainScene", "doData");
		call("DataMenuDialog", "doSaveNow");
		Assert.Null(GameData.getFileList());
		Assert.Equal("There is no record yet.", text("alertDlg/lblMessage"));
	}

	[Fact]
	public void TheShopAutosavesWhenTheIntervalIsOver()
	{
		savedGame(100, 200);
		mainMenu();
		call("MainScene", "doPlay");
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
		// Ten seconds short of the interval, no autosave has happened yet, and fifteen more
		// seconds cross it, taking the count from 2 to 3.
		EngineHost.Wait(Const.AUTO_SAVE_INTERVAL - 10);
		Assert.Equal(2, GameData.getFileCount());
		EngineHost.Wait(15);
		Assert.Equal(3, GameData.getFileCount());
	}
}
