/*
 * A collectable gem whose value goes to either the gem total or the picked-gems count, and which
 * then shows a flying gem in the adventure scene.
 */
using UnityEngine;

public class Gem : CollectableObject
{
	public int value;
	public bool bFromPlayer;

	public static Gem getInstance(int val = 0)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/gem", typeof(GameObject));
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			Gem obj = clone.GetComponent<Gem>();
			obj.value = val;
			return obj;
		}
		
		Utils.logWarning("cannot load prefab");
		
		return null;
	}

	protected override void OnCollect ()
	{
		// Player-dropped gems go straight to the gem count; all others go to the picked-gems
		// tally.
		if (bFromPlayer)
		{
			GameData.instance.increaseGem(value);
		}
		else
		{
			GameData.instance.increasePickedGems(value);
		}

		if (adventureScene != null)
		{
			Vector3 clickedPos = transform.localPosition;
			adventureScene.showFlyingGainedGem(clickedPos);
			adventureScene.showPlayerInfo(true);
		}
	}
}
