/*
 * Shows the arena opponents of one category as a vertical list in a sliding dialog and passes the
 * player's pick to ArenaScene. show stores the list and starts a coroutine chain that builds one
 * row per frame from the hidden template. Rows are stacked by the running rowsHeight field, and
 * displayPanel is sized once the list runs out. Each row keeps its list index in a "Value" text,
 * which doSelect reads back to find the chosen Challenge. Each row also holds a grid of monster
 * cells whose MonsterBlock component lets doClickMonsterBlock open monster details. doGiveup
 * abandons the current arena challenge on the server after a confirmation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class ArenaOpponentDialog : MyDialog {
    public GameObject btnGiveup;
    public GameObject monsterTemplateBlock;
    /// <summary>
    /// Opponents as passed to show; a row's index into this list is written to its "Value" text and
    /// read back by doSelect.
    /// </summary>
    List<Challenge> dataList;
    /// <summary>
    /// Index of the next opponent to build; the coroutine chain stops when it reaches
    /// dataList.Count.
    /// </summary>
    int currIndex;
    /// <summary>
    /// Sum of the heights of the rows built so far, without gaps; reset by show.
    /// </summary>
    float rowsHeight;
    Challenge.Category category;
    protected override void Awake()
    {
        base.Awake();
        // The templates stay hidden and are only cloned; each clone is switched on after it is
        // placed.
        templateBlock.SetActive(false);
        monsterTemplateBlock.SetActive(false);
    }
    protected override void Start()
    {
        base.Start();

        string title = Utils.getString("S_ARENA_OPPONENT_DLG_TITLE");
        Utils.changeText(lblTitle, title);

        Transform tr = btnGiveup.transform.Find("Text");
        Utils.changeText(tr, Utils.getString("S_GIVE_UP_ARENA"));
    }
    public bool show(List<Challenge> opponentsList, Challenge.Category aCategory)
    {
        if (base.show(MyDialog.AnimationMode.Slide, true)) {
            dataList = opponentsList;
            category = aCategory;
            Utils.removeAllChildren(displayPanel);
            currIndex = 0;
            rowsHeight = 0;
            RectTransform prt = gameObject.GetComponent<RectTransform>();
            // v88 passes 160 as the last inset and any other category passes 380, so the two
            // categories get different dialog heights.
            float bottom = (category == Challenge.Category.v88) ? 160 : 380;
            Utils.setRTLeftRightBottomTop(this.gameObject, 20, 20, 20, bottom);
            if (dataList.Count > 0) {
                StartCoroutine(showNextData());
            } else {
                // With no opponents, a "no data" label is centred in the visible area, which is
                // measured from displayPanel's parent.
                Vector2 dpSize = Utils.getBoundarySize(displayPanel.transform.parent);
                string tmpStr = Utils.getString("S_NO_DATA");
                GameObject tmpObj = Utils.createTextGameObject(tmpStr, MyColor.textColor, 32);
                tmpObj.SetSize(new Vector2(400, 50));
                tmpObj.transform.SetParent(displayPanel.transform);
                tmpObj.transform.localPosition = new Vector2(dpSize.x/2, -dpSize.y/2);
            }
            return true;
        } else {
            return false;
        }
    }
    private IEnumerator showNextData()
    {
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();
        float gap = 10;
        float height = 0;
        // height is local to each coroutine run, so the final run (the else branch) uses the
        // rowsHeight field, which sums the heights of all rows built so far.
        if (currIndex < dataList.Count) {
            Challenge data = dataList[currIndex];
            height = createBlock(currIndex, data, gap);
            currIndex++;
            // Each run builds one row, yields on WaitForSeconds(0) and then starts a fresh
            // coroutine for the next row, so a long list is spread over frames instead of built at
            // once.
            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        } else {
            int total = dataList.Count;
            // Rows are separated by one gap each, so n rows need n-1 gaps: three rows 200 high
            // give 600 + 2*10 = 620.
            float totalHeight = rowsHeight + (total - 1) * gap;
            cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, totalHeight);
        }
    }
    // return height of the block
    private float createBlock(int index, Challenge opponentData, float gap)
    {
        if (opponentData == null) {
            logWarning("opponentData is null!");
            return 0;
        }

        GameObject tmpObj = GameObject.Instantiate(templateBlock);
        tmpObj.name = "Opponent " + index;
        tmpObj.transform.SetParent(displayPanel.transform);
        tmpObj.transform.localScale = new Vector2(1, 1);

        // More than four monsters need a second row of cells, so the block is made 275 high;
        // otherwise it keeps the template's height.
        if (opponentData.monsters.Count > 4) {
            tmpObj.SetHeight(275);
        }
        
        Vector2 tmpSize = tmpObj.GetSize();
        // The block's height (size.y) is used for the
        // vertical stacking.
        float blockHeight = tmpSize.y;
        float x = 0;
        // y uses rowsHeight before this row is added, plus one gap per earlier row: with earlier
        // rows of 200 and 275, index 2 sits at -(475 + 20) = -495.
        float y = -(rowsHeight + index * gap);
        rowsHeight += blockHeight;
        tmpObj.transform.localPosition = new Vector2(x, y);
        tmpObj.SetActive(true);

        RectTransform prt = tmpObj.GetComponent<RectTransform>();
        // Zeroing the horizontal offsets makes the row span the full width between its anchors,
        // leaving the vertical offsets as placed.
        prt.offsetMin = new Vector2(0, prt.offsetMin.y);
        prt.offsetMax = new Vector2(0, prt.offsetMax.y);

        Transform tmpTr = tmpObj.transform.Find("Value");
        // The row stores the index, not the opponent data; doSelect parses it back.
        Utils.changeText(tmpTr, index.ToString());
        
        tmpTr = tmpObj.transform.Find("Title");
        Utils.changeText(tmpTr, opponentData.getDisplayName());

        tmpTr = tmpObj.transform.Find("Select Button");
        Transform ttmpTr = tmpTr.transform.Find("Text");
        Utils.changeText(ttmpTr, Utils.getString("S_SELECT"));

        createMonsterBlocks(tmpObj, opponentData.monsters);

        return blockHeight;
    }
    private void createMonsterBlocks(GameObject block, List<Monster> list) 
    {
        if ((list == null) || (list.Count == 0)) {
            logWarning("list is empty!");
            return;
        }

        Transform monsterPanelTr = block.transform.Find("Monsters Panel");
        Utils.removeAllChildren(monsterPanelTr.gameObject);
        int cnt = 0;
        float panelWidth = monsterPanelTr.GetWidth();
        float panelHeight = monsterPanelTr.GetHeight();
        float blockSize = 120;
        int blockInViewCnt = 4;
        // Up to four monsters use 120-wide cells, four per row, and the spare width is split into
        // count+1 equal gaps: a 600-wide panel gives (600-480)/5 = 24.
        float gap = (panelWidth - blockSize * blockInViewCnt) / (blockInViewCnt + 1);
        if (list.Count > 4) {
            blockSize = 96;
            blockInViewCnt = 5;
            // More than four monsters switch to 96-wide cells, five per row: the same 600-wide
            // panel gives (600-480)/6 = 20.
            gap = (panelWidth - blockSize * blockInViewCnt) / (blockInViewCnt + 1);
        }
        foreach (Monster mcd in list) {
            GameObject monsterBlock = GameObject.Instantiate(monsterTemplateBlock);
            monsterBlock.name = "Monster";
            monsterBlock.transform.SetParent(monsterPanelTr.transform);
            monsterBlock.SetActive(true);

            MonsterBlock dataComp = monsterBlock.GetComponent<MonsterBlock>();
            // The monster is kept on the cell so doClickMonsterBlock can find it from the clicked
            // object.
            dataComp.dataobj = mcd;
            // Cells fill rows left to right from the panel's top-left corner: with five per row,
            // cell 6 is column 1 of row 1, at x = gap + (96 + gap) and y = -5 - 96.
            float x = gap + (cnt % blockInViewCnt) * (blockSize + gap);
            float y = -5 - (cnt / blockInViewCnt) * (blockSize);
            RectTransform crt = monsterBlock.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0f, 1f);
            crt.anchorMax = new Vector2(0f, 1f);
            crt.pivot = new Vector2(0f, 1f);
            crt.sizeDelta = new Vector2(blockSize, blockSize);
            crt.localScale = new Vector2(1f, 1f);
            crt.localPosition = new Vector2(x, y);
            cnt++;

            Transform tr = monsterBlock.transform.Find("ImagePanel");
            if (tr != null) {
                Utils.removeAllChildren(tr);
                GameObject obj = mcd.createImageObj(blockSize);
                obj.transform.SetParent(tr);
                obj.transform.localPosition = Vector2.zero;
            }

            Transform lvTr = monsterBlock.transform.Find("Level");
            if (lvTr != null) {
                Utils.changeText(lvTr, "Lv " + mcd.level);
                lvTr.gameObject.SetActive(true);
            } else {
                Utils.logWarning("cannot find level text object");
            }

            GameObject icon = monsterBlock.transform.Find("Stronger Icon").gameObject;
            if (mcd.isStronger()) {
                icon.SetActive(true);
                // Super monsters get the super icon and other stronger ones the stronger icon; all
                // the rest hide it.
                Sprite bmp = mcd.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                Utils.changeImage(icon, bmp);
            } else {
                icon.SetActive(false);
            }
        }
    }
    public void doClickMonsterBlock()
    {
        // The clicked cell is taken from the EventSystem's current selection; objects without a
        // MonsterBlock, or with no monster on it, do nothing.
        GameObject clickObj = EventSystem.current.currentSelectedGameObject;
        if (clickObj != null) {
            MonsterBlock mb = clickObj.GetComponent<MonsterBlock>();
            if ((mb != null) && (mb.dataobj != null)) {
                scene.showMonsterInfo(mb.dataobj, ItemInfoDialog.Mode.Unknown);
            }
        } else {
            Utils.logWarning("there is no selected game object");
        }
    }
    public void doSelect()
    {
        GameObject clickObj = EventSystem.current.currentSelectedGameObject;
        if (clickObj != null) {
            // The selected object is the row's Select Button, so its parent is the row holding the
            // "Value" index.
            GameObject par = clickObj.transform.parent.gameObject;
            GameObject valObj = par.transform.Find("Value").gameObject;
            Text tx = valObj.GetComponent<Text>();
            int val = 0;
            if (int.TryParse(tx.text, out val)) {
                if ((val >= 0) && (val < dataList.Count)) {
                    Challenge data = dataList[val];
                    // The dialog hides only once ArenaScene takes the choice; with no ArenaScene
                    // it stays open.
                    if (ArenaScene.instance != null) {
                        ArenaScene.instance.didChooseOpponent(data);
                        hide(MyDialog.AnimationMode.Unknow, true);
                    }
                }
            } else {
                Utils.logWarning("cannot parse text to number");
            }
        } else {
            Utils.logWarning("there is no selected game object");
        }
    }
    public void doGiveup()
    {
        scene.confirm("S_CONFIRM_ARENA_GIVEUP", () => {
            string uid = UserPref.getUserId();
            string token = UserPref.getToken();
            // The challenge abandoned is TempData's arenaData, not one of the listed opponents.
            Challenge data = TempData.instance.arenaData;
            Singleton<ConnManager>.Instance.abandonArenaChallenge(uid, token, data, (bool result, int respCode, JsonData resp_data) => {
                if (result) {
                    if (ArenaScene.instance != null) {
                        ArenaScene.instance.abandonArenaData();
                    }
                } else {
                    string msg = Utils.getString("S_ALERT_ARENA_SEND_REQUEST_FAILED", respCode);
                    scene.alert(msg);
                    SoundManager.playError();
                }
            });

            // The dialog hides as soon as the request is sent, without waiting for the answer; a
            // failure is reported later through an alert and the error sound.
            hide(MyDialog.AnimationMode.Unknow, true);
        });
    }
}
