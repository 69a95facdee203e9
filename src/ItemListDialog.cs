/*
 * Shows a list of items as a grid of square blocks inside a dialog, and adapts its buttons and tap
 * behaviour to the ItemInfoDialog.Mode passed to show. show sets the mode and the buttons, then
 * calls updateDisplay. updateDisplay copies the items into dataList and remainDatas and starts the
 * showNextData coroutine chain, which builds one block per step until the queue is empty. Taps
 * arrive through selectItem. In Decompose mode they toggle entries in selectedItems, and a long
 * press detected in Update opens item info instead. The upgrade, blacklist, decompose,
 * auto-arrange and monster-info buttons forward to GameScene and GameData, and most of them are
 * refused while a tutorial is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Subclasses can set bShowFamiliarity, override didFinishShowData to act once every block is
/// built, and override didLongPressed or doUpgrade.
/// </summary>
public class ItemListDialog : MyDialog {

	/// <summary>
	/// Columns per row in every mode except CustomerPicked, which uses 3 columns.
	/// </summary>
	private const int NUMBER_PER_ROW = 5;
	/// <summary>
	/// Added to the rows' height when the panel is resized, so the panel ends a little below the
	/// last row.
	/// </summary>
	private const float TOTAL_HEIGHT_OFFSET = 7f;
	/// <summary>
	/// Multiplier in getReqLevel. For example, tool level 3 needs player level 60 in doUpgrade.
	/// </summary>
	private const int UPGRADE_REQ_LEVEL_GAP = 20;

	public GameObject btnUpgrade;
	public GameObject btnBlacklist;
	public GameObject btnDecompose;
	public GameObject btnViewMonsterInfo;

	public GameObject btnAutoArrange1;
	public GameObject btnAutoArrange2;

	/// <summary>
	/// When true, each block also lights up its familiarity icons in showNextData.
	/// </summary>
	protected bool bShowFamiliarity;

	/// <summary>
	/// Full copy of the items last passed to updateDisplay. The auto-arrange methods iterate it, so
	/// it must be set before they run.
	/// </summary>
	private List<Item> dataList;
	/// <summary>
	/// Queue that showNextData consumes from the front, one item per step.
	/// </summary>
	private List<Item> remainDatas;
	/// <summary>
	/// Count of blocks actually placed. It sets each block's grid slot and the final row count, and
	/// items without a sprite are not counted.
	/// </summary>
	private int total;
	private float totalHeight;
	/// <summary>
	/// Set by show. It decides which buttons appear, what a tap does and which warning icons are
	/// added.
	/// </summary>
	private ItemInfoDialog.Mode mode;

	/// <summary>
	/// Seconds the Fire1 button has been held, used for long-press detection in Update.
	/// </summary>
	protected float pressedTime;
	protected bool bPressed;
	/// <summary>
	/// Latch so that didLongPressed fires only once per press. selectItem also reads it to ignore
	/// the tap that ends a long press.
	/// </summary>
	protected bool bLongPressTriggered;
	
	/// <summary>
	/// Items picked for decomposition. show clears it, the select and unselect methods keep it free
	/// of duplicates, and confirmedDecompose passes it to GameScene.
	/// </summary>
	protected List<Item> selectedItems = new List<Item> ();


	protected override void Awake() {
		base.Awake ();
		
		// The template only serves as the source for Instantiate in showNextData, so it stays
		// hidden and its clones are activated there.
		templateBlock.SetActive (false);
	}


	// Update is called once per frame
	protected override void Update () {
		base.Update ();
		
		// The timer check runs before the press and release checks, so a press that starts this
		// frame only begins counting on the next frame. The threshold is 0.5 seconds.
		if (bPressed) {
			pressedTime += Time.deltaTime;
			if (pressedTime >= 0.5f) {
				if (!bLongPressTriggered) {
					bLongPressTriggered = true;
					didLongPressed ();
				}
			}
		}
		
		// A new press resets the latch but not pressedTime. Only a release sets the timer back to
		// zero.
		if (Input.GetButtonDown ("Fire1")) {
			bPressed = true;
			bLongPressTriggered = false;
		}
		
		if (Input.GetButtonUp ("Fire1")) {
			bPressed = false;
			bLongPressTriggered = false;
			pressedTime = 0f;
		}
	}

	// get the data list and create a panel storing the display data: name & desc
	public void show (string title, List<Item> aItems, ItemInfoDialog.Mode aMode) {
		// Nothing is configured when the base show returns false.
		if (this.show (AnimationMode.Slide)) {
			mode = aMode;
			selectedItems.Clear ();
			
			// increase the "S_GROWL_LONG_PRESS_VIEW_ITEM_INFO" count
			if (mode == ItemInfoDialog.Mode.Decompose) {
				int count = GameData.instance.increaseTipCount("S_GROWL_LONG_PRESS_VIEW_ITEM_INFO", 99);
				if (count <= 5) {
					scene.growl("S_GROWL_LONG_PRESS_VIEW_ITEM_INFO");
				}
			}

			bool bChangeTitleMargin = false;
			// The icon shows the selected equipment's sprite only in Rack mode when GameScene has
			// a selected EQ. The title then moves to x = 65 to make room for it, and otherwise
			// sits at x = 10.
			if (icon != null) {
				if (mode == ItemInfoDialog.Mode.Rack) {
					EquipmentSprite eqSprite = GameScene.instance.selectedEQ;
                    if (eqSprite != null) {
                        Sprite sprite = eqSprite.dataobj.getSprite();
					    Utils.changeImage(icon, sprite);
						adjustIconSize ();
                        icon.SetActive(true);
						bChangeTitleMargin = true;
                    } else {
                        icon.SetActive(false);
					}
				}
				else {
					icon.SetActive(false);
				}
			} 
			if (lblTitle != null) {
				Utils.changeText (lblTitle, title);
				
				Vector3 titlePos = lblTitle.transform.localPosition;
				titlePos.x = (bChangeTitleMargin) ? 65f : 10f;
				lblTitle.transform.localPosition = titlePos;
			}
			
			updateUpgradeButton();
			
			// The blacklist button is hidden first and shown again only in Rack mode.
			if (btnBlacklist != null) {
				btnBlacklist.SetActive (false);
				if (aMode == ItemInfoDialog.Mode.Rack) {
					btnBlacklist.SetActive (true);
				}
			}
			
			// Each of the following buttons is visible in exactly one mode: Depository, Rack,
			// Decompose or PickForRecommend.
			if (btnAutoArrange1 != null) {
				bool b = mode == ItemInfoDialog.Mode.Depository;
				btnAutoArrange1.SetActive (b);
			}
			if (btnAutoArrange2 != null) {
				bool b = mode == ItemInfoDialog.Mode.Rack;
				btnAutoArrange2.SetActive (b);
			}
			if (btnDecompose != null) {
				bool b = mode == ItemInfoDialog.Mode.Decompose;
				btnDecompose.SetActive (b);
			}
			if (btnViewMonsterInfo != null) {
				bool b = mode == ItemInfoDialog.Mode.PickForRecommend;
				btnViewMonsterInfo.SetActive (b);
				if (b) {
					changeViewEqButtonImage();
				}
			}

			// The grid is rebuilt first, then the content panel goes back to the origin, so the
			// list opens at its top.
			updateDisplay (aItems);
			
			displayPanel.transform.localPosition = new Vector2(0, 0);
		}
	}
	
	/// <summary>
	/// The button stays hidden unless the mode is Depository and the depository tool level is below
	/// 5. It is disabled while the player level is below BossItem.getReqPlayerLevel(level), and
	/// otherwise enabled with a shine effect.
	/// </summary>
	public void updateUpgradeButton() {
		if (btnUpgrade != null) {
			btnUpgrade.SetActive (false);
			if (mode == ItemInfoDialog.Mode.Depository) {
				int level = GameData.instance.getToolLevel (BossItem.Type.Depository);
				if (level < 5) {
					btnUpgrade.SetActive(true);
					
					// find the required level
					int reqLevel = BossItem.getReqPlayerLevel(level);
					int playerLevel = GameData.instance.playerData.level;
					if (playerLevel < reqLevel) {
						Utils.disableButton(btnUpgrade);
					}
					else {
						Utils.enableButton(btnUpgrade);
						
						// * make a shine animation on the button
						Utils.shineObject(btnUpgrade, 0.1f, 1.0f);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Removes every existing child of the panel and builds the grid again. It can be called
	/// without show, for example to refresh the list.
	/// </summary>
	public void updateDisplay(List<Item> aItems) {
		Utils.removeAllChildren (displayPanel);
		
		// copy the data & create new display data
		dataList = new List<Item>(aItems);
		remainDatas = new List<Item>(aItems);
		total = 0;
		
		// An empty list starts no coroutine. Instead a reminder text is centred on the bounds of
		// the panel's parent.
		if (remainDatas.Count > 0) {
			// start to show the data one by one
			StartCoroutine (showNextData());
		}
		else {
			// there is no data to be displayed. show the remind message
			Vector2 boundarySize = Utils.getBoundarySize(displayPanel.transform.parent);
			string reminder = Utils.getString("S_NO_ITEMS");
			GameObject reminderText = Utils.createTextGameObject(reminder, MyColor.textColor, 32);
			reminderText.SetSize(new Vector2(400, 50));
			reminderText.transform.SetParent(displayPanel.transform);
			reminderText.transform.localPosition = new Vector2(boundarySize.x / 2, -boundarySize.y / 2);
		}
	}
	
	/// <summary>
	/// Builds one block from the head of remainDatas, waits one yield, then starts a new coroutine
	/// for the next item. didFinishShowData runs when the queue is empty. Every invocation,
	/// including the final one, resizes the panel from the current total.
	/// </summary>
	private IEnumerator showNextData() {

		// get the display panel object
		RectTransform cprt = displayPanel.GetComponent<RectTransform> ();
		int cw = (int)cprt.sizeDelta.x;
		int numberPerRow = (mode == ItemInfoDialog.Mode.CustomerPicked) ? 3 : NUMBER_PER_ROW;
		
		// get the block size
		RectTransform trt = templateBlock.GetComponent<RectTransform> ();
		// Blocks are square. For example, a 500-wide panel with 5 columns gives 100 x 100 blocks.
		int width = cw / numberPerRow;
		int height = width;
		
		if (remainDatas != null && remainDatas.Count > 0) {
			Item item = remainDatas[0];
			string spriteName = item.getSpriteFilename();
			Sprite sprite = Utils.getSpriteFromSheet (spriteName, "items_atlas");

			// create a new block
			GameObject block = (GameObject) Instantiate(templateBlock);
			if (sprite != null) {
			
				block.name = "Item Block";
				block.transform.SetParent(displayPanel.transform);
				block.SetActive (true);
				
				// setup the contained data of the block
				ItemBlock itb = block.GetComponent<ItemBlock>();
				itb.dataobj = item;
				
				// change the image
				GameObject imgObj = block.transform.Find ("Item Image").gameObject;
				Utils.changeImage(imgObj, sprite);

				// change the size
				RectTransform rt = block.GetComponent<RectTransform> ();
				rt.sizeDelta = new Vector2 (width, height);
				rt.localScale = new Vector2 (1f, 1f);
				// Anchors and pivot sit at the top-left, so x grows to the right and y grows
				// downward as negative values from the panel's top edge.
				rt.anchorMin = new Vector2 (0f, 1f);
				rt.anchorMax = new Vector2 (0f, 1f);
				rt.pivot = new Vector2 (0f, 1f);
				
				// setup the position
				float x = (total % numberPerRow) * width;
				float y = -(total / numberPerRow) * height;
				rt.localPosition = new Vector2(x, y);

				// check quality
				Transform icon = block.transform.Find("Quality Icon");
				if (icon != null) {
					GameObject iconText = icon.transform.Find("Text").gameObject;
					Color color = Item.getColorByQuality(item.quality);
					Color textColor = Item.getIconColorByQuality(item.quality);
					// Normal quality hides the badge. Magic, Rare and Epic tint the badge and its
					// text and show the letter M, R or E.
					switch (item.quality) {
					case Item.Quality.Normal:
						icon.gameObject.SetActive(false);
						break;
					case Item.Quality.Magic:
						Utils.setColor(icon.gameObject, color);
						Utils.setColor(iconText, textColor);
						Utils.changeText(iconText, "M");
						break;
					case Item.Quality.Rare:
						Utils.setColor(icon.gameObject, color);
						Utils.setColor(iconText, textColor);
						Utils.changeText(iconText, "R");
						break;
					case Item.Quality.Epic:
						Utils.setColor(icon.gameObject, color);
						Utils.setColor(iconText, textColor);
						Utils.changeText(iconText, "E");
						break;
					}
				}
				
				// check transformed
				if (item.bTransformed) {
					sprite = Utils.getSpriteFromSheet("transformed_effect");
					GameObject effectObj = Utils.createImageGameObject(sprite);
					float size = Utils.getBoundarySize(block).x;
					effectObj.name = "Transformed Effect";
					effectObj.transform.SetParent(block.transform);
					int index = imgObj.transform.GetSiblingIndex();
					effectObj.transform.SetSiblingIndex(index);
					effectObj.transform.localPosition = new Vector2(size/2, - size/2);
					effectObj.SetSize(new Vector2(size, size));
					
					MyRotater rotater = effectObj.AddComponent<MyRotater> ();
					rotater.speed = 1;
					rotater.bClockwise = false;
				}
				
				// show familiarity
				if (bShowFamiliarity) {
					// Activates the children "Icon 1" through "Icon n", where n is the prototype
					// familiarity from GameData. Any missing icon is skipped.
					Transform fpanel = block.transform.Find("Familiarity Panel");
					if (fpanel != null) {
						int itemType = Item.getType (item);
						int familiar = GameData.instance.getPrototypeFamiliar (item.kind, itemType, item.level);
						for (int i=0; i<familiar; ++i) {
							Transform ficon = fpanel.Find ("Icon " + (i + 1));
							if (ficon != null) {
								ficon.gameObject.SetActive (true);
							}
						}
						fpanel.gameObject.SetActive (true);
					}
				}

				// check improper icon
				GameScene gameScene = GameScene.instance;
				// The improper icon marks items the waiting monster cannot take: its tmpMoney is
				// below the item's actual price or its level is below the required level. Both
				// conditions must pass to skip the icon.
				if (mode == ItemInfoDialog.Mode.PickForRecommend && gameScene.waitingRecommendMonster != null) {
					bool bAffordable = false;
					int cost = item.getAcutalPrice ();
					int reqLv = item.getRequiredLevel ();
					Monster mosnter = gameScene.waitingRecommendMonster.dataobj;
					if (mosnter.tmpMoney >= cost) {						
						if (mosnter.level >= reqLv) {
							bAffordable = true;
						}
					}
					
					if (!bAffordable) {
						// adding the improper icon
						GameObject prefab = Resources.Load("Prefabs/Icon Improper", typeof(GameObject)) as GameObject;
						if (prefab != null) {
							GameObject iconX = (GameObject) Instantiate(prefab);
							iconX.transform.SetParent(block.transform);
							Vector2 blockSize = Utils.getBoundarySize(block);
							iconX.transform.localPosition = new Vector2(blockSize.x/2 - 3, -blockSize.y/2);
						}
					}
				}

				// check prototype
				if (item.bPrototype) {
					int reqLevel = item.getRequiredLevel();
					bool bLearned = item.isLearnedPrototype();
					itb.bLearnedPrototype = bLearned;
					itb.bLocked = true;
					if (!bLearned) {
						Utils.fillColor(imgObj);
					}
					else {
						int playerLv = GameData.instance.playerData.level;
						bool bAvailable = (playerLv >= reqLevel);
						if (!bAvailable) {
							Utils.grayscale(imgObj);
						}
						else {
							itb.bLocked = false;

							// check if money and materials are enough
							bool bAffordable = true;
							int cost = item.price;
							// The material check runs only when money suffices, and it stops at
							// the first material type whose owned count is below the required
							// count.
							if (GameData.instance.playerData.money < cost) {
								bAffordable = false;
							}
							else {
								Dictionary<ItemMaterial.Type, int> materials = item.getMaterials();
								if (materials != null) {
									foreach (ItemMaterial.Type type in materials.Keys) {
										int reqNumber = materials[type];
										int number = GameData.instance.getMaterialNumber(type);
										if (number < reqNumber) {
											bAffordable = false;
											break;
										}
									}
								}
								else {
									// Missing material data leaves the item counted as affordable.
									Utils.logWarning("cannot find the item's material data!");
								}
							}
						
							if (!bAffordable) {
								// adding the improper icon
								GameObject prefab = Resources.Load("Prefabs/Icon Improper", typeof(GameObject)) as GameObject;
								if (prefab != null) {
									GameObject iconX = (GameObject) Instantiate(prefab);
									iconX.transform.SetParent(block.transform);
									Vector2 blockSize = Utils.getBoundarySize(block);
									iconX.transform.localPosition = new Vector2(blockSize.x/2 - 3, -blockSize.y/2);
								}
							}
						}
					}
				}
				
				// Only a successful block advances total, so the next item takes the next grid
				// slot.
				total++;
				remainDatas.RemoveAt(0);
				yield return new WaitForSeconds (0f);
				
				StartCoroutine (showNextData());
			}
			else {
				// An item without a sprite is dropped from the queue without increasing total, so
				// no gap is left in the grid.
				logWarning("cannot get sprite! spriteName: " + spriteName);
				remainDatas.RemoveAt(0);
				yield return new WaitForSeconds (0f);
				
				StartCoroutine (showNextData());
			}
		}
		else {
			didFinishShowData();
		}
		
		// resize the display panel
		int rows = total / numberPerRow;
		if (total % numberPerRow > 0) {
			rows ++;
		}
		totalHeight = rows * height + TOTAL_HEIGHT_OFFSET;
		cprt.sizeDelta = new Vector2 (cprt.sizeDelta.x, totalHeight);
	}
	
	/// <summary>
	/// Hook for subclasses. It is called once, when showNextData finds the queue empty.
	/// </summary>
	protected virtual void didFinishShowData() {
		
	}
	
	public ItemInfoDialog.Mode getMode() {
		return mode;
	}
	
	/// <summary>
	/// Reads the block from the EventSystem's currently selected object, so it is meant to be wired
	/// as a block button's click handler. In Decompose mode a tap toggles selection unless a long
	/// press fired. In other modes an unlocked block goes to GameScene.onSelectItem, and a locked
	/// one produces an explanatory growl with the error sound.
	/// </summary>
	public void selectItem() {
		GameObject gameObj = EventSystem.current.currentSelectedGameObject;
		ItemBlock iterBlock = gameObj.GetComponent<ItemBlock> ();
		Item item = iterBlock.dataobj;
		
		if (mode == ItemInfoDialog.Mode.Decompose) {
			if (!bLongPressTriggered) {
				if (!iterBlock.bSelected) {
					selectItemBlock(iterBlock);
				}
				else {
					unselectItemBlock(iterBlock);
				}
			}
		}
		else {
			if (!iterBlock.bLocked) {
				GameScene gameScene = GameScene.instance;
				if (gameScene != null) {
					gameScene.onSelectItem(item, this.mode);
				}
			}
			else if (scene != null) {
				// check required level and the current level
				int currLv = GameData.instance.playerData.level;
				int reqLv = item.getRequiredLevel();
				bool bLearnedPrototype = iterBlock.bLearnedPrototype;
				string growlMsg = null;
				// A level shortfall gives S_ALERT_ITEM_LOCKED for an unlearned recipe and
				// S_ALERT_ITEM_LOCKED_BY_LEVEL for a learned one. With enough level, only the
				// unlearned case gives S_ALERT_ITEM_LOCKED_BY_RECIPE.
				if (reqLv > currLv) {
					if (!bLearnedPrototype) {
						growlMsg = Utils.getString("S_ALERT_ITEM_LOCKED", reqLv);
					}
					else {
						growlMsg = Utils.getString("S_ALERT_ITEM_LOCKED_BY_LEVEL", reqLv);
					}
				}
				else {
					if (!bLearnedPrototype) {
						growlMsg = Utils.getString("S_ALERT_ITEM_LOCKED_BY_RECIPE", reqLv);
					}
					else {
						Utils.logWarning("should not happen this...");
					}
				}
				if (growlMsg != null) {
					scene.growl(growlMsg);
					SoundManager.play("error", 0, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the child at that index in the panel's child order, which is the order blocks were
	/// appended. It returns null and logs a warning when the index is not below the child count.
	/// </summary>
	public GameObject getItemBlockAt (int index) {
		if (displayPanel.transform.childCount > index) {
			Transform child = displayPanel.transform.GetChild(index);
			return child.gameObject;
		}
		
		Utils.logWarning ("the index exceeds the children count... index: " + index + ", children count: " + displayPanel.transform.childCount);
		return null;
	}
	
	// ------------------------------------
	// Upgrade
	// ------------------------------------
	private int getReqLevel() {
		// For example, depository level 2 gives 2 * 20 = 40.
		int level = GameData.instance.getToolLevel(BossItem.Type.Depository);
        int gap = UPGRADE_REQ_LEVEL_GAP; // because the req level of upgrading tool is "tool level + 1", we have to amplify the effect of increasing level
		return level * gap;
	}
	
	/// <summary>
	/// Refused during the tutorial. Below tool level 5, the player level is compared with
	/// getReqLevel; when it suffices, a confirm dialog shows the gold cost of level + 1. At maximum
	/// level it plays the error sound and shows a growl instead.
	/// </summary>
	public virtual void doUpgrade() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null && gameScene.bTutorialEnabled) {
			gameScene.showDisableUIMsg ();
			return;
		}
		
		string toolName = Utils.getString("S_DEPOSITORY");
		int level = GameData.instance.getToolLevel(BossItem.Type.Depository);
		if (level < 5) {
			int reqLevel = getReqLevel();
			int playerLevel = GameData.instance.playerData.level;
			if (playerLevel < reqLevel) {
				string reminder = Utils.getString("S_ALERT_UPGRADE_TOOL_REQ_LEVEL", toolName, reqLevel);
				scene.alert(reminder);
			}
			else {
				int cost = BossItem.getBuildCost(level + 1);
				Sprite sprite = Utils.getSpriteFromSheet("icon_gold");
				string tip = cost.ToString();

				string confirm = Utils.getString("S_CONFIRM_UPGRADE_BOSS_ITEM_DEPOSITORY", 10);
				scene.confirmCust(confirm, delegate {
					// Money is checked inside the callback, so it uses the balance at the moment
					// the player confirms, not when the dialog opened.
					if (GameData.instance.playerData.money >= cost) {
						GameData.instance.playerData.decreaseMoney(cost);
						level = GameData.instance.increaseToolLevel(BossItem.Type.Depository);
						SoundManager.play("build", 0, false);
						
						// * make a building animation on the place
						gameScene.updateDepositoryDisplayWithAnimation();

						// After a successful upgrade the dialog closes instead of refreshing its
						// own button.
						hide();
						scene.showPlayerInfo();
					}
					else {
						SoundManager.playError();
						scene.alertNoMoney();
					}
				}, null, sprite, tip);
			}
		}
		else {
			SoundManager.playError();
			string reminder = Utils.getString("S_GROWL_SOMETHING_LEVEL_REACHES_MAXIMUM", toolName);
			scene.growl(reminder);
		}
	}
	
	public void doBlacklist() {
		if (GameScene.instance != null) {
			GameScene.instance.showBlacklistDialog();
		}
	}
	
	/// <summary>
	/// Runs from Update once per press held 0.5 seconds. Only Decompose mode reacts, by opening the
	/// info view for the item on the currently selected GUI block.
	/// </summary>
	protected virtual void didLongPressed() {
		if (mode == ItemInfoDialog.Mode.Decompose) {
			GameObject obj = Utils.getSelectedGUI ();
			if (obj != null) {
				ItemBlock block = obj.GetComponent<ItemBlock>();
				if (block != null) {
					Item item = block.dataobj;
					if (item != null) {
						scene.showItemInfo (item, ItemInfoDialog.Mode.Unknown);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refused during the tutorial. An empty selection shows an alert, and otherwise a confirm
	/// dialog calls confirmedDecompose.
	/// </summary>
	public void doDecompose() {
		GameScene gameScene = GameScene.instance;
		
		if (gameScene != null && gameScene.bTutorialEnabled) {
			gameScene.showDisableUIMsg();
			return;
		}
		
		if (gameScene != null) {
			GameObject gameObj = null;
			if (selectedItems.Count == 0) {
				scene.alert("S_ALERT_DIDNT_SELECT_ANY_ITEM");
			}
			else {
				scene.confirm("S_CONFIRM_DECOMPOSE_ITEM", confirmedDecompose, null, null, null, gameObj);
			}
		}
	}
	
	public void confirmedDecompose() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null) {
			gameScene.didChooseDecomposeItems(selectedItems);
		}
		else {
			Utils.logWarning("this is not in GameScene.");
			SoundManager.playError();
		}
	}

	/// <summary>
	/// Depository mode only. Tries to place every item of dataList into a rack and records each
	/// rack that received an item once. On any success it refreshes the stash list and then each
	/// recorded rack.
	/// </summary>
	public void doAutoArrangeIntoRack() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null && dataList.Count > 0 && mode == ItemInfoDialog.Mode.Depository) {
			bool bSuccess = false;
			List<RackSprite> rackSprites = new List<RackSprite>();
			foreach (Item item in dataList) {
				if (gameScene.arrangeItemIntoRack(item)) {
					bSuccess = true;
					
					// * make the related rack updated
					RackSprite rackSprite = gameScene.findRackSpriteByData(item.rack);
					if (rackSprite != null && !rackSprites.Contains(rackSprite)) {
						rackSprites.Add(rackSprite);
					}
				}
			}
			
			if (bSuccess) {
				// refesh this item list dialog
				gameScene.showStashItemListDlg();
				foreach (RackSprite rackSprite in rackSprites) {
					rackSprite.updateDisplay();
				}
				SoundManager.play("something_dropped", 0, false);

			}
			else {
				scene.growl("S_GROWL_NO_SUITABLE_RACK_EXISTED");
				SoundManager.playError();
			}
		}
		else {
			scene.growl("S_GROWL_DEPOSITORY_OR_RACK_EMPTY");
			SoundManager.playError();
		}
	}
	
	/// <summary>
	/// Rack mode only. The rack to refresh is taken from the first item's rack. Every item is then
	/// tried for the stash, and one success is enough to refresh the list and the rack.
	/// </summary>
	public void doAutoArrangeIntoStash() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null && dataList.Count > 0 && mode == ItemInfoDialog.Mode.Rack) {
			RackSprite rackSprite = gameScene.findRackSpriteByData(dataList[0].rack);
			if (rackSprite == null) {
				logWarning("cannot find realated rack sprite!");
				scene.alert ("S_ALERT_INTERNAL_ERROR_SHORT");
				SoundManager.playError ();
				return;
			}
			
			bool bSuccess = false;
			foreach (Item item in dataList) {
				if (gameScene.arrangeItemIntoStash(item)) {
					bSuccess = true;
				}
			}
			
			if (bSuccess) {
				// refesh this item list dialog
				gameScene.showItemListDlg(rackSprite);
				rackSprite.updateDisplay();
				SoundManager.play("something_dropped", 0, false);
			}
			else {
				scene.growl("S_GROWL_DEPOSITORY_IS_FULL");
				SoundManager.playError();
			}
		}
		else {
			scene.growl("S_GROWL_DEPOSITORY_OR_RACK_EMPTY");
			SoundManager.playError();
		}
	}

	public void doViewMonsterInfo() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null) {
			MonsterSprite curMonsterSprite = gameScene.waitingRecommendMonster;
			if (curMonsterSprite != null) {
				gameScene.showMonsterInfo (curMonsterSprite.dataobj, ItemInfoDialog.Mode.Unknown);
			}
		}
	}

	/// <summary>
	/// Dresses the monster-info button with the waiting monster's head sprite and display colour,
	/// and shows its "VIP" child only for customers.
	/// </summary>
	private void changeViewEqButtonImage() {
		GameScene gameScene = GameScene.instance;
		if (gameScene != null) {
			MonsterSprite curMonsterSprite = gameScene.waitingRecommendMonster;
			if (curMonsterSprite != null) {
				GameObject monsterHeadImage = btnViewMonsterInfo.transform.Find ("Image").gameObject;
				Sprite sprite = curMonsterSprite.dataobj.getHeadSprite ();
				Utils.changeImage (monsterHeadImage, sprite);
				Utils.setColor (monsterHeadImage, curMonsterSprite.dataobj.displayColor);

				GameObject vip = btnViewMonsterInfo.transform.Find ("VIP").gameObject;
				vip.gameObject.SetActive (curMonsterSprite.dataobj.bCustomer);
			}
			else {
				logWarning("cannot find waiting recommend monster!");
			}
		}
	}
	
	/// <summary>
	/// Marks the block as selected and adds its item once, so repeated calls never duplicate
	/// entries in selectedItems.
	/// </summary>
	private void selectItemBlock(ItemBlock block) {
		
		if (block == null) {
			logWarning ("block is null!!");
			return;
		}
		Item item = block.dataobj;
		block.bSelected = true;
		if (!selectedItems.Contains(item)) {
			selectedItems.Add (item);
		}
		
		highlightBlock(block);
		SoundManager.play ("beep", 0, false);
	}
	
	private void unselectItemBlock(ItemBlock block) {
		
		if (block == null) {
			logWarning ("block is null!!");
		}
		Item item = block.dataobj;
		block.bSelected = false;
		if (selectedItems.Contains(item)) {
			selectedItems.Remove (item);
		}
		
		unhighlightBlock(block);
		SoundManager.play ("beep", 0, false);
	}
	
	/// <summary>
	/// Selection tints the block opaque orange. Unhighlighting sets dark grey with alpha 0, which
	/// makes the block background transparent again.
	/// </summary>
	protected void highlightBlock(ItemBlock block) {
		Color32 newColor = new Color32 (255, 171, 88, 255);
		Utils.setColor (block.gameObject, newColor);
	}
	protected void unhighlightBlock(ItemBlock block) {
		Color32 newColor = new Color32 (43, 43, 43, 0);
		Utils.setColor (block.gameObject, newColor);
	}
}
