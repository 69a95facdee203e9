using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lists the unlocked attributes a customer's item can still take. Picking one sends the player
/// to the enchanter; GameScene.onFinishEnchatingItem charges the customer's gold and the player's
/// materials when the work is done.
/// </summary>
public class EnchantItemDialog : MyDialog
{
	private const int MAX_ENCHANT_CAPACITY = 10;

	private Item item;
	private List<ItemAttr.Type> dataList = new List<ItemAttr.Type>();

	protected override void Awake()
	{
		base.Awake();

		templateBlock.SetActive(false);
	}

	public void show(Item aItem)
	{
		if (aItem == null) {
			logWarning("the item is null!");
			return;
		}

		item = aItem;

		if (show(AnimationMode.Slide)) {
			Utils.changeText(lblTitle, Utils.getString("S_ENCHANT_ITEM_DLG_TITLE", item.getName()));

			updateDisplay();
			displayPanel.transform.localPosition = new Vector2(0, 0);
		}
	}

	/// <summary>
	/// Blocks are added in list order, so a block's sibling index is its index in dataList.
	/// </summary>
	private void updateDisplay()
	{
		Utils.removeAllChildren(displayPanel);
		dataList.Clear();

		int capacity = item.getAttrConsumedCapacity();
		foreach (ItemAttr.Type type in ItemAttr.getAllTypeList()) {
			if (!GameData.instance.isUnlockedItemAttrType(type)) {
				continue;
			}
			// Each attribute goes on an item once, and the total capacity is 10.
			if (hasAttr(type) || capacity + ItemAttr.getConsumedEnchantCapacity(type) > MAX_ENCHANT_CAPACITY) {
				continue;
			}
			dataList.Add(type);
		}

		float blockHeight = Utils.getBoundarySize(templateBlock).y;
		for (int i = 0; i < dataList.Count; i++) {
			ItemAttr.Type type = dataList[i];

			GameObject block = (GameObject) Instantiate(templateBlock);
			block.name = "Attribute Block";
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = new Vector2(1f, 1f);
			block.transform.localPosition = new Vector2(0, -i * blockHeight);
			block.SetActive(true);

			Transform nameTr = block.transform.Find("Name");
			if (nameTr != null) {
				Utils.changeText(nameTr.gameObject, ItemAttr.getName(type, true));
			}

			Transform costTr = block.transform.Find("Cost");
			if (costTr != null) {
				Utils.changeText(costTr.gameObject, item.getEnchantCost(type).ToString());
			}

			ItemMaterial.Type matType = ItemAttr.getRequiredMaterialType(type);
			Transform matTr = block.transform.Find("Material");
			if (matTr != null && matType != ItemMaterial.Type.Unknown) {
				Utils.changeImage(matTr.gameObject, ItemMaterial.getSpriteByType(matType));
			}

			Transform matNumTr = block.transform.Find("Material Number");
			if (matNumTr != null) {
				int have = GameData.instance.getMaterialNumber(matType);
				Utils.changeText(matNumTr.gameObject, have + "/" + item.getEnchantMaterialNumber(type));
			}
		}

		if (dataList.Count == 0) {
			string reminder = Utils.getString("S_NO_ITEMS");
			GameObject reminderText = Utils.createTextGameObject(reminder, MyColor.textColor, 32);
			reminderText.transform.SetParent(displayPanel.transform);
			reminderText.transform.localPosition = new Vector2(0, 0);
		}
	}

	private bool hasAttr(ItemAttr.Type type)
	{
		foreach (ItemAttr attr in item.attrList) {
			if (attr.type == type) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs from an attribute block's button; the pressed block is the EventSystem's current
	/// selection.
	/// </summary>
	public void doSelectAttr()
	{
		int index = getPressedBlockIndex();
		if (index >= 0 && index < dataList.Count) {
			enchant(dataList[index]);
		}
	}

	private void enchant(ItemAttr.Type attrType)
	{
		GameScene gameScene = GameScene.instance;
		if (gameScene == null || item == null) {
			return;
		}

		// The same checks as onFinishEnchatingItem, made before the player walks over.
		int cost = item.getEnchantCost(attrType);
		if (item.owner == null || item.owner.tmpMoney < cost) {
			SoundManager.playError();
			scene.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
			return;
		}

		ItemMaterial.Type matType = ItemAttr.getRequiredMaterialType(attrType);
		if (GameData.instance.getMaterialNumber(matType) < item.getEnchantMaterialNumber(attrType)) {
			SoundManager.playError();
			scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
			return;
		}

		MonsterSprite ms = gameScene.findMonsterSpriteByData(item.owner);
		if (ms == null) {
			logWarning("cannot find monster sprite!");
			return;
		}

		EquipmentSprite es = ms.getTargetEquipment();
		if (es == null || es.dataobj.type != Equipment.Type.Enchanter) {
			logWarning("wrong target equipment!");
			return;
		}

		Player player = scene.getPlayer();
		player.setOperatingEquipment(es);
		player.setCraftingItem(item, Const.CraftingItemType.EnchantingItem, attrType);

		hide();
		gameScene.hideMonsterInfo();
	}
}
