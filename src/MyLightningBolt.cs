/*
 * Implements a short-lived lightning bolt that wanders the object layer and strikes the first
 * thing it triggers on. getInstance loads the prefab, lifts it by half its height so its bottom
 * sits on the given point, and calls init. init picks a fixed diagonal direction and starts a
 * coroutine. Every 0.2 s, while the scene is not paused, the coroutine moves the bolt one step and
 * counts down a 5 s lifetime. Because the countdown pauses with the scene, pausing extends the
 * bolt's life.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MyLightningBolt : TriggerableObject
{
	private AdventureScene scene;
	
	private const float PERIOD_CALL_INTERVAL = 0.2f;
	
	private const float DEFAULT_REMAIN_TIME = 5.0f;
	private float remainTime = DEFAULT_REMAIN_TIME;
	
	private const float MOVE_DISTANCE_FACTOR = 0.2f;
	private Vector2 force = Vector2.zero;
	
	
	
	/// <summary>
	/// The bolt is drawn 300 orders below its default position.
	/// </summary>
	private const int SORTING_ORDER_OFFSET = -300;
	
	
	private IEnumerator periodCallCoroutine;
	
	private const float MIN_DMG_FACTOR = 0.03f;
	private const float MAX_DMG_FACTOR = 0.05f;
	
	public static MyLightningBolt getInstance(Vector2 pos)
	{
		GameObject pf = Resources.Load("Prefabs/MyLightningBoltPrefab") as GameObject;
		if (pf != null)
		{
			GameObject obj = Instantiate(pf) as GameObject;

			Vector2 size = Utils.getBoundarySize(obj);
			pos.y += size.y / 2;
			obj.transform.position = pos;
			
			MyLightningBolt bolt = obj.GetComponent<MyLightningBolt>();
			bolt.init();
			return bolt;
		}
		else
		{
			logWarning("cannot get prefab!");
		}
		return null;
	}

	private void init()
	{
		scene = AdventureScene.instance;
		transform.SetParent(scene.getObjectLayer());
		initSortingOrder(SORTING_ORDER_OFFSET);
		
		remainTime = DEFAULT_REMAIN_TIME;
	
		// Each component is -1 or +1, so the bolt drifts toward one of four diagonals for its
		// whole life.
		int dx = Utils.chance(50) ? -1 : 1;
		int dy = Utils.chance(50) ? -1 : 1;
		force = new Vector2(dx, dy);
		startPeriodCall();
	}

	protected override void OnTrigger(GameObject trigger)
	{
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		if (ms != null && ms.isAttackable)
		{
			float fDmg = Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
			// For example, with maxHp 200 and a factor of 0.04 the damage is 8, and a resist
			// factor of 0.5 brings it to 4.
			int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * fDmg);
			float factor = Monster.getResistFactor(ms.dataobj.r_lightningResist);
			dmg = Mathf.RoundToInt(dmg * factor);
			ms.hurt(0 , dmg);

			SoundManager.play("lightning_bolt", 0f, true);
		}
		// Any trigger ends the bolt, including one that is not an attackable monster.
		setTriggerFlag(false);
		
		SoundManager.play("lightning_bolt");
		destroySelf();
	}

	public void destroySelf()
	{
		// Stopping coroutines first prevents the period loop from calling destroySelf again during
		// the 0.15 s fade.
		StopAllCoroutines();
		Fade.OutAndDestroy(gameObject, 0.15f);
	}

	public void startPeriodCall(float interval = PERIOD_CALL_INTERVAL)
	{
		stopPeriodCall();
		periodCallCoroutine = processPeriodCall(interval);
		StartCoroutine(periodCallCoroutine);
	}
	
	public void stopPeriodCall()
	{
		if (periodCallCoroutine != null)
		{
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}
	}
	
	public IEnumerator processPeriodCall(float interval = PERIOD_CALL_INTERVAL)
	{
		for (;;)
		{
			yield return new WaitForSeconds(interval);
			if (scene != null && scene.isPaused() == false)
			{
				if (remainTime > 0)
				{
					// At 0.2 s per tick, the 5 s lifetime gives about 25 moves before the bolt
					// destroys itself.
					remainTime -= interval;
					moveRandom();
				}
				else
				{
					destroySelf();
				}
			}
		}
	}
	
	private void moveRandom()
	{
		Vector2 pos = transform.position;
		
		// Each tick moves the bolt 0.2 units along only one axis, chosen at random. With force
		// (-1, 1), a tick moves it either left or up.
		if (Utils.chance(50))
		{
			pos.x += force.x * MOVE_DISTANCE_FACTOR;
		}
		else
		{
			pos.y += force.y * MOVE_DISTANCE_FACTOR;
		}
		transform.position = pos;
	}
	
	private void moveTo(Vector2 endPos)
	{
		PolyNav.PolyNavAgent agent = GetComponent<PolyNav.PolyNavAgent>();
		if (agent != null)
		{
			agent.Stop();
			agent.SetDestination(endPos);
		}
		else
		{
			logError("cannot get the PolyNavAgent object!!!");
		}
	}
}
