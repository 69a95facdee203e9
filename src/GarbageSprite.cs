/*
 * Shows a garbage item on the game scene and turns it into money when it is collected.
 */
using UnityEngine;

public class GarbageSprite : CollectableObject
{
	private Garbage dataobj;

	/// <summary>
	/// Loads the prefab, attaches the data object and swaps in the sprite it names from main_atlas;
	/// a missing sprite only logs a warning.
	/// </summary>
	public static GarbageSprite getInstance(Garbage aDataobj)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/Garbage", typeof(GameObject));
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			GarbageSprite obj = clone.GetComponent<GarbageSprite>();
			obj.dataobj = aDataobj;

			Sprite sp = obj.getSprite();
			if (sp != null)
			{
				Utils.changeSprite(clone, sp);
			}
			else
			{
				Utils.logWarning("cannot find sprite!");
			}

			return obj;
		}
		
		Utils.logWarning("cannot load prefab");

		return null;
	}

	public Sprite getSprite()
	{
		string imgName = dataobj.getSpriteFilename();
		return Utils.getSpriteFromSheet(imgName, "main_atlas");
	}
	
	protected override void OnCollect ()
	{
		Utils.log("collect garbage: " + dataobj.value);
		// The amount is saved before the data's value is zeroed, so both the money added and the
		// flying amount use it.
		int savedMoney = dataobj.value;
		GameData.instance.playerData.increaseMoney(savedMoney);
		dataobj.value = 0;

		SoundManager.playPickUp();

		if (GameScene.instance != null)
		{
			Vector3 clickedPos = transform.position;
			GameScene.instance.showFlyingGainedMoney(savedMoney, clickedPos);
			GameScene.instance.showPlayerInfo(true);
			GameScene.instance.removeGarbage(this);
		}

		GameData.instance.removeGarbage(dataobj);
		GameData.instance.increaseTotalCollectedGarbages();
	}
}
