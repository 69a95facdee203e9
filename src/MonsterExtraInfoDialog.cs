/*
 * Shows a monster's kill, death and steal counts as three text lines in a scrolling panel. show
 * stores the monster and scene and builds the text. It then resets the panel's position and size,
 * and sets the panel height to the measured text height plus 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterExtraInfoDialog : MyDialog
{
    public GameObject textobj;
    public GameObject viewport;

    private Monster monster;
    private float totalHeight;

    protected override void Start()
    {
        base.Start();

        Utils.changeText(lblTitle, Utils.getString("S_MONSTER_EXTRA_INFO_DLG_TITLE"));
    }

    public bool show(Monster m, MyScene scene)
    {
        if (m == null)
        {
            Utils.logWarning("!!!!!!! there is no monster object!");
            return false;
        }

        if (!base.show(AnimationMode.Slide))
        {
            return false;
        }

        monster = m;
        this.scene = scene;

        updateText();

        displayPanel.transform.localPosition = new Vector2(0, 0);
        RectTransform contentTransform = displayPanel.GetComponent<RectTransform>();
        // The panel size is zeroed before the text height is measured and applied below.
        contentTransform.sizeDelta = new Vector2(0, 0);

        // content height
        totalHeight = Utils.getActualHeight(textobj);
        // content
        if (displayPanel != null)
        {
            contentTransform = displayPanel.GetComponent<RectTransform>();
            // The 3 extra units leave a small margin under the last line.
            contentTransform.SetHeight(totalHeight + 3);
        }

        return true;
    }

    private void updateText()
    {
        string text = string.Empty;
        // kill count
        text += Utils.getString("S_ANALYTSIS_KILL_COUNT") + ": " + monster.killCount + "\n";
        // dead count
        text += Utils.getString("S_ANALYTSIS_DEAD_COUNT") + ": " + monster.deadCount + "\n";
        // steal count
        text += Utils.getString("S_ANALYTSIS_STEAL_COUNT") + ": " + monster.stealCount + "\n";

        // 去除最后一个回车键
        text = text.Substring(0, text.Length - 1);
        Utils.changeText(textobj, text);
    }
}
