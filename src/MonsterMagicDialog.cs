/*
 * Shows a monster's magics as a vertical list of blocks. show rejects a null monster and changes
 * nothing unless the base dialog opens. It then clears the panel, sorts the magic types, builds
 * one block per type with createMagicBlock and stacks them, then sets the panel height. Each block
 * stores its type in custValue, so doSelectMagicBlock can look up the level again in the monster
 * set by show and alert the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonsterMagicDialog : MyDialog
{
	public GameObject viewport;

    Monster monster = null;
	float totalHeight = 0;

	protected override void Start ()
	{
		base.Start ();
        templateBlock.SetActive(false);

        Utils.changeText (lblTitle, Utils.getString ("S_MAGIC_LIST_DLG_TITLE"));
	}

    public bool show(Monster m, MyScene scene) {
        if (m == null) {
            Utils.logWarning("!!!!!!! there is no monster object!");
            return false;
        }

        if (!base.show(MyDialog.AnimationMode.Slide)) {
            return false;
        }

        monster = m;
        this.scene = scene;
	
		Utils.removeAllChildren (displayPanel);

		displayPanel.transform.localPosition = new Vector2 (0f, 0f);
		RectTransform rt = displayPanel.GetComponent<RectTransform> ();
		rt.sizeDelta = new Vector2 (0, 0);

		// Sorting by the enum value gives the same order each time the dialog opens.
		List<Magic.Type> l = monster.magics.Keys.ToList();
		l.Sort();

		int total = 0;
		totalHeight = 0;
		float margin = 7;

		float blockHeight = 0;

        foreach (Magic.Type t in l) {
            int level = monster.magics[t];

			GameObject obj = createMagicBlock(t, level);

            // Each block moves down by its height plus a margin of 7. The total height uses the
            // last block's height, which assumes all blocks are the same height. For example,
            // three 100-high blocks sit at 0, -107 and -214, and the panel gets 321 + 3 = 324.
            blockHeight = Utils.getBoundarySize(obj).y;

			obj.transform.localPosition = new Vector2 (0f, total * -(blockHeight+margin));
            total++;
        }

		totalHeight = total * (blockHeight+margin);

        if (displayPanel != null) {
            rt = displayPanel.GetComponent<RectTransform> ();
            rt.SetHeight (totalHeight+3);
        }

		return true;
	}
		
	/// <summary>
	/// Each value label is moved so that it starts exactly where its field label ends: x = field x
	/// + the field's measured text width.
	/// </summary>
	private GameObject createMagicBlock(Magic.Type type, int level) {
		
		GameObject obj = Instantiate (templateBlock);
		obj.name = "magic block";

		obj.transform.SetParent (displayPanel.transform);
		obj.transform.localScale = new Vector2 (1f, 1f);
		obj.SetActive (true);

		Magic m = Magic.getInstance (type, level);

        MyObject myObj = obj.GetComponent<MyObject>();
        // The type is kept as an int on the block so doSelectMagicBlock can rebuild the Magic on a
        // tap.
        myObj.custValue = (int)type;

		GameObject icon = obj.transform.Find ("Icon").gameObject;
		string sprName = m.getIconName ();
		Sprite s = Utils.getSpriteFromSheet (sprName);
		Utils.changeImage (icon, s);

		GameObject lblName = obj.transform.Find ("Name").gameObject;
		Utils.changeText (lblName, m.name);

		GameObject lblLevelField = obj.transform.Find ("Level Field").gameObject;
		Utils.changeText (lblLevelField, Utils.getString ("S_LEVEL") + ": ");
		float width = Utils.getActualWidth (lblLevelField);

		GameObject lblLevelValue = obj.transform.Find ("Level Value").gameObject;
		Utils.changeText (lblLevelValue, m.level.ToString ());
		Vector3 p = lblLevelValue.transform.localPosition;
		p.x = lblLevelField.transform.localPosition.x + width;
		lblLevelValue.transform.localPosition = p;

		GameObject lblManaCostField = obj.transform.Find ("Mana Cost Field").gameObject;
		Utils.changeText (lblManaCostField, Utils.getString ("S_MP_COST") + ": ");
		width = Utils.getActualWidth (lblManaCostField);

		GameObject lblManaCostValue = obj.transform.Find ("Mana Cost Value").gameObject;
		Utils.changeText (lblManaCostValue, m.getActualManaCost ().ToString ());
		p = lblManaCostValue.transform.localPosition;
		p.x = lblManaCostField.transform.localPosition.x + width;
		lblManaCostValue.transform.localPosition = p;

		GameObject lblCooldownValue = obj.transform.Find ("Cooldown Value").gameObject;
		Utils.changeText (lblCooldownValue, m.cooldownTime.ToString ());

		return obj;
	}

	/// <summary>
	/// The type read from the tapped block must still be a key in monster.magics; otherwise the
	/// dictionary lookup throws KeyNotFoundException.
	/// </summary>
	public void doSelectMagicBlock () {
        GameObject btn = EventSystem.current.currentSelectedGameObject;
		
		if (btn != null) {
            MyObject myObj = btn.GetComponent<MyObject>();
            Magic.Type t = (Magic.Type)myObj.custValue;
            int level = monster.magics[t];
			Magic m = Magic.getInstance (t, level);
			string desc = m.getDescription ();

			scene.alert (desc);

		}
	}
}
