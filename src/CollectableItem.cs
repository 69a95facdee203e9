using UnityEngine;

/// <summary>
/// An item lying on the ground. In the shop it goes back to the stash when collected, in an
/// adventure it joins the items picked in this run.
/// </summary>
public class CollectableItem : CollectableObject
{
	public Item dataobj;

	/// <summary>
	/// Returns null if the prefab won't load.
	/// </summary>
	public static CollectableItem getInstance(Item item)
	{
		GameObject prefab = Resources.Load("Prefabs/CollectableItem", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			CollectableItem obj = clone.GetComponent<CollectableItem>();
			obj.dataobj = item;

			Sprite sp = item.getSprite();
			if (sp != null)
			{
				Utils.changeSprite(clone, sp);
			}
			else
			{
				Utils.logWarning("cannot find sprite!");
			}
			float scale = item.getDisplayScale();
			clone.transform.localScale = new Vector2(scale, scale);
			return obj;
		}

		Utils.logWarning("cannot load prefab");

		return null;
	}

	/// <summary>
	/// In the shop, without room in the stash the item stays where it lies.
	/// </summary>
	protected override void OnTrigger(GameObject trigger)
	{
		if (adventureScene == null && gameScene != null && !GameData.instance.isAbleToPutStashItem())
		{
			gameScene.growl("S_GROWL_DEPOSITORY_IS_FULL");
			return;
		}
		base.OnTrigger(trigger);
	}

	protected override void OnCollect()
	{
		if (adventureScene != null)
		{
			GameData.instance.addPickedItem(dataobj);
			adventureScene.showPlayerInfo(true);
		}
		else if (gameScene != null)
		{
			GameData.instance.removeLostItem(dataobj);
			gameScene.removeCollectableItem(this);
			GameData.instance.addStashItem(dataobj);
			gameScene.showPlayerInfo(true);
		}
		GameData.instance.increaseTotalCollectedItems();
		SoundManager.playPickUp();
	}
}
