/*
 * Represents a timed in-game event. Its type falls into numeric ranges: orders (item or material
 * delivery requests), special competitions, notifications and downloads. getInstance picks a type,
 * at random when none is given, and init fills in the order target, the quantity, the money and
 * gem reward, a monster type and an end time 12 hours ahead. Range predicates classify a type, and
 * the message, description, sprite and name getters build display data from the target fields.
 * toJSON and parseJSON persist the order-related fields.
 */
using UnityEngine;
using System;
using LitJson;

public class GameEvent : MyJsonObject {

    public enum Type {
        Unknown = 0,

        OrderItems,
        OrderMaterials,
        /// <summary>
        /// Range markers, such as Order_End, SP_End, Notify_End and DL_End, are exclusive upper
        /// bounds for the isOrder, isSpecial, isNotify and isDownload checks, and are not real
        /// events.
        /// </summary>
        Order_End,

        // Special Event
        SP_CompetitonWeapon = 101,
        SP_CompetitonArmor,
        SP_CompetitonPotion,
        SP_CompetitonFight,

        SP_End,

        // Notify Event
        Notify_LearnItemAttr = 9001,

        Notify_End,

        // Download Event
        DL_Begin = 80000,
        DL_Legiondary = 80001,

        DL_End = 82000,
    }

    /// <summary>
    /// Order_End is 3, so this is 2: OrderItems and OrderMaterials.
    /// </summary>
    public const int TOTAL_TYPE = (int)Type.Order_End - 1;
    /// <summary>
    /// SP_End is 105, so this is 4, one for each competition type starting at 101.
    /// </summary>
    public const int TOTAL_SPECIAL_TYPE = (int)Type.SP_End - (int)Type.SP_CompetitonWeapon;
    public const int DEFAULT_REWARD_GEM = 1;

    private const float REWARD_FACTOR = 1.5f;

    private const int DURATION = 60*60*12;	// 12 hours

    public Type type;
    public DateTime endTime = Utils.getNowDate();

    public int money = 0;
    public int gems = DEFAULT_REWARD_GEM;

    public int targetNumber;
    public Monster.Type characterType;

    public Item.Kind targetItemKind;
    public int targetItemType;
    public int targetItemLv;
    public Item.Quality targetQuality;

    public ItemMaterial.Type targetMaterialType;
    public ItemAttr.Type targetItemAttrType;
    public string targetURL;

    public GameEvent() {
    }

    public override string ToString() {
        return "[GameEvent: " + type + "], endTime: " + Utils.getTimestamp(endTime) + ", money: " + money + ", gems: " + gems + ", targetNumber: " + targetNumber + ", characterType: " + characterType;
    }

    public static Type getRandomType() {
        // The random offset is added just past Unknown, so an offset of 0 gives OrderItems and 1
        // gives OrderMaterials.
        return Type.Unknown + 1 + Utils.randomInt((int)Type.Order_End - 1);
    }

    public static Type getRandomSpecialType() {
        return Type.SP_CompetitonWeapon + Utils.randomInt(TOTAL_SPECIAL_TYPE);
    }

    public bool isOrder() {
        return isOrder(type);
    }
    public static bool isOrder(Type aType) {
        // Only an upper bound is checked, so Unknown (0) also satisfies this test.
        return (int)aType < (int)Type.Order_End;
    }

    public bool isSpecial() {
        return isSpecial(type);
    }
    public static bool isSpecial(Type aType) {
        return (int)aType >= (int)Type.SP_CompetitonWeapon && (int)aType < (int)Type.SP_End;
    }

    public bool isNotify() {
        return isNotify(type);
    }
    public static bool isNotify(Type aType) {
        return (int)aType >= (int)Type.Notify_LearnItemAttr && (int)aType < (int)Type.Notify_End;
    }

    public bool isLearnSomething() {
        return isLearnSomething(type);
    }
    public static bool isLearnSomething(Type aType) {
        return aType == Type.Notify_LearnItemAttr;
    }

    public bool isDownload() {
        return isDownload(type);
    }
    public static bool isDownload(Type aType) {
        // Strict on both ends, so DL_Begin itself is excluded and DL_Legiondary (80001) is
        // included.
        return (int)aType > (int)Type.DL_Begin && (int)aType < (int)Type.DL_End;
    }

    public static GameEvent getInstance(Type aType = Type.Unknown) {
        if (aType == Type.Unknown) {
            aType = getRandomType();
        }

        GameEvent ge = new GameEvent();
        ge.type = aType;
        ge.init();

        return ge;
    }

    private void init() {
        Item resultItem = null;
        switch (type) {
        case Type.OrderItems: {
                // A random offset from Normal picks the quality. Higher quality asks for fewer
                // items, pays a larger multiplier, and Rare or Epic raises the gem reward to 2.
                int nQuality = Utils.randomInt(4);
                targetQuality = Item.Quality.Normal + nQuality;
                float priceFactorWithQuality = 1f;
                switch (targetQuality) {
                case Item.Quality.Normal: targetNumber = Utils.randomIntWithin(5, 10); priceFactorWithQuality = 1f; break;
                case Item.Quality.Magic: targetNumber = Utils.randomIntWithin(3, 6); priceFactorWithQuality = REWARD_FACTOR; break;
                case Item.Quality.Rare: targetNumber = Utils.randomIntWithin(2, 4); priceFactorWithQuality = 3f; gems = 2; break;
                case Item.Quality.Epic: targetNumber = Utils.randomIntWithin(1, 2); priceFactorWithQuality = 8f; gems = 2; break;
                }

                resultItem = getRandomItem();
                if (resultItem != null) {
                    targetItemKind = resultItem.kind;
                    targetItemLv = resultItem.level;
                    targetItemType = Item.getType(resultItem);
                    int price = resultItem.getBasePrice();
                    // Worked example: base price 100 with level factor 1.0 gives factor 1.5. At
                    // Rare quality (x3) that is 450 per item, and 3 items pay 1350.
                    float factor = resultItem.getPriceLevelFactor() * REWARD_FACTOR;
                    // The per-item price is rounded to a whole number before being multiplied by
                    // the count. If no item is produced, money stays 0 and the target fields stay
                    // unset.
                    float pricePerItem = Mathf.RoundToInt(price * factor * priceFactorWithQuality);
                    money = Mathf.RoundToInt(pricePerItem * targetNumber);
                    log("########### targetItem kind: " + resultItem.kind + ", basePrice: " + price + ", factor: " + factor + ", priceFactor: " + priceFactorWithQuality + ", pricePerItem: " + pricePerItem + ", targetNumber: " + targetNumber + ", reward: " + money);
                }
            }
            break;
        case Type.OrderMaterials: {
                targetNumber = Utils.randomIntWithin(20, 80);
                var targetMat = getRandomMaterial();
                if (targetMat != null) {
                    targetMaterialType = targetMat.type;
                    // The reward per material is its evaluated price times 1.5. For example, 40
                    // materials at 10 each pay 600.
                    float pricePerMat = targetMat.evalPrice() * REWARD_FACTOR;
                    money = Mathf.RoundToInt(pricePerMat * targetNumber);
                    log("########### pricePerMat: " + pricePerMat + ", targetNumber: " + targetNumber + ", reward: " + money);
                    // The material was created only to read its type and price, so its GameObject
                    // is destroyed once the reward is known.
                    GameObject.Destroy(targetMat.gameObject);
                }
            }
            break;
        }

        if (characterType == Monster.Type.Unknown) {
            // A monster type is drawn from the unlocked ones only when none has been set yet.
            characterType = Monster.getRandomUnlockedMonsterType();
        }

        var now = Utils.getNowDate();
        var ts = TimeSpan.FromSeconds(DURATION);
        // Every event expires 12 hours after it is created, whatever its type.
        endTime = now.Add(ts);
    }

    public string getGameName() {
        string name = null;
        switch (type) {
        case Type.DL_Legiondary:    name = Utils.getString("S_EVENT_DOWNLOAD_LEGIONDARY"); break;
        }
        return name;
    }
    public string getDownloadUrl() {
        string url = null;
        switch (type) {
        case Type.DL_Legiondary:
            if (Utils.isIOS()) {
                url = "https://itunes.apple.com/tw/app/id791092878";
            } else {
                url = "https://play.google.com/store/apps/details?id=com.example.legion";
            }
            break;
        }
        return url;
    }

    public string getMessage() {
        string s = null;
        // Message keys are built from the numeric type; for example, OrderItems uses "S_EVENT_1".
        string key = "S_EVENT_" + (int)type;
        if (isOrder()) {
            string targetName = getTargetName();
            string targetQuality = Item.getQualityString(this.targetQuality, targetItemKind);
            s = Utils.getString(key, targetNumber, targetName, targetQuality, targetItemLv.ToString());
        } else if (isSpecial()) {
            s = Utils.getString(key);
        } else if (type == Type.Notify_LearnItemAttr) {
            s = Utils.getString(key);
        } else if (isDownload(type)) {
            // Download events use one fixed key, with the game's display name and a literal as
            // format arguments.
            s = Utils.getString("S_EVENT_80001", getGameName(), "哥布林萬歲");
        }
        return s;
    }

    public string getDescription() {
        string s = null;
        string key = "S_EVENT_DESC_" + (int)type;
        if (isOrder()) {
            string targetName = getTargetName();
            string targetQuality = Item.getQualityString(this.targetQuality, targetItemKind);
            s = Utils.getString(key, targetNumber, targetName, targetQuality, targetItemLv.ToString());
        } else if (isSpecial()) {
            s = Utils.getString(key);
        } else if (type == Type.Notify_LearnItemAttr) {
            // Learn notifications insert the name of the learned attribute into the description.
            string attrName = ItemAttr.getName(targetItemAttrType, true);
            s = Utils.getString(key, attrName);
        }
        return s;
    }

    private Item getRandomItem() {
        Item item = null;
        // Picks Weapon, Armor or Potion from a random offset past Unknown.
        Item.Kind randomItemKind = (Item.Kind)(Utils.randomInt(3) + 1);
        if (randomItemKind == Item.Kind.Weapon) {
            // Weapons and armor step up one level per 10 player levels. Above level 1 there is a
            // 50% chance to drop a level; for example, player level 25 gives 3, or sometimes 2.
            int lv = GameData.instance.playerData.level / 10 + 1;
            if (lv > 1 && Utils.chance(50)) {
                lv--;
            }
            item = Weapon.getInstance(Weapon.Type.Unknown, lv, Item.Quality.Unknown, true);
        } else if (randomItemKind == Item.Kind.Armor) {
            int lv = GameData.instance.playerData.level / 10 + 1;
            if (lv > 1 && Utils.chance(50)) {
                lv--;
            }
            item = Armor.getInstance(Armor.Type.Unknown, lv, Item.Quality.Unknown, true);
        } else if (randomItemKind == Item.Kind.Potion) {
            // Potions step up only every 20 player levels, so player level 25 gives 2, or
            // sometimes 1.
            int lv = GameData.instance.playerData.level / 20 + 1;
            if (lv > 1 && Utils.chance(50)) {
                lv--;
            }
            item = Potion.getInstance(Potion.Type.Unknown, lv, Item.Quality.Unknown, true);
        }
        return item;
    }

    private ItemMaterial getRandomMaterial() {
        ItemMaterial.Type materialType = ItemMaterial.Type.Unknown;
        int lv = GameData.instance.playerData.level / 10 + 1;
        if (lv > 1 && Utils.chance(50)) {
            lv--;
        }

        // 隨機三大材料
        int random = Utils.randomInt(3);
        if (random == 0) {
            // Each material family is laid out consecutively from its Begin value, so level lv
            // maps to the (lv - 1)th entry; for example, lv 2 gives BodyBegin + 1.
            materialType = ItemMaterial.Type.BodyBegin + lv - 1;
        } else if (random == 1) {
            materialType = ItemMaterial.Type.VineBegin + lv - 1;
        } else if (random == 2) {
            materialType = ItemMaterial.Type.BacteriaBegin + lv - 1;
        }

        ItemMaterial material = ItemMaterial.getInstance(materialType);
        // The instance is hidden right away because it is only used to look up price data; init
        // destroys it afterwards.
        material.gameObject.SetActive(false);
        return material;
    }

    public Sprite getTargetSprite() {
        Sprite targetSprite = null;
        if (type == Type.OrderItems) {
            // A sprite is returned only when kind, item type and level are all set. targetItemType
            // is stored as a plain int and cast back to the enum of that kind.
            if (targetItemKind != Item.Kind.Unknown && targetItemType != 0 && targetItemLv != 0) {
                switch (targetItemKind) {
                case Item.Kind.Weapon: targetSprite = Weapon.getSpriteByTypeAndLevel((Weapon.Type)targetItemType, targetItemLv); break;
                case Item.Kind.Armor: targetSprite = Armor.getSpriteByTypeAndLevel((Armor.Type)targetItemType, targetItemLv); break;
                case Item.Kind.Potion: targetSprite = Potion.getSpriteByTypeAndLevel((Potion.Type)targetItemType, targetItemLv); break;
                }
            }
        } else if (type == Type.OrderMaterials) {
            if (targetMaterialType != ItemMaterial.Type.Unknown) {
                targetSprite = ItemMaterial.getSpriteByType(targetMaterialType);
            }
        }
        return targetSprite;
    }

    public string getTargetName() {
        string name = null;
        if (type == Type.OrderItems) {
            if (targetItemKind != Item.Kind.Unknown && targetItemType != 0 && targetItemLv != 0) {
                switch (targetItemKind) {
                case Item.Kind.Weapon: name = Weapon.getDefaultNameByType((Weapon.Type)targetItemType); break;
                case Item.Kind.Armor: name = Armor.getDefaultNameByType((Armor.Type)targetItemType); break;
                case Item.Kind.Potion: name = Potion.getDefaultNameByType((Potion.Type)targetItemType); break;
                }
            }
        } else if (type == Type.OrderMaterials) {
            if (targetMaterialType != ItemMaterial.Type.Unknown) {
                name = ItemMaterial.getNameByType(targetMaterialType);
            }
        }
        return name;
    }

    public string getTargetQuality() {
        string name = null;
        if (type == Type.OrderItems) {
            // For a complete OrderItems target, this looks up the default name of the target item
            // type, the same way getTargetName does. It returns null for every other event type.
            if (targetItemKind != Item.Kind.Unknown && targetItemType != 0 && targetItemLv != 0) {
                switch (targetItemKind) {
                case Item.Kind.Weapon: name = Weapon.getDefaultNameByType((Weapon.Type)targetItemType); break;
                case Item.Kind.Armor: name = Armor.getDefaultNameByType((Armor.Type)targetItemType); break;
                case Item.Kind.Potion: name = Potion.getDefaultNameByType((Potion.Type)targetItemType); break;
                }
            }
        }
        return name;
    }

    #region MyJsonObject Impl
    /// <summary>
    /// Persists the type, monster, end time, rewards and order target fields. targetItemAttrType
    /// and targetURL are not written.
    /// </summary>
    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["type"] = new JsonData((int)type);
        jsonData["characterType"] = new JsonData((int)characterType);
        jsonData["endTime"] = new JsonData(Utils.getTimestamp(endTime));
        jsonData["money"] = new JsonData(money);
        jsonData["gems"] = new JsonData(gems);
        jsonData["targetNumber"] = new JsonData(targetNumber);
        jsonData["targetItemKind"] = new JsonData((int)targetItemKind);
        jsonData["targetItemType"] = new JsonData(targetItemType);
        jsonData["targetItemLv"] = new JsonData(targetItemLv);
        jsonData["targetQuality"] = new JsonData((int)targetQuality);
        jsonData["targetMaterialType"] = new JsonData((int)targetMaterialType);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            type = (Type)jsonObj["type"].AsInt;
            characterType = (Monster.Type)jsonObj["characterType"].AsInt;
            endTime = Utils.parseTimestamp(jsonObj["endTime"].ToString());
            // "reward" is read first. If "money" is also present, it overwrites that value, and if
            // neither is present, money keeps its default.
            if (jsonObj.ContainsKey("reward")) {
                money = jsonObj["reward"].AsInt;
            }
            if (jsonObj.ContainsKey("money")) {
                money = jsonObj["money"].AsInt;
            }
            if (jsonObj.ContainsKey("gems")) {
                gems = jsonObj["gems"].AsInt;
            }
            // The remaining keys are required. A missing one throws, which is logged, and false is
            // returned, with the fields read earlier keeping their new values.
            targetNumber = jsonObj["targetNumber"].AsInt;
            targetItemKind = (Item.Kind)jsonObj["targetItemKind"].AsInt;
            targetItemType = jsonObj["targetItemType"].AsInt;
            targetItemLv = jsonObj["targetItemLv"].AsInt;
            targetQuality = (Item.Quality)jsonObj["targetQuality"].AsInt;
            targetMaterialType = (ItemMaterial.Type)jsonObj["targetMaterialType"].AsInt;
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion //~MyJsonObject
}
