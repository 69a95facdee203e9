/*
 * Runs a tornado hazard that catches monsters, carries them along and throws them out again.
 * process pulls an attackable monster into the victims list and starts its whirl. Each periodCall
 * drifts the tornado about once per second and adds the tick to every caught monster's whirl time;
 * past 3 seconds, release flings that monster out and damages it. moveTo drags all caught monsters
 * to the tornado's new position.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tornado : NatureObject
{
	private const float PERIOD_CALL_INTERVAL = 1f;	// seconds
	private const float MIN_DMG_FACTOR = 0.1f;
	private const float MAX_DMG_FACTOR = 0.2f;

	public GameObject body;
	public GameObject ground;

	private float moveElpasedTime = 0;

	/// <summary>
	/// Returns null when the prefab named after the Tornado type cannot be loaded.
	/// </summary>
	public static Tornado getInstance ()
	{
		string str = Type.Tornado.ToString ();
		GameObject prefab = Resources.Load ("Prefabs/" + str, typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject tmpObj = (GameObject)UnityEngine.Object.Instantiate (prefab);
			tmpObj.SetActive (true);
			tmpObj.name = str;		
			Tornado tornado = tmpObj.GetComponent <Tornado> ();
			tornado.scene = AdventureScene.instance;
			return tornado;
		}
		return null;
	}

	public override void setSortingOrder (int z)
	{
		base.setSortingOrder (z);
		Utils.setSortingOrder (body, z);
		Utils.setSortingOrder (ground, z + 1);
	}

	public void release(MonsterSprite ms) {
		if (ms.isValid) {
			victims.Remove (ms);
			ms.stopWhirl ();

			float createJumpDuration = 0.5f;
			float flyDist = 2.5f;
			// Flung 2.5 units left or right with even odds, and up to 1.25 units up or down.
			float jumpDistH = Utils.chance(50) ? flyDist : -flyDist;
			float jumpDistV = Utils.randomWithin (-flyDist/2, flyDist/2);
			ms.jump (jumpDistH, jumpDistV, createJumpDuration);

			// damage 10 ~ 20 percent
			float dmgFactor = Utils.randomWithin (MIN_DMG_FACTOR, MAX_DMG_FACTOR);
			// E.g. maxHp 200 with a factor of 0.13 gives 26 damage.
			int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * dmgFactor);
			ms.hurtByNature (dmg);

			// play sound
			SoundManager.play ("hit2", 0, false);
		}	
	}

	public override void periodCall(float interval)
	{
		// The remainder is kept rather than zeroed, so with 0.3 s ticks the moves fall at 1.2 s,
		// then 2.1 s, averaging one per second.
		moveElpasedTime += interval;
		if (moveElpasedTime >= PERIOD_CALL_INTERVAL) {
			moveRandom(.5f);
			moveElpasedTime -= PERIOD_CALL_INTERVAL;
		}

		// Releases are gathered first because release removes from victims, and changing a List
		// while a foreach walks it throws.
		List<MonsterSprite> _victims = new List<MonsterSprite> ();
		foreach (var monster in victims) {
			if (monster.isValid && monster.gameObject.activeInHierarchy) {
				monster.elapsedWhirlingTime += interval;
				if (monster.elapsedWhirlingTime > 3f) {
					_victims.Add (monster);
				}
			}
		}

		foreach (var monster2 in _victims) {
			if (monster2.isValid && monster2.gameObject.activeInHierarchy) {				
				release (monster2);
			}
		}
	}

	public override bool moveTo (Vector2 endPos)
	{
		if (base.moveTo (endPos)) {
			Vector3 tornadoPos = this.transform.position;
			foreach (var monster in victims) {
				if (monster.isValid) {
					float randHor = Utils.randomWithin (-0.1f, 0.1f);
					float randVer = Utils.randomWithin (-0.1f, 0.1f);
					monster.transform.position = tornadoPos + new Vector3 (randHor, randVer, 0);
				}
			}
			return true;
		}
		return false;
	}

	public override void process (MonsterSprite ms)
	{
		if (ms.isValid && ms.isAttackable && !victims.Contains(ms)) {
			ms.bTriggeredNature = true;
			ms.whirl ();
			SoundManager.play ("tornado", 0f, false); // start play
			victims.Add (ms);
		}
	}
}
