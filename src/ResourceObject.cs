/*
 * The base class for gatherable scenery such as trees and rocks. Tapping one sends the player to
 * it. Its amount is drawn at random around a default, and each decreaseAmount consumes one unit.
 * At zero, the object drops its collider, switches to the empty sprite its subclass supplies,
 * unregisters from the scene, and bumps the tree or rock counter. It then fades out half a second
 * later.
 */
using UnityEngine;

public abstract class ResourceObject : MyObject {
    public const int    AMOUNT_DEFAULT = 7;
    public enum         Type {
        Unknown,
        Tree,
        Rock
    }

    public float        gatherOffsetPosX;
    public float        gatherOffsetPosY;
    public Type         type;
    public ItemMaterial.Type    matType;

    protected AdventureScene     scene;
    protected int       _amount;

    public abstract void changeToEmptySprite();

    public static ResourceObject getInstance(string prefabName, AdventureScene aScene) {
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject gObj = Instantiate(prefab) as GameObject;
            gObj.name = prefabName;
            ResourceObject resObj = gObj.GetComponent<ResourceObject>();
            // The scene set here is used for tap handling and for unregistering the object when it
            // is emptied.
            resObj.scene = aScene;
            return resObj;
        }
        return null;
    }

    protected override void OnMouseUpAsButton() {
        base.OnMouseUpAsButton();

        // The tap does nothing when the object was created without a scene.
        if (scene != null) {
            scene.makePlayerGoToTarget(gameObject);
        }
    }

    /********************/
    #region Override
    /********************/

    public int amount {
        get {
            return _amount;
        }
    }

    public void decideAmount() {
        // With the default of 7 and delta 2, the bounds passed to randomIntWithin are 5 and 9. The
        // floor of 1 only matters if the constants change.
        int delta = 2;
        int min = AMOUNT_DEFAULT - delta;
        int max = AMOUNT_DEFAULT + delta;
        if (min < 1) min = 1;
        _amount = Utils.randomIntWithin(min, max);
    }

    public Vector2 getGatherPos(bool bFromLeft) {
        // The gather point is the collider's bottom edge raised by gatherOffsetPosY and moved left
        // or right by gatherOffsetPosX. For example, a center y of 2 and height 1 gives a bottom
        // of 1.5 before the offset.
        Vector2 treePos    = Utils.getColliderPosition(this);
        Vector2 treeSize   = Utils.getColliderSize(this);
        treePos.y         -= treeSize.y/2;
        treePos.y         += gatherOffsetPosY;
        treePos.x         += bFromLeft ? -gatherOffsetPosX : gatherOffsetPosX;
        return treePos;
    }

    /********************/
    #endregion

    /********************/
    #region Public
    /********************/
    public void initSortingOrder() {
        // Trees use a sorting offset of -20; all other types use -5.
        int offset = (type == Type.Tree) ? -20 : -5;
        base.initSortingOrder(offset);
    }

    public void decreaseAmount() {
        // The amount never goes below zero.
        if (_amount > 0) {
            _amount --;
        }
        if (_amount == 0) {
            removeCollider();
            changeToEmptySprite();
            scene.removeResoruceObj(this);
            if (type == Type.Tree) {
                GameData.instance.increaseTotalCuttedTrees();
            } else if (type == Type.Rock) {
                GameData.instance.increaseTotalDugRocks();
            }            
            // The fade waits 0.5 s after the object is emptied.
            delayProcess(0.5f, delegate{
                fadeOut();
            });
        }
    }

    public virtual void fadeOut() {
        Fade.OutAndDestroy(gameObject, 0.5f);
    }
    #endregion
}
