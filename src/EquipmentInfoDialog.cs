using UnityEngine;

/// <summary>
/// Information card for a placed piece of shop equipment: its picture, name, level, what it does,
/// and how often customers used it and paid for it.
/// </summary>
public class EquipmentInfoDialog : MyDialog
{
	public GameObject lblDesc;
	public GameObject lblLevel;
	public GameObject lblVisitCount;
	public GameObject lblIncome;

	private Equipment dataobj;

	public void show(Equipment eq)
	{
		if (eq == null) {
			logWarning("the equipment is null!");
			return;
		}

		dataobj = eq;

		if (show(AnimationMode.Slide)) {
			Utils.changeText(lblTitle, dataobj.getName());

			if (icon != null) {
				Utils.changeImage(icon, dataobj.getSprite());
				adjustIconSize();
			}

			Utils.changeText(lblDesc, dataobj.getDesc());
			Utils.changeText(lblLevel, Utils.getString("S_LEVEL") + ": " + dataobj.level);
			Utils.changeText(lblVisitCount, Utils.getString("S_EQ_VISIT_COUNT") + ": " + dataobj.visitCount);
			Utils.changeText(lblIncome, Utils.getString("S_EQ_INCOME") + ": " + dataobj.income);
		}
	}
}
