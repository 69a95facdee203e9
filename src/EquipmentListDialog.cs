using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Catalogue of shop equipment. Each type the player's level reaches is marked as viewed when
/// shown; buying one pays its price and puts it into the stash, from where edit mode places it.
/// </summary>
public class EquipmentListDialog : MyDialog
{
	private List<Equipment> dataList = new List<Equipment>();

	protected override void Awake()
	{
		base.Awake();

		templateBlock.SetActive(false);
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect)) {
			Utils.changeText(lblTitle, Utils.getString("S_EQUIPMENT_LIST_DLG_TITLE"));

			updateDisplay();
			displayPanel.transform.localPosition = new Vector2(0, 0);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Blocks are added in list order, so a block's sibling index is its index in dataList.
	/// </summary>
	public void updateDisplay()
	{
		Utils.removeAllChildren(displayPanel);
		dataList = Equipment.getAllAvailableEquipments();

		int playerLevel = GameData.instance.playerData.level;
		float blockHeight = Utils.getBoundarySize(templateBlock).y;

		for (int i = 0; i < dataList.Count; i++) {
			Equipment eq = dataList[i];

			GameObject block = (GameObject) Instantiate(templateBlock);
			block.name = "Equipment Block";
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = new Vector2(1f, 1f);
			block.transform.localPosition = new Vector2(0, -i * blockHeight);
			block.SetActive(true);

			bool bAvailable = playerLevel >= eq.getRequiredLevel();

			Transform imgTr = block.transform.Find("Image");
			if (imgTr != null) {
				Utils.changeImage(imgTr.gameObject, eq.getSprite());
				if (!bAvailable) {
					Utils.grayscale(imgTr.gameObject);
				}
			}

			Transform nameTr = block.transform.Find("Name");
			if (nameTr != null) {
				Utils.changeText(nameTr.gameObject, eq.getName());
			}

			Transform descTr = block.transform.Find("Desc");
			if (descTr != null) {
				string desc = bAvailable ? eq.getDesc() : Utils.getString("S_REQUIRED_LEVEL", eq.getRequiredLevel());
				Utils.changeText(descTr.gameObject, desc);
			}

			Transform priceTr = block.transform.Find("Price");
			if (priceTr != null) {
				Utils.changeText(priceTr.gameObject, eq.getPrice().ToString());
			}

			// What the player can see now no longer counts as new on the toolbar badge.
			if (bAvailable) {
				GameData.instance.setEquipmentTypeAsViewed(eq.type, eq.level);
			}
		}

		RectTransform rt = displayPanel.GetComponent<RectTransform>();
		if (rt != null) {
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, dataList.Count * blockHeight);
		}
	}

	public GameObject getBlockAt(int index)
	{
		if (displayPanel.transform.childCount > index) {
			return displayPanel.transform.GetChild(index).gameObject;
		}

		Utils.logWarning("the index exceeds the children count... index: " + index + ", children count: " + displayPanel.transform.childCount);
		return null;
	}

	/// <summary>
	/// Runs from an equipment block's buy button; the pressed block is the EventSystem's current
	/// selection.
	/// </summary>
	public void doBuy()
	{
		int index = getPressedBlockIndex();
		if (index < 0 || index >= dataList.Count) {
			return;
		}
		buy(dataList[index]);
	}

	private void buy(Equipment proto)
	{
		// The basic tutorial (step 16) asks for a level 1 weapon rack and checkout counter; only those
		// two are sold then, once each.
		if (scene.bTutorialEnabled) {
			bool bAsked = (proto.type == Equipment.Type.WeaponRack || proto.type == Equipment.Type.CheckoutCounter) && proto.level == 1;
			if (scene.tutorial.state != 16 || !bAsked || GameData.instance.getEquipments(proto.type).Count > 0) {
				scene.showDisableUIMsg();
				return;
			}
		}

		int reqLevel = proto.getRequiredLevel();
		if (GameData.instance.playerData.level < reqLevel) {
			SoundManager.playError();
			scene.alert(Utils.getString("S_ALERT_EQUIPMENT_REQ_LEVEL", proto.getName(), reqLevel));
			return;
		}

		// The licence check stays in force: this equipment is sold only in the full version.
		if (proto.isReqFullVersion() && !GameManager.isFullVersion()) {
			SoundManager.playError();
			scene.alert("S_ALERT_REQ_FULL_VERSION");
			return;
		}

		int price = proto.getPrice();
		Sprite spGold = Utils.getSpriteFromSheet("icon_gold");
		string msg = Utils.getString("S_CONFIRM_BUY_EQUIPMENT", proto.getName());
		scene.confirmCust(msg, delegate {
			confirmedBuy(proto, price);
		}, null, spGold, price.ToString(), 50);
	}

	private void confirmedBuy(Equipment proto, int price)
	{
		if (!GameData.instance.playerData.decreaseMoney(price)) {
			SoundManager.playError();
			scene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
			return;
		}

		// Racks must be built as Rack, the same way GameData loads them.
		Equipment eq = proto.copy();
		if (proto.isRack()) {
			Rack rk = new Rack();
			rk.parseJSON(eq.toJSON());
			rk.init();
			eq = rk;
		}
		eq.bStashed = true;
		GameData.instance.addEquipment(eq);
		GameData.instance.setEquipmentTypeAsViewed(eq.type, eq.level);

		SoundManager.play("buy");
		scene.showPlayerInfo(true);
		scene.growl(Utils.getString("S_GROWL_EQUIPMENT_PUT_IN_STASH", eq.getName()));

		if (GameScene.instance != null) {
			GameScene.instance.updateToolbar();
		}

		// With both asked pieces bought, the tutorial goes on to placing them (step 17).
		if (scene.bTutorialEnabled && GameData.instance.getEquipments(Equipment.Type.WeaponRack).Count > 0 && GameData.instance.getEquipments(Equipment.Type.CheckoutCounter).Count > 0) {
			scene.showTutorial(17);
		}
	}
}
