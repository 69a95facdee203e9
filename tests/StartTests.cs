using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The first start: LoadingScene offers the languages, the player picks one, and the main menu follows.
public class StartTests : GameTest
{
	[Fact]
	public void FirstStartSavesThePickedLanguageAndReachesTheMainMenu()
	{
		Assert.True(EngineHost.LoadScene("LoadingScene"));
		EngineHost.Wait(3);

		Assert.True(EngineHost.Tap("Language 1/Button"));
		Assert.True(EngineHost.Call("LanguageDialog", "doSetLanguage"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(2);

		Assert.Equal(Const.Language.TraditionalChinese, UserPref.getLanguage());
		Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		Assert.NotNull(EngineHost.FindActive("btnPlay"));
	}
}
