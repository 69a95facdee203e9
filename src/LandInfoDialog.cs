/*
 * Shows the details of one map land before an adventure and lets the player start it. show() fills
 * the title, type icon, enemy level range, enemy and new-monster icons, and either a quest
 * description or a grid of material icons. It then loads the selected team as companions through
 * didPickCompanions(), which sets the shared cost and goingMonsterList fields. doAdventure()
 * checks money and stamina against those fields, charges the player, copies the team into TempData
 * and starts readyToGo(), which changes scene after one second. The dialog must be shown with a
 * land before doAdventure() or doViewLandTypeDesc() is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LandInfoDialog : MyDialog {
    private const bool TESTING_SHOW_LAND_INDEX = false;
    private const int MATERIAL_ICON_SIZE = 64;

    private MapScene mapScene;
    private Land land;

    // UI layout
    public GameObject iconType;
    public GameObject lblEnemyLvField;
    public GameObject lblEnemyLv; // Monster Level
    public GameObject enemiesPanel;
    public GameObject lblResourcesField;
    public GameObject resourcesPanel;
    public GameObject lblNewMonsterField;
    public GameObject newMonsterPanel;
    public GameObject lblQuestField;
    public GameObject cpQuestDesc;
    public GameObject svQuestDesc;
    public GameObject lblCompanions;
    public GameObject companionsPanel;
    public GameObject lblCostField;
    public GameObject lblCost;
    public GameObject lblStaminaField;
    public GameObject lblStamina;
    public GameObject btnAdventure;
    public GameObject btnPick; // icon_pick


    /// <summary>
    /// Set once the adventure starts, so later clicks on the go button return early instead of
    /// charging money and stamina again.
    /// </summary>
    private bool bReadyToGo;
    /// <summary>
    /// Total money charged for the trip: the land's own cost plus companionPayment. It is
    /// recomputed whenever companions change.
    /// </summary>
    private int cost = 0;
    private int companionPayment = 0;
    /// <summary>
    /// Team that goes on the adventure, copied from the list passed to didPickCompanions().
    /// doAdventure() pays each of them and hands a copy to TempData.
    /// </summary>
    private List<Monster> goingMonsterList;

    protected override void Start () {
		base.Start ();
	    templateBlock.SetActive(false);

        // The cast assumes this dialog only lives in a MapScene; mapScene is used later for
        // stamina, alerts and the scene change.
        mapScene = (MapScene)scene;
	}

    protected override void initText() {
        base.initText();

        float offset;
        string str = null;

        // MonsterLvl
        str = Utils.getString("S_TERRITORY_ENEMIES") + ":";
        Utils.changeText(lblEnemyLvField, str);

        // Each value label is placed right after its field label, using the measured width of the
        // localized text plus a fixed gap, so longer translations push the value to the right
        // instead of overlapping it.
        offset = Utils.getActualWidth(lblEnemyLvField);
        lblEnemyLv.transform.localPosition = new Vector2(offset + 20f, lblEnemyLv.transform.localPosition.y);

        // Resources - hidden text
        str = Utils.getString("S_TERRITORY_RESOURCES") + ":";
        Utils.changeText(lblResourcesField, str);

        // New Monster - hidden text
        str = Utils.getString("S_TERRITORY_NEW_MONSTER") + ":";
        Utils.changeText(lblNewMonsterField, str);

        // hide resources
        Utils.setColor(resourcesPanel, MyColor.transparent);

        // hide enemy
        Utils.setColor(enemiesPanel, MyColor.transparent);

        // hide monster
        Utils.setColor(newMonsterPanel, MyColor.transparent);


        str = Utils.getString("S_COMPANIONS");
        Utils.changeText(lblCompanions, str);
        offset = Utils.getActualWidth(lblCompanions);
        // The pick button sits 40 units right of the companions label, whatever length the
        // translation has.
        btnPick.transform.localPosition = new Vector2(offset + 40f, btnPick.transform.localPosition.y);


        // total cost
        str = Utils.getString("S_TOTAL_ADVENTURE_COST") + ":";
        Utils.changeText(lblCostField, str);
        offset = Utils.getActualWidth(lblCostField);
        lblCost.transform.localPosition = new Vector2(offset + 30f, lblCost.transform.localPosition.y);

        // Let go
        str = Utils.getString("S_LETS_GO");
        GameObject goObj = btnAdventure.transform.FindChild("Text").gameObject;
        Utils.changeText(goObj, str);


        // Required stamina - hidden text
        str = Utils.getString("S_REQ_STAMINA") + ":";
        Utils.changeText(lblStaminaField, str);
        offset = Utils.getActualWidth(lblStaminaField);
        lblStamina.transform.localPosition = new Vector2(offset + 30f, lblStamina.transform.localPosition.y);
    }

    /// <summary>
    /// Returns false and changes nothing if the land is null or the base dialog refuses to show.
    /// Otherwise it stores the land, since every later method reads this field.
    /// </summary>
    public bool show(Land l) {
        if (l == null) {
            Utils.logWarning("!!!!!!! there is no land object!");
            return false;
        }

        if (!base.show(AnimationMode.Slide))
            return false;


        this.land = l;

        Utils.changeText(lblTitle, land.name);
        // Quest lands replace the land name with "Quest: " and the quest name, set before the icon
        // is placed so the icon follows the final title width.
        if (isFromQuest()) {
            string questName = Utils.getString("S_QUEST") + ": " + l.quest.getName();
            Utils.changeText(lblTitle, questName);
        }

        // icon
        string iconTypeSpriteName = land.getTypeIconSpriteName();
        Sprite iconTypeSprite = Utils.getSpriteFromSheet(iconTypeSpriteName);
        Utils.changeImage(iconType, iconTypeSprite);

        // icon position
        float offset = Utils.getActualWidth(lblTitle);
        Vector3 lblTitlePos = lblTitle.transform.localPosition;
        Vector3 iconPos = iconType.transform.localPosition;
        // The type icon goes 20 units right of the title's measured text end.
        iconPos.x = lblTitlePos.x + offset + 20f;
        iconType.transform.localPosition = iconPos;


        // Monster Lvl
        string iconEnemyLv = "Lv " + land.minMonsterLv + " ~ " + land.maxMonsterLv;
        Utils.changeText(lblEnemyLv, iconEnemyLv);


        // Monster icons
        Utils.removeAllChildren(enemiesPanel);

        int n = 0;
        foreach(Monster.Type type in land.enemyTypes) {
            createMonsterIcon(type, n++, enemiesPanel);
        }


        // Quest lands never show the new-monster row. Other lands show it only when GameData links
        // a monster type to the land's index.
        if (isFromQuest()) {
            // hide new monster panel
            lblNewMonsterField.SetActive(false);
            newMonsterPanel.SetActive(false);
        }
        else {
            lblNewMonsterField.SetActive(true);

            Utils.removeAllChildren(newMonsterPanel);
            Monster.Type newbiesType = GameData.instance.getLandAssociatedMonster(land.index);
            if (newbiesType != Monster.Type.Unknown) {
                createMonsterIcon(newbiesType, 0, newMonsterPanel);
                newMonsterPanel.SetActive(true);
            }
            else {
                newMonsterPanel.SetActive(false);
            }
        }

        // A land with a description shows a scrolling quest text and hides the resource row and
        // type icon. A land without one shows the material grid instead.
        if (land.desc != null) {
            // Land Description
            this.lblResourcesField.SetActive(false);
            resourcesPanel.SetActive(false);
            this.iconType.SetActive(false);

            string questDesc = Utils.getString("S_QUEST_DESC") + ":";
            Utils.changeText(lblQuestField, questDesc);
            lblQuestField.SetActive(true);

            cpQuestDesc.SetActive(true);
            svQuestDesc.SetActive(true);
            Utils.changeText(cpQuestDesc, land.desc);

            // auto adjust height of description box
            float queestDescPanelHeight = Utils.getActualHeight(cpQuestDesc) + gridCellSize.y / 2;
            RectTransform questDescRect = cpQuestDesc.GetComponent<RectTransform>();
            questDescRect.sizeDelta = new Vector2(questDescRect.sizeDelta.x, queestDescPanelHeight);
            questDescRect.SetLeftTopPosition(Vector2.zero);

            MyScrollRect msrQuestDesc = svQuestDesc.GetComponent<MyScrollRect>();
            // Auto scrolling starts after 2 seconds. hide() stops it again.
            if (msrQuestDesc != null)
                msrQuestDesc.startAutoScrolling(2f);
        }
        else {
            // Icon type
            this.lblResourcesField.SetActive(true);
            resourcesPanel.SetActive(true);
            this.iconType.SetActive(true);

            this.lblQuestField.SetActive(false);
            this.cpQuestDesc.SetActive(false);

            Utils.removeAllChildren(resourcesPanel);

            // Materials the player has revealed for this land index show their real sprite. All
            // others show a question mark.
            List<ItemMaterial.Type> revealedMatList = GameData.instance.getRevealedMaterials(l.index);

            const float matIconSize = MATERIAL_ICON_SIZE;
            // One running index is shared by the wood, ore and herb loops, so all materials fill a
            // single grid in that order.
            int matCount = 0;
            foreach(var type in land.woodTypes) {
                createMaterialIcon(revealedMatList, type, matCount++, matIconSize);
            }
            foreach(var type in land.oreTypes) {
                createMaterialIcon(revealedMatList, type, matCount++, matIconSize);
            }
            foreach(var type in land.herbTypes) {
                createMaterialIcon(revealedMatList, type, matCount++, matIconSize);
            }
        }

        int teamIndex = GameData.instance.selectedTeamIndex;

        // Companions default to the currently selected team, with its cost worked out by MapScene.
        // This is the same call the companions dialog makes later.
        List<Monster> monsterList = GameData.instance.getTeamMonsterList(teamIndex);
        int payment = MapScene.instance.calculateCompanionsCost(monsterList);
        didPickCompanions(monsterList, payment);

        cost = land.getCost() + companionPayment;
        Utils.changeText(lblCost, cost.ToString());

        // The stamina label shows the amount doAdventure() will take: 5, or 7 for loot quests, or
        // 10 for village attack quests.
        int reqStamina = getReqStamina();
        Utils.changeText(lblStamina, reqStamina.ToString());

        adjustContentHeight();
        return true;
    }

    public override bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true) {
        if (base.hide(mode, bPlaySoundEffect)) {
            // Auto scrolling is stopped only when the base hide succeeds, so a refused hide leaves
            // the description still scrolling.
            MyScrollRect msrQuestDesc = svQuestDesc.GetComponent<MyScrollRect>();
            if (msrQuestDesc != null)
                msrQuestDesc.stopAutoScrolling();

            return true;
        }
        else
            return false;
    }

    // hidden text
    private void createMaterialIcon(List<ItemMaterial.Type> revealedMatList, 
        ItemMaterial.Type type, 
        int index, 
        float size) {
        string spriteFname = null;

        // A material is shown if it is revealed or if the TempData testing flag is on. A null
        // revealed list counts as nothing revealed.
        if ((revealedMatList != null && revealedMatList.Contains(type))
            || TempData.instance.TESTING_SHOW_LAND_MATERIAL) {

            spriteFname = ItemMaterial.getSpriteFilenameByType(type);
        }
        else {
            spriteFname = "icon_question";
        }

        GameObject tileObj = Utils.createImageGameObject(spriteFname);

        if (tileObj != null) {
            float padding = size;
            int maxCountPerRow = 7;

            tileObj.name = type.ToString();
            tileObj.transform.SetParent(resourcesPanel.transform);
            tileObj.transform.localScale = new Vector2(1f, 1f);

            RectTransform rt = tileObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);

            // Icons are laid out 7 per row with no gap, each cell one icon size wide. With size 64
            // and index 8, the column is 1 and the row is 1, so the center is at (32 + 64, -32 -
            // 64) = (96, -96) from the panel's top left.
            float offsetX = (size / 2) + index % maxCountPerRow * padding;
            float offsetY = (-size / 2) - index / maxCountPerRow * padding;
            rt.localPosition = new Vector2(offsetX, offsetY);
            rt.sizeDelta = new Vector2(size, size);
        }
    }

    // show enemies
    private void createMonsterIcon(Monster.Type type, 
        int index, 
        GameObject panel) {
        const float arrowSize = 56f;
        GameObject obj = null;
        float offsetY = 0f;

        Vector2 boundarySize = Utils.getBoundarySize(panel);
        // Icon size follows the panel height, so icons fill the row height. Spacing between icons
        // is always 56 units, whatever the size.
        float size = boundarySize.y;

        List<Monster.Type> unlockedMonsterList = GameData.instance.getUnlockedCreatureTypes();
        bool bUnlocked = unlockedMonsterList.Contains(type);

        // Monster types not yet unlocked show a question mark, moved 10 units lower than a real
        // monster image.
        if (bUnlocked) {
            obj = Monster.createImageObjByType(type, 1, MyColor.white, size);
        }
        else {
            obj = Utils.createImageGameObject("icon_question");
            offsetY = -10f;
        }


        if (obj != null) {
            float padding = arrowSize;
            int maxCountPerRow = 9;

            const float positionOffsetX = -16f;

            obj.name = type.ToString();
            obj.transform.SetParent(panel.transform);
            obj.transform.localScale = new Vector2(1f, 1f);

            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);

            // avoid obje go outside parent panel
            float offsetX = positionOffsetX + (size / 2) + index % maxCountPerRow * padding;
            float offsetY_ = 8f + offsetY - (size / 2) - index / maxCountPerRow * padding;
            rt.localPosition = new Vector2(offsetX, offsetY_);
            rt.sizeDelta = new Vector2(size, size);
        }
        else {
            logWarning("cannot find sprite!");
        }
    }

    protected override void adjustContentHeight() {
    }

    public void doPickCompanions() {
        // In tutorial mode the tutorial step is shown after one slide duration, so it appears once
        // the companions dialog has slid in.
        mapScene.showCompanionsDlg();
        if (mapScene.bTutorialEnabled) {
            // delay a bit
            Utils.delayProcess(ANIM_DURATION_SLIDE, () => { mapScene.showTutorial(108); });
        }
    }

    /// <summary>
    /// Called by show() with the selected team and also as the result of picking companions. It
    /// updates the cost, rebuilds the companion row and replaces goingMonsterList. land must
    /// already be set, since the cost reads it.
    /// </summary>
    public void didPickCompanions(List<Monster> list, int payment) {
        companionPayment = payment;
        cost = land.getCost() + companionPayment;
        Utils.changeText(lblCost, cost.ToString());

        Utils.removeAllChildren(companionsPanel.gameObject);

        int index = 0;
        float panelWidth = companionsPanel.GetWidth();
        float panelHeight = companionsPanel.GetHeight();
        const float size = 100f;
        // Four 100-unit slots share the panel width with five equal gaps. With a 600-wide panel
        // the gap is (600 - 400) / 5 = 40, so the third companion (index 2) starts at x = 40 + 2 *
        // 140 = 320.
        float xPadding = (panelWidth - (size * 4f)) / 5f;

        foreach(var m in list) {
            GameObject obj = (GameObject)Instantiate(templateBlock);
            obj.name = "Monster";
            obj.transform.SetParent(companionsPanel.transform);
            obj.SetActive(true);

            float offsetX = xPadding + index * (size + xPadding);
            float offsetY = 0f;

            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(size, size);
            rt.localScale = new Vector2(1f, 1f);
            rt.localPosition = new Vector2(offsetX, offsetY);
            Utils.log(rt.localPosition.ToString());

            index++;

            var imagePanel = obj.transform.Find("ImagePanel");
            if (imagePanel != null) {
                Utils.removeAllChildren(imagePanel);

                GameObject monsterSize = m.createImageObj(100f);
                monsterSize.transform.SetParent(imagePanel);
                monsterSize.transform.localPosition = Vector2.zero;
            }

            var levelTransform = obj.transform.Find("Level");
            if (levelTransform != null) {
                Utils.changeText(levelTransform, "Lv " + m.level);
                levelTransform.gameObject.SetActive(true);
            }
            else {
                Utils.logWarning("cannot find level text object");
            }

            var tfFavorite = obj.transform.Find("Favorite Icon");
            if (tfFavorite != null) {
                tfFavorite.gameObject.SetActive(m.bFavorite);
            }
            else
                Utils.logWarning("cannot find favorite icon object");

            var strongerIconTx = obj.transform.Find("Stronger Icon");
            GameObject strongerIconObj = strongerIconTx.gameObject;
            // Stronger monsters get a badge: the super icon if isSuper() is true, otherwise the
            // stronger icon.
            if (m.isStronger()) {
                strongerIconObj.SetActive(true);

                Sprite iconSprite = (m.isSuper()) ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                Utils.changeImage(strongerIconObj, iconSprite);
            }
            else {
                strongerIconObj.SetActive(false);
            }

            var tfMaxSym = obj.transform.Find("Max Symbol");
            if (tfMaxSym != null) {
                tfMaxSym.gameObject.SetActive(m.isLevelExceed());
            }
        }

        this.goingMonsterList = new List<Monster>(list); // copy the list
    }


    /// <summary>
    /// True only for a land marked as coming from a quest that also carries a quest object.
    /// </summary>
    public bool isFromQuest() {
        return land != null && land.bFromQuest && land.quest != null;
    }

    private int getReqStamina() {
        // hard code
        int stamina = 5;
        // Non-quest lands and other quest types keep the base cost of 5.
        if (isFromQuest()) {
            if (land.quest.type == Quest.Type.Loot) {
                stamina = 7;
            }
            else if (land.quest.type == Quest.Type.Attack_Village) {
                stamina = 10;
            }
        }
        return stamina;
    }

    // on click lblTitle
    public void doViewLandTypeDesc() {
        // Lands with a quest object show no type description when the title is clicked.
        if (land.quest == null) {
            string str = land.getTypeDesc();
            scene.alert(str);
        }
    }

    // on click btnGo
    public void doAdventure() {
        if (!isAbleToClickButton())  {
            scene.showDisableUIMsg();
            return;
        }

        if (bReadyToGo) // make sure only call one time
            return;

        bool ableToGo = false;

        // A free trip skips both the money and the stamina checks.
        if (cost > 0) {
            // check required stamina
            int reqStamina = getReqStamina();

            // check if player has enough money
            int playerMoney = GameData.instance.playerData.money;
            int playerStamina = GameData.instance.stamina;
            if (playerMoney >= cost) 
            {
                if (playerStamina >= reqStamina) {
                    GameData.instance.playerData.decreaseMoney(cost);
                    SoundManager.play("money_dropped");
                    GameData.instance.decreaseStamina(reqStamina);
                    if (mapScene != null)
                        mapScene.updateStamina(true);


                    // increase money for all monsters in list
                    if (goingMonsterList != null) {
                        int n = 0;
                        foreach(var m in goingMonsterList) {
                            m.increaseMoney(m.getAdventureCost());
                            n++;
                        }
                    }

                    // can go
                    ableToGo = true;
                }
                else {
                    // show recover stamina dialog
                    Sprite gemIconSprite = Utils.getSpriteFromSheet("icon_gem");
                    int reqNumber = Const.RESTORE_STAMINA_REQ_GEM_NUMBER;
                    scene.confirmCust("S_CONFIRM_RESTORE_STAMINA",
                        () => {
                            // on decide to buy
                            if (GameData.instance.decreaseGem(reqNumber)) {
                                GameData.instance.increaseStamina(100);
                                if (mapScene != null) {
                                    mapScene.showPlayerInfo(true);
                                    mapScene.updateStamina(true);
                                }
                                SoundManager.play("buy");
                            }
                            else {
                                // can't afford
                                scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                                SoundManager.playError();
                            }
                        }, null,
                        gemIconSprite, reqNumber.ToString());

                    SoundManager.playError();
                }
            }
            else {
                // can't afford
                mapScene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
                SoundManager.playError();
            }
        }
        else {
            ableToGo = true;
        }


        // In tutorial mode the trip always goes ahead, even when the money or stamina check failed
        // and nothing was charged.
        if (scene.bTutorialEnabled) {
            ableToGo = true; // keep going
        }

        if (ableToGo) {
            bReadyToGo = true;


            mapScene.showPlayerInfo(true);
            // Earned experience and kill counts from earlier adventures are cleared before the new
            // one starts.
            TempData.instance.clearEarnedExpDic();
            TempData.instance.clearKillCountDic();

            // init team
            TempData.instance.companions = null;
            if (goingMonsterList != null) {
                TempData.instance.companions = new List<Monster>(goingMonsterList); // copy list reference
            }

            StartCoroutine(readyToGo());
        }
    }

    private IEnumerator readyToGo() {
        SoundManager.play("lets_go");

        // The one-second wait lets the "lets_go" sound play before the scene changes to the
        // adventure for this land.
        yield return new WaitForSeconds(1f);

        // go to next scene
        mapScene.goToAdventure(land);
    }

}
