/*
 * Shows a modal panel describing one item (weapon, armor or potion) and offers actions that depend
 * on the mode it was opened in. show fills the picture, stars, level, name, durability and the
 * stat panel for the item's kind. It then builds one multi-line description string and picks which
 * action buttons to show. Last, it stacks cloned price rows under the text and sizes the scroll
 * content to fit. The item, mode and scene stored by show are shared state for every do* button
 * callback and confirm callback that runs later. Those callbacks check money, level, materials or
 * tutorial state before handing the item to the scene or the player.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemInfoDialog : MyDialog {
	/// <summary>
	/// Mode names the context the dialog was opened from. show uses it to choose the visible
	/// buttons, which price rows to add, and whether the craft cost or the rack selling factor is
	/// used.
	/// </summary>
	public enum Mode : int {
	    Unknown                     = 0,
	    ViewFromList                = 1,
	    Craft                       = 2,
	    Depository                  = 3,
	    Rack                        = 4,
	    Enchant                     = 5,
	    GeneralRepair              = 6,
	    AdvanceRepair               = 7,
	    Upgrade                     = 8,
	    CustomerPicked              = 9,
	    Decompose                   = 10,
	    PickForRecommend            = 11,
	    PickForTransformTarget      = 12,
	    PickForTransformAdditive    = 13,
	};

	
	// variables for UI components
	public GameObject picture;
	/// <summary>
	/// Inspector-assigned UI references. Several button fields are null-checked before use, so a
	/// dialog prefab may leave some of them unassigned.
	/// </summary>
	public GameObject lblLevel;
	public GameObject lblName;
	public GameObject inputerName;
	public GameObject btnDoneRename;
	public GameObject iconDurability;
	public GameObject lblDurability;
	public GameObject attackAttrPanel;
	public GameObject damage;
	public GameObject accuracy;
	public GameObject fireDmg;
	public GameObject iceDmg;
	public GameObject lightningDmg;
	public GameObject poisonDmg;
	public GameObject defendAttrPanel;
	public GameObject ac;
	public GameObject dodge;
	public GameObject fireResist;
	public GameObject iceResist;
	public GameObject lightningResist;
	public GameObject poisonResist;
	public GameObject descPanel;
	public GameObject descContent;
	public GameObject descVal;
	public GameObject extraFactorStr;
	public GameObject pricePanel;
	public GameObject btnEnchant;
	public GameObject btnRepair;
	public GameObject btnAdvanceRepair;
	public GameObject btnUpgrade;
	public GameObject btnChoose;
	public GameObject btnPutStash;
	public GameObject btnPutRack;
	public GameObject btnTrashcan;
	public GameObject btnInfo;
	
	/// <summary>
	/// Set by show and read by every callback afterwards; null until the first successful show.
	/// </summary>
	protected Item item = null;
	protected Mode mode = Mode.Unknown;
	/// <summary>
	/// Cloned price rows made by createPricePanel; show destroys and clears them before building
	/// new ones, so rows never pile up across repeated shows.
	/// </summary>
	protected List<GameObject> pricePanelList = new List<GameObject>();

	// Use this for initialization
	protected override void Awake () {
		base.Awake ();
		
		// pricePanel is only a template for Instantiate in createPricePanel, so the original stays
		// hidden and only its clones are shown.
		pricePanel.SetActive(false);
	}
	
    /// <summary>
    /// Returns false without touching the stored item, mode or scene when the item is null or the
    /// base dialog refuses to open. On success it rebuilds every label, button and price row from
    /// scratch.
    /// </summary>
    public virtual bool show(MyScene aScene, Item it, Mode aMode) {
		if (it == null) {
			Utils.logWarning ("!!!!!!! there is no item object!");
			return false;
		}
		
		if (!base.show(AnimationMode.Slide, true)) {
			return false;
		}
		
		mode = aMode;
		this.item = it;
		this.scene = aScene;
		
		string spriteName = item.getSpriteFilename();
		Sprite spr = Utils.getSpriteFromSheet(spriteName, "items_atlas");
		Utils.changeImage(picture, spr);
		// Must run after the item is stored, because showStars reads the item's consumed attribute
		// capacity.
		showStars(picture);
		
		string lvStr = "L" + item.level.ToString();
		Utils.changeText(lblLevel, lvStr);

		showDisplayName();
		
		if (lblDurability != null) {
    		// Durability is shown in tenths, rounded up: durability 95 with max 100 gives "10 /
    		// 10", and 91 also shows 10.
    		int durPoint = Mathf.CeilToInt(item.durability / 10.0f);
    		int maxDurPoint = Mathf.CeilToInt(item.maxDurability / 10.0f);
    		Utils.changeText(lblDurability, durPoint + " / " + maxDurPoint);
    		lblDurability.SetActive(true);
		}
		
		// Hidden by default; a kind branch below shows it again only when the item has a positive
		// extraFactor.
		extraFactorStr.SetActive (false);

		// Built line by line, each ending in "\n". The final newline is cut off before display,
		// and the length is used later to decide whether the text takes up any height.
		string descVal_displayString = string.Empty;
		if (item.isWeapon) {
            if (btnInfo != null) {
                btnInfo.SetActive(true);
            }
            
			attackAttrPanel.SetActive(true);
			defendAttrPanel.SetActive(false);
			
			Weapon weapon = (Weapon)item;
			
            string str = null;
            // Prototype staffs show a damage of "0" instead of their min/max range.
            if (weapon.isStaff && weapon.bPrototype) {  // prototype staff
                Utils.changeText(damage, "0");
            } else {
    			str = weapon.dmgMin.ToString() + " ~ " + weapon.dmgMax.ToString();
    			Utils.changeText(damage, str);
            }
						
			// r_* values are stored in tenths of a percent, so r_accuracy 125 shows as "12.5%".
			str = getPercentageValueStr(weapon.r_accuracy, 1);
			Utils.changeText (accuracy, str);
			
			if (weapon.isStaff && weapon.bPrototype) {  // prototype staff
                // Prototype staffs put this same dmgMin-based string in all four elemental damage
                // labels.
                string minDmgStr = "0|" + weapon.dmgMin;
    			Utils.changeText (fireDmg, minDmgStr);
    			Utils.changeText (iceDmg, minDmgStr);
    			Utils.changeText (lightningDmg, minDmgStr);
    			Utils.changeText (poisonDmg, minDmgStr);
			}
			else {
    			Utils.changeText (fireDmg, weapon.fireDmg.ToString());
    			Utils.changeText (iceDmg, weapon.iceDmg.ToString());
    			Utils.changeText (lightningDmg, weapon.lightningDmg.ToString());
    			Utils.changeText (poisonDmg, weapon.poisonDmg.ToString());
			}
				
			if (!item.bPrototype) {
				// Quality is the sum of both factors as a percentage: mainAttrFactor 0.8 plus
				// extraFactor 0.15 gives "95%", and the bonus label below reads "(+15%)".
				float quality = (weapon.mainAttrFactor + weapon.extraFactor) * 100;
				descVal_displayString += Utils.getString ("S_QUALITY") + ": " + Mathf.RoundToInt (quality).ToString ("F0") + "%\n";
				// Writing the quality line alone before measuring it is what lets extraFactorStr
				// be placed 10 units right of the end of that first line.
				Utils.changeText (descVal, descVal_displayString);
				
				if (weapon.extraFactor > 0) {
					extraFactorStr.SetActive (true);
					
                    float width = Utils.getActualWidth(descVal);
					Vector3 pos = descVal.transform.localPosition;
					pos.x += (width + 10);
					extraFactorStr.transform.localPosition = pos;
					
                    Utils.changeText(extraFactorStr, "(+" + (weapon.extraFactor * 100).ToString("F0") + "%)");
				}
				else {
					extraFactorStr.SetActive (false);
				}
			}

			// Stat lines are added only when positive, so zero-valued stats produce no line at
			// all; attack speed is the one line weapons always get.
			descVal_displayString += Utils.getString("S_ATTACK_SPEED") + ": " + getPercentageValueStr(weapon.r_attackSpeed, 1) + "\n";
			if (weapon.attackRange > 0) {
    			descVal_displayString += Utils.getString("S_ATTACK_RANGE") + ": " + weapon.attackRange + "\n";
			}
			if (weapon.type == Weapon.Type.Spear) {
				// Spears get a multi-attack line, with 2 passed as the format argument to the
				// localized string.
				descVal_displayString += Utils.getString("S_MULTI_ATTACK", 2) + "\n";
			}
			if (weapon.r_criticalChance > 0) {
    			descVal_displayString += Utils.getString("S_ATTR_CRITICAL_HIT_CHANCE") + ": " + getPercentageValueStr(weapon.r_criticalChance, 1) + "\n";
			}
			if (weapon.r_stunChance > 0) {
    			descVal_displayString += Utils.getString("S_ATTR_STUN_CHANCE") + ": " + getPercentageValueStr(weapon.r_stunChance, 1) + "\n";
			}
			if (weapon.r_extraExp > 0) {
    			descVal_displayString += Utils.getString("S_ATTR_EXTRA_EXP") + ": " + getPercentageValueStr(weapon.r_extraExp, 1) + "\n";
			}
            // Base stats (hp, mp, con, str, dex, int) come before the extra attribute list;
            // potions add their base stats earlier, right after effect time.
            descVal_displayString = appendBaseAttrDesc(descVal_displayString);
			descVal_displayString = appendAdditionalAttrDesc(descVal_displayString);
			
			// Removes the trailing "\n" from the last line. A string of length 1 or less is left
			// as it is.
			if (descVal_displayString.Length > 1) {
				descVal_displayString = descVal_displayString.Substring(0, descVal_displayString.Length - 1);
			}
			Utils.changeText (descVal, descVal_displayString);
		}
		else if (item.isArmor) {
            if (btnInfo != null) {
                btnInfo.SetActive(true);
            }
						
			attackAttrPanel.SetActive(false);
			defendAttrPanel.SetActive(true);
			
			Armor armor = (Armor)item;
			
			// Armor resists use 0 decimals and dodge uses 1, so a resist of 155 (tenths) shows as
			// "16%".
			Utils.changeText (ac, armor.ac.ToString());
			Utils.changeText (dodge, getPercentageValueStr(armor.r_dodgeChance, 1));
			Utils.changeText (fireResist, getPercentageValueStr(armor.r_fireResist, 0));
			Utils.changeText (iceResist, getPercentageValueStr(armor.r_iceResist, 0));
			Utils.changeText (lightningResist, getPercentageValueStr(armor.r_lightningResist, 0));
			Utils.changeText (poisonResist, getPercentageValueStr(armor.r_poisonResist, 0));
				
			if (!item.bPrototype) {
				float quality = (armor.mainAttrFactor + armor.extraFactor) * 100;
				descVal_displayString += Utils.getString ("S_QUALITY") + ": " + Mathf.RoundToInt (quality).ToString ("F0") + "%\n";

				Utils.changeText (descVal, descVal_displayString);
				
				if (armor.extraFactor > 0) {
					extraFactorStr.SetActive (true);
					
                    float width = Utils.getActualWidth(descVal);
					Vector3 pos = descVal.transform.localPosition;
					pos.x += (width + 10);
					extraFactorStr.transform.localPosition = pos;
					
                    Utils.changeText(extraFactorStr, "(+" + (armor.extraFactor * 100).ToString("F0") + "%)");
				}
				else {
					extraFactorStr.SetActive (false);
				}
			}

			if (armor.r_moveSpeed > 0) {
				// Move speed is the only line given the localized "extra" prefix.
				descVal_displayString += getExtraPrefix() + Utils.getString("S_ATTR_MOVE_SPEED") + ": " + getPercentageValueStr(armor.r_moveSpeed, 1) + "\n";
			}
			if (armor.r_extraExp > 0) {
    			descVal_displayString += Utils.getString("S_ATTR_EXTRA_EXP") + ": " + getPercentageValueStr(armor.r_extraExp, 1) + "\n";
			}
			if (armor.regenHp > 0) {
				descVal_displayString += Utils.getString("S_ATTR_REGEN_HP") + ": " + armor.regenHp + "\n";
			}
			if (armor.regenMp > 0) {
				descVal_displayString += Utils.getString("S_ATTR_REGEN_MP") + ": " + armor.regenMp + "\n";
			}
            descVal_displayString = appendBaseAttrDesc(descVal_displayString);
			descVal_displayString = appendAdditionalAttrDesc(descVal_displayString);

			if (descVal_displayString.Length > 1) {
				descVal_displayString = descVal_displayString.Substring(0, descVal_displayString.Length - 1);
			}
			Utils.changeText (descVal, descVal_displayString);
		}
		else if (item.isPotion) {
            // Potions have no attribute detail view, so the info button is hidden here, while
            // weapons and armor show it.
            if (btnInfo != null) {
                btnInfo.SetActive(false);
            }
						
			// Both stat panels are hidden for potions. adjustContentHeight reads this to choose
			// the shorter layout offsets.
			attackAttrPanel.SetActive(false);
			defendAttrPanel.SetActive(false);
			
			
			Potion pt = (Potion)item;
				
			if (!item.bPrototype) {
				float quality = (pt.mainAttrFactor + pt.extraFactor) * 100;
				descVal_displayString += Utils.getString ("S_QUALITY") + ": " + Mathf.RoundToInt (quality).ToString ("F0") + "%\n";

				Utils.changeText (descVal, descVal_displayString);
				
				if (pt.extraFactor > 0) {
					extraFactorStr.SetActive (true);
					
					float width = Utils.getActualWidth(descVal);
					Vector3 pos = descVal.transform.localPosition;
					pos.x += (width + 10);
					extraFactorStr.transform.localPosition = pos;
					
					Utils.changeText (extraFactorStr, "(+" + (pt.extraFactor * 100).ToString ("F0") + "%)");
				}
				else {
					extraFactorStr.SetActive (false);
				}
			}
			
			if (pt.effectTime > 0) {
				// The seconds value is passed as the format argument of the localized seconds
				// string.
				descVal_displayString += Utils.getString ("S_EFFECT_TIME") + ": " + Utils.getString("S_SECONDS", pt.effectTime) + "\n";
			}
            descVal_displayString = appendBaseAttrDesc(descVal_displayString);
			if (pt.dmg > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_DMG") + ": " + pt.dmg + "\n";
			}
			if (pt.r_accuracy > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_ACCURACY") + ": " + getPercentageValueStr(pt.r_accuracy, 1) + "\n";
			}
			if (pt.r_criticalChance > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_CRITICAL_HIT") + ": " + getPercentageValueStr(pt.r_criticalChance, 1) + "\n";
			}
			if (pt.ac > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_AC") + ": " + pt.ac + "\n";
			}
			if (pt.r_dodgeChance > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_DODGE") + ": " + getPercentageValueStr(pt.r_dodgeChance, 1) + "\n";
			}
			if (pt.r_fireResist > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_FIRE_RESIST") + ": " + getPercentageValueStr(pt.r_fireResist, 1) + "\n";
			}
			if (pt.r_iceResist > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_ICE_RESIST") + ": " + getPercentageValueStr(pt.r_iceResist, 1) + "\n";
			}
			if (pt.r_lightningResist > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_LIGHTNING_RESIST") + ": " + getPercentageValueStr(pt.r_lightningResist, 1) + "\n";
			}
			if (pt.r_poisonResist > 0) {
				descVal_displayString +=  Utils.getString ("S_INCR_POISON_RESIST") + ": " + getPercentageValueStr(pt.r_poisonResist, 1) + "\n";
			}
			if (pt.bResurrect) {
				descVal_displayString +=  Utils.getString ("S_POTION_RESURRECT_DESC") + "\n";
			}
			if (pt.bTransform) {
				descVal_displayString +=  Utils.getString ("S_POTION_TRANSFORM_DESC") + "\n";
			}
			if (pt.bGiant) {
				descVal_displayString +=  Utils.getString ("S_POTION_GIANT_DESC") + "\n";
			}
			if (pt.regenHp > 0) {
				descVal_displayString += Utils.getString("S_ATTR_REGEN_HP") + ": " + pt.regenHp + "\n";
			}
			if (pt.regenMp > 0) {
				descVal_displayString += Utils.getString("S_ATTR_REGEN_MP") + ": " + pt.regenMp + "\n";
			}

			if (descVal_displayString.Length > 1) {
				descVal_displayString = descVal_displayString.Substring(0, descVal_displayString.Length - 1);
			}
			Utils.changeText (descVal, descVal_displayString);
		}
				
		// descY is the running vertical offset used to stack price rows under the description. It
		// stays 0 when the description is empty, so the rows start at the top.
		float descY = 0;
		if (descVal_displayString.Length > 1) {
			descY = Utils.getActualHeight(descVal) - descVal.transform.localPosition.y;
		}
		
		
        // Every action button is hidden first, so none stays visible from an earlier show with a
        // different mode.
        if (btnTrashcan != null) {
            btnTrashcan.SetActive(false);
        }
        if (btnEnchant != null) {
            btnEnchant.SetActive(false);
        }
		if (btnRepair != null) {
	        btnRepair.SetActive(false);
        }
        if (btnAdvanceRepair != null) {
	        btnAdvanceRepair.SetActive(false);
        }
 		if (btnUpgrade != null) {
	        btnUpgrade.SetActive(false);
        }
        if (btnChoose != null) {
            btnChoose.SetActive(false);
        }
        if (btnPutStash != null) {
            btnPutStash.SetActive(false);
        }
        if (btnPutRack != null) {
            btnPutRack.SetActive(false);
        }
		
		// Action buttons only appear in GameScene and never for prototype items; other scenes get
		// a dialog for viewing only.
		if (scene == GameScene.instance && !item.bPrototype) {
    		if (mode == Mode.Depository) {
                btnPutRack.SetActive(true);
                btnTrashcan.SetActive(true);
    		}
    		else if (mode == Mode.Rack) {
        		// In rack mode, "put in stash" is offered only when the item is actually on a
        		// rack; discard is always offered there.
        		if (item.rack != null) {
                    btnPutStash.SetActive(true);
        		}
                btnTrashcan.SetActive(true);
    		}
    		else if (mode == Mode.Enchant || mode == Mode.GeneralRepair|| mode == Mode.AdvanceRepair || mode == Mode.Upgrade) {
    			// Service buttons need an owning monster and a weapon or armor item. Potions and
    			// unowned items get no service button.
    			if (item.owner != null) {
        			if (item.isWeapon || item.isArmor) {
                        GameObject serviceBtn = null;
                        bool full = false;

                        if (mode == Mode.Enchant) {
                            serviceBtn = btnEnchant;
                            int capacity = item.getAttrConsumedCapacity();
                            if (capacity >= 10) {
                                full = true;
                            }
                        }
                        else if (mode == Mode.GeneralRepair) {
                            serviceBtn = btnRepair;
                            if (item.durability >= item.maxDurability) {
		                        full = true;
		                    }
                        }
                        else if (mode == Mode.Upgrade) {
                            serviceBtn = btnUpgrade;
                            if (item.level >= 10) {
                                full = true;
                            }
                        }
                        else if (mode == Mode.AdvanceRepair) {
                            // Advance repair shows both the normal repair button and the advance
                            // repair button.
                            serviceBtn = btnRepair;
                            btnAdvanceRepair.SetActive(true);
                        }

                        if (serviceBtn != null) {
                            serviceBtn.SetActive(true);
                        }
        			}
    			}
    		}
            else if (mode == Mode.PickForRecommend || mode == Mode.PickForTransformTarget || mode == Mode.PickForTransformAdditive) {
                btnChoose.SetActive(true);
            }
		}
		
		
		foreach (GameObject go in pricePanelList) {
			Destroy(go);
		}
		pricePanelList.Clear();
		
		// Craft mode shows the base price under the craft-cost label. Other modes show the actual
		// price, and only rack mode passes a selling factor that may add a "(+N%)" tag.
		int actualPrice = mode == Mode.Craft ? item.price : item.getAcutalPrice();
		float factor = mode == Mode.Rack ? item.getSellingFactor() : 1.0f;
		string fieldKey = mode == Mode.Craft ? "S_CRAFT_COST" : "S_PRICE";
		float height = createPricePanel(descY, fieldKey, actualPrice, factor);
		descY += height;
		
		// Service modes add cost rows under the price row, each one placed below the previous by
		// adding its returned height to descY. Their factor is 0, so these rows never show a
		// factor tag.
		if (mode == Mode.AdvanceRepair) {
            // incrment max durability cost
            actualPrice = item.getAdvanceRepairCost(false);
            height = createPricePanel(descY, "S_INCR_MAX_DUR_COST", actualPrice, 0.0f);
            descY += height; 

            // repair cost
            actualPrice = item.getRepairCost();
            height = createPricePanel(descY, "S_REPAIR_COST", actualPrice, 0.0f);
            descY += height; 
		}
		else if (mode == Mode.GeneralRepair) {
            // repair cost
            actualPrice = item.getRepairCost();
            height = createPricePanel(descY, "S_REPAIR_COST", actualPrice, 0.0f);
            descY += height; 		    
		}
		else if (mode == Mode.Enchant) {
            // enchant cost
            actualPrice = item.getEnchantCost(ItemAttr.Type.Unknown);
            height = createPricePanel(descY, "S_ENCHANT_COST", actualPrice, 0.0f);
            descY += height; 
		}
		else if (mode == Mode.Upgrade) {
            // upgrade cost
            actualPrice = item.getUpgradeCost();
            height = createPricePanel(descY, "S_UPGRADE_COST", actualPrice, 0.0f);
            descY += height; 		    
		}

        // Uses the full stacked height (text plus price rows) as the content height.
        adjustContentHeight(descY);
		// Puts the description content back at its start position on every show.
		descContent.transform.localPosition = new Vector2(3, 0);
		
		return true;
	}


	/// <summary>
	/// Stops any running shine effect on the picture before the base hide, so the picture does not
	/// keep a shine material after the dialog closes.
	/// </summary>
	public override bool hide (AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true) {
		stopShineItemPicture ();
		
		return base.hide(mode, bPlaySoundEffect);
	}
	
	
    /// <summary>
    /// Appends one line per positive base stat of the stored item and returns the extended string;
    /// it returns the input unchanged when item is null.
    /// </summary>
    private string appendBaseAttrDesc(string descStr)
    {
        if (item != null)
        {
            if (item.hp > 0)
            {
                // Potions restore hp/mp while equipment raises them, so the label key depends on
                // the item kind.
                string typeStr = item.isPotion ? "S_RESTORE_HP" : "S_INCR_HP";
                descStr += Utils.getString(typeStr) + ": " + item.hp + "\n";
            }
            if (item.mp > 0)
            {
                string typeStr = item.isPotion ? "S_RESTORE_MP" : "S_INCR_MP";
                descStr += Utils.getString(typeStr) + ": " + item.mp + "\n";
            }
            if (item.con > 0)
            {
                descStr += Utils.getString("S_INCR_CON") + ": " + item.con + "\n";
            }
            if (item.str > 0)
            {
                descStr += Utils.getString("S_INCR_STR") + ": " + item.str + "\n";
            }
            if (item.dex > 0)
            {
                descStr += Utils.getString("S_INCR_DEX") + ": " + item.dex + "\n";
            }
            if (item.inte > 0)
            {
                descStr += Utils.getString("S_INCR_INT") + ": " + item.inte + "\n";
            }
        }
        return descStr;
    }
    
    /// <summary>
    /// Appends one line per entry from the item's overall attribute dictionary, skipping types that
    /// ItemAttr.isAbleToAdjustItem reports as true. Percentage types use the tenths format. Types
    /// flagged as having no value show only their name.
    /// </summary>
    private string appendAdditionalAttrDesc(string descStr)
    {
        if (item != null)
        {
			var dic = item.getOverallAttrValueDic();
			foreach (var entry in dic) {
                ItemAttr.Type type = entry.Key;
                int value = entry.Value;
                
                if (!ItemAttr.isAbleToAdjustItem(type)) {
                    string valueStr = value.ToString();
                    if (ItemAttr.isValuePercentage(type)) {
                        valueStr = getPercentageValueStr(value, 1);
                    }
                    
                    descStr += ItemAttr.getName(type);
                    if (!ItemAttr.isNoValue(type)) {
                        descStr += ": " + valueStr;
                    }
                    descStr += "\n";
                }
			}
        }
		return descStr;
    }
		
	/// <summary>
	/// Converts a tenths-of-a-percent integer into text with the given number of decimals: val 125
	/// with precise 1 gives "12.5%", and with precise 0 gives "13%".
	/// </summary>
	private string getPercentageValueStr(int val, int precise = 1) {
		string str = "F" + precise;
		float p = (float)(val) / 10;
		
		return (p.ToString(str) + "%");
	}
	
	/// <summary>
	/// Returns the localized "extra" word followed by a space, except in Asian languages, where no
	/// separating space is added.
	/// </summary>
	private string getExtraPrefix() {
		string str = Utils.getString("S_EXTRA");
		if (!GameManager.isAsiaLanguage()) {
			str += " ";
		}
		return str;
	}
		
	/// <summary>
	/// Clones the hidden price row template under the same parent and records the clone for later
	/// cleanup. It places the clone at -(offsetY + 2) and returns its height plus 4, which the
	/// caller adds to its offset to stack the next row.
	/// </summary>
	private float createPricePanel(float offsetY, string fieldKey, int value, float factor = 0.0f) {
		GameObject go = (GameObject)Instantiate (pricePanel);
		go.transform.SetParent (pricePanel.transform.parent);
		go.SetActive (true);
		
		pricePanelList.Add (go);
		
        RectTransform rt = go.GetComponent<RectTransform>();
        go.transform.localPosition = new Vector2(0, -(offsetY + 2));
        float height = rt.GetHeight() + 4;
		
        GameObject obj = go.transform.Find("Field").gameObject;
        Utils.changeText(obj.gameObject, Utils.getString(fieldKey) + ":");
        // Field label, icon, value and factor tag are laid out left to right, each placed from the
        // measured width of the one before it (gaps of 10, 5 and 10).
        float width1 = Utils.getActualWidth(obj);
		
        GameObject img = go.transform.Find("Icon").gameObject;
        Vector3 pos = obj.transform.localPosition;
        pos.x += (width1 + 10);
        img.transform.localPosition = pos;
        float width2 = Utils.getBoundarySize(img).x;
				
        obj = go.transform.Find("Value").gameObject;
        Utils.changeText(obj.gameObject, value.ToString());
		pos = img.transform.localPosition;
		pos.x += (width2 + 5);
		obj.transform.localPosition = pos;
		float width3 = Utils.getActualWidth(obj);
				
        obj = go.transform.Find("Factor").gameObject;
        // The factor tag shows only for unowned, non-prototype items in GameScene when factor
        // exceeds 1. A factor of 1.2 shows "(+20%)", while 1.0 or the 0 passed for cost rows hides
        // it.
        if (scene == GameScene.instance && !item.bPrototype && !item.bHasOwner && factor > 1) {
        	obj.SetActive (true);
        	
    		pos = go.transform.Find("Value").localPosition;
    		pos.x += (width3 + 10);
    		obj.transform.localPosition = pos;
    		
            Utils.changeText(obj.gameObject, "(+" + ((factor - 1) * 100).ToString("F0") + "%)");
        } else {
        	obj.SetActive(false);
        }
		
		return height;
	}
	
	/// <summary>
	/// Rebuilds the star row from the consumed attribute capacity, with two units per star.
	/// Capacity 5 gives count 3, and the last of those is a half star; capacity 0 draws no stars.
	/// </summary>
	private void showStars(GameObject gobj) {
		Utils.removeAllChildren (gobj);
		
        int capacity = item.getAttrConsumedCapacity();
        int count = capacity / 2;
        bool halfStar = false;
        if (capacity % 2 == 1) {
            count ++;
            halfStar = true;
        }
		for (int i = 0; i < count; i ++) {
            string sprName = "icon_star";
            if (i == count - 1 && halfStar) {
                sprName = "icon_star_half";
            }
			// Stars go left to right at x = 6, 23, 40, …, a 17-unit step for 16-unit icons. Their
			// tint is fixed, and the old stars were removed above so repeated shows do not add
			// more.
			GameObject starObj = Utils.createImageGameObject (sprName, null);
			starObj.name = "star icon";
			starObj.transform.SetParent (gobj.transform);
			starObj.transform.localScale = new Vector2 (1, 1);
			Utils.setColor(starObj, new Color32(255, 128, 128, 255));
			
			RectTransform rt = starObj.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2 (16, 16);
			rt.pivot = new Vector2 (0, 0.5f);
			rt.anchorMin = new Vector2 (0.0f, 0.5f);
			rt.anchorMax = new Vector2 (0.0f, 0.5f);
			rt.SetLeftTopPosition (new Vector2 (6 + i * 17, -3));
		}
	}
	
	
    /// <summary>
    /// Sets the description text and content heights to descH. It moves the description panel's top
    /// edge to a fixed offset chosen by whether the item is a prototype and whether an attack or
    /// defend panel is active. Nothing changes if any of the three description references is
    /// missing.
    /// </summary>
    protected void adjustContentHeight(float descH) {
    	if (descVal != null && descPanel != null && descContent != null) {
            RectTransform rt = null;
            rt = descVal.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, descH);

            // activeInHierarchy is used, so it matters that show toggled these panels before this
            // call.
            bool isWithStateLine = (attackAttrPanel.activeInHierarchy || defendAttrPanel.activeInHierarchy);
            float maxY = 0;
            if (item.bPrototype) {
            	maxY = isWithStateLine ? (-360 - 60) : (-250 - 60);
            } else {
            	maxY = isWithStateLine ?  -260 : -150;
            }
            rt = descPanel.GetComponent<RectTransform>();
            rt.offsetMax = new Vector2(rt.offsetMax.x, maxY);
            
    		rt = descContent.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, descH);
    	}
		else {
			Utils.log ("some variables are missing");
		}
    }
    
	// message callback for UI components
    public override void doClose () {
        base.doClose ();
    }
	
    
    /// <summary>
    /// Enchanting is blocked during the tutorial. Otherwise it requires a consumed capacity below
    /// 10, and then checks in order that the item is not a potion, that the owner can afford the
    /// cost, and that its prototype is learned. Only when all pass does it open the enchant dialog.
    /// Alerts go through the scene stored by show.
    /// </summary>
    public void doEnchant () {
		GameScene scene = GameScene.instance;
		if (scene != null && scene.bTutorialEnabled) {
			scene.showDisableUIMsg ();
			return;
		}
	
        if (scene != null) {
        	int capacity = item.getAttrConsumedCapacity();
        	if (capacity < 10) {
            	int cost = item.getEnchantCost(ItemAttr.Type.Unknown);
            	bool isMatchLearnedItemCategory = item.isLearnedPrototype();
            	bool isMoneyEnough = (item.owner != null && item.owner.tmpMoney >= cost);

            	if (item.isPotion) {
                	this.scene.alert ("S_ALERT_ITEM_CANNOT_BE_ENCHANTED");
                	SoundManager.playError ();
        		}
        		else if (!isMoneyEnough) {
                	this.scene.alert ("S_ALERT_MONSTER_CANNOT_AFFORD");
                	SoundManager.playError ();
                }
        		else if (!isMatchLearnedItemCategory) {
                	this.scene.alert ("S_ALERT_ITEM_RECIPE_IS_LOCKED");
                	SoundManager.playError ();
        		}
        		else {
    				scene.showEnchantItemDlg(item);
        		}
        	}
        	else {
				this.scene.alert ("S_ALERT_ITEM_CANNOT_BE_ENCHANTED");
				SoundManager.playError ();
			}
        }
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
    }

    /// <summary>
    /// Repair is allowed while whole tens of durability are missing: 95/100 gives 9 &lt; 10, so
    /// repair is allowed, while 100/100 is refused. The owner must afford the repair cost, and the
    /// owner's monster sprite must target a repairer or advance repairer. The item is then handed
    /// to the player as a repairing craft job.
    /// </summary>
    public void doRepair () {
		GameScene scene = GameScene.instance;
		if (scene != null) {
			if (item.durability/10 < item.maxDurability/10) {
				int cost = item.getRepairCost();
				
				if (item.owner != null && item.owner.tmpMoney >= cost)
				{
				    MonsterSprite ms = GameScene.instance.findMonsterSpriteByData(item.owner);
				    if (ms != null) {
                        EquipmentSprite es = ms.getTargetEquipment();
                        if (es != null && (es.dataobj.type == Equipment.Type.Repairer || es.dataobj.type == Equipment.Type.AdvanceRepairer)) {
    	    				Player player = this.scene.getPlayer();
    	    				player.setOperatingEquipment(es);
    	    				player.setCraftingItem(item, Const.CraftingItemType.RepairingItem, ItemAttr.Type.Unknown);
    						GameScene.instance.hideMonsterInfo();
                        }
                        else {
                            logWarning("wrong target equipment!");
                        }
				    }
				    else {
				    	logWarning("cannot find monster sprite!");
				    }
				}
				else {
					this.scene.alert ("S_ALERT_MONSTER_CANNOT_AFFORD");
					SoundManager.playError ();
				}
			}
			else {
				this.scene.alert ("S_ALERT_ITEM_CANNOT_BE_REPAIRED");
				SoundManager.playError ();
			}
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
    }
    
    /// <summary>
    /// Checks the max-durability limit and that the owner can afford getAdvanceRepairCost(false).
    /// It then builds a 500x40 panel with a gold block at x 50 and a gem block at x 300, and asks
    /// for confirmation. The real action runs in confirmedIncrMaxDur.
    /// </summary>
    public void doAdvanceRepair() {
		GameScene scene = GameScene.instance;
		if (scene != null) {
			if (item.maxDurability/10 < 999) {
				int cost = item.getAdvanceRepairCost(false);
				if (item.owner != null && item.owner.tmpMoney >= cost) {
				    GameObject panel = null;
				    float panelWidth = 500;
				    float panelHeight = 40;
				    
                    panel = Utils.createUIPanel(MyColor.transparent);
                    panel.SetSize(new Vector2(panelWidth, panelHeight));

                    float currOffsetX = 0;
                    float currOffsetY = panelHeight;
                    // The gold figure shown to the player uses getAdvanceRepairCost(true), the
                    // same value confirmedIncrMaxDur checks against the player's money. The cost
                    // checked above against the owner uses the false variant.
                    int actualPrice = item.getAdvanceRepairCost(true);
                    Sprite spr = Utils.getSpriteFromSheet("icon_gold");
                    string str = actualPrice.ToString();
                    GameObject block = Utils.createImageTextPanel("Consume Gold Block", panelHeight, spr, str);
				    block.transform.SetParent(panel.transform);
				    currOffsetX = 50;
				    block.transform.localPosition = new Vector2(currOffsetX, currOffsetY);
				    
                    spr = Utils.getSpriteFromSheet("icon_gem");
                    str = 5.ToString();
                    block = Utils.createImageTextPanel("Consume Gem Block", panelHeight, spr, str);
				    block.transform.SetParent(panel.transform);
				    currOffsetX = 300;
				    block.transform.localPosition = new Vector2(currOffsetX, currOffsetY);
				    
					this.scene.confirm ("S_CONFIRM_INCR_MAX_DUR", confirmedIncrMaxDur, null, null, null, panel);
				}
				else {
					this.scene.alert ("S_ALERT_MONSTER_CANNOT_AFFORD");
					SoundManager.playError ();
				}
			}
			else {
				this.scene.alert ("S_ALERT_ITEM_CANNOT_BE_INCR_MAX_DURABILITY");
				SoundManager.playError ();
			}
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
    }
    
    /// <summary>
    /// Runs only after confirmation. It checks the player's gold and gems, and requires the owner's
    /// target equipment to be an advance repairer, not a plain repairer. It then starts an
    /// increase-max-durability craft job for the player.
    /// </summary>
    private void confirmedIncrMaxDur() {
        int gold = item.getAdvanceRepairCost(true);
        int gem = Const.INCR_MAX_DURABILITY_REQ_GEM_NUMBER;
        if (GameData.instance.playerData.money >= gold && GameData.instance.getGem() >= gem) {           
            MonsterSprite ms = GameScene.instance.findMonsterSpriteByData(item.owner);
            if (ms != null) {
                EquipmentSprite es = ms.getTargetEquipment();
                if (es != null && es.dataobj.type == Equipment.Type.AdvanceRepairer) {                      
                    Player player = scene.getPlayer();
                    player.setOperatingEquipment(es);
                    player.setCraftingItem(item, Const.CraftingItemType.IncrMaxDurItem, ItemAttr.Type.Unknown);
                    GameScene.instance.hideMonsterInfo();
                }
                else {
                    logWarning("wrong target equipment!");
                }
		    }
		    else {
		    	logWarning("cannot find monster sprite!");
		    }
        }
        else {
            scene.alert ("S_ALERT_PLAYER_CANNOT_AFFORD");
            SoundManager.playError ();
        }    		
    }
    
    /// <summary>
    /// Blocked during the tutorial. The checks run in this order, and the first failure picks the
    /// alert: not at max level and not a potion, owner affords the cost, recipe learned, owner
    /// level, then player level. The minimum level for both is item.level * 10, so a level 3 item
    /// needs 30 or more.
    /// </summary>
    public void doUpgrade() {
		GameScene scene = GameScene.instance;
		if (scene != null && scene.bTutorialEnabled) {
			scene.showDisableUIMsg ();
			return;
		}

		if (scene != null) {
            int minPlayerLevel = item.level * 10;
            int playerLevel = GameData.instance.getPlayerLevel();
            int upgradeCost = item.getUpgradeCost();
            bool notYetFull = (!item.isPotion && item.level < item.getMaxLevel());
            bool isMatchLearnedItemCategory = item.isLearnedPrototype();
            bool isMoneyEnough = (item.owner != null && item.owner.tmpMoney >= upgradeCost);
            bool isLevelEqualOrLargerThanMinLevel = (item.owner != null && item.owner.level >= minPlayerLevel);
            bool isPlayerLevelEqualOrLargerThanMinLevel = (playerLevel >= minPlayerLevel);
		    if (!notYetFull) {
				this.scene.alert ("S_ALERT_ITEM_CANNOT_BE_UPGRADED");
				SoundManager.playError ();
			}
			else if (!isMoneyEnough) {
				this.scene.alert ("S_ALERT_MONSTER_CANNOT_AFFORD");
				SoundManager.playError ();
			}
			else if (!isMatchLearnedItemCategory) {
				this.scene.alert ("S_ALERT_ITEM_RECIPE_IS_LOCKED");
				SoundManager.playError ();
			}
			else if (!isLevelEqualOrLargerThanMinLevel) {
				this.scene.alert ("S_ALERT_MONSTER_CANNOT_EQUIP_ITEM");
				SoundManager.playError ();
			}			
			else if (!isPlayerLevelEqualOrLargerThanMinLevel) {
				this.scene.alert ("S_ALERT_PLAYER_LEVEL_IS_NOT_ENOUGH_TO_MAKE_ITEM");
				SoundManager.playError ();
			}
			else {
			    GameObject panel = null;
                // Builds a row of material blocks, one per material type, each placed after the
                // previous block's width plus a 10-unit margin; the panel width is the final
                // offset. If there is no material dictionary, the panel stays null and the confirm
                // shows without one.
                var materialDic = item.getMaterialsForUpgrade();
                if (materialDic != null) {
                    int materialKinds = materialDic.Keys.Count;
				    float panelHeight = 40;

                    panel = Utils.createUIPanel(MyColor.transparent);

                    int i = 0;
                    float currOffsetX = 0;
                    foreach (var type in materialDic.Keys) {
                        float offsetX = 0;
                        float currOffsetY = panelHeight;
                        float margin = 10;

                        int actualCount = materialDic[type];
                        string spriteName = ItemMaterial.getSpriteFilenameByType(type);
                        Sprite spr = Utils.getSpriteFromSheet(spriteName);
                        string str = actualCount.ToString();
                        var block = Utils.createImageTextPanel("Material Block", panelHeight, spr, str);
                        float blockWidth = Utils.getBoundarySize(block).x;
                        offsetX = currOffsetX;
                        block.transform.SetParent(panel.transform);
                        block.transform.localPosition = new Vector2(offsetX, currOffsetY);
                        block.SetActive(true);

                        currOffsetX += (blockWidth + margin);
                        i++;
                    }

                    panel.SetSize(new Vector2(currOffsetX, panelHeight));
                }
                    
				this.scene.confirm ("S_CONFIRM_UPGRADE_ITEM", confirmedUpgrade, null, null, null, panel);
			}
		}
    }
    
    /// <summary>
    /// Runs after confirmation. It re-reads the required materials and stops at the first one the
    /// player lacks. With enough materials, it needs an owner whose target equipment is an
    /// upgrader, and then starts an upgrading craft job.
    /// </summary>
    private void confirmedUpgrade() {
        bool isMaterialsEnough = true;
        var materialDic = item.getMaterialsForUpgrade();
        foreach (var type in materialDic.Keys) {
            int target = materialDic[type];
            int actual = GameData.instance.getMaterialNumber(type);
            if (actual < target) {
                scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
				SoundManager.playError ();
				
				isMaterialsEnough = false;
				
                break;
            }
        }
        
        if (isMaterialsEnough) {
                if (item.owner != null) {
                    MonsterSprite ms = GameScene.instance.findMonsterSpriteByData(item.owner);
                    if (ms != null) {
                        EquipmentSprite es = ms.getTargetEquipment();
                        if (es != null && es.dataobj.type == Equipment.Type.Upgrader) {                      
        					Player player = scene.getPlayer();
        					player.setOperatingEquipment(es);
        					player.setCraftingItem(item, Const.CraftingItemType.UpgradingItem, ItemAttr.Type.Unknown);
    						GameScene.instance.hideMonsterInfo();
                        }
                        else {
                            logWarning("wrong target equipment!");
                        }
				    }
				    else {
				    	logWarning("cannot find monster sprite!");
				    }
                }
                else {
                    logWarning("cannot find item owner!");
                }
        }
        else {
            scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
			SoundManager.playError ();
        }
    }
    
    /// <summary>
    /// Blocked during the tutorial; otherwise it passes the stored item to the scene's choose
    /// handler, as used by the pick modes.
    /// </summary>
    public void doChoose() {
		GameScene scene = GameScene.instance;
		if (scene != null && scene.bTutorialEnabled) {
			scene.showDisableUIMsg ();
			return;
		}

		if (scene != null) {
			scene.didChooseItem(item);
		}
		else {
			Utils.logWarning ("this is not in GameScene.");
			SoundManager.playError();
		}
    }
    
    /// <summary>
    /// The dialog hides whether or not the move ran.
    /// </summary>
    public void doPutStash () {
		GameScene scene = GameScene.instance;
		if (scene != null) {
			scene.arrangeItemIntoStash(item, true);
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
		hide ();
    }
    
    public void doPutRack () {
		GameScene scene = GameScene.instance;
		if (scene != null) {
			scene.arrangeItemIntoRack(item, true);
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
		hide ();
    }

    /// <summary>
    /// Only asks for confirmation here; removal happens in confirmedDiscard.
    /// </summary>
    public void doDiscard() {
		GameScene scene = GameScene.instance;
		if (scene != null && scene.bTutorialEnabled) {
			scene.showDisableUIMsg ();
			return;
		}

		if (scene != null) {
			this.scene.confirm("S_CONFIRM_DISCARD_ITEM", confirmedDiscard);
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
	}

    /// <summary>
    /// The tutorial check runs again when the confirm callback fires. A rack item is removed from
    /// its rack, the rack sprite is redrawn, and the item list is reopened when it is visible. Any
    /// other item is removed from the stash and the stash list is reopened. The dialog then plays
    /// the discard sound and hides.
    /// </summary>
    private void confirmedDiscard() {
		GameScene scene = GameScene.instance;
		if (scene != null && scene.bTutorialEnabled) {
			scene.showDisableUIMsg ();
			return;
		}
		
		if (scene != null) {
		    if (item.rack != null) {
		        item.rack.removeItem(item);
		        
		        // update rack sprite
		        RackSprite rackSpr = scene.findRackSpriteByData(item.rack);
		        if (rackSpr != null) {
		            rackSpr.updateDisplay();
		        }
		        
		        // update dlg
		        if (scene.itemListDlg.isVisible()) {
		            scene.showItemListDlg(rackSpr);
		        }
		    }
		    else {
		        GameData.instance.removeStashItem(item);
		        scene.showStashItemListDlg();
		    }

			SoundManager.play ("discard_item");
			hide ();
		}
		else {
			Utils.logWarning ("there is not in GameScene.");
		}
    }

    /// <summary>
    /// Renaming is allowed only for non-prototype, non-potion items that have no owner or whose
    /// owner is a customer. It swaps the name label for a focused input field pre-filled with the
    /// current name.
    /// </summary>
    public void doRename() {
        if (GameScene.instance != null && item != null) {
			bool canRename = !item.bPrototype && 
    			item.kind != Item.Kind.Potion;
    			
    		if (canRename) {
    			canRename = item.owner == null || 
        			(item.owner != null && item.owner.bCustomer);
    		}
			
			if (canRename) {
				string currName = lblName.GetComponent<Text>().text;
				lblName.SetActive(false);
				
				inputerName.SetActive(true);
				EventSystem.current.SetSelectedGameObject(inputerName);
				btnDoneRename.SetActive(true);
				
				// the close button is mess up with the done button, so we need switch them...
				btnClose.SetActive(false);
				
				InputField ipt = inputerName.GetComponent<InputField>();
				ipt.text = currName;
			}
			else {
				Singleton<GameManager>.Instance.getCurrScene().growl("S_GROWL_RENAME_ITEM_DISABLED");
				SoundManager.playError();
			}
        }
    }
    
    /// <summary>
    /// A blank or whitespace-only entry is stored as a null display name, not an empty string.
    /// showDisplayName then restores the label, hides the input, and shows the close button again.
    /// </summary>
    public void doFinishRename() {
        InputField ipt = inputerName.GetComponent<InputField>();
        string text = ipt.text.Trim();
        if (string.IsNullOrEmpty(text)) {
            text = null;
        }
		item.displayName = text;
        
        showDisplayName();
        
        ipt.text = string.Empty;
		
		// update the monster list container since the name of weapon was changed
		if (GameScene.instance != null && item.kind == Item.Kind.Weapon)
		{
		    // Weapon names also appear in the monster list, so that dialog is refreshed after a
		    // weapon is renamed.
		    GameScene.instance.updateMonsterListDialog();
		}
    }

	/// <summary>
	/// Colors the name by quality for potions and by attribute count for other items. It also
	/// resets the rename controls, so it doubles as the exit from rename mode.
	/// </summary>
	private void showDisplayName() {
		Utils.changeText(lblName, item.getName());
        Color color = (item.kind == Item.Kind.Potion) ? item.getColorByQuality() : item.getColorByAttrCount();
        Utils.setColor(lblName, color);
        lblName.SetActive(true);
        
        inputerName.SetActive(false);
        btnDoneRename.SetActive(false);
        
        btnClose.SetActive(true);
	}

    /// <summary>
    /// Starts a shine effect on the item picture; stopShineItemPicture, also called from hide,
    /// stops it.
    /// </summary>
    public void shineItemPicture() {
        Utils.shineObject(picture, 0.03f, 1.0f);
    }
    
    public void stopShineItemPicture() {
        // Stops every coroutine on the picture, then resets its material to null.
        Utils.stopAllCoroutines(picture);

        Utils.changeMaterial(picture, null);
    }
    
    /// <summary>
    /// Opens the attribute detail dialog for the stored item through the scene saved by show.
    /// </summary>
    public void doViewAdditionAttrs() {
		log("show item attrs dialog...");
		scene.showItemAttrsDlg (item);
    }
}
