using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The account jobs of the main menu (register, log in, log out, back up, restore, redeem a code), from the start,
// against the server's stand-in.
public class AccountTests : ServerTests
{
	public AccountTests()
	{
		// English is set before the scene loads so that the alert texts compared below are the
		// English ones.
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("LoadingScene"));
		// Six seconds are waited so that MainScene.instance exists when the next line checks it.
		EngineHost.Wait(6);
		Assert.NotNull(MainScene.instance);
	}

	/// <summary>
	/// The test fails if EngineHost cannot call the method; seconds is the game time left for the
	/// handler, the dialogs it opens and any request it sends.
	/// </summary>
	static void press(string type, string method, float seconds = 2f)
	{
		Assert.True(EngineHost.Call(type, method));
		EngineHost.Wait(seconds);
	}

	static void type(string field, string text)
	{
		Assert.True(EngineHost.Type(field, text));
	}

	static string textOf(string path)
	{
		// Reads the Text component of the active object at path, such as alertDlg/lblMessage for
		// the message of the open alert.
		return EngineHost.FindActive(path).GetComponent<Text>().text;
	}

	// An account made on the server as RegisterDialog makes it; bLogIn keeps it as LoginDialog does.
	static string account(string uid, string password, bool bLogIn = true)
	{
		// The token is made from uid and password the way the game makes it, so a later login
		// through the dialog with the same pair matches it.
		string token = GameManager.generatePlayerToken(uid, password);
		// Item2 must be 0 for the registration to count as done.
		Assert.Equal(0, send(cb => ConnManager.Instance.registerUser(uid, token, Utils.getNow(), cb)).Item2);
		// With bLogIn false the device stays logged out, for tests that log in or register through
		// the dialogs.
		if (bLogIn) {
			UserPref.setUserId(uid);
			UserPref.setToken(token);
		}
		return token;
	}

	// The game in memory with these gems, saved once, so it is no longer a new game.
	static void savedGame(int gems)
	{
		GameData.instance.increaseGem(gems);
		Assert.True(GameData.save());
	}

	/// <summary>
	/// Opens the login dialog from the main menu and submits uid and password; callers handle the
	/// confirm dialog or alert that follows.
	/// </summary>
	static void logIn(string uid, string password)
	{
		press("MainScene", "doLogin", 1);
		type("idInputer", uid);
		type("pwdInputer", password);
		press("LoginDialog", "doLogin");
	}

	[Fact]
	public void RegisterStoresTheAccountOnThisDevice()
	{
		press("MainScene", "doLogin", 1);
		press("LoginDialog", "doRegister", 1);
		type("idInputer", "Hero1");
		type("pwdInputer", "secret1");
		type("cfmInputer", "secret1");
		press("RegisterDialog", "doRegister");

		// The id typed as Hero1 is kept lowercased, and the stored token is the one made from the
		// lowercased id.
		Assert.Equal("hero1", UserPref.getUserId());
		Assert.Equal("hero1", UserPref.getConnectedAccount());
		Assert.Equal(GameManager.generatePlayerToken("hero1", "secret1"), UserPref.getToken());
		Assert.Equal("ID: hero1", textOf("lblUserId"));
	}

	[Fact]
	public void RegisterRefusesAMismatchedConfirmationAndATakenId()
	{
		// The id exists on the server but this device is not logged in, so the second attempt must
		// fail on the taken id alone.
		account("hero1", "secret1", false);
		press("MainScene", "doLogin", 1);
		press("LoginDialog", "doRegister", 1);
		type("idInputer", "Hero1");
		type("pwdInputer", "secret1");
		type("cfmInputer", "secret2");
		press("RegisterDialog", "doRegister", 1);
		Assert.Equal("The passwords do not match.", textOf("alertDlg/lblMessage"));

		// Closing the alert leaves the register dialog with its fields filled, so only the
		// confirmation is typed again.
		press("MyAlertDialog", "doOkay", 1);
		type("cfmInputer", "secret1");
		press("RegisterDialog", "doRegister");
		Assert.Equal("This ID is already taken.", textOf("alertDlg/lblMessage"));
		Assert.True(string.IsNullOrEmpty(UserPref.getUserId()));
	}

	[Fact]
	public void LogInLinksThisDeviceWithTheAccount()
	{
		string token = account("hero1", "secret1", false);
		// Hero1 is typed for an account made as hero1, and the confirm dialog that follows must be
		// accepted before the device is linked.
		logIn("Hero1", "secret1");
		press("MyConfirmDialog", "doOkay");

		Assert.Equal("hero1", UserPref.getUserId());
		Assert.Equal(token, UserPref.getToken());
		Assert.Equal("hero1", UserPref.getConnectedAccount());
	}

	[Fact]
	public void LogInRefusesAWrongPassword()
	{
		account("hero1", "secret1", false);
		logIn("hero1", "secret2");

		Assert.Equal("Login failed. (code 99)", textOf("alertDlg/lblMessage"));
		Assert.True(string.IsNullOrEmpty(UserPref.getUserId()));
	}

	[Fact]
	public void CannotLogInOpensTheHelpPages()
	{
		UserPref.setConnectedAccount("hero1");
		press("MainScene", "doLogin", 1);
		press("LoginDialog", "doCannotLogin", 1);
		Assert.True(MainScene.instance.cannotLoginDlg.isVisible());

		// The help pages are checked through the URLs the two presses write to the console, so
		// Console.Out is captured only around those presses.
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		press("CannotLoginDialog", "doForget", 0);
		press("CannotLoginDialog", "doConnectedError", 0);
		Console.SetOut(console);
		Assert.Contains("/player/forget_login?lang=", output.ToString());
		// The contact link carries the connected account set above and this device's id.
		Assert.Contains("/contact?kind=1&uid=hero1&device_id=" + UserPref.getDeviceId(), output.ToString());
	}

	[Fact]
	public void LogOutEndsTheSessionAndKeepsTheDeviceLink()
	{
		account("hero1", "secret1");
		UserPref.setConnectedAccount("hero1");
		press("MainScene", "doLogout");

		Assert.True(string.IsNullOrEmpty(UserPref.getUserId()));
		Assert.True(string.IsNullOrEmpty(UserPref.getToken()));
		Assert.Equal("hero1", UserPref.getConnectedAccount());
		Assert.Equal("Not logged in", textOf("lblUserId"));
	}

	[Fact]
	public void LogOutWithAStaleTokenIsRefused()
	{
		account("hero1", "secret1");
		// The stored token is swapped for one made from another password, so it no longer matches
		// the account; the logout is refused with code 70 and the user stays logged in.
		UserPref.setToken(GameManager.generatePlayerToken("hero1", "secret0"));
		press("MainScene", "doLogout");

		Assert.Equal("Logging out failed. (code 70)", textOf("alertDlg/lblMessage"));
		Assert.Equal("hero1", UserPref.getUserId());
	}

	[Fact]
	public void BackUpUploadsTheGame()
	{
		string token = account("hero1", "secret1");
		savedGame(7);
		press("MainScene", "doData", 1);
		press("DataMenuDialog", "doSaveToServer");
		press("MyConfirmDialog", "doOkay", 3);

		Assert.Equal("Saved.", textOf("alertDlg/lblMessage"));
		Assert.Null(EngineHost.FindActive("alertMask"));
		// A successful upload sets the last save time to now, which is within 60 seconds of this
		// check.
		Assert.True(Utils.getElapsedSeconds(UserPref.getLastSaveDataTime()) < 60);
		Assert.Equal(1, send(cb => ConnManager.Instance.loadRecordList("hero1", token, cb)).Item3.Count);
	}

	[Fact]
	public void BackUpWaitsFiveMinutesAfterTheLastOne()
	{
		string token = account("hero1", "secret1");
		savedGame(7);
		// A save marked just now starts the 300-second wait, so the press shows the wait message
		// and nothing is uploaded.
		UserPref.updateLastSaveDataTime();
		press("MainScene", "doData", 1);
		press("DataMenuDialog", "doSaveToServer");

		// the wait is counted on the real clock: a second may tick between the save and the press
		Assert.Matches("^Please wait (299|300) seconds", textOf("alertDlg/lblMessage"));
		Assert.Equal(0, send(cb => ConnManager.Instance.loadRecordList("hero1", token, cb)).Item3.Count);
	}

	[Fact]
	public void RestorePutsThePickedBackupInPlay()
	{
		string token = account("hero1", "secret1");
		savedGame(10);
		// The first backup holds 10 gems and the second holds 30 after 20 more are added.
		Assert.True(send(cb => ConnManager.Instance.saveRecord("hero1", token, cb)).Item1);
		GameData.instance.increaseGem(20);
		Assert.True(send(cb => ConnManager.Instance.saveRecord("hero1", token, cb)).Item1);

		press("MainScene", "doData", 1);
		press("DataMenuDialog", "doLoadFromServer");
		// Newest first: the second block is the older backup.
		Assert.True(EngineHost.Tap("displayPanel/Record 1/Button"));
		press("RecordDialog", "doSelectRecord", 1);
		press("MyConfirmDialog", "doOkay", 3);

		Assert.Equal("Data loaded.", textOf("alertDlg/lblMessage"));
		// A count of 10 rather than 30 shows that the older backup was loaded into the game in
		// memory.
		Assert.Equal(10, GameData.instance.getGem());
	}

	[Fact]
	public void RedeemGivesTheCodesGemsOnce()
	{
		server.AddRedeemCode("GIFT100", 100);
		press("MainScene", "doRedeemCode", 1);
		type("inputer", "GIFT100");
		press("MyInputDialog", "doOkay");
		Assert.Equal(100, GameData.instance.getGem());
		Assert.True(GameData.instance.isReedemCodeUsed("GIFT100"));

		press("MyAlertDialog", "doOkay", 1);
		press("MainScene", "doRedeemCode", 1);
		type("inputer", "GIFT100");
		press("MyInputDialog", "doOkay", 1);
		// A used code gets the same message as an unknown one, and the gem count stays at 100.
		Assert.Equal("The code is not valid.", textOf("alertDlg/lblMessage"));
		Assert.Equal(100, GameData.instance.getGem());
	}

	[Fact]
	public void RedeemRefusesACodeTheServerDoesNotKnow()
	{
		press("MainScene", "doRedeemCode", 1);
		type("inputer", "NOSUCH");
		press("MyInputDialog", "doOkay");

		Assert.Equal("The code is not valid.", textOf("alertDlg/lblMessage"));
		// Each test starts with no gems, so 0 shows that nothing was added.
		Assert.Equal(0, GameData.instance.getGem());
		Assert.False(GameData.instance.isReedemCodeUsed("NOSUCH"));
	}
}
