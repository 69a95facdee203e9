using Xunit;

// A creature is made from monsters_data: its grow rates and dream weapon by type, its base attributes by level.
public class MonsterTests : GameTest
{
	public MonsterTests()
	{
		Singleton<GameManager>.Instance.init();
		GameData.reset();
	}

	[Fact]
	public void CreatureTakesItsGrowRatesFromItsTypeDataAndItsAttributesFromItsLevel()
	{
		// monsters_data "1" (Orc): con 2.0, str 1.5, dex 1.0, inte 0.5, dreamWeapon 1; base = 3 + grow x level
		Monster orc = Monster.getInstance(Monster.Type.Orc, 10, false);
		Assert.Equal(Weapon.Type.Sword, orc.dreamWeapon);
		Assert.Equal(new[] { 2.0f, 1.5f, 1.0f, 0.5f }, new[] { orc.growCon, orc.growStr, orc.growDex, orc.growInte });
		Assert.Equal(new[] { 23, 18, 13, 8 }, new[] { orc.con, orc.str, orc.dex, orc.inte });
		Assert.Equal(10, orc.level);

		// every creature type the game makes has its row; randomizing only moves grow points between attributes
		foreach (Monster.Type type in Monster.getAllCreatureTypes()) {
			Monster plain = Monster.getInstance(type, 1, false);
			Monster random = Monster.getInstance(type, 1, true);
			Assert.True(plain.getTotalGrowlPoints() > 0, type.ToString());
			Assert.Equal(plain.getTotalGrowlPoints(), random.getTotalGrowlPoints());
		}
	}
}
