/*
 * Shows monsters as a grid of blocks in one of several modes: the player's customers, a handbook
 * of all creatures, blacklist picking for an equipment, drawing, or teammate picking. The mode
 * must be set through setFunction before show, because show picks the colors, title and buttons
 * from it and then calls updateDisplay. updateDisplay reloads the source list, sorts a working
 * copy by the persisted sorting mode and starts showNextData. That coroutine places one block at a
 * time from the front of remainList, raising total, until the copy is empty and didFinishShowData
 * runs. Update turns a held Fire1 press into didLongPressed, and selectMonster handles taps
 * according to the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class MonsterListDialog : MyDialog
{
	/// <summary>
	/// Set through setFunction. Decides the data source, title, grid column count and what a tap or
	/// long press does. In this class PickTeammate only matters in didLongPressed.
	/// </summary>
	public enum Function {
		Unknown,
		Normal,
		Handbook,
		PickTeammate,
		PickBlacklist,
        Drawing,
	}

	/// <summary>
	/// doSorting cycles through these in declaration order, and MAX only marks the wrap back to
	/// Default. The value is stored in UserPref as an int, so reordering members changes what
	/// stored values mean.
	/// </summary>
	public enum SortingMode {
		Default,
		Favorite,
		GrowPts,
		Level,
		Race,
		MAX
	}

	/// <summary>
	/// showNextData reads bShowingInfo for each new block, and updateByShowingInfo changes it on
	/// blocks that already exist.
	/// </summary>
	public bool bUpdateDisplay = true;
	public GameObject btnViewInfo;
	public GameObject btnSorting;

	protected Function func;
	protected Monster selectedMonster;

	/// <summary>
	/// dataList keeps the source list as returned, while remainList is a copy that gets sorted and
	/// then consumed from the front by showNextData.
	/// </summary>
	protected List<Monster> dataList;
	protected List<Monster> remainList;
	
	/// <summary>
	/// Count of blocks placed so far. It gives each block its grid slot and sets the panel height;
	/// updateDisplay resets it to 0.
	/// </summary>
	protected int total = 0;

	/// <summary>
	/// Long-press state for Fire1: time held so far, whether it is held, and whether this press has
	/// already fired didLongPressed.
	/// </summary>
	protected float pressedTime = 0f;
	protected bool bPressed = false;
	protected bool bLongPressTriggered = false;

	protected GameObject tmpBlock;

	/// <summary>
	/// When true, blocks show their name and weapon panels, hide the level label and dim the
	/// picture to 0.2 opacity.
	/// </summary>
	protected bool bShowingInfo = false;

	protected SortingMode sortingMode = SortingMode.Default;
	/// <summary>
	/// Set by doSorting and cleared by didFinishShowData once the last block of the re-sorted list
	/// is placed.
	/// </summary>
	protected bool bSorting = false;

    /// <summary>
    /// The equipment whose blacklist PickBlacklist mode edits; it must be assigned before showing
    /// in that mode.
    /// </summary>
    public Equipment relatedEq = null;

	protected override void Awake()
	{
		base.Awake();
		// The template is only cloned, so it is hidden to keep it out of the grid.
		templateBlock.SetActive(false);

		// An int outside the enum range matches no sort case and no symbol case, so the list keeps
		// its source order and the sorting button shows neither image nor text.
		sortingMode = (SortingMode)UserPref.getMonsterListSortingMode();
	}

	protected override void Update() {
        base.Update();

		// Time only accumulates on frames after the press starts, because bPressed is still false
		// on the press frame. bLongPressTriggered makes didLongPressed fire once per hold, however
		// long the button stays down.
		if (bPressed) {
			pressedTime += Time.deltaTime;
			if (pressedTime >= Const.LONG_PRESS_DURATION && !bLongPressTriggered) {
				bLongPressTriggered = true;

				didLongPressed();
			}
		}

		if (Input.GetButtonDown("Fire1")) {
			bPressed = true;
			bLongPressTriggered = false;
		}

		// Release clears all three values, so the next press measures from zero.
		if (Input.GetButtonUp("Fire1")) {
			bPressed = false;
			bLongPressTriggered = false;
			pressedTime = 0f;
		}
	}

	/// <summary>
	/// Only a real mode change asks for a redraw; setting the same mode again leaves bUpdateDisplay
	/// untouched.
	/// </summary>
	public void setFunction(Function aFunc) {
		if (func != aFunc) {
			func = aFunc;
			bUpdateDisplay = true;
		}
	}

	public override bool show (AnimationMode mode=AnimationMode.Slide, bool bPlaySoundEffect=true)
	{
		if (base.show (mode, bPlaySoundEffect)) {
			GameObject bg = transform.Find ("BG").gameObject;

			// Only Normal and Handbook set the background color and button visibility; other modes
			// keep whatever the previous show left on them.
			if (func == Function.Normal) {
                Color c = MyColor.teal;
				Utils.setColor (bg, c);
				btnViewInfo.SetActive (true);

				btnSorting.SetActive (true);

                Sprite ms = Utils.getSpriteFromSheet("btn_customers");
                Utils.changeImage(icon, ms);
                adjustIconSize();
			} else if (func == Function.Handbook) {
				Color c = MyColor.lightYellow;
				Utils.setColor (bg, c);
				btnViewInfo.SetActive (false);

				btnSorting.SetActive (false);

				Sprite ss = Utils.getSpriteFromSheet ("store_handbook", "store_atlas");
				Utils.changeImage (icon, ss);
				adjustIconSize ();
			}

			string title = string.Empty;
			int total = 0;

			// The left margin is read from the label as it stands. The right margin is 230 by
			// default and 65 in Handbook mode, which also hides the view-info and sorting buttons.
			float marginLeft = Utils.getRTLeft(lblTitle);
			int marginRight = 230;

			switch (func) {
			case Function.Normal: 
				total = GameData.instance.getCustomers ().Count;
				title = Utils.getString ("S_MONSTER_LIST_DLG_TITLE");
				break;

			case Function.Handbook:
				title = Utils.getString ("S_MONSTER_LIST_DLG_TITLE_HANDBOOK");
				marginRight = 65;
				break;

			case Function.PickBlacklist:
				title = Utils.getString ("S_MONSTER_LIST_DLG_TITLE_BLACKLIST");
				break;

            case Function.Drawing:
                title = Utils.getString("S_MONSTER_LIST_DLG_TITLE_DRAWING");
                break;
			}

			// lblTitle에 매번 길이를 조절해서 넣어준다
			Utils.setRTLeftRight(lblTitle, marginLeft, marginRight);

			Utils.changeText (lblTitle, title);

			// Forcing this true means each successful show takes the first branch below and
			// rebuilds the grid through updateDisplay.
			bUpdateDisplay = true;
			bShowingInfo = false;

			// The view-info button is reset to white because bShowingInfo was just cleared.
			if ((btnViewInfo != null)) {
				Utils.setColor (btnViewInfo, MyColor.white);
			}

			if (bUpdateDisplay) {
				updateDisplay ();
				updateSortingSymbol ();
				bUpdateDisplay = false;
			} else if (remainList.Count > 0) {
				StartCoroutine (showNextData ());
			} else {
				didFinishShowData ();
			}

			// Scrolls the content back to the top.
			displayPanel.transform.localPosition = new Vector2 (0f, 0f);

			return true;
		}

		return false;
	}

    public override void doClose() {
        base.doClose();

		if (scene.bTutorialEnabled) {
			scene.showTutorial((int)TutorialManager.Code.Intro_图鉴);
		}
    }

	/// <summary>
	/// Clears all children first, so blocks from the previous mode or sort do not survive. Handbook
	/// lists every creature in unsorted order, and the other modes list the player's customers.
	/// Each comparator puts b before a, so the order is descending: levels 3, 7, 5 become 7, 5, 3,
	/// and favorites come before non-favorites. List.Sort is not stable, so ties may change order.
	/// </summary>
	public void updateDisplay () {
        Utils.removeAllChildren(displayPanel);

		if (func == Function.Handbook) {
			dataList = Monster.getAllCreatures();
		} else {
			dataList = GameData.instance.getCustomers ();
		}
		remainList = new List<Monster>(dataList);

		total = 0;

		if (remainList.Count > 0) {

			if (func != Function.Handbook) {
				switch (sortingMode) {

				case SortingMode.Default: break;
				case SortingMode.Favorite:
					remainList.Sort ((a, b) => { return (b.bFavorite?1:0).CompareTo ((a.bFavorite?1:0)); });
					break;

				case SortingMode.GrowPts:
					remainList.Sort ((a, b) => { 
						float ga = a.getTotalGrowlPoints();
						return b.getTotalGrowlPoints().CompareTo (ga); 
					});
					break;

				case SortingMode.Level:
					remainList.Sort ((a, b) => { return b.level.CompareTo (a.level); });
					break;

				case SortingMode.Race:
					remainList.Sort ((a, b) => {
						return b.type.CompareTo(a.type);
					});
					break;

				}
			}

			StartCoroutine (showNextData ());
		} else {
			// With no data, a 400×50 label is centered in the parent's bounds. For example,
			// 600×800 bounds place it at (300, -400).
			Vector2 boundarySize = Utils.getBoundarySize(displayPanel.transform.parent);
			string thereIsNoData = Utils.getString("S_NO_DATA");
			GameObject lblNoData = Utils.createTextGameObject(thereIsNoData, MyColor.textColor, fontSize: 32);
			lblNoData.SetSize(new Vector2(400, 50));
			lblNoData.transform.SetParent (displayPanel.transform);
			lblNoData.transform.localPosition = new Vector2(boundarySize.x/2, -boundarySize.y/2);
		}
	}

	/// <summary>
	/// Both symbols are hidden first so that each mode turns on exactly the one it uses: text for
	/// Default, Level and Race, a tinted icon for Favorite and GrowPts.
	/// </summary>
	void updateSortingSymbol() {
		if (btnSorting == null) {
			return;
		}

        GameObject symbol_image = btnSorting.transform.Find("Image").gameObject;
        GameObject symbol_text = btnSorting.transform.Find("Text").gameObject;

        // 시작할 때ㅇ는 둘다 꺼놓는다
        symbol_image.SetActive(false);
        symbol_text.SetActive(false);

		switch (sortingMode) {

		case SortingMode.Default:
            Utils.changeText(symbol_text, "Time");
            symbol_text.SetActive(true);
			break;

		case SortingMode.Favorite:
            Sprite s_favorite = Utils.getSpriteFromSheet("icon_favorite");
            Utils.changeImage(symbol_image, s_favorite);
            Utils.setColor(symbol_image, MyColor.red);

			symbol_image.SetActive (true);
			break;

		case SortingMode.GrowPts:
			Sprite s_growpts = Utils.getSpriteFromSheet ("icon_star");

            Utils.changeImage(symbol_image, s_growpts);
            Utils.setColor(symbol_image, MyColor.yellow);
			symbol_image.SetActive (true);
			break;

		case SortingMode.Level:
            Utils.changeText(symbol_text, "LV");

			symbol_text.SetActive (true);
			break;

		case SortingMode.Race:
            Utils.changeText(symbol_text, "Race");
			symbol_text.SetActive (true);
			break;

		}
	}

	/// <summary>
	/// Handles one monster per call and then starts a fresh instance for the next one, so blocks
	/// appear across frames. Blocks are square, with width = floor(panel width / columns). For
	/// example, a width of 703 with 5 columns gives 140 per block and gapX = (703 - 700) / 4 =
	/// 0.75.
	/// </summary>
	protected virtual IEnumerator showNextData() {

		RectTransform cprt = displayPanel.GetComponent<RectTransform> ();
		float cw = cprt.sizeDelta.x;
		int numberPerRow = 5;
		if (func == Function.Handbook) {
			numberPerRow = 4;
		}

		int width = (int)cw / numberPerRow;
		int height = width;
		float gapX = (cw - width * numberPerRow) / (numberPerRow-1);

		if ((remainList != null) && (remainList.Count > 0)) {
			// The front item is used here and removed further down, after its block is fully set
			// up.
			Monster m = remainList [0];

			GameObject gobj = Instantiate (templateBlock);
            gobj.name = "MonsterBlock";

			gobj.transform.SetParent(displayPanel.transform);
			gobj.SetActive (true);

			tmpBlock = gobj;

			// destroy reference picture
			Transform refpic = gobj.transform.Find("pic_ref");
			if (refpic != null) {
				GameObject.Destroy(refpic.gameObject);
			}

			MonsterBlock block = gobj.GetComponent<MonsterBlock> ();
			block.dataobj = m;

			GameObject picture = m.createImageObj(114, "Picture");
            picture.transform.SetParent(gobj.transform);
            // As the first sibling the picture is drawn beneath the icons and labels. The offsets
            // inset it by 3 and shift it up by 20, giving offsetMin (3, 23) and offsetMax (-3,
            // 17).
            picture.transform.SetAsFirstSibling();
			if (picture != null) {
				RectTransform rt_img = picture.GetComponent<RectTransform> ();
                rt_img.localScale = new Vector2(1, 1);
                float padding = 3;
                float offsetY = 20;

                rt_img.offsetMin = new Vector2(padding, padding + offsetY);
                rt_img.offsetMax = new Vector2(-padding, -padding + offsetY);

				// Creature types not yet unlocked are drawn as filled silhouettes and flagged
				// bLocked, which makes selectMonster refuse them.
				if ((func == Function.Handbook) && (!GameData.instance.isUnlockedCreatureType(m.type))) {
                    Utils.fillColor(picture.transform.Find("Body").gameObject);
                    Utils.fillColor(picture.transform.Find("Hands").gameObject);
                    Utils.fillColor(picture.transform.Find("Legs").gameObject);
                    Utils.fillColor(picture.transform.Find("Head").gameObject);

					block.bLocked = true;
				}

                Transform lblLv = gobj.transform.Find("Level");
                if (lblLv != null) {
                    if (func == Function.Handbook) {
                        lblLv.gameObject.SetActive(false);
                    } else {
                        Utils.changeText(lblLv, "Lv " + m.level);
                        lblLv.gameObject.SetActive(!bShowingInfo);
                    }
                }
                else
                {
                    Utils.logWarning("cannot find level text object");
                }

                Transform iconFavorite = gobj.transform.Find("Favorite Icon");

                if (iconFavorite != null)
                {
                    if (func == Function.Handbook) {
                        iconFavorite.gameObject.SetActive(false);
                    } else {
                        iconFavorite.gameObject.SetActive(m.bFavorite);
                    }
                }
                else 
                {
                    Utils.logWarning("cannot find favorite icon object");
                }

				// stronger icon
				GameObject iconStronger = gobj.transform.Find("Stronger Icon").gameObject;
				if (m.isStronger()) {
					iconStronger.SetActive(true);
                    // The super icon wins over the stronger icon when both apply.
                    Sprite logoSprite = m.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                    Utils.changeImage(iconStronger, logoSprite);
				} else {
					iconStronger.SetActive(false);
				}

				Transform symbolMax = gobj.transform.Find("Max Symbol");
				if (symbolMax != null) {
					symbolMax.gameObject.SetActive(m.isLevelExceed());
				}

                GameObject namePanel = gobj.transform.Find("Name Panel").gameObject;
                GameObject lblName = namePanel.transform.Find("Text").gameObject;
                namePanel.SetActive(bShowingInfo);
                Utils.changeText(lblName, m.getName());

                GameObject wepPanel = gobj.transform.Find("Weapon Panel").gameObject;
                wepPanel.SetActive(bShowingInfo);
                if (m.weapon != null)
                {
                    Sprite sprWeapon = m.weapon.getSprite();
                    GameObject imgWeapon = wepPanel.transform.Find("Image").gameObject;
                    Utils.changeImage(imgWeapon, sprWeapon);

                    GameObject panel = wepPanel.transform.Find("Panel").gameObject;
                    GameObject txtobj = panel.transform.Find("Text").gameObject;
                    Utils.changeText(txtobj, m.weapon.getName());
                    Utils.setColor(txtobj, m.weapon.getColorByAttrCount());
                }

				// Anchor and pivot sit at the top-left, so x grows to the right and y goes
				// negative downward from the panel's top edge.
				RectTransform rt = gobj.GetComponent<RectTransform> ();
				rt.sizeDelta = new Vector2 (width, height);
				rt.localScale = new Vector2 (1, 1);
				rt.anchorMin = new Vector2 (0, 1);
				rt.anchorMax = new Vector2 (0, 1);
				rt.pivot = new Vector2 (0, 1);

				// Slot from placement order: with 5 columns, the eighth block (total 7) lands in
				// column 2 of row 1, at y = -140 when the height is 140.
				int col = total % numberPerRow;
				int row = total / numberPerRow;

				float x = col * width + (gapX*(col-1));
				float y = -row * height;
				rt.localPosition = new Vector2 (x, y);

				// The counter rises and the list shrinks before the yield, so the next instance
				// sees the updated state.
				total++;
				remainList.RemoveAt (0);

				if ((func == Function.Normal) && (m.bNew)) {
					GameObject symbolNew = block.transform.Find("New Symbol").gameObject;					
					symbolNew.SetActive(true);
				}

				// Waits one frame before chaining to the next block, which keeps large lists from
				// building all at once.
				yield return new WaitForSeconds(0);

				StartCoroutine (showNextData ());
			}

			// In blacklist mode, blocks already in the equipment's blacklist start out marked and
			// selected.
			if ((func == Function.PickBlacklist) && (relatedEq.isContainBlacklist(m))) {
				showBlacklistMonsterBlock(gobj);
				block.bSelected = true;
			}

		} else {						
			didFinishShowData ();
		}

		// Every instance resizes the panel, so the scroll height grows with the blocks. Rows are
		// rounded up: 7 blocks in 5 columns give 2 rows, or 280 high at width 140.
		int rows = total / numberPerRow;
		if (total % numberPerRow > 0) {
			rows += 1;
		}

		float totalHeight = rows * width;

		cprt.sizeDelta = new Vector2 (cprt.sizeDelta.x, totalHeight);
	}

	/// <summary>
	/// Subclasses can override this to act once the grid is complete.
	/// </summary>
	protected virtual void didFinishShowData() {
		if (bSorting) {
			bSorting = false;
		}
	}

	/// <summary>
	/// The tapped button is taken from the EventSystem's current selection and must carry a
	/// MonsterBlock. What follows depends on the mode: Normal opens info and clears the new mark,
	/// Handbook opens the handbook entry unless locked, PickBlacklist toggles the block, and
	/// Drawing opens the drawing dialog.
	/// </summary>
	public virtual void selectMonster() {
		GameObject btn = EventSystem.current.currentSelectedGameObject;
		MonsterBlock block = btn.GetComponent<MonsterBlock> ();

		selectedMonster = block.dataobj;

        SoundManager.play("beep");

		switch (func) {
		case Function.Normal:	

			// Clearing bNew hides the block's marker and refreshes the toolbar, which can also
			// reflect new monsters.
			if (selectedMonster.bNew) {
				GameObject symbolNew = block.gameObject.transform.Find("New Symbol").gameObject;
				symbolNew.SetActive(false);
				selectedMonster.bNew = false;

				if (GameScene.instance != null) {
					GameScene.instance.updateToolbar();
				}
			}

			scene.showMonsterInfo (selectedMonster, ItemInfoDialog.Mode.ViewFromList);
			break;

		case Function.Handbook:
			if (GameScene.instance != null) {
				if (block.bLocked) {
					scene.growl("S_GROWL_MONSTER_IS_LOCKED");
					SoundManager.play("error");
				} else {
					GameScene.instance.showMonsterHandbookDlg (selectedMonster);
				}
			}
			break;

		case Function.PickBlacklist:
			if ((GameScene.instance != null) && (relatedEq != null)) {
				// The icon and the equipment's blacklist are updated together with the toggle, so
				// they stay in step with bSelected.
				block.bSelected = !block.bSelected;
				Monster m = block.dataobj;
				if (block.bSelected) {
					showBlacklistMonsterBlock(btn);
					relatedEq.addBlacklist(m);
				} else {
                    hideBlacklistMonsterBlock(btn);
					relatedEq.removeBlacklist(m);
				}
			}
			break;

        case Function.Drawing:
            if (GameScene.instance != null) {
                GameScene.instance.showDrawMonsterDialog(selectedMonster);
            }
            break;
		}
	}

	/// <summary>
	/// The index counts every child of displayPanel in creation order, which follows the sorted
	/// order. When the list is empty the only child is the no-data label.
	/// </summary>
	public GameObject getBlockAt(int index) {
		if (displayPanel.transform.childCount > index) {
			return displayPanel.transform.GetChild (index).gameObject;
		}

        Utils.logWarning ("the index exceeds the children count... index: " + index + ", children count: " + displayPanel.transform.childCount);
		return null;
	}

	/// <summary>
	/// Matches by reference with a linear scan over the panel's children, and returns null when no
	/// block holds that monster.
	/// </summary>
	public GameObject getBlockByData(Monster data) {
		foreach (Transform t in displayPanel.transform) {
			MonsterBlock block = t.GetComponent<MonsterBlock>();
			if (block != null) {
				if (block.dataobj == data) {
					return block.gameObject;
				}
			}
		}

		return null;
	}

	protected void highlightMonsterBlock(GameObject block) {
        Color32 highlightColor = new Color32(255, 171, 88, 255);
        Utils.setColor(block, highlightColor);			
	}

	/// <summary>
	/// An alpha of 0 makes the block background fully transparent; unselectAllMonsterBlocks uses
	/// the same color.
	/// </summary>
	protected void unhighlightMonsterBlock(GameObject block) {
		// highlight 해제
        Color32 dimColor = new Color32(43, 43, 43, 0);
        Utils.setColor(block, dimColor);			
	}

	protected void showBlacklistMonsterBlock(GameObject block) {
		Transform t = block.transform.Find ("Blacklist Icon");
		if (t != null) {
			t.gameObject.SetActive (true);
		}
	}

	protected void hideBlacklistMonsterBlock(GameObject block) {
		Transform t = block.transform.Find ("Blacklist Icon");
		if (t != null) {
			t.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Refreshes the existing blocks in place instead of rebuilding the grid.
	/// </summary>
	public void doViewInfo() {
		bShowingInfo = !bShowingInfo;

		updateByShowingInfo();
	}

	/// <summary>
	/// Cycles Default → Favorite → GrowPts → Level → Race → Default, saves the choice, and rebuilds
	/// the grid in the new order.
	/// </summary>
	public void doSorting() {
		bSorting = true;
		sortingMode = (SortingMode)((int)sortingMode+1);
		if (sortingMode >= SortingMode.MAX) {
			sortingMode = SortingMode.Default;
		}

		UserPref.setMonsterListSortingMode ((int)sortingMode);

		updateDisplay ();
		updateSortingSymbol ();
	}

	/// <summary>
	/// Only blocks carrying a MonsterBlock are touched, so the no-data label is skipped. Each block
	/// must have Name Panel, Weapon Panel and Level children.
	/// </summary>
	protected void updateByShowingInfo() {
		Color c = bShowingInfo ? MyColor.skyblue : MyColor.white;
		if (btnViewInfo != null) {
			Utils.setColor (btnViewInfo, c);
		}

		// 현재 display panel에 있는 몬스터 블럭을 업데이트한다
		foreach (Transform t in displayPanel.transform) {
			MonsterBlock block = t.GetComponent<MonsterBlock>();
			if (block != null) {
				Monster m = block.dataobj;
				GameObject gobj = t.gameObject;

                GameObject namePanel = gobj.transform.Find("Name Panel").gameObject;
                GameObject wepPanel = gobj.transform.Find("Weapon Panel").gameObject;

                namePanel.SetActive(bShowingInfo);
                if (m.weapon != null) {
                    wepPanel.SetActive(bShowingInfo);
                }

				Transform lblLv = gobj.transform.Find("Level");
				lblLv.gameObject.SetActive(!bShowingInfo);

                float opacity = bShowingInfo ? 0.2f : 1.0f;
                updatePictureOpacity(gobj, opacity);
			}
		}
	}

    /// <summary>
    /// The block needs a Picture child with Head, Hands, Legs, Body and Cust children. If Find
    /// returns null for any of them, reading .gameObject throws a NullReferenceException.
    /// </summary>
    public void updatePictureOpacity(GameObject block, float opacity)
    {
        GameObject picture = block.transform.Find("Picture").gameObject;

        GameObject head = picture.transform.Find("Head").gameObject;
        GameObject hands = picture.transform.Find("Hands").gameObject;
        GameObject legs = picture.transform.Find("Legs").gameObject;
        GameObject body = picture.transform.Find("Body").gameObject;
        GameObject cust = picture.transform.Find("Cust").gameObject;

        Utils.setOpacity(head, opacity);
        Utils.setOpacity(hands, opacity);
        Utils.setOpacity(legs, opacity);
        Utils.setOpacity(body, opacity);
        Utils.setOpacity(cust, opacity);
    }

    /// <summary>
    /// The monster must have a block in the panel; otherwise getBlockByData returns null and the
    /// next line throws.
    /// </summary>
    public void updateMonsterBlockName(Monster monster)
    {
        GameObject block = getBlockByData(monster);
        GameObject namePanel = block.transform.Find("Name Panel").gameObject;
        GameObject lblName = namePanel.transform.Find("Text").gameObject;

        Utils.changeText(lblName, monster.getName());
    }

	/// <summary>
	/// Only the two pick modes respond, opening info for the block under the current UI selection;
	/// the null checks let a press over empty space do nothing.
	/// </summary>
	protected virtual void didLongPressed() {

		if ((func == Function.PickTeammate) || (func == Function.PickBlacklist)) {
			GameObject btn = Utils.getSelectedGUI ();
			if (btn != null) {
				MonsterBlock block = btn.GetComponent<MonsterBlock> ();
				if (block != null) {
					Monster selected = block.dataobj;
					if (selected != null) {
						selectedMonster = selected;
						scene.showMonsterInfo (selected);
					}
				}
			}
		}

	}

	/// <summary>
	/// Returns false only for a null object; the object must carry a MonsterBlock.
	/// </summary>
	protected virtual bool selectMonsterBlock(GameObject gobj) {
		if (gobj == null) {
			logWarning ("block is null!!");
			return false;
		}

		MonsterBlock block = gobj.GetComponent<MonsterBlock> ();
		block.bSelected = true;

		highlightMonsterBlock (gobj);

		return true;
	}

	protected virtual bool unselectMonsterBlock(GameObject gobj) {
		if (gobj == null) {
			logWarning ("block is null!!");
			return false;
		}

		MonsterBlock block = gobj.GetComponent<MonsterBlock> ();

		block.bSelected = false;

		unhighlightMonsterBlock (gobj);

		return true;
	}

	protected virtual void unselectAllMonsterBlocks() {
		foreach (Transform t in this.displayPanel.transform) {
			GameObject gobj = t.gameObject;
			MonsterBlock block = gobj.GetComponent<MonsterBlock> ();
			if (block != null) {
				block.bSelected = false;

				Color32 c = new Color32 (43, 43, 43, 0);
				Utils.setColor (gobj, c);
			}
		}
	}
}
