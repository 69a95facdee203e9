/*
 * Shows paged arena battle history in two views: viewType 0 reads TempData's active list with the
 * player named on the left, and viewType 1 reads the passive list with the player on the right.
 * These TempData lists act as a page cache, and retrieveDataFromServer asks ConnManager only when
 * the cache lacks an item at the page's start index. updateDisplay slices the page into
 * remainList, and the showNextData coroutine builds one block per step, then sizes the content and
 * sets the page buttons. Short or empty pages lower TempData.maxArenaHistoryPage, which disables
 * Next.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ArenaHistoryDialog : MyDialog
{
    public GameObject btnNextPage;
    public GameObject btnPrevPage;
    public GameObject btnSwitch;

    private List<ArenaHistory> dataList;

    private int currIndex;
    private int page;
    /// <summary>
    /// 0 selects the active history list and 1 the passive one; doSwitch toggles between them.
    /// </summary>
    private int viewType;

    /// <summary>
    /// Running height of the blocks built so far on this page, including a gap after each; its
    /// negation is the y offset of the next block.
    /// </summary>
    private float totalHeight;

    /// <summary>
    /// Entries of the current page still waiting for showNextData to build them.
    /// </summary>
    private List<ArenaHistory> remainList = new List<ArenaHistory>();

    // Constructor
    public ArenaHistoryDialog()
    {

    }

    protected override void Awake()
    {
        base.Awake();

        this.templateBlock.SetActive(false);

        // Both page buttons stay disabled until a page has been displayed and updatePrevNextButton
        // has run.
        Utils.disableButton(this.btnNextPage);
        Utils.disableButton(this.btnPrevPage);
    }

    protected override void Start()
    {
        base.Start();

        string title = Utils.getString("S_ARENA_HISTORY_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    /// <summary>
    /// dataList is the TempData list itself, not a copy, so entries appended through it stay in
    /// TempData across openings.
    /// </summary>
    public void initDatalist()
    {
        if (this.viewType == 1)
        {
            this.dataList = TempData.instance.arenaHistoryPassiveList;
        }
        else
        {
            this.dataList = TempData.instance.arenaHistoryActiveList;
        }
    }

    override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(AnimationMode.Slide))
        {
            // show keeps the current page value, so reopening uses whatever page was last set for
            // this dialog.
            this.initDatalist();
            this.retrieveDataFromServer();
            return true;
        }
        return false;
    }

    private IEnumerator showNextData()
    {
        RectTransform cprt = this.displayPanel.GetComponent<RectTransform>();
        float gap = 10f;

        // Each call builds one block and yields, then starts the next call as a new coroutine, so
        // blocks appear over successive steps rather than all at once.
        if (this.remainList.Count > 0)
        {
            ArenaHistory data = this.remainList[0];
            this.remainList.RemoveAt(0);
            float height = this.createBlock(this.currIndex, data, gap, -this.totalHeight);
            this.totalHeight += height + gap;

            this.currIndex++;
            yield return new WaitForSeconds(0.0f);
            this.StartCoroutine(this.showNextData());
        }
        else
        {
            Vector2 blockSize = this.templateBlock.GetSize();
            float height = blockSize.y;
            // The gap added after the last block is removed before the content height is set.
            this.totalHeight -= gap;

            cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, this.totalHeight);

            this.updatePrevNextButton();
        }
    }

    private float createBlock(int index, ArenaHistory data, float gap, float offsetY)
    {
        // A null entry builds nothing and returns zero height, though showNextData still adds the
        // gap for it.
        if (data == null)
        {
            this.logWarning("rankingData is null!");
            return 0f;
        }

        Vector2 size = this.templateBlock.GetSize();
        float blockHeight = size.y;

        float x = 0f;
        float y = offsetY;

        GameObject blockObj = GameObject.Instantiate(this.templateBlock);
        blockObj.name = "Data " + index;

        blockObj.transform.SetParent(this.displayPanel.transform);
        blockObj.transform.localScale = new Vector2(1, 1);
        blockObj.transform.localPosition = new Vector2(x, y);

        blockObj.SetActive(true);

        RectTransform blockRt = blockObj.GetComponent<RectTransform>();
        blockRt.offsetMin = new Vector2(0, blockRt.offsetMin.y);
        blockRt.offsetMax = new Vector2(0, blockRt.offsetMax.y);

        Transform valueTrf = blockObj.transform.Find("Value");
        // Shows the block's position within the page, counting from 0 because updateDisplay resets
        // currIndex to 0.
        Utils.changeText(valueTrf, index.ToString());

        Transform nameTrf = blockObj.transform.Find("Name");
        // In the active view (0) the player's label goes on the left and the opponent on the
        // right; the passive view swaps them.
        if (this.viewType == 0)
        {
            Utils.changeText(nameTrf, Utils.getString("S_YOU"));
        }
        else
        {
            Utils.changeText(nameTrf, data.getDisplayName());
        }

        Transform oppNameTrf = blockObj.transform.Find("Opponent Name");
        if (this.viewType == 0)
        {
            Utils.changeText(oppNameTrf, data.getOpponentDisplayName());
        }
        else
        {
            Utils.changeText(oppNameTrf, Utils.getString("S_YOU"));
        }

        Transform resultFieldTrf = blockObj.transform.Find("Result Field");
        Utils.changeText(resultFieldTrf, Utils.getString("S_ARENA_HISTORY_RESULT"));

        valueTrf = blockObj.transform.Find("Result Panel").Find("Text");
        string resultStr = data.bVictory ? "Win" : "Lose";
        // A victory shows "Win" in red and a loss shows "Lose" in green.
        Color resultColor = data.bVictory ? MyColor.red : MyColor.green;
        Utils.changeText(valueTrf, resultStr);
        Utils.setColor(valueTrf.gameObject, resultColor);

        Transform sinceTrf = blockObj.transform.Find("Since");
        int elapsedSeconds = Utils.getElapsedSeconds(data.createdTime);
        string str = Utils.getTimeSinceString(elapsedSeconds);
        Utils.changeText(sinceTrf, str);

        return blockHeight;
    }

    /// <summary>
    /// Only the active view's page is reset; in the passive view, page keeps its value.
    /// </summary>
    public void resetPage()
    {
        if (this.viewType == 0)
        {
            this.page = 0;
        }
    }

    public void doNextPage()
    {
        if(this.page < TempData.instance.maxArenaHistoryPage)
        {
            // Both buttons are disabled while the new page loads; updatePrevNextButton enables
            // them again once the page is shown.
            Utils.disableButton(this.btnNextPage);
            Utils.disableButton(this.btnPrevPage);
            this.page++;
            this.retrieveDataFromServer();
        }
    }

    public void doPrevPage()
    {
        if(this.page > 0)
        {
            Utils.disableButton(this.btnNextPage);
            Utils.disableButton(this.btnPrevPage);
            this.page--;
            this.retrieveDataFromServer();
        }
    }

    public void doSwitch()
    {
        if(this.viewType == 0)
        {
            this.viewType = 1;
        }
        else
        {
            this.viewType = 0;
        }

        // The maximum page goes back to 999, so Next stays enabled in the new view until a short
        // or empty page lowers it.
        TempData.instance.maxArenaHistoryPage = 999;
        this.page = 0;
        this.initDatalist();
        this.retrieveDataFromServer();
    }

    private void updatePrevNextButton()
    {
        if(this.page == 0)
        {
            Utils.disableButton(this.btnPrevPage);
        }
        else
        {
            Utils.enableButton(this.btnPrevPage);
        }

        log ("########## page: " + this.page + ", max page: " + TempData.instance.maxArenaHistoryPage);
        // For example, with page 2 and maxArenaHistoryPage 2 after a short page 2 was seen, Next
        // is disabled.
        if(this.page >= TempData.instance.maxArenaHistoryPage)
        {
            Utils.disableButton(this.btnNextPage);
        }
        else
        {
            Utils.enableButton(this.btnNextPage);
        }
    }

    private void retrieveDataFromServer()
    {
        string userId = UserPref.getUserId();
        // A null user id is only logged; the request is still sent with it.
        if(userId == null)
        {
            this.logWarning("uid is null!");
        }

        // The server is asked only when the cache does not reach this page's first index: with 10
        // items per page, page 2 is fetched unless at least 21 items are already cached.
        int startIndex = Const.ARENA_HISTORY_DATA_PER_PAGE * this.page;
        if(this.dataList.Count < startIndex + 1)
        {
            scene.showLoadingAnim(1f, true);
            scene.showMask();
            // The loading animation and mask stay up until the callback, which removes them before
            // handling the result.
            Singleton<ConnManager>.Instance.getArenaHistoryList(userId, this.page, this.viewType, (bool result, int respCode, JsonData data)=>{
                scene.hideLoadingAnim();
                scene.hideMask();

                if(result)
                {
                    if(data != null && data.Count > 0)
                    {
                        List<JsonData> dataArray = data.AsArray;
                        int index = 0;
                        foreach(JsonData itemJson in dataArray)
                        {
                            ArenaHistory history = new ArenaHistory();
                            history.parseJSON(itemJson);
                            // Appended at the end of the cached list, while updateDisplay reads
                            // page N starting at index N times the page size.
                            this.dataList.Add(history);
                            index++;
                        }
                    }
                    else
                    {
                        this.logWarning("no data!");
                    }
                }
                else
                {
                    this.logWarning("retrieve data failed! respCode: " + respCode);
                }

                // The display is refreshed whether or not the request succeeded, so a failure
                // shows whatever the cache holds for this page, or the no-data text.
                this.updateDisplay();

            });
        }
        else
        {
            this.updateDisplay();
        }
    }

    private void updateDisplay()
    {
        Utils.removeAllChildren(this.displayPanel);

        // Copy data from databuffer
        this.remainList.Clear();
        this.totalHeight = 0f;

        for(int i=0;i<Const.ARENA_HISTORY_DATA_PER_PAGE;i++)
        {
            int dataIndex = Const.ARENA_HISTORY_DATA_PER_PAGE * this.page + i;
            if(dataIndex < this.dataList.Count)
            {
                this.remainList.Add(this.dataList[dataIndex]);
            }
        }

        if(this.remainList.Count > 0)
        {
            // A page shorter than the page size marks itself as the last page.
            if(this.remainList.Count < Const.ARENA_HISTORY_DATA_PER_PAGE)
            {
                TempData.instance.maxArenaHistoryPage = this.page;
            }

            this.currIndex = 0;
            this.StartCoroutine(this.showNextData());
        }
        else
        {
            // An empty page means the previous page was the last, so the maximum becomes page - 1;
            // an empty page 0 gives -1, which disables Next.
            TempData.instance.maxArenaHistoryPage = this.page-1;

            Vector2 dpSize = Utils.getBoundarySize(this.displayPanel.transform.parent);

            string message = Utils.getString("S_NO_DATA");
            GameObject noDataTextObj = Utils.createTextGameObject(message, MyColor.textColor, 32);
            noDataTextObj.SetSize(new Vector2(400f,50f));

            noDataTextObj.transform.SetParent(this.displayPanel.transform);
            // The no-data text is placed at half the parent's width and minus half its height.
            noDataTextObj.transform.localPosition = new Vector2(dpSize.x/2.0f, -dpSize.y/2.0f);

            this.updatePrevNextButton();
        }
    }


}
