/*
 * Tints a skill block orange to highlight it, or gray to restore it.
 */
using UnityEngine;

public class SkillBlock : MonoBehaviour {
    public PlayerSkill.Type skillType;

    public void highlight() {
        Utils.setColor(gameObject, MyColor.orange);
    }

    public void restoreColor() {
        Utils.setColor(gameObject, MyColor.gray);
    }
}
