/*
 * Shows a popup for one material type. Once the base slide-in show succeeds, it fills the picture,
 * title and description from the ItemMaterial lookups by type. It then moves the dialog next to
 * the reference point and keeps it on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MaterialInfoDialog : MyDialog
{
	public GameObject picture;
	public GameObject lblDesc;

    private ItemMaterial.Type matType;

	protected override void Awake()
	{
		base.Awake ();
	}

	public bool show(ItemMaterial.Type aMatType, Vector2 refPos)
	{
        matType = aMatType;

        if (!base.show(MyDialog.AnimationMode.Slide))
        {
            return false;
        }
        
        // picture
        Sprite sp = ItemMaterial.getSpriteByType(aMatType);
        if (sp != null)
        {
            Utils.changeImage(picture, sp);
        }

        // title
        string title = ItemMaterial.getNameByType(aMatType);
        Utils.changeText(lblTitle, title);

        // desc
        string desc = ItemMaterial.getDescByType(aMatType);
        Utils.changeText(lblDesc, desc);

        // move position
        float heightOffset = 80;
        Vector2 selfSize = Utils.getBoundarySize(this);
        Vector2 screenSize = Utils.getScreenSize();
        Vector2 toPos = refPos;
        // check x
        if (toPos.x + selfSize.x > screenSize.x)
        {
            toPos.x = screenSize.x - selfSize.x - 10;
        }
        // check y
        if (toPos.y - heightOffset > selfSize.y)
        {
            toPos.y -= heightOffset;
        }
        else
        {
            toPos.y += selfSize.y;
        }
        transform.position = toPos;

		return true;
	}
}
