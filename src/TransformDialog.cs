using UnityEngine;

/// <summary>
/// Transformer panel: the player picks a target item and an additive of the same kind, type and
/// level from the shop's items; the transformer then consumes the additive and raises the target's
/// extra attribute. The picks come back from the item list through didSelectItem.
/// </summary>
public class TransformDialog : MyDialog
{
	public GameObject targetSlot;
	public GameObject additiveSlot;
	public GameObject btnTransform;

	private Item targetItem;
	private Item additiveItem;
	private ItemInfoDialog.Mode pickingMode = ItemInfoDialog.Mode.Unknown;

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect)) {
			Utils.changeText(lblTitle, Equipment.getNameByTypeAndLevel(Equipment.Type.Transformer, 1));

			targetItem = null;
			additiveItem = null;
			pickingMode = ItemInfoDialog.Mode.Unknown;
			updateDisplay();
			return true;
		}
		return false;
	}

	public Item getTargetItem()
	{
		return targetItem;
	}

	public void doPickTarget()
	{
		pickingMode = ItemInfoDialog.Mode.PickForTransformTarget;
		GameScene.instance.showAllItemListDlg(pickingMode);
	}

	public void doPickAdditive()
	{
		// The additive list is filtered by the target, so the target comes first.
		if (targetItem == null) {
			SoundManager.playError();
			scene.alert("S_ALERT_TRANSFORMER_CHOOSE_TARGET_FIRST");
			return;
		}

		pickingMode = ItemInfoDialog.Mode.PickForTransformAdditive;
		GameScene.instance.showAllItemListDlg(pickingMode);
	}

	/// <summary>
	/// Called by GameScene.didChooseItem with the item picked from the list for the slot that
	/// opened it.
	/// </summary>
	public void didSelectItem(Item item)
	{
		if (item == null) {
			logWarning("item is null!");
			return;
		}

		if (pickingMode == ItemInfoDialog.Mode.PickForTransformTarget) {
			targetItem = item;
			// An additive that no longer matches the new target is dropped.
			if (additiveItem != null && (additiveItem == targetItem || !isMatched(targetItem, additiveItem))) {
				additiveItem = null;
			}
		} else if (pickingMode == ItemInfoDialog.Mode.PickForTransformAdditive) {
			if (item == targetItem || !isMatched(targetItem, item)) {
				SoundManager.playError();
				scene.alert("S_ALERT_TRANSFORMER_WRONG_ADDITIVE");
				return;
			}
			additiveItem = item;
		}

		pickingMode = ItemInfoDialog.Mode.Unknown;
		updateDisplay();
	}

	public void doTransform()
	{
		if (targetItem == null || additiveItem == null) {
			SoundManager.playError();
			scene.alert("S_ALERT_TRANSFORMER_ITEMS_NOT_READY");
			return;
		}

		EquipmentSprite eqs = GameScene.instance.selectedEQ;
		if (eqs == null || eqs.dataobj.type != Equipment.Type.Transformer) {
			logWarning("there is no selected transformer!");
			return;
		}

		// The transformer hides both items from their racks while it works and finishes after its
		// operating time.
		eqs.setChosenItem(targetItem);
		eqs.addOtherItem(additiveItem);
		eqs.startOperating();
		SoundManager.play("machine", 0f, true);

		targetItem = null;
		additiveItem = null;
		hide();
	}

	private bool isMatched(Item target, Item other)
	{
		return target != null && other != null
			&& other.kind == target.kind
			&& other.level == target.level
			&& Item.getType(other) == Item.getType(target);
	}

	private void updateDisplay()
	{
		showItemInSlot(targetSlot, targetItem);
		showItemInSlot(additiveSlot, additiveItem);

		if (targetItem != null && additiveItem != null) {
			Utils.enableButton(btnTransform);
		} else {
			Utils.disableButton(btnTransform);
		}
	}

	private void showItemInSlot(GameObject slot, Item item)
	{
		if (slot == null) {
			return;
		}

		if (item != null) {
			Sprite sprite = Utils.getSpriteFromSheet(item.getSpriteFilename(), Const.ITEM_SPRITE_SHEET_NAME);
			Utils.changeImage(slot, sprite);
			Utils.setOpacity(slot, 1f);
		} else {
			Utils.setOpacity(slot, 0.3f);
		}
	}
}
