/*
 * Shows the crafting menu for one item maker (weapon, armor or potion) and handles its level
 * controls. show stores the maker, loads the prototype list for the current display-level range,
 * fills the four stat rows and hands the list to the base ItemListDialog. It then sets the upgrade
 * and reset buttons from the maker and player levels. updateDisplay, doSwitchDisplayLevel and the
 * reset confirmation all rebuild the dialog by calling show again, so show must have run first to
 * set maker.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemMakerDialog : ItemListDialog
{
	public GameObject infoPanel;
	public GameObject itemsPanelTitle;
	public GameObject lblDisplayLevel;

	public GameObject btnReset;

	/// <summary>
	/// Set only by show; every other method reads it and expects it to be non-null.
	/// </summary>
	ItemMaker maker;

	protected override void Start()
	{
		base.Start();
	}

	public void updateDisplay()
	{
		show(maker);
	}

	/// <summary>
	/// Rebuilds the whole dialog from aMaker, so it is also the refresh path after a level change
	/// or display-range switch.
	/// </summary>
	public void show(ItemMaker aMaker)
	{
		maker = aMaker;

		gameObject.SetActive(true);

		string title = null;
		List<Item> protoList = null;

		switch(maker.type)
		{
		case ItemMaker.Type.WeaponMaker:
			title = Utils.getString("S_FORGE_MENU_TITLE");
			// Requests prototypes from the stored display minimum up to level 10 (5 for potions),
			// then upcasts them to Item so one list type reaches the base show.
			protoList = Weapon.getPrototypeList
			(true,
				GameData.instance.weaponMakerDisplayLevelMin,
				10
			).ConvertAll<Item>(x => {return x;});
			break;
		case ItemMaker.Type.ArmorMaker:
			title = Utils.getString("S_ARMOR_MENU_TITLE");
			protoList = Armor.getPrototypeList
			(true,
				GameData.instance.armorMakerDisplayLevelMin,
				10
			).ConvertAll<Item>(x => {return x;});
			break;
		case ItemMaker.Type.PotionMaker:
			title = Utils.getString("S_ALCHEMY_MENU_TITLE");
			protoList = Potion.getPrototypeList(true,
				GameData.instance.potionMakerDisplayLevelMin,
				5
			).ConvertAll<Item>(x => {return x;});
			break;
		}

		string makerName = maker.getName();

		Utils.changeText(itemsPanelTitle, title);
		showDisplayLevel();

		float offsetX = 0f;
		float maxOffsetX = 0f;
		float padding = 10f;
		string label = null;
		string value = null;
		GameObject lbl = null;
		GameObject val = null;

		// Each stat row uses the same layout: the value label sits at the field label's x plus its
		// text width plus 10 padding. The width is capped at the field's boundary so a long
		// translated label cannot push the value out of the panel.
		lbl = infoPanel.transform.Find("Level Field").gameObject; 
		val = infoPanel.transform.Find("Level Value").gameObject; 
		label = Utils.getString("S_LEVEL");
		Utils.changeText(lbl, label + ":");
		Utils.changeText(val, maker.level.ToString());
		maxOffsetX = Utils.getBoundarySize(lbl).x;
		offsetX = Utils.getActualWidth(lbl);
		if(offsetX > maxOffsetX) offsetX = maxOffsetX;
		val.transform.localPosition = new Vector2(lbl.transform.localPosition.x + offsetX + padding, val.transform.localPosition.y);

		lbl = infoPanel.transform.Find("Production Speed Field").gameObject; 
		val = infoPanel.transform.Find("Production Speed Value").gameObject; 
		label = Utils.getString("S_PRODUCTION_SPEED");
		// A factor is shown as a percentage, e.g. 1.25 becomes "125%".
		value = (maker.getProductionSpeed()*100f) + "%";
		Utils.changeText(lbl, label + ":");
		Utils.changeText(val, value);
		maxOffsetX = Utils.getBoundarySize(lbl).x;
		offsetX = Utils.getActualWidth(lbl);
		if(offsetX > maxOffsetX) offsetX = maxOffsetX;
		val.transform.localPosition = new Vector2(lbl.transform.localPosition.x + offsetX + padding, val.transform.localPosition.y);

		lbl = infoPanel.transform.Find("Epic Item Chance Field").gameObject; 
		val = infoPanel.transform.Find("Epic Item Chance Value").gameObject; 
		if(maker.type == ItemMaker.Type.WeaponMaker){
			label = Utils.getString("S_EPIC_WEAPON_CHANCE");
		}
		else if (maker.type == ItemMaker.Type.ArmorMaker){
			label = Utils.getString("S_EPIC_ARMOR_CHANCE");
		}
		else if (maker.type == ItemMaker.Type.PotionMaker){
			label = Utils.getString("S_EPIC_POTION_CHANCE");
		}
		// The chance is divided by 10 and printed with no decimals, e.g. 250 becomes "25%".
		value = (maker.getEpicItemChance()/10f).ToString("F0") + "%";
		Utils.changeText(lbl, label + ":");
		Utils.changeText(val, value);
		maxOffsetX = Utils.getBoundarySize(lbl).x;
		offsetX = Utils.getActualWidth(lbl);
		if(offsetX > maxOffsetX) offsetX = maxOffsetX;
		val.transform.localPosition = new Vector2(lbl.transform.localPosition.x + offsetX + padding, val.transform.localPosition.y);

		lbl = infoPanel.transform.Find("Extra Quality Field").gameObject; 
		val = infoPanel.transform.Find("Extra Quality Value").gameObject; 
		if(maker.type == ItemMaker.Type.WeaponMaker){
			label = Utils.getString("S_EXTRA_WEAPON_QUALITY");
		}
		else if (maker.type == ItemMaker.Type.ArmorMaker){
			label = Utils.getString("S_EXTRA_ARMOR_QUALITY");
		}
		else if (maker.type == ItemMaker.Type.PotionMaker){
			label = Utils.getString("S_EXTRA_POTION_QUALITY");
		}
		value = (maker.getExtraQualityFactor()*100f) + "%";
		Utils.changeText(lbl, label + ":");
		Utils.changeText(val, value);
		maxOffsetX = Utils.getBoundarySize(lbl).x;
		offsetX = Utils.getActualWidth(lbl);
		if(offsetX > maxOffsetX) offsetX = maxOffsetX;
		val.transform.localPosition = new Vector2(lbl.transform.localPosition.x + offsetX + padding, val.transform.localPosition.y);


		// Set before the base show so the list is built with familiarity shown.
		bShowFamiliarity = true;
		show(makerName, protoList, ItemInfoDialog.Mode.Unknown);

		//upgrade button stuff....
		btnUpgrade.SetActive(true);
		// Upgrading stops at level 5. Below that, the button is enabled and highlighted only when
		// the player reaches the level BossItem gives for the maker's current level. doUpgrade
		// repeats the same test when pressed.
		if(maker.level < 5){
			int reqPlayerLevel = BossItem.getReqPlayerLevel(maker.level);
			int playerLevel = GameData.instance.playerData.level;
			if(playerLevel < reqPlayerLevel){
				Utils.disableButton(btnUpgrade);
			}
			else{
				Utils.enableButton(btnUpgrade);
				Utils.shineObject(btnUpgrade, 0.1f, 1f);
			}
		}
		else{
			Utils.disableButton(btnUpgrade);
		}

		//reset button stuff
		btnReset.SetActive(true);
		// A level-1 maker has nothing to reset, matching the check in doResetLevel.
		if(maker.level > 1){
			Utils.enableButton(btnReset);
		}
		else{
			Utils.disableButton(btnReset);
		}

	}

	protected override void didFinishShowData()
	{
		//don't do anything to prevent from base class to clear the item selection...
	}

	/// <summary>
	/// Forwards to the base hide and returns its result unchanged.
	/// </summary>
	public override bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true)
	{
		if(base.hide(mode, bPlaySoundEffect)){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resetting costs 15 gems per level above 1. For example, a level-3 maker gives lv 2 and costs
	/// 30 gems. Gems are taken only inside the confirm callback, so cancelling costs nothing.
	/// </summary>
	public void doResetLevel()
	{
		if(maker.level > 1){
			int lv = maker.level - 1;
			Sprite icon = Utils.getSpriteFromSheet("icon_gem");
			int reqNumber = lv * 15;
			if(reqNumber <= 0){
				logWarning("should not happen this!");
				SoundManager.playError();
				return;
			}
			string numString = reqNumber.ToString();

			string makerName = maker.getName();
			string confirmMsg = Utils.getString("S_CONFIRM_RESET_ITEM_MAKER", makerName);
			scene.confirmCust(confirmMsg,
				delegate{
					// decreaseGem's result decides the branch: on success the maker is reset and
					// every dependent view is refreshed; on failure nothing changes and a
					// not-enough-gems alert is shown.
					if(GameData.instance.decreaseGem(reqNumber))
					{
						//reset level...
						maker.reset();

						//refresh dialog...
						updateDisplay();

						//update player info...
						scene.showPlayerInfo(true);

						//update game scene display if necessary...
						if(GameScene.instance != null){
							GameScene.instance.updateItemMakerDisplay(maker);
						}

						SoundManager.play("reset");
					}
					else{
						SoundManager.playError();

						scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
					}
					},
				null, icon, numString, 50);
		}
		else{
			scene.alert("cannot reset...");
			SoundManager.playError();
		}
	}

	public override void doUpgrade()
	{
		//check if the tutorial is activated...
		GameScene gameScene = GameScene.instance;
		// During the tutorial, upgrading is blocked with a message instead.
		if(gameScene != null && gameScene.bTutorialEnabled){
			gameScene.showDisableUIMsg();
			return;
		}

		if(maker.level < 5){
			int reqPlayerLevel = BossItem.getReqPlayerLevel(maker.level);
			int playerLevel = GameData.instance.playerData.level;
			if(playerLevel < reqPlayerLevel){
				string msg = Utils.getString("S_ALERT_UPGRADE_TOOL_REQ_LEVEL", maker.getName(), reqPlayerLevel);
				scene.alert(msg);
			}
			else{
				if(GameScene.instance != null){
					// The upgrade itself happens in GameScene's dialog; without a GameScene the
					// button does nothing.
					GameScene.instance.showUpgradeMakerDlg(maker);
				}
			}
		}
		else{
			SoundManager.playError();
			string str = Utils.getString("S_GROWL_SOMETHING_LEVEL_REACHES_MAXIMUM", maker.getName());
			scene.growl(str);
		}
	}

	/// <summary>
	/// Steps the shown minimum prototype level and wraps it back to 1: weapons and armor cycle
	/// 1..10 (10 → 11 → 1), potions cycle 1..5. The value is kept in GameData per maker type, and
	/// updateDisplay reloads the list from it.
	/// </summary>
	public void doSwitchDisplayLevel()
	{
		switch(maker.type)
		{
			case ItemMaker.Type.WeaponMaker:
				GameData.instance.weaponMakerDisplayLevelMin++;
				if(GameData.instance.weaponMakerDisplayLevelMin > 10){
					GameData.instance.weaponMakerDisplayLevelMin = 1;
				}
				break;
			case ItemMaker.Type.ArmorMaker:
				GameData.instance.armorMakerDisplayLevelMin++;
				if(GameData.instance.armorMakerDisplayLevelMin > 10){
					GameData.instance.armorMakerDisplayLevelMin = 1;
				}
				break;
			case ItemMaker.Type.PotionMaker:
				GameData.instance.potionMakerDisplayLevelMin++;
				if(GameData.instance.potionMakerDisplayLevelMin > 5){
					GameData.instance.potionMakerDisplayLevelMin = 1;
				}
				break;
		}
		updateDisplay();
	}

	/// <summary>
	/// Writes the current minimum for this maker type as "L" plus the number, e.g. "L3".
	/// </summary>
	public void showDisplayLevel()
	{
		int lv = 0;
		switch(maker.type){
			case ItemMaker.Type.WeaponMaker:
				lv = GameData.instance.weaponMakerDisplayLevelMin;
				break;
			case ItemMaker.Type.ArmorMaker:
				lv = GameData.instance.armorMakerDisplayLevelMin;
				break;
			case ItemMaker.Type.PotionMaker:
				lv = GameData.instance.potionMakerDisplayLevelMin;
				break;
		}
		string lvName = "L" + lv;
		Utils.changeText(lblDisplayLevel, lvName);
	}

}
