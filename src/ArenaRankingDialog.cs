/*
 * Shows the arena ranking table for one category a page at a time, with paging, a search for the
 * player's own place and a pop-up of a ranked player's party. Ranking entries are cached in
 * TempData dictionaries keyed by rank, one dictionary per category. retrieveDataFromServer asks
 * the server only on a search or when the page's first rank is not cached; it merges the answer
 * into that dictionary and calls updateDisplay. updateDisplay collects the page's ranks into
 * remainList, and a coroutine chain builds one row per frame, then sizes the panel and re-enables
 * the paging buttons. Clicking a row reads its hidden pkey, fetches that challenge's party and
 * shows it in partyInfoPanel beside the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class ArenaRankingDialog : MyDialog {
    public GameObject btnNextPage;
    public GameObject btnPrevPage;
    public GameObject btnSearch;
    public GameObject btnSwitchCategory;
    public GameObject templateBlock2;
    public GameObject monsterTemplateBlock;
    public MyDialog partyInfoPanel;
    /// <summary>
    /// Rank-to-entry cache for the current category; it is TempData's own dictionary object, so
    /// entries added here go into TempData.
    /// </summary>
    Dictionary<int, ArenaRanking> dataDic = null;
    /// <summary>
    /// Entries still waiting to be drawn, taken from the front by showNextData.
    /// </summary>
    List<ArenaRanking> remainList = new List<ArenaRanking>();
    int currIndex;
    /// <summary>
    /// Zero-based page; page p covers ranks p*N+1 to p*N+N, where N is
    /// Const.ARENA_RANKING_DATA_PER_PAGE.
    /// </summary>
    int page;
    /// <summary>
    /// Unknown only until the first show, which picks a category.
    /// </summary>
    Challenge.Category currCategory = Challenge.Category.Unknown;
    /// <summary>
    /// Row last clicked; showPartyInfoPanel places the pop-up beside it.
    /// </summary>
    GameObject selectedBlock = null;
    /// <summary>
    /// Running vertical offset of the next row, gaps included.
    /// </summary>
    float totalHeight = 0;
    protected override void Awake()
    {
        base.Awake();
        templateBlock.SetActive(false);
        templateBlock2.SetActive(false);
        monsterTemplateBlock.SetActive(false);

        // The paging buttons start disabled and are enabled by updatePrevNextButton once a page
        // has been drawn.
        Utils.disableButton(btnNextPage);
        Utils.disableButton(btnPrevPage);
    }
    protected override void Start()
    {
        base.Start();

        string title = Utils.getString("S_ARENA_RANKING");
        Utils.changeText(lblTitle, title);
    }
    public override bool show(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(MyDialog.AnimationMode.Slide, true)) {
            // The category is chosen once, from the current arena challenge if there is one and
            // otherwise v44. Later shows keep the last category, including one picked by
            // doSwitchCategory.
            if (currCategory == Challenge.Category.Unknown) {
                if (TempData.instance.arenaData != null) {
                    currCategory = TempData.instance.arenaData.category;
                } else {
                    currCategory = Challenge.Category.v44;
                }
            }

            if (currCategory == Challenge.Category.v44) {
                dataDic = TempData.instance.arenaRankingDic44;
            } else if (currCategory == Challenge.Category.v88) {
                dataDic = TempData.instance.arenaRankingDic88;
            }

            updateSwitchCategoryButton();

            // Depending on whether the page's first rank is cached, this either redraws from the
            // cache or sends a request.
            retrieveDataFromServer();

            string uid = UserPref.getUserId();
            // Search needs both a user id and a current arena challenge.
            if (uid != null && TempData.instance.arenaData != null) {
                btnSearch.SetActive(true);
            } else {
                btnSearch.SetActive(false);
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
        if (remainList.Count > 0) {
            ArenaRanking data = remainList[0];
            remainList.RemoveAt(0);
            // Rows are placed top-down at -totalHeight, each followed by one gap: rows 100 high
            // with a gap of 10 sit at 0, -110 and -220.
            float height = createBlock(currIndex, data, gap, -totalHeight);
            totalHeight += height + gap;
            currIndex++;
            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        } else {
            Vector2 blockSize = templateBlock.GetSize();
            float height = blockSize.y;
            // The last row's trailing gap is removed, so three rows 100 high give 330 - 10 = 320.
            totalHeight -= gap;
            cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, totalHeight);

            // Prev and Next are re-enabled only here, after every row has been built.
            updatePrevNextButton();
        }
    }
    // return height of the block
    private float createBlock(int index, ArenaRanking data, float gap, float offsetY)
    {
        if (data == null) {
            logWarning("rankingData is null!");
            return 0;
        }

        string name = data.getDisplayName();

        GameObject tmpl = templateBlock;
        int rank = data.ranking;
        // Rank 3 or below uses the second template, which shows a cup image instead of a rank
        // number.
        if (rank <= 3) { tmpl = templateBlock2; }
        Vector2 tmpSize = tmpl.GetSize();
        // The template's height (size.y) is returned as the row
        // height.
        float rowHeight = tmpSize.y;
        float x = 0;
        float y = offsetY;

        GameObject tmpObj = GameObject.Instantiate(tmpl);
        tmpObj.name = "Data " + index;
        tmpObj.transform.SetParent(displayPanel.transform);
        tmpObj.transform.localScale = new Vector2(1, 1);
        tmpObj.transform.localPosition = new Vector2(x, y);
        tmpObj.SetActive(true);

        RectTransform prt = tmpObj.GetComponent<RectTransform>();
        prt.offsetMin = new Vector2(0, prt.offsetMin.y);
        prt.offsetMax = new Vector2(0, prt.offsetMax.y);

        Transform tmpTr = tmpObj.transform.Find("Value");
        Utils.changeText(tmpTr, index.ToString());

        Transform rankingPanel = tmpObj.transform.Find("Ranking Panel");
        if (rank <= 3) {
            // The cup sprite name ends with the rank, and each of ranks 1, 2 and 3 tints the whole
            // row with its own colour.
            Sprite cupBmp = Utils.getSpriteFromSheet("icon_prize_cup_" + rank);
            Transform iconTr = rankingPanel.transform.Find("Image");
            Utils.changeImage(iconTr, cupBmp);
            if (rank == 1) {
                Utils.setColor(tmpObj, new Color32(216, 193, 008, 255));
            } else if (rank == 2) {
                Utils.setColor(tmpObj, new Color32(176, 176, 176, 255));
            } else if (rank == 3) {
                Utils.setColor(tmpObj, new Color32(214, 102, 41, 255));
            }
        } else {
            Transform rankTr = rankingPanel.transform.Find("Text");
            Utils.changeText(rankTr, rank.ToString());
        }

        tmpTr = tmpObj.transform.Find("UID");
        Utils.changeText(tmpTr, data.uid);

        // The pkey text is read back by doClickBlock to fetch this player's party.
        tmpTr = tmpObj.transform.Find("pkey");
        Utils.changeText(tmpTr, data.pkey.ToString());

        tmpTr = tmpObj.transform.Find("Country");
        // A missing country code falls back to the unknown flag; otherwise the code is lower-cased
        // into the sprite name, so "US" looks up "flag_us".
        string flagSheetName = "flag_unknown";
        if (!string.IsNullOrEmpty(data.countryCode)) {
            flagSheetName = "flag_" + data.countryCode.ToLower();
        }
        Sprite flagBmp = Utils.getSpriteFromSheet(flagSheetName, "country_flag_atlas");
        Utils.changeImage(tmpTr, flagBmp);

        tmpTr = tmpObj.transform.Find("Name");
        Utils.changeText(tmpTr, name);

        tmpTr = tmpObj.transform.Find("Record Panel");

        Transform ttmpTr = tmpTr.transform.Find("Win");
        Utils.changeText(ttmpTr, data.win.ToString());

        ttmpTr = tmpTr.transform.Find("Lose");
        Utils.changeText(ttmpTr, data.lose.ToString());

        tmpTr = tmpObj.transform.Find("Score Panel");

        ttmpTr = tmpTr.transform.Find("Field");
        Utils.changeText(ttmpTr, Utils.getString("S_ARENA_SCORE"));

        ttmpTr = tmpTr.transform.Find("Value");
        Utils.changeText(ttmpTr, data.score.ToString());

        string uid = UserPref.getUserId();
        // The signed-in player's own row is marked with a colour fade.
        if (data.uid == uid) {
            Utils.fadeColor(tmpObj, MyColor.yellow, new Color32(54, 139, 146, 255), 0.5f);
        }

        return rowHeight;
    }

    public void showPartyInfoPanel(List<Monster> list)
    {
        // The panel height is the monster grid's height plus 20 of padding.
        float dyOffset = createMonsterBlocks(list);
        float paddingBtmAndTop = 20;
        float panelHeight = dyOffset + paddingBtmAndTop;

        partyInfoPanel.SetHeight(panelHeight);

        if (selectedBlock != null) {
            float blockHeight = Utils.getBoundarySize(selectedBlock).y;
            // dy is the world y of the selected row's bottom edge; the pop-up goes below the row
            // when it fits there.
            float dy = selectedBlock.transform.position.y - blockHeight;

            GameObject anchorObj = partyInfoPanel.transform.Find("Anchor").gameObject;
            // If the panel would reach below world y 0, its anchor is flipped vertically and moved
            // under the panel, and the panel moves above the row. For example, a row at y 300 that
            // is 100 high, with a 220-high panel, gives dy 200; 200 - 220 < 0, so dy becomes 200 +
            // 100 + 220 = 520.
            if (dy - panelHeight < 0) {
                anchorObj.transform.localScale = new Vector2(1, -1);
                anchorObj.transform.localPosition = new Vector2(120, -panelHeight - 10);
                dy += blockHeight + panelHeight;
            } else {
                anchorObj.transform.localScale = new Vector2(1, 1);
                anchorObj.transform.localPosition = new Vector2(120, 10);
            }

            // x is fixed at 110; only the vertical place follows the row.
            partyInfoPanel.transform.position = new Vector2(110, dy);
        }

        partyInfoPanel.gameObject.SetActive(true);
        partyInfoPanel.show();
    }
    public void hidePartyInfoPanel()
    {
        partyInfoPanel.gameObject.SetActive(false);
    }
    // return height of created monster blocks
    private float createMonsterBlocks(List<Monster> list)
    {
        if ((list == null) || (list.Count == 0)) {
            logWarning("list is empty!");
            return 0;
        }

        Transform monsterPanelTr = partyInfoPanel.transform.Find("Display Panel");
        Utils.removeAllChildren(monsterPanelTr.gameObject);
        int cnt = 0;
        int blkInView = 4;
        // rows is the count divided by four, rounded down, so 8 monsters give 2 rows and a grid
        // 192 high; that height sizes the display panel and is returned.
        int rows = list.Count / blkInView;
        float blkSize = 96;
        float panelWidth = monsterPanelTr.GetWidth();
        float dyh = rows * blkSize;
        monsterPanelTr.SetHeight(dyh);

        // The spare width is split into five equal gaps around four 96-wide cells.
        float gap = (panelWidth - blkSize * blkInView) / (blkInView + 1);

        foreach (Monster mcd in list) {
            GameObject monsterBlock = GameObject.Instantiate(monsterTemplateBlock);
            monsterBlock.name = "Monster";
            monsterBlock.transform.SetParent(monsterPanelTr.transform);
            monsterBlock.SetActive(true);

            MonsterBlock dataComp = monsterBlock.GetComponent<MonsterBlock>();
            dataComp.dataobj = mcd;
            // Cells fill four per row from the top-left corner, so cell 5 is column 1 of row 1.
            float x = gap + (cnt % blkInView) * (blkSize + gap);
            float y = -5 - (cnt / blkInView) * (blkSize);
            RectTransform crt = monsterBlock.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0f, 1f);
            crt.anchorMax = new Vector2(0f, 1f);
            crt.pivot = new Vector2(0f, 1f);
            crt.sizeDelta = new Vector2(blkSize, blkSize);
            crt.localScale = new Vector2(1f, 1f);
            crt.localPosition = new Vector2(x, y);
            cnt++;

            Transform tr = monsterBlock.transform.Find("ImagePanel");
            if (tr != null) {
                Utils.removeAllChildren(tr);
                GameObject obj = mcd.createImageObj(blkSize);
                obj.transform.SetParent(tr);
                obj.transform.localPosition = Vector2.zero;
            }

            GameObject icon = monsterBlock.transform.Find("Stronger Icon").gameObject;
            if (mcd.isStronger()) {
                icon.SetActive(true);
                Sprite bmp = mcd.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                Utils.changeImage(icon, bmp);
            } else {
                icon.SetActive(false);
            }
        }
        return dyh;
    }
    public void doRefresh()
    {
    }
    public void doSearch()
    {
        // A search always sends a request; the server's answer decides the page through the first
        // entry's rank.
        retrieveDataFromServer(true);
    }
    public void resetPage()
    {
        // Only the page number is reset; nothing is fetched or redrawn.
        page = 0;
    }
    public void doNextPage()
    {
        // maxArenaRankPage caps paging forward and is lowered once a short or empty page is found.
        if (page < TempData.instance.maxArenaRankPage) {
            // Both buttons stay disabled until the new page has been drawn.
            Utils.disableButton(btnNextPage);
            Utils.disableButton(btnPrevPage);
            page++;
            retrieveDataFromServer();
        }
    }
    public void doPrevPage()
    {
        if (page > 0) {
            Utils.disableButton(btnNextPage);
            Utils.disableButton(btnPrevPage);
            page--;
            retrieveDataFromServer();
        }
    }
    public void doSwitchCategory()
    {
        // Any category other than v44, Unknown included, switches to v44.
        if (currCategory == Challenge.Category.v44) {
            currCategory = Challenge.Category.v88;
            dataDic = TempData.instance.arenaRankingDic88;
        } else {
            currCategory = Challenge.Category.v44;
            dataDic = TempData.instance.arenaRankingDic44;
        }

        updateSwitchCategoryButton();

        page = 0;
        // The new category's last page is not known yet, so the cap is set to 999 and lowered when
        // a short or empty page comes back.
        TempData.instance.maxArenaRankPage = 999;

        retrieveDataFromServer();
    }
    private void updateSwitchCategoryButton()
    {
        Sprite bmp = null;
        // A category that is neither v44 nor v88 passes a null sprite.
        if (currCategory == Challenge.Category.v44) {
            bmp = Utils.getSpriteFromSheet("icon_arena_category_v44");
        } else if (currCategory == Challenge.Category.v88) {
            bmp = Utils.getSpriteFromSheet("icon_arena_category_v88");
        }
        Transform imageTr = btnSwitchCategory.transform.Find("Image");
        Utils.changeImage(imageTr, bmp);
    }
    public void doClickBlock()
    {
        // The selected row is stored for showPartyInfoPanel, which runs after the request answers.
        selectedBlock = Utils.getSelectedGUI();
        if (selectedBlock != null) {
            Transform pkeyTr = selectedBlock.transform.Find("pkey");
            Text text = pkeyTr.GetComponent<Text>();
            int pkey = 0;
            if (int.TryParse(text.text, out pkey)) {
                viewArenaChallenge(pkey);
            } else {
                logWarning("parse pkey error!");
            }
        } else {
            logWarning("no selected block!");
        }
    }
    private void updatePrevNextButton()
    {
        if (page == 0) {
            Utils.disableButton(btnPrevPage);
        } else {
            Utils.enableButton(btnPrevPage);
        }

        // Next is disabled on or past the last known page.
        if (page >= TempData.instance.maxArenaRankPage) {
            Utils.disableButton(btnNextPage);
        } else {
            Utils.enableButton(btnNextPage);
        }
    }
    private void retrieveDataFromServer(bool bSearch = false, Utils.MyCallback callback = null)
    {
        bool sendReq = false;
        if (bSearch) {
            sendReq = true;
        } else {
            // Outside a search, the request is skipped when the page's first rank is already
            // cached. Page 2 checks rank 2N+1, where N is ARENA_RANKING_DATA_PER_PAGE, so a partly
            // cached page is not fetched again.
            int ranking = page * Const.ARENA_RANKING_DATA_PER_PAGE + 1;
            sendReq = ((dataDic == null) || ((dataDic != null) && !dataDic.ContainsKey(ranking)));
        }
        string uid = UserPref.getUserId();
        // Without a user id nothing is sent, even for a search, and the cached page is redrawn.
        if (sendReq && uid != null) {
            // The loading animation and mask stay up until the callback, which hides them on every
            // outcome.
            scene.showLoadingAnim(1.0f);
            scene.showMask();
            Singleton<ConnManager>.Instance.getRankingList(uid, currCategory, page, bSearch, (bool result, int respCode, JsonData data) => {
                scene.hideLoadingAnim();
                scene.hideMask();
                if (result) {
                    if (data != null && data.Count > 0) {
                        List<JsonData> list = data.AsArray;
                        int cnt = 0;
                        foreach (JsonData jdata in list) {
                            ArenaRanking rd = new ArenaRanking();
                            rd.parseJSON(jdata);

                            if (uid != null && cnt == 0) {
                                // The first entry's rank sets the page, so a search lands on the
                                // page that holds it: with N per page, rank N+1 gives page 1.
                                page = (rd.ranking - 1) / Const.ARENA_RANKING_DATA_PER_PAGE;
                            }

                            // An entry already cached at that rank is replaced by the fresh one.
                            if (dataDic.ContainsKey(rd.ranking)) {
                                dataDic.Remove(rd.ranking);
                            }
                            dataDic.Add(rd.ranking, rd);

                            cnt++;
                        }

                        // A page shorter than N marks the current page as the last one.
                        if (list.Count < Const.ARENA_RANKING_DATA_PER_PAGE) {
                            TempData.instance.maxArenaRankPage = page;
                        }

                        updateDisplay();

                        // The callback runs only on a non-empty success, after the redraw has
                        // started.
                        if (callback != null) {
                            callback();
                        }
                    } else {
                        logWarning("no data!");
                        backFromEmptyPage(bSearch);
                        updateDisplay();
                    }
                } else {
                    logWarning("retrieve data failed! respCode: " + respCode);
                    // Response code 3 is the one case that alerts with "no data" and, like an
                    // empty answer, goes back to the last page; the page is redrawn either way.
                    if (respCode == ConnManager.RESP_CODE_NO_DATA) {
                        scene.alert("S_NO_DATA");
                        backFromEmptyPage(bSearch);
                    }
                    updateDisplay();
                }
            });
        } else {
            updateDisplay();
        }
    }
    /// <summary>
    /// An empty page ends the paging: a page turn goes back to the page before, which becomes the
    /// last one. A search keeps its page.
    /// </summary>
    private void backFromEmptyPage(bool bSearch)
    {
        if (!bSearch && page > 0) {
            page--;
            TempData.instance.maxArenaRankPage = page;
        }
    }
    private void viewArenaChallenge(int pkey)
    {
        scene.showLoadingAnim(1.0f);
        scene.showMask();
        // On failure or with no data, only the loading animation and mask are cleared, and no
        // panel appears.
        Singleton<ConnManager>.Instance.viewArenaChallenge(pkey, (bool result, int respCode, JsonData data) => {
            scene.hideLoadingAnim();
            scene.hideMask();
            if (result && (data != null)) {
                // The answer's "party_data" array is parsed entry by entry into Monster objects.
                List<JsonData> list = data["party_data"].AsArray;
                List<Monster> monsterList = new List<Monster>();
                foreach (JsonData jdata in list) {
                    Monster mcd = new Monster();
                    mcd.parseJSON(jdata);
                    monsterList.Add(mcd);
                }
                showPartyInfoPanel(monsterList);
            }
        });
    }
    private void updateDisplay()
    {
        // Each redraw starts from an empty panel, no pending rows and a hidden party pop-up.
        Utils.removeAllChildren(displayPanel);
        remainList.Clear();
        totalHeight = 0;
        hidePartyInfoPanel();

        for (int i = 0; i < Const.ARENA_RANKING_DATA_PER_PAGE; i++) {
            // Ranks missing from the cache are skipped, so the rows after a gap move up.
            int ranking = page * Const.ARENA_RANKING_DATA_PER_PAGE + 1 + i;
            if ((dataDic != null) && (dataDic.ContainsKey(ranking))) {
                remainList.Add(dataDic[ranking]);
            }
        }

        if (remainList.Count > 0) {
            currIndex = 0;
            StartCoroutine(showNextData());
        } else {
            Vector2 dpSize = Utils.getBoundarySize(displayPanel.transform.parent);
            string tmpStr = Utils.getString("S_NO_DATA");
            GameObject tmpObj = Utils.createTextGameObject(tmpStr, MyColor.textColor, 32);
            tmpObj.SetSize(new Vector2(400, 50));
            tmpObj.transform.SetParent(displayPanel.transform);
            tmpObj.transform.localPosition = new Vector2(dpSize.x/2, -dpSize.y/2);

            updatePrevNextButton();
        }
    }
}
