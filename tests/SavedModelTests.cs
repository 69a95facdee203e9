using LitJson;
using UnityEngine;
using Xunit;

// Saved models read back what they wrote (the save file rests on this).
public class SavedModelTests : GameTest
{
	[Fact]
	public void ArmorReadsBackFromItsJson()
	{
		Singleton<GameManager>.Instance.init();
		Armor armor = Armor.getInstance(Armor.Type.Helm, 3, Item.Quality.Rare);

		Item copy = Item.getInstanceFromJSON(JsonMapper.ToObject(armor.toJSON().ToJson()));

		Armor read = Assert.IsType<Armor>(copy);
		Assert.Equal(Armor.Type.Helm, read.type);
		Assert.Equal(3, read.level);
		Assert.Equal(Item.Quality.Rare, read.quality);
		Assert.Equal(armor.getName(), read.getName());
	}
}
