/*
 * Shows a handbook page for one monster. show fills in its picture, name, dream-weapon icon,
 * talent, four growth attributes and introduction, then fits the scroll content to the intro text.
 * Each growth attribute appears as stars, or as a number with one star once it needs more than
 * four stars. hide clears the stored monster only when the base hide succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonsterHandbookDialog : MyDialog
{
    public GameObject picBg;
    public GameObject lblName;

    public GameObject dreamWeaponField;
    public GameObject dreamWeaponPanel;
    public GameObject dreamWeaponIcon;

    public GameObject talentField;
    public GameObject talentValue;

    public GameObject growPanel;
    public GameObject starsPanelCon;
    public GameObject starsPanelStr;
    public GameObject starsPanelDex;
    public GameObject starsPanelInt;

    public GameObject descContent;
    public GameObject descVal;

    private Monster monster;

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

        // picture
        Transform oldArrow = picBg.transform.Find("pic_ref");
        if (oldArrow != null)
        {
            Object.Destroy(oldArrow.gameObject);
        }
        Utils.removeAllChildren(picBg);

        GameObject picObj = m.createImageObj(200f, "Picture");
        picObj.transform.SetParent(picBg.transform);
        // As the first sibling, the picture is drawn beneath anything added to picBg afterwards.
        picObj.transform.SetAsFirstSibling();
		picObj.transform.localPosition = Vector2.zero;
        // This second assignment is the one that takes effect, leaving the picture at (0, 20).
        picObj.transform.localPosition = new Vector2(0, 20);

        // name
        Utils.changeText(lblName, monster.getName());

        // dream weapon
        Utils.changeText(dreamWeaponField, Utils.getString("S_DREAM_WEAPON") + ":");
        int type = (int)monster.dreamWeapon;
        // The level-1 sprite of the dream weapon type is used. If that sprite is missing, the
        // field and panel are hidden.
        string filename = Weapon.getSpriteFilenameByTypeAndLevel((Weapon.Type)type, 1);
        Sprite sp  = Utils.getSpriteFromSheet(filename, "items_atlas");
        if(sp != null)
        {
            Utils.changeImage(dreamWeaponIcon, sp);
            dreamWeaponField.SetActive(true);
            dreamWeaponPanel.SetActive(true);
        }
        else
        {
            dreamWeaponField.SetActive(false);
            dreamWeaponPanel.SetActive(false);
        }

        // talent
        Utils.changeText(talentField, Utils.getString("S_TALENT") + ":");
        Utils.changeText(talentValue, Talent.getNameByType(monster.talentType));
        float width = Utils.getActualWidth(talentField);
        // The value starts 30 units to the right of the label's measured width.
        talentValue.transform.localPosition = new Vector2(width + 30, talentValue.transform.localPosition.y);

        // attr
        initAttrFieldAndValue(growPanel, "Con Field", "S_CON", "Con Stars Panel");
        initAttrFieldAndValue(growPanel, "Str Field", "S_STR", "Str Stars Panel");
        initAttrFieldAndValue(growPanel, "Dex Field", "S_DEX", "Dex Stars Panel");
        initAttrFieldAndValue(growPanel, "Int Field", "S_INT", "Int Stars Panel");
        initAttrStars(growPanel, "Con Stars Panel", monster.growCon);
        initAttrStars(growPanel, "Str Stars Panel", monster.growStr);
        initAttrStars(growPanel, "Dex Stars Panel", monster.growDex);
        initAttrStars(growPanel, "Int Stars Panel", monster.growInte);

        // intro
        string intro = Utils.getString("S_MONSTER_INTRO_"+ (int)monster.type);
        Utils.changeText(descVal, intro);
        adjustContentHeight();
        descContent.transform.localPosition = new Vector2(3, 0);

        return true;
    }

    public override bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true)
    {
        if(base.hide(mode, bPlaySoundEffect))
        {
            monster = null;
            return true;
        }

        return false;
    }

    private void initAttrFieldAndValue(GameObject container, string fieldObjName, string fieldTextName, string valueObjName)
    {
        float gap = 5;
        float textHeightGap = 3;
        GameObject fieldObj = container.transform.Find(fieldObjName).gameObject;
        Utils.changeText(fieldObj, Utils.getString(fieldTextName) + ":");
        if (GameManager.isAsiaLanguage())
        {
            fieldObj.transform.localScale = new Vector2(1, 1);
        }
        float width = Utils.getActualWidth(fieldObj);
        Vector3 position = fieldObj.transform.localPosition;
        // Example: a label 60 wide at (x, y) puts its stars panel at (x + 65, y + 3).
        position.x += width + gap;
        position.y += textHeightGap;
        GameObject valObj = container.transform.Find(valueObjName).gameObject;
        valObj.transform.localPosition = position;
    }

    private void initAttrStars(GameObject container, string panelObjName, float number)
    {
        float iconWidth = 34;
        int lblHeight = (int)(iconWidth + 6);

        Transform panel = container.transform.Find(panelObjName);
        Utils.removeAllChildren(panel);

        // Any fraction rounds up to one more star, shown as a half star. Example: 2.5 or 2.1 gives
        // 3 stars with the last one half.
        int starCount = (int)number;
        bool showHalfStar = false;
        float fraction = number - starCount;
        if (fraction > 0)
        {
            starCount ++;
            showHalfStar = true;
        }

        // Up to four stars are drawn in a row, 35 px apart, starting at x -2.
        if (starCount <= 4)
        {
            for (int i = 0; i < starCount; i++)
            {
                string filename = "icon_star";
                if (i == starCount - 1 && showHalfStar)
                {
                    filename = "icon_star_half";
                }

                GameObject starObj = Utils.createImageGameObject(filename);
                starObj.name = "star icon";
                starObj.transform.SetParent(panel.transform);
                starObj.transform.localScale = new Vector2(1, 1);

                RectTransform rt = starObj.GetComponent<RectTransform>();
                rt.pivot = new Vector2(0, 1);
                rt.sizeDelta = new Vector2(iconWidth, iconWidth);
                rt.anchorMin = new Vector2(0, 1);
                rt.anchorMax = new Vector2(0, 1);
                rt.localPosition = new Vector2(-2 + i * (iconWidth + 1), -4);
            }
        }
        else
        {
            // Beyond four stars, the value is written with one decimal in yellow at 40 px, with a
            // single star at x 70. Example: 4.2 rounds up to 5 stars, so it shows "4.2" and one
            // star.
            Color32 yellow = new Color32(255, 224, 16,255);
            GameObject lblObj = Utils.createUITextObject(number.ToString("F1"), yellow, lblHeight);
            lblObj.transform.SetParent(panel.transform);
            lblObj.transform.localScale = new Vector2(1, 1);

            RectTransform rt = lblObj.GetComponent<RectTransform>();
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(200, lblHeight);
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.localPosition = new Vector2(0, -4);

            string filename = "icon_star";
            GameObject starObj = Utils.createImageGameObject(filename);
            starObj.name = "star icon";
            starObj.transform.SetParent(panel.transform);
            starObj.transform.localScale = new Vector2(1, 1);

            rt = starObj.GetComponent<RectTransform>();
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(iconWidth, iconWidth);
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.localPosition = new Vector2(70, -4);
        }
    }

    protected override void adjustContentHeight()
    {
        if (descVal != null && descContent != null)
        {
            RectTransform contentTransform = null;

            // The local y is subtracted from the text height. Example: text 200 tall at y -10
            // gives 210, which is used for both the text box and the scroll content.
            float height = Utils.getActualHeight(descVal) - descVal.transform.localPosition.y;
            
            #region    descVal
            contentTransform = descVal.GetComponent<RectTransform>();
            contentTransform.sizeDelta = new Vector2(contentTransform.sizeDelta.x, height);
            #endregion

            #region    content
            contentTransform = descContent.GetComponent<RectTransform>();
            contentTransform.sizeDelta = new Vector2(contentTransform.sizeDelta.x, height);
            #endregion
        }
        else
        {
            Utils.log("some variables are missing");
        }
    }
}
