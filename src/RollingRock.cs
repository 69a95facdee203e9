/*
 * A rolling boulder hazard. Aimed at a monster, it travels a fixed 8 units along the line from its
 * bottom center toward the monster's feet, spinning in its direction of travel. Each valid,
 * attackable monster passed to process is knocked aside, damaged by 10–20% of its max hp, and
 * stunned. On arrival the boulder stops spinning and fades out after 0.5 s.
 */
using UnityEngine;

public class RollingRock : NatureObject {
    const float MIN_DMG_FACTOR = 0.1f;
    const float MAX_DMG_FACTOR = 0.2f;
    const float MOVE_DISTANCE = 8f;
    const int   STUN_DURATION = 3;
    
    public GameObject body;
    public GameObject shadow;
    
    /********************/
    #region Override
    /********************/

    public static RollingRock getInstance() {
        string prefabName = Type.RollingRock.ToString();
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject obj = Instantiate(prefab) as GameObject;
            obj.SetActive(true);
            obj.name = prefabName;
            RollingRock rollingRock = obj.GetComponent<RollingRock>();
            rollingRock.scene = AdventureScene.instance;
            return rollingRock;
        }
        return null;
    }

    public override void setSortingOrder(int z) {
        base.setSortingOrder(z);

        Utils.setSortingOrder(body, z);
        // The shadow sorts below the body by the shared shadow offset.
        Utils.setSortingOrder(shadow, z - Const.SORTING_ORDER_SHADOW_OFFSET);
    }

    public bool moveTo(MonsterSprite refMonster) {
        if (isValid && gameObject.activeInHierarchy && refMonster != null) {
            Vector2 pos1 = getCenterBottomPos();
            Vector2 pos2 = refMonster.getFootPos();
            float angle = Utils.getAngle(pos1, pos2);
            // The target is always 8 units along the aim angle, so the rock can pass the monster
            // or stop short of it.
            Vector2 pos3 = Utils.getPosWithAngleFromPos(pos1, angle, MOVE_DISTANCE);
            return moveTo(pos3);
        }
        return false;        
    }

    public override bool moveTo(Vector2 endPos) {
        if (base.moveTo(endPos)) {
            Vector2 pos = transform.position;
            // The rock spins clockwise when moving right and counterclockwise otherwise.
            bool bClockwise = endPos.x > pos.x ? true : false;
            startRotating(bClockwise);
            SoundManager.play("rolling_rock2");
            return true;
        }
        return false;
    }

    public override void process(MonsterSprite ms) {
        if (ms.isValid && ms.isAttackable) {
            float jumpPower = 0.5f;
            float duration = 0.5f;
            // The knock-back is 0.5 left or right at random, with vertical drift within ±0.25.
            float x = Utils.chance(50) ? jumpPower : -jumpPower;
            float y = Utils.randomWithin(-jumpPower/2, jumpPower/2);
            ms.jump(x, y, duration);
            float scl = Utils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
            // Damage is a random fraction of max hp, e.g. 200 max hp at 0.15 gives 30.
            int dmg   = Mathf.RoundToInt(ms.dataobj.maxHp * scl);
            ms.hurtByNature(dmg);
            SoundManager.play("hit2");
            ms.stun(STUN_DURATION);
            victims.Add(ms);
        }        
    }

    protected override void onArrive() {
        stopRotating();
        // The fade starts 0.5 s after arrival.
        delayProcess(0.5f, fadeOut);
    }

    public void startRotating(bool bClockwsie) {
        if (isValid && body != null && body.gameObject != null) {
            // A MyRotater component is expected on the body.
            MyRotater rotater = body.GetComponent<MyRotater>();
            rotater.bClockwise = bClockwsie;
            rotater.resume();
        }
    }

    public void stopRotating() {
        if (isValid && body != null && body.gameObject != null) {
            MyRotater rotater = body.GetComponent<MyRotater>();
            rotater.stop();
        }
    }

    public override void fadeOut() {
        // The body and shadow fade over 0.5 s along with the base fade.
        base.fadeOut();

        Fade.Out(body, 0.5f);
        Fade.Out(shadow, 0.5f);
    }

    public override void stop() {
        // Stopping the rock also stops its rotation.
        base.stop();

        stopRotating();
    }

    #endregion
}
