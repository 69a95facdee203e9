/*
 * Builds and drives one placed piece of shop equipment: a static factory loads its prefab and
 * binds an Equipment data object, then init hides per-type child objects and calls resume. Update
 * runs two clocks while not paused: a one-second tick that makes a Duplicator produce materials,
 * and an operatingTime counter that animates and then completes the current job for Decomposer,
 * Transformer and MaterialExchanger. Items and materials are chosen from the scene's dialogs
 * through setChosenItem, setOtherItemList and setChosenMaterial; finishOperating turns them into
 * results and may start the next cycle. Dragging, sorting order and click handling share orgPos as
 * the resting position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class EquipmentSprite : MyObject {
    /// <summary>
    /// Callback run when a drag ends; returning false rejects the drop and onDrop tweens the object
    /// back to orgPos, while leaving it unset accepts every drop.
    /// </summary>
    public delegate bool OnPutDelete(EquipmentSprite rack);
    public OnPutDelete onPutCB;

    /// <summary>
    /// Update finishes a Decomposer job once operatingTime reaches this many seconds; the
    /// Transformer branch uses its own literal 5.
    /// </summary>
    public const float DECOMPOSER_OPERATING_TIME = 5f;
    public const float MATERIAL_EXCHANGER_OPERATING_TIME = 3f;

    [HideInInspector]
    public GameScene gameScene;
    [HideInInspector]
    public MonsterSprite occupiedMonster;
    /// <summary>
    /// Source of type, stored position and chosen material; most methods dereference it without a
    /// null check, so getInstance assigns it before init runs.
    /// </summary>
    public Equipment dataobj;

    /// <summary>
    /// While true, Update does nothing, so both the tick clock and operatingTime freeze.
    /// </summary>
    private bool bPaused = false;
    private bool bOperating = false;
    /// <summary>
    /// Seconds accumulated toward the next one-second tick.
    /// </summary>
    private float elapsedTime = 0f;
    /// <summary>
    /// Seconds since the current job started; setChosenItem, setOtherItemList and setChosenMaterial
    /// reset it, startOperating does not.
    /// </summary>
    private float operatingTime = 0f;
    /// <summary>
    /// Decomposer queue processed from index 0, one item per cycle; for a Transformer, extra items
    /// consumed together with chosenItem.
    /// </summary>
    private List<Item> otherItems = new List<Item>();
    private Item chosenItem;
    /// <summary>
    /// Added to the position in setBasePosition, after its fixed 0.5 upward shift.
    /// </summary>
    public Vector2 basePosOffset = Vector2.zero;

    /// <summary>
    /// Resting world position: shaking offsets from it, stop and finish snap back to it, and a
    /// rejected drop tweens back to it.
    /// </summary>
    Vector2 orgPos = Vector2.zero;
    /// <summary>
    /// Start positions and travel width of the Transformer's two signal children, measured in local
    /// units in init.
    /// </summary>
    Vector2 orgSignalPos;
    Vector2 orgSignalPos2;
    float signalWidth;
    /// <summary>
    /// Guards blink so only one processBlink coroutine runs at a time.
    /// </summary>
    private bool bBlink = false;

	/// <summary>
	/// Loads "Prefabs/&lt;prefab name&gt;" from Resources, instantiates it at the origin and binds
	/// the data object before init, because init reads dataobj. Returns null with a warning when
	/// the data object, its prefab name or the prefab is missing; the prefab must carry an
	/// EquipmentSprite component, since its result is used without a check.
	/// </summary>
	public static EquipmentSprite getInstance(Equipment aDataobj) {
        if(aDataobj != null) {
            string prefabName = aDataobj.getPrefabName();

            if(prefabName != null) {
                var obj = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;

                if(obj != null) {
                    GameObject instance = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
                    instance.SetActive(true);

                    var sprite = instance.GetComponent<EquipmentSprite>();
                    sprite.dataobj = aDataobj;
                    sprite.init();

                    return sprite;
                } else {
                    Utils.logWarning("cannot load prefab. type: " + aDataobj.type);
                }
            } else {
                Utils.logWarning("cannot get prefab name. type: " + aDataobj.type);
            }
        } else {
            Utils.logWarning("dataobj is null!");
        }

        return null;
    }

    /// <summary>
    /// Applies the data object's sprite, hides the children each type only shows while working,
    /// then calls resume so a Duplicator or MaterialExchanger whose data already has a chosen
    /// material starts operating at once.
    /// </summary>
    protected virtual void init() {
        var sprite = dataobj.getSprite();

        if(sprite != null) {
            Utils.changeSprite(this, sprite);
        } else {
            logWarning("cannot get the sprite data!");
        }

        if(dataobj.type == Equipment.Type.Transformer) {
            var signalObj = transform.Find("Signal");
            orgSignalPos = signalObj.localPosition;
            var signal2Obj = transform.Find("Signal 2");
            orgSignalPos2 = signal2Obj.localPosition;

            // Dividing the world-space bounds by the root's x scale gives a width in local units,
            // matching the localPosition it is compared with in Update; for example a width of 0.5
            // at scale 2 becomes 0.25.
            float scale = transform.localScale.x;
            signalWidth = Utils.getBoundarySize(signalObj.gameObject).x / scale;

            // Signals stay hidden until playAnimation shows them.
            signalObj.gameObject.SetActive(false);
            signal2Obj.gameObject.SetActive(false);

            hideSpriteMask();
        } else if(dataobj.type == Equipment.Type.Decomposer) {
            hideSpriteMask();
        } else if(dataobj.type == Equipment.Type.Duplicator) {
            var lightningObj = transform.Find("Lightning");
            lightningObj.gameObject.SetActive(false);

            var percentObj = transform.Find("Percent");
            percentObj.gameObject.SetActive(false);

            hideSpriteMask();
        } else if(dataobj.type == Equipment.Type.MaterialExchanger) {
            var lightningObj = transform.Find("Lightning");
            lightningObj.gameObject.SetActive(false);

            hideSpriteMask();
            hideConsumeMaterials();
        }

        resume();
    }

    public override string ToString() {
        return "EquipmentSprite >> " + dataobj.ToString();
    }

    protected override void Awake() {
        base.Awake();
        _bDetectClickingByCheckMousePos = true;
    }

    protected override void Start () {
        base.Start();
    }

    /// <summary>
    /// Per-frame driver: advances the tick clock, then advances and animates the active job
    /// according to the equipment type.
    /// </summary>
    protected override void Update() {
        base.Update();

        if(!bPaused) {
            elapsedTime += Time.deltaTime;

            // Subtracting 1 instead of resetting keeps the remainder, so 2.3 seconds yields a tick
            // now and another on the next frame with 1.3 left; at most one tick fires per frame.
            if(elapsedTime > 1f) {
                elapsedTime -= 1f;
                tick();
            }

            if(bOperating) {
                operatingTime += Time.deltaTime;

                if(dataobj != null) {
                    if(dataobj.type == Equipment.Type.Decomposer) {
                        if(operatingTime < DECOMPOSER_OPERATING_TIME) {
                            // The index advances every 0.03 seconds and shaking cycles it modulo
                            // 4; for example 0.10 seconds gives index 3.
                            int index = (int)(operatingTime / 0.03f);
                            shaking(index, 0.01f);

                            // Percent grows from 0 to 1, sliding the item sprite down out of the
                            // mask as decomposition progresses.
                            float percent = operatingTime / DECOMPOSER_OPERATING_TIME;
                            updateSpriteMaskChildPos(percent, Const.Direction.Down);
                        } else {
                            finishOperating();
                        }
                    } else if(dataobj.type == Equipment.Type.Transformer) {
                        if(operatingTime < 5) {
                            int index = (int)(operatingTime / 0.03f);
                            shaking(index, 0.005f);

                            // Percent runs from -1 to 0, so the sprite starts one unit below and
                            // rises into place; at 2.5 seconds it is -0.5.
                            float percent = -1f + operatingTime / 5;
                            updateSpriteMaskChildPos(percent, Const.Direction.Up);

                            // Both signals move right by a fixed amount per frame and jump to
                            // orgSignalPos2 once past orgSignalPos.x plus signalWidth.
                            float speed = 0.001f;

                            Transform signalObj = transform.Find("Signal");
                            Vector3 pos = signalObj.localPosition;
                            pos.x += speed;

                            if(pos.x > orgSignalPos.x + signalWidth) {
                                pos = orgSignalPos2;
                            }

                            signalObj.localPosition = pos;

                            Transform signalObj2 = transform.Find("Signal 2");
                            pos = signalObj2.localPosition;
                            pos.x += speed;

                            if(pos.x > orgSignalPos.x + signalWidth) {
                                pos = orgSignalPos2;
                            }

                            signalObj2.localPosition = pos;
                        } else {
                            finishOperating();
                        }
                    } else if(dataobj.type == Equipment.Type.Duplicator) {
                        // A Duplicator job never finishes here; it runs until stopped, and the
                        // lightning is shown on a frame when Utils.chance(10) succeeds.
                        var lightningObj = transform.Find("Lightning");

                        if(lightningObj != null) {
                            bool bActive = Utils.chance(10);
                            lightningObj.gameObject.SetActive(bActive);
                        }
                    } else if(dataobj.type == Equipment.Type.MaterialExchanger) {
                        if(operatingTime < MATERIAL_EXCHANGER_OPERATING_TIME) {
                            var lightningObj = transform.Find("Lightning");

                            if(lightningObj != null) {
                                bool bActive = Utils.chance(10);
                                lightningObj.gameObject.SetActive(bActive);
                            }

                            // Percent drives both the output mask height and the downward slide of
                            // the three consumed-material sprites.
                            float percent = operatingTime / MATERIAL_EXCHANGER_OPERATING_TIME;
                            if(percent > 1f) {
                                percent = 1f;
                            }

                            updateSpriteMask(percent);
                            updateConsumeMaterialsPercent(percent);
                        } else {
                            finishOperating();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs once per second; only an operating Duplicator with a chosen material produces output,
    /// each unit recorded through addLostMaterial and spawned with a 0.2 second stagger, so three
    /// units appear at 0, 0.2 and 0.4 seconds. The percent label is refreshed on every tick while
    /// operating.
    /// </summary>
    void tick() {
        if(dataobj != null && dataobj.type == Equipment.Type.Duplicator && bOperating) {
            ItemMaterial.Type matType = dataobj.chosenMaterialType;

            if(matType != ItemMaterial.Type.Unknown) {
                int generatedMaterialCount = dataobj.getGeneratedMaterialCount();

                for(int i = 0; i < generatedMaterialCount; i++) {
                    GameData.instance.addLostMaterial(matType);

                    float delay = i * 0.2f;
                    StartCoroutine(createMaterial(matType, delay));
                }
            }

            updatePercentText();
        }
    }

    /// <summary>
    /// Keeps bOperating so resume can continue the job, but stops animations; Decomposer and
    /// Transformer also snap back from a shake offset, skipped when orgPos has a zero coordinate.
    /// </summary>
    public void pause() {
        bPaused = true;

        if(bOperating) {
            stopAnimation();
        }

        if(dataobj.type == Equipment.Type.Decomposer || dataobj.type == Equipment.Type.Transformer) {
            if(orgPos.x != 0 && orgPos.y != 0) {
                transform.position = orgPos;
            }
        }
    }

    /// <summary>
    /// Restarts animations, then restarts work the type still has pending; Decomposer and
    /// Transformer also start the looping machine sound.
    /// </summary>
    public void resume() {
        bPaused = false;

        if(bOperating) {
            playAnimation();
        }

        if(dataobj.type == Equipment.Type.Decomposer) {
            if(otherItems.Count > 0) {
                startOperating();
                SoundManager.play("machine", 0f, true);
            }
        } else if(dataobj.type == Equipment.Type.Transformer) {
            if(chosenItem != null) {
                startOperating();
                SoundManager.play("machine", 0f, true);
            }
        } else if(dataobj.type == Equipment.Type.Duplicator) {
            if(dataobj.chosenMaterialType != ItemMaterial.Type.Unknown) {
                startOperating();
            }
        } else if(dataobj.type == Equipment.Type.MaterialExchanger) {
            if(dataobj.chosenMaterialType != ItemMaterial.Type.Unknown) {
                startOperating();
            }
        }
    }

    public Vector2 getOrgPos() {
        return orgPos;
    }
    
    /// <summary>
    /// Ignored while a monster is selected or when the scene refuses; records this equipment as
    /// gameScene.selectedEQ and opens the dialog for its type. The explicit types are checked
    /// before isRack and isAbleToBeOccupied, and the rack branch casts to RackSprite.
    /// </summary>
    protected virtual void onTrigger() {
        if(gameScene.selectedMonster != null) {
            return;
        }

        if(!gameScene.isAbleToTriggerEquipment(this)) {
            return;
        }

        gameScene.selectedEQ = this;

        if(dataobj.type == Equipment.Type.Decomposer) {
            gameScene.showAllItemListDlg(ItemInfoDialog.Mode.Decompose);
        } else if(dataobj.type == Equipment.Type.Transformer) {
            gameScene.showTransformDialog();
        } else if(dataobj.type == Equipment.Type.Duplicator) {
            // Picking a new material for a Duplicator that already has one first asks for
            // confirmation, showing the current material sprite.
            if(dataobj.chosenMaterialType == ItemMaterial.Type.Unknown) {
                gameScene.showMaterialListDlg(true);
            } else {
                var sprite = ItemMaterial.getSpriteByType(dataobj.chosenMaterialType);

                gameScene.confirmCust("S_CONFIRM_CHANGE_DUPLICATOR_MATERIAL", () => {
                    gameScene.showMaterialListDlg(true);
                }, null, sprite, null, 80);
            }
        } else if(dataobj.type == Equipment.Type.MaterialExchanger) {
            gameScene.showMaterialListDlg(true, true);
        } else if(dataobj.type == Equipment.Type.OperatingTable) {
            gameScene.showMonsterList(MonsterListDialog.Function.Drawing);
        } else if(dataobj.isRack()) {
            gameScene.showItemListDlg((RackSprite)this);
        } else if(dataobj.isAbleToBeOccupied()){
            gameScene.showEquipmentInfo(dataobj);
        } else {
            gameScene.growl("S_GROWL_NOTHING_HAPPENED");
        }
    }

    /// <summary>
    /// Acts only outside edit mode and while paused; onTrigger runs after a 0.03 second delay
    /// rather than inside the click handler.
    /// </summary>
    protected override void didClick() {
        base.didClick();

        if(gameScene != null && !gameScene.isInEditMode() && bPaused) {
            Utils.delayProcess(0.03f, onTrigger);
        }
    }

    protected override void didDoubleClick() {
        base.didDoubleClick();
    }

    protected override void didLongPressed() {
        base.didLongPressed();
    }

    void enableDraggable() {
        var draggable = gameObject.GetComponent<Draggable>();

        if(draggable != null) {
            draggable.enabled = true;
        }
    }

    void disableDraggable() {
        Draggable draggable = gameObject.GetComponent<Draggable>();

        if(draggable != null) {
            draggable.enabled = false;
        }
    }

    /// <summary>
    /// Adds a Draggable wired to this object's drag callbacks; if one exists it only warns and
    /// leaves the existing callbacks in place.
    /// </summary>
    public virtual void makeDraggable() {
        if(gameObject.GetComponent<Draggable>() == null) {
            Draggable draggable = gameObject.AddComponent<Draggable>();

            draggable.onDragCB = onDrag;
            draggable.onDropCB = onDrop;
            draggable.onDraggingCB = onDragging;
        } else {
            MyObject.logWarning("the game object has draggable component already.");
        }
    }

    public virtual void removeDraggable() {
        Draggable draggable = GetComponent<Draggable>();

        if(draggable != null) {
            Destroy(draggable);
        } else {
            MyObject.logWarning("the game object doesn't have draggable component.");
        }
    }

    public bool isDraggable() {
        Draggable draggable = GetComponent<Draggable>();
        return (draggable != null);
    }

    public bool isRack() {
        return dataobj.isRack();
    }

    public bool isVendingMachine() {
        return dataobj.type == Equipment.Type.VendingMachine;
    }

    /// <summary>
    /// Example: pos (1, 2) with basePosOffset (0.1, 0) places the object at (1.1, 2.5).
    /// </summary>
    public void setBasePosition(Vector2 pos) {
        pos.y += 0.5f;
        pos += basePosOffset;
        transform.position = pos;
    }

    protected virtual void onDragging(Vector2 pos) {
        if(gameScene != null) {
            gameScene.checkGrids(this);
        }
    }

    /// <summary>
    /// Remembers the start position for a rejected drop and raises the sorting order so the object
    /// draws above others while dragged.
    /// </summary>
    protected virtual void onDrag() {
        orgPos = transform.position;
        setSortingOrder(32000);
    }

    /// <summary>
    /// Accepted drops commit the new position to dataobj and orgPos; rejected ones play an error
    /// sound and tween back for 0.3 seconds with dragging disabled, re-checking grids and
    /// re-enabling dragging on completion. Sorting order is restored unless the data object is
    /// stashed.
    /// </summary>
    protected virtual void onDrop() {
        bool bPut = true;

        if(onPutCB != null) {
            bPut = onPutCB(this);
        }

        if(bPut) {
            SoundManager.play("something_dropped", 0f, false);
            updatePos();
            initSortingOrder();
        } else {
            SoundManager.playError();
            disableDraggable();

            transform.DOMove(orgPos, 0.3f).OnComplete(() => {
                if(!dataobj.bStashed) {
                    initSortingOrder();
                }

                gameScene.checkGrids(this);
                gameScene.checkEdgeGrids(this);
                enableDraggable();
            });
        }
    }

    /// <summary>
    /// Children named Bar, Glass, Front, Device or Lightning go to z+3; every other child goes to
    /// z+1 and its own children to z+2, two levels deep. With z = 10, Front gets 13, Sprite Mask 11
    /// and its Sprite 12.
    /// </summary>
    public override void setSortingOrder(int z) {
        Utils.setSortingOrder(this, z);

        foreach(Transform childTr in transform) {
            if(childTr.name.CompareTo("Bar") == 0 || 
                childTr.name.CompareTo("Glass") == 0 || 
                childTr.name.CompareTo("Front") == 0 || 
                childTr.name.CompareTo("Device") == 0 ||
                childTr.name.CompareTo("Lightning") == 0 ) {
                Utils.setSortingOrder(childTr.gameObject, z + 3);
            } else {
                Utils.setSortingOrder(childTr.gameObject, z + 1);

                foreach(Transform childTr2 in childTr) {
                    Utils.setSortingOrder(childTr2.gameObject, z + 2);
                }
            }
        }
    }

    /// <summary>
    /// Copies the world position into the data object and makes it the new resting position.
    /// </summary>
    protected void updatePos() {
        Vector3 pos = transform.position;
        dataobj.x = pos.x;
        dataobj.y = pos.y;

        orgPos = pos;
    }

    /// <summary>
    /// Reverse of updatePos: moves the object to the stored data position and records it as orgPos.
    /// </summary>
    public void initPosition() {
        EquipmentSprite tr = this;
        Vector3 pos = getPosition();
        transform.position = pos;
        tr.orgPos = pos;
    }

    public Vector2 getPosition() {
        return new Vector2(dataobj.x, dataobj.y);
    }

    /// <summary>
    /// Clamps only x to the range -2.4 to 2.4; y passes through unchanged.
    /// </summary>
    private Vector2 checkBoundary(Vector2 pos) {
        if(pos.x > 2.4f) {
            pos.x = 2.4f;
        } else if(pos.x < -2.4f) {
            pos.x = -2.4f;
        }

        return pos;
    }

    /// <summary>
    /// Random standing spot relative to the center-bottom: counter-style types get 0.4 to 0.6 left
    /// and 0.05 to 0.1 down, Bookcase 0.3 to 0.4 left, everything else a spread of plus or minus
    /// 0.3 in x and 0.15 to 0.4 down. Example: default type at x 2.2 with a +0.3 offset gives 2.5,
    /// clamped to 2.4.
    /// </summary>
    public Vector2 getVisitPos() {
        Vector2 pos = getCenterBottomPos();
        float x = 0;
        float y = 0;

        switch(dataobj.type) {
            case Equipment.Type.CheckoutCounter:
            case Equipment.Type.Repairer:
            case Equipment.Type.Enchanter:
            case Equipment.Type.TrainingStation:
            case Equipment.Type.Upgrader:
            case Equipment.Type.VendingMachine:
            case Equipment.Type.AdvanceRepairer:
            case Equipment.Type.OperatingTable: {
                x -= Utils.randomWithin(0.4f, 0.6f);
                y -= Utils.randomWithin(0.05f, 0.1f);
            } break;
            case Equipment.Type.Bookcase: {
                x -= Utils.randomWithin(0.3f, 0.4f);
                y -= Utils.randomWithin(0.05f, 0.1f);
            } break;
            default: {
                x = Utils.randomWithin(-0.3f, 0.3f);
                y = Utils.randomWithin(-0.4f, -0.15f);
            } break;
        }

        pos.x += x;
        pos.y += y;

        pos = checkBoundary(pos);

        return pos;
    }
    /// <summary>
    /// Fixed operating spot: the listed types put the operator 0.6 right and 0.1 down, others 0.2
    /// below center-bottom. Example: center-bottom (2.0, -1) for a Repairer gives (2.6, -1.1),
    /// clamped to (2.4, -1.1).
    /// </summary>
    public Vector2 getOperatePos() {
        Vector2 pos = getCenterBottomPos();
        float x = 0;
        float y = 0;

        switch(dataobj.type) {
            case Equipment.Type.CheckoutCounter:
            case Equipment.Type.Repairer:
            case Equipment.Type.Enchanter:
            case Equipment.Type.Upgrader:
            case Equipment.Type.AdvanceRepairer:
            case Equipment.Type.OperatingTable: {
                x += 0.6f;
                y -= 0.1f;
            } break;
            default: {
                y -= 0.2f;
            } break;
        }
        
        pos.x += x;
        pos.y += y;

        pos = checkBoundary(pos);

        return pos;
    }

    /// <summary>
    /// Redraws the shown sprites from the current state; nothing changes when no material is chosen
    /// or no item is queued.
    /// </summary>
    public virtual void updateDisplay() {
        if(dataobj != null) {
            switch(dataobj.type) {
                case Equipment.Type.Duplicator: {
                    ItemMaterial.Type matType = dataobj.chosenMaterialType;

                    if(matType != ItemMaterial.Type.Unknown) {
                        showMaterialSprite(matType);

                        var percentObj = transform.Find("Percent");
                        if(percentObj != null) {
                            percentObj.gameObject.SetActive(true);
                            updatePercentText();
                        }
                    }
                } break;
                case Equipment.Type.MaterialExchanger: {
                    ItemMaterial.Type matType = dataobj.chosenMaterialType;

                    if(matType != ItemMaterial.Type.Unknown) {
                        //동일 계열의 한 단계 높은 재료로 교환됨
                        //ex) SmallWood -> MediumWood
                        ItemMaterial.Type outputType = matType + 1;

                        //교환 결과로 나올 재료 이미지를 보여줌
                        showMaterialSprite(outputType);

                        //게이지 초기화
                        updateSpriteMask(0);

                        //소모될 재료 이미지를 보여줌
                        showConsumeMaterialSprites(matType);

                        //소모될 재료 게이지 초기화
                        updateConsumeMaterialsPercent(0);
                    }
                } break;
                // Only the head of the queue is shown, since it is the item being decomposed.
                case Equipment.Type.Decomposer: {
                    if(otherItems != null && otherItems.Count > 0) {
                        Item item = otherItems[0];
                        showItemSprite(item);
                    }
                } break;
                case Equipment.Type.Transformer: {
                    if(chosenItem != null) {
                        showItemSprite(chosenItem);
                    }
                } break;
            }
        }
    }

    /// <summary>
    /// Clears the previous item's disappear flag before replacing it. For a Transformer the new
    /// item is hidden from its rack; operatingTime resets for any non-null item, and passing null
    /// hides the mask. bDontUpdateDisplay lets a caller skip the redraw.
    /// </summary>
    public void setChosenItem(Item item, bool bDontUpdateDisplay = false) {
        if(chosenItem != null) {
            chosenItem.bDisappear = false;
        }

        chosenItem = item;

        if(item != null) {
            if(dataobj.type == Equipment.Type.Transformer) {
                item.bDisappear = true;
                gameScene.updateRackByItem(item);

                if(!bDontUpdateDisplay) {
                    updateDisplay();
                }
            }

            operatingTime = 0;
        } else {
            hideSpriteMask();
        }
    }

    /// <summary>
    /// Only a Transformer accepts extra items; each is hidden from its rack and consumed when the
    /// job finishes.
    /// </summary>
    public void addOtherItem(Item item) {
        if(item != null && dataobj.type == Equipment.Type.Transformer) {
            item.bDisappear = true;
            gameScene.updateRackByItem(item);
            otherItems.Add(item);
        }
    }

    /// <summary>
    /// Decomposer only: restores the old queue to its racks, then hides and queues the new items
    /// and restarts the timer. A null list leaves the queue empty and logs a warning.
    /// </summary>
    public void setOtherItemList(List<Item> itemList) {
        if(dataobj.type == Equipment.Type.Decomposer) {
            foreach(Item item in otherItems) {
                item.bDisappear = false;
                gameScene.updateRackByItem(item);
            }

            otherItems.Clear();

            if(itemList != null) {
                foreach(Item item in itemList) {
                    item.bDisappear = true;
                    gameScene.updateRackByItem(item);
                    otherItems.Add(item);
                }

                operatingTime = 0;
                updateDisplay();
            } else {
                logWarning("itemList is null!");
            }
        }
    }

    /// <summary>
    /// Makes every queued item visible on its rack again and empties the queue without consuming
    /// anything.
    /// </summary>
    public void clearOtherItems() {
        foreach(Item item in otherItems) {
            item.bDisappear = false;
            gameScene.updateRackByItem(item);
        }

        otherItems.Clear();
    }

    /// <summary>
    /// Does not reset operatingTime; callers that start a new job reset it themselves.
    /// </summary>
    public void startOperating() {
        bOperating = true;
        playAnimation();
    }

    /// <summary>
    /// Cancels without producing results: Decomposer and Transformer return their items to the
    /// racks and clear them. Duplicator and MaterialExchanger keep chosenMaterialType, so a later
    /// resume starts them again.
    /// </summary>
    public void stopOperating() {
        bOperating = false;

        transform.position = orgPos;
        stopAnimation();

        if(dataobj != null) {
            if(dataobj.type == Equipment.Type.Decomposer || dataobj.type == Equipment.Type.Transformer) {
                if(chosenItem != null) {
                    chosenItem.bDisappear = false;
                    gameScene.updateRackByItem(chosenItem);
                }

                clearOtherItems();
                hideSpriteMask();
                chosenItem = null;
            }
        } else {
            logWarning("dataobj is null!");
        }
    }

    /// <summary>
    /// Completes one job and hands out its results, starting the next cycle where work remains.
    /// </summary>
    void finishOperating() {
        bOperating = false;

        transform.position = orgPos;
        stopAnimation();

        if(dataobj != null) {
            if(dataobj.type == Equipment.Type.Decomposer) {
                if(otherItems.Count > 0) {
                    // Removes the head item from the shop data and spawns each material from its
                    // decompose table, staggered by 0.2 seconds per unit and restarting at 0 for
                    // each type; {A: 2, B: 1} spawns A at 0 and 0.2 and B at 0.
                    Item item = otherItems[0];

                    GameData.instance.removeShopItem(item);
                    hideSpriteMask();

                    var matByTypeDic = item.getMaterialsForDecompose();
                    var keys = matByTypeDic.Keys;
                    
                    foreach(ItemMaterial.Type matType in keys) {
                        int count = matByTypeDic[matType];

                        for(int i = 0; i < count; i++) {
                            GameData.instance.addLostMaterial(matType);

                            float delay = i * 0.2f;
                            StartCoroutine(createMaterial(matType, delay));
                        }
                    }

                    // Dequeued only after its materials are issued; the next queued item then
                    // restarts with a fresh timer and sound.
                    otherItems.RemoveAt(0);

                    //아직 분해하지 못한 장비가 남아있는 경우
                    if(otherItems.Count > 0) {
                        updateDisplay();

                        operatingTime = 0;
                        startOperating();
                        SoundManager.play("machine", 0f, true);
                    }
                }
            } else if(dataobj.type == Equipment.Type.Transformer) {
                // All consumed items are removed from the shop data; the chosen item gets a random
                // 0.05 to 0.3 extra-attribute increase, is marked transformed and visible, and is
                // dropped in the scene at this position.
                if(chosenItem != null) {
                    GameData.instance.removeShopItem(chosenItem);
                    hideSpriteMask();

                    foreach(Item otherItem in otherItems) {
                        GameData.instance.removeShopItem(otherItem);
                    }

                    otherItems.Clear();

                    float up = Utils.randomWithin(0.05f, 0.3f);
                    chosenItem.increaseExtraAttr(up);
                    chosenItem.bDisappear = false;
                    chosenItem.bTransformed = true;

                    Vector3 pos = transform.position;
                    Vector2 spread = new Vector2(0, -0.5f);
                    gameScene.dropItem(chosenItem, pos, spread);
                    chosenItem = null;
                } else {
                    logWarning("item is null!");
                }
            } else if(dataobj.type == Equipment.Type.MaterialExchanger) {
                ItemMaterial.Type matType = dataobj.chosenMaterialType;

                if(matType != ItemMaterial.Type.Unknown) {
                    // One cycle consumes three input units and yields one unit of the next type.
                    // With 7 units: 4 remain so it restarts, then 1 remains and it stops with the
                    // type still chosen.
                    bool bResult = GameData.instance.decreaseMaterial(matType, 3);

                    if(bResult) {
                        ItemMaterial.Type outputType = matType + 1;

                        GameData.instance.addLostMaterial(outputType);
                        StartCoroutine(createMaterial(outputType, 0f));

                        //보유 재료 수 확인
                        int curCount = GameData.instance.getMaterialNumber(matType);

                        //여전히 소모할 수 있는 재료가 남아있는 경우에는 
                        //재가동해서 계속 교환함
                        if(curCount >= 3) {
                            // Restarts through setChosenMaterial without sound, which also resets
                            // the timer and redraws.
                            setChosenMaterial(matType, false);
                        }
                    } else {
                        //재료가 모자름
                        dataobj.chosenMaterialType = ItemMaterial.Type.Unknown;
                        dataobj.resetGenerateMaterialTime(-1);
                        hideSpriteMask();
                    }
                }
            }
        } else {
            logWarning("dataobj is null!");
        }
    }

    /// <summary>
    /// Enables the Animator when present; a Transformer also spins the Gear's MyRotater at 0.5 and
    /// shows both signals.
    /// </summary>
    void playAnimation() {
        Animator animator = GetComponent<Animator>();

        if(animator != null) {
            animator.enabled = true;
        }

        if(dataobj.type == Equipment.Type.Transformer) {
            Transform gearObj = transform.Find("Gear");
            var rotater = gearObj.GetComponent<MyRotater>();
            rotater.speed = 0.5f;

            var signalTr = transform.Find("Signal");
            var signalTr2 = transform.Find("Signal 2");
            signalTr.gameObject.SetActive(true);
            signalTr2.gameObject.SetActive(true);
        }
    }

    void stopAnimation() {
        Animator animator = GetComponent<Animator>();

        if(animator != null) {
            animator.enabled = false;
        }

        if(dataobj.type == Equipment.Type.Transformer) {
            Transform gearObj = transform.Find("Gear");
            var rotater = gearObj.GetComponent<MyRotater>();
            rotater.speed = 0f;

            var signalTr = transform.Find("Signal");
            var signalTr2 = transform.Find("Signal 2");
            signalTr.gameObject.SetActive(false);
            signalTr2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Remainders 0 and 2 give (-d, -d/2) and 1 and 3 give (d, d/2) from orgPos, so the object
    /// alternates between two points; with d = 0.01 they are 0.01 left, 0.005 down and 0.01 right,
    /// 0.005 up.
    /// </summary>
    void shaking(int index, float distance) {
        int remain = index % 4;

        float posX = (remain == 0 || remain == 2) ? -distance : distance;
        float posY = (remain == 1 || remain == 3) ? distance/2 : -distance/2;
        Vector2 pos = new Vector2(orgPos.x + posX, orgPos.y + posY);

        transform.position = pos;
    }

    /// <summary>
    /// A MaterialExchanger rejects max-level materials, since the output is the next type; it hides
    /// the scene mask, alerts and returns false with no state change. Otherwise it stores the type,
    /// resets the generation time, restarts the timer and operation and redraws.
    /// </summary>
    public bool setChosenMaterial(ItemMaterial.Type matType, bool bPlaySoundEffect = true) {
        if(dataobj.type == Equipment.Type.MaterialExchanger) {
            if(ItemMaterial.isMaxLevelType(matType)) {
                if(bPlaySoundEffect) {
                    SoundManager.playError();
                }

                gameScene.hideMask();
                gameScene.alert("S_ALERT_MATERIAL_CANT_BE_EXCHANGED");
                return false;
            }
        }

        dataobj.chosenMaterialType = matType;
        dataobj.resetGenerateMaterialTime(-1);

        operatingTime = 0;

        startOperating();

        if(bPlaySoundEffect) {
            SoundManager.play("buy", 0f, false);
        }

        updateDisplay();

        return true;
    }

    /// <summary>
    /// Shows the item inside the mask at 1.6 times its display scale; a display scale of 0.5
    /// becomes 0.8.
    /// </summary>
    void showItemSprite(Item item) {
        var sprite = item.getSprite();

        if(sprite != null) {
            Transform maskTr = transform.Find("Sprite Mask");

            if(maskTr != null) {
                maskTr.gameObject.SetActive(true);
                Transform spriteTr = maskTr.Find("Sprite");

                if(spriteTr != null) {
                    var sr = spriteTr.GetComponent<SpriteRenderer>();
                    sr.sprite = sprite;
                    float scale = item.getDisplayScale() * 1.6f;
                    spriteTr.localScale = new Vector2(scale, scale);
                } else {
                    logWarning("cannot find sprite object!");
                }
            } else {
                logWarning("cannot find mask object!");
            }
        } else {
            logWarning("cannot get sprte data! item: " + item);
        }
    }

    /// <summary>
    /// Expects exactly three children named "Consume Material 1" to "Consume Material 3"; a missing
    /// one throws here.
    /// </summary>
    void hideConsumeMaterials() {
        for(int i = 0; i < 3; i++) {
            string objName = "Consume Material " + (i + 1);
            Transform crTr = transform.Find(objName);
            crTr.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the same input sprite in all three slots, activating a slot only when its Sprite child
    /// is found.
    /// </summary>
    void showConsumeMaterialSprites(ItemMaterial.Type matType) {
        for(int i = 0; i < 3; i++) {
            var sprite = ItemMaterial.getSpriteByType(matType);

            if(sprite != null) {
                string objName = "Consume Material " + (i + 1);

                Transform crTr = transform.Find(objName);

                if(crTr != null) {
                    Transform spriteTr = crTr.Find("Sprite");

                    if(spriteTr != null) {
                        var sr = spriteTr.GetComponent<SpriteRenderer>();

                        sr.sprite = sprite;

                        crTr.gameObject.SetActive(true);
                    } else {
                        logWarning("cannot find sprite object!");
                    }
                } else {
                    logWarning("cannot find mask object!");
                }
            }
        }
    }

    /// <summary>
    /// Assigns the sprite before activating the mask so the new image appears on the first shown
    /// frame.
    /// </summary>
    void showMaterialSprite(ItemMaterial.Type matType) {
        var sprite = ItemMaterial.getSpriteByType(matType);

        if(sprite != null) {
            Transform maskTr = transform.Find("Sprite Mask");

            if(maskTr != null) {
                Transform spriteTr = maskTr.Find("Sprite");

                if(spriteTr != null) {
                    var sr = spriteTr.GetComponent<SpriteRenderer>();

                    sr.sprite = sprite;

                    maskTr.gameObject.SetActive(true);
                } else {
                    logWarning("cannot find sprite object!");
                }
            } else {
                logWarning("cannot find mask object!");
            }
        } else {
            logWarning("cannot get sprte data! matType: " + matType);
        }
    }

    /// <summary>
    /// Sets the mask to width 1 and height percent, then calls updateSprites to apply it; 0 hides
    /// the output image and 1 shows all of it.
    /// </summary>
    void updateSpriteMask(float percent) {
        Transform maskTr = transform.Find("Sprite Mask");

        if(maskTr != null) {
            GameObject go = maskTr.gameObject;
            SpriteMask sm = go.GetComponent<SpriteMask>();

            sm.size = new Vector2(1, percent);
            sm.updateSprites();
        } else {
            logWarning("cannot find sprite mask game object.");
        }
    }

    void updateConsumeMaterialsPercent(float percent) {
        for(int i = 0; i < 3; i++) {
            string objName = "Consume Material " + (i + 1);
            updateSpriteMaskChildPos(percent, Const.Direction.Down, objName);
        }
    }

    /// <summary>
    /// Places the target's Sprite child percent local units along the direction, with the other
    /// axis at zero; 0.4 Down gives (0, -0.4).
    /// </summary>
    void updateSpriteMaskChildPos(float percent, Const.Direction dir, string targetObjName = "Sprite Mask") {
        Transform maskTr = transform.Find(targetObjName);

        if(maskTr != null) {
            var spriteTr = maskTr.Find("Sprite");

            if(spriteTr != null) {
                Vector2 pos = Vector2.zero;

                switch(dir) {
                    case Const.Direction.Down:
                        pos.y = percent * -1;
                        break;
                    case Const.Direction.Up:
                        pos.y = percent * 1;
                        break;
                    case Const.Direction.Left:
                        pos.x = percent * -1;
                        break;
                    case Const.Direction.Right:
                        pos.x = percent * 1;
                        break;
                }

                spriteTr.localPosition = pos;
            } else {
                logWarning("cannot find sprite object!");
            }
        } else {
            logWarning("cannot find sprite mask game object.");
        }
    }

    void showSpriteMask() {
        Transform maskTr = transform.Find("Sprite Mask");

        if(maskTr != null) {
            maskTr.gameObject.SetActive(true);
        }
    }

    void hideSpriteMask() {
        Transform maskTr = transform.Find("Sprite Mask");

        if(maskTr != null) {
            maskTr.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Elapsed seconds over 14400, capped at 1 and rounded; 3600 seconds shows "25%", and 20000
    /// seconds shows "100%".
    /// </summary>
    void updatePercentText() {
        Transform percentTr = transform.Find("Percent");
        
        if(percentTr != null) {
            int diff = dataobj.getElapsedSecondsFromLastGenerateMaterialTime();
            float percent = diff / 14400f;

            if(percent > 1f) {
                percent = 1f;
            }

            string text = Mathf.RoundToInt(percent * 100) + "%";
            Utils.changeText(percentTr, text);
        }
    }

	/// <summary>
	/// The position is read after the delay, so the material starts from wherever the equipment is
	/// then; it spawns with triggering off and jumps downward.
	/// </summary>
	IEnumerator createMaterial(ItemMaterial.Type matType, float delay = 0f) {
		yield return new WaitForSeconds(delay);

		var im = gameScene.createLostMaterial(matType);
		Vector3 pos = transform.position;
		im.transform.position = pos;
        im.setTriggerFlag(false);
		im.jumpRandomly(new Vector2(0, -0.5f));
		SoundManager.playJump();
	}

    public void blink() {
        if(!bBlink) {
            bBlink = true;
            StartCoroutine(processBlink());
        }
    }

    /// <summary>
    /// Alternates white and the second color every 0.2 seconds for about ten steps, then always
    /// ends white and clears bBlink so blink can run again.
    /// </summary>
    IEnumerator processBlink(float duration = 2f) {
        float blnikElapsedTime = 0f;
        float interval = 0.2f;
        int index = 0;

        while(blnikElapsedTime < duration) {
            var color = MyColor.white;

            if(index % 2 == 1) {
                color = new Color32(255, 127, 127, 255);
            }

            Utils.setColor(gameObject, color);

            yield return new WaitForSeconds(interval);

            blnikElapsedTime += interval;
            index++;
        }

        Utils.setColor(gameObject, Color.white);
        bBlink = false;
    }
}
