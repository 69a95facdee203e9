/*
 * Lists an item's attributes as a single column of blocks cloned from a hidden template, each
 * showing its index and its name with a value. show stores the item and scene, rebuilds the rows,
 * and sizes the scroll content to totalHeight, which createAttrBlock updates for each row. Tapping
 * a row's button reads that row's index text back to find the attribute and alerts its
 * description.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ItemAttrsDialog : MyDialog {
    
    float totalHeight;
    
    Item item;
    
    protected override void Awake() {
        base.Awake();
        templateBlock.SetActive(false);
    }
    
    /// <summary>
    /// A null item returns false before base.show; item and scene are set only after the base
    /// dialog opens.
    /// </summary>
    public bool show(MyScene aScene, Item it) {
        if(it == null) {
            Utils.logWarning("!!!!!!! there is no item object!");
            return false;
        }
        
        // show dialog
        if(!base.show()) {
            return false;
        }

        item = it;

        // set scene and item
        scene = aScene;
        
        int index = 0;
        List<ItemAttr> attrList = item.attrList;

        // refresh title
        string title = Utils.getString("S_ITEM_ATTRS_DLG_TITLE");
        Utils.changeText(lblTitle, title);

        // clear and reset
        Utils.removeAllChildren(displayPanel);
        totalHeight = 0;
        
        // get unlocked attr types
        List<ItemAttr.Type> unlockedAttrTypes = GameData.instance.getUnlockedItemAttrTypes();

        // Indexes run 0, 1, 2 in list order, matching attrList positions, which doInformation
        // relies on when it parses the index text.
        foreach(ItemAttr attr in attrList) {
            createAttrBlock(attr, index++);
        }

        // update scrollview content size
        RectTransform rt = displayPanel.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, totalHeight);
        displayPanel.transform.localPosition = new Vector2(0, 0);

        return true;
    }
    
    /// <summary>
    /// Without a template no row is made, null is returned and totalHeight stays unchanged.
    /// </summary>
    private GameObject createAttrBlock(ItemAttr attr, int index) {
        if(templateBlock != null) {
            Vector2 blockSize = templateBlock.GetSize();
            int height = (int) blockSize.y;

            GameObject block = GameObject.Instantiate(templateBlock) as GameObject;
            block.transform.SetParent(displayPanel.transform);
            block.transform.localScale = new Vector2(1, 1);
            
            float gapY = 10;

            // update texts
            Transform index_tf = block.transform.Find("Index");
            if(index_tf != null) {
                Utils.changeText(index_tf, index+"");
            }

            Transform text_tf = block.transform.Find("Text");
            if(text_tf != null) {
                string name = ItemAttr.getName(attr.type, true);

                // Percentage values are stored in tenths, so 125 shows as "12.5%"; other values
                // print as is, and no-value attributes show only the name.
                if(!attr.isNoValue()) {
                    string valueStr = attr.value+"";
                    if(attr.isValuePercentage()) {
                        valueStr = (attr.value/10f).ToString("F1") + "%";
                    }
                    name += (": " + valueStr);
                }
                Utils.changeText(text_tf.gameObject, name);
            }

            // change position
            float y = index * -(height+gapY);
            block.transform.localPosition = new Vector2(0, y);
            
            RectTransform rect = block.GetComponent<RectTransform>();
            // Zeroing the x offsets puts the block's left and right edges on its anchors.
            rect.offsetMin = new Vector2(0, rect.offsetMin.y); // for set size
            rect.offsetMax = new Vector2(0, rect.offsetMax.y);// for set size
            
            block.SetActive(true);

            totalHeight = -y + blockSize.y;

            return block;
        }
        
        return null;
    }
    
    /// <summary>
    /// The button's parent is its row; the row's Index text is parsed as an int and used directly
    /// as a position in the attrList of the item set by show.
    /// </summary>
    public void doInformation() {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null) {
            GameObject parent = go.transform.parent.gameObject;
            Transform index = parent.transform.Find ("Index");
            if (index != null) {
                Text indexText = index.GetComponent<Text>();
                
                int value = int.Parse(indexText.text);
                
                ItemAttr attr = item.attrList[value];
                
                string msg = ItemAttr.getDescription(attr.type, item);
                scene.alert(msg);
            }
            else {
                logWarning("cannot find Index game object!");
            }
        }
        else {
            logWarning("there is no selected game object!");
        }
    }
}
