/*
 * Lists arena categories as clickable blocks and passes the chosen one to ArenaScene. Awake hides
 * the template block and keeps its image colour, and show rebuilds the blocks on every opening.
 * Each block stores its category's integer value in a "Value" text, which doClickBlock later
 * parses back into a Challenge.Category.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ArenaCategoryDialog : MyDialog
{
    /// <summary>
    /// Replaced in Awake by the template's own Image colour, which then tints each block's title
    /// text.
    /// </summary>
    private Color blockColor = MyColor.transparent;

    // Constructor
    public ArenaCategoryDialog()
    {

    }

    protected override void Awake()
    {
        base.Awake();

        this.templateBlock.SetActive(false);
        Image templateImg = this.templateBlock.GetComponent<Image>();
        this.blockColor = templateImg.color;
    }

    protected override void Start()
    {
        base.Start();

        string title = Utils.getString("S_ARENA_CATEGORY_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect))
        {
            this.initBlocks();
            return true;
        }
        return false;
    }

    public void initBlocks()
    {
        float totalHeight = 0f;

        // Old blocks are removed first, so repeated shows do not stack duplicates.
        Utils.removeAllChildren(this.displayPanel);

        float padding = 10;
        int index = 1;

        totalHeight+=this.createBlock(index++,Challenge.Category.v44, padding,this.blockColor);
        totalHeight+=this.createBlock(index++,Challenge.Category.v88, padding,this.blockColor);

        // Each createBlock returns its height plus padding, so the trailing padding is removed:
        // two 100-high blocks with padding 10 give 110 + 110 - 10 = 210.
        totalHeight -= padding;

        RectTransform displayRt = this.displayPanel.GetComponent<RectTransform>();
        displayRt.sizeDelta = new Vector2(displayRt.sizeDelta.x, totalHeight);

        this.displayPanel.transform.localPosition = new Vector2(0,0);
    }

    private float createBlock(int index, Challenge.Category category, float padding, Color titleColor)
    {
        Vector2 size = this.templateBlock.GetSize();
        float blockHeight = size.y;

        float x = 0f;
        // Block 1 sits at y 0 and block 2 at -(height + padding), which is -110 for 100-high
        // blocks with padding 10.
        float y = (index-1)*-(blockHeight+padding);

        GameObject blockObj = GameObject.Instantiate(this.templateBlock);
        blockObj.name = "Category " + index;

        blockObj.transform.SetParent(this.displayPanel.transform);
        blockObj.transform.localScale = new Vector2(1,1);
        blockObj.transform.localPosition = new Vector2(x,y);

        blockObj.SetActive(true);

        RectTransform blockRt = blockObj.GetComponent<RectTransform>();
        // Zeroing the horizontal offsets stretches the block across its parent while keeping its
        // vertical offsets.
        blockRt.offsetMin = new Vector2(0,blockRt.offsetMin.y);
        blockRt.offsetMax = new Vector2(0,blockRt.offsetMax.y);

        Transform categoryTrf = blockObj.transform.Find("Value");
        // The category's integer value is written as text, and doClickBlock relies on parsing it
        // back.
        Utils.changeText(categoryTrf,((int)category).ToString());

        int teammateCount = Challenge.getTeammateCount(category);
        Transform typeTrf = blockObj.transform.Find("Title");
        // Shows the teammate count twice, separated by three spaces, for example "4   4".
        string typeStr = teammateCount + "   " + teammateCount;
        Utils.changeText(typeTrf,typeStr);
        Utils.setColor(typeTrf.gameObject,titleColor);

        return blockHeight + padding;
    }

    public void doClickBlock()
    {
        // The clicked block is taken from the EventSystem's current selection; it must have a
        // "Value" child, or reading gameObject from the null Find result throws.
        GameObject selectedObj = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if(selectedObj != null)
        {
            GameObject valueObj = selectedObj.transform.Find("Value").gameObject;

            Text valueText = valueObj.GetComponent<Text>();
            int value = 0;
            if(int.TryParse(valueText.text, out value))
            {
                // With no ArenaScene instance, a parsed click is dropped without any warning.
                if (ArenaScene.instance != null)
                {
                    Challenge.Category category = (Challenge.Category)value;
                    ArenaScene.instance.didSelectCategory(category);

                }
            }
            else
            {
                Utils.logWarning("cannot parse text to number");
            }
        }
        else
        {
            Utils.logWarning("there is no selected game object");
        }
    }
}
