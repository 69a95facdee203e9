/*
 * Tests how items get their stats and prices. getPrototype scales the data by level; getInstance
 * rolls quality-dependent attributes; the making steps, upgrade and evalPrice reprice the item
 * from those values. GameTest seeds Random with 7, so the 2000 quality rolls and the 50 made
 * shields come out the same on every run.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// An item's level, quality and factors decide its stats and price (crafting, selling and upgrading rest on them).
public class ItemTests : GameTest
{
	public ItemTests()
	{
		Singleton<GameManager>.Instance.init();
		GameData.reset();
	}

	[Fact]
	public void PrototypeScalesItsDataByLevelAndCostsHalfItsScaledBasePrice()
	{
		// armors_data "1": ac 10, fire resist 5, basePrice 120; weapons and armors gain half per level
		Armor armor = Armor.getPrototype(Armor.Type.Body, 3);
		// At level 3, ac 10 becomes 10 × (1 + 0.5 × 2) = 20 and fire 5 becomes 10; the price of
		// 120 is half the scaled base price of 240.
		Assert.Equal(20, armor.ac);
		Assert.Equal(10, armor.r_fireResist);
		Assert.Equal(120, armor.price);

		// potions_data "1": hp 50, basePrice 30; potions gain a whole level factor per level
		Potion potion = Potion.getPrototype(Potion.Type.Red, 3);
		// At level 3, hp is 50 × 3 = 150, and the price is half of 30 × 3 = 90, which is 45.
		Assert.Equal(150, potion.hp);
		Assert.Equal(45, potion.price);
	}

	[Fact]
	public void BetterQualityGivesMoreAttributesOrStrengthAndAHigherPrice()
	{
		Weapon normal = Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Normal, false);
		Weapon magic = Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Magic, false);
		Weapon rare = Weapon.getInstance(Weapon.Type.Sword, 1, Item.Quality.Rare, false);
		// At level 1, the sword rolls 1, 3 and 6 attributes for Normal, Magic and Rare.
		Assert.Equal(new[] { 1, 3, 6 }, new[] { normal.attrList.Count, magic.attrList.Count, rare.attrList.Count });
		Assert.True(normal.price < magic.price && magic.price < rare.price);

		// potions gain no attributes; quality makes them work harder
		Potion pNormal = Potion.getInstance(Potion.Type.Red, 1, Item.Quality.Normal, false);
		Potion pEpic = Potion.getInstance(Potion.Type.Red, 1, Item.Quality.Epic, false);
		Assert.Empty(pEpic.attrList);
		Assert.True(pEpic.hp > pNormal.hp);
		Assert.True(pEpic.price > pNormal.price);
	}

	[Fact]
	public void DecidedQualityIsOneOfTheFourTiersNormalMostOften()
	{
		Armor armor = Armor.getPrototype(Armor.Type.Helm, 1);
		var counts = new Dictionary<Item.Quality, int>();
		// Over 2000 rolls, every tier appears and the counts fall strictly from Normal to Epic.
		for (int i = 0; i < 2000; i++) {
			armor.decideQuality();
			counts[armor.quality] = counts.GetValueOrDefault(armor.quality) + 1;
		}
		Assert.Equal(new[] { Item.Quality.Normal, Item.Quality.Magic, Item.Quality.Rare, Item.Quality.Epic }, counts.Keys.OrderBy(q => q).ToArray());
		Assert.True(counts[Item.Quality.Normal] > counts[Item.Quality.Magic]);
		Assert.True(counts[Item.Quality.Magic] > counts[Item.Quality.Rare]);
		Assert.True(counts[Item.Quality.Rare] > counts[Item.Quality.Epic]);
	}

	[Fact]
	public void MadeItemSellsAboveWhatCraftingItCost()
	{
		// the steps GameScene.onFinishBuildingItem takes after the craft
		for (int i = 0; i < 50; i++) {
			// Each pass takes a fresh copy of the prototype, while proto.price stays the price of
			// the unfinished prototype.
			Item proto = GameManager.getPrototypeItem(Item.Kind.Armor, (int)Armor.Type.Shield, 4);
			Item it = GameManager.getPrototypeItem(proto);
			it.bPrototype = false;
			it.decideQuality();
			it.decideFactors();
			it.affectByItemMaker();
			it.affectByPlayerSkill();
			it.affectByFamiliarity();
			it.feedAttributes(true);
			it.evalPrice();
			Assert.True(it.price > proto.price, it.price + " <= " + proto.price);
		}
	}

	[Fact]
	public void UpgradeRescalesFromTheDataWithoutCompoundingAndRaisesThePrice()
	{
		Armor armor = Armor.getInstance(Armor.Type.Body, 1, Item.Quality.Normal, false);
		int price = armor.price;
		armor.upgrade();
		armor.upgrade();

		// Two upgrades take the armor from level 1 to 3. ac must equal the level-3 data value of
		// 20 plus any ArmorClass from its attributes; scaling the already-scaled value would give
		// more.
		int extraAc = armor.getOverallAttrValueDic().GetValueOrDefault(ItemAttr.Type.ArmorClass);
		Assert.Equal(3, armor.level);
		Assert.Equal(20 + extraAc, armor.ac);
		Assert.True(armor.price > price);
	}
}
