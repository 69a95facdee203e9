/*
 * Lists arena rules as clickable rows cloned from a hidden template and reports the chosen rule to
 * ArenaScene. Each show rebuilds the rows from scratch; at present that is one row, for Ranking.
 * Each row stores its rule's numeric enum value as text in its "Value" label, and doClickBlock
 * parses that text back into a Challenge.Rule.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ArenaRuleDialog : MyDialog {

    public ArenaRuleDialog() {
    }

    protected override void Awake() {
        base.Awake();
        templateBlock.SetActive(false);
    }

    protected override void Start() {
        base.Start();
        string title = Utils.getString("S_ARENA_RULE_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        if (base.show(mode, bPlaySoundEffect)) {

            initBlocks();
            return true;
        }
        return false;
    }

    public void initBlocks() {
        float totalHeight = 0;

        Utils.removeAllChildren(displayPanel);

        float gap = 10;
        int index = 1;
        // ranking
        totalHeight += createBlock(index++, Challenge.Rule.Ranking, gap);

        // createBlock adds a gap after every block, so the trailing one is removed. With a block
        // height of 120, one block gives 130 - 10 = 120.
        totalHeight -= gap;

        // set container height
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();
        cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, totalHeight);

        // Resets the content to its top position on every show.
        displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    private float createBlock(int index, Challenge.Rule rule, float padding) {
        Vector2 blockSize = templateBlock.GetSize();
        float blockHeight = blockSize.y;

        string rname = Challenge.getRuleName(rule);
        string rdesc = Challenge.getRuleDescription(rule);

        float offsetX = 0;
        // Index 1 sits at y 0 and index 2 at -(height + padding); index is 1-based.
        float offsetY = -(index - 1) * (blockHeight + padding);

        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "Rule " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(offsetX, offsetY);
        block.SetActive(true);

        RectTransform blockrt = block.GetComponent<RectTransform>();
        blockrt.offsetMin = new Vector2(0, blockrt.offsetMin.y);
        blockrt.offsetMax = new Vector2(0, blockrt.offsetMax.y);

        Transform t1 = block.transform.Find("Value");
        Utils.changeText(t1, ((int)rule).ToString());

        Transform t2 = block.transform.Find("Title");
        Utils.changeText(t2, rname);

        Transform t3 = block.transform.Find("Desc");
        Utils.changeText(t3, rdesc);

        return blockHeight + padding;
    }

    /// <summary>
    /// The selected object must be the row itself, since "Value" is looked up directly under it.
    /// Nothing happens when ArenaScene.instance is null, and a failed parse or an empty selection
    /// is only logged.
    /// </summary>
    public void doClickBlock() {
        GameObject gobj = EventSystem.current.currentSelectedGameObject;
        if (gobj != null) {
            GameObject valueObj = gobj.transform.Find("Value").gameObject;
            Text t = valueObj.GetComponent<Text>();
            int number = 0;
            if (int.TryParse(t.text, out number)) {
                ArenaScene scene = ArenaScene.instance;
                if (scene != null) {
                    Challenge.Rule rule = (Challenge.Rule)number;
                    scene.didSelectRule(rule);
                }
            } else {
                Utils.logWarning("cannot parse text to number");
            }
        } else {
            Utils.logWarning("there is no selected game object");
        }
    }

}
