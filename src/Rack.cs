using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

/// <summary>
/// Shop equipment that holds items for sale: the weapon, armor and potion racks take only their
/// kind, the vending machine takes any kind. Its capacity grows with its level.
/// </summary>
public class Rack : Equipment {

    public const int VENDING_MACHINE_CAPACITY = 8;

    public Item.Kind acceptableItemKind = Item.Kind.Unknown;
    // how many item sprites the rack draws
    public int displayNumber;

    private List<Item> items = new List<Item>();

    public Rack() {
    }

    public override string ToString() {
        return base.ToString() + ", items: " + items.Count + "/" + getCapacity();
    }

    /// <summary>
    /// Loads the prototype data, then sets the kind the rack takes and how many items it shows.
    /// </summary>
    public override void init() {
        base.init();
        initAcceptableKind();
    }

    private void initAcceptableKind() {
        switch (type) {
        case Type.WeaponRack: acceptableItemKind = Item.Kind.Weapon; break;
        case Type.ArmorRack: acceptableItemKind = Item.Kind.Armor; break;
        case Type.PotionRack: acceptableItemKind = Item.Kind.Potion; break;
        default: acceptableItemKind = Item.Kind.Unknown; break;
        }
        displayNumber = getCapacity();
    }

    /// <summary>
    /// The item racks hold 2 more items per level: 4 at level 1, 8 at level 3.
    /// </summary>
    public int getCapacity() {
        if (type == Type.VendingMachine) {
            return VENDING_MACHINE_CAPACITY;
        }
        return 2 + level * 2;
    }

    public List<Item> getItems() {
        return items;
    }

    public List<Item> getAppearedItems() {
        List<Item> list = new List<Item>();
        foreach (Item it in items) {
            if (!it.bDisappear) {
                list.Add(it);
            }
        }
        return list;
    }

    public bool isCapacityEnough() {
        return items.Count < getCapacity();
    }

    public bool isContainItem(Item item) {
        return items.Contains(item);
    }

    /// <summary>
    /// Refuses an item of another kind or when full; an accepted item points back at this rack.
    /// </summary>
    public bool addItem(Item item) {
        if (item == null || !isCapacityEnough()) {
            return false;
        }
        if (acceptableItemKind != Item.Kind.Unknown && item.kind != acceptableItemKind) {
            return false;
        }
        items.Add(item);
        item.rack = this;
        return true;
    }

    public bool removeItem(Item item) {
        return items.Remove(item);
    }

    public void clearItems() {
        foreach (Item it in items) {
            it.rack = null;
        }
        items.Clear();
    }

    /// <summary>
    /// A rack put back in the stash keeps no items.
    /// </summary>
    public override void reset() {
        base.reset();
        clearItems();
    }

    public void makeAllItemsAppeared() {
        foreach (Item it in items) {
            it.bDisappear = false;
        }
    }

    #region MyJsonObject Impl
    public override JsonData toJSON() {
        JsonData jsonData = base.toJSON();
        jsonData["items"] = List2JsonArray<Item>(items);
        return jsonData;
    }

    /// <summary>
    /// "items" is optional, so plain equipment data makes an empty rack.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        if (base.parseJSON(jsonData)) {
            try {
                initAcceptableKind();
                items = new List<Item>();
                var jsonObj = jsonData.AsObject;
                if (jsonObj.ContainsKey("items")) {
                    List<Item> list = Singleton<GameManager>.Instance.parseItemListJson(jsonObj["items"].AsArray);
                    foreach (Item it in list) {
                        if (it != null) {
                            it.rack = this;
                            items.Add(it);
                        }
                    }
                }
                return true;
            } catch (Exception ex) {
                Utils.logError("get exception: " + ex);
            }
        }
        return false;
    }
    #endregion
}
