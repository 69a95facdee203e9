/*
 * Builds a statistics dialog with a text summary and two eight-axis radar diagrams: one for
 * customer weapon satisfaction and one for armor ownership. Start fills the static titles and axis
 * labels once. Each show recomputes the numbers from GameData's customer list, redraws both
 * UIPolygon diagrams and their percentage labels, stacks the summary, weapon and armor panels
 * vertically, and resizes the scroll content to fit. Summary rows are cloned from a hidden
 * template by createFieldAndValue. The update methods must run before the layout code in show,
 * because that code measures panel heights they change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class AnalyticsDialog : MyDialog
{
    public GameObject weaponAnalyticsPanel;
    public GameObject armorAnalyticsPanel;
    public GameObject descPanel;
    public GameObject template;

    /// <summary>
    /// Fill colour for both radar polygons, reapplied after each redraw; an alpha of 225 out of 255
    /// leaves it slightly see-through.
    /// </summary>
    private Color32 diagramColor = new Color32(81,238,88,225);

    // Constructor
    public AnalyticsDialog()
    {

    }

    protected override void Awake()
    {
        base.Awake();

        // The template stays hidden, so only its active clones appear as summary rows.
        template.SetActive(false);

    }

    protected override void Start()
    {
        base.Start();

        // Titles and axis labels do not depend on game data, so they are set once here rather than
        // on every show.
        this.initWeaponAnalytics();
        this.initArmorAnalytics();
        this.initOverallAnalytics();
    }

    override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect))
        {
            string title = Utils.getString("S_ANALYTICS_DLG_TITLE");
            Utils.changeText(lblTitle, title);

            // The overall update runs first because it sets descPanel's height, which the layout
            // below reads.
            this.updateOverallAnalytics();
            this.updateWeaponAnalytics();
            this.updateArmorAnalytics();

            // Stacks the panels top-down with a 10-unit gap: with descPanel 200 high and the
            // weapon panel 300 high, the weapon panel gets left and right 0, bottom -510 and top
            // 210.
            float gap = 10.0f;
            float descPanelHeight = Utils.getBoundarySize(descPanel).y;
            float weaponPanelHeight = Utils.getBoundarySize(weaponAnalyticsPanel).y;
            Utils.setRTLeftRightBottomTop(weaponAnalyticsPanel, 0, 0, -(weaponPanelHeight + descPanelHeight + gap), descPanelHeight+gap);

            // The armor panel goes one further gap below the weapon panel; with an armor height of
            // 300, it gets bottom -820 and top 520.
            float armorPanelHeight = Utils.getBoundarySize(armorAnalyticsPanel).y;
            Utils.setRTLeftRightBottomTop(armorAnalyticsPanel, 0, 0, -(weaponPanelHeight + descPanelHeight + gap + armorPanelHeight + gap), descPanelHeight + gap + weaponPanelHeight + gap);

            // The content height is the negated local y of the armor panel plus its height, so the
            // scroll area extends to the armor panel's lower edge.
            float totalHeight = -armorAnalyticsPanel.transform.localPosition.y + Utils.getBoundarySize(armorAnalyticsPanel).y;

            RectTransform displayRt = displayPanel.GetComponent<RectTransform>();
            displayRt.sizeDelta = new Vector2(displayRt.sizeDelta.x, totalHeight);

            displayPanel.transform.localPosition = new Vector2(0,0);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Label1 to Label8 must follow Weapon.Type values 1 to 8, because updateWeaponAnalytics maps
    /// axis i and Data(i+1) to type 1+i.
    /// </summary>
    private void initWeaponAnalytics()
    {
        Transform titleTrf = this.weaponAnalyticsPanel.transform.Find("Title");
        Utils.changeText(titleTrf, Utils.getString("S_CUSTOMER_WEAPON_ANALYTICS") + ":");

        Transform panel = this.weaponAnalyticsPanel.transform.Find("Panel");

        Transform labelsTrf = panel.Find("Labels");
        Utils.changeText(labelsTrf.Find("Label1"), Utils.getString("S_WEAPON_NAME_SWORD"));
        Utils.changeText(labelsTrf.Find("Label2"), Utils.getString("S_WEAPON_NAME_AXE"));
        Utils.changeText(labelsTrf.Find("Label3"), Utils.getString("S_WEAPON_NAME_BOW"));
        Utils.changeText(labelsTrf.Find("Label4"), Utils.getString("S_WEAPON_NAME_STAFF"));
        Utils.changeText(labelsTrf.Find("Label5"), Utils.getString("S_WEAPON_NAME_MAUL"));
        Utils.changeText(labelsTrf.Find("Label6"), Utils.getString("S_WEAPON_NAME_SPEAR"));
        Utils.changeText(labelsTrf.Find("Label7"), Utils.getString("S_WEAPON_NAME_DAGGER"));
        Utils.changeText(labelsTrf.Find("Label8"), Utils.getString("S_WEAPON_NAME_CROSSBOW"));
    }

    private void updateWeaponAnalytics()
    {
        // Both maps are seeded only for Weapon.Type 1 through 8, so every customer's dreamWeapon
        // must be one of these values or the indexer below throws KeyNotFoundException.
        Dictionary<Weapon.Type,int> satisfyArray = new Dictionary<Weapon.Type, int>();
        Dictionary<Weapon.Type,int> totalArray = new Dictionary<Weapon.Type, int>();
        for(int i=0;i<8;i++)
        {
            Weapon.Type type = (Weapon.Type)(1+i);
            satisfyArray.Add(type,0);
            totalArray.Add(type,0);
        }

        List<Monster> customerList = GameData.instance.getCustomers();
        foreach(Monster customer in customerList)
        {
            // A customer always counts toward the total for their dream type, but counts as
            // satisfied only when holding a weapon of exactly that type; holding no weapon counts
            // as unsatisfied.
            Weapon.Type dreamType = customer.dreamWeapon;
            totalArray[dreamType]++;
            if (customer.weapon != null)
            {
                if (customer.weapon.type == dreamType)
                {
                    satisfyArray[customer.weapon.type]++;
                }
            }
        }

        int totalItemsInVillage = customerList.Count;

        Transform panel = this.weaponAnalyticsPanel.transform.Find("Panel");
        GameObject diagramPanel = panel.Find("Diagram").gameObject;
        Transform dataPanel = panel.Find("Datas");
        UIPolygon polygon = diagramPanel.GetComponent<UIPolygon>();

        Vector2 diagramSize = Utils.getBoundarySize(diagramPanel);
        // Half the diagram width serves as the radius a vertex reaches at ratio 1.
        float maxDiagramWidth = diagramSize.x / 2.0f;
        for(int i=0;i<satisfyArray.Count;i++)
        {
            Weapon.Type type = (Weapon.Type)(1+i);
            int count = satisfyArray[type];
            int totalCount = totalArray[type];
            float ratio = 0.0f;
            if (totalCount > 0)
            {
                ratio = (float)count / (float)totalCount;
            }
            else
            {
                // -1 marks a type no customer wants; this later leaves its label empty instead of
                // showing 0%.
                ratio = -1.0f;
            }

            float actualRatio = ratio;
            // Vertex distances are floored at 0.05 so no axis collapses to the centre. For
            // example, 0 of 4 satisfied and the -1 marker both draw at 0.05, while 3 of 4 draws at
            // 0.75.
            if (actualRatio < 0.05f)
            {
                actualRatio = 0.05f;
            }
            polygon.VerticesDistances[i] = actualRatio;

            string dataPanelName = "Data" + (i + 1);
            GameObject itemObj = dataPanel.Find(dataPanelName).gameObject;
            GameObject dataText = itemObj.transform.Find("Text").gameObject;
            string dataStr = string.Empty;
            if (ratio >= 0)
            {
                // Rounded to the nearest whole percent: 2 of 3 gives 66.7, shown as 67%.
                dataStr = Mathf.RoundToInt(ratio*100) + "%";
            }
            Utils.changeText(dataText, dataStr);

            // The label object is resized to its rendered text width before it is positioned.
            float actualWidth = Utils.getActualWidth(dataText);
            itemObj.SetWidth(actualWidth);

            // Each label sits on its axis at the same clamped distance as its polygon vertex, with
            // angle 180 + 45*i (180, 225, and so on up to 495) passed to Utils.Cos and Utils.Sin.
            float distance = maxDiagramWidth * actualRatio;
            int angle = 180 + 45 * i;
            float x = distance * Utils.Cos(angle);
            float y = distance * Utils.Sin(angle);
            Vector2 pos = new Vector2(x,y);
            itemObj.transform.localPosition = pos;
        }

        Graphic diagramGraphic = diagramPanel.GetComponent<Graphic>();
        diagramGraphic.color = diagramColor;
    }

    private void initArmorAnalytics()
    {
        Transform titleTrf = this.armorAnalyticsPanel.transform.Find("Title");
        Utils.changeText(titleTrf, Utils.getString("S_CUSTOMER_ARMOR_ANALYTICS") + ":");

        Transform panel = this.armorAnalyticsPanel.transform.Find("Panel");

        Transform labelsTrf = panel.Find("Labels");
        Utils.changeText(labelsTrf.Find("Label1"), Utils.getString("S_ARMOR_NAME_BODY"));
        Utils.changeText(labelsTrf.Find("Label2"), Utils.getString("S_ARMOR_NAME_HELM"));
        Utils.changeText(labelsTrf.Find("Label3"), Utils.getString("S_ARMOR_NAME_PAULDRON"));
        Utils.changeText(labelsTrf.Find("Label4"), Utils.getString("S_ARMOR_NAME_BRACER"));
        Utils.changeText(labelsTrf.Find("Label5"), Utils.getString("S_ARMOR_NAME_BELT"));
        Utils.changeText(labelsTrf.Find("Label6"), Utils.getString("S_ARMOR_NAME_PANTS"));
        Utils.changeText(labelsTrf.Find("Label7"), Utils.getString("S_ARMOR_NAME_BOOTS"));
        Utils.changeText(labelsTrf.Find("Label8"), Utils.getString("S_ARMOR_NAME_SHIELD"));
    }

    private void updateArmorAnalytics()
    {
        // One counter per Armor.Type 1 to 8; a customer adds one to every slot where getArmor
        // returns a piece, so one customer can be counted in up to eight slots.
        Dictionary<Armor.Type,int> itemArray = new Dictionary<Armor.Type, int>();
        for(int i=0;i<8;i++)
        {
            Armor.Type type = (Armor.Type)(1+i);
            itemArray.Add(type,0);
        }

        List<Monster> customerList = GameData.instance.getCustomers();
        foreach(Monster customer in customerList)
        {
            for(int i=0;i<8;i++)
            {
                Armor.Type type = (Armor.Type)(1+i);
                Armor armor = customer.getArmor(type);
                if (armor != null)
                {
                    itemArray[type]++;
                }
            }
        }

        int totalItemsInVillage = customerList.Count;
        // Unlike the weapon chart, every armor ratio is taken against the whole customer count, so
        // each axis shows the share of customers with something in that slot.
        int totalCount = totalItemsInVillage;

        Transform panel = this.armorAnalyticsPanel.transform.Find("Panel");
        GameObject diagramPanel = panel.Find("Diagram").gameObject;
        Transform dataPanel = panel.Find("Datas");
        UIPolygon polygon = diagramPanel.GetComponent<UIPolygon>();

        Vector2 diagramSize = Utils.getBoundarySize(diagramPanel);
        float maxDiagramWidth = diagramSize.x / 2.0f;
        for(int i=0;i<itemArray.Count;i++)
        {
            Armor.Type type = (Armor.Type)(1+i);
            int count = itemArray[type];

            float ratio = 0.0f;
            if (totalCount > 0)
            {
                ratio = (float)count / (float)totalCount;
            }

            float actualRatio = ratio;
            if (actualRatio < 0.05f)
            {
                actualRatio = 0.05f;
            }
            polygon.VerticesDistances[i] = actualRatio;

            string dataPanelName = "Data" + (i + 1);
            GameObject itemObj = dataPanel.Find(dataPanelName).gameObject;
            GameObject dataText = itemObj.transform.Find("Text").gameObject;
            // With no customers, every axis shows 0% and draws at the 0.05 floor.
            string dataStr = "0%";
            if (totalCount > 0)
            {
                // Integer division floors the percentage: 2 of 3 customers gives 200/3 = 66%,
                // where the weapon chart would round to 67%.
                dataStr = ((count * 100) / totalCount).ToString() + "%";
            }
            Utils.changeText(dataText, dataStr);

            float actualWidth = Utils.getActualWidth(dataText);
            itemObj.SetWidth(actualWidth);

            float distance = maxDiagramWidth * actualRatio;
            int angle = 180 + 45 * i;
            float x = distance * Utils.Cos(angle);
            float y = distance * Utils.Sin(angle);
            Vector2 pos = new Vector2(x,y);
            itemObj.transform.localPosition = pos;
        }

        Graphic diagramGraphic = diagramPanel.GetComponent<Graphic>();
        diagramGraphic.color = diagramColor;
    }

    private void initOverallAnalytics()
    {
        Transform titleTrf = this.descPanel.transform.Find("Title");
        Utils.changeText(titleTrf, Utils.getString("S_OVERALL_ANALYTICS") + ":");
    }

    private void updateOverallAnalytics()
    {
        string fieldStr = null;
        string valueStr = null;
        int itemCount = 0;
        Vector2 size = Vector2.zero;
        GameObject itemObj = null;
        float itemHeight = 0.0f;

        Transform contentPanel = this.descPanel.transform.Find("Panel");
        // The previous rows are cleared, so each show rebuilds the five summary rows from scratch.
        Utils.removeAllChildren(contentPanel);

        fieldStr = Utils.getString("S_ANALYTICS_TOTAL_EARNING") + ":";
        valueStr = GameData.instance.getTotalEarnedMoney().ToString() + " G";
        itemObj = createFieldAndValue(fieldStr, valueStr);
        itemObj.transform.SetParent(contentPanel);
        itemHeight = Utils.getBoundarySize(itemObj).y;
        // Rows stack downward by index: with rows 40 high, row index 2 gets top 80 and bottom
        // -120; itemCount then advances for the next row.
        Utils.setRTLeftRightBottomTop(itemObj,0,0,-itemHeight*(itemCount+1),itemHeight*itemCount);
        itemCount++;

        fieldStr = Utils.getString("S_ANALYTICS_TOTAL_SOLD_WEAPONS") + ":";
        valueStr = GameData.instance.getTotalSoldWeapons().ToString();
        itemObj = createFieldAndValue(fieldStr, valueStr);
        itemObj.transform.SetParent(contentPanel);
        itemHeight = Utils.getBoundarySize(itemObj).y;
        Utils.setRTLeftRightBottomTop(itemObj,0,0,-itemHeight*(itemCount+1),itemHeight*itemCount);
        itemCount++;

        fieldStr = Utils.getString("S_ANALYTICS_TOTAL_SOLD_ARMORS") + ":";
        valueStr = GameData.instance.getTotalSoldArmors().ToString();
        itemObj = createFieldAndValue(fieldStr, valueStr);
        itemObj.transform.SetParent(contentPanel);
        itemHeight = Utils.getBoundarySize(itemObj).y;
        Utils.setRTLeftRightBottomTop(itemObj,0,0,-itemHeight*(itemCount+1),itemHeight*itemCount);
        itemCount++;

        fieldStr = Utils.getString("S_ANALYTICS_TOTAL_SOLD_POTIONS") + ":";
        valueStr = GameData.instance.getTotalSoldPotions().ToString();
        itemObj = createFieldAndValue(fieldStr, valueStr);
        itemObj.transform.SetParent(contentPanel);
        itemHeight = Utils.getBoundarySize(itemObj).y;
        Utils.setRTLeftRightBottomTop(itemObj, 0, 0, -itemHeight * (itemCount+1), itemHeight * itemCount);
        itemCount++;

        fieldStr = Utils.getString("S_ANALYTICS_MAX_SURVIVE_WAVE") + ":";
        valueStr = GameData.instance.getMaxVillageWave().ToString();
        itemObj = createFieldAndValue(fieldStr, valueStr);
        itemObj.transform.SetParent(contentPanel);
        itemHeight = Utils.getBoundarySize(itemObj).y;
        Utils.setRTLeftRightBottomTop(itemObj, 0, 0, -itemHeight * (itemCount+1), itemHeight * itemCount);
        itemCount++;

        Transform titleTrf = this.descPanel.transform.Find("Title");
        // Panel height is the row count times the last measured row height, plus the dialog
        // title's height and 30; five 40-high rows and a 50-high title give 280.
        float totalHeight = itemCount * itemHeight + Utils.getBoundarySize(this.lblTitle).y + 30;
        RectTransform rt = this.descPanel.GetComponent<RectTransform>();
        rt.SetHeight(totalHeight);

        // Content is inset 10 on the left, right and bottom, and 60 at the top.
        Utils.setRTLeftRightBottomTop(contentPanel.gameObject, 10, 10, 10, 60);
        float height = Utils.getBoundarySize(contentPanel).y;
    }


    /// <summary>
    /// Returns an active clone with no parent set; the caller must SetParent it and lay it out.
    /// </summary>
    private GameObject createFieldAndValue(string fieldStr, string valueStr)
    {
        GameObject go = GameObject.Instantiate(this.template);
        go.SetActive(true);

        GameObject fieldObj = go.transform.Find("Field").gameObject;
        Utils.changeText(fieldObj,fieldStr);

        GameObject valueObj = go.transform.Find("Value").gameObject;
        Utils.changeText(valueObj,valueStr);

        float paddingX = 10.0f;

        // The value is placed right after the field's rendered text plus 10 padding, with the text
        // width capped at the field's own width. A 150-wide text in a 200-wide field puts the
        // value at field x + 160; a 260-wide text puts it at field x + 210.
        float whiteWidth = fieldObj.GetWidth();
        float actualWidth = Utils.getActualWidth(fieldObj);
        if (actualWidth > whiteWidth)
        {
            actualWidth = whiteWidth;
        }
        Vector3 pos = valueObj.transform.localPosition;
        pos.x = fieldObj.transform.localPosition.x + actualWidth + paddingX;
        valueObj.transform.localPosition = pos;

        return go;
    }
}
