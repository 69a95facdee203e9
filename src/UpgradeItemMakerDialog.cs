using UnityEngine;

/// <summary>
/// Offers the three attributes a built workshop can raise with its next level. The chosen one is
/// handed to GameScene.confirmedUpgradeMaker, which charges the gold and closes this dialog.
/// </summary>
public class UpgradeItemMakerDialog : MyDialog
{
	public GameObject lblProductionSpeed;
	public GameObject lblEpicItemChance;
	public GameObject lblExtraQuality;
	public GameObject lblCost;

	private ItemMaker maker;

	public void show(ItemMaker aMaker)
	{
		maker = aMaker;

		if (show(AnimationMode.Slide)) {
			Utils.changeText(lblTitle, Utils.getString("S_UPGRADE_ITEM_MAKER_DLG_TITLE", maker.getName()));

			// The values are shown the same way ItemMakerDialog shows them.
			Utils.changeText(lblProductionSpeed, Utils.getString("S_PRODUCTION_SPEED") + ": " + (maker.getProductionSpeed() * 100f) + "%");

			string epicKey = "S_EPIC_WEAPON_CHANCE";
			string qualityKey = "S_EXTRA_WEAPON_QUALITY";
			if (maker.type == ItemMaker.Type.ArmorMaker) {
				epicKey = "S_EPIC_ARMOR_CHANCE";
				qualityKey = "S_EXTRA_ARMOR_QUALITY";
			} else if (maker.type == ItemMaker.Type.PotionMaker) {
				epicKey = "S_EPIC_POTION_CHANCE";
				qualityKey = "S_EXTRA_POTION_QUALITY";
			}
			Utils.changeText(lblEpicItemChance, Utils.getString(epicKey) + ": " + (maker.getEpicItemChance() / 10f).ToString("F0") + "%");
			Utils.changeText(lblExtraQuality, Utils.getString(qualityKey) + ": " + (maker.getExtraQualityFactor() * 100f) + "%");

			Utils.changeText(lblCost, maker.getUpgradeCost().ToString());
		}
	}

	public void doUpgradeProductionSpeed()
	{
		upgrade(ItemMaker.Attribute.ProductionSpeed);
	}

	public void doUpgradeEpicItemChance()
	{
		upgrade(ItemMaker.Attribute.EpicItemChance);
	}

	public void doUpgradeExtraQuality()
	{
		upgrade(ItemMaker.Attribute.ExtraQuality);
	}

	/// <summary>
	/// The level cap and the player level are checked again here, since the handler can run after
	/// the player's state changed; the gold itself is checked by the upgrade.
	/// </summary>
	private void upgrade(ItemMaker.Attribute attr)
	{
		if (maker == null) {
			logWarning("maker is null!");
			return;
		}

		if (maker.level >= 5) {
			SoundManager.playError();
			scene.growl(Utils.getString("S_GROWL_SOMETHING_LEVEL_REACHES_MAXIMUM", maker.getName()));
			return;
		}

		int reqPlayerLevel = BossItem.getReqPlayerLevel(maker.level);
		if (GameData.instance.playerData.level < reqPlayerLevel) {
			SoundManager.playError();
			scene.alert(Utils.getString("S_ALERT_UPGRADE_TOOL_REQ_LEVEL", maker.getName(), reqPlayerLevel));
			return;
		}

		Sprite spGold = Utils.getSpriteFromSheet("icon_gold");
		string cost = maker.getUpgradeCost().ToString();
		ItemMaker target = maker;
		scene.confirmCust(Utils.getString("S_CONFIRM_UPGRADE_ITEM_MAKER", maker.getName()), delegate {
			if (GameScene.instance != null) {
				GameScene.instance.confirmedUpgradeMaker(target, attr);
			}
		}, null, spGold, cost, 50);
	}
}
