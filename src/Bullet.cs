/*
 * Projectiles that fly in a straight line from a shooter toward a monster target and resolve a hit
 * when the flight ends. getInstance loads the prefab named for the bullet type, parents it to the
 * current scene's effect layer, faces it toward the target and starts the tween. When the tween
 * completes, onStopped checks the distance to the target's body, plays any type-specific hit
 * effect, calls the hit callback, and then fades out or destroys the bullet.
 */
using UnityEngine;
using DG.Tweening;
//============================================================================================
public class Bullet : MonoBehaviour {
    public enum Type {
        Unknown			= 0,
        Arrow			= 1,
        Crossbow_Arrow	= 2,
        Fireball		= 3,
        IceArrow		= 4,
        PoisonCloud		= 5,
        HealingBolt		= 6,
        Swarm			= 7,
        Stone			= 8,
    }

    public const int TOTAL_TYPE		= 6;

    /// <summary>
    /// Divides the flight time in move; a higher value gives a faster bullet.
    /// </summary>
    public float speed				= 1f;
    /// <summary>
    /// Delay before the bullet object is removed after its flight ends.
    /// </summary>
    public float destroySelfDelay	= 0.3f;
    public Type type;
    public GameObject shooter;
    public MonsterSprite target;
    public onHitDelegate onHitCB;
    /// <summary>
    /// Stored on the bullet but not read in this class; hit callbacks receive the bullet and can
    /// read it.
    /// </summary>
    public float custVal;
    /// <summary>
    /// Chooses between fading out and destroying outright at the end of the flight.
    /// </summary>
    public bool bDoFadeOutWhenHit = true;
    /// <summary>
    /// When true, any completed flight counts as a hit, without the 0.8-unit proximity check.
    /// </summary>
    public bool bSkipCheckDistance;

    public delegate void onHitDelegate(Bullet bullet);

    //---------------------------------------------
    public static Bullet getInstance(Type type, Vector2 fromPos, Vector2 toPos, GameObject shooter, MonsterSprite target,
                                     onHitDelegate callback) {
        // Both shooter and target are dereferenced below, so neither may be null. A type with no
        // prefab name, such as Unknown, logs and returns null.
        string prefabName		= getPrefabName(type);
        GameObject prefab		= Utils.getPrefab(prefabName);

        if (prefab != null) {
            GameObject obj		= Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            MyScene scene		= GameManager.Instance.getCurrScene();
            
            obj.transform.SetParent(scene.getEffectLayer());
			
            Bullet bullet		= obj.GetComponent<Bullet>();
            bullet.type			= type;
            bullet.shooter		= shooter;
            bullet.target		= target;
            bullet.onHitCB		= callback;

            // Faces the bullet right when the shooter is left of the target.
            bool bRight			= (shooter.transform.position.x < target.transform.position.x);
            bullet.changeDirection(bRight);
            bullet.move(fromPos, toPos);
			
			return bullet;
        } else {
            Utils.log("cannot find prefab! " + prefabName);
        }
        return null;
    }
    //---------------------------------------------
    public static string getPrefabName(Type type) {
        string name = null;

        switch (type) {
        case Type.Arrow:
            name		= "bullet_arrow";
            break;
        case Type.Crossbow_Arrow:
            name		= "bullet_crossbow_arrow";
            break;
        case Type.Fireball:
            name		= "bullet_fireball";
            break;
        case Type.IceArrow:
            name		= "bullet_ice_arrow";
            break;
        case Type.PoisonCloud:
            name		= "bullet_poison_cloud";
            break;
        case Type.HealingBolt:
            name		= "bullet_healing_bolt";
            break;
        case Type.Swarm:
            name		= "bullet_swarm";
            break;
        case Type.Stone:
            name		= "bullet_stone";
            break;
        }
        
        return name;
    }
    //---------------------------------------------
    protected void changeDirection(bool bRight) {
        if (bRight) {
            // Rotating 180° about Y mirrors the sprite horizontally.
            transform.rotation		= Quaternion.Euler(0f, 180f, 0f);
        } else {
            transform.rotation		= Quaternion.identity;
        }
    }
    //---------------------------------------------
    public void playSoundEffect() {
        string prefabName		= getPrefabName(type);
        
        // Types without a name, such as Unknown, play nothing.
        if (!string.IsNullOrEmpty(prefabName)) {
            SoundManager.play(prefabName);
        }
    }
    //---------------------------------------------
    public float move(Vector2 fromPos, Vector2 toPos) {
        transform.position			= fromPos;
        float dur					= 0f;

        float dist				= Utils.getDistance(fromPos, toPos);
        dur						= (dist * 0.3f) / speed;

        transform.DOMove(toPos, dur).SetEase(Ease.Linear).OnComplete(onStopped);
        
        return dur;
    }
    //---------------------------------------------
    void onStopped() {
        // If the shooter or target has been destroyed during flight, there is no hit, but the
        // bullet is still cleaned up below.
        if ((target != null) && (shooter != null)) {
            bool bDoHit				= false;

            if (bSkipCheckDistance == false) {
                Vector2 bulletPos		= transform.position;
                // The target may have moved during flight, so its current body position is
                // compared with where the bullet landed.
                Vector2 pos				= target.getBodyPos();
                float dist				= Utils.getDistance(bulletPos, pos);

                // The bullet counts as a hit within 0.8 units; beyond that it missed.
                bDoHit					= (dist <= 0.8f);
            } else {
                bDoHit					= true;
            }

            if (bDoHit) {
                playHitAnimation();

                if (onHitCB != null)
                    onHitCB(this);
            }
        }

        float delay			= destroySelfDelay;
        if (bDoFadeOutWhenHit == true) {
            Fade.OutAndDestroy(gameObject, delay);
        } else {
            Destroy(gameObject, delay);
        }
    }
    //---------------------------------------------
    void playHitAnimation() {
        // Only Stone has a hit effect; other types fall through the switch with nothing to do.
        if (target == null) {
            return;
        }

        switch (type) {
        case Type.Stone: {
                GameObject prefab		= Utils.getPrefab("Stone Hit Anim");
                if (prefab != null) {
                    GameObject obj		= Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            
                    obj.transform.SetParent(transform.parent);
                    obj.transform.position	= transform.position;
            
                    int sortOrder		= target.getSortingOrder();
                    // Sorted 3 above the target, shown at 70% opacity with a random rotation of up
                    // to 180°, and removed after 0.1 s.
                    Utils.setSortingOrder(obj, sortOrder + 3);
                    Utils.setOpacity(obj, 0.7f);

                    float rot			= Utils.random(180f);
                    obj.transform.rotation		= Quaternion.Euler(0f, 0f, rot);

                    Destroy(obj, 0.1f);
                }
            }
            break;
        }
    }
}
