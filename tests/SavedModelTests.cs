/*
 * Each test writes a model with toJSON, turns it into text and parses it back with
 * JsonMapper.ToObject. The parsed data goes to Item.getInstanceFromJSON or Rack.parseJSON, and the
 * copy is compared field by field with the original. Each test initialises GameManager before it
 * builds any item.
 */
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

	[Fact]
	public void RackReadsBackItsItemsAndTheirPrices()
	{
		Singleton<GameManager>.Instance.init();
		Rack rack = new Rack();
		// The rack is seeded from a vending machine's equipment JSON, and init runs before any
		// item is added.
		rack.parseJSON(Equipment.getInstance(Equipment.Type.VendingMachine, 1).toJSON());
		rack.init();
		Weapon weapon = Weapon.getInstance(Weapon.Type.Staff, 4, Item.Quality.Rare);
		Potion potion = Potion.getInstance(Potion.Type.Blue, 2, Item.Quality.Magic);
		Assert.True(rack.addItem(weapon));
		Assert.True(rack.addItem(potion));

		Rack read = new Rack();
		Assert.True(read.parseJSON(JsonMapper.ToObject(rack.toJSON().ToJson())));

		Assert.Equal(2, read.getItems().Count);
		Weapon w = Assert.IsType<Weapon>(read.getItems()[0]);
		Potion p = Assert.IsType<Potion>(read.getItems()[1]);
		// Each read item points back to the rack that parsed it.
		Assert.Same(read, w.rack);
		// Damage range and attribute count come back unchanged.
		Assert.Equal(new[] { weapon.dmgMin, weapon.dmgMax, weapon.attrList.Count }, new[] { w.dmgMin, w.dmgMax, w.attrList.Count });
		Assert.Equal(potion.mp, p.mp);
		// the base price is not saved: the prices still evaluate the same after loading
		Assert.Equal(weapon.price, w.evalPrice(false));
		Assert.Equal(potion.price, p.evalPrice(false));
	}
}
