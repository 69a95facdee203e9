/*
 * Extends the monster list dialog so the player can pick up to maxCount monsters, as companions on
 * the map or as teammates in the arena. Picks build up in tmpSelectedList through the overridden
 * select and unselect hooks, and are copied to selectedList only when doOkay confirms them. hide
 * discards pending picks and the cost. On the map, a saved team can preload the selection,
 * MapScene recomputes the commission after each change, and confirming saves the team. In the
 * arena, confirming needs exactly maxCount picks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CompanionListDialog : MonsterListDialog {

    public GameObject lblTeam;
    public GameObject[] teamButtons;

    public GameObject lblCostField;
    public GameObject lblCostValue;

    public GameObject btnOkay;

    /// <summary>
    /// Pick limit set by show; updateTitle shows maxCount minus the current picks.
    /// </summary>
    private int maxCount;
    /// <summary>
    /// Only computed while MapScene exists; hide resets it to 0.
    /// </summary>
    private int totalCost = 0;
    /// <summary>
    /// 1-based team number last applied by selectTeam; doOkay saves it to GameData.
    /// </summary>
    private int selectedTeamIdx;

    /// <summary>
    /// Confirmed picks survive hide, while tmpSelectedList holds the picks still being edited.
    /// </summary>
    private List<Monster> selectedList = new List<Monster>();
    private List<Monster> tmpSelectedList = new List<Monster>();

    public CompanionListDialog() {
    }

    protected override void Awake() {
        base.Awake();
    }

    public bool show(int aMaxCount) {
        maxCount = aMaxCount;
        func = Function.PickTeammate;

        if (base.show(AnimationMode.Slide, true)) {

            // The long-press tip is shown while the returned counter is 5 or less.
            int count = GameData.instance.increaseTipCount("S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO", 99);
            if (count <= 5) {
                scene.growl("S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO");
            }

            updateTitle(selectedList.Count);

            if (lblTeam != null) {
                Utils.changeText(lblTeam, Utils.getString("S_TEAM") + ":");
                int teamIdx = GameData.instance.selectedTeamIndex;
                // Out-of-range stored team numbers are reset to 1; for example, 0 becomes 1.
                if (teamIdx < 1 || teamIdx > 6) {
                    teamIdx = GameData.instance.selectedTeamIndex = 1;
                }
            }

            if (lblCostField != null && lblCostValue != null) {
                string title = Utils.getString("S_COMMISSION") + ":";
                Utils.changeText(lblCostField, title);
                // Places the value 10 units right of the title's rendered width so it follows the
                // localized text. A title at x 20 with width 130 puts the value at x 160.
                float titleWidth = Utils.getActualWidth(lblCostField);
                float offsetX = lblCostField.transform.localPosition.x + titleWidth + 10;
                Vector3 label2Pos = lblCostValue.transform.localPosition;
                label2Pos.x = offsetX;
                lblCostValue.transform.localPosition = label2Pos;
                Utils.changeText(lblCostValue, totalCost.ToString());
            }

            return true;
        }
        return false;
    }

    public override bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true) {
        // Clears only pending picks; selectedList keeps the last confirmed choice.
        tmpSelectedList.Clear();
        totalCost = 0;

        return base.hide(mode, bPlaySoundEffect);
    }

    public void doOkay() {
        SoundManager.play("beep");

        if (MapScene.instance != null) {

            // During the tutorial at least one companion is required before step 114 is shown.
            if (scene.bTutorialEnabled) {
                if (tmpSelectedList.Count > 0) {
                    scene.showTutorial(114);
                } else {
                    scene.alert("S_ALERT_TUTORIAL_MUST_CHOOSE_COMPANION");
                    SoundManager.playError();
                    return;
                }
            }

            // Copies the list so later edits to tmpSelectedList do not change the confirmed one.
            selectedList = new List<Monster>(tmpSelectedList);
            MapScene.instance.didPickCompanions(selectedList, totalCost);

            GameData.instance.selectedTeamIndex = selectedTeamIdx;
            List<string> guidList = new List<string>();

            foreach (var item in selectedList) {
                guidList.Add(item.guid);
            }

            // Saves the picks' guids as the team chosen in this dialog.
            GameData.instance.setTeamData(GameData.instance.selectedTeamIndex, guidList);
            hide();

        } else if (ArenaScene.instance != null) {
            // The arena needs exactly maxCount teammates. If neither scene exists, confirming does
            // nothing and the dialog stays open.
            if (tmpSelectedList.Count != maxCount) {
                scene.alert("S_ALERT_TEAMMATE_NOT_ENOUGH");
                SoundManager.playError();
                return;
            }

            selectedList = new List<Monster>(tmpSelectedList);
            ArenaScene.instance.didChooseTeammate(selectedList);
            hide();
        }
    }

    /// <summary>
    /// After a sort, re-marks pending picks on the newly built blocks. Otherwise, on the map, it
    /// applies the saved team, which replaces pending picks. In the arena nothing is preselected.
    /// </summary>
    protected override void didFinishShowData() {
        if (bSorting) {
            bSorting = false;
            foreach (var item in tmpSelectedList) {
                GameObject gobj = getBlockByData(item);
                if (gobj != null) {
                    selectMonsterBlock(gobj);
                } else {
                    logWarning("cannot find monster block!");
                }
            }
        } else if (MapScene.instance != null) {
            selectTeam(GameData.instance.selectedTeamIndex);
        }
    }

    /// <summary>
    /// Outside the map, totalCost keeps its previous value.
    /// </summary>
    private void calculateCost() {
        if (MapScene.instance != null) {
            totalCost = MapScene.instance.calculateCompanionsCost(tmpSelectedList);
        }
    }

    private void updateCostDisplay() {
        if (lblCostValue != null) {
            Utils.changeText(lblCostValue, totalCost.ToString());
        }
    }

    public override void selectMonster() {
        // Ignored when a long press already fired, because a long press opens the monster's info.
        if (!bLongPressTriggered) {
            GameObject gobj = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            MonsterBlock mb = gobj.GetComponent<MonsterBlock>();

            if (!mb.bSelected) {
                // New picks are refused once the limit is reached; the message names companions on
                // the map and teammates in the arena.
                if (tmpSelectedList.Count < maxCount) {
                    selectMonsterBlock(gobj);
                    SoundManager.play("beep");

                    if (scene.bTutorialEnabled) {
                        scene.showTutorial(112);
                    }

                    Monster monster = mb.dataobj;
                    if (monster != null && monster.isLevelExceed()) {
                        int count = GameData.instance.increaseTipCount("S_GROWL_MONSTER_LEVEL_EXCEED", 99);
                        if (count <= 5) {
                            scene.growl("S_GROWL_MONSTER_LEVEL_EXCEED");
                        }
                    }
                } else {
                    string message = MapScene.instance != null ? "S_GROWL_COMPANIONS_FULL" : "S_GROWL_TEAMMATES_FULL";
                    scene.growl(message);
                    SoundManager.playError();
                }

            } else {
                unselectMonsterBlock(gobj);
                SoundManager.play("beep");
            }

            // Refreshes title and cost after every pick, unpick or refused pick.
            updateTitle(tmpSelectedList.Count);

            calculateCost();
            updateCostDisplay();
        }
    }

    private void updateTitle(int count) {
        // For example, maxCount 4 with 1 pick passes 3 to the title string.
        int leftCount = maxCount - count;
        string key = "S_TEAMMATE_LIST_DLG_TITLE";
        string label = Utils.getString(key, leftCount);
        Utils.changeText(lblTitle, label);
    }

    override protected bool selectMonsterBlock(GameObject gobj) {
        if (base.selectMonsterBlock(gobj)) {
            MonsterBlock mb = gobj.GetComponent<MonsterBlock>();
            Monster monster = mb.dataobj;

            // The Contains guard keeps re-applied picks, such as after a sort, from being added
            // twice.
            if (!tmpSelectedList.Contains(monster)) {
                tmpSelectedList.Add(monster);
            }

            return true;
        }
        return false;
    }

    override protected bool unselectMonsterBlock(GameObject gobj) {
        if (base.unselectMonsterBlock(gobj)) {
            MonsterBlock mb = gobj.GetComponent<MonsterBlock>();
            Monster monster = mb.dataobj;

            if (tmpSelectedList.Contains(monster)) {
                tmpSelectedList.Remove(monster);
            }

            return true;
        }
        return false;
    }

    override protected void unselectAllMonsterBlocks() {
        base.unselectAllMonsterBlocks();
        tmpSelectedList.Clear();
        // Recomputes the cost but leaves the label to callers; selectTeam refreshes it afterwards.
        calculateCost();
    }

    public void doChooseTeam() {
        GameObject gobj = Utils.getSelectedGUI();
        if (gobj != null) {
            MyObject mobj = gobj.GetComponent<MyObject>();
            if (mobj != null) {
                // The team number comes from the clicked button's MyObject.custValue.
                int teamIdx = mobj.custValue;
                selectTeam(teamIdx);
            }
        }
    }

    /// <summary>
    /// Replaces the current picks with the saved team. Monsters without a block in the list are
    /// logged and skipped. The team number is recorded before the cost, cost label and title are
    /// refreshed.
    /// </summary>
    private void selectTeam(int teamIdx) {
        unselectAllMonsterBlocks();
        unhighlightAllTeamButtons();
        highlightTeamButton(teamIdx);

        List<Monster> teamMonsters = GameData.instance.getTeamMonsterList(teamIdx);
        foreach (var item in teamMonsters) {
            GameObject gobj = getBlockByData(item);
            if (gobj != null) {
                selectMonsterBlock(gobj);
            } else {
                logWarning("cannot find monster block!");
            }
        }

        selectedTeamIdx = teamIdx;

        calculateCost();
        updateCostDisplay();
        updateTitle(tmpSelectedList.Count);
    }

    private void highlightTeamButton(int teamIdx) {
        // Team numbers are 1-based, so team 1 maps to teamButtons[0]; out-of-range numbers are
        // only logged.
        int idx = teamIdx - 1;
        if (idx >= 0 && idx < teamButtons.Length) {
            GameObject button = teamButtons[idx];
            if (button != null) {
                GameObject imageObj = button.transform.Find("Image").gameObject;
                GameObject textObj = button.transform.Find("Text").gameObject;
                Utils.setColor(imageObj, new Color32(255, 237, 0, 200));
                Utils.setColor(textObj, new Color32(32, 32, 32, 255));
            } else {
                logWarning("button object is null!");
            }
        } else {
            logWarning("index exceeds boundary!");
        }
    }

    /// <summary>
    /// Resets every team button to translucent black with the default text color before one is
    /// highlighted.
    /// </summary>
    private void unhighlightAllTeamButtons() {
        for (int i = 0; i < teamButtons.Length; ++i) {
            GameObject button = teamButtons[i];
            GameObject imageObj = button.transform.Find("Image").gameObject;
            GameObject textObj = button.transform.Find("Text").gameObject;
            Utils.setColor(imageObj, new Color32(0, 0, 0, 160));
            Utils.setColor(textObj, MyColor.textColor);
        }
    }

}
