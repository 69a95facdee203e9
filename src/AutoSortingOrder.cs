/*
 * At start, gives a sprite a sorting order from the height of its bottom edge, so objects standing
 * lower draw in front; a Shadow child goes one order behind.
 */
using UnityEngine;

public class AutoSortingOrder : MonoBehaviour {
	// Use this for initialization
	void Start () {
		SpriteRenderer renderer = GetComponent<SpriteRenderer> ();
		if (renderer != null) {
			Vector2 worldBound = Utils.getWorldSize();
			Vector2 bottomCenterOfObj = getCenterBottomPos ();
			
			float distToBottomEdge = bottomCenterOfObj.y;
			// With a world height of 10 and a bottom edge at y = 2, the order is (10 - 2) * 100 =
			// 800; an object at y = 3 gets 700 and draws behind it.
			int order = (int) ((worldBound.y - distToBottomEdge) * 100f);
			Utils.setSortingOrder(this, order);

			//support shadow auto sorting order too
			if (this.GetComponent<MySpriteShadow>() != null) {
				Transform shadowTr = this.transform.Find("Shadow");
				if (shadowTr != null) {
					Utils.setSortingOrder(shadowTr, order - 1);
				}
			}
		}
	}
	public virtual Vector2 getCenterBottomPos() {
		Vector2 result = Vector2.zero;
		if (this != null && this.transform != null) {
			result = (Vector2) this.transform.position;
			float boundSizeY = Utils.getBoundarySize(this).y;
			// Half the boundary height is subtracted, turning the centre position into the
			// bottom-centre.
			result.y -= (boundSizeY / 2);
		}
		
		return result;
	}
}
