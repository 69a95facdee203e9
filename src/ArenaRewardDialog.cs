/*
 * Shows the player's arena rewards as pages of up to 30 rows and lets them claim gem rewards. When
 * shown, it reuses the reward list cached in TempData, and fetches it from the server through
 * ConnManager only when that list is empty. updateDisplay copies the current page's slice into
 * remainList. The showNextData coroutine then builds one row per pass, stacks the rows downward by
 * accumulating totalHeight, sizes the content panel and refreshes the paging buttons. Claiming
 * reads the row's "pkey" and "index" labels back from the UI to find the reward and update it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ArenaRewardDialog : MyDialog {

    /// <summary>
    /// Paging buttons; they stay disabled until a page has finished drawing.
    /// </summary>
    public GameObject btnNextPage;
    public GameObject btnPrevPage;

    /// <summary>
    /// Holds every reward across all pages. After show it is the same List object as
    /// TempData.instance.arenaRewardList, so rewards appended after a fetch stay cached for later
    /// openings.
    /// </summary>
    private List<ArenaReward> dataList = new List<ArenaReward>();
    /// <summary>
    /// Rows of the current page not yet built; showNextData consumes it from the front.
    /// </summary>
    private List<ArenaReward> remainList = new List<ArenaReward>();
    /// <summary>
    /// Zero-based row number within the page, written into the row's "index" label; doClaimReward
    /// adds page * 30 to get back to the dataList position.
    /// </summary>
    private int currIndex;
    private int page;
    /// <summary>
    /// Running height of the rows stacked so far; the next row is placed at its negation.
    /// </summary>
    private float totalHeight;

    public ArenaRewardDialog() {
    }

    protected override void Awake() {
        base.Awake();
        // Hides the template so only its clones appear, and disables paging until data arrives.
        templateBlock.SetActive(false);
        Utils.disableButton(btnNextPage);
        Utils.disableButton(btnPrevPage);
    }

    protected override void Start() {
        base.Start();
        string title = Utils.getString("S_ARENA_REWARD_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        if (base.show(AnimationMode.Slide, true)) {
            dataList = TempData.instance.arenaRewardList;
            // Either requests the list or draws straight from the cache; both paths end in
            // updateDisplay.
            retrieveDataFromServer();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds one row, yields, then starts a fresh coroutine for the next row, so rows appear over
    /// several frames. With a template height of 100 and a gap of 10, rows sit at y 0, -110 and
    /// -220. After three rows totalHeight is 330, and the final branch trims it to 320 for the
    /// panel height.
    /// </summary>
    private IEnumerator showNextData() {
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();
        float gap = 10;

        if (remainList.Count > 0) {
            ArenaReward data = remainList[0];
            remainList.RemoveAt(0);
            float height = createBlock(currIndex, data, gap, -totalHeight);
            totalHeight += (height + gap);
            ++currIndex;
            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        } else {
            Vector2 blockSize = templateBlock.GetSize();
            float height = blockSize.y;
            // Removes the gap added after the last row, so the panel ends at that row's bottom
            // edge.
            totalHeight -= gap;
            cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, totalHeight);
            // Re-enables the paging buttons that doNextPage and doPrevPage disabled.
            updatePrevNextButton();
        }
    }

    /// <summary>
    /// Clones the template at offsetY and stretches it to the panel width by zeroing its left and
    /// right offsets, then fills its labels. It returns the template height, not a measured one.
    /// Null data creates nothing and returns 0. The "index" and "pkey" texts are parsed back by
    /// doClaimReward, so they must stay plain integers.
    /// </summary>
    private float createBlock(int index, ArenaReward data, float gap, float offsetY) {
        if (data == null) {
            logWarning("rankingData is null!");
            return 0;
        }

        Vector2 blockSize = templateBlock.GetSize();
        float height = blockSize.y;

        float offsetX = 0;

        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "Data " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(offsetX, offsetY);
        block.SetActive(true);

        RectTransform blockrt = block.GetComponent<RectTransform>();
        blockrt.offsetMin = new Vector2(0, blockrt.offsetMin.y);
        blockrt.offsetMax = new Vector2(0, blockrt.offsetMax.y);

        Transform t1 = block.transform.Find("index");
        Utils.changeText(t1, index.ToString());

        Transform t2 = block.transform.Find("pkey");
        Utils.changeText(t2, data.pkey.ToString());

        Transform t3 = block.transform.Find("Image");
        // Uses the opened chest sprite when the reward is already claimed.
        string sheetName = getChestSpriteNameByAmount(data.amount, data.status == ArenaReward.Status.CLAIMED);
        Sprite sprite = Utils.getSpriteFromSheet(sheetName);
        Utils.changeImage(t3, sprite);

        Transform t4 = block.transform.Find("Title");
        string text = data.generateTitle();
        Utils.changeText(t4, text);

        Transform t5 = block.transform.Find("Amount Panel").Find("Value Panel");
        Transform t6 = t5.Find("Text");
        Utils.changeText(t6, data.amount.ToString());

        Transform t7 = block.transform.Find("Time Panel").Find("Time Value");
        text = Utils.getTimestamp(data.createdTime, "MM/dd");
        Utils.changeText(t7, text);

        Transform t8 = block.transform.Find("Claim Button");
        t6 = t8.Find("Text");
        text = Utils.getString("S_CLAIM");
        Utils.changeText(t6, text);

        Transform t9 = block.transform.Find("Claimed Text");
        text = Utils.getString("S_CLAIMED");
        Utils.changeText(t9, text);

        // Exactly one of the Claim button and the Claimed text is visible.
        if (data.status == ArenaReward.Status.CLAIMED) {
            t8.gameObject.SetActive(false);
            t9.gameObject.SetActive(true);
        } else {
            t8.gameObject.SetActive(true);
            t9.gameObject.SetActive(false);
        }

        return height;
    }

    /// <summary>
    /// Paging only re-slices the list already held and makes no server request. maxArenaRewardPage
    /// is set by updateDisplay when it meets a short or empty page.
    /// </summary>
    public void doNextPage() {
        if (page < TempData.instance.maxArenaRewardPage) {
            Utils.disableButton(btnNextPage);
            Utils.disableButton(btnPrevPage);
            ++page;
            updateDisplay();
        }
    }

    public void doPrevPage() {
        if (page > 0) {
            Utils.disableButton(btnNextPage);
            Utils.disableButton(btnPrevPage);
            --page;
            updateDisplay();
        }
    }

    /// <summary>
    /// Prev is enabled above page 0; Next is enabled while page is below the known last page.
    /// </summary>
    private void updatePrevNextButton() {
        if (page == 0) {
            Utils.disableButton(btnPrevPage);
        } else {
            Utils.enableButton(btnPrevPage);
        }

        if (page >= TempData.instance.maxArenaRewardPage) {
            Utils.disableButton(btnNextPage);
        } else {
            Utils.enableButton(btnNextPage);
        }
    }

    /// <summary>
    /// A null user id returns before anything is drawn, so the paging buttons stay disabled.
    /// </summary>
    private void retrieveDataFromServer() {
        string uid = UserPref.getUserId();
        if (uid == null) {
            logWarning("uid is null!");
            return;
        }

        if (dataList.Count == 0) {
            // The loading animation and mask cover the request. The callback hides them and calls
            // updateDisplay in every outcome, so a failed or empty response still draws the "no
            // data" page.
            scene.showLoadingAnim(1f, true);
            scene.showMask();
            Singleton<ConnManager>.Instance.getArenaRewardList(uid, delegate(bool result, int respCode, JsonData data) {
                scene.hideLoadingAnim();
                scene.hideMask();

                if (result) {
                    if (data != null && data.Count > 0) {

                        List<JsonData> list = data.AsArray;
                        int index = 0;
                        foreach (JsonData item in list) {
                            ArenaReward rdata = new ArenaReward();
                            rdata.parseJSON(item);
                            dataList.Add(rdata);
                            ++index;
                        }

                    } else {
                        logWarning("no data!");
                    }
                } else {
                    logWarning("retrieve data failed! respCode: " + respCode);
                }

                updateDisplay();
            });
        } else {
            updateDisplay();
        }
    }

    /// <summary>
    /// Clears the panel and takes indices page * 30 to page * 30 + 29. For example, with 45 rewards
    /// page 1 gets indices 30–44, which is 15 rows. Fewer than 30 rows marks page 1 as the last
    /// page, and Next becomes disabled.
    /// </summary>
    private void updateDisplay() {
        Utils.removeAllChildren(displayPanel);
        remainList.Clear();
        totalHeight = 0;

        for (int i = 0; i < 30; ++i) {
            int index = page * 30 + i;
            if (index < dataList.Count) {
                remainList.Add(dataList[index]);
            }
        }

        if (remainList.Count > 0) {
            if (remainList.Count < 30) {
                TempData.instance.maxArenaRewardPage = page;
            }

            currIndex = 0;
            StartCoroutine(showNextData());
        } else {
            // An empty page means the previous page was the last one. With exactly 60 rewards,
            // page 2 is empty and sets the last page to 1. On page 0 the value becomes -1, which
            // also disables Next.
            TempData.instance.maxArenaRewardPage = page - 1;
            Vector2 csize = Utils.getBoundarySize(displayPanel.transform.parent);
            string title = Utils.getString("S_NO_DATA");
            GameObject block = Utils.createTextGameObject(title, MyColor.textColor, 32);
            block.SetSize(new Vector2(400, 50));
            block.transform.SetParent(displayPanel.transform);
            // Places the "no data" label at half the parent's width and half its height downward
            // from the panel origin.
            block.transform.localPosition = new Vector2(csize.x / 2, -csize.y / 2);

            updatePrevNextButton();
        }
    }

    /// <summary>
    /// Expects the clicked button to be a direct child of the row, so its parent is the row holding
    /// the "pkey" and "index" labels. An unparsable pkey sends no request.
    /// </summary>
    public void doClaimReward() {
        log("claim reward!");

        GameObject selObj = Utils.getSelectedGUI();
        if (selObj != null) {
            Transform block = selObj.transform.parent;
            Transform t1 = block.Find("pkey");
            string text = Utils.getTextFromComponent(t1);

            int pkey = 0;
            if (int.TryParse(text, out pkey)) {
                scene.showLoadingAnim(1f, true);
                scene.showMask();

                string uid = UserPref.getUserId();
                string token = UserPref.getToken();
                Singleton<ConnManager>.Instance.cliamArenaReward(uid, token, pkey, delegate(bool result, int respCode, JsonData data) {
                    scene.hideLoadingAnim();
                    scene.hideMask();

                    if (result) {
                        // The button swap happens for every successful claim, whatever the reward
                        // type.
                        Transform t2 = block.transform.Find("Claim Button");
                        Transform t3 = block.transform.Find("Claimed Text");
                        t2.gameObject.SetActive(false);
                        t3.gameObject.SetActive(true);

                        Transform t5 = block.transform.Find("index");
                        string text2 = Utils.getTextFromComponent(t5);
                        int index = -1;

                        if (int.TryParse(text2, out index)) {
                            // Row 4 on page 2 maps to dataList[64].
                            index += page * 30;
                            if (dataList.Count > index) {
                                var adata = dataList[index];

                                // Only gem rewards are marked claimed locally, credited, saved,
                                // and switched to the opened chest sprite.
                                if (adata.type == ArenaReward.Type.Gem) {
                                    adata.status = ArenaReward.Status.CLAIMED;
                                    GameData.instance.increaseGem(adata.amount);
                                    GameData.save();
                                    MyScene current = Singleton<GameManager>.Instance.getCurrScene();
                                    current.showSavingMask();

                                    int amount = adata.amount;
                                    // The animation count is amount to the power 0.7, truncated.
                                    // For example, 20 gems gives about 8.1, so 8; 1 gives 1; 0
                                    // gives none.
                                    int count = (int)Mathf.Pow(amount, 0.7f);
                                    Utils.log("amount: " + amount + ", count: " + count);
                                    if (count > 0) {
                                        scene.playFlyingGemAnimation(count);
                                    }

                                    Transform t6 = block.transform.Find("Image");
                                    string sheetName = getChestSpriteNameByAmount(adata.amount, true);
                                    Sprite sprite = Utils.getSpriteFromSheet(sheetName);
                                    Utils.changeImage(t6, sprite);
                                }
                            } else {
                                logWarning("cannot retrieve the data!");
                            }
                        }
                    } else {
                        // On failure the row is left unchanged and the alert shows the response
                        // code.
                        SoundManager.playError();
                        string message = Utils.getString("S_ALERT_CLAIM_REWARD_FAILED", respCode);
                        scene.alert(message);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Picks the chest tier by amount: under 5 is a, 5–9 is b, 10–14 is c, and 15 or more is d. The
    /// suffix is 2 when opened and 1 otherwise, so 12 claimed gives "chest_c_2".
    /// </summary>
    private string getChestSpriteNameByAmount(int amount, bool bOpened) {
        string sheetName = null;
        string cname = "a";

        if (amount >= 15) {
            cname = "d";
        } else if (amount >= 10) {
            cname = "c";
        } else if (amount >= 5) {
            cname = "b";
        }

        sheetName = "chest_" + cname + "_" + (bOpened ? "2" : "1");
        return sheetName;
    }

}
