/*
 * Exercises the save round trip: a test changes GameData.instance, writes it with GameData.save,
 * sets the instance to null and calls GameData.load, which builds the game again from the newest
 * save file. The constructor loads before each test, so GameData.instance is set when the tests
 * use it. One test overwrites the file with plain, unencrypted JSON and checks that the edited
 * money does not come back. Another saves an encrypted file whose weaponMaker key was renamed and
 * expects load to return null.
 */
using System.IO;
using Xunit;

// The whole game is saved to an encrypted file under GAME_DATA_DIR and read back on the next start.
public class SaveTests : GameTest
{
	public SaveTests()
	{
		// a fresh start, as MainScene.Awake meets it: no save file yet, so load starts a new game
		Singleton<GameManager>.Instance.init();
		GameData.load();
		PersistentData.load();
	}

	[Fact]
	public void SavedGameLoadsBackItsMoneyMaterialsItemsAndMakers()
	{
		GameData data = GameData.instance;
		// Money is set high so both upgrades can be paid, then set to 1234 so the saved amount is
		// known whatever the upgrades cost.
		data.playerData.money = 1000000;
		Assert.True(data.weaponMaker.upgrade(ItemMaker.Attribute.EpicItemChance));
		Assert.True(data.weaponMaker.upgrade(ItemMaker.Attribute.EpicItemChance));
		data.playerData.money = 1234;
		data.increaseMaterial(ItemMaterial.Type.Ore_2, 5);
		Armor armor = Armor.getInstance(Armor.Type.Helm, 3, Item.Quality.Rare);
		data.addStashItem(armor);
		Assert.True(GameData.save());

		// With the instance cleared, the NotSame check below shows that the loaded values came
		// from the file.
		GameData.instance = null;
		GameData loaded = GameData.load();

		Assert.NotSame(data, loaded);
		Assert.Equal(1234, loaded.playerData.money);
		Assert.Equal(5, loaded.getMaterialNumber(ItemMaterial.Type.Ore_2));
		Armor read = Assert.IsType<Armor>(Assert.Single(loaded.getStashItems()));
		Assert.Equal(new object[] { armor.guid, armor.level, armor.quality, armor.ac, armor.price, armor.attrList.Count },
			new object[] { read.guid, read.level, read.quality, read.ac, read.price, read.attrList.Count });
		// Two EpicItemChance upgrades read back as a chance of 20.
		Assert.Equal(20, loaded.weaponMaker.getEpicItemChance());
	}

	[Fact]
	public void EditedSaveFileIsNotTakenAsASave()
	{
		GameData.instance.playerData.money = 10;
		Assert.True(GameData.save());
		string file = GameData.getLatestFile().FullName;

		GameData.instance.playerData.money = 99999;
		// The file now holds bare JSON, not encrypted, so load must fail or not see 99999.
		File.WriteAllText(file, GameData.getJsonString());
		GameData.instance = null;
		GameData loaded = GameData.load();

		Assert.True(loaded == null || loaded.playerData.money != 99999);
	}

	[Fact]
	public void SaveMissingAPartLoadsAsNoGame()
	{
		Assert.True(GameData.save());
		string file = GameData.getLatestFile().FullName;
		string content = GameData.getJsonString().Replace("\"weaponMaker\"", "\"maker\"");
		File.WriteAllText(file, Common.Cryptography.AES.Encrypt(content, "SAVE_DATA_ENCRYPTION_KEY"));
		GameData.instance = null;

		Assert.Null(GameData.load());
	}
}
