/*
 * Builds a read-only profile panel for one Monster: show() copies the monster's picture, stats,
 * resistances, weapon familiarity, skill, talent and a generated list of extra attributes into the
 * prefab's widgets, and lays each value label out beside its localized caption. The monster passed
 * to show() is kept until hide() clears it, and every button handler (favorite, kick, rename, grow
 * rate, experience, popups, equipment and other sub-dialogs) reads it. The physical-resist popup
 * and the skill/talent popup open and close on repeated clicks and close themselves through
 * coroutines tracked in one shared field. A two-step tutorial overlay opens the first time the tip
 * counter is zero and advances on mouse clicks in Update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonsterInfoDialog : MyDialog
{
	/// <summary>
	/// Seconds the skill/talent popup stays open before hidePopupInfo closes it.
	/// </summary>
	public const float AUTO_HIDE_SKILL_DIALOG_DURATION = 7f; // in seconds

	/// <summary>
	/// Key for the GameData tip counter that decides whether show() opens the tutorial overlay.
	/// </summary>
	public const string TIP_KEY = "MonsterInfoTip";

	public GameObject picture;
	public GameObject btnFavorite;
	public GameObject btnPackage;
	public GameObject btnKick;
	public GameObject btnExtraInfo;
	public GameObject btnMagicbook;
	public GameObject btnEquipment;
	public GameObject iconStronger;
	public GameObject iconWorkingPotion;
	public GameObject workingEffectTime;
	public GameObject lblName;
	public GameObject inputerName;
	public GameObject btnDoneRename;
	public GameObject level;
	public GameObject gold;
	public GameObject attrPanel;
	public GameObject growPanel;
	public GameObject lblHp;
	public GameObject lblMaxHp;
	public GameObject lblMp;
	public GameObject lblMaxMp;
	public GameObject damage;
	public GameObject accuracy;
	public GameObject fireDmg;
	public GameObject iceDmg;
	public GameObject lightningDmg;
	public GameObject poisonDmg;
	public GameObject armorClass;
	public GameObject dodge;
	public GameObject fireResist;
	public GameObject iceResist;
	public GameObject lightningResist;
	public GameObject poisonResist;
	public GameObject dreamWeaponField;
	public GameObject dreamWeaponPanel;
	public GameObject dreamWeaponIcon;
	public GameObject weaponFamiliarField;
	public GameObject weaponFamiliarValue;
	public GameObject skillField;
	public GameObject skillValue;
	public GameObject talentField;
	public GameObject talentValue;
	public GameObject descContent;
	public GameObject descVal;
	public GameObject expPanel;
	public GameObject expVal;
	public GameObject expBar;
	public GameObject operationPanel;
	public MyDialog physicalResistPanel;
	public MyDialog popupInfoPanel;
	public ItemListDialog chosenItemsDlg;

	public GameObject iconMagicalShield;
	public GameObject lblMagicalShieldPts;

	public GameObject tutorialPanel;
	public GameObject tutorialPanel2;

	/// <summary>
	/// Set by show() and cleared by a successful hide(); the handlers below dereference it without
	/// checks, so they assume the dialog is open.
	/// </summary>
	private Monster monster = null;
	/// <summary>
	/// Holds only the latest auto-hide coroutine, from either the physical-resist popup or the info
	/// popup. A popup closed by a second click stops whichever coroutine is stored here.
	/// </summary>
	private IEnumerator autoHideDlgCoroutine = null;

	/// <summary>
	/// Why the dialog was opened. It controls the kick button, the equipment button glow,
	/// isForOperating() and the mode passed on to the equipment dialog.
	/// </summary>
	private ItemInfoDialog.Mode mode = ItemInfoDialog.Mode.Unknown;

	public MonsterInfoDialog()
	{
	}

	protected override void
	Awake()
	{
		// Optional widgets start hidden; show() turns each one on only when the monster has that
		// feature.
		base.Awake();

		btnFavorite.SetActive(false);
		btnPackage.SetActive(false);
		iconStronger.SetActive(false);
		iconWorkingPotion.SetActive(false);
		workingEffectTime.SetActive(false);
		iconMagicalShield.SetActive(false);
		lblMagicalShieldPts.SetActive(false);
		tutorialPanel.SetActive(false);
		tutorialPanel2.SetActive(false);
	}
	
	protected override void Update()
	{
		// Any click steps the tutorial forward. The else-if matters here: showTutorialPanel2
		// activates the second panel in the same frame, so a separate if would close it right
		// away.
		bool bClicked = Input.GetButtonDown("Fire1");
		if (bClicked) {
			if (tutorialPanel.activeInHierarchy) {
				tutorialPanel.SetActive(false);
				showTutorialPanel2();
			} else if (tutorialPanel2.activeInHierarchy) {
				tutorialPanel2.SetActive(false);
			}
		}

		if (Input.GetKeyUp(KeyCode.T)) {
			testing();
		}
	}

	/// <summary>
	/// Returns false and changes no state when m is null or the base slide-in refuses to show. Only
	/// after both checks pass are the monster, scene and mode stored and every widget refreshed.
	/// </summary>
	public bool show(MyScene aScene, Monster m, ItemInfoDialog.Mode aMode = ItemInfoDialog.Mode.Unknown)
	{
		if (m == null) {
			Utils.logWarning("!!!!!!! there is no monster object!");
			return false;
		}

		if (!base.show(MyDialog.AnimationMode.Slide)) {
			return false;
		}

		this.monster = m;
		this.scene = aScene;
		this.mode = aMode;

		// Sub-panels opened for a previous monster are closed so stale values never carry over.
		expPanel.SetActive(false);
		physicalResistPanel.gameObject.SetActive(false);
		popupInfoPanel.gameObject.SetActive(false);

		if (picture != null) {
			GameObject imageObj = m.createImageObj (180f);
			
			// remove pre-existed image gameObjects
			Utils.removeAllChildren(picture);
			
			// Children go into a list first because reparenting them while enumerating
			// imageObj.transform would change the collection during the loop.
			List<GameObject> allChilds = new List<GameObject>();
			foreach (Transform child in imageObj.transform) {
				allChilds.Add(child.gameObject);
			}
			
			foreach (GameObject child in allChilds) {
				child.transform.SetParent(picture.transform);
				child.transform.localPosition = Vector2.zero;
			}
			
			// The children are already moved under picture, so destroying the wrapper leaves them
			// in place.
			UnityEngine.Object.Destroy(imageObj); // destroy the wrapper, not its children
		}

		// Kick is only possible for a customer in the game scene, and only in ViewFromList mode;
		// the favorite button appears for any customer in the game scene.
		btnKick.SetActive(false);

		// check customer status
		if (GameScene.instance != null && monster.bCustomer) {
			updateFavoriteIconColor();
			btnFavorite.SetActive(true);

			if (aMode == ItemInfoDialog.Mode.ViewFromList) {
				btnKick.SetActive(true);
			}
		} else {
			btnFavorite.SetActive(false);
		}

		Transform equipImageObj = btnEquipment.transform.Find("Image");
		if (equipImageObj != null) {
			// These are the same four modes isForOperating() checks, so the equipment button glows
			// only when the monster was opened for an equipment operation.
			if (mode == ItemInfoDialog.Mode.Enchant || mode == ItemInfoDialog.Mode.Upgrade || mode == ItemInfoDialog.Mode.GeneralRepair || 
				mode == ItemInfoDialog.Mode.AdvanceRepair) {
				Utils.shineObject (equipImageObj.gameObject);
			} else {
				Utils.resetMaterial (equipImageObj.gameObject);
			}
		}
		
		// The package button appears only when the customer has chosen items; showTutorialPanel
		// may force it on for the tutorial.
		btnPackage.SetActive(monster.chosenItems.Count > 0);

		if (monster.isStronger()) {
			iconStronger.SetActive(true);
			// A super monster shows the super icon; any other monster that passes isStronger()
			// shows the stronger icon.
			Sprite tmpSprite = m.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
			Utils.changeImage (iconStronger, tmpSprite);
		} else {
			iconStronger.SetActive(false);
		}

		if (m.workingPotion != null && m.workingPotion.getEffectRemainTime() > 0f) {
			Potion workingPotion = m.workingPotion;
			// The remaining time is truncated for display: 12.8 shows as "12". A potion with no
			// time left hides both widgets.
			int remainTime = (int) workingPotion.getEffectRemainTime();
			
			Sprite tmpSprite = Utils.getSpriteFromSheet(workingPotion.getSpriteFilename(), "items_atlas");
			Utils.changeImage(iconWorkingPotion, tmpSprite);
			Utils.changeText(workingEffectTime, remainTime.ToString());
			
			iconWorkingPotion.SetActive(true);
			workingEffectTime.SetActive(true);
		} else {
			iconWorkingPotion.SetActive(false);
			workingEffectTime.SetActive(false);
		}

		// magical shield
		if (monster.currMagicalShieldPts > 0) {
			iconMagicalShield.SetActive(true);
			lblMagicalShieldPts.SetActive(true);
			Utils.changeText(lblMagicalShieldPts, monster.currMagicalShieldPts.ToString());
		} else {
			iconMagicalShield.SetActive(false);
			lblMagicalShieldPts.SetActive(false);
		}

		showDisplayName();
		
		// The level label is the localized caption, a space, then the number.
		Utils.changeText(level, Utils.getString("S_LEVEL")+" "+monster.level);
		Utils.changeText(gold, monster.money.ToString());
		
		attrPanel.SetActive(true);
		
		// Captions are written first so their rendered widths can place the value labels. Values
		// are then found by child name, so prefab names must match these strings.
		initAttrFieldAndValue(attrPanel, "Con Field", "S_CON", "Con Value");
		initAttrFieldAndValue(attrPanel, "Str Field", "S_STR", "Str Value");
		initAttrFieldAndValue(attrPanel, "Dex Field", "S_DEX", "Dex Value");
		initAttrFieldAndValue(attrPanel, "Int Field", "S_INT", "Int Value");

		Utils.changeText(attrPanel.transform.Find("Con Value"), monster.con.ToString());
		Utils.changeText(attrPanel.transform.Find("Str Value"), monster.str.ToString());
		Utils.changeText(attrPanel.transform.Find("Dex Value"), monster.dex.ToString());
		Utils.changeText(attrPanel.transform.Find("Int Value"), monster.inte.ToString());

		// The grow panel must be active while its stars are built and measured, and it is hidden
		// again afterwards; doViewGrowRate shows it later.
		growPanel.SetActive(true);
		initAttrFieldAndValue(growPanel, "Con Field", "S_CON", "Con Stars Panel");
		initAttrFieldAndValue(growPanel, "Str Field", "S_STR", "Str Stars Panel");
		initAttrFieldAndValue(growPanel, "Dex Field", "S_DEX", "Dex Stars Panel");
		initAttrFieldAndValue(growPanel, "Int Field", "S_INT", "Int Stars Panel");
		
		initAttrStars("Con Stars Panel", monster.growCon); 
		initAttrStars("Str Stars Panel", monster.growStr); 
		initAttrStars("Dex Stars Panel", monster.growDex); 
		initAttrStars("Int Stars Panel", monster.growInte);
		growPanel.SetActive(false);



		// "/max" is placed right after the current value, which is clamped to its box width. Text
		// 60 wide in an 80 box puts max at x+60; text 100 wide is clamped to x+80.
		Utils.changeText(lblHp, monster.hp.ToString());
		Utils.changeText(lblMaxHp, "/" + monster.maxHp);
		float actualTextWidth = Utils.getActualWidth(lblHp);
		float bgWidth = Utils.getBoundarySize(lblHp).x;
		if (actualTextWidth > bgWidth) {
			actualTextWidth = bgWidth;
		}
		Vector3 tmpPos = lblMaxHp.transform.localPosition;
		tmpPos.x = lblHp.transform.localPosition.x + actualTextWidth;
		lblMaxHp.transform.localPosition = tmpPos;
		
		Utils.changeText(lblMp, monster.mp.ToString());
		Utils.changeText(lblMaxMp, "/" + monster.maxMp);
		actualTextWidth = Utils.getActualWidth(lblMp);
		bgWidth = Utils.getBoundarySize(lblMp).x;
		if (actualTextWidth > bgWidth) {
			actualTextWidth = bgWidth;
		}
		tmpPos = lblMaxMp.transform.localPosition;
		tmpPos.x = lblMp.transform.localPosition.x + actualTextWidth;
		lblMaxMp.transform.localPosition = tmpPos;
		
		// Damage is shown as a range, such as "12 ~ 18".
		string valStr = monster.getActualMinDamage() + " ~ " + monster.getActualMaxDamage();
		Utils.changeText(damage, valStr);
		
		// The r_ values are in tenths of a percent; see getPercentageValueStr.
		valStr = getPercentageValueStr(monster.r_accuracy);
		Utils.changeText(accuracy, valStr);
		
		Utils.changeText(fireDmg, monster.fireDmg.ToString());
		Utils.changeText(iceDmg, monster.iceDmg.ToString());
		Utils.changeText(lightningDmg, monster.lightningDmg.ToString());
		Utils.changeText(poisonDmg, monster.poisonDmg.ToString());
		
		Utils.changeText(armorClass, monster.getActualAC().ToString());
		
		valStr = getPercentageValueStr(monster.getActualDodge());
		Utils.changeText(dodge, valStr);
		
		int iVal = 0;

		// Each elemental resistance is capped at 990 before formatting, so the label never shows
		// more than "99%".
		iVal = monster.r_fireResist;
		if (iVal > 990) {
			iVal = 990;
		}
		valStr = getPercentageValueStr(iVal);
		Utils.changeText(fireResist, valStr);		

		iVal = monster.r_iceResist;
		if (iVal > 990) {
			iVal = 990;
		}
		valStr = getPercentageValueStr(iVal);
		Utils.changeText(iceResist, valStr);

		iVal = monster.r_lightningResist;
		if (iVal > 990) {
			iVal = 990;
		}
		valStr = getPercentageValueStr(iVal);
		Utils.changeText(lightningResist, valStr);

		iVal = monster.r_poisonResist;
		if (iVal > 990) {
			iVal = 990;
		}
		valStr = getPercentageValueStr(iVal);
		Utils.changeText(poisonResist, valStr);

		// dream weapon field
		Utils.changeText(dreamWeaponField, Utils.getString("S_DREAM_WEAPON") + ": ");
		// The dream weapon is shown with its level-1 weapon sprite. If the atlas has no such
		// sprite, the icon panel is hidden.
		int weaponType = (int) monster.dreamWeapon;
		string iconFilename = Weapon.getSpriteFilenameByTypeAndLevel((Weapon.Type) weaponType, 1);
		Sprite dreamWeaponSprite = Utils.getSpriteFromSheet(iconFilename, "items_atlas");
		if (dreamWeaponSprite != null) {
			Utils.changeImage(dreamWeaponIcon, dreamWeaponSprite);
			dreamWeaponPanel.SetActive(true);
		} else {
			dreamWeaponPanel.SetActive(false);
		}

		// The icon sits 40 units past the caption's rendered width. This runs whether or not the
		// panel is visible.
		float labelWidth = Utils.getActualWidth(dreamWeaponField);
		dreamWeaponPanel.transform.localPosition = new Vector2(labelWidth + 40f, dreamWeaponPanel.transform.localPosition.y);


		// weapon familiarity
		Utils.changeText(weaponFamiliarField, Utils.getString("S_WEAPON_FAMILIAR") + ":");
		// The factor is turned into a truncated percentage: 1.25 gives "(125%)" and 0.999 gives
		// "(99%)". An enum value with no case leaves factorStr null, and concatenation then yields
		// just " (n%)".
		Monster.WeaponFamiliar weaponFamiliarType = monster.getEquippedWeaponFamiliar();
		float weaponFactor = monster.getEquippedWeaponFamiliarFactor();
		int weaponFactorPercentage = (int) (weaponFactor * 100);
		string factorStr = null;
		Color textColor = MyColor.white;
		switch (weaponFamiliarType) {
		case Monster.WeaponFamiliar.Unknown: 
			factorStr = Utils.getString("S_UNKNOWN");
			textColor = MyColor.gray;
			break;
		case Monster.WeaponFamiliar.Terrible: 
			factorStr = Utils.getString("S_WEAPON_FAMILIAR_TERRIBLE");
			textColor = MyColor.red;
			break;
		case Monster.WeaponFamiliar.Normal: 
			factorStr = Utils.getString("S_WEAPON_FAMILIAR_NORMAL");
			textColor = MyColor.yellow;
			break;
		case Monster.WeaponFamiliar.Favorite: 
			factorStr = Utils.getString("S_WEAPON_FAMILIAR_FAVORITE");
			textColor = MyColor.green;
			break;
		case Monster.WeaponFamiliar.Expert: 
			factorStr = Utils.getString("S_WEAPON_FAMILIAR_EXPERT");
			textColor = MyColor.purple;
			break;
		default: break;
		}
		factorStr += " (" + weaponFactorPercentage + "%)";
		Utils.changeText(weaponFamiliarValue, factorStr);
		Utils.setColor(weaponFamiliarValue, textColor);

		// The value sits 30 units past the caption width, clamped to the caption's box, as with
		// the HP label.
		float weaponFieldWidth = Utils.getBoundarySize(weaponFamiliarField).x;
		float actualFieldWidth = Utils.getActualWidth(weaponFamiliarField);
		if (actualFieldWidth > weaponFieldWidth) {
			actualFieldWidth = weaponFieldWidth;
		}
		weaponFamiliarValue.transform.localPosition = new Vector2(actualFieldWidth + 30f, weaponFamiliarValue.transform.localPosition.y);

		// skill
		Utils.changeText(skillField, Utils.getString("S_SKILL") + ":");
		// Without a skill or talent the localized "none" string is shown; doViewSkillInfo and
		// doViewTalentInfo then only log a warning.
		if (monster.skill != null) {
			Utils.changeText(skillValue, monster.skill.getName());
		} else {
			Utils.changeText(skillValue, Utils.getString("S_NONE"));
		}
		labelWidth = Utils.getActualWidth(skillField);
		skillValue.transform.localPosition = new Vector2(labelWidth + 30f, skillValue.transform.localPosition.y);

		// talent
		Utils.changeText(talentField, Utils.getString("S_TALENT") + ":");
		if (monster.talent != null) {
			Utils.changeText(talentValue, monster.talent.getName());
		} else {
			Utils.changeText(talentValue, Utils.getString("S_NONE"));
		}
		labelWidth = Utils.getActualWidth(talentField);
		talentValue.transform.localPosition = new Vector2(labelWidth + 30f, talentValue.transform.localPosition.y);



		// Each entry ends in "\n", and the last one is trimmed below. Move speed is always listed,
		// so the text is never empty.
		string descVal = string.Empty;
		descVal += Utils.getString("S_ATTR_MOVE_SPEED") + ": " + (monster.getActualMoveSpeedFactor() * 100).ToString("F0") + "%\n";

		// For tenth-percent values, a threshold of 10 means the line appears only above 1.0%; 11
		// already shows.
		if (monster.r_attackSpeed > 10) {
			descVal += Utils.getString("S_ATTACK_SPEED") + ": " + (monster.getActualAttackSpeedFactor() * 100).ToString("F0") + "%\n";
		}
		if (monster.attackRange > 0) {
			descVal += Utils.getString("S_ATTACK_RANGE") + ": " + monster.attackRange + "\n";
		}
		if (monster.maxAttackNumber > 1) {
			descVal += Utils.getString("S_MULTI_ATTACK", monster.maxAttackNumber) + "\n";
		}
		if (monster.r_criticalChance > 10) {
			descVal += Utils.getString("S_ATTR_CRITICAL_HIT_CHANCE")
				+ ": " + getPercentageValueStr(monster.r_criticalChance) + "\n";
		}
		if (monster.r_stunChance > 10) {
			descVal += Utils.getString("S_ATTR_STUN_CHANCE") + ": " + getPercentageValueStr(monster.r_stunChance) + "\n";
		}
		if (monster.r_fearChance > 10) {
			descVal += Utils.getString("S_ATTR_FEAR_CHANCE") + ": " + getPercentageValueStr(monster.r_fearChance) + "\n";
		}
		if (monster.r_extraExp > 10) {
			descVal += Utils.getString("S_ATTR_EXTRA_EXP") + ": " + getPercentageValueStr(monster.r_extraExp) + "\n";
		}
		if (monster.regenHp > 0) {
			descVal += Utils.getString("S_ATTR_REGEN_HP") + ": " + monster.regenHp + "\n";
		}
		if (monster.regenMp > 0) {
			descVal += Utils.getString("S_ATTR_REGEN_MP") + ": " + monster.regenMp + "\n";
		}
		
		// Extra effects are appended after the basic lines, following the same one-line-per-entry,
		// newline-terminated convention.
		descVal = appendAdditionalAttrDesc(descVal);
		
		// Drops the final "\n" so the text block has no blank last line before its height is
		// measured.
		if (descVal.Length > 1) {
			descVal = descVal.Substring(0, descVal.Length-1);
		}

		Utils.changeText(this.descVal, descVal);
		
		// The description container is resized to fit the new text before the dialog is used.
		adjustContentHeight();
		
		// A count of zero means the tutorial has not been shown. The count is raised through
		// increaseTipCount before the overlay opens.
		int timesOfShown = GameData.instance.getTipCount(TIP_KEY);
		if (timesOfShown == 0) {
			GameData.instance.increaseTipCount(TIP_KEY, 99);
			showTutorialPanel();
		}

		// The operation buttons are hidden when the shown monster is the player.
		operationPanel.SetActive(!monster.isPlayer());

		return true;
	}

	/// <summary>
	/// Appends one "caption: value\n" line per effect that is present. Flat amounts need a value
	/// above 0; tenth-percent values need more than 10 (above 1.0%). Returns the extended string.
	/// </summary>
	private string appendAdditionalAttrDesc(string descStr) {
		if (monster.lifeSteal > 0) {
			descStr += Utils.getString("S_ATTR_LIFE_STEAL") + ": " + monster.lifeSteal + "\n";
		}
		if (monster.absorbMp > 0) {
			descStr += Utils.getString("S_ATTR_ABSORB_MP") + ": " + monster.absorbMp + "\n";
		}
		if (monster.absorbCon > 0) {
			descStr += Utils.getString("S_ATTR_ABSORB_CON") + ": " + monster.absorbCon + "\n";
		}
		if (monster.absorbStr > 0) {
			descStr += Utils.getString("S_ATTR_ABSORB_STR") + ": " + monster.absorbStr + "\n";
		}
		if (monster.absorbDex > 0) {
			descStr += Utils.getString("S_ATTR_ABSORB_DEX") + ": " + monster.absorbDex + "\n";
		}
		if (monster.absorbInt > 0) {
			descStr += Utils.getString("S_ATTR_ABSORB_INT") + ": " + monster.absorbInt + "\n";
		}
		if (monster.breakArmorPts > 0) {
			descStr += Utils.getString("S_ATTR_BREAK_ARMOR") + ": " + monster.breakArmorPts + "\n";
		}
		if (monster.r_slowEffect > 10) {
			descStr += Utils.getString("S_ATTR_SLOW") + ": " + getPercentageValueStr(monster.r_slowEffect) + "\n";
		}
		if (monster.r_curseEffect > 10) {
			descStr += Utils.getString("S_ATTR_CURSE") + ": " + getPercentageValueStr(monster.r_curseEffect) + "\n";
		}
		if (monster.r_knockbackChance > 10) {
			descStr += Utils.getString("S_ATTR_KNOCKBACK") + ": " + getPercentageValueStr(monster.r_knockbackChance) + "\n";
		}

		if (monster.magicalShieldPts > 0) {
			descStr += Utils.getString("S_ATTR_MAGICAL_SHIELD") + ": " + monster.magicalShieldPts + "\n";
		}

		// damage reflection
		if (monster.r_physicalDmgReflection > 10) {
			descStr += Utils.getString("S_ATTR_PHYSICAL_DAMAGE_REFLECTION") + ": " + 
				getPercentageValueStr(monster.r_physicalDmgReflection) + "\n";
		}
		if (monster.r_magicDmgReflection > 10) {
			descStr += Utils.getString("S_ATTR_MAGICAL_DAMAGE_REFLECTION") + ": " + 
				getPercentageValueStr(monster.r_magicDmgReflection) + "\n";
		}

		return descStr;
	}
		
	/// <summary>
	/// Treats val as tenths of a percent and formats it with precise decimals. For 157: 15.7 with
	/// "F0" gives "16%", and with precise 1 gives "15.7%".
	/// </summary>
	private string getPercentageValueStr (int val, int precise = 0)
	{
		string format = "F" + precise;
		return ((float) val / 10).ToString(format) + "%";
	}

	/// <summary>
	/// True for the equipment-operation modes. doClose uses it to tell the monster's sprite the
	/// operation ended.
	/// </summary>
	public bool isForOperating() {
		return mode == ItemInfoDialog.Mode.Enchant || mode == ItemInfoDialog.Mode.Upgrade || mode == ItemInfoDialog.Mode.GeneralRepair || 
			mode == ItemInfoDialog.Mode.AdvanceRepair;
	}

	/// <summary>
	/// A favorite gets a red heart image and a non-favorite a gray one; both show() and
	/// doSwitchFavorite call this.
	/// </summary>
	private void updateFavoriteIconColor() {
		GameObject favoriteImageObj = btnFavorite.transform.Find("Image").gameObject;
		if (monster.bFavorite) {
			Utils.setColor(favoriteImageObj, new Color32(255, 68, 68, 255));
		} else {
			Utils.setColor(favoriteImageObj, new Color32(90, 90, 90, 255));
		}
	}
	
	/// <summary>
	/// Opens the first tutorial page. The package button is forced visible so the page can point at
	/// it, even when the customer has chosen nothing.
	/// </summary>
	private void showTutorialPanel() {
		tutorialPanel.SetActive(true);
		
		if (!btnPackage.activeInHierarchy) {
			btnPackage.SetActive(true);
		}

		// Each child's Text holds a string key that is replaced by its localized text. The child's
		// height becomes the text height plus 10.
		foreach (Transform child in tutorialPanel.transform) {
			float originalHeight = child.GetHeight();
			float newTextHeight = 0f;
			float newTextWidth = 0f;
			float targetFontSize = 0f;

			Transform textTrans = child.Find("Text");
			if (textTrans != null) {
				Text textComp = textTrans.GetComponent<Text>();
				if (textComp != null) {
					string origTextVal = textComp.text;
					string newTextVal = Utils.getString(origTextVal);
					textComp.text = newTextVal;

					newTextHeight = Utils.getActualHeight(textTrans.gameObject);
					newTextWidth = Utils.getActualWidth(textTrans.gameObject);
					targetFontSize = textComp.fontSize;
				}
			}

			float newHeight = newTextHeight + 10f;
			child.SetHeight(newHeight);

			// A text no taller than its font size fits on one line, so the background also shrinks
			// to the text width plus 10.
			if (newTextHeight <= targetFontSize) {
				// text is too short, adjust the width of bg
				float offsetW = newTextWidth + 10f;
				child.SetWidth(offsetW);
			}
		}
	}

	/// <summary>
	/// Opens the second page, which Update shows after the first page is clicked away, and gives
	/// the package button back its real visibility.
	/// </summary>
	private void showTutorialPanel2() {
		tutorialPanel2.SetActive(true);
		btnPackage.SetActive(monster.chosenItems.Count > 0);
		
		// Same localization and height fit as the first page, but without the width shrink.
		foreach (Transform child in tutorialPanel2.transform) {
			float originalHeight = child.GetHeight();
			float newTextHeight = 0f;
			
			Transform textTrans = child.Find("Text");
			if (textTrans != null) {
				Text textComp = textTrans.GetComponent<Text>();
				if (textComp != null) {
					string origTextVal = textComp.text;
					string newTextVal = Utils.getString(origTextVal);
					textComp.text = newTextVal;
					
					newTextHeight = Utils.getActualHeight(textTrans.gameObject);
				}
			}
			
			float newHeight = newTextHeight + 10f;
			child.SetHeight(newHeight);
		}
	}

	/// <summary>
	/// Writes the localized caption plus ":" into fieldObjName and places valueObjName 5 units past
	/// the caption's rendered width. A caption at x 10 that is 40 wide puts the value at x 55.
	/// </summary>
	private void initAttrFieldAndValue (GameObject panel, string fieldObjName, string fieldTextName, string valueObjName)
	{
		float marginBetween = 5f;
		
		GameObject fieldObj = panel.transform.Find(fieldObjName).gameObject;
		Utils.changeText (fieldObj, Utils.getString(fieldTextName) + ":");
		// Asian-language captions are reset to unit scale before measuring, so the measured width
		// matches what is drawn.
		if (GameManager.isAsiaLanguage()) {
			fieldObj.transform.localScale = new Vector2(1f, 1f);
		}

		float fieldWidth = Utils.getActualWidth (fieldObj);
		Vector3 valuePos = fieldObj.transform.localPosition;
		valuePos.x = valuePos.x + fieldWidth + marginBetween;
		
		GameObject valueObj = panel.transform.Find(valueObjName).gameObject;
		valueObj.transform.localPosition = valuePos;
	}
	
	/// <summary>
	/// Clears the monster and closes the chosen-items list and item info only when the base hide
	/// succeeds; a false return leaves everything as it was.
	/// </summary>
	public override bool hide(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Unknow, bool bPlaySoundEffect = true)
	{
		if (base.hide(mode, bPlaySoundEffect)) {
			monster = null;
			chosenItemsDlg.hide();
			if (GameScene.instance != null) {
				GameScene.instance.hideItemInfo();
			}
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only customers can toggle favorite; others get a growl and the error sound. The monster list
	/// is refreshed either way while in the game scene, keeping its current visibility.
	/// </summary>
	public void doSwitchFavorite()
	{
		if (monster.bCustomer) {
			monster.bFavorite = !monster.bFavorite;
			updateFavoriteIconColor();
		} else {
			scene.growl("S_GROWL_MONSTER_IS_NOT_CUSTOMER");
			SoundManager.play("error");
		}

		if (scene == GameScene.instance) {
			bool visible = GameScene.instance.monsterListDlg.isVisible();
			GameScene.instance.updateMonsterListDialogDisplay(visible);
		}
	}
	
	/// <summary>
	/// Toggles the chosen-items list. Closing it also closes any item info opened from it, and an
	/// empty list only logs.
	/// </summary>
	public void doShowChosenItems()
	{
		if (GameScene.instance == null) {
			return;
		}
		
		if (chosenItemsDlg.isVisible()) {
			chosenItemsDlg.hide();
			if (GameScene.instance != null) {
				GameScene.instance.hideItemInfo();
			}
		} else if (monster.chosenItems.Count <= 0) {
			log("there is no chosen item.");
		} else {
			chosenItemsDlg.show(string.Empty, monster.chosenItems, ItemInfoDialog.Mode.CustomerPicked);
		}
	}

	/// <summary>
	/// Draws number as up to four star icons, rounding any fraction up to a half star. For 2.5: 2
	/// full, the remainder is above 0, so 3 icons with the last one half, at x -2, 23 and 48. For
	/// 2.1 the result is the same.
	/// </summary>
	private void initAttrStars (string panelObjName, float number) 
	{
		float starSize = 24f;  // for 20x20 icons
		int font_size = (int) (starSize + 6f);

		Transform panelObjTrans = growPanel.transform.Find(panelObjName);

		// remove prior star icons
		Utils.removeAllChildren(panelObjTrans);

		// Above four icons, for example 4.3, which needs 5, the value is written as text ("4.3")
		// followed by one star at x 50 instead.
		int fullStarsNeeded = (int) number;
		bool bNeedHalfStar = false;
		float remainder = number - fullStarsNeeded;
		if (remainder > 0) {
			fullStarsNeeded += 1;
			bNeedHalfStar = true;
		}

		// Icons are anchored top-left and spaced one star width plus 1 apart, 25 units per step.
		if (fullStarsNeeded <= 4) {
			for (int i = 0; i < fullStarsNeeded; i++) {
				string iconImgName = "icon_star";
				if (i == (fullStarsNeeded - 1) && bNeedHalfStar) {
					iconImgName = "icon_star_half";
				}
				
				GameObject iconObj = Utils.createImageGameObject(iconImgName);
				iconObj.name = "star icon";
				
				iconObj.transform.SetParent(panelObjTrans);
				iconObj.transform.localScale = new Vector2(1f, 1f);
				
				RectTransform rt = iconObj.GetComponent<RectTransform>();
				rt.pivot = new Vector2 (0f, 1f);  // set top-left corner as pivot
				rt.sizeDelta = new Vector2(starSize, starSize);
				rt.anchorMin = new Vector2 (0f, 1f);
				rt.anchorMax = new Vector2 (0f, 1f);
				rt.localPosition = new Vector2(-2 + (starSize+1) * i, -4f);
			}
		} else { // display the number instead of stars
			// The text box is 200 wide, which leaves room for the number before the star placed at
			// x 50.
			Color32 numColor = new Color32(255, 224, 16, 255);
			GameObject textObj = Utils.createUITextObject(number.ToString("F1"), numColor, font_size);
			textObj.transform.SetParent(panelObjTrans);
			textObj.transform.localScale = new Vector2(1f, 1f);

			RectTransform rt = textObj.GetComponent<RectTransform>();
			rt.pivot = new Vector2(0f, 1f); // set top-left corner as pivot
			rt.sizeDelta = new Vector2(200f, font_size);
			rt.anchorMin = new Vector2(0f, 1f);
			rt.anchorMax = new Vector2(0f, 1f);
			rt.localPosition = new Vector2(0f, -4f);

			string iconImgName = "icon_star";
			GameObject iconObj = Utils.createImageGameObject(iconImgName);
			iconObj.name = "star icon";
			iconObj.transform.SetParent(panelObjTrans);
			iconObj.transform.localScale = new Vector2(1f, 1f);

			rt = iconObj.GetComponent<RectTransform>();
			rt.pivot = new Vector2 (0f, 1f);  // set top-left corner as pivot
			rt.sizeDelta = new Vector2(starSize, starSize);
			rt.anchorMin = new Vector2 (0f, 1f);
			rt.anchorMax = new Vector2 (0f, 1f);
			rt.localPosition = new Vector2(50, -4f);
		}
	}
	
	/// <summary>
	/// The grow panel was filled by show(); these handlers only toggle it.
	/// </summary>
	public void doViewGrowRate()
	{
		growPanel.SetActive(true);
	}
	
	public void doHideGrowRate()
	{
		growPanel.SetActive(false);
	}
	
	public void doHideExpPanel()
	{
		expPanel.SetActive(false);
	}

	/// <summary>
	/// Toggles the experience panel. Opening it fills the bar with progress through the current
	/// level.
	/// </summary>
	public void doViewExp()
	{
		if (expPanel.activeInHierarchy) {
			expPanel.SetActive(false);
			return;
		}

		int expVal = monster.exp;
		Utils.changeText(this.expVal, expVal.ToString());
		
		// The ratio is (exp - req(level)) / (req(level+1) - req(level)). With 100 and 300 as
		// bounds and exp 150, it is 0.25, so a 200-wide bar fills 50.
		int lowerBound = Monster.calculateReqExp (monster.level);
		int upperBound = Monster.calculateReqExp (monster.level+1);
		float ratio = (float) (expVal - lowerBound) / (upperBound - lowerBound);
		
		Vector2 size = expBar.GetSize();
		size.x *= ratio;
		Transform valueBarTrans = expBar.transform.Find("Value Bar");
		valueBarTrans.SetSize(size);
		
		expPanel.SetActive(true);
	}

	/// <summary>
	/// Toggles a popup showing the physical resistance derived from actual AC. Opening it starts a
	/// 3-second auto-hide; closing it early stops that coroutine.
	/// </summary>
	public void doViewPhysicalResist() {
		if (physicalResistPanel.isVisible()) {
			if (autoHideDlgCoroutine != null) {
				StopCoroutine(this.autoHideDlgCoroutine);
				this.autoHideDlgCoroutine = null;
			}
			
			physicalResistPanel.hide();

		} else {
			physicalResistPanel.gameObject.SetActive(true);
			
			int resistRatio = Monster.calculatePhysicalResist(this.monster.getActualAC());
			
			GameObject descObj = physicalResistPanel.transform.Find("Text").gameObject;
			string desc = Utils.getString("S_PHYSICAL_RESIST") + ": " + getPercentageValueStr(resistRatio);
			Utils.changeText(descObj, desc);
			float descWidth = Utils.getActualWidth(descObj);
			float panelWidth = physicalResistPanel.GetWidth();
			// The panel is sized to the measured text width plus a 20-unit margin.
			physicalResistPanel.SetWidth(descWidth + 20); // assign fixed gap
			
			physicalResistPanel.show(MyDialog.AnimationMode.Slide);
			
			this.autoHideDlgCoroutine = hidePhysicalResist(3f); // 3 secs
			StartCoroutine(autoHideDlgCoroutine);
		}
	}

	/// <summary>
	/// Closes the physical-resist popup after delay seconds; doViewPhysicalResist starts it.
	/// </summary>
	public IEnumerator hidePhysicalResist (float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		physicalResistPanel.hide();
	}

	/// <summary>
	/// The popup title is "[Active]" in blue or "[Passive]" in orange, localized. It opens at the
	/// skill value's position with the skill description.
	/// </summary>
	public void doViewSkillInfo ()
	{
		if (this.monster.skill != null) {
			string desc = monster.skill.getDesc();
			string title = null;
			Color titleColor = MyColor.transparent;

			if (monster.skill.isActive()) {
				title = "[" + Utils.getString ("S_SKILL_ACTIVE") + "]";
				titleColor = new Color32(13, 76, 150, 255);
			} else {
				title = "[" + Utils.getString ("S_SKILL_PASSIVE") + "]";
				titleColor = new Color32(184, 88, 26, 255);
			}
			
			Vector3 localPos = skillValue.transform.localPosition;
			this.showPopupInfo (localPos, title, titleColor, desc, MyColor.textColorDark);
		} else {
			logWarning("there is no skill existed.");
		}
	}

	/// <summary>
	/// The talent popup has no title, so showPopupInfo uses its tighter, title-free layout.
	/// </summary>
	public void doViewTalentInfo ()
	{
		if (this.monster.talent != null) {
			string desc = monster.talent.getDesc();
			Vector3 localPos = talentValue.transform.localPosition;
			this.showPopupInfo (localPos, null, MyColor.transparent, desc, MyColor.textColorDark);
		} else {
			logWarning("there is no talent existed.");
		}
	}

	/// <summary>
	/// Toggles the shared popup. Opening it fills the title and description, sizes the panel to the
	/// text, places it 40 below pos and starts a 7-second auto-hide.
	/// </summary>
	public void showPopupInfo (Vector2 pos, string title, Color titleColor, string desc, Color descColor)
	{
		if (popupInfoPanel.isVisible()) {
			if (autoHideDlgCoroutine != null) {
				StopCoroutine(this.autoHideDlgCoroutine);
				this.autoHideDlgCoroutine = null;
			}
			
			popupInfoPanel.hide ();
			
		} else {

			popupInfoPanel.gameObject.SetActive (true);

			GameObject titleObj = popupInfoPanel.transform.Find("Title").gameObject;
			// A null or empty title hides the title object entirely.
			if (string.IsNullOrEmpty(title)) {
				titleObj.SetActive(false);
			} else {
				titleObj.SetActive(true);
				Utils.changeText(titleObj, title);
				Utils.setColor(titleObj, titleColor);
			}
		
			GameObject descObj = popupInfoPanel.transform.Find("Description").gameObject;
			Utils.changeText(descObj, desc);
			float descHeight = Utils.getActualHeight(descObj);

			RectTransform rt = descObj.GetComponent<RectTransform>();
			// Without a title the description's top inset drops from 40 to 8 and the height loses
			// 30. A 100-high text gives a panel 145 high with a title and 115 without.
			if (string.IsNullOrEmpty(title)) {
				Utils.setRTLeftRightBottomTop(descObj, 10f, 10f, 5, 8f);
				descHeight -= 30;
			} else {
				Utils.setRTLeftRightBottomTop(descObj, 10f, 10f, 5, 40f);
			}
		
			popupInfoPanel.SetHeight(descHeight + 45f);
			popupInfoPanel.transform.localPosition = new Vector2(pos.x, pos.y - 40);

			popupInfoPanel.show (MyDialog.AnimationMode.Slide);

			this.autoHideDlgCoroutine = hidePopupInfo(AUTO_HIDE_SKILL_DIALOG_DURATION);
			StartCoroutine(autoHideDlgCoroutine);
		}
	}

	/// <summary>
	/// Closes the info popup after delay seconds; showPopupInfo starts it with
	/// AUTO_HIDE_SKILL_DIALOG_DURATION.
	/// </summary>
	public IEnumerator hidePopupInfo(float delay = 0f) {
		yield return new WaitForSeconds(delay);
		popupInfoPanel.hide();
	}

	/// <summary>
	/// Sets the description label and its container to the text's rendered height minus its local
	/// y. A 300-high text at y -20 gives 320. It only logs if either reference is unset.
	/// </summary>
	protected override void adjustContentHeight ()
	{
		if (this.descVal != null && this.descContent != null) {
			RectTransform rt = null;
			float oriel_height = 0f;
			float newHeight = 0f;

			oriel_height = Utils.getActualHeight(this.descVal) - this.descVal.transform.localPosition.y;

			rt = descVal.GetComponent<RectTransform>();
			newHeight = oriel_height;
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, newHeight);
			
			rt = descContent.GetComponent<RectTransform>();
			newHeight = oriel_height;
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, newHeight);
		} else {
			Utils.log ("some variables are missing");
		}
	}

	/// <summary>
	/// Lets a UI button reopen the first tutorial page.
	/// </summary>
	public void doShowTutorialPanel() {
		this.showTutorialPanel();
	}

	/// <summary>
	/// These open sub-dialogs through the owning scene, so they do nothing when no scene was given
	/// to show().
	/// </summary>
	public void doShowExtraInfoDialog() {

		if (this.scene != null) {
			this.scene.showMonsterExtraInfoDlg(this.monster);
		}
	}
	
	public void doShowEquipmentsDialog() {
		if (this.scene != null) {
			this.scene.showMonsterEquipmentDlg(this.monster, this.mode);
		}
	}
	
	public void doShowLearnedMagicsDialog() {
		if (this.scene != null) {
			this.scene.showMonsterMagicDlg(this.monster);
		}
	}

	/// <summary>
	/// Asks for confirmation; on yes, removes the customer from GameData, refreshes the monster
	/// list and removes the sprite in the game scene. A failed removal only logs a warning.
	/// </summary>
	public void doKick ()
	{
		scene.confirm("S_CONFIRM_KICK_CUSTOMER", delegate() {
			if (GameData.instance.removeCustomer(monster)) {
				if (scene == GameScene.instance) {
					bool visible = GameScene.instance.monsterListDlg.isVisible();
					GameScene.instance.updateMonsterListDialogDisplay(visible);
				}
				
				if (scene == GameScene.instance) {
					GameScene.instance.kickMonster(monster);
				}
				
				// hide() clears monster, so every use of monster above has to happen before it.
				SoundManager.play("discard_item");
				
				// must close itemInfoDialog at last !!
				this.hide();
			} else {
				Utils.logWarning("something is wrong! cannot move the customer: " + monster.getName());
			}

			return;
		}, null, null, null, null);
	}

	/// <summary>
	/// Only a customer monster in the game scene can be renamed; anything else gets a growl and the
	/// error sound.
	/// </summary>
	public void doRename ()
	{
		if (GameScene.instance != null && monster != null) {
			if (monster.isMonster() && monster.bCustomer) {
				string currName = lblName.GetComponent<Text>().text;
				
				lblName.SetActive(false);
				inputerName.SetActive(true);
				EventSystem.current.SetSelectedGameObject(inputerName);
				
				btnDoneRename.SetActive(true);
				// The close button is hidden while editing, so the edit has to end through the
				// done button, which calls doFinishRename.
				btnClose.SetActive(false);
				
				InputField inputField = inputerName.GetComponent<InputField>();
				inputField.text = currName;
			} else {
				Singleton<GameManager>.Instance.getCurrScene().growl("S_GROWL_RENAME_MONSTER_DISABLED");
				SoundManager.playError();
			}
		}
	}

	/// <summary>
	/// Saves the trimmed input as the display name and restores the label view through
	/// showDisplayName. The input is cleared for the next rename.
	/// </summary>
	public void doFinishRename ()
	{
		InputField inputField = inputerName.GetComponent<InputField>();
		string newName = inputField.text.Trim();

		// Blank or whitespace-only input stores null as displayName rather than an empty name.
		bool nameIsEmpty = string.IsNullOrEmpty(newName);
		if (nameIsEmpty) {
			newName = null;
		}

		monster.displayName = newName;
		showDisplayName();
		
		inputField.text = string.Empty;

		// An open monster list gets the new name at once.
		if (GameScene.instance.monsterListDlg.isVisible()) {
			GameScene.instance.monsterListDlg.updateMonsterBlockName(monster);
		}
	}

	/// <summary>
	/// Shows getName() in the label and resets the widgets to normal mode: input and done button
	/// hidden, close button shown.
	/// </summary>
	private void showDisplayName() {
		string nameStr = monster.getName();
		Utils.changeText(lblName, nameStr);

		lblName.SetActive(true);
		inputerName.SetActive(false);
		
		btnDoneRename.SetActive(false);
		btnClose.SetActive(true);
	}

	/// <summary>
	/// Lets other code remove the kick option while the dialog is open.
	/// </summary>
	public void hideKickButton ()
	{
		this.btnKick.SetActive(false);
	}

	/// <summary>
	/// In an equipment-operation mode, the monster's sprite is told the action ended (false) before
	/// the dialog closes. A missing sprite only logs.
	/// </summary>
	public override void doClose ()
	{
		if (GameScene.instance != null && isForOperating()) {
			MonsterSprite monsterSprite = GameScene.instance.findMonsterSpriteByData(this.monster);
			if (monsterSprite != null) {
				monsterSprite.notifyEquipmentActionDone(false);
			} else {
				this.logWarning("cannot find related monster sprite object!");
			}
		}
		
		base.doClose();
	}

	private void testing() {
	}
}
