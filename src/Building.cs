/*
 * Buildings that the player places on the adventure scene: each one draws required materials from
 * the player's picked stock, stays draggable and tinted while temporary, and destroys itself after
 * its working duration, when its hp runs out, or when clicked in demolish mode. Awake fetches the
 * scene, sets hp and wires the click callback. Start launches a 0.1 s coroutine that feeds
 * periodCall and marks the building temporary. destroySelf is the single exit path: it stops the
 * coroutines, returns the recorded materials if the building is still temporary, plays smoke and
 * removes the object. Subclasses supply colours, hp, material needs, duration and the primary
 * object.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
abstract public class Building : MyObject {
    public enum Type {
        Unknown	= 0,
        Wall	= 1,
        Tower	= 2,
	};

    /// <summary>
    /// Tick length of the period coroutine; the same value also delays object destruction in
    /// destroySelf and the flying-materials effect in consumeMaterials.
    /// </summary>
    private const float PERIOD_CALL_INTERVAL = 0.1f;

    public MyObject clickableObj;
    public Type type;

    protected int hp;
    protected AdventureScene scene;
    /// <summary>
    /// Starts true and is set true again in Start; while true the building is draggable, tinted
    /// with getTempColor, and refunds its materials when destroyed.
    /// </summary>
    protected bool bTemporary = true;
    /// <summary>
    /// Accumulates one interval per unpaused tick and is compared with getWorkingDuration in
    /// periodCall.
    /// </summary>
    protected float elapsedTime = 0f;
    protected IEnumerator periodCallCoroutine = null;

    private Vector2 orgPos = Vector2.zero;
    /// <summary>
    /// Records how much of each concrete material type consumeMaterials took; restoreMaterails adds
    /// these amounts back.
    /// </summary>
    private Dictionary<ItemMaterial.Type, int> consumedMatDic = new Dictionary<ItemMaterial.Type, int>();

    abstract public Color getTempColor();
    abstract public Color getPresentColor();
    abstract public void initHp();
    abstract public Dictionary<ItemMaterial.Kind, int> getReqMaterails();
    abstract public void showGrowlMessage();
    abstract public float getWorkingDuration();
    abstract public GameObject getPrimaryObject();
    //---------------------------------------------
    override protected void Awake() {
        base.Awake();

        scene = AdventureScene.instance;

		initHp();

		// clickableObj is dereferenced here, so it must be assigned on the prefab before Awake.
		clickableObj.onClickCB = onClick;
    }
    //---------------------------------------------
    override protected void Start() {
        base.Start();

        // The coroutine starts before setTemporary, so a new building already counts down its
        // working duration while it is still being dragged.
        startPeriodCall();

		setTemporary(true);
    }
    //---------------------------------------------
    public void startPeriodCall() {
        // Stopping first keeps repeated calls from leaving two loops running, which would advance
        // elapsedTime twice per interval.
        stopPeriodCall();
        
        periodCallCoroutine = processPeriodCall(PERIOD_CALL_INTERVAL);
        StartCoroutine(periodCallCoroutine);
    }
    //---------------------------------------------
    public void stopPeriodCall() {
        if (periodCallCoroutine != null) {
            StopCoroutine(periodCallCoroutine);
            periodCallCoroutine = null;
        }
    }
    //---------------------------------------------
    IEnumerator processPeriodCall(float interval) {
        while (true) {
            yield return new WaitForSeconds(interval);
            // Ticks are skipped while the scene is missing or paused, so the working time only
            // advances during play.
            if ((scene != null) && (!scene.isPaused())) {
                periodCall(interval);
            }
        }
    }
    //---------------------------------------------
    virtual protected bool periodCall(float interval) {
        if (isValid) {
            if (elapsedTime < getWorkingDuration()) {
                elapsedTime += interval;
                return true;
            } else {
                destroySelf(false);
            }
        }
        return false;
    }
    //---------------------------------------------
    virtual protected void onClick(MyObject myobj) {
		// Clicks only have an effect while the scene is in building-destroying mode; otherwise
		// nothing happens.
		if (scene.isDestroyingBuilding()) {
			destroySelf(true);
		}
    }
    //---------------------------------------------
    virtual protected void destroySelf(bool bPlaySoundEffect) {
        // Stops the period coroutine, along with any others, so periodCall cannot run again during
        // the delayed destroy.
        StopAllCoroutines();

        // Only temporary buildings refund; once setTemporary(false) has run, the materials stay
        // spent.
        if (bTemporary) {
            restoreMaterails();
        }
        
        // The smoke is always played silently here; the only sound comes from the "hit" effect
        // when requested.
        playSmokeAnimation(false);
        if (bPlaySoundEffect)
            SoundManager.play("hit");

        // Destruction is delayed by one tick interval instead of happening at once.
        Object.Destroy(gameObject, PERIOD_CALL_INTERVAL);
    }
    //---------------------------------------------
    public void playSmokeAnimation(bool bPlaySoundEffect = true) {
        const float BASE_SIZE = 1f;

        // The smoke is scaled to the building's width against a 1-unit base; a building 2 units
        // wide gets a smoke scale of (2, 2).
        Vector2 boundarySize		= Utils.getBoundarySize(this);
        float factor				= boundarySize.x / BASE_SIZE;
        GameObject smokePrefab		= Resources.Load("Prefabs/anim_smoke_plume_prefab", typeof(GameObject)) as GameObject;

        if (smokePrefab != null) {
            GameObject smoke		= GameObject.Instantiate(smokePrefab) as GameObject;
            smoke.name				= "Smoke Animation";
            smoke.transform.position= getSmokePosition();
            smoke.transform.localScale = new Vector2(factor, factor);
            // Sorted 4 above the building so the plume is drawn over it.
            Utils.setSortingOrder(smoke, getSortingOrder() + 4);

            if (bPlaySoundEffect)
                SoundManager.play("smoke_puff");
        } else {
            logWarning("cannot get the prefab!");
        }
    }
    //---------------------------------------------
    virtual protected Vector2 getSmokePosition() {
        return transform.position;
    }
    //---------------------------------------------
    public void setTemporary(bool value) {
        bTemporary = value;

        if (bTemporary) {
            makeDraggable();
            setColor(getTempColor());
        } else {
            removeDraggable();
            setColor(getPresentColor());
        }
    }
    //---------------------------------------------
    virtual public void setColor(Color color) {
        Utils.setColor(gameObject, color);
    }
    //---------------------------------------------
    virtual public void setOpacity(float val) {
        Utils.setOpacity(gameObject, val);
    }
    //---------------------------------------------
    public void detectCollision() {
        PolyNavObstacle n = GetComponent<PolyNavObstacle>();
        n.enabled = false;

        PolyNavAgent a = gameObject.AddComponent<PolyNavAgent>();
        a.enabled = true;

        delayProcess(0.03f, delegate () {
            Object.Destroy(a);
            n.enabled = true;
            initSortingOrder(0);
        });
    }
    //---------------------------------------------
    public void disableCollision() {
        PolyNavObstacle n = GetComponent<PolyNavObstacle>();
        n.enabled = false;
    }
    //---------------------------------------------
    public void enableCollision() {
        PolyNavObstacle n = GetComponent<PolyNavObstacle>();
        n.enabled = true;
    }
    //---------------------------------------------
    virtual public void makeDraggable() {
        // The callbacks are wired only when the component is added, so calling this again does not
        // add a second Draggable.
        Draggable drag = GetComponent<Draggable>();
        if (drag == null) {
            drag = gameObject.AddComponent<Draggable>();
            drag.onDragCB = onDrag;
            drag.onDropCB = onDrop;
            drag.onDraggingCB = onDragging;
        }
    }
    //---------------------------------------------
    virtual public void removeDraggable() {
        Draggable drag = GetComponent<Draggable>();
        if (drag != null) {
            Destroy(drag);
        }
    }
    //---------------------------------------------
    public bool isDraggable() {
        Draggable drag = GetComponent<Draggable>();
        return (drag != null);
    }
    //---------------------------------------------
    virtual protected void onDragging(Vector2 pos) {
    }
    //---------------------------------------------
    virtual protected void onDrag() {
        // Remembers the pickup position so the drop handler has a place to move the building back
        // to.
        orgPos = transform.position;

        // A very high sorting order keeps the dragged building drawn above everything;
        // detectCollision restores it through initSortingOrder after the drop.
        setSortingOrder(32000);
        // The obstacle is switched off for the whole drag and turned back on when detectCollision
        // finishes.
        disableCollision();
    }
    //---------------------------------------------
    virtual protected void onDrop() {
        bool bValid = true;
        if (bValid) {
            SoundManager.play("something_dropped");
            // Re-enables the obstacle and sorting order through the delayed steps in
            // detectCollision.
            detectCollision();
        } else {
            SoundManager.playError();
            transform.DOMove(orgPos, 0.3f).OnComplete(delegate () {
                initSortingOrder(0);
            });
        }
    }
    //---------------------------------------------
    public bool isDragging() {
        Draggable drag = GetComponent<Draggable>();
        if (drag != null)
            return drag.isDragging();
        else return false;
    }
    //---------------------------------------------
    public bool consumeMaterials() {
        // In the build tutorial, nothing is checked or recorded, so a later restore refunds
        // nothing.
        if (scene.isBuildTutorial()) {
            return true;
        }

        // The picked materials are copied into a new dictionary before they are read.
        Dictionary<ItemMaterial.Type, int> pickedList	= new Dictionary<ItemMaterial.Type, int>(GameData.instance.getPickedMaterials());
        Dictionary<ItemMaterial.Kind, int> reqList		= getReqMaterails();
        bool ret				= true;

        foreach (ItemMaterial.Kind reqKind in reqList.Keys) {
            int reqCount			= reqList[reqKind];

            foreach (ItemMaterial.Type pickedType in pickedList.Keys) {
                if (reqCount > 0) {
                    int pickedCount			= pickedList[pickedType];
                    ItemMaterial.Kind pickedKind	= ItemMaterial.getKindByType(pickedType);

                    if (pickedKind == reqKind && pickedCount > 0) {
                        if (pickedCount >= reqCount) {
                            consumedMatDic.Add(pickedType, reqCount);
                        } else {
                            consumedMatDic.Add(pickedType, pickedCount);
                        }
                        // The full picked count is subtracted even when only part of it was
                        // recorded, so reqCount can go below zero; any value of zero or less ends
                        // the search for this kind.
                        reqCount				-= pickedCount;
                    }
                } else {
                    break;
                }
            }

            // If one kind falls short the search stops, nothing is deducted and entries
            // already recorded are cleared from consumedMatDic.
            if (reqCount > 0) {
                ret						= false;
                consumedMatDic.Clear();
                break;
            }
        }
        
        Utils.logDictionary<ItemMaterial.Type, int>(pickedList);
        Utils.logDictionary<ItemMaterial.Kind, int>(reqList);
        Utils.logDictionary<ItemMaterial.Type, int>(consumedMatDic);

        // Deduction happens only after all kinds have passed, so a failed check leaves GameData
        // untouched.
        if (ret) {
            List<ItemMaterial.Type> matList	= new List<ItemMaterial.Type>();
            foreach (var dic in consumedMatDic) {
                ItemMaterial.Type decreasedMatType	= dic.Key;
                int decreasedMatCount				= dic.Value;
                GameData.instance.decreasePickedMaterial(decreasedMatType, decreasedMatCount);
                matList.Add(decreasedMatType);
            }

            // The flying-materials effect starts one tick interval later, from the building's
            // position.
            delayProcess(PERIOD_CALL_INTERVAL, delegate () {
                scene.showFlyingMaterials(matList, transform.position, 0.5f);
            });
        } else {
            // On failure, the subclass shows its own message.
            showGrowlMessage();
        }

        return ret;
    }
    //---------------------------------------------
    public void restoreMaterails() {
        foreach (var dic in consumedMatDic) {
            ItemMaterial.Type restoredMatType	= dic.Key;
            int restoredMatCount				= dic.Value;

            GameData.instance.increasePickedMaterial(restoredMatType, restoredMatCount);
        }
    }
    //---------------------------------------------
    override public Vector2 getCenterBottomPos() {
        Vector2 sz		= Utils.getColliderSize(this);
        Vector2 pos		= base.getCenterBottomPos();
        // Raises the base point by half the collider height.
        pos.y			+= (sz.y / 2f);

        return pos;
    }
    //---------------------------------------------
    public void hurt(int dmg) {
        // Zero or negative damage is ignored. Reaching 0 hp or less destroys the building with the
        // hit sound, whether or not it is temporary.
        if (dmg > 0) {
            hp		-= dmg;
            if (hp <= 0) {
                destroySelf(true);
            }
        }
    }
}
