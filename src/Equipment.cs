/*
 * Models one piece of shop equipment: its kind and level, per-kind prototype data loaded from game
 * data, its position, its earnings, and a timer that builds up materials over time. getInstance
 * sets the type and level, then calls _init, which loads the prototype fields through GameManager
 * and assigns a GUID. Prices, sprite names and required levels only mean something after that
 * step. Static predicates answer per-kind questions, such as whether a kind is a rack or can be
 * visited. Instance state round-trips through toJSON and parseJSON. getGeneratedMaterialCount both
 * reads and advances the material timer.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

public class Equipment : MyJsonObject {

    /// <summary>
    /// Each equipment level above 1 adds this much to the required player level in
    /// getRequiredLevel.
    /// </summary>
    public const int LEVEL_GAP = 20;

    public enum Type {
        Unknown = 0,
        WeaponRack,
        ArmorRack,
        PotionRack,
        CheckoutCounter,
        Decomposer, // 分解器
        Repairer, // 修理機
        Enchanter, // 拆卸機
        TrainingStation,
        Upgrader,
        Bookcase,
        Transformer,
        Duplicator, // 複製機
        VendingMachine, // 販賣機
        AdvanceRepairer,    // 附伽修理機
        OperatingTable, // 手術台
        MaterialExchanger, // 材料兌換機
    }
    /// <summary>
    /// Unknown is 0 and the real kinds run from 1 up to MaterialExchanger, so this value is both
    /// the highest kind and the number of real kinds (16). getAllAvailableEquipments relies on this
    /// when it walks the kinds.
    /// </summary>
    public const int TOTAL_TYPE = (int)Type.MaterialExchanger;
    public const int TOTAL_RACK_TYPE = 3;   // WeaponRack, ArmorRack, PotionRack

    public const float CHECKOUT_COUNTER_SELLING_FACTOR_PER_LEVEL = 0.1f;

    /// <summary>
    /// Four hours, in seconds (14400). Each full interval since lastGenerateMaterialTime counts as
    /// one generated material.
    /// </summary>
    public const int GENERATE_MATERIAL_INTERVAL = 60 * 60 * 4;
    public const int MAX_GENERATE_MATERIAL_COUNT = 3;	// 最多囤積三個，變成 12 小時.. (如果超過 3 個則取 12 小時, 之後都會變成 3 個.. 要抽完才會回復 0)

    public const int TRAINING_SUCCESS_CHANCE = 50;
    public const float TRAINING_EXP_MIN_PRECENT = 0.03f;   // 3%
    public const float TRAINING_EXP_MAX_PRECENT = 0.10f;   // 10%

    public const int MATERIAL_EXCHANGER_REQ_COUNT = 3;   // 素材兌換器轉換素材所需的目標素材數量

    public string guid;
    public Type type;
    /// <summary>
    /// Starts at 1 and is used as an exponent and as a multiplier offset (level - 1) in pricing,
    /// the checkout factor and the required level.
    /// </summary>
    public int level = 1;
    public int income;
    public int visitCount;

    public string filename;
    public int maxLevel;
    public int priceBase;
    public int priceFactor = 10;    // =10^(level-1)
    public int priority;
    public int occupyRow;
    public int occupyCol;
    /// <summary>
    /// Stays 99 until loadPrototypeData overwrites it with the "req_level" value.
    /// </summary>
    public int reqLevel = 99;
    public TargetType targetType;

    public float x;
    public float y;

    public bool bStashed = false;

    public ItemMaterial.Type chosenMaterialType;
    public List<string> blacklistMonsterGuids = new List<string>();

    /// <summary>
    /// Start of the material accrual window. getGeneratedMaterialCount pushes it forward by the
    /// time it has consumed, or moves it to now when the count is capped or the system time is
    /// flagged as wrong.
    /// </summary>
    public DateTime lastGenerateMaterialTime = Utils.getNowDate();

    public Equipment() {
    }

    /// <summary>
    /// Fields must be set before _init, because init reads type to choose which prototype data to
    /// load.
    /// </summary>
    public static Equipment getInstance(Type aType, int aLevel = 1) {
        Equipment newEquipment = new Equipment();
        newEquipment.type = aType;
        newEquipment.level = aLevel;
        newEquipment._init();
        return newEquipment;
    }

    public override string ToString() {
        return "[Equipment: " + type + "] filename: " + filename + ", level: " + level + ", priority: " + priority
            + ", visitCount: " + visitCount + ", income: " + income + ", bStashed: " + bStashed
            + ", (x, y) = (" + x + ", " + y + "), guid: " + guid;
    }

    public string generateGUID() {
        if (guid == null) {
            // The "N" format yields 32 hex digits with no hyphens. An existing guid is never
            // replaced, so parsed or already initialised objects keep their identity.
            guid = System.Guid.NewGuid().ToString("N");
        }
        return guid;
    }

    //call by child class. 
    //and that child instance has no "type" member variable yet
    //so that I need to assign "aType" and call the setter re-run the init() again
    protected virtual void _init() {
        init();
        generateGUID();
    }

    public virtual void init() {
        // The prototype JSON is looked up per kind, so every instance of a type shares filename,
        // price base, footprint and base required level. The bool returned by loadPrototypeData is
        // not checked here.
        JsonData jsonObj = Singleton<GameManager>.Instance.getEquipmentBasicData(type);
        loadPrototypeData(jsonObj);
    }

    public virtual void reset() {
        // Clears the chosen material and restarts the accrual window at now, which discards any
        // material built up so far.
        chosenMaterialType = ItemMaterial.Type.Unknown;
        lastGenerateMaterialTime = Utils.getNowDate();
    }

    public virtual Equipment copy() {
        // The copy goes through getInstance, so it reloads prototype data and gets a new GUID.
        // Only type, level and position carry over; income, visit count, stash flag, target type
        // and blacklist start fresh.
        var equipment = Equipment.getInstance(type, level);
        equipment.x = x;
        equipment.y = y;
        return equipment;
    }

    public bool isRack() {
        return isRack(type);
    }

    public static bool isRack(Type aType) {
        // VendingMachine counts as a rack here as well as the three item racks.
        return aType == Type.WeaponRack || aType == Type.ArmorRack || aType == Type.PotionRack || aType == Type.VendingMachine;
    }

    public string getSpriteName() {
        // Combines the prototype filename with the level; for example, filename "counter" at level
        // 2 gives "counter_2". Transformer then gets the "_static" suffix.
        string spriteName = filename + "_" + level;
        if (type == Type.Transformer) {
            spriteName += "_static";
        }
        return spriteName;
    }

    public string getPrefabName() {
        return filename;
    }

    public Sprite getSprite() {
        string spriteName = getSpriteName();
        return Utils.getSpriteFromSheet(spriteName, "store_atlas");
    }

    public string getName() {
        return getNameByTypeAndLevel(type, level);
    }

    public static string getNameByTypeAndLevel(Type aType, int aLevel) {
        string displayName = null;

        string itemName = string.Empty;
        switch (aType) {
        // Rack names share one per-level key, which is filled with the localized item category
        // name.
        case Type.WeaponRack: itemName = Utils.getString("S_WEAPON"); displayName = Utils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, itemName); break;
        case Type.ArmorRack: itemName = Utils.getString("S_ARMOR"); displayName = Utils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, itemName); break;
        case Type.PotionRack: itemName = Utils.getString("S_POTION"); displayName = Utils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, itemName); break;
        case Type.CheckoutCounter: displayName = Utils.getString("S_EQ_CHECKOUT_COUNTER_NAME_LEVEL_" + aLevel); break;
        case Type.Decomposer: case Type.Repairer: case Type.Enchanter: case Type.Upgrader: case Type.Bookcase: case Type.Transformer: case Type.Duplicator: {
                // The key is built from the upper-cased enum name; for example, Decomposer gives
                // "S_EQ_DECOMPOSER_NAME". Kinds with no case, such as Unknown, return null.
                string key = "S_EQ_" + aType.ToString().ToUpper() + "_NAME";
                displayName = Utils.getString(key);
            }
            break;
        case Type.TrainingStation: displayName = Utils.getString("S_EQ_TRANING_STATION_NAME"); break;
        case Type.VendingMachine: displayName = Utils.getString("S_EQ_VENDING_MACHINE_NAME"); break;
        case Type.AdvanceRepairer:  displayName = Utils.getString("S_EQ_ADVANCE_REPAIRER_NAME"); break;
        case Type.OperatingTable:  displayName = Utils.getString("S_EQ_OPERATING_TABLE_NAME"); break;
        case Type.MaterialExchanger:  displayName = Utils.getString("S_EQ_MATERIAL_EXCHANGER_NAME"); break;
        }
        return displayName;
    }

    public virtual string getDesc() {
        string desc = null;
        switch (type) {
        // Racks and the vending machine have no description and return null, as does Unknown.
        case Type.WeaponRack: case Type.ArmorRack: case Type.PotionRack: case Type.VendingMachine: {
            }
            break;
        case Type.CheckoutCounter: {
                float rate = getCheckoutCounterSellingFactor();
                // The factor is shown as a whole percentage; level 3 gives 1.2, shown as "120".
                desc = Utils.getString("S_EQ_CHECKOUT_COUNTER_DESC", (rate * 100).ToString("F0"));
            }
            break;
        case Type.Decomposer: case Type.Repairer: case Type.Enchanter: case Type.Upgrader: case Type.Transformer: case Type.Duplicator: {
                string key = "S_EQ_" + type.ToString().ToUpper() + "_DESC";
                desc = Utils.getString(key);
            }
            break;
        case Type.TrainingStation: {
                int minPercent = 3;
                int maxPercent = 10;
                // Passes the success chance and the 3 to 10 percent experience range as format
                // arguments.
                desc = Utils.getString("S_EQ_TRANING_STATION_DESC", Equipment.TRAINING_SUCCESS_CHANCE, minPercent, maxPercent);
            }
            break;
        case Type.Bookcase: desc = Utils.getString("S_EQ_BOOKCASE_DESC", Equipment.TRAINING_SUCCESS_CHANCE); break;
        case Type.AdvanceRepairer: desc = Utils.getString("S_EQ_ADVANCE_REPAIRER_DESC"); break;
        case Type.OperatingTable: desc = Utils.getString("S_EQ_OPERATING_TABLE_DESC"); break;
        case Type.MaterialExchanger: desc = Utils.getString("S_EQ_MATERIAL_EXCHANGER_DESC", MATERIAL_EXCHANGER_REQ_COUNT); break;
        }
        return desc;
    }

    //獲得檢查台的銷售因子，這應該要看等級進行計算
    //供MoneyGenerate調用來獲得金額的因子
    public float getCheckoutCounterSellingFactor() {
        if (type == Type.CheckoutCounter) {
            // Level 1 gives 1.0, and each level above that adds 0.1; level 3 gives 1.2. Any other
            // kind gets 0.
            return 1f + (level - 1) * CHECKOUT_COUNTER_SELLING_FACTOR_PER_LEVEL;
        }
        return 0f;
    }

    public virtual int getPrice() {
        // Price grows geometrically per level; for example, priceBase 500 with factor 10 at level
        // 3 gives 500 * 10^2 = 50000.
        float factor = Mathf.Pow(priceFactor, level - 1);
        return Mathf.RoundToInt(priceBase * factor);
    }
    public int getSellingPrice() {
        int price = getPrice();
        // Integer division, so the selling price is a quarter of the price rounded down; 50000
        // sells for 12500.
        return price / 4;
    }

    public Vector2 getOccupiedRowCol() {
        // x holds the column count and y holds the row count, so the occupied cell count below is
        // columns times rows.
        return new Vector2(occupyCol, occupyRow);
    }

    public int getOccupiedCount() {
        var rowCol = getOccupiedRowCol();
        return (int)(rowCol.x * rowCol.y);
    }

    public void resetGenerateMaterialTime(int seconds) {
        // A non-negative value moves the window start forward by exactly that many seconds, which
        // keeps any leftover partial interval.
        if (seconds >= 0) {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateMaterialTime = lastGenerateMaterialTime.Add(ts);
        } else {
            // 設為負數代表清空已生成的素材
            lastGenerateMaterialTime = Utils.getNowDate();
        }
    }

    public int getElapsedSecondsFromLastGenerateMaterialTime() {
        return Utils.getElapsedSeconds(lastGenerateMaterialTime);
    }

    public int getGeneratedMaterialCount() {
        // When the game reports a system time error, the accrual window restarts at now and
        // nothing is granted.
        if (GameData.instance.isSystemTimeError()) {
            resetGenerateMaterialTime(-1);
            return 0;
        }

        int generatedCount = 0;
        int elapsedSeconds = getElapsedSecondsFromLastGenerateMaterialTime();
        // Whole intervals only; for example, 30000 elapsed seconds gives 2 materials with 1200
        // seconds left over.
        generatedCount = elapsedSeconds / GENERATE_MATERIAL_INTERVAL;
        // More than 3 intervals (over 16 hours) is capped at 3. The window then restarts at now,
        // so the leftover time is dropped. Exactly 3 still takes the advance path below.
        if (generatedCount > MAX_GENERATE_MATERIAL_COUNT) {
            generatedCount = MAX_GENERATE_MATERIAL_COUNT;
            resetGenerateMaterialTime(-1);
        } else {
            int wasteSeconds = generatedCount * GENERATE_MATERIAL_INTERVAL;
            // Advancing by the consumed intervals means each call hands out materials only once;
            // an immediate second call returns 0 while the partial interval keeps running.
            resetGenerateMaterialTime(wasteSeconds);
        }
        return generatedCount;
    }

    public int getRequiredLevel() {
        // For example, a base reqLevel of 5 at equipment level 3 needs player level 5 + 2 * 20 =
        // 45.
        return reqLevel + (level - 1) * LEVEL_GAP;
    }

    public static List<Equipment> getAllAvailableEquipments() {
        List<Equipment> list = new List<Equipment>();
        // Walks the kinds from WeaponRack upward, one per value up to TOTAL_TYPE. Each instance
        // comes from getInstance, so every entry loads its prototype data.
        for (int i = 0; i < TOTAL_TYPE; i++) {
            var type = Type.WeaponRack + i;
            int level = 1;

            int count = 1;
            // The three item racks and the checkout counter are listed at levels 1, 2 and 3. Every
            // other kind appears only at level 1.
            if (type == Type.WeaponRack || type == Type.ArmorRack || type == Type.PotionRack || type == Type.CheckoutCounter) {
                count = 3;
            }
            for (int j = 0; j < count; j++) {
                level = j + 1;
                var equipment = Equipment.getInstance(type, level);
                list.Add(equipment);
            }
        }
        return list;
    }

    public static int getUnviewedTypeCount() {
        int unviewedTypeCount = 0;
        // Builds the full catalog on each call and counts every (type, level) entry the player's
        // level unlocks that has not been marked as viewed.
        List<Equipment> equipments = Equipment.getAllAvailableEquipments();
        foreach (Equipment equipment in equipments) {
            int level = GameData.instance.playerData.level;
            int reqLevel = equipment.getRequiredLevel();
            if (level >= reqLevel && !GameData.instance.isEquipmentTypeViewed(equipment.type, equipment.level)) {
                unviewedTypeCount++;
            }
        }
        return unviewedTypeCount;
    }

    public bool isAbleToBeWaited() {
        return isAbleToBeWaited(type);
    }
    public static bool isAbleToBeWaited(Type aType) {
        return aType == Equipment.Type.CheckoutCounter || aType == Equipment.Type.Enchanter || aType == Equipment.Type.Repairer
            || aType == Equipment.Type.Upgrader || aType == Equipment.Type.AdvanceRepairer;
    }

    public bool isAbleToBeOccupied() {
        return isAbleToBeOccupied(type);
    }
    public static bool isAbleToBeOccupied(Type aType) {
        return aType == Equipment.Type.Enchanter || aType == Equipment.Type.Repairer || aType == Equipment.Type.Upgrader || aType == Equipment.Type.TrainingStation
            || aType == Equipment.Type.Bookcase || aType == Equipment.Type.AdvanceRepairer;
    }

    public bool isAbleToBeOperated() {
        return isAbleToBeOperated(type);
    }
    public static bool isAbleToBeOperated(Equipment.Type aType) {
        return aType == Equipment.Type.TrainingStation || aType == Equipment.Type.Bookcase;
    }

    public bool isAbleToBeVisited() {
        return isAbleToBeVisited(type);
    }
    public static bool isAbleToBeVisited(Equipment.Type aType) {
        // Covers every kind except Unknown, Decomposer, Transformer, Duplicator, OperatingTable
        // and MaterialExchanger.
        return aType == Equipment.Type.WeaponRack || aType == Equipment.Type.ArmorRack || aType == Equipment.Type.PotionRack || aType == Equipment.Type.CheckoutCounter || aType == Equipment.Type.Repairer || aType == Equipment.Type.Enchanter
            || aType == Equipment.Type.TrainingStation || aType == Equipment.Type.Upgrader || aType == Equipment.Type.Bookcase
            || aType == Equipment.Type.VendingMachine || aType == Equipment.Type.AdvanceRepairer;
    }

    public bool isReqFullVersion() {
        return isReqFullVersion(type);
    }
    public static bool isReqFullVersion(Type aType) {
        return aType == Equipment.Type.OperatingTable;
    }

    public static int getMaxLevelByType(Equipment.Type type) {
        JsonData jsonObj = Singleton<GameManager>.Instance.getEquipmentBasicData(type);
        // Returns 0 when no basic data exists for the kind.
        return jsonObj != null ? jsonObj["max_level"].AsInt : 0;
    }

    public bool isContainBlacklist(Monster m) {
        return blacklistMonsterGuids.Contains(m.guid);
    }
    public void addBlacklist(Monster m) {
        // Duplicates are not checked, so the same guid can be added twice; Remove below drops only
        // one occurrence.
        blacklistMonsterGuids.Add(m.guid);
    }
    public void removeBlacklist(Monster m) {
        blacklistMonsterGuids.Remove(m.guid);
    }
    public void setBlacklist(List<Monster> monsterList) {
        // A null or empty list leaves the current blacklist as it is, so this method cannot be
        // used to empty it.
        if (monsterList != null && monsterList.Count > 0) {
            blacklistMonsterGuids.Clear();
            foreach (var m in monsterList) {
                blacklistMonsterGuids.Add(m.guid);
            }
        }
    }

    public enum TargetType {
        All,
        Vip,
        Normal,
    }

    #region 讀取csv檔的內容
    /// <summary>
    /// Reads the per-kind prototype values in order. A missing key throws; the exception is logged
    /// and false is returned, and fields read before the failing key keep their new values.
    /// </summary>
    public bool loadPrototypeData(JsonData jsonobj) {
        try {
            filename = jsonobj["filename"].AsString;
            maxLevel = jsonobj["max_level"].AsInt;
            priceBase = jsonobj["price_base"].AsInt;
            priceFactor = jsonobj["price_factor"].AsInt;
            priority = jsonobj["priority"].AsInt;
            occupyRow = jsonobj["occupy_row"].AsInt;
            occupyCol = jsonobj["occupy_col"].AsInt;
            reqLevel = jsonobj["req_level"].AsInt;
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion //~讀取json檔的內容
    #region MyJsonObject Impl
    /// <summary>
    /// Writes instance state only; prototype fields such as filename and priceBase are left out.
    /// Enums are stored as ints and the material timer as a timestamp.
    /// </summary>
    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["guid"] = new JsonData(guid);
        jsonData["type"] = new JsonData((int)type);
        jsonData["level"] = new JsonData(level);
        jsonData["income"] = new JsonData(income);
        jsonData["visitCount"] = new JsonData(visitCount);
        jsonData["x"] = new JsonData(x);
        jsonData["y"] = new JsonData(y);
        jsonData["bStashed"] = new JsonData(bStashed);
        jsonData["chosenMaterialType"] = new JsonData((int)chosenMaterialType);
        jsonData["lastGenerateMaterialTime"] = new JsonData(Utils.getTimestamp(lastGenerateMaterialTime));
        jsonData["targetType"] = new JsonData((int)targetType);
        jsonData["blacklistMonsterGuids"] = List2JsonArray(blacklistMonsterGuids);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            guid = jsonObj["guid"].AsString;
            type = (Type)jsonObj["type"].AsInt;
            level = jsonObj["level"].AsInt;
            income = jsonObj["income"].AsInt;
            visitCount = jsonObj["visitCount"].AsInt;
            x = jsonObj["x"].AsFloat;
            y = jsonObj["y"].AsFloat;
            bStashed = jsonObj["bStashed"].AsBool;
            chosenMaterialType = (ItemMaterial.Type)jsonObj["chosenMaterialType"].AsInt;
            lastGenerateMaterialTime = Utils.parseTimestamp(jsonObj["lastGenerateMaterialTime"].ToString());
            targetType = (TargetType)jsonObj["targetType"].AsInt;
            // The blacklist key is optional; when it is absent, the current list is kept.
            if (jsonObj.ContainsKey("blacklistMonsterGuids")) {
                blacklistMonsterGuids = Equipment.JsonArray2StringList(jsonObj["blacklistMonsterGuids"]);
            }
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion
}
