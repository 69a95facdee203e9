/*
 * A poison-pool hazard that periodically spawns bubble sprites at random points inside its own
 * polygon and poisons each valid, attackable monster passed to process. Its sorting order is
 * pushed far back by a fixed offset so the pool draws beneath other objects. Each bubble is
 * parented to the pool and sorted just above it.
 */
using UnityEngine;

public class PoisonPool : NatureObject {
    /// <summary>
    /// Every 0.3 s of accumulated time, a bubble is made if Utils.chance succeeds with the value
    /// 40.
    /// </summary>
    const float CREATRE_BUBBLE_INTERVAL = 0.3f;
    const int   CREATE_BUBBLE_CHANCE    = 40;
    /// <summary>
    /// Added to every sorting order given to the pool, e.g. z 500 becomes -19500 for both the pool
    /// and its body.
    /// </summary>
    const int SORTING_ORDER_OFFSET = -20000;

    public GameObject body;
    float createBubbleElapsedTime = 0;

    /********************/
    #region Override
    /********************/

    public static PoisonPool getInstance() {
        string prefabName = Type.PoisonPool.ToString();
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject obj = Instantiate(prefab) as GameObject;
            obj.SetActive(true);
            obj.name = prefabName;
            PoisonPool poisonPool = obj.GetComponent<PoisonPool>();
            // The new pool is bound to the current AdventureScene instance.
            poisonPool.scene = AdventureScene.instance;
            return poisonPool;
        }
        return null;
    }

    public override void setSortingOrder(int z) {
        base.setSortingOrder(z + SORTING_ORDER_OFFSET);

        Utils.setSortingOrder(body, z + SORTING_ORDER_OFFSET);
    }

    public override void setPosition(Vector2 pos) {
        transform.position = pos;
    }

    public override void periodCall(float interval) {
        createBubbleElapsedTime += interval;
        if (createBubbleElapsedTime >= CREATRE_BUBBLE_INTERVAL) {
            // The timer resets to zero rather than subtracting, so leftover time is dropped; with
            // 0.25 s calls, a bubble roll happens every second call.
            createBubbleElapsedTime = 0;
            if (Utils.chance(CREATE_BUBBLE_CHANCE)) {
                Vector2 pos = Utils.getRandomPosWithinPolygon(gameObject);
                createBubble(pos);
            }
        }
    }

    public override void process(MonsterSprite ms) {
        if (ms.isValid && ms.isAttackable) {
            // The sound plays only when a monster first becomes poisoned, so a monster that is
            // already poisoned stays silent.
            if (!ms.isPoisoned) {
                SoundManager.play("poisoned", 0, true);
            }
            ms.poison(-1);
            // Affected monsters are added to the inherited victims list.
            victims.Add(ms);
        }
    }

    #endregion

    /********************/
    #region Private
    /********************/
    GameObject createBubble(Vector2 pos) {
        GameObject gobj = null;
        string prefabName = "Bubble";
        GameObject prefab = Resources.Load("Prefabs/" +  prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            gobj = Instantiate(prefab) as GameObject;
            gobj.SetActive(true);
            gobj.name = prefabName;

            gobj.transform.SetParent(transform);
            gobj.transform.position = pos;

            int sortingOrder = getSortingOrder();
            // The bubble sorts one above the pool's own order, so it draws over the pool.
            Utils.setSortingOrder(gobj, sortingOrder + 1);
        }
        return gobj;
    }
    #endregion
}
