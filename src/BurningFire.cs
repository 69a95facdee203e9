/*
 * Fire that, once placed on the scene, burns monsters and every 3 seconds rolls to go out, spread
 * to a nearby cell, or jump to one. The fire's age is passed to each fire it spawns, so offspring
 * start with the same growing chance to die out. Position changes are instant rather than tweened.
 */
using UnityEngine;

public class BurningFire : NatureObject {

    private const float PERIOD_CALL_INTERVAL	= 3f;
    public GameObject shadow;
    private const float MIN_DMG_FACTOR			= 0.05f;
    private const float MAX_DMG_FACTOR			= 0.10f;
    private const int BASIC_DISAPPEAR_CHANCE	= 10;
    private const int REPRODUCE_CHANCE			= 20;
    public const float OFFSET_DISTANCE			= 0.4f;
    /// <summary>
    /// Total age of this fire line, inherited through getInstance from the fire that spawned it.
    /// </summary>
    private float elpasedTime					= 0f;
    /// <summary>
    /// Time since the last roll; it resets to zero each time it reaches 3 s.
    /// </summary>
    private float periodCallElaspedTime			= 0f;

    //----------------
    public static BurningFire getInstance(float aElpasedTime = 0f) {
        string prefabName		= NatureObject.Type.BurningFire.ToString();
        GameObject prefab		= Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;

        if (prefab != null) {
            GameObject obj		= Instantiate(prefab);
            obj.SetActive(true);
            obj.name			= prefabName;
        
            BurningFire nObj	= obj.GetComponent<BurningFire>();
            nObj.scene			= AdventureScene.instance;
            nObj.elpasedTime	= aElpasedTime;

            return nObj;
        }
        return null;
    }
    //---------------------
    override public void setSortingOrder(int z) {
        base.setSortingOrder(z);

        // Keeps the shadow drawn just under the flame.
        Utils.setSortingOrder(shadow, z - 1);
    }
    //----------------------------
    override public void periodCall(float interval) {
        elpasedTime				+= interval;
        periodCallElaspedTime	+= interval;

        if (periodCallElaspedTime >= PERIOD_CALL_INTERVAL) {
            periodCallElaspedTime		= 0f;
            int rand		= Utils.randomInt(100);
            // Every 3 s of age adds one point to the go-out chance and takes one from the spread
            // chance. For example, an age of 30 s gives factor 10, thresh 20 and right 10: a roll
            // of 0–19 goes out, 20–29 spreads, and 30–99 moves. Because thresh + right is always
            // 30, the move share stays 70 of 100. Once thresh reaches 30, the fire no longer
            // spreads.
            int elapsedFactor = Mathf.RoundToInt(elpasedTime / PERIOD_CALL_INTERVAL);
            int thresh		= BASIC_DISAPPEAR_CHANCE + elapsedFactor;
            int right		= REPRODUCE_CHANCE - elapsedFactor;

            if (rand < thresh) {
                destroySelf(0.03f);
            } else if (rand < (thresh + right)) {
                if (scene.isAbleToCreateNatureObjects())
                    delayProcess(0.07f, delegate () {
                        Vector2 nPos	= getNearbyRandomPos();
                        scene.createBuringFire(nPos, elpasedTime);
                    });
            } else { 
                moveRandom();
            }

        }
    }
    //----------------------------
    public Vector2 getNearbyRandomPos() {
        float offset			= OFFSET_DISTANCE;
        Vector2 pos				= getCenterBottomPos();
        Vector2 ret				= Vector2.zero;
        float xofs				= Utils.randomIntWithin(-1, 1) * offset;
        float yofs				= Utils.randomIntWithin(-1, 1) * offset;

        if (xofs == 0f && yofs == 0f) {
            xofs				= 1f;
        }
        ret.x					= pos.x + xofs;
        ret.y					= pos.y + yofs;
        
        return ret;
    }
    //----------------------------
    override public void moveRandom(float maxDistance = 0.5f) {
        if (isValid) {
            Vector2 endPos		= getNearbyRandomPos();

            moveTo(endPos);
        }
    }
    //---------------------
    override public bool moveTo(Vector2 endPos) {
        // Jumps straight to the position with no tween, so there is nothing for resumeMove to
        // resume.
        setPosition(endPos);
        return true;
    }
    //--------------------------------
    override public void resumeMove() {

    }
    //----------------------
    override public void process(MonsterSprite ms) {
        // Damage is 5–10% of the monster's max hp, reduced by its fire resist factor. For example,
        // a max hp of 200 and a roll of 0.08 gives 16 before resistance.
        if (ms.isValid && ms.isAttackable) {
            float randomDmgFactor	= Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
            int dmg					= Mathf.RoundToInt(ms.dataobj.maxHp * randomDmgFactor);

            float resistFactor		= Monster.getResistFactor(ms.dataobj.r_fireResist);
            dmg						= Mathf.RoundToInt(dmg * resistFactor);

            ms.hurtByNature(dmg);
            SoundManager.play("hit2");
            // The monster is recorded as a victim after it has been hurt.
            victims.Add(ms);
        }
    }
}
