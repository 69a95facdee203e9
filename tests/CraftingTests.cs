/*
 * Checks crafting costs against the item-materials data. getMaterials, getMaterialsForUpgrade and
 * getMaterialsForDecompose read an item's recipe for its kind, type and level, and consumeResource
 * takes the materials and the price together or not at all.
 */
using System.Collections.Generic;
using Xunit;

// Crafting takes the materials item_materials_data lists for the item's kind, type and level.
public class CraftingTests : GameTest
{
	public CraftingTests()
	{
		// Resetting gives each test an empty GameData.instance, which the money and material
		// counts below start from.
		Singleton<GameManager>.Instance.init();
		GameData.reset();
	}

	[Fact]
	public void MaterialsComeFromTheDataShiftedByLevel()
	{
		// Weapon "1": {"100": 1, "200": 3}; a level shifts the material by one grade
		Item sword = GameManager.getPrototypeItem(Item.Kind.Weapon, (int)Weapon.Type.Sword, 3);
		// A level-3 sword needs Wood_3 and Ore_3; an upgrade costs the next level's recipe (grade
		// 4); decomposing it returns one of each at the sword's own grade.
		Assert.Equal(new Dictionary<ItemMaterial.Type, int> { { ItemMaterial.Type.Wood_3, 1 }, { ItemMaterial.Type.Ore_3, 3 } }, sword.getMaterials());
		Assert.Equal(new Dictionary<ItemMaterial.Type, int> { { ItemMaterial.Type.Wood_4, 1 }, { ItemMaterial.Type.Ore_4, 3 } }, sword.getMaterialsForUpgrade());
		Assert.Equal(new Dictionary<ItemMaterial.Type, int> { { ItemMaterial.Type.Wood_3, 1 }, { ItemMaterial.Type.Ore_3, 1 } }, sword.getMaterialsForDecompose());

		// Potion "1": {"300": 2, "301": 1}; potions step two herbs per level
		Item red = GameManager.getPrototypeItem(Item.Kind.Potion, (int)Potion.Type.Red, 2);
		Assert.Equal(new Dictionary<ItemMaterial.Type, int> { { ItemMaterial.Type.Herb_3, 2 }, { ItemMaterial.Type.Herb_4, 1 } }, red.getMaterials());
	}

	[Fact]
	public void CraftingTakesMaterialsAndCostOnlyWhenNothingIsShort()
	{
		GameData data = GameData.instance;
		Item proto = GameManager.getPrototypeItem(Item.Kind.Weapon, (int)Weapon.Type.Sword, 1);
		data.playerData.money = proto.price;
		data.increaseMaterial(ItemMaterial.Type.Wood_1, 1);
		data.increaseMaterial(ItemMaterial.Type.Ore_1, 2);

		// Money is enough but the ore is one short (2 of 3), so nothing is taken, the money
		// included.
		Assert.False(proto.consumeResource());
		Assert.Equal(proto.price, data.playerData.money);
		Assert.Equal(1, data.getMaterialNumber(ItemMaterial.Type.Wood_1));

		data.increaseMaterial(ItemMaterial.Type.Ore_1, 1);
		// Now the materials are complete but the money is one short; the three ore stay.
		data.playerData.money = proto.price - 1;
		Assert.False(proto.consumeResource());
		Assert.Equal(3, data.getMaterialNumber(ItemMaterial.Type.Ore_1));

		// With price + 7 the craft succeeds, leaves 7 gold, and takes one wood and all three ore.
		data.playerData.money = proto.price + 7;
		Assert.True(proto.consumeResource());
		Assert.Equal(7, data.playerData.money);
		Assert.Equal(0, data.getMaterialNumber(ItemMaterial.Type.Wood_1));
		Assert.Equal(0, data.getMaterialNumber(ItemMaterial.Type.Ore_1));
	}
}
