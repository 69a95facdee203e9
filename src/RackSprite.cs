/*
 * Displays a shop rack and builds sprites for the items it holds. getInstance loads the prefab
 * named by the Rack data, sets the data, and calls init, which removes or reskins decoration
 * children according to rack type and level. Item sprites live under itemsPanel and are rebuilt
 * from scratch whenever initSortingOrder or updateDisplay runs. The rebuild dispatches on the
 * rack's acceptable item kind to one layout routine. Each routine clears the panel, walks the
 * appeared items, skips items whose sprite is not found, and stops once displayNumber sprites are
 * placed. Item sorting orders are relative to the rack's own order.
 */
using UnityEngine;
using System.Collections.Generic;

public class RackSprite : EquipmentSprite {
    const float LONG_PRESS_DURATION = 0.4f;
    public GameObject itemsPanel;

    protected override void Awake() {
        base.Awake();
        // The item panel starts at zero opacity.
        Utils.setOpacity(itemsPanel, 0);
    }

    public static RackSprite getInstance(Rack aDataobj) {
        if (aDataobj != null) {
            string prefabName = aDataobj.getPrefabName();

            if (prefabName != null) {
                GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
                if (prefab != null) {
                    GameObject gobj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                    RackSprite sprite = gobj.GetComponent<RackSprite>();
                    // dataobj must be set before init, because init reads its type and level.
                    sprite.dataobj = aDataobj;
                    sprite.init();
                    return sprite;
                } else {
                    Utils.logWarning("cannot load prefab");
                }
            } else {
                Utils.logWarning("cannot get prefab name.");
            }
        } else {
            Utils.logWarning("dataobj is null!");
        }
        return null;
    }

    /// <summary>
    /// The cast yields null when dataobj is not a Rack.
    /// </summary>
    private Rack _data {
        get {
            return dataobj as Rack;
        }
    }


    protected override void init() {
        base.init();

        // Weapon racks below level 2 lose their Bar child. From level 2 on, the bar uses the
        // rack's sprite name plus "_bar" from store_atlas.
        if (dataobj.type == Equipment.Type.WeaponRack) {
            Transform t = transform.Find("Bar");
            if (t != null) {
                if (dataobj.level < 2) {
                    Destroy(t.gameObject);
                } else {
                    string spriteName = _data.getSpriteName() + "_bar";
                    Sprite spr = Utils.getSpriteFromSheet(spriteName, "store_atlas");
                    Utils.changeSprite(t, spr);
                }
            }
        } else if (dataobj.type == Equipment.Type.PotionRack) {
            Transform t = transform.Find("Glass");
            // Potion racks below level 3 lose their Glass child.
            if (dataobj.level < 3 &&  t != null) {
                Destroy(t.gameObject);
            }
        }
    }

    public List<ItemSprite> getItemSprites() {
        List<ItemSprite> items = new List<ItemSprite>();
        // Only direct children of the rack's transform are checked; deeper descendants are not
        // searched.
        foreach (Transform child in transform) {
            ItemSprite s = child.GetComponent<ItemSprite>();
            if (s != null) {
                items.Add(s);
            }
        }
        return items;
    }

    public List<Item> getItems() {
        // Returns the appeared items, while isEmpty counts every item from getItems.
        return _data.getAppearedItems();
    }

    public bool isCapacityEnough() {
        return _data.isCapacityEnough();
    }

    public Item.Kind getAcceptableItemKind() {
        // Returns Unknown when no data is bound.
        if (dataobj != null) {
            return _data.acceptableItemKind;
        }
        return Item.Kind.Unknown;
    }

    public bool addItem(Item item) {
        return _data.addItem(item);
    }

    public bool isEmpty() {
        return (_data.getItems().Count == 0);
    }

    void showItems() {
        if (dataobj != null) {
            switch (_data.acceptableItemKind) {
            case Item.Kind.Weapon:
                showWeapons();
                break;
            case Item.Kind.Armor:
                showArmors();
                break;
            case Item.Kind.Potion:
                showPotions();
                break;
            // Racks with no specific item kind use the two-column grid in showInVM.
            case Item.Kind.Unknown:
                showInVM();
                break;
            }
        }
    }

    void clearItemsSprites() {
        Utils.removeAllChildren(itemsPanel);
    }

    void showInVM() {
        Vector2 origPos = new Vector2(-0.15f, -0.15f);
        int itemIdx = 0;
        clearItemsSprites();
        int sortingOrder = getSortingOrder();
        List<Item> items = _data.getAppearedItems();
        foreach (Item item in items) {
            string filename = item.getSpriteFilename();
            Sprite spr = Utils.getSpriteFromSheet(filename, "items_atlas");
            if (spr != null) {
                GameObject itemObj = new GameObject(filename);
                itemObj.transform.SetParent(itemsPanel.transform);
                float scale = item.getDisplayScale();
                // Non-potion items are shrunk to 70% of their display scale in this grid.
                if (!item.isPotion) scale *= 0.7f;
                itemObj.transform.localScale = new Vector2(scale, scale);
                // Two columns 0.3 apart, with a new row every two items, 0.15 higher. For example,
                // item 3 lands at column 1, row 1, which is (0.15, 0).
                float x = origPos.x + (itemIdx%2) * 0.3f;
                float y = origPos.y + (itemIdx/2) * 0.15f;
                itemObj.transform.localPosition = new Vector2(x, y);
                SpriteRenderer sr = itemObj.AddComponent<SpriteRenderer>();
                sr.sprite = spr;
                // Each higher row sorts one lower, so upper rows draw behind lower ones.
                Utils.setSortingOrder(itemObj, sortingOrder + 2 - itemIdx/2);
                // Every item in this grid gets a WeaponSprite, whatever its kind.
                WeaponSprite wSpr = itemObj.AddComponent<WeaponSprite>();
                wSpr.dataobj = item;
                if (item.quality == Item.Quality.Epic) wSpr.shining();

                itemIdx ++;
                // itemIdx advances only when a sprite was found, so items without a sprite take no
                // slot toward displayNumber.
                if (itemIdx >= _data.displayNumber) break;
            }
        }
    }

    void showWeapons() {
        Vector2 origPos = new Vector2(-0.74f, 0);
        int itemIdx = 0;
        clearItemsSprites();
        int sortingOrder = getSortingOrder();
        List<Item> items = _data.getAppearedItems();
        foreach (Item item in items) {
            string filename = item.getSpriteFilename();
            Sprite spr = Utils.getSpriteFromSheet(filename, "items_atlas");
            if (spr != null) {
                GameObject itemObj = new GameObject(filename);
                itemObj.transform.SetParent(itemsPanel.transform);
                float scale = item.getDisplayScale();
                itemObj.transform.localScale = new Vector2(scale, scale);
                // Weapons stand in one row 0.5 apart, e.g. the third weapon is at x -0.74 + 1.0 =
                // 0.26.
                float x = origPos.x + itemIdx * 0.5f;
                float y = origPos.y;
                itemObj.transform.localPosition = new Vector2(x, y);
                SpriteRenderer sr = itemObj.AddComponent<SpriteRenderer>();
                sr.sprite = spr;
                Utils.setSortingOrder(itemObj, sortingOrder + 1);
                WeaponSprite wSpr = itemObj.AddComponent<WeaponSprite>();
                wSpr.dataobj = item;
                if (item.quality == Item.Quality.Epic) wSpr.shining();

                itemIdx ++;
                if (itemIdx >= _data.displayNumber) break;
            }
        }
    }

    void showArmors() {
        Vector2 origPos = new Vector2(-0.64f, 0.25f);
        int itemIdx = 0;

        clearItemsSprites();
        int sortingOrder = getSortingOrder();
        List<Item> items = _data.getAppearedItems();
        foreach (Item item in items) {
            Armor armor = (Armor)item;
            string filename = item.getSpriteFilename();
            Sprite spr = Utils.getSpriteFromSheet(filename, "items_atlas");
            if (spr != null) {
                GameObject itemObj = new GameObject(filename);
                itemObj.transform.SetParent(itemsPanel.transform);

                // Armor is laid out in groups of four.
                int localIdx = itemIdx % 4;

                float scale = item.getDisplayScale();
                itemObj.transform.localScale = new Vector2(scale, scale);
                // Default layout (used at level 1) is one row 0.46 apart, with the last two of
                // each group pulled 0.1 left, e.g. slot 2 is at -0.64 + 0.92 - 0.1 = 0.18.
                float x = origPos.x + localIdx * 0.46f - (localIdx >= 2 ? 0.1f : 0);
                float y = origPos.y;

                // Above level 1, each group of four forms a diamond around x origin + 0.23: left,
                // right, bottom, then top. Every item past the first four is shifted 0.8 right.
                // For example, item 5 (slot 1) is at -0.64 + 0.46 + 0.04 + 0.8 = 0.66.
                if (dataobj.level > 1) {
                    float offsetX = 0.23f;
                    float offsetY = 0.2f;
                    switch (localIdx) {
                    case 0:
                        x = origPos.x - 0.05f;
                        y = origPos.y;
                        break;
                    case 1:
                        x = origPos.x + offsetX * 2 + 0.04f;
                        y = origPos.y;
                        break;
                    case 2:
                        x = origPos.x + offsetX;
                        y = origPos.y - offsetY;
                        break;
                    case 3:
                        x = origPos.x + offsetX;
                        y = origPos.y + offsetY;
                        break;
                    }

                    if (itemIdx / 4 > 0) {
                        x += 0.8f;
                    }
                }

                itemObj.transform.localPosition = new Vector2(x, y);
                SpriteRenderer sr = itemObj.AddComponent<SpriteRenderer>();
                sr.sprite = spr;

                Utils.setSortingOrder(itemObj, sortingOrder + 1);

                // In the diamond, the bottom piece sorts in front (+2) and the top piece behind
                // (-3) the others (+1).
                if (dataobj.level > 1) {
                    if (localIdx == 2) {
                        Utils.setSortingOrder(itemObj, sortingOrder + 2);
                    }
                    if (localIdx == 3) {
                        Utils.setSortingOrder(itemObj, sortingOrder - 3);
                    }
                }

                ArmorSprite aSpr = itemObj.AddComponent<ArmorSprite>();
                aSpr.dataobj = item;
                if (item.quality == Item.Quality.Epic) aSpr.shining();

                itemIdx ++;
                if (itemIdx >= _data.displayNumber) break;
            }
        }
    }

    void showPotions() {
        Vector2 origPos = new Vector2(-0.33f, 0.02f);
        int itemIdx = 0;

        clearItemsSprites();
        int sortingOrder = getSortingOrder();
        List<Item> items = _data.getAppearedItems();
        foreach (Item item in items) {
            string filename = item.getSpriteFilename();
            Sprite spr = Utils.getSpriteFromSheet(filename, "items_atlas");
            if (spr != null) {
                GameObject itemObj = new GameObject(filename);
                itemObj.transform.SetParent(itemsPanel.transform);
                float scale = item.getDisplayScale();
                itemObj.transform.localScale = new Vector2(scale, scale);
                // Potions use three columns 0.33 apart, with rows 0.22 upward. From the seventh
                // potion on, items shift 0.16 right. For example, item 7 is at (-0.33 + 0.33 +
                // 0.16, 0.02 + 0.44) = (0.16, 0.46).
                float x = origPos.x+(itemIdx%3)*0.33f+(itemIdx >= 6 ? 0.16f : 0);
                float y = origPos.y+(itemIdx/3)*0.22f;
                itemObj.transform.localPosition = new Vector2(x, y);
                SpriteRenderer sr = itemObj.AddComponent<SpriteRenderer>();
                sr.sprite = spr;
                Utils.setSortingOrder(itemObj, sortingOrder + 1);
                PotionSprite pSpr = itemObj.AddComponent<PotionSprite>();
                pSpr.dataobj = item;
                if (item.quality == Item.Quality.Epic) pSpr.shining();

                itemIdx ++;
                if (itemIdx >= _data.displayNumber) break;
            }
        }
    }

    public override int initSortingOrder(int offset = 0) {
        // The base order is set first, so the layout routines read the updated rack order through
        // getSortingOrder.
        int setSortingOffset = base.initSortingOrder(offset);
        showItems();
        return setSortingOffset;
    }

    public Rack getData() {
        return (Rack)dataobj;
    }

    public override void updateDisplay() {
        // Rebuilds every item sprite from the current data.
        showItems();
    }
}
