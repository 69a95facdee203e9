/*
 * Builds the scrollable achievement list from GameData's achievements, putting goals that are
 * reached but not yet collected first. Blocks are created one per coroutine step until the queue
 * is empty, and only then is the content panel resized to their stacked height. Each block's
 * position in the list is written into its "Index" text. doGetReward reads that text back from the
 * pressed button's block to find the achievement, pays the gems and rebuilds that one block in
 * place.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

//==================================================
public class AchievementDialog : MyDialog
{
    //==================================================
    // private

    float totalHeight;
    /// <summary>
    /// Set by doGetReward from the pressed button; selectedIndex keeps its previous value if the
    /// block has no "Index" child.
    /// </summary>
    GameObject selectedBlock;
    int selectedIndex;    
    /// <summary>
    /// Display order of the achievements; a block's Index text is its position here, so reordering
    /// the list after the blocks are built would break the lookup in doGetReward.
    /// </summary>
    List<Achievement> dataList;

    /// <summary>
    /// Queue that showNextData drains from the front; total counts the blocks created so far and
    /// becomes each new block's index.
    /// </summary>
    List<Achievement> remainDatas;
    int total;

    //==================================================
    public AchievementDialog()
    {

    }

    //==================================================

    protected override void Awake() 
    {
        base.Awake ();
        // The template stays hidden so only its clones appear in the list.
        templateBlock.SetActive (false);
    }

    //==================================================

    public bool show()
    {
        if (base.show(MyDialog.AnimationMode.Slide)) 
        {
            Utils.removeAllChildren (displayPanel.transform);

            string title = Utils.getString ("S_ACHIEVEMENT_DLG_TITLE");
            Utils.changeText(lblTitle, title);

            // Achievement state is refreshed before reading it, so isReachGoal reflects current
            // progress when sorting.
            GameData.instance.checkAchievements();
            dataList = GameData.instance.getAchievementList();

            // Sort achievements that can be collected in 1st position
            List<Achievement> wonList = new List<Achievement>();
            // Moves reached-but-uncollected achievements to the front and keeps their relative
            // order. index-- after RemoveAt stops the next element from being skipped. For
            // example, [A, B*, C*, D] becomes [B, C, A, D].
            for (int index = 0; index < dataList.Count; index++)
            {
                Achievement ach = dataList[index];
                if (ach.isReachGoal() == true && ach.isWon() == false)
                {
                    dataList.RemoveAt(index--);
                    wonList.Add(ach);
                }
            }
            dataList.InsertRange(0, wonList);

            // Reset position of display panel
            displayPanel.transform.localPosition = new Vector2 (0, 0); // top

            updateDisplay ();

            return true;
        }

        return false;
    }

    public void updateDisplay ()
    {
        Utils.removeAllChildren (displayPanel);

        // The copy is consumed by showNextData, while dataList stays intact for index lookups.
        remainDatas = new List<Achievement> (dataList);
        total = 0;
        StartCoroutine (showNextData ());
    }

    /// <summary>
    /// Runs once, after the last block, when totalHeight holds the bottom edge of that block.
    /// </summary>
    void didUpdateDisplay ()
    {
        // Change the height of displayPanel
        RectTransform rt = displayPanel.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2 (rt.sizeDelta.x, totalHeight);
    }

    /// <summary>
    /// Builds one block, waits a frame, then starts a fresh coroutine for the next one. This
    /// spreads the instantiation cost over frames instead of creating every block at once.
    /// </summary>
    IEnumerator showNextData ()
    {
        if (remainDatas != null && remainDatas.Count > 0)
        {
            Achievement data = remainDatas[0];

            createBlock(data, total ++);
            remainDatas.RemoveAt (0);
            yield return new WaitForSeconds (0f);

            StartCoroutine(showNextData());
        }
        else
        {
            didUpdateDisplay ();
        }
    }

    /// <summary>
    /// Returns null without a template. It fills a clone from the achievement and stacks it by
    /// index at a fixed height plus a 10-unit gap.
    /// </summary>
    GameObject createBlock (Achievement data, int index)
    {
        if (templateBlock != null)
        {
            // Gap between blocks
            const float gap = 10;

            Vector2 size = templateBlock.GetSize ();
            int blockHeight = (int)size.y;

            GameObject block = GameObject.Instantiate (templateBlock);
            block.transform.SetParent (displayPanel.transform);
            block.transform.localScale = new Vector2 (1, 1);
            block.SetActive (true);

            // Update Index
            Transform indexTransform = block.transform.Find ("Index");
            // doGetReward parses this text back into an index into dataList.
            Utils.changeText (indexTransform, index.ToString());

            // Update achievement icon
            string condition = "achievement_" + data.getCondition();
            Transform imageTransform = block.transform.Find ("Image");

            Sprite sprite = Utils.getSpriteFromSheet (condition);
            Utils.changeImage (imageTransform, sprite);

            // Update name
            Transform nameTransform = block.transform.Find ("Name");
            Utils.changeText (nameTransform.gameObject, data.name);

            // Asian-language text is shifted down 5 units to align with the other labels.
            if (GameManager.isAsiaLanguage())
            {
                Vector3 pos = nameTransform.transform.localPosition;
                pos.y -= 5;
                nameTransform.transform.localPosition = pos;
            }

            // Update description
            Transform descTransform = block.transform.Find ("Desc");
            Utils.changeText (descTransform.gameObject, data.desc);

            // Update special status
            if (data.isWon () == true)
            {
                GameObject panel = block.transform.Find ("Reward Panel").gameObject;
                panel.SetActive (false);

                panel = block.transform.Find ("Progress Panel").gameObject;
                panel.SetActive (false);

                GameObject obj = block.transform.Find ("Won Text").gameObject;
                Utils.changeText (obj, Utils.getString ("S_ACH_WON"));
                obj.SetActive (true);
            }            
            else
            {
                bool bReach = data.isReachGoal();

                // Update gem reward text
                GameObject panel = block.transform.Find ("Reward Panel").gameObject;
                panel.SetActive (true);

                // Calculate button position
                GameObject fieldObj = panel.transform.Find ("Field").gameObject;
                Utils.changeText (fieldObj, Utils.getString ("S_REWARD") + ":");

                float x = Utils.getActualWidth (fieldObj);

                GameObject btnObj = panel.transform.Find ("Button").gameObject;
                // The reward button is placed 5 units past the measured width of the "Reward:"
                // label, so it follows that label's text width.
                btnObj.transform.localPosition = new Vector2 (x + 5, btnObj.transform.localPosition.y); 

                // Update button text
                GameObject numObj = btnObj.transform.Find ("Number").gameObject;
                Utils.changeText (numObj, data.getRewardByCondition().ToString());

                if (bReach == true)
                {
                    Utils.setOpacity (btnObj, 1);
                }
                else
                {
                    // An unreached goal keeps the button in place but fully transparent, which
                    // keeps the layout the same in both cases.
                    Utils.setOpacity (btnObj, 0);
                }

                // Update progress reward text
                panel = block.transform.Find ("Progress Panel").gameObject;
                panel.SetActive (true);

                GameObject textObj = panel.transform.Find ("Text").gameObject;
                string newText = data.getValue () + " / " + data.getGoalByCondition ();
                Utils.changeText (textObj, newText);

                GameObject baseObj = panel.transform.Find ("Bar Base").gameObject;
                float baseWidth = baseObj.GetWidth();

                GameObject valueObj = panel.transform.Find ("Bar Value").gameObject;
                // Bar width is proportional to progress and capped at the base width. With a
                // 200-wide base, value 3 and goal 4, the bar is 150; a value of 5 would be clamped
                // to 200.
                float valueWidth = baseWidth * data.getValue() / data.getGoalByCondition();  
                if (valueWidth > baseWidth)
                {
                    valueWidth = baseWidth;
                }
                valueObj.SetWidth (valueWidth);
            }

            // Update position
            float y = index * - (blockHeight + gap);
            block.transform.localPosition = new Vector2 (0, y);

            RectTransform rt = block.GetComponent<RectTransform>();
            // Only the horizontal offsets are zeroed, which pins the left and right edges to the
            // anchors and leaves the vertical offsets untouched.
            rt.offsetMin = new Vector2 (0, rt.offsetMin.y);
            rt.offsetMax = new Vector2 (0, rt.offsetMax.y);

            // The bottom edge of this block; for index 2 above, that is 220 + 100 = 320.
            totalHeight = - y + size.y;

            return block;
        }

        return null;
    }

    /// <summary>
    /// Triggered by a block's reward button. The block is the button's grandparent (Button under
    /// Reward Panel under the block).
    /// </summary>
    public void doGetReward()
    {
        GameObject selectedButton = EventSystem.current.currentSelectedGameObject;

        if (selectedButton != null)
        {
            selectedBlock = selectedButton.transform.parent.parent.gameObject;
                 
		    Transform indexTransform = selectedBlock.transform.Find ("Index");
		    if (indexTransform != null)
		    {
			    Text indexText = indexTransform.GetComponent<Text>();
                selectedIndex = int.Parse(indexText.text);
		    }

            Achievement ach = dataList[selectedIndex]; 

            if (ach.isReachGoal () == true)
            {
                int reward = ach.getRewardByCondition();

                if (reward > 0)
                {
                    // The game data and the in-memory achievement both advance a condition, so the
                    // rebuilt block shows the next stage or the won state.
                    GameData.instance.increaseAchievementCondition(ach.key);
                    GameData.instance.increaseGem(reward);
                    ach.increaseCondition ();

                    // One flying gem is shown per 10 gems, using integer division, so a reward of
                    // 25 shows 2.
                    int num = reward / 10;
                    scene.playFlyingGemAnimation (num);

                    SoundManager.playPickUp ();
                }

                // The block is replaced at the same index, which keeps its position. This also
                // happens when the reward is 0, in which case nothing is paid.
                Destroy (selectedBlock);
                createBlock (ach, selectedIndex);
            }
            else
            {
                Utils.log ("the achievement goal is not reached yet.");
            }
        }
        else
        {
            Utils.logWarning ("cannot find the selected button.");
        }
    }
} //>>
