/*
 * Runs a needle rain that damages everything around its spawn point for 2 s. getInstance loads the
 * prefab, places it in the effect layer and calls init. init spawns needle animations now and
 * again after 1 s, then starts a 0.15 s tick. Each tick hurts every attackable monster, and the
 * player, within 4 units of the bottom centre. Unlike the lightning bolt, the tick does not check
 * for a paused scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NeedleRain : MyObject
{
	private const float PERIOD_CALL_INTERVAL = 0.15f;
	private const float MIN_DMG_FACTOR = 0.01f;
	private const float MAX_DMG_FACTOR = 0.02f;
	private const float RANGE = 4.0f;
	public const float DEFAULT_REMAIN_TIME = 2.0f;
	private float remainTime = DEFAULT_REMAIN_TIME;
	private IEnumerator periodCallCoroutine;
	private AdventureScene scene;
	
	public static NeedleRain getInstance(Vector2 pos)
	{
		object obj = Resources.Load("Prefabs/NeedleRain", typeof(GameObject));
		if (obj != null)
		{
			GameObject pf = (GameObject) obj;
			GameObject o = Object.Instantiate(pf) as GameObject;
			o.name = "NeedleRain";
			NeedleRain needle = o.GetComponent<NeedleRain>();
			needle.scene = AdventureScene.instance;
			needle.transform.SetParent(needle.scene.getEffectLayer());
			needle.transform.position = pos;
			needle.initSortingOrder();
			needle.init();
			
			SoundManager.play("bullet_arrow");
			return needle;
		}
		return null;
	}
	
	private void init()
	{
		createAnimations();
		delayProcess(1, createAnimations);
		startPeriodCall();
	}
	
	private void createAnimations()
	{
		// There are six drops. Even indices sit near x = -2.5 and odd ones near 2.5, while y runs
		// from -6 (i = 0) to 4 (i = 5) in steps of 2. Each coordinate is jittered by up to 0.7.
		int num = 6;
		float maxVar = 0.7f;
		for (int i = 0; i < num; i++)
		{
			float x = (i % 2 == 0 ? -2.5f : 2.5f) + Utils.randomWithin(-maxVar, maxVar);
			float y = (i - num / 2) * 2 + Utils.randomWithin(-maxVar, maxVar);
			Vector2 pos = new Vector2(x, y);
			scene.playNeedleRain(pos);
		}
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
			if (scene != null)
			{
				// Starting at 2.0 and subtracting 0.15 per tick, remainTime is still 0.05 after 13
				// ticks, so there are 14 damage ticks in all.
				if (remainTime > 0)
				{
					remainTime -= interval;
					hurtMonsters();
				}
				else
				{
					yield return new WaitForSeconds(0.1f);
					// StopAllCoroutines also ends this loop, so nothing runs after the object is
					// destroyed.
					StopAllCoroutines();
					Destroy(gameObject);
				}
			}
		}
	}
	
	public void hurtMonsters()
	{
		Vector2 position = getCenterBottomPos();
		
		Vector2 a = Utils.getPosWithAngleFromPos(position, 90, RANGE);
		Utils.createCheckPoint(a);
		
		Player player = scene.getPlayer();
		
		// The scene's monster list is copied so that adding the player does not change the scene's
		// own list.
		List<MonsterSprite> list = new List<MonsterSprite>(scene.getMonsters());
		list.Add(player);
		
		list = MonsterSprite.getTargetsWithinFromList(list, position, RANGE);
		
		foreach (MonsterSprite ms in list)
		{
			if (ms.isAttackable)
			{
				float fDmg = Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
				// Mathf.RoundToInt rounds halves to even. For example, maxHp 300 at 0.015 gives
				// 4.5, which becomes 4.
				int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * fDmg);
				float factor = Monster.getResistFactor(ms.dataobj.r_fireResist);
				dmg = Mathf.RoundToInt(dmg * factor);
				ms.hurt(dmg, 0);
				// The hit sound plays once for every monster damaged in this tick.
				SoundManager.play("attack_punch", 0f, true);
			}
		}
	}
}
