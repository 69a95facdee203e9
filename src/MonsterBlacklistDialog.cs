/*
 * Adapts the monster list for picking a blacklist tied to one piece of equipment. show stores the
 * function and the equipment before the base show, shows a long-press tip for the first few
 * openings, and shows the equipment icon and its target label. doSwitchTarget cycles the
 * equipment's target type and refreshes that label.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterBlacklistDialog : MonsterListDialog
{
    public GameObject lblTargetField;
    public GameObject lblTargetValue;

    protected override void initText()
    {
        string text = Utils.getString("S_EQUIPMENT_TARGET_FIELD")+":";
        Utils.changeText(lblTargetField, text);
    }

    public bool show(Equipment aEquipment)
    {
        // Both values are already set when the base dialog runs its show.
        func = Function.PickBlacklist;
        relatedEq = aEquipment;

        if (base.show(AnimationMode.Slide))
        {
            int conut = GameData.instance.increaseTipCount("S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO", 99);
            // The tip appears while the returned count is at most 5, which means the first five
            // openings.
            if (conut <= 5)
            {
                scene.growl("S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO");
            }

            // icon
            Sprite iconSP = relatedEq.getSprite();
            Utils.changeImage(icon, iconSP);
            adjustIconSize();

            // target text
            updateTargetText();

            return true;
        }

        return false;
    }

    private void updateTargetText()
    {
        if(relatedEq != null)
        {
            string text = null;
            switch (relatedEq.targetType)
            {
                case Equipment.TargetType.All:
                    text = Utils.getString("S_EQUIPMENT_TARGET_ALL");
                    break;
                case Equipment.TargetType.Vip:
                    text = Utils.getString("S_EQUIPMENT_TARGET_VIP");
                    break;
                case Equipment.TargetType.Normal:
                    text = Utils.getString("S_EQUIPMENT_TARGET_NORMAL");
                    break;
                default:
                    break;
            }
            // A target type not covered above leaves text as null.
            Utils.changeText(lblTargetValue, text);
        }
    }

    public void doSwitchTarget()
    {
        if(relatedEq != null)
        {
            // The type moves to the next enum value and wraps back to All once it passes Normal.
            relatedEq.targetType += 1;
            if(relatedEq.targetType > Equipment.TargetType.Normal)
            {
                relatedEq.targetType = Equipment.TargetType.All;
            }
            updateTargetText();
        }
    }
}
