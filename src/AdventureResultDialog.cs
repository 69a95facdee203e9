/*
 * Shows the end-of-adventure summary: one panel per companion monster, then money, gems,
 * materials, items and recipes, stacked from the top. In normal mode, building the panels also
 * credits the picked resources to GameData and then clears them. In collected-only mode it just
 * displays them. The panels are cloned from hidden templates, so they start inactive.
 * showNextResult then reveals them in creation order, animating numeric counts and chaining
 * through delayed coroutines until it hands control back to the adventure scene. A tap that is not
 * a drag switches the remaining reveals to a short fixed delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

//==================================================
public class AdventureResultDialog : MyDialog
{
    //==================================================
    // editor field

    public GameObject monsterTemplateBlock;
    /// <summary>
    /// When true, the dialog only displays collected resources. It applies no data changes, shows
    /// the close button, reveals panels quickly and never calls readyToLeave.
    /// </summary>
    public bool bOnlyCollected;

    /// <summary>
    /// The pause after each panel finishes counting; SHOW_RESULT_DURATION is the length of that
    /// count-up.
    /// </summary>
    const float SHOW_NEXT_RESULT_DELAY = 0.4f;
    const float SHOW_RESULT_DURATION = 0.3f;

    //==================================================
    // private
   
    AdventureScene adventureScene;
    /// <summary>
    /// Holds the panels in creation order, which is also their reveal order; index is the next one
    /// to reveal.
    /// </summary>
    List<GameObject> resultPanelList;
    int index;
    /// <summary>
    /// Once set, every later reveal step uses a 0.03 s delay instead of counting.
    /// </summary>
    bool bFaster;
    bool bScrolling;

    /// <summary>
    /// The panel's y at press time, compared on release to tell a tap from a drag.
    /// </summary>
    float currPosY;
     
    //==================================================
	public AdventureResultDialog()
	{
	}

	//==================================================
    protected override void Awake()
    {
        base.Awake ();

        // The owning scene must be an AdventureScene, or this cast throws.
        adventureScene = (AdventureScene)scene;           
        resultPanelList = new List<GameObject> ();

        if (monsterTemplateBlock != null)
        {
            monsterTemplateBlock.SetActive (false);
        }

        templateBlock.SetActive (false);
    }
	
	//==================================================
    protected override void Update()
    {
        base.Update ();

        // Press and release are compared by how far the panel moved. Under 0.1 units counts as a
        // tap and speeds up the reveal; otherwise bScrolling stays true after release.
        if (Input.GetButtonDown("Fire1") == true)
        {
            // Check if it is dragging
            currPosY = displayPanel.transform.localPosition.y;
            bScrolling = true;
        }
        
        if (Input.GetButtonUp("Fire1") == true)
        {
            float posY = displayPanel.transform.localPosition.y;
            float delta = Mathf.Abs (posY - currPosY);
            if (delta < 0.1f)
            {
                bFaster = true;
                bScrolling = false;
            }
        }        
    }

    protected override void initText()
    {
        string keyTitle = bOnlyCollected ? "S_COLLECTED_DLG_TITLE" : "S_ADVENTURE_RESULT_DLG_TITLE";
        string title = Utils.getString (keyTitle);
        Utils.changeText (lblTitle, title);
    }

    //==================================================

    public bool isScrolling ()
    {
        return bScrolling;
    }

	public override bool show(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Slide, bool bPlaySoundEffect = true) 
	{
		if (base.show(mode, bPlaySoundEffect))
		{
            // Collected mode starts in fast reveal and offers a close button because it never
            // calls readyToLeave.
            bFaster = bOnlyCollected;
            btnClose.SetActive (bOnlyCollected);

            Utils.removeAllChildren (displayPanel);
			resultPanelList.Clear ();
            // Clearing the old panels and resetting index must happen before handleResult, because
            // handleResult appends to resultPanelList.
            index = 0;

            // Handle result
            float allHeight = handleResult ();

            // Change the height of displayPanel
            RectTransform rt = displayPanel.GetComponent<RectTransform>();
            // The content height comes from the stacked panels, so the scroll range covers them
            // all.
            rt.sizeDelta = new Vector2 (rt.sizeDelta.x, allHeight);

			// Reset position of display panel
            displayPanel.transform.localPosition = new Vector2 (0, 0);

            // Update game data
            GameData.instance.increaseTotalAdventures();

			// Start to show result
            if (bFaster == true)
            {
                showNextResult ();
            }
            else
            {
                // Normal mode waits half a second after the slide-in before the first reveal.
                Utils.delayProcess (0.5f, () => 
                {
                    showNextResult ();
                });
            }

            return true;
		}

        return false;
	}

	/// <summary>
	/// Creates the panels top to bottom and returns the stacked height. Each panel moves startY
	/// down by its height plus 10. With two 80-high panels, startY ends at -180, so 180 is
	/// returned, including the trailing gap.
	/// </summary>
	float handleResult ()
	{
        const float itemSpacing = 10;
		float startX = 0;
		float startY = 0;

		// Gather all
        int earnedMoney = GameData.instance.getPickedMoney();
        int earnedGems = GameData.instance.getPickedGems();
        Dictionary<ItemMaterial.Type, int> materialDic = GameData.instance.getPickedMaterials();
        List<Item> itemList = GameData.instance.getPickedItems();
        List<Recipe> recipeList = GameData.instance.getPickedRecipes();
        Dictionary<Monster, int> killCountDic = TempData.instance.getKillCountDic();
        Dictionary<Monster, int> earnedExpDic = TempData.instance.getEarnedExpDic();
        
        // Create monster panel
        if (bOnlyCollected == false)
        {
            // Only companions that pass isMonster(false) and are customers get a panel. Missing
            // dictionary entries show 0 kills and 0 exp.
            List<Monster> companions = TempData.instance.companions;
            if (companions != null)
            {
                foreach (Monster m in companions)
                {
                    if (m.isMonster(false) == false || m.bCustomer == false)
                    {
                        continue;
                    }

                    int num = 0;
                    int earnedExp = 0;
                    if (killCountDic.ContainsKey(m) == true)
                    {
                        num = killCountDic[m];
                    }
                    if (earnedExpDic.ContainsKey(m) == true)
                    {
                        earnedExp = earnedExpDic[m];
                    }

                    GameObject monsterPanel = createMonsterResultPanel (m, num, earnedExp);
                    monsterPanel.transform.localPosition = new Vector2 (startX, startY);

                    float height = Utils.getBoundarySize (monsterPanel).y;
                    startY -= height + itemSpacing;
                }
            }
        }

        // Create money panel
        if (earnedMoney > 0)
        {        
            string spriteName = "icon_gold";
            Sprite sprite = Utils.getSpriteFromSheet (spriteName);
            if (sprite != null)
            {
                // If the sprite is missing, the panel is skipped, but the money is still credited
                // below.
                GameObject resultPanel = createResultPanel (sprite, earnedMoney);
                resultPanel.transform.localPosition = new Vector2 (startX, startY);

                float height = Utils.getBoundarySize (resultPanel).y;
                startY -= height + itemSpacing;
            }
            else
            {
                Utils.logWarning ("cannot get the sprite: " + spriteName);
            }

            // Update data
            if (bOnlyCollected == false)
                GameData.instance.playerData.increaseMoney(earnedMoney);
        }

        // Create gem panel
        if (earnedGems > 0)
        {
            string spriteName = "icon_gem";
            Sprite sprite = Utils.getSpriteFromSheet (spriteName);
            if (sprite != null)
            {
                GameObject resultPanel = createResultPanel (sprite, earnedGems);
                resultPanel.transform.localPosition = new Vector2 (startX, startY);

                float height = Utils.getBoundarySize (resultPanel).y;
                startY -= height + itemSpacing;
            }
            else
            {
                Utils.logWarning ("cannot get the sprite: " + spriteName);
            }

            // Update data
            if (bOnlyCollected == false)
                GameData.instance.increaseGem(earnedGems);
        }

        // Create material panel
        List<ItemMaterial.Type> matList = materialDic.Keys.ToList ();
        // Materials are listed in the enum's value order, not the dictionary's order.
        matList.Sort();

        foreach (ItemMaterial.Type type in matList)
        {
            int num = materialDic [type];

            Sprite sprite = ItemMaterial.getSpriteByType(type);
            if (sprite != null)
            {
                GameObject resultPanel = createResultPanel (sprite, num);
                resultPanel.transform.localPosition = new Vector2 (startX, startY);

                float height = Utils.getBoundarySize (resultPanel).y;
                startY -= height + itemSpacing;
            }
            else
            {
                Utils.logWarning ("cannot get the material sprite: " + type);
            }

            // Update data
            if (bOnlyCollected == false)
                GameData.instance.increaseMaterial(type, num);
        }

		// Create item panel
        foreach (Item item in itemList)
        {
            string spriteName = item.getSpriteFilename();
            Sprite sprite = Utils.getSpriteFromSheet(spriteName, Const.ITEM_SPRITE_SHEET_NAME);
            if (sprite != null)
            {
                // Each picked item gets its own panel with a count of 1.
                GameObject resultPanel = createResultPanel (sprite, 1);
                resultPanel.transform.localPosition = new Vector2 (startX, startY);

                float height = Utils.getBoundarySize (resultPanel).y;
                startY -= height + itemSpacing;
            }
            else
            {
                Utils.logWarning ("cannot get the sprite: " + spriteName);
            }                

            // Update data
            if (bOnlyCollected == false)
                addShopItem(item);
        }

        // Create recipe panel
        if (recipeList.Count > 0)
        {
            string spriteName = "recipe";
            Sprite sprite = Utils.getSpriteFromSheet (spriteName);
            if (sprite != null)
            {
                // All recipes share a single panel showing how many were picked; each recipe is
                // then processed individually.
                GameObject resultPanel = createResultPanel (sprite, recipeList.Count);
                resultPanel.transform.localPosition = new Vector2 (startX, startY);

                float height = Utils.getBoundarySize (resultPanel).y;
                startY -= height + itemSpacing;
            }
            else
            {
                Utils.logWarning ("cannot get the sprite: " + spriteName);
            }

            // Update data
            if (bOnlyCollected == false)
            foreach (Recipe recipe in recipeList)
            {
                recipe.process ();
            }
        }

        // The picked resources are cleared only after crediting them. Collected mode leaves them
        // untouched so they can be shown again.
        if (bOnlyCollected == false)
        {
            // Clear 
            GameData.instance.clearPickedResource();
        }

		return Mathf.Abs(startY);
	}

    /// <summary>
    /// Puts the item into the stash when there is room and otherwise records it as a lost item, so
    /// it is kept either way.
    /// </summary>
    void addShopItem (Item item)
    {
        if (item != null)
        {
            if (GameData.instance.isAbleToPutStashItem() == true)
            {
                GameData.instance.addStashItem (item);
            }
            else
            {
                log ("there is no suitable rack! create a lost item.");
				GameData.instance.addLostItem (item);
            }
        }
        else
        {
            Utils.logWarning ("the item is null!");
        }
    }

    GameObject createResultPanel (Sprite sprite, int number)
    {
        GameObject resultPanel = GameObject.Instantiate (templateBlock);
        resultPanel.name = "Result Panel";
        resultPanel.transform.SetParent (displayPanel.transform);
        // The scale is reset to 1 after reparenting, so the clone ends up the same size as the
        // template regardless of the panel's scale.
        resultPanel.transform.localScale = new Vector2 (1, 1);

        // Registering the panel here is what schedules it for showNextResult.
        resultPanelList.Add (resultPanel);

        GameObject iconObj = resultPanel.transform.FindChild ("Icon").gameObject;
        Utils.changeImage (iconObj, sprite);

        GameObject textObj = resultPanel.transform.FindChild ("Text").gameObject;
        Utils.changeText (textObj, number.ToString ());

        return resultPanel;
    }

    GameObject createMonsterResultPanel (Monster m, int killCount, int earnedExp)
    {
        if (monsterTemplateBlock == null)
        {
            return null;
        }

        GameObject resultPanel = GameObject.Instantiate(monsterTemplateBlock);
        resultPanel.name = "Monster Result Panel";
        resultPanel.transform.SetParent (displayPanel.transform);
        resultPanel.transform.localScale = new Vector2 (1, 1);

        resultPanelList.Add(resultPanel);

        GameObject pictureObj = resultPanel.transform.FindChild ("Picture").gameObject;
        // The template's static picture is hidden and replaced by an image created from the
        // monster itself.
        pictureObj.SetActive (false);

        GameObject monsterObj = m.createImageObj(100);
        monsterObj.transform.SetParent (resultPanel.transform);
        RectTransform imageRt = monsterObj.GetComponent<RectTransform>();
        // The image is anchored to the middle of the panel's left edge and placed at (40, -25)
        // from it.
        imageRt.anchorMin = new Vector2 (0, 0.5f);
        imageRt.anchorMax = new Vector2 (0, 0.5f);
        imageRt.transform.localPosition = new Vector2 (40, -25);

        GameObject textObj = resultPanel.transform.FindChild ("Text").gameObject;
        // Monsters whose level is exceeded use a different text key. Both keys are formatted with
        // the kill count and the earned exp.
        string keyText = m.isLevelExceed() ? "S_ADVENTURE_RESULT_MONSTER_2" : "S_ADVENTURE_RESULT_MONSTER";
        string text = Utils.getString(keyText, killCount, earnedExp);
        Utils.changeText (textObj, text);

        // Resize text
        if (GameManager.isAsiaLanguage() == false)
        {
            // Non-Asian text is allowed to shrink between sizes 20 and 40 to fit.
            Text t = textObj.GetComponent<Text>();
            t.resizeTextForBestFit = true;
            t.resizeTextMinSize = 20;
            t.resizeTextMaxSize = 40;
        }

        return resultPanel;
    }

    IEnumerator processShowingNextResult (float delay = SHOW_NEXT_RESULT_DELAY)
    {
        yield return new WaitForSeconds(delay);

        showNextResult ();
    }

    /// <summary>
    /// Reveals the panel at index and schedules the next call, forming a chain that ends when every
    /// panel has been shown.
    /// </summary>
    void showNextResult ()
    {
        if (index < resultPanelList.Count)
        {
            float duration = SHOW_RESULT_DURATION;

            GameObject resultPanel = resultPanelList [index];
            GameObject textObj = resultPanel.transform.FindChild ("Text").gameObject;
            resultPanel.SetActive (true);

            if (bFaster == true)
            {
                // Fast mode skips counting and moves on after 0.03 s.
                StartCoroutine(processShowingNextResult(0.03f));
            }
            else
            {
                string txt = textObj.GetComponent<Text>().text;

                int number = 0;
                if (int.TryParse(txt, out number) == true)
                {
                    // A numeric text counts up over 0.3 s, and only then waits
                    // SHOW_NEXT_RESULT_DELAY before the next panel.
                    int num = int.Parse(textObj.GetComponent<Text>().text);
                    MyCountingText countingHelper = textObj.AddComponent<MyCountingText> ();                    
                    countingHelper.startCounting (num, duration, () => 
                    {
                        StartCoroutine(processShowingNextResult());
                    });
                }
                else
                {
                    // Non-numeric text cannot count, so it goes straight to the delayed next step
                    // with a counting sound.
                    StartCoroutine(processShowingNextResult());

                    // Play counting sound
                    SoundManager.play ("counting", 0);
                }
            }

            // The index is advanced here, while the scheduled continuation runs later, so that
            // continuation already sees the next panel.
            index ++;
        }
        else
        {
            // Only normal mode hands control back to the scene once all panels are shown.
            if (bOnlyCollected == false)
            {
                adventureScene.readyToLeave();
            }
        }
    }

} //>>
