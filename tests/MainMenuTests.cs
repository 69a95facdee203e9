/*
 * Loads MainScene in English through the engine host. It checks the Play button's label and the
 * scene it leads to with and without a save, the switch of language, and that each Chinese locale
 * table translates every English key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu's jobs: play (a new game or the saved one) and the language change.
public class MainMenuTests : GameTest
{
	static void loadMainMenu()
	{
		UserPref.setLanguage(Const.Language.English);
		Assert.True(EngineHost.LoadScene("MainScene"));
		EngineHost.Wait(1);
	}

	static string textOf(string path)
	{
		return EngineHost.FindActive(path).GetComponent<Text>().text;
	}

	[Fact]
	public void PlayStartsTheStoryWithoutASave()
	{
		loadMainMenu();
		// With no save on disk the button offers a new game, and Play leads to the story.
		Assert.Equal("New game", textOf("btnPlay/Text"));

		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(2);
		Assert.Equal("StoryScene", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void PlayContinuesTheSavedGame()
	{
		Singleton<GameManager>.Instance.init();
		GameData.load();
		PersistentData.load();
		// The first save still writes the new-game flag; the next one is a saved game.
		Assert.True(GameData.save());
		Assert.True(GameData.save());
		// Clearing the instance makes the menu read the twice-saved game from disk.
		GameData.instance = null;
		loadMainMenu();
		Assert.Equal("Continue", textOf("btnPlay/Text"));

		Assert.True(EngineHost.Call("MainScene", "doPlay"));
		EngineHost.Wait(2);
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LanguageChangeRewritesTheMenuInTheNewLocale()
	{
		loadMainMenu();

		Assert.True(EngineHost.Call("MainScene", "doLanguage"));
		EngineHost.Wait(0.5f);
		// Language 1 is Traditional Chinese, as the assert below shows.
		Assert.True(EngineHost.Tap("Language 1/Button"));
		Assert.True(EngineHost.Call("LanguageDialog", "doSetLanguage"));
		Assert.True(EngineHost.Call("MyConfirmDialog", "doOkay"));
		EngineHost.Wait(2);

		Assert.Equal(Const.Language.TraditionalChinese, UserPref.getLanguage());
		Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		Assert.Equal("語言", textOf("btnLanguage/Text"));
		Assert.False(MainScene.instance.languageDlg.isVisible());
		// The dialogs that the menu had already started read the new locale too.
		Assert.Equal("關閉", MainScene.instance.confirmDlg.btnClose.transform.Find("Text").GetComponent<Text>().text);
		Assert.True(EngineHost.Call("MainScene", "doLanguage"));
		EngineHost.Wait(0.5f);
		Assert.Equal("語言", textOf("languageDlg/lblTitle"));
	}

	[Fact]
	public void BothChineseTablesHoldEveryEnglishText()
	{
		string english = Resources.Load<TextAsset>("Locales/en-US").text;
		foreach (Const.Language language in new[] { Const.Language.TraditionalChinese, Const.Language.SimpleChinese }) {
			UserPref.setLanguage(language);
			foreach (System.Text.Json.JsonProperty entry in System.Text.Json.JsonDocument.Parse(english).RootElement.EnumerateObject()) {
				// A key that comes back unchanged counts as missing; every English key is checked
				// in both Chinese tables.
				Assert.NotEqual(entry.Name, Utils.getString(entry.Name));
			}
		}
	}
}
