using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

/// <summary>
/// The weapon, armor or potion workshop. Level 0 is not built yet; each upgrade (up to level 5)
/// costs gold and adds a point to the chosen attribute: production speed, epic item chance or
/// extra quality.
/// </summary>
public class ItemMaker : MyJsonObject {

    public const int MAX_LEVEL = 5;
    public const float PRODUCTION_SPEED_PER_POINT = BossItem.PRODUCTION_FACTOR_PER_LEVEL;
    public const int EPIC_ITEM_CHANCE_PER_POINT = 20;      // per mille, 2%
    public const float EXTRA_QUALITY_PER_POINT = 0.05f;

    public enum Type {
        Unknown = 0,
        WeaponMaker,
        ArmorMaker,
        PotionMaker,
    }

    public enum Attribute {
        Unknown = 0,
        ProductionSpeed,
        EpicItemChance,
        ExtraQuality,
    }

    public string guid;
    public Type type;
    public int level = 0;
    public int speedPoints;
    public int epicPoints;
    public int qualityPoints;

    public ItemMaker() {
    }

    public static ItemMaker getInstance(Type aType) {
        ItemMaker maker = new ItemMaker();
        maker.type = aType;
        maker.generateGUID();
        return maker;
    }

    public override string ToString() {
        return "[ItemMaker: " + type + "] level: " + level + ", points: " + speedPoints + "/" + epicPoints + "/" + qualityPoints + ", guid: " + guid;
    }

    public string generateGUID() {
        if (guid == null) {
            guid = System.Guid.NewGuid().ToString("N");
        }
        return guid;
    }

    public bool isAlreadyBuilt() {
        return level > 0;
    }

    public string getName() {
        switch (type) {
        case Type.WeaponMaker: return Utils.getString("S_FORGE_MENU_TITLE");
        case Type.ArmorMaker: return Utils.getString("S_ARMOR_MENU_TITLE");
        case Type.PotionMaker: return Utils.getString("S_ALCHEMY_MENU_TITLE");
        }
        return null;
    }

    public string getSpriteName() {
        // e.g. "weapon_maker_2" for a level-2 weapon maker
        string prefix = null;
        switch (type) {
        case Type.WeaponMaker: prefix = "weapon_maker"; break;
        case Type.ArmorMaker: prefix = "armor_maker"; break;
        case Type.PotionMaker: prefix = "potion_maker"; break;
        }
        return prefix + "_" + level;
    }

    /// <summary>
    /// Building or raising to the next level costs what a boss item of that level does.
    /// </summary>
    public int getUpgradeCost() {
        return BossItem.getBuildCost(level + 1);
    }

    /// <summary>
    /// Charges the player and raises the level; a built maker also gains a point in attr. False
    /// when at the top level or the money is short.
    /// </summary>
    public bool upgrade(Attribute attr) {
        if (level >= MAX_LEVEL) {
            return false;
        }
        int cost = getUpgradeCost();
        if (!GameData.instance.playerData.decreaseMoney(cost)) {
            return false;
        }
        if (level > 0) {
            switch (attr) {
            case Attribute.ProductionSpeed: speedPoints++; break;
            case Attribute.EpicItemChance: epicPoints++; break;
            case Attribute.ExtraQuality: qualityPoints++; break;
            }
        }
        level++;
        return true;
    }

    /// <summary>
    /// Back to level 1 with no points, so they can be chosen again.
    /// </summary>
    public void reset() {
        level = 1;
        speedPoints = 0;
        epicPoints = 0;
        qualityPoints = 0;
    }

    /// <summary>
    /// 1 plus 0.25 per speed point.
    /// </summary>
    public float getProductionSpeed() {
        return 1f + speedPoints * PRODUCTION_SPEED_PER_POINT;
    }

    /// <summary>
    /// Per mille chance that a made item turns epic.
    /// </summary>
    public int getEpicItemChance() {
        return epicPoints * EPIC_ITEM_CHANCE_PER_POINT;
    }

    public float getExtraQualityFactor() {
        return qualityPoints * EXTRA_QUALITY_PER_POINT;
    }

    #region MyJsonObject Impl
    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["guid"] = new JsonData(generateGUID());
        jsonData["type"] = new JsonData((int)type);
        jsonData["level"] = new JsonData(level);
        jsonData["speedPoints"] = new JsonData(speedPoints);
        jsonData["epicPoints"] = new JsonData(epicPoints);
        jsonData["qualityPoints"] = new JsonData(qualityPoints);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            guid = jsonObj["guid"].AsString;
            type = (Type)jsonObj["type"].AsInt;
            level = jsonObj["level"].AsInt;
            speedPoints = jsonObj["speedPoints"].AsInt;
            epicPoints = jsonObj["epicPoints"].AsInt;
            qualityPoints = jsonObj["qualityPoints"].AsInt;
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion
}
