/*
 * Runs a timed bomb that is spawned at a point and can jump to a target. When a jump ends,
 * afterJump resets the fuse and starts a coroutine that ticks every 0.1 s. Each tick shrinks a
 * sprite mask and moves a spark along six preset points. When the fuse runs out, the bomb
 * explodes, damaging attackable monsters and the player within 1 unit, and destroys its own
 * GameObject. Damage grows with sizeFactor and is reduced by each target's fire resist.
 * getInstance does not start the countdown itself.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class Bomb : MyObject {

	#region constants

    /// <summary>
    /// Length of one fuse tick, and also the pause between the explosion and the object being
    /// destroyed.
    /// </summary>
    private const float PERIOD_CALL_INTERVAL = 0.1f;
    /// <summary>
    /// Full fuse in seconds; remainTime is reset to this at the end of every jump.
    /// </summary>
    private const float DEFAULT_REMAIN_TIME = 3f;
    /// <summary>
    /// Mask height when the fuse is full, scaled linearly by the remaining fraction.
    /// </summary>
    private const float MAX_MASK_SIZE_Y = 0.2f;
    /// <summary>
    /// Together with MAX_DMG_FACTOR, bounds the share of a target's max HP taken before size and
    /// resist are applied.
    /// </summary>
    private const float MIN_DMG_FACTOR = 0.2f;
    private const float MAX_DMG_FACTOR = 0.4f;

    #endregion

    #region properties

    private float remainTime = DEFAULT_REMAIN_TIME;
    /// <summary>
    /// Holds the running fuse coroutine so that stopPeriodCall can cancel exactly that one; null
    /// when none is running.
    /// </summary>
    private IEnumerator periodCallCoroutine = null;
    private AdventureScene scene;

    public GameObject image;
	public GameObject trigger;
	public GameObject spark;
	public SpriteMask mask;

	/// <summary>
	/// Read by index 0–5 only: index 0 while the fuse is nearly full, index 5 when it is nearly
	/// spent.
	/// </summary>
	public Vector2[] sparkAxis;

    public float sizeFactor = 1f;

    #endregion

    /// <summary>
    /// Returns null if the prefab is missing. The bomb is parented to the scene's object layer and
    /// gets its sorting order before any jump starts.
    /// </summary>
    public static Bomb getInstance(Vector2 startPos, Vector2 endPos, float sizeFactor = 1f, bool bJump = true, bool bPlaySoundEffect = true)
    {
        GameObject prefabObj = Resources.Load("Prefabs/Bomb", typeof(GameObject)) as GameObject;
        if (prefabObj != null) {
            GameObject duplicatedObj = Instantiate(prefabObj) as GameObject;
            duplicatedObj.name = "Bomb";
            
            Bomb comp = duplicatedObj.GetComponent<Bomb>();
            comp.scene = AdventureScene.instance;
            // The same sizeFactor also scales the damage, through the public field set here.
            comp.sizeFactor = sizeFactor;
            comp.transform.localScale = new Vector2(sizeFactor, sizeFactor);
            comp.transform.SetParent(comp.scene.getObjectLayer());
            comp.transform.position = startPos;

            comp.initSortingOrder();

            if (bJump) {
                comp.jumpTo(endPos);
            }

            if (bPlaySoundEffect) {
                SoundManager.playJump();
            }

            return comp;
        }

        return null;
    }

    #region override methods

    /// <summary>
    /// Stacks the parts so the trigger draws above the image and the spark above both.
    /// </summary>
    public override void setSortingOrder(int z)
	{
		Utils.setSortingOrder(image, z);
		Utils.setSortingOrder(trigger, z + 1);
		Utils.setSortingOrder(spark, z + 2);
	}

	public override Vector2 getSize()
	{
		Vector2 size = Utils.getBoundarySize (image);
		if (size.x == 0 || size.y == 0) {
			Bomb.logWarning("the size is incorrect! " + this + ", size: " + size);
		}
		
		return size;
	}

    /// <summary>
    /// Because the fuse is reset here, a bomb that jumps again starts over with a full 3 s.
    /// </summary>
    protected override void afterJump()
    {
        base.afterJump();

        initSortingOrder();

        remainTime = DEFAULT_REMAIN_TIME;
        startPeriodCall(PERIOD_CALL_INTERVAL);

        SoundManager.play("bomb_trigger", 0f, true);
    }

    private Vector2 getSparkPosition(float percent)
    {
        Vector2 ret = Vector2.zero;

        // Converts the remaining fraction into a sixth: percent 1.0 gives 5 − 6 = −1, clamped to
        // 0; 0.5 gives 5 − 3 = 2; 0.1 gives 5 − 0 = 5. A percent below −1/6 would give 6 and fall
        // back to Vector2.zero.
        int index = 5 - (int)(percent / ( 1 / 6f));
        index = (index < 0) ? 0 : index;
        if (index >= 0 && index <= 5) {
            ret = sparkAxis [index];
        }

        return ret;
    }

    public void startPeriodCall(float interval = PERIOD_CALL_INTERVAL)
    {
        // Cancels any earlier fuse first so two countdowns never run together.
        stopPeriodCall();

        periodCallCoroutine = processPeriodCall(interval);
        StartCoroutine(periodCallCoroutine);
    }

    public void stopPeriodCall()
    {
        if (periodCallCoroutine != null) {
            StopCoroutine(periodCallCoroutine);
            periodCallCoroutine = null;
        }
    }

    /// <summary>
    /// Paused ticks, or ticks with no scene, do not reduce remainTime, so pause time does not burn
    /// the fuse. With 3 s and 0.1 s ticks, about 30 ticks bring remainTime to zero or just below;
    /// the next tick explodes, waits one more tick, then StopAllCoroutines ends this loop and the
    /// object is destroyed.
    /// </summary>
    public IEnumerator processPeriodCall(float interval = PERIOD_CALL_INTERVAL)
    {
        while (true) {
            yield return new WaitForSeconds(interval);

            if (scene != null && !scene.isPaused()) {
                if (remainTime > 0f) {
                    remainTime -= interval;
                    float percent = remainTime / DEFAULT_REMAIN_TIME;

                    updateDisplay(percent);

                } else {
                    // explode!!!
                    explode();

                    yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);

                    StopAllCoroutines();
                    Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// For example, percent 0.5 gives a mask height of 0.1.
    /// </summary>
    public void updateDisplay(float percent)
    {
        // update mask
        float maskSizeY = MAX_MASK_SIZE_Y * percent;
        mask.size = new Vector2(1, maskSizeY);

        // update spark position
        Vector2 sparkPos = getSparkPosition(percent);
        spark.transform.localPosition = sparkPos;
    }

    public override int getSortingOrder()
    {
        return Utils.getSortingOrder(image);
    }

    /// <summary>
    /// Damage example: maxHp 100, factor 0.3 and sizeFactor 1.5 give 45; a resist factor of 0.5
    /// then gives 22.5, which Mathf.RoundToInt rounds to the even 22.
    /// </summary>
    public void explode()
    {
        GameObject fxPrefab = Utils.getPrefab("explosion3_prefab");
        if (fxPrefab != null) {
            GameObject duplicatedObj = Instantiate(fxPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            duplicatedObj.transform.SetParent(transform.parent);
            duplicatedObj.transform.position = transform.position;

            int z = getSortingOrder();
            Utils.setSortingOrder(duplicatedObj, z + 1);
        }

        SoundManager.play("explosion");

        Vector2 centerBottomPos = getCenterBottomPos();
        Player player = scene.getPlayer();
        // Copied so that adding the player leaves the scene's monster list untouched.
        List<MonsterSprite> targets = new List<MonsterSprite>(scene.getMonsters());
        targets.Add(player);
        targets = MonsterSprite.getTargetsWithinFromList(targets, centerBottomPos, 1f);
        foreach (MonsterSprite m in targets) {
            if (m.isAttackable) {
                float dmgFactor = Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
                int dmg = Mathf.RoundToInt(m.dataobj.maxHp * dmgFactor * sizeFactor);

                float resistFactor = Monster.getResistFactor(m.dataobj.r_fireResist);
                dmg = Mathf.RoundToInt(dmg * resistFactor);

                m.hurtByNature(dmg);

                m.jumpFromPos(centerBottomPos, 2f);
            }
        }
    }

    #endregion
}
