/*
 * A collectable gold coin whose value scales with monster level. It is credited in the adventure
 * or game scene, or passed to the bribe logic when a human picks it up.
 */
using UnityEngine;

public class Gold : CollectableObject
{
	public const int BASE_VALUE = 15;

	public int value;
	public bool bFromPlayer;
	
	public static Gold getInstanceByLv(int monsterLv, float extraFactor = 1f)
	{
		// lvFactor runs from 1 at level 0 to 6 at level 99; at level 33 it is about 2.67, so a
		// roll of 15 gives 40.
		float lvFactor = 1f + ((float)monsterLv/99f)*5f;
		int minBaseVal = 10;
		int maxBaseVal = 20;
		int randVal = Utils.randomIntWithin(minBaseVal, maxBaseVal);
		int val = Mathf.RoundToInt(randVal*lvFactor*extraFactor);
		return getInstance(val);
	}
	
	public static Gold getInstance(int val = 0)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/Gold", typeof(GameObject));
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			Gold obj = clone.GetComponent<Gold>();
			obj.value = val;
			return obj;
		}
		
		Utils.logWarning("cannot load prefab");
		
		return null;
	}

	/// <summary>
	/// Uses 15, the middle of the 10–20 roll, with the same level factor, so level 33 gives 40.
	/// </summary>
	public static int getAvgValueByLevel(int level)
	{
		float lvFactor = 1f + ((float)level/99f)*5f;
		return Mathf.RoundToInt(Gold.BASE_VALUE*lvFactor);
	}

	protected override void OnCollect ()
	{
		if (adventureScene != null)
		{
			// A human pick-up counts as taking a bribe and adds no money.
			if (triggerType == TriggerType.Human)
			{
				adventureScene.onHumanPickedBribe();
			}
			else
			{
				if (bFromPlayer)
				{
					GameData.instance.playerData.increaseMoney(value);
				}
				else
				{
					GameData.instance.increasePickedMoney(value);
					GameData.instance.increaseTotalCollectedGoldCoins(value);
				}
				
				Vector3 clickedPos = transform.position;
				adventureScene.showFlyingGainedMoney(value, clickedPos);
				adventureScene.showPlayerInfo(true);
			}
		}
		else if (gameScene != null)
		{
			// On the game scene, the lost gold is removed from GameData and from the scene before
			// its value is added.
			GameData.instance.removeLostGold(value);
			gameScene.removeLostGold(this);
			
			GameData.instance.playerData.increaseMoney(value);
			
			Vector3 clickedPos = transform.position;
			clickedPos.y += 0.3f;
			gameScene.showFlyingGainedMoney(value, clickedPos);
			gameScene.showPlayerInfo(true);
		}
	}

	protected override void afterJump()
	{
	    base.afterJump();
		if (adventureScene != null)
		{
			if (triggerType == TriggerType.Human)
			{
				adventureScene.onBribeDropped(this);
			}
		}
	}
}
