/*
 * Lays out a grid of material blocks cloned from templateBlock inside displayPanel. show picks a
 * localized title from bForChoose and bForExchange, then calls updateDisplay. updateDisplay queues
 * material types in remainDatas and places them either one per frame through a coroutine or all at
 * once. Each showNextData call takes the queue head and advances total, which fixes the block's
 * grid cell. didFinishShowData then sizes the panel to the rows used. doSelectMaterial turns a
 * click on a block into a choice or an info popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MaterialListDialog : MyDialog
{
    /// <summary>
    /// The block width is the panel width divided by this, using integer division.
    /// </summary>
    private const int NUMBER_PER_ROW = 6;
    /// <summary>
    /// Extra height added under the last row when the panel height is computed.
    /// </summary>
    private const float TOTAL_HEIGHT_OFFSET = 7;
    private const float GAP_Y = 10;

    public bool bForChoose;
    public bool bForExchange;

    private Dictionary<ItemMaterial.Type, int> materials;
    private List<ItemMaterial.Type> remainDatas;
    private int total;
    private float totalHeight;
    /// <summary>
    /// When true, blocks appear through the coroutine one per frame; when false, they are built in
    /// a single pass.
    /// </summary>
    private bool bShowDataByIterator = true;

    protected override void Awake()
    {
        base.Awake();

        // The template stays hidden so it never shows as a block itself; each clone is activated
        // in showNextData.
        templateBlock.SetActive(false);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect))
        {
            materials = GameData.instance.getMaterials();

            Utils.removeAllChildren(displayPanel);

            // title
            string titleName = "S_MATERIAL_MENU_TITLE";
            // Without bForChoose, the general title is used even if bForExchange is set. With
            // bForChoose, the title is the exchanger one or the duplicator one.
            if (bForChoose)
            {
                if (bForExchange)
                {
                    titleName = "S_MATERIAL_MENU_TITLE_FOR_EXCHANGER";
                }
                else
                {
                    titleName = "S_MATERIAL_MENU_TITLE_FOR_DUPLICATOR";
                }
            }
            string title = Utils.getString(titleName);
            Utils.changeText(lblTitle, title);

            updateDisplay();

            RectTransform panelRectTransform = displayPanel.GetComponent<RectTransform>();
            // On the coroutine path, blocks are still being added at this point, and
            // didFinishShowData sets the height again once the queue is empty.
            panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, totalHeight);
            displayPanel.transform.localPosition = new Vector2(0, 0);            

			return true;
        }

		return false;
    }

    public void updateDisplay()
    {
		Utils.removeAllChildren(displayPanel);

        // 读取要显示的数据
        remainDatas = new List<ItemMaterial.Type>();
        // Group g starts at the type value (g+1)*100, and the groups hold 10, 10, 12 and 28 types.
        // For example, group 2 covers 300 to 311. With bForExchange the last group is dropped,
        // leaving 32 types instead of 60.
        int typeNum = 4;
        if (bForExchange) // cannot be exchanged or duplicated
        {
            typeNum --;
        }
        for(int type = 0; type < typeNum; type++)
        {
            ItemMaterial.Type typeBase = (ItemMaterial.Type)((type + 1) * 100);
            int count = 10;
            if (type == 2)
            {
                count = 12;
            }
            else if (type == 3)
            {
                count = 28;
            }

            for (int e = 0; e < count; e++)
            {
                ItemMaterial.Type itemType = typeBase + e;
                remainDatas.Add(itemType);
            }
        }
        // Starting total at zero places the first block in the top-left cell.
        total = 0;

        // 显示每个素材
        if (bShowDataByIterator)
        {
            StartCoroutine(showNextDataWithDelay());
        }
        else
        {
            showAllData();
        }
    }

    private IEnumerator showNextDataWithDelay()
    {
        while (remainDatas.Count > 0)
        {
            showNextData();
            // A zero-second wait still yields, so about one block is added per frame.
            yield return new WaitForSeconds(0f);
        }
        didFinishShowData();
    }

    private void showAllData()
    {
        while (remainDatas.Count > 0)
        {
            showNextData();
        }
        didFinishShowData();
    }

    private void showNextData()
    {
        RectTransform panelRectTransform = displayPanel.GetComponent<RectTransform>();
        // Example: a panel 600 wide gives blocks 100 wide.
        int panelWidth = (int)panelRectTransform.sizeDelta.x;

        RectTransform blockRectTransform = templateBlock.GetComponent<RectTransform>();
        int blockWidth = panelWidth / NUMBER_PER_ROW;
        int blockHeight = (int)blockRectTransform.sizeDelta.y;

        if (remainDatas != null && remainDatas.Count > 0)
        {
            ItemMaterial.Type materialType = remainDatas[0];
            Sprite sp = ItemMaterial.getSpriteByType(materialType);

            GameObject block = Object.Instantiate(templateBlock);
            // A type with no sprite gets no visible block, but total and the queue still advance
            // below, so its grid cell stays empty.
            if (block != null && sp != null)
            {
                block.name = "MaterialBlock";
                block.transform.SetParent(displayPanel.transform);
                block.SetActive(true);

                // 素材类型
                ItemMaterial mat = block.GetComponent<ItemMaterial>();
                mat.type = materialType;

                // 素材图片
                GameObject matImageObj = block.transform.Find("image").gameObject;
                Utils.changeImage(matImageObj, sp);

                // 素材数字
                GameObject matNumberObj = block.transform.Find("number").gameObject;

                // 设置方块的部件
                RectTransform rt = block.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(blockWidth, blockHeight);
                rt.localScale = new Vector2(1, 1);
                // Anchor and pivot at the top-left make localPosition count from the panel's
                // top-left corner, with rows going down into negative y.
                rt.anchorMin = new Vector2(0, 1);
                rt.anchorMax = new Vector2(0, 1);
                rt.pivot = new Vector2(0, 1);
                
                // 素材坐标
                float x = total % NUMBER_PER_ROW * blockWidth;
                float y = -(total / NUMBER_PER_ROW) * (blockHeight + GAP_Y);
                rt.localPosition = new Vector2(x, y);

                // 素材数量
                if (materials.ContainsKey(materialType))
                {
                    int number = materials[materialType];
                    Utils.changeText(matNumberObj, number.ToString());
                    matNumberObj.SetActive(true);
                }
                else
                {
                    // colorize
                    Utils.fillColor(matImageObj);

                    // set number
                    Utils.changeText(matNumberObj, "0");
                    matNumberObj.SetActive(false);
                }
            }

            // 状态更新
            total++;
            // Removing the head keeps the blocks in queue order.
            remainDatas.RemoveAt(0);
        }
    }

    private void didFinishShowData()
    {
        // 全部数据显示完成
        RectTransform panelRectTransform = displayPanel.GetComponent<RectTransform>();
        int panelWidth = (int)panelRectTransform.sizeDelta.x;

        RectTransform blockRectTransform = templateBlock.GetComponent<RectTransform>();
        int blockWidth = panelWidth / NUMBER_PER_ROW;
        int blockHeight = (int)blockRectTransform.sizeDelta.y;

        // This is the row count rounded up. Example: 32 blocks give 5 full rows plus 2 leftovers,
        // so 6 rows, and the height is 6*(blockHeight+10)+7.
        int number = total / NUMBER_PER_ROW;
        if (total % NUMBER_PER_ROW > 0)
        {
            number++;
        }
        totalHeight = number * (blockHeight + GAP_Y) + TOTAL_HEIGHT_OFFSET;

        panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, totalHeight);
    }

	public void doSelectMaterial()
	{
		// The selected object is the clicked block, whose ItemMaterial type was set in
		// showNextData.
		GameObject obj = EventSystem.current.currentSelectedGameObject;
		if (obj != null)
        {
			ItemMaterial mat = obj.GetComponent<ItemMaterial>();
			if(GameScene.instance != null && mat != null)
			{
				// Only materials the player owns react. In choose mode the type goes to the scene;
				// otherwise an info popup opens at the block's position.
				if(GameData.instance.getMaterialNumber(mat.type) > 0)
				{
					if(bForChoose)
					{
						GameScene.instance.didChooseMaterial(mat.type);
					}
					else
					{
						GameScene.instance.showMaterialInfoDlg(mat.type, mat.transform.position);
					}
				}
				else
				{
					GameScene.instance.alert("S_GROWL_MATERIAL_IS_LOCKED");
				}
			}
		}
		else
		{
			logWarning("there is no selected obj");
		}
	}
}
