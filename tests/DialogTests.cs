using UnityEngine;
using Xunit;

// The dialogs of a scene (here the main menu's): show and hide with their slide, and the confirm/alert popups.
public class DialogTests : GameTest
{
	static MainScene loadMainMenu()
	{
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
		return MainScene.instance;
	}

	[Fact]
	public void DialogSlidesInRefusesASecondShowAndHidesAfterItsSlide()
	{
		MainScene scene = loadMainMenu();
		LanguageDialog dlg = scene.languageDlg;
		Assert.False(dlg.gameObject.activeSelf);

		Assert.True(EngineHost.Call("MainScene", "doLanguage"));
		Assert.True(dlg.isVisible());
		Assert.False(dlg.show());
		Assert.False(dlg.isAbleToClickButton());
		EngineHost.Wait(0.5f);
		Assert.True(dlg.isAbleToClickButton());

		// A tutorial arrow into the dialog goes when the dialog is gone, not before.
		scene.setIndicatedTarget(EngineHost.FindActive("Language 0/Button"));
		Assert.True(EngineHost.Call("LanguageDialog", "doClose"));
		Assert.False(dlg.isVisible());
		Assert.True(dlg.gameObject.activeSelf);
		Assert.NotNull(scene.indicatedTarget);
		EngineHost.Wait(0.5f);
		Assert.False(dlg.gameObject.activeSelf);
		Assert.Null(scene.indicatedTarget);
	}

	[Fact]
	public void PopupsCallTheCallbackOfTheButtonPressed()
	{
		MainScene scene = loadMainMenu();
		int okays = 0, cancels = 0;

		scene.confirm("S_YES", () => okays++, () => cancels++);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		Assert.Equal((1, 0), (okays, cancels));
		EngineHost.Wait(0.5f);
		Assert.False(scene.confirmDlg.gameObject.activeSelf);

		// A confirm without a cancel callback doesn't run the previous one.
		scene.confirm("S_YES", () => okays++);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doCancel"));
		scene.confirm("S_YES", () => okays++, () => cancels++);
		Assert.True(EngineHost.Call("MyConfirmDialog", "doCancel"));
		Assert.Equal((1, 1), (okays, cancels));

		scene.alert("S_YES", () => okays++);
		EngineHost.Wait(0.5f);
		Assert.True(EngineHost.Call("MyAlertDialog", "doOkay"));
		Assert.Equal(2, okays);
		Assert.False(scene.alertDlg.isVisible());
	}
}
