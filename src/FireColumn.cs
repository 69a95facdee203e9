/*
 * Spawns a fire hazard that counts down while the adventure scene runs, then erupts, damages
 * attackable monsters and the player near its base, and destroys itself. getInstance parents the
 * clone to the scene's object layer and calls init, which starts the coroutine that runs both the
 * countdown and the eruption.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireColumn : MyObject
{
	private const float PERIOD_CALL_INTERVAL = 0.1f;
	private const float DEFAULT_REMAIN_TIME = 2;
	private const float MIN_DMG_FACTOR = 0.2f;
	private const float MAX_DMG_FACTOR = 0.4f;

	public GameObject column;
	public GameObject prompt;

	private AdventureScene scene;
    private IEnumerator periodCallCoroutine;
	/// <summary>
	/// Seconds of unpaused time left before the eruption; init resets it to the default.
	/// </summary>
	private float remainTime = DEFAULT_REMAIN_TIME;

	public static FireColumn getInstance(Vector2 pos)
	{
		GameObject prefab = (GameObject)Resources.Load("Prefabs/FireColumn", typeof(GameObject));
		if (prefab != null)
		{
			GameObject clone = GameObject.Instantiate(prefab) as GameObject;
			clone.name = "FireColumn";

			FireColumn fc = clone.GetComponent<FireColumn>();
			fc.scene = AdventureScene.instance;
			fc.transform.SetParent(fc.scene.getObjectLayer());
			fc.transform.position = pos;
			fc.init();

			return fc;
		}
		return null;
	}

	private void init()
	{
		initSortingOrder(0);
		remainTime = DEFAULT_REMAIN_TIME;
		startPeriodCall();

		SoundManager.play("fire_prompt");
	}

	/// <summary>
	/// Keeps the second column sprite one above the first and the prompt 100 below; for example, z
	/// 0 gives 0, 1 and -100.
	/// </summary>
	public override void setSortingOrder(int z)
	{
		Transform t1 = column.transform.Find("fire_column_1");
		Transform t2 = column.transform.Find("fire_column_2");
		Utils.setSortingOrder(t1, z);
		Utils.setSortingOrder(t2, z+1);
		Utils.setSortingOrder(prompt, (z-100));
	}

	public override Vector2 getSize()
	{
		return Utils.getBoundarySize(column);
	}

    /*===================================================================
     * PERIODIC CALL
    ====================================================================*/
	public void startPeriodCall(float interval = PERIOD_CALL_INTERVAL)
    {
        // Stopping first keeps only one countdown coroutine running.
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

    /// <summary>
    /// Each tick waits the interval and, unless the scene is paused, subtracts it from remainTime,
    /// so the defaults give about 20 ticks of 0.1 s. Once the time is used up, the column shows,
    /// damage lands 0.5 s later and the object is destroyed after another 0.5 s, with no pause
    /// check in between.
    /// </summary>
    public IEnumerator processPeriodCall(float interval = PERIOD_CALL_INTERVAL)
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);
            if (scene != null && !scene.isPaused())
            {
				if (this.remainTime > 0)
				{
					this.remainTime -= interval;
				}
				else
				{
					column.SetActive(true);

					yield return new WaitForSeconds(0.5f);
					hurtMonsters();
					SoundManager.play("flame");

					yield return new WaitForSeconds(0.5f);
					StopAllCoroutines();
					Destroy(gameObject);
				}
            }
        }
    }

	public override int getSortingOrder()
	{
		return Utils.getSortingOrder(this);
	}

	public void hurtMonsters()
	{
		Vector2 firePos = getCenterBottomPos();
		Player player = scene.getPlayer();
		// A new list is built so that adding the player leaves the scene's own list unchanged.
		List<MonsterSprite> monsterList = new List<MonsterSprite>(scene.getMonsters());
		monsterList.Add(player);
		monsterList = MonsterSprite.getTargetsWithinFromList(monsterList, firePos, 0.5f);
		foreach (MonsterSprite mon in monsterList)
		{
			if (mon.isAttackable)
			{
				// Damage is 20–40 % of max HP, then scaled by the fire-resist factor; for example,
				// maxHp 100 at 0.3 gives 30, and a resist factor of 0.5 makes it 15.
				float dmgFactor = Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
				int dmg = Mathf.RoundToInt(mon.dataobj.maxHp * dmgFactor);
				float resistFactor = Monster.getResistFactor(mon.dataobj.r_fireResist);
				dmg = Mathf.RoundToInt(dmg * resistFactor);
				mon.hurtByNature(dmg);
				SoundManager.play("attack_punch");
			}
		}
	}
}
