/*
 * Holds the whole state of one game in a single static GameData instance and moves it between
 * memory and encrypted JSON save files. reset builds a new game from fixed starting values; save
 * serializes the instance with toJSON, encrypts the text and keeps only the newest few files; load
 * decrypts the newest file and rebuilds a fresh instance through parseJSON, init and verify. The
 * DateTime anchors drive timed refills: each update or check method turns elapsed seconds into
 * whole intervals and either advances its anchor by exactly those intervals or resets it to now.
 * Many counters also copy their totals into achievementDic, and most getters return the live
 * collections, so callers that change them change the saved state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Cryptography;
using LitJson;
using UnityEngine;

/// <summary>
/// Derives from MyJsonObject, whose helpers (List2JsonArray, Dic2JsonObject, JsonArray2List,
/// JsonArray2IntList, JsonObject2Dic and the log methods) do the per-collection conversion used by
/// toJSON and parseJSON below.
/// </summary>
public class GameData : MyJsonObject
{
    /// <summary>
    /// Upper bound on save files kept in the SavedGames directory; deleteOldFiles removes the
    /// oldest by creation time until at most this many remain.
    /// </summary>
    private const int MAX_FILES = 3;
    
    /// <summary>
    /// The one game state that the static save, getJsonString and other callers work on. reset and
    /// parseJsonData replace it with a new object, and load sets it to null when a file fails to
    /// parse.
    /// </summary>
    public static GameData instance;
    
    public Monster playerData;
    
    public string applicationVersion;
    
    public bool bFullVersion;
    
    public ItemMaker weaponMaker;

    public ItemMaker armorMaker;

    public ItemMaker potionMaker;
    /// <summary>
    /// Lower bounds stored per maker and saved with the game; reset puts all three back to 1.
    /// </summary>
    public int weaponMakerDisplayLevelMin = 1;
    public int armorMakerDisplayLevelMin = 1;
    public int potionMakerDisplayLevelMin = 1;

    /// <summary>
    /// Set together with remainPromotionMonsterWaves by startPromotion; isInPromotion only looks at
    /// whether this value is still above zero.
    /// </summary>
    public int remainPromotionTime;

    public int remainPromotionMonsterWaves;

    /// <summary>
    /// Each timestamp below starts at construction time, is set again to now by reset, and is
    /// overwritten by parseJSON when the save holds it. The update and check methods measure
    /// elapsed seconds from these anchors.
    /// </summary>
    public DateTime lastGenerateGarbageTime = Utils.getNowDate();

    public DateTime lastGenerateMaterialProductTime = Utils.getNowDate();

    public DateTime lastGenerateRewardVideoTime = Utils.getNowDate();

    public DateTime lastGenerateQuestTime = Utils.getNowDate();

    public DateTime lastRefreshTavernTime = Utils.getNowDate();

    public DateTime lastLoginTime = Utils.getNowDate();

    public DateTime lastDailyRewardCheckedDate = Utils.getNowDate();

    public DateTime lastGenerateEventTime = Utils.getNowDate();

    public DateTime lastGenerateSpecialEventTime = Utils.getNowDate();

    public DateTime lastGenerateStaminaTime = Utils.getNowDate();

    /// <summary>
    /// Kept in range by its accessors: increaseGem clamps at Const.MAX_GEM and decreaseGem refuses
    /// any spend larger than the balance, so it does not go negative through them.
    /// </summary>
    private int gem;

    private int skillPoints;

    public int unlockedLandIndex;

    /// <summary>
    /// Map centre kept as two floats so each serializes as a plain number; getMapCenter and
    /// setMapCenter convert to and from a Vector2.
    /// </summary>
    private float mapCenterX = -15;

    private float mapCenterY = 15;

    /// <summary>
    /// Remaining reward videos, refilled by updateRewardVideos up to Const.MAX_REWARD_VIDEOS.
    /// </summary>
    public int remainRewardVideo = 10;

    public float playElapsedTime;

    public bool bNewGame;

    public int tutorialState;

    public int serialLoginDays;
    
    private GameEvent eventData;

    public int selectedTeamIndex = 1;

    /// <summary>
    /// Clamped at 100 by increaseStamina; decreaseStamina only spends when the full amount is
    /// available.
    /// </summary>
    public int stamina = 100;
    
    /// <summary>
    /// Compared by absolute value against Const.SYSTEM_TIME_ERROR_BUFFER in isSystemTimeError,
    /// which decides whether checkStamina may reset its anchor.
    /// </summary>
    public int systemTimeAdjustment;

    private List<Quest> quests;

    private List<Review> reviews;

    private List<Equipment> equipments;

    private List<Garbage> garbages;

    private List<Item> stashItems;

    private List<Item> lostItems;

    /// <summary>
    /// Plain amounts; removeLostGold removes the first entry equal to the given amount, so
    /// duplicate amounts are taken one at a time.
    /// </summary>
    private List<int> lostGolds;

    /// <summary>
    /// Material types kept as their int values; getLostMaterials converts them back into a new list
    /// of enum values.
    /// </summary>
    private List<int> lostMaterials;

    private List<MaterialProduct> materialProducts;

    /// <summary>
    /// Unlocked land indices; addUnlockedLandIndex keeps them positive and free of duplicates.
    /// </summary>
    private List<int> unlockedLandIndexs;

    private List<Monster> tavernMonsters;

    private List<Monster> customers;

    private List<Monster> deadCustomers;

    /// <summary>
    /// Each entry encodes an equipment type and level as type * 1000 + level, built the same way by
    /// setEquipmentTypeAsViewed and isEquipmentTypeViewed.
    /// </summary>
    private List<int> viewedEquipments;

    public List<string> matchedArenaUidList = new List<string>();

    /// <summary>
    /// A shuffled permutation of the monster type numbers 1 to 30; land index n maps to the element
    /// at position n - 1.
    /// </summary>
    private List<int> landAssociatedMonsterTypes;

    /// <summary>
    /// Settings by string key; getSettingVal returns -1 for a missing key.
    /// </summary>
    private Dictionary<string, int> settingDic = new Dictionary<string, int>();

    private Dictionary<PlayerSkill.Type, int> skillDic;

    private Dictionary<BossItem.Type, int> toolDic;

    private Dictionary<ItemMaterial.Type, int> materials;

    private Dictionary<Monster.Type, int> unlockedCreatureTypes;

    private Dictionary<ItemAttr.Type, int> unlockedItemAttrTypes = new Dictionary<ItemAttr.Type, int>();

    /// <summary>
    /// Learned prototypes keyed by the sprite filename built from type and level; the stored value
    /// is always 1 and only the presence of the key matters.
    /// </summary>
    private Dictionary<string, int> learnedWeaponPrototypes;

    private Dictionary<string, int> learnedArmorPrototypes;

    private Dictionary<string, int> learnedPotionPrototypes;

    /// <summary>
    /// Achievement progress by key. Many counter methods overwrite their entry with a running total
    /// instead of adding to it.
    /// </summary>
    private Dictionary<string, int> achievementDic;

    /// <summary>
    /// Per-key counts raised by increaseAchievementCondition and passed to Achievement.setCondition
    /// in getAchievementList.
    /// </summary>
    private Dictionary<string, int> achievementCondDic;

    /// <summary>
    /// Land index to the materials revealed there; addLandRevealedMaterial keeps each list free of
    /// duplicates.
    /// </summary>
    private Dictionary<int, List<ItemMaterial.Type>> landRevealedMaterials;

    /// <summary>
    /// Tip display counts by key, capped by the max passed to increaseTipCount.
    /// </summary>
    private Dictionary<string, int> tipCountDic;

    /// <summary>
    /// Claim flags for login-streak days, keyed by the day number as a string with 1 for claimed
    /// and 0 otherwise.
    /// </summary>
    private Dictionary<string, int> dailyRewardClaimedDic = new Dictionary<string, int>();

    /// <summary>
    /// Team index to the comma-joined ids of its members, written by setTeamData and split again by
    /// getTeamData.
    /// </summary>
    private Dictionary<int, string> teamDic = new Dictionary<int, string>();

    private Dictionary<int, bool> storyDic = new Dictionary<int, bool>();

    private Dictionary<Monster.Type, bool> killBossDic = new Dictionary<Monster.Type, bool>();

    /// <summary>
    /// Keys are built as kind_type_level, for example Weapon_3_2, and values stop rising at 3.
    /// </summary>
    private Dictionary<string, int> prototypeFamiliarDic = new Dictionary<string, int>();

    private Dictionary<string, int> reedemCodeDic = new Dictionary<string, int>();

    /// <summary>
    /// Saved colours as hex strings converted by Utils.Color2Hex and Utils.Hex2Color.
    /// </summary>
    private Dictionary<int, string> savedColorDic = new Dictionary<int, string>();

    /// <summary>
    /// The picked fields hold what was collected but not yet banked. init clears all of them, and
    /// decreasePickedResource keeps only a fraction of the money, gems and materials and drops
    /// items and recipes.
    /// </summary>
    private int pickedMoney;

    private int pickedGems;

    private Dictionary<ItemMaterial.Type, int> pickedMaterials;

    private List<Item> pickedItems;

    private List<Recipe> pickedRecipes;

    /// <summary>
    /// The total counters are saved with the game; most increase methods also copy the new total
    /// into achievementDic under a fixed key.
    /// </summary>
    private int totalSoldWeapons;

    private int totalSoldArmors;

    private int totalSoldPotions;

    private int totalInvitedCustomers;

    private int totalRecommendItems;

    private int totalCatchedThieves;

    private int totalEarnedMoney;

    private int totalMadeWeapons;

    private int totalMadeArmors;

    private int totalMadePotions;

    private int totalMadeEpicItems;

    private int totalEnchantCount;

    private int totalRepairCount;

    private int totalUpgradeCount;

    private int totalAdventures;

    private int totalCollectedGarbages;

    private int totalCollectedGoldCoins;

    private int totalCollectedItems;

    private int totalCuttedTrees;

    private int totalDugRocks;

    private int totalCollectedHerbs;

    private int totalKilledEnemies;

    private int totalInvitedTavernMonsters;

    /// <summary>
    /// Only rises: setMaxVillageWave ignores any wave that is not higher than the stored one.
    /// </summary>
    private int maxVillageWave;

    /// <summary>
    /// Replaces the instance with a brand-new game: deletes the user data directory, builds a level
    /// 1 player with zero money and experience, restores every timer and counter to its starting
    /// value, seeds market products, tools, prototypes, unlocks and the tavern, then marks the game
    /// as new so the next save runs the purchase-restore step.
    /// </summary>
    public static void reset()
    {
        Utils.log("reset game data...");

        // At this point every collection is still null; init copes because each of its steps
        // checks for null, so only the picked values are cleared.
        instance = new GameData();
        instance.init();

        // A failure to delete the user data directory is logged and signalled with the error
        // sound, and the reset goes on with the in-memory data.
        try
        {
            string path = GameData.getUserDataDirPath();
            DirectoryInfo info = new DirectoryInfo(path);
            if (info != null && info.Exists)
            {
                Utils.deleteDir(path);
            }
        }
        catch (Exception e)
        {
            Utils.logError("get exception: " + e);
            SoundManager.playError();
        }

        Monster player = Monster.getInstance(Monster.Type.Player, 1);
        player.money = 0;
        player.exp = 0;
        player.level = 1;
        instance.playerData = player;
        instance.applicationVersion = Application.version;
        instance.bFullVersion = false;

        instance.weaponMaker = ItemMaker.getInstance(ItemMaker.Type.WeaponMaker);
        instance.armorMaker = ItemMaker.getInstance(ItemMaker.Type.ArmorMaker);
        instance.potionMaker = ItemMaker.getInstance(ItemMaker.Type.PotionMaker);
        instance.weaponMakerDisplayLevelMin = 1;
        instance.armorMakerDisplayLevelMin = 1;
        instance.potionMakerDisplayLevelMin = 1;

        // Every timer starts from the moment of reset, so no refill, quest or tavern refresh is
        // due right away.
        instance.lastGenerateGarbageTime = Utils.getNowDate();
        instance.lastGenerateMaterialProductTime = Utils.getNowDate();
        instance.lastGenerateRewardVideoTime = Utils.getNowDate();
        instance.lastGenerateQuestTime = Utils.getNowDate();
        instance.lastRefreshTavernTime = Utils.getNowDate();
        instance.lastLoginTime = Utils.getNowDate();
        instance.lastDailyRewardCheckedDate = Utils.getNowDate();
        instance.lastGenerateEventTime = Utils.getNowDate();
        instance.lastGenerateSpecialEventTime = Utils.getNowDate();
        instance.lastGenerateStaminaTime = Utils.getNowDate();

        instance.gem = 0;
        instance.skillPoints = 0;
        instance.remainPromotionTime = 0;
        instance.remainPromotionMonsterWaves = 0;
        instance.unlockedLandIndex = 0;
        instance.mapCenterX = -15;
        instance.mapCenterY = 15;
        instance.remainRewardVideo = 10;
        instance.playElapsedTime = 0;
        instance.tutorialState = 1;
        instance.serialLoginDays = 0;
        instance.eventData = null;
        instance.selectedTeamIndex = 1;
        instance.stamina = 100;
        instance.systemTimeAdjustment = 0;

        // All collections must exist before the helper calls below, since those calls add to them
        // and read playerData.
        instance.reviews = new List<Review>();
        instance.tavernMonsters = new List<Monster>();
        instance.customers = new List<Monster>();
        instance.deadCustomers = new List<Monster>();
        instance.equipments = new List<Equipment>();
        instance.garbages = new List<Garbage>();
        instance.stashItems = new List<Item>();
        instance.lostItems = new List<Item>();
        instance.lostGolds = new List<int>();
        instance.lostMaterials = new List<int>();
        instance.unlockedLandIndexs = new List<int>();
        instance.quests = new List<Quest>();
        instance.materialProducts = new List<MaterialProduct>();
        instance.viewedEquipments = new List<int>();
        instance.matchedArenaUidList = new List<string>();
        instance.initLandAssociatedMonsterTypes();

        instance.settingDic = new Dictionary<string, int>();
        instance.skillDic = new Dictionary<PlayerSkill.Type, int>();
        instance.toolDic = new Dictionary<BossItem.Type, int>();
        instance.materials = new Dictionary<ItemMaterial.Type, int>();
        instance.unlockedCreatureTypes = new Dictionary<Monster.Type, int>();
        instance.unlockedItemAttrTypes = new Dictionary<ItemAttr.Type, int>();
        instance.learnedWeaponPrototypes = new Dictionary<string, int>();
        instance.learnedArmorPrototypes = new Dictionary<string, int>();
        instance.learnedPotionPrototypes = new Dictionary<string, int>();
        instance.landRevealedMaterials = new Dictionary<int, List<ItemMaterial.Type>>();
        instance.tipCountDic = new Dictionary<string, int>();
        instance.achievementDic = new Dictionary<string, int>();
        instance.achievementCondDic = new Dictionary<string, int>();
        instance.dailyRewardClaimedDic = new Dictionary<string, int>();
        instance.teamDic = new Dictionary<int, string>();
        instance.storyDic = new Dictionary<int, bool>();
        instance.killBossDic = new Dictionary<Monster.Type, bool>();
        instance.prototypeFamiliarDic = new Dictionary<string, int>();
        instance.reedemCodeDic = new Dictionary<string, int>();
        instance.savedColorDic = new Dictionary<int, string>();

        instance.pickedMoney = 0;
        instance.pickedGems = 0;
        instance.pickedMaterials = new Dictionary<ItemMaterial.Type, int>();
        instance.pickedItems = new List<Item>();
        instance.pickedRecipes = new List<Recipe>();

        // generateMaterialProduct reads playerData.level, which is why the player is assigned
        // before this loop.
        for (int i = 0; i < Const.MAX_MARKET_MATERIAL_PRODUCTS; i++) {
            instance.generateMaterialProduct();
        }

        // toolDic is empty here, so each of these tools starts at level 1; a Depository at level 1
        // gives a stash capacity of 10 through getDepositoryCapacity.
        instance.increaseToolLevel(BossItem.Type.Axe);
        instance.increaseToolLevel(BossItem.Type.Pickaxe);
        instance.increaseToolLevel(BossItem.Type.Glove);
        instance.increaseToolLevel(BossItem.Type.Depository);

        instance.setEquipmentTypeAsViewed(Equipment.Type.WeaponRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.ArmorRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.PotionRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.CheckoutCounter, 1);
        
        // Leaves Orc as the only unlocked creature type and the four Extra attributes (Con, Str,
        // Dex, Int) as the only unlocked item attributes.
        instance.clearUnlockedCreatureTypes();  
        instance.clearUnlockedItemAttrTypes();
        // Learns level 1 of the weapon types whose enum values run from 1 to 8; the armor loop
        // below does the same.
        for (int i = 0; i < 8; i++) {
            Weapon.Type type = (Weapon.Type)(1 + i);
            instance.learnWeaponPrototype(type, 1);
        }
        for (int i = 0; i < 8; i++) {
            Armor.Type type = (Armor.Type)(1 + i);
            instance.learnArmorPrototype(type, 1);
        }
        instance.learnPotionPrototype(Potion.Type.Red, 1);
        instance.learnPotionPrototype(Potion.Type.Blue, 1);

        instance.addUnlockedLandIndex(1);

        instance.generateTavernMonsters();

        // Runs after the starting prototypes are learned so that the weapon_master, armor_master
        // and potion_master entries count them.
        instance.checkPrototypeAchievements();

        // Second init now that playerData, tavern monsters and the other collections exist.
        instance.init();

        // Read by save, which restores purchases once for a new game and then clears this flag.
        instance.bNewGame = true;
    }

    /// <summary>
    /// Calls verify on every customer and on every shop item, racked or stashed and including
    /// vanished ones, whose Item.getType is non-zero; items of type 0 are not verified.
    /// </summary>
    private void verify()
    {
        foreach (var customer in customers) {
            customer.verify();
        }

        List<Item> allShopItems = getAllShopItems(false);
        List<Item> exceptPotionItems = new List<Item>();
        foreach (var itm in allShopItems) {
            int type = Item.getType(itm);
            if (type == 0) {
                exceptPotionItems.Add(itm);
            } else {
                itm.verify();
            }
        }
    }

    /// <summary>
    /// Runs init on the player, tavern monsters, customers (with true) and equipment, then clears
    /// the picked resources. Every step checks for null so it can run on a half-built object.
    /// Because it ends with clearPickedResource, picked values read from a save are dropped when
    /// parseJsonData calls this.
    /// </summary>
    public void init()
    {
        if (playerData != null) {
            playerData.init();
        }
        if (tavernMonsters != null) {
            foreach (Monster m in tavernMonsters) {
                m.init();
            }
        }
        if (customers != null) {
            foreach (Monster m in customers) {
                m.init(true);
            }
        }
        if (equipments != null) {
            foreach (Equipment eq in equipments) {
                eq.init();
            }
        }

        clearPickedResource();
    }

    /// <summary>
    /// Starts or restarts a promotion, overwriting any time and waves left from an earlier one.
    /// </summary>
    public void startPromotion()
    {
        remainPromotionTime = Const.PROMOTION_TIME;
        remainPromotionMonsterWaves = Const.PROMOTION_MONSTER_WAVES;
    }

    /// <summary>
    /// Adds one random market offer. The base material comes from a random number modulo 4, then a
    /// tier offset is added to the enum value, so consecutive tiers must follow each base in the
    /// enum. The branch is chosen by ItemMaterial.isSpecial and isHerb on that base.
    /// </summary>
    public void generateMaterialProduct()
    {
        int level = playerData.level;
        // Player level divided by 10 sets the centre of the tier window, for example level 37
        // gives a centre of 3.
        int cap = level / 10;
        
        ItemMaterial.Type material = ItemMaterial.Type.Unknown;
        int rate = Utils.randomInt(100);
        switch (rate % 4) {
            case 0:
                material = ItemMaterial.Type.Wood_1;
                break;
            case 1:
                material = ItemMaterial.Type.Ore_1;
                break;
            case 2:
                material = ItemMaterial.Type.Herb_1;
                break;
            case 3:
                material = ItemMaterial.Type.CrystalRed;
                break;
        }

        int amount = 0;
        if (ItemMaterial.isSpecial(material)) {
            // Special materials ignore the player level: the offset comes from
            // Utils.randomInt(28), and the amount is a random value from 2 to 5 doubled, so it is
            // always even.
            int offset = Utils.randomInt(28);
            material = material + offset;
            amount = Utils.randomIntWithin(2, 5) * 2;
        } else if (ItemMaterial.isHerb(material)) {
            // For herbs the window is centre ± 2, clamped to 0 to 11. Level 37 gives offsets 1 to
            // 5, level 5 gives -2 to 2 clamped to 0 to 2, and level 120 gives 10 to 14 clamped to
            // 10 to 11.
            int minValue = cap - 2;
            int maxValue = cap + 2;
            if (minValue < 0) {
                minValue = 0;
            }
            if (maxValue > 11) {
                maxValue = 11;
            }
            int offset = Utils.randomIntWithin(minValue, maxValue);
            material = material + offset;
            amount = Utils.randomIntWithin(70, 150);
        } else {
            // Other bases use the same centre ± 2 window clamped to 0 to 9, with an amount from 50
            // to 100.
            int minValue = cap - 2;
            int maxValue = cap + 2;
            if (minValue < 0) {
                minValue = 0;
            }
            if (maxValue > 9) {
                maxValue = 9;
            }
            int offset = Utils.randomIntWithin(minValue, maxValue);
            material = material + offset;
            amount = Utils.randomIntWithin(50, 100);
        }
        MaterialProduct mp = MaterialProduct.getInstance(material, amount);
        materialProducts.Add(mp);
    }

    /// <summary>
    /// Replaces the whole market list once the refresh interval has passed. The anchor is set to
    /// now rather than advanced, so a long absence yields one refresh, not several.
    /// </summary>
    public void updateMaterialProducts()
    {
        int seconds = getElapsedSecondsFromLastGenerateMaterialProductTime();
        if (seconds > Const.REFRESH_MATERIAL_PRODUCT_INTERVAL) { // two hours
            resetGenerateMaterialProductTime(-1);
            materialProducts.Clear();
            for (int i = 0; i < Const.MAX_MARKET_MATERIAL_PRODUCTS; i++) {
                generateMaterialProduct();
            }
        }
    }

    public void clearMaterialProducts()
    {
        materialProducts.Clear();
    }

    public void removeMaterialProduct(MaterialProduct p)
    {
        materialProducts.Remove(p);
    }

    /// <summary>
    /// Adds reward videos for each whole interval since the anchor. For example, with an interval
    /// of 600 seconds, 1500 seconds elapsed and 8 remaining out of a maximum of 10, amount is 2,
    /// the anchor moves forward 1200 seconds so the other 300 still count, and remaining becomes
    /// 10.
    /// </summary>
    public void updateRewardVideos()
    {
        int seconds = getElapsedSecondsFromLastGenerateRewardVideoTime();
        int amount = seconds / Const.GENERATE_REWARD_VIDEO_INTERVAL;
        // Elapsed time can be negative when the clock is earlier than the anchor; the anchor is
        // then set to now and nothing is added.
        if (amount < 0) {
            Utils.logWarning("the reward video count is less than zero. lastGenerateRewardVideoTime: " + Utils.getTimestamp(lastGenerateRewardVideoTime));
            resetGenerateRewardVideoTime(-1);
            return;
        }

        int val = Const.GENERATE_REWARD_VIDEO_INTERVAL * amount;
        resetGenerateRewardVideoTime(val);

        // Limits the grant to the free room below the maximum; if the count were already above the
        // maximum, this room is negative and the addition brings it back down to the maximum.
        int max = Const.MAX_REWARD_VIDEOS - remainRewardVideo;
        if (amount > max) {
            amount = max;
        }
        remainRewardVideo += amount;
        // At the maximum the anchor moves to now, so time spent full does not build up a grant for
        // later.
        if (remainRewardVideo >= Const.MAX_REWARD_VIDEOS) {
            resetGenerateRewardVideoTime(-1);
        }
    }

    /// <summary>
    /// Returns how many new quests are due without creating them. For example, with an interval of
    /// 900 seconds, 2000 seconds elapsed and 3 free quest slots, it returns 2 and advances the
    /// anchor by 1800 seconds. The caller adds the quests itself.
    /// </summary>
    public int getNewQuestCount()
    {
        int seconds = getElapsedSecondsFromLastGenerateQuestTime();
        int amount = seconds / Const.GENERATE_QUEST_INTERVAL;
        int val = Const.GENERATE_QUEST_INTERVAL * amount;
        resetGenerateQuestTime(val);

        int max = Const.MAX_QUESTS - quests.Count;
        if (amount > max) {
            amount = max;
        }
        // With the quest list already full, amount is clamped to zero or less and the anchor is
        // reset to now, so no quests build up while the list is full.
        if (quests.Count >= Const.MAX_QUESTS) {
            resetGenerateQuestTime(-1);
        }
        return amount;
    }

    public Vector2 getMapCenter()
    {
        return new Vector2(mapCenterX, mapCenterY);
    }

    public void setMapCenter(Vector2 pos)
    {
        mapCenterX = pos.x;
        mapCenterY = pos.y;
    }

    public List<MaterialProduct> getMaterialProducts()
    {
        return materialProducts;
    }

    public bool isAbleToPutMoreGarbage()
    {
        return garbages.Count < Const.MAX_GARBAGES;
    }

    /// <summary>
    /// Stash capacity follows the Depository tool level.
    /// </summary>
    public int getDepositoryCapacity()
    {
        int level = this.getToolLevel(BossItem.Type.Depository);
        return GameData.getDepositoryCapacity(level);
    }

    public static int getDepositoryCapacity(
        int level
    )
    {
        // Ten slots per level, for example level 3 gives 30; level 0 gives no space.
        return level * 10;
    }

    /// <summary>
    /// True only while the stash holds fewer items than the capacity.
    /// </summary>
    public bool isAbleToPutStashItem()
    {
        int max = this.getDepositoryCapacity();
        int cur = stashItems.Count;
        return max > cur;
    }

    /// <summary>
    /// Adds without a capacity check; isAbleToPutStashItem is the separate test.
    /// </summary>
    public void addStashItem(Item it)
    {
        stashItems.Add(it);
    }

    public void removeStashItem(Item it)
    {
        stashItems.Remove(it);
    }

    public void clearStashItems()
    {
        stashItems.Clear();
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller are saved.
    /// </summary>
    public List<Item> getStashItems()
    {
        return stashItems;
    }

    public void addLostItem(Item it)
    {
        lostItems.Add(it);
    }

    public void clearLostItems()
    {
        lostItems.Clear();
    }

    public void removeLostItem(Item it)
    {
        lostItems.Remove(it);
    }

    public List<Item> getLostItems()
    {
        return lostItems;
    }

    public void addLostGold(int number)
    {
        lostGolds.Add(number);
    }

    public void clearLostGolds()
    {
        lostGolds.Clear();
    }

    public void removeLostGold(int number)
    {
        lostGolds.Remove(number);
    }

    public List<int> getLostGolds()
    {
        return lostGolds;
    }

    public void addLostMaterial(ItemMaterial.Type matType)
    {
        lostMaterials.Add((int)matType);
    }

    public void clearLostMaterials()
    {
        lostMaterials.Clear();
    }

    public void removeLostMaterial(ItemMaterial.Type matTyp)
    {
        lostMaterials.Remove((int)matTyp);
    }

    public List<ItemMaterial.Type> getLostMaterials()
    {
        return lostMaterials.ConvertAll(
            x => (ItemMaterial.Type)x
        );
    }

    /// <summary>
    /// bForce skips the limit, so the list can grow past Const.MAX_GARBAGES; isAbleToPutMoreGarbage
    /// then stays false until enough entries are removed.
    /// </summary>
    public bool addGarbage(Garbage g, bool bForce = false)
    {
        if (isAbleToPutMoreGarbage() || bForce) {
            garbages.Add(g);
            return true;
        }
        Utils.log("garbages number exceeds the maximum: " + 10);
        return false;
    }

    public void removeGarbage(Garbage g)
    {
        garbages.Remove(g);
    }

    public List<Garbage> getGarbages()
    {
        return garbages;
    }

    public void clearGarbages()
    {
        garbages.Clear();
    }

    /// <summary>
    /// The reset methods share one rule: a non-negative value advances the anchor by that many
    /// seconds, keeping any remainder counted, while a negative value moves the anchor to now. For
    /// example, an anchor at 10:00 with 1200 seconds becomes 10:20, whatever the present time.
    /// </summary>
    public void resetGenerateGarbageTime(int seconds)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateGarbageTime = lastGenerateGarbageTime.Add(ts);
        }else{
            lastGenerateGarbageTime = Utils.getNowDate();
        }
    }

    /// <summary>
    /// Same rule as resetGenerateGarbageTime, applied to the market refresh anchor.
    /// </summary>
    public void resetGenerateMaterialProductTime(int seconds)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateMaterialProductTime = lastGenerateMaterialProductTime.Add(ts);
        }else{
            lastGenerateMaterialProductTime = Utils.getNowDate();
        }
    }

    /// <summary>
    /// Same rule, applied to the reward video anchor.
    /// </summary>
    private void resetGenerateRewardVideoTime(int seconds)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateRewardVideoTime = lastGenerateRewardVideoTime.Add(ts);
        }else{
            lastGenerateRewardVideoTime = Utils.getNowDate();
        }
    }

    /// <summary>
    /// Same rule, applied to the quest anchor.
    /// </summary>
    private void resetGenerateQuestTime(int seconds)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateQuestTime = lastGenerateQuestTime.Add(ts);
        }else{
            lastGenerateQuestTime = Utils.getNowDate();
        }
    }
    
    /// <summary>
    /// Same rule, applied to the tavern refresh anchor.
    /// </summary>
    public void resetRefreshTavernTime(int seconds)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastRefreshTavernTime = lastRefreshTavernTime.Add(ts);
        }else{
            lastRefreshTavernTime = Utils.getNowDate();
        }
    }

    private void resetLastLoginTime()
    {
        lastLoginTime = Utils.getNowDate();
    }

    /// <summary>
    /// Same rule for the event anchor; with no argument it moves to now.
    /// </summary>
    private void resetLastGenerateEventTime(int seconds=-1)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateEventTime = lastGenerateEventTime.Add(ts);
        }else{
            lastGenerateEventTime = Utils.getNowDate();
        }
    }

    private void resetLastGenerateSpecialEventTime(int seconds=-1)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateSpecialEventTime = lastGenerateSpecialEventTime.Add(ts);
        }else{
            lastGenerateSpecialEventTime = Utils.getNowDate();
        }
    }

    /// <summary>
    /// Same rule for the stamina anchor; with no argument it moves to now.
    /// </summary>
    private void resetLastGenerateStaminaTime(int seconds=-1)
    {
        if(seconds >= 0){
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            lastGenerateStaminaTime = lastGenerateStaminaTime.Add(ts);
        }else{
            lastGenerateStaminaTime = Utils.getNowDate();
        }
    }

    public void checkLastLoginTime()
    {
        resetLastLoginTime();
    }

    /// <summary>
    /// Turns whole stamina intervals since the anchor into stamina points, one point per interval.
    /// </summary>
    public void checkStamina()
    {
        int elapsedSeconds = getElapsedLastGenerateStaminaTime();
        if (elapsedSeconds > 0) {
            int requiredSeconds = Const.GENERATE_STAMINA_INTERVAL;
            // elapsedIntervals counts whole 180-second intervals.
            int elapsedIntervals = elapsedSeconds / requiredSeconds;
            if (elapsedIntervals > 0) {
                increaseStamina(elapsedIntervals);
                // Each interval adds one point and stamina stops at 100, so after more than 100
                // intervals the remainder no longer matters and the anchor moves to now.
                if (elapsedIntervals > 100) {
                    resetLastGenerateStaminaTime(-1);
                } else {
                    // Otherwise the anchor advances only by the time actually turned into stamina;
                    // for example, 400 seconds at 180 seconds per interval adds 2 points and moves
                    // the anchor 360 seconds, leaving 40 seconds counted.
                    int addonValue = elapsedIntervals * requiredSeconds;
                    resetLastGenerateStaminaTime(addonValue);
                }
            }
        } else if (!isSystemTimeError()) {
            resetLastGenerateStaminaTime(-1);
        }
    }

    /// <summary>
    /// Sets the login streak to the given day count and forgets every claimed day.
    /// </summary>
    public void resetDailyReward(int days=0)
    {
        serialLoginDays = days;
        dailyRewardClaimedDic.Clear();
        lastDailyRewardCheckedDate = Utils.getNowDate();
    }

    /// <summary>
    /// Compares calendar days, not exact times: both dates are formatted and parsed back with
    /// yyyy-MM-dd, so the difference is a whole number of days in seconds. Returns true when some
    /// streak day up to serialLoginDays is still unclaimed.
    /// </summary>
    public bool checkDailyReward()
    {
        bool bReward = false;

        DateTime now = Utils.getNowDate();
        string todayDate = Utils.getTimestampDate(now);
        string lastDate = Utils.getTimestampDate(lastDailyRewardCheckedDate);
        DateTime todayNoHour = Utils.parseTimestamp(todayDate, "yyyy-MM-dd");
        DateTime lastNoHour = Utils.parseTimestamp(lastDate, "yyyy-MM-dd");
        int diff = Utils.getDiffSeconds(lastNoHour, todayNoHour);
        // The next calendar day extends the streak; after day 7 it restarts at day 1 with all
        // claims cleared. For example, a streak of 3 checked on the next day becomes 4.
        if (diff >= 86400 && diff < 172800) {
            lastDailyRewardCheckedDate = Utils.getNowDate();
            serialLoginDays += 1;
            if (serialLoginDays > 7) {
                resetDailyReward(1);
            }
        } else if (diff < 0 || diff >= 172800) {
            resetDailyReward();
        }
        // Only days 1 to 7 are checked, and only those up to the current streak, so a streak of 0
        // always returns false.
        for (int i = 0; i < 7; i++) {
            int day = i + 1;
            bool bClaimed = getDailyRewardClaimed(day);
            if (!bClaimed && day <= serialLoginDays) {
                bReward = true;
                break;
            }
        }
        return bReward;
    }

    public Dictionary<string, int> getDailyRewardClaimedDic()
    {
        return dailyRewardClaimedDic;
    }

    /// <summary>
    /// Drops the stored event once its end time has passed, which the code detects as a positive
    /// elapsed time. When no event is held (or bForceGenerate is set) and the regular interval has
    /// passed, it resets the event anchor and returns a new GameEvent of type Unknown. The new
    /// event is not stored; setEvent does that. Otherwise it returns null.
    /// </summary>
    public GameEvent checkEvent(bool bForceGenerate=false)
    {
        if(eventData != null) {
            int diff = Utils.getElapsedSeconds(eventData.endTime);
            if (diff > 0) {
                log("event has expired!");
                clearEvent();
            }
        }

        if (eventData == null || bForceGenerate) {
            DayOfWeek weekDay = Utils.getNowWeekday();
            int secondsSpecial = getElapsedLastGenerateSpecialEventTime();

            int secondsRegular = getElapsedLastGenerateEventTime();
            if(secondsRegular > Const.GENERATE_EVENT_INTERVAL || bForceGenerate){
                resetLastGenerateEventTime(-1);

                return GameEvent.getInstance(GameEvent.Type.Unknown);
            }
        }
        return null;
    }

    /// <summary>
    /// Resetting the anchor to now makes the next event wait a full interval from the moment of
    /// clearing.
    /// </summary>
    public void clearEvent() {
        eventData = null;
        resetLastGenerateEventTime(-1);
    }

    public GameEvent getEvent() {
        return eventData;
    }

    public void setEvent(GameEvent ev) {
        eventData = ev;
    }

    /// <summary>
    /// These elapsed-time getters all pass one anchor to Utils.getElapsedSeconds, and the update
    /// and check methods above compare the result with their interval constants.
    /// </summary>
    public int getElapsedSecondsFromLastGenerateGarbageTime()
    {
        return Utils.getElapsedSeconds(lastGenerateGarbageTime);
    }

    public int getElapsedSecondsFromLastGenerateMaterialProductTime()
    {
        return Utils.getElapsedSeconds(lastGenerateMaterialProductTime);
    }

    public int getElapsedSecondsFromLastGenerateRewardVideoTime()
    {
        return Utils.getElapsedSeconds(lastGenerateRewardVideoTime);
    }

    public int getElapsedSecondsFromLastGenerateQuestTime()
    {
        return Utils.getElapsedSeconds(lastGenerateQuestTime);
    }

    public int getElapsedSecondsFromLastRefreshTavernTime()
    {
        return Utils.getElapsedSeconds(lastRefreshTavernTime);
    }

    public int getElapsedSecondsFromLastLoginTime()
    {
        return Utils.getElapsedSeconds(lastLoginTime);
    }

    public int getElapsedLastGenerateEventTime()
    {
        return Utils.getElapsedSeconds(lastGenerateEventTime);
    }

    public int getElapsedLastGenerateSpecialEventTime()
    {
        return Utils.getElapsedSeconds(lastGenerateSpecialEventTime);
    }

    public int getElapsedLastGenerateStaminaTime()
    {
        return Utils.getElapsedSeconds(lastGenerateStaminaTime);
    }

    public bool isInPromotion()
    {
        return remainPromotionTime > 0;
    }

    public void increaseSkillPoints()
    {
        skillPoints++;
    }

    /// <summary>
    /// Never goes below zero; a call at zero does nothing.
    /// </summary>
    public void decreaseSkillPoints()
    {
        if (skillPoints > 0) {
            skillPoints--;
        }
    }

    public void setSkillPoints(int val)
    {
        skillPoints = val;
    }

    public int getSkillPoints()
    {
        return skillPoints;
    }

    /// <summary>
    /// Drops everything collected and not yet banked; the collection clears check for null because
    /// init calls this before reset has created them.
    /// </summary>
    public void clearPickedResource()
    {
        pickedMoney = 0;
        pickedGems = 0;
        clearPickedMaterials();
        clearPickedItems();
        clearPickedRecipes();
    }

    /// <summary>
    /// Keeps 40 percent of picked money, gems and materials and loses all picked items and recipes.
    /// For example, 250 money becomes 100.
    /// </summary>
    public void decreasePickedResource()
    {
        float factor = 0.4f;
        setPickedMoneyWithFactor(factor);
        setPickedGemsWithFactor(factor);
        setPickedMaterialsWithFactor(factor);
        clearPickedItems();
        clearPickedRecipes();
    }

    public void increasePickedMoney(int val)
    {
        pickedMoney += val;
    }

    /// <summary>
    /// Applies only to positive amounts and rounds with Mathf.RoundToInt, so small amounts can
    /// round down to zero.
    /// </summary>
    public void setPickedMoneyWithFactor(float factor)
    {
        if (pickedMoney > 0) {
            pickedMoney = Mathf.RoundToInt(pickedMoney * factor);
        }
    }

    public int getPickedMoney()
    {
        return pickedMoney;
    }

    public void increasePickedGems(int val)
    {
        pickedGems += val;
    }

    public void setPickedGemsWithFactor(float factor)
    {
        if (pickedGems > 0) {
            pickedGems = Mathf.RoundToInt(pickedGems * factor);
        }
    }

    public int getPickedGems()
    {
        return pickedGems;
    }

    /// <summary>
    /// Returns -1 when there is no player data.
    /// </summary>
    public int getPlayerLevel()
    {
        if (playerData != null) {
            return playerData.level;
        }
        return -1;
    }

    /// <summary>
    /// Creates the entry at zero on first use, then adds the amount.
    /// </summary>
    public void increasePickedMaterial(ItemMaterial.Type type, int amount)
    {
        if (!pickedMaterials.ContainsKey(type)) {
            pickedMaterials.Add(type, 0);
        }
        pickedMaterials[type] += amount;
    }

    /// <summary>
    /// All or nothing: fails without change when the material is missing or short. An exact spend
    /// leaves the entry in place at zero.
    /// </summary>
    public bool decreasePickedMaterial(ItemMaterial.Type type, int amount)
    {
        if (pickedMaterials.ContainsKey(type) && pickedMaterials[type] >= amount) {
            pickedMaterials[type] -= amount;
            return true;
        }
        return false;
    }

    public Dictionary<ItemMaterial.Type, int> getPickedMaterials()
    {
        return pickedMaterials;
    }

    public void clearPickedMaterials()
    {
        if (pickedMaterials != null) {
            pickedMaterials.Clear();
        }
    }

    /// <summary>
    /// Scales every positive material by the factor; entries that round to zero are removed. For
    /// example, 3 becomes 1 (1.2 rounded) and 1 becomes 0 and is removed at a factor of 0.4.
    /// </summary>
    public void setPickedMaterialsWithFactor(float factor)
    {
        // Keys are copied into a list first so entries can be changed and removed inside the loop
        // without enumerating the live key collection.
        List<ItemMaterial.Type> materialKeys = pickedMaterials.Keys.ToList<ItemMaterial.Type>();
        for (int i = 0; i < materialKeys.Count; i++) {
            ItemMaterial.Type type = materialKeys[i];
            int val = pickedMaterials[type];
            if (val > 0) {
                val = Mathf.RoundToInt(val * factor);
                if (val == 0) {
                    pickedMaterials.Remove(type);
                } else {
                    pickedMaterials[type] = val;
                }
            }
        }
    }

    public void addPickedItem(Item item)
    {
        pickedItems.Add(item);
    }

    public List<Item> getPickedItems()
    {
        return pickedItems;
    }

    public void clearPickedItems()
    {
        if (pickedItems != null) {
            pickedItems.Clear();
        }
    }

    public void increasePickedRecipe(Recipe rp)
    {
        pickedRecipes.Add(rp);
    }

    public List<Recipe> getPickedRecipes()
    {
        return pickedRecipes;
    }

    public void clearPickedRecipes()
    {
        if (pickedRecipes != null) {
            pickedRecipes.Clear();
        }
    }

    /// <summary>
    /// Save files live in SavedGames under Application.persistentDataPath; the UserData directory
    /// beside it is what reset deletes.
    /// </summary>
    public static string getDirPath()
    {
        return Application.persistentDataPath + "/SavedGames";
    }

    public static string getUserDataDirPath()
    {
        return Application.persistentDataPath + "/UserData";
    }

    public static string getFilePath_org()
    {
        string dirPath = GameData.getDirPath();
        return dirPath + "/Data_AutoSave.gd";
    }

    /// <summary>
    /// Each save gets a name stamped to the second, so two saves within the same second target the
    /// same path.
    /// </summary>
    public static string getFilePath()
    {
        string dirPath = GameData.getDirPath();
        return dirPath + "/Data_AutoSave_" + Utils.getNow("yyyyMMddHHmmss") + ".gd";
    }

    /// <summary>
    /// Lists every file in the save directory, whatever its extension, ordered by creation time,
    /// oldest first or newest first. Returns null, not an empty array, when the directory does not
    /// exist.
    /// </summary>
    public static FileInfo[] getFileList(bool bSortingByTimeDesc=false)
    {
        string dirPath = GameData.getDirPath();
        DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
        if (dirInfo != null && dirInfo.Exists) {
            FileInfo[] fileList = dirInfo.GetFiles();
            if (bSortingByTimeDesc) {
                fileList = (from f in fileList orderby f.CreationTime descending select f).ToArray();
            } else {
                fileList = (from f in fileList orderby f.CreationTime select f).ToArray();
            }
            return fileList;
        } else {
            Utils.logWarning("the directory is not existed!");
        }
        
        return null;
    }

    /// <summary>
    /// A missing directory counts as zero files.
    /// </summary>
    public static int getFileCount()
    {
        FileInfo[] fileList = GameData.getFileList();

        return fileList != null ? fileList.Length : 0;
    }

    /// <summary>
    /// First entry of the newest-first list; null when there are no files.
    /// </summary>
    public static FileInfo getLatestFile()
    {
        FileInfo[] fileList = GameData.getFileList(true);
        if (fileList != null && fileList.Length > 0) {
            return fileList[0];
        }
        return null;
    }

    /// <summary>
    /// First entry of the oldest-first list; null when there are no files.
    /// </summary>
    public static FileInfo getOldestFile()
    {
        FileInfo[] fileList = GameData.getFileList();
        if (fileList != null && fileList.Length > 0) {
            return fileList[0];
        }
        return null;
    }

    /// <summary>
    /// Deletes files until at most MAX_FILES remain; with 5 files, 2 are deleted. The list is read
    /// again before each deletion so the oldest remaining file is the one removed. With 3 or fewer
    /// files the count is zero or negative and the loop does not run.
    /// </summary>
    public static void deleteOldFiles()
    {
        int fileCount = GameData.getFileCount();
        int deleteCount = fileCount - GameData.MAX_FILES;
        for (int i = 0; i < deleteCount; i++) {
            FileInfo file = GameData.getOldestFile();
            if (file != null) {
                Utils.deleteFile(file.FullName);
            }
        }
    }

    /// <summary>
    /// Requires a non-null instance.
    /// </summary>
    public static string getJsonString()
    {
        return GameData.instance.toJSON().ToJson();
    }

    /// <summary>
    /// Returns false when the text is not a JSON object or when parsing throws; the exception is
    /// logged.
    /// </summary>
    public static bool parseJsonString(string content)
    {
        try {
            JsonData jsonData = LitJson.JsonMapper.ToObject(content);
            if (jsonData != null && jsonData.IsObject) {
                return parseJsonData(jsonData);
            }
        } catch (Exception e) {
            Utils.logError("get exception: " + e);
        }

        return false;
    }

    /// <summary>
    /// Replaces the instance before parsing, then runs init and verify only when parseJSON reports
    /// success.
    /// </summary>
    public static bool parseJsonData(JsonData jsonobj)
    {
        try {
            GameData.instance = new GameData();
            bool ret = GameData.instance.parseJSON(jsonobj);
            if (ret) {
                GameData.instance.init();
                GameData.instance.verify();
            }
            return ret;
        } catch (Exception e) {
            Utils.logError("get exception: " + e);
        }
        return false;
    }

    /// <summary>
    /// Writes the current instance to disk. It creates the directory when needed, serializes to
    /// JSON, encrypts the text with AES.Encrypt under the same key string that load uses to
    /// decrypt, writes the file and prunes old saves. Returns false only when there is no instance
    /// or an exception is thrown before the write finishes.
    /// </summary>
    public static bool save(string filePath=null)
    {
        bool ret = false;
        try {
            if (GameData.instance != null) {
                string dirPath = GameData.getDirPath();
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                if (dirInfo != null && !dirInfo.Exists) {
                    dirInfo.Create();
                }
                if (filePath == null) {
                    filePath = GameData.getFilePath();
                }
                string content = GameData.getJsonString();
                content = AES.Encrypt(content, "SAVE_DATA_ENCRYPTION_KEY");
                Utils.writeFile(filePath, content);
                // The result is set before pruning and the purchase restore, so an exception in
                // those later steps is logged and the method still returns true.
                ret = true;
                Utils.log("save game data... filePath: " + filePath);

                GameData.deleteOldFiles();

                // Only for a new game: purchases restored through GameManager are listed in an
                // alert (one "- name (amount)" line each), and the flag is cleared so this runs
                // once. The file just written still holds bNewGame as true, since serialization
                // happened above.
                if (instance.bNewGame) {
                    List<IAPTransaction> restoreTransList = GameManager.restorePurchasedTransactions();
                    if (restoreTransList.Count > 0) {
                        string content2 = string.Empty;
                        foreach (IAPTransaction tran in restoreTransList) {
                            content2 += "- " + tran.productName + " (" + tran.amount + ")\n";
                        }
                        string msg = Utils.getString("S_ALERT_RESTORE_TRANSACTIONS", content2);
                        MyScene scene = GameManager.Instance.getCurrScene();
                        scene.hideMask();
                        scene.alert(msg);
                    }
                    instance.bNewGame = false;
                }
            } else {
                Utils.logWarning("there is no instance existed! can't save data...");
            }
        } catch (Exception e) {
            Utils.logWarning("get an exception: " + e);
        }
        return ret;
    }

    /// <summary>
    /// Loads only when there is no instance or bForce is set; otherwise it returns the instance
    /// already in memory. With no path it takes the newest save. If no file is found it starts a
    /// new game through reset. Exceptions are logged and the current instance is returned.
    /// </summary>
    public static GameData load(string filePath=null, bool bForce=false)
    {
        if (GameData.instance == null || bForce) {
            try {
                if (filePath == null) {
                    FileInfo file = GameData.getLatestFile();
                    if (file != null) {
                        filePath = file.FullName;
                    }
                }
                Utils.log("load game data... filePath: " + filePath);
                if (File.Exists(filePath)) {
                    long size = Utils.getFileSize(filePath);
                    size /= 1024;
                    string content = Utils.readFile(filePath);
                    // Decrypts with the same key string save uses to encrypt, so the two calls
                    // must stay in step.
                    content = AES.Decrypt(content, "SAVE_DATA_ENCRYPTION_KEY");
                    // A failed parse leaves no game in memory (load returns null) instead
                    // of the partly filled object set by parseJsonData.
                    if (!GameData.parseJsonString(content)) {
                        GameData.instance = null;
                    }
                } else {
                    Utils.logWarning("cannot find the game data file!");
                    GameData.reset();
                }
            } catch (Exception e) {
                Utils.logWarning("get an exception: " + e);
            }
        }
        return GameData.instance;
    }

    /// <summary>
    /// Deletes every save file and then the SavedGames directory; the UserData directory is left
    /// alone. Errors are logged, not thrown.
    /// </summary>
    public static void clearSavedData()
    {
        try {
            Utils.log("clear game data...");
            string path = getDirPath();
            DirectoryInfo info = new DirectoryInfo(path);
            if (info != null && info.Exists) {
                FileInfo[] files = info.GetFiles();
                foreach (FileInfo f in files) {
                    f.Delete();
                }
                info.Delete(true);
            } else {
                Utils.logWarning("cannot find the game data file!");
            }
        } catch (Exception e) {
            Utils.logWarning("get an exception: " + e);
        }
    }

    /// <summary>
    /// Regenerates the tavern once the refresh interval has passed, and returns whether it did.
    /// </summary>
    public bool checkLastRefreshTavernTime()
    {
        int secondsElapsed = getElapsedSecondsFromLastRefreshTavernTime();
        int val = Const.REFRESH_TAVERN_INTERVAL - secondsElapsed; // 4 hours
        if (val <= 0) { 
            generateTavernMonsters();
            // More than four hours overdue moves the anchor to now. A smaller overrun advances it
            // by one interval, so the next refresh comes early by the overrun; for example, 600
            // seconds late leaves the next refresh due 600 seconds sooner.
            if (val < - 4 * 3600) {
                resetRefreshTavernTime(-1);
            } else {
                resetRefreshTavernTime(Const.REFRESH_TAVERN_INTERVAL); // 4 hours
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills the tavern with five new monsters, of which at most one gets a bonus. consumedGems
    /// raises the chances linearly.
    /// </summary>
    public void generateTavernMonsters(int consumedGems=1)
    {
        tavernMonsters.Clear();

        bool bGranted = false;
        for (int i = 0; i < 5; i++) {
            Monster m = GameManager.createNewMonsterData(0);
            // Monsters roll one after another until one succeeds. A roll below 20 × consumedGems
            // adds one random growth attribute, and a roll below 5 × consumedGems adds a second.
            // With consumedGems 1, a roll of 3 gives two bonuses, 12 gives one and 50 gives none,
            // so the next monster rolls.
            if (!bGranted) {
                int rate = Utils.randomInt(100);

                int percent = 20 * consumedGems;
                int percent2 = 5 * consumedGems;
                if (rate < percent) {
                    m.increaseRandomGrowAttr();
                    if (rate < percent2) {
                        m.increaseRandomGrowAttr();
                    }
                    bGranted = true;
                }
            }

            // Reapplies each monster's level after any bonus, passing true.
            m.assignLevel(m.level, true);
            tavernMonsters.Add(m);
        }
        // Shuffling keeps the boosted monster from always sitting at the front.
        Utils.shuffle(tavernMonsters);
    }

    public List<Monster> getTavernMonsters()
    {
        return tavernMonsters;
    }

    /// <summary>
    /// The index refers to the current shuffled order of getTavernMonsters.
    /// </summary>
    public void removeTavernMonsterAt(int index)
    {
        tavernMonsters.RemoveAt(index);
    }

    /// <summary>
    /// Restores attributes and condition of every customer and of the player, passing true.
    /// </summary>
    public void resetAllCustomers()
    {
        foreach (Monster m in customers) {
            m.restoreAttributesAndCondition(true);
        }
        playerData.restoreAttributesAndCondition(true);
    }

    /// <summary>
    /// Rejects a monster already in the list or a full list of Const.MAX_CUSTOMERS.
    /// </summary>
    public bool isAbleToAddCustomer(Monster m)
    {
        return !customers.Contains(m) && customers.Count < Const.MAX_CUSTOMERS;
    }

    /// <summary>
    /// Returns the first customer whose guid matches, or null.
    /// </summary>
    public Monster getCustomerById(string guid)
    {
        foreach (Monster m in customers) {
            if (m.guid.CompareTo(guid) == 0) {
                return m;
            }
        }
        return null;
    }

    /// <summary>
    /// Accepts only non-null objects for which isMonster(false) holds. Inserts at the front so the
    /// newest customer comes first, and marks it with bCustomer.
    /// </summary>
    public bool addCustomer(Monster m)
    {
        if (m != null && m.isMonster(false)) {
            if (isAbleToAddCustomer(m)) {
                m.bCustomer = true;
                customers.Insert(0, m);
                return true;
            } else {
                Utils.log("the customer number reaches the maximum!");
            }
        } else {
            Utils.logWarning("the monster object is null or not a monster!");
        }
        return false;
    }

    /// <summary>
    /// On removal, clears bCustomer and deletes the monster's custom image file if it has one.
    /// Returns false with a warning when the monster is invalid or not in the list.
    /// </summary>
    public bool removeCustomer(Monster m)
    {
        if (m != null && m.isMonster(false)) {
            if (customers.Remove(m)) {
                m.bCustomer = false;
                if (m.hasCustImage) {
                    string path = m.getCustImageFilePath();
                    Utils.deleteFile(path);
                }
                return true;
            } else {
                Utils.logWarning("the monster is not in the customer list.");
            }
        } else {
            Utils.logWarning("the monster object is null or not a monster!");
        }
        return false;
    }

    public void clearCustomers()
    {
        customers.Clear();
    }

    /// <summary>
    /// Remove then insert moves the monster to the front. A monster not yet in the list is inserted
    /// anyway, without the checks in addCustomer.
    /// </summary>
    public void moveCustomerIndexToHead(Monster m)
    {
        if (m != null) {
            customers.Remove(m);
            customers.Insert(0, m);
        } else {
            Utils.logWarning("the monster object is null!");
        }
    }

    public List<Monster> getCustomers()
    {
        return customers;
    }

    /// <summary>
    /// Returns a new list of favourites in customer order.
    /// </summary>
    public List<Monster> getFavoriteCustomers()
    {
        List<Monster> list = new List<Monster>();
        foreach (Monster m in customers) {
            if (m.bFavorite) {
                list.Add(m);
            }
        }
        return list;
    }

    public List<Monster> getDeadCustomers()
    {
        return deadCustomers;
    }

    /// <summary>
    /// Newest first and bounded: at Const.MAX_DEAD_CUSTOMERS the last (oldest) entry is dropped
    /// before the insert. Null and duplicates are refused with a warning.
    /// </summary>
    public void addDeadCustomer(Monster m)
    {
        if (m != null && !deadCustomers.Contains(m)) {
            int size = deadCustomers.Count;
            if (size >= Const.MAX_DEAD_CUSTOMERS) {
                deadCustomers.RemoveAt(size - 1);
            }
            deadCustomers.Insert(0, m);
        } else {
            Utils.logWarning("the monster is null or already existed!");
        }
    }

    public void removeDeadCustomer(Monster m)
    {
        if (m != null) {
            deadCustomers.Remove(m);
        } else {
            Utils.logWarning("the monster object is null!");
        }
    }

    public void addEquipment(Equipment eq)
    {
        equipments.Add(eq);
    }

    /// <summary>
    /// Moves an equipment already in the list to the end; one not in the list is ignored.
    /// </summary>
    public void moveEquipmentToTail(Equipment eq)
    {
        if (equipments.Contains(eq)) {
            equipments.Remove(eq);
            equipments.Add(eq);
        }
    }

    public void removeEquipment(Equipment eq)
    {
        equipments.Remove(eq);
    }

    public void clearEquipments()
    {
        equipments.Clear();
    }

    /// <summary>
    /// Unknown returns the live list; any other type returns a new filtered list.
    /// </summary>
    public List<Equipment> getEquipments(Equipment.Type targetType=Equipment.Type.Unknown)
    {
        if (targetType == Equipment.Type.Unknown) {
            return equipments;
        } else {
            List<Equipment> list = new List<Equipment>();
            foreach (var equ in equipments) {
                if (equ.type == targetType) {
                    list.Add(equ);
                }
            }
            return list;
        }
    }
    /// <summary>
    /// New list of equipment with bStashed set.
    /// </summary>
    public List<Equipment> getStashEquipments()
    {
        List<Equipment> list = new List<Equipment>();
        foreach (var equ in equipments) {
            if (equ.bStashed) {
                list.Add(equ);
            }
        }
        return list;
    }
    /// <summary>
    /// New list of equipment not stashed.
    /// </summary>
    public List<Equipment> getPresentedEquipments()
    {
        List<Equipment> list = new List<Equipment>();
        foreach (var equ in equipments) {
            if (!equ.bStashed) {
                list.Add(equ);
            }
        }
        return list;
    }

    /// <summary>
    /// Only equipment for which isRack holds is cast to Rack; Unknown selects all racks.
    /// </summary>
    public List<Rack> getRacks(Equipment.Type targetType=Equipment.Type.Unknown)
    {
        List<Rack> list = new List<Rack>();
        foreach (var equ in equipments) {
            if (equ.isRack()) {
                if (targetType == Equipment.Type.Unknown || (targetType != Equipment.Type.Unknown && equ.type == targetType)) {
                    Rack r = equ as Rack;
                    list.Add(r);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Racks not stashed, and when bCheckAvailable is set, only those with enough capacity.
    /// </summary>
    public List<Rack> getPresentedRacks(Equipment.Type targetType=Equipment.Type.Unknown, bool bCheckAvailable=false)
    {
            List<Rack> list = new List<Rack>();
            var racks = getRacks(targetType);
            foreach (var rack in racks) {
                if (!rack.bStashed) {
                    if (!bCheckAvailable || (bCheckAvailable && rack.isCapacityEnough())) {
                            list.Add(rack);
                    }
                }
            }
            return list;
    }

    /// <summary>
    /// Searches the stash first, then every rack's contents.
    /// </summary>
    public bool isShopItemExisted(Item item)
    {
        bool ret = false;
        if (!ret) {
            ret = stashItems.Contains(item);
        }
        if (!ret) {
            foreach (var equ in equipments) {
                if (equ.isRack()) {
                    Rack rk = (Rack)equ;
                    if (rk.isContainItem(item)) {
                        ret = true;
                        break;
                    }
                }
            }
        }
        return ret;
    }

    public List<Item> getShopWeapons()
    {
        return getShopItems(Item.Kind.Weapon);
    }

    public List<Item> getShopArmors()
    {
        return getShopItems(Item.Kind.Armor);
    }

    public List<Item> getShopPotions()
    {
        return getShopItems(Item.Kind.Potion);
    }

    /// <summary>
    /// Kinds other than Weapon, Armor and Potion leave the type at Unknown, which getRacks treats
    /// as every rack; getAllShopItems relies on this by passing Item.Kind.Unknown.
    /// </summary>
    public List<Item> getShopItems(Item.Kind kind)
    {
        List<Item> list = new List<Item>();
        Equipment.Type type = Equipment.Type.Unknown;
        switch (kind) {
            case Item.Kind.Weapon:
                type = Equipment.Type.WeaponRack;
                break;
            case Item.Kind.Armor:
                type = Equipment.Type.ArmorRack;
                break;
            case Item.Kind.Potion:
                type = Equipment.Type.PotionRack;
                break;
        }
        List<Rack> racks = getRacks(type);
        foreach (Rack r in racks) {
            list.AddRange(r.getItems());
        }

        return list;
    }

    /// <summary>
    /// Collects all rack and stash items, then applies each requested filter in turn: drop vanished
    /// items, keep only items matching refItem in kind, type and level, and drop potions.
    /// </summary>
    public List<Item> getAllShopItems(bool bSkipDisappear, Item refItem=null, bool bSkipPotion=false)
    {
        List<Item> list = new List<Item>();
        List<Item> rackItems = getShopItems(Item.Kind.Unknown);
        List<Item> stashItems = getStashItems();
        list.AddRange(rackItems);
        list.AddRange(stashItems);
        if (bSkipDisappear) {
            List<Item> list2 = new List<Item>();
            foreach (Item it in list) {
                if (!it.bDisappear) {
                    list2.Add(it);
                }
            }
            list = list2;
        }
        if (refItem != null) {
            List<Item> list2 = new List<Item>();
            Item.Kind refKind = refItem.kind;
            int refType = Item.getType(refItem);
            int refLevel = refItem.level;
            foreach (Item it in list) {
                if (it.kind == refKind && it.level == refLevel) {
                    int type = Item.getType(it);
                    if (type == refType) {
                        list2.Add(it);
                    }
                }
            }
            list = list2;
        }
        if (bSkipPotion) {
            List<Item> list2 = new List<Item>();
            foreach (Item it in list) {
                if (it.kind != Item.Kind.Potion) {
                    list2.Add(it);
                }
            }
            list = list2;
        }

        return list;
    }

    /// <summary>
    /// Items on a rack are removed from it and their rack link cleared; any other item is removed
    /// from the stash.
    /// </summary>
    public void removeShopItem(Item item)
    {
        if (item != null) {
            if (item.rack != null) {
                item.rack.removeItem(item);
                item.rack = null;
            } else {
                removeStashItem(item);
            }
        } else {
            logWarning("item is null!");
        }
    }

    public int getGem()
    {
        return gem;
    }

    /// <summary>
    /// Adds and clamps at Const.MAX_GEM.
    /// </summary>
    public void increaseGem(int val)
    {
        gem += val;
        if (gem > Const.MAX_GEM) {
            gem = Const.MAX_GEM;
        }
    }

    /// <summary>
    /// Spends only when the balance covers the amount; returns false with no change otherwise.
    /// </summary>
    public bool decreaseGem(int val)
    {
        if (gem >= val) {
            gem -= val;
            return true;
        }
        return false;
    }

    public void increaseStamina(int val)
    {
        stamina += val;
        if (stamina > 100) {
            stamina = 100;
        }
    }

    public bool decreaseStamina(int val)
    {
        if (stamina >= val) {
            stamina -= val;
            return true;
        }
        return false;
    }

    public List<Review> getReviews()
    {
        return reviews;
    }

    /// <summary>
    /// Each score is cast to int before summing; for scores 4, 5 and 3 the average is 4.0. Returns
    /// 0 when there are no reviews.
    /// </summary>
    public float getAvgReviewScores()
    {
        if (reviews.Count > 0) {
            int count = reviews.Count;
            int sum = 0;
            foreach (Review rev in reviews) {
                sum += (int)rev.score;
            }
            return (float)sum / count;
        }
        return 0;
    }

    /// <summary>
    /// Keeps the newest 30 reviews; inserting at the front pushes the oldest to index 30, which is
    /// removed.
    /// </summary>
    public void addReview(Review r)
    {
        reviews.Insert(0, r);
        int maxCount = 30;
        if (reviews.Count > maxCount) {
            reviews.RemoveAt(maxCount);
        }
    }

    public void clearReviews()
    {
        reviews.Clear();
    }

    /// <summary>
    /// Clearing always leaves Orc unlocked.
    /// </summary>
    public void clearUnlockedCreatureTypes()
    {
        unlockedCreatureTypes.Clear();
        unlockCreatureType(Monster.Type.Orc);
    }

    public List<Monster.Type> getUnlockedCreatureTypes()
    {
        return Utils.getKeyList(unlockedCreatureTypes);
    }

    /// <summary>
    /// Unlocked types for which Monster.isMonsterType holds.
    /// </summary>
    public List<Monster.Type> getUnlockedMonsterTypes()
    {
        List<Monster.Type> list = Utils.getKeyList(unlockedCreatureTypes);
        List<Monster.Type> list2 = new List<Monster.Type>();
        foreach (var type in list) {
            if (Monster.isMonsterType(type)) {
                list2.Add(type);
            }
        }

        return list2;
    }

    /// <summary>
    /// Returns true only when the type was not unlocked before.
    /// </summary>
    public bool unlockCreatureType(Monster.Type mType)
    {
        if (!unlockedCreatureTypes.ContainsKey(mType)) {
            unlockedCreatureTypes.Add(mType, 1);
            return true;
        }
        return false;
    }

    public bool isUnlockedCreatureType(Monster.Type mType)
    {
        return unlockedCreatureTypes.ContainsKey(mType);
    }

    /// <summary>
    /// Clearing leaves the four Extra attributes unlocked.
    /// </summary>
    public void clearUnlockedItemAttrTypes()
    {
        unlockedItemAttrTypes.Clear();
        unlockItemAttrType(ItemAttr.Type.ExtraCon);
        unlockItemAttrType(ItemAttr.Type.ExtraStr);
        unlockItemAttrType(ItemAttr.Type.ExtraDex);
        unlockItemAttrType(ItemAttr.Type.ExtraInt);
    }

    public List<ItemAttr.Type> getUnlockedItemAttrTypes()
    {
        return Utils.getKeyList(unlockedItemAttrTypes);
    }

    public bool unlockItemAttrType(ItemAttr.Type attrType)
    {
        if (!unlockedItemAttrTypes.ContainsKey(attrType)) {
            unlockedItemAttrTypes.Add(attrType, 1);
            return true;
        }
        return false;
    }

    public bool isUnlockedItemAttrType(ItemAttr.Type attrType)
    {
        return unlockedItemAttrTypes.ContainsKey(attrType);
    }

    public Dictionary<string, int> getLearnedWeaponPrototypes()
    {
        return learnedWeaponPrototypes;
    }

    public List<string> getLearnedWeaponPrototypeList()
    {
        return learnedWeaponPrototypes.Keys.ToList<string>();
    }

    /// <summary>
    /// Checks the weapon types whose enum values run from 1 to 8 at the given level and returns
    /// those not learned.
    /// </summary>
    public List<Weapon.Type> getUnlearnedWeaponPrototypeList(int level)
    {
        List<Weapon.Type> list = new List<Weapon.Type>();
        for (int i = 0; i < 8; i++) {
            Weapon.Type wpnType = (Weapon.Type)(1 + i);
            bool val = this.isLearnedWeaponPrototype(wpnType, level);
            if (!val) {
                list.Add(wpnType);
            }
        }
        return list;
    }

    /// <summary>
    /// Learned state is stored under the sprite filename for the type and level, so these checks
    /// and learnWeaponPrototype must build the same name.
    /// </summary>
    public bool isLearnedWeaponPrototype(Weapon.Type type, int level)
    {
        string filename = Weapon.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedWeaponPrototypes.ContainsKey(filename);
    }

    public void learnWeaponPrototype(Weapon.Type type, int level)
    {
        string filename = Weapon.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedWeaponPrototypes.ContainsKey(filename)) {
            learnedWeaponPrototypes.Add(filename, 1);
        }
    }

    public void clearWeaponPrototypes()
    {
        learnedWeaponPrototypes.Clear();
    }


    public Dictionary<string, int> getLearnedArmorPrototypes()
    {
        return learnedArmorPrototypes;
    }

    public List<string> getLearnedArmorPrototypeList()
    {
        return learnedArmorPrototypes.Keys.ToList<string>();
    }

    /// <summary>
    /// Same as the weapon version, for armor types 1 to 8.
    /// </summary>
    public List<Armor.Type> getUnlearnedArmorPrototypeList(int level)
    {
        List<Armor.Type> list = new List<Armor.Type>();
        for (int i = 0; i < 8; i++) {
            Armor.Type armType = (Armor.Type)(1 + i);
            bool val = this.isLearnedArmorPrototype(armType, level);
            if (!val) {
                list.Add(armType);
            }
        }
        return list;
    }

    public bool isLearnedArmorPrototype(Armor.Type type, int level)
    {
        string filename = Armor.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedArmorPrototypes.ContainsKey(filename);
    }

    public void learnArmorPrototype(Armor.Type type, int level)
    {
        string filename = Armor.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedArmorPrototypes.ContainsKey(filename)) {
            learnedArmorPrototypes.Add(filename, 1);
        }
    }

    public void clearArmorPrototypes()
    {
        learnedArmorPrototypes.Clear();
    }

    public void clearSkillData()
    {
        skillDic.Clear();
    }

    /// <summary>
    /// Forgets all skills and gives back one point for every level after the first; for example,
    /// level 12 gives 11 points.
    /// </summary>
    public void resetSkillData()
    {
        int level = playerData.level;
        clearSkillData();
        setSkillPoints(level - 1);
    }

    public Dictionary<PlayerSkill.Type, int> getSkillData()
    {
        return skillDic;
    }

    /// <summary>
    /// Replaces the dictionary itself, so later changes by the caller show up here; null is refused
    /// with a warning.
    /// </summary>
    public void setSkillData(Dictionary<PlayerSkill.Type, int> aDic)
    {
        if (aDic != null) {
            skillDic = aDic;
        } else {
            MyJsonObject.logWarning("the data is null!");
        }
    }

    /// <summary>
    /// An unknown skill counts as level 0.
    /// </summary>
    public int getSkillLevel(PlayerSkill.Type skillType)
    {
        if (skillDic != null && skillDic.ContainsKey(skillType)) {
            return skillDic[skillType];
        }
        return 0;
    }

    public void setSettingVal(string key, int val)
    {
        if (settingDic != null) {
            settingDic[key] = val;
        }
    }

    /// <summary>
    /// A missing key and a stored value of -1 give the same result.
    /// </summary>
    public int getSettingVal(string key)
    {
        if (settingDic != null && settingDic.ContainsKey(key)) {
            return settingDic[key];
        }
        return -1;
    }

    public Dictionary<BossItem.Type, int> getToolData()
    {
        return toolDic;
    }

    /// <summary>
    /// Tools never raised are at level 0.
    /// </summary>
    public int getToolLevel(BossItem.Type type)
    {
        if (toolDic.ContainsKey(type)) {
            return toolDic[type];
        }
        return 0;
    }

    /// <summary>
    /// The first call sets level 1; later calls add 1. Returns the new level.
    /// </summary>
    public int increaseToolLevel(BossItem.Type type)
    {
        if (toolDic.ContainsKey(type)) {
            toolDic[type] += 1;
        } else {
            toolDic[type] = 1;
        }
        return toolDic[type];
    }

    public void setToolLevel(BossItem.Type type, int level)
    {
        toolDic[type] = level;
    }

    public Dictionary<string, int> getLearnedPotionPrototypes()
    {
        return learnedPotionPrototypes;
    }

    public List<string> getLearnedPotionPrototypeList()
    {
        return learnedPotionPrototypes.Keys.ToList<string>();
    }

    public bool isLearnedPotionPrototype(Potion.Type type, int level)
    {
        string filename = Potion.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedPotionPrototypes.ContainsKey(filename);
    }

    /// <summary>
    /// Checks the potion types whose enum values run from 1 to 18.
    /// </summary>
    public List<Potion.Type> getUnlearnedPotionPrototypeList(int level)
    {
        List<Potion.Type> list = new List<Potion.Type>();
        for (int i = 0; i < 18; i++) {
            Potion.Type potType = (Potion.Type)(1 + i);
            bool val = this.isLearnedPotionPrototype(potType, level);
            if (!val) {
                list.Add(potType);
            }
        }
        return list;
    }

    public void learnPotionPrototype(Potion.Type type, int level)
    {
        string filename = Potion.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedPotionPrototypes.ContainsKey(filename)) {
            learnedPotionPrototypes.Add(filename, 1);
        }
    }

    public void clearPotionPrototypes()
    {
        learnedPotionPrototypes.Clear();
    }

    public Dictionary<ItemMaterial.Type, int> getMaterials()
    {
        return materials;
    }

    public void clearMaterials()
    {
        materials.Clear();
    }

    /// <summary>
    /// A material never held counts as 0.
    /// </summary>
    public int getMaterialNumber(ItemMaterial.Type type)
    {
        if (materials.ContainsKey(type)) {
            return materials[type];
        }
        return 0;
    }

    public void increaseMaterial(ItemMaterial.Type type, int amount)
    {
        if (materials.ContainsKey(type)) {
            materials[type] += amount;
        } else {
            materials.Add(type, amount);
        }
    }

    /// <summary>
    /// All or nothing: returns false with no change when the stock is missing or smaller than the
    /// amount.
    /// </summary>
    public bool decreaseMaterial(ItemMaterial.Type type, int amount)
    {
        if (materials.ContainsKey(type)) {
            int num = materials[type];
            if (num >= amount) {
                materials[type] -= amount;
                return true;
            }
        }
        return false;
    }

    public void logMaterials()
    {
        Utils.log("=====================[log materials]======================");
        foreach (var type in materials.Keys) {
            int num = materials[type];
            Utils.log("[" + type + "] = " + num);
        }
    }

    /// <summary>
    /// Builds 1 to 30 in order and shuffles it, so each of the first 30 lands gets a distinct
    /// monster type number.
    /// </summary>
    private void initLandAssociatedMonsterTypes()
    {
        landAssociatedMonsterTypes = new List<int>();
        for (int i = 0; i < 30; i++) {
            int val = 1 + i;
            landAssociatedMonsterTypes.Add(val);
        }
        Utils.shuffle(landAssociatedMonsterTypes);
    }

    /// <summary>
    /// Land indices are 1-based. For example, with the list starting 7, 22, land 2 gives monster
    /// type 22. Indices outside 1 to Count give Unknown.
    /// </summary>
    public Monster.Type getLandAssociatedMonster(int landIndex)
    {
        if (landIndex - 1 < landAssociatedMonsterTypes.Count && landIndex > 0) {
            return (Monster.Type)landAssociatedMonsterTypes[landIndex - 1];
        }
        return Monster.Type.Unknown;
    }

    /// <summary>
    /// Creates the land's list on first use and adds the material once.
    /// </summary>
    public void addLandRevealedMaterial(int landIndex, ItemMaterial.Type matType)
    {
        List<ItemMaterial.Type> list = null;
        if (landRevealedMaterials.ContainsKey(landIndex)) {
            list = landRevealedMaterials[landIndex];
        } else {
            list = new List<ItemMaterial.Type>();
            landRevealedMaterials[landIndex] = list;
            Utils.log("create new material list....");
        }

        if (list != null && !list.Contains(matType)) {
            list.Add(matType);
        }
    }

    /// <summary>
    /// Returns null, not an empty list, for a land with nothing revealed.
    /// </summary>
    public List<ItemMaterial.Type> getRevealedMaterials(int landIndex)
    {
        if (landRevealedMaterials.ContainsKey(landIndex)) {
            return landRevealedMaterials[landIndex];
        }
        return null;
    }

    /// <summary>
    /// Ignores zero, negative and already listed indices.
    /// </summary>
    public void addUnlockedLandIndex(int index)
    {
        if (index > 0 && !unlockedLandIndexs.Contains(index)) {
            unlockedLandIndexs.Add(index);
        }
    }

    public List<int> getUnlockedLandIndexs()
    {
        return unlockedLandIndexs;
    }

    public bool isUnlockedLandIndex(int index)
    {
        return unlockedLandIndexs.Contains(index);
    }

    public void clearUnlockedLandIndex()
    {
        unlockedLandIndexs.Clear();
    }

    /// <summary>
    /// Encodes type and level as one number; for example, type 3 level 2 gives 3002. Codes stay
    /// distinct while the level is below 1000.
    /// </summary>
    public void setEquipmentTypeAsViewed(Equipment.Type type, int level)
    {
        if (!isEquipmentTypeViewed(type, level)) {
            int val = ((int)type) * 1000 + level;
            viewedEquipments.Add(val);
        }
    }

    public bool isEquipmentTypeViewed(Equipment.Type type, int level)
    {
        int val = ((int)type) * 1000 + level;
        return viewedEquipments.Contains(val);
    }

    public List<Quest> getQuests()
    {
        return quests;
    }

    /// <summary>
    /// Refuses quests once Const.MAX_QUESTS is reached.
    /// </summary>
    public bool addQuest(Quest q)
    {
        if (quests.Count < Const.MAX_QUESTS) {
            quests.Add(q);
            return true;
        }
        return false;
    }

    public void removeQuest(Quest q)
    {
        quests.Remove(q);
    }

    public void clearQuests()
    {
        quests.Clear();
    }

    /// <summary>
    /// Overwrites money, experience and gems, each with Utils.randomInt(77777) plus 10000.
    /// </summary>
    public void testing_setRandomValue()
    {
        playerData.money = Utils.randomInt(77777) + 10000;
        playerData.exp = Utils.randomInt(77777) + 10000;
        gem = Utils.randomInt(77777) + 10000;
    }

    /// <summary>
    /// Builds Achievement objects from GameManager's basic data, reading three goals and three
    /// rewards per entry. Each gets its saved condition and value, or 0 for keys never recorded.
    /// Returns null when the basic data is not an array.
    /// </summary>
    public List<Achievement> getAchievementList()
    {
        JsonData dataJson = GameManager.Instance.getAchievementBasicDatas();
        if (dataJson != null && dataJson.IsArray) {
            List<JsonData> dataArray = dataJson.AsArray;
            List<Achievement> list = new List<Achievement>();
            foreach (JsonData elem in dataArray) {
                Achievement ach = new Achievement();
                ach.key = elem["key"].AsString;
                List<JsonData> jsonArr = elem["goal"].AsArray;
                for (int i = 0; i < 3; i++) {
                    ach.goalArray[i] = jsonArr[i].AsInt;
                }
                jsonArr = elem["reward"].AsArray;
                for (int i = 0; i < 3; i++) {
                    ach.rewardArray[i] = jsonArr[i].AsInt;
                }

                if (achievementCondDic.ContainsKey(ach.key)) {
                    int val = achievementCondDic[ach.key];
                    ach.setCondition(val);
                } else {
                    ach.setCondition(0);
                }

                if (achievementDic.ContainsKey(ach.key)) {
                    int val = achievementDic[ach.key];
                    ach.setValue(val);
                } else {
                    ach.setValue(0);
                }

                list.Add(ach);
            }
            return list;
        }
        return null;
    }

    public void clearAchievementConditions()
    {
        achievementCondDic.Clear();
    }

    /// <summary>
    /// Adds to the stored value, starting from 0 for a new key.
    /// </summary>
    public void increaseAchievementValue(string key, int value)
    {
        if (!achievementDic.ContainsKey(key)) {
            achievementDic[key] = 0;
        }
        achievementDic[key] += value;
    }

    public void increaseAchievementCondition(string key)
    {
        if (!achievementCondDic.ContainsKey(key)) {
            achievementCondDic[key] = 0;
        }
        achievementCondDic[key] += 1;
    }

    /// <summary>
    /// The merchant entry is set to the sum of all three sold counters, whichever one changed.
    /// </summary>
    public void increaseTotalSoldItems(Item item)
    {
        if (item != null) {
            switch (item.kind) {
                case Item.Kind.Weapon:
                    totalSoldWeapons += 1;
                    break;
                case Item.Kind.Armor:
                    totalSoldArmors += 1;
                    break;
                case Item.Kind.Potion:
                    totalSoldPotions += 1;
                    break;
            }
            achievementDic["merchant"] = totalSoldWeapons + totalSoldArmors + totalSoldPotions;
        } else {
            logWarning("the item is null!");
        }
    }

    public Dictionary<string, int> getTipCountDic()
    {
        return tipCountDic;
    }

    /// <summary>
    /// Counts up by one but never past max (99 by default); returns the count after the call.
    /// </summary>
    public int increaseTipCount(string key, int max=99)
    {
        if (!tipCountDic.ContainsKey(key)) {
            tipCountDic[key] = 0;
        }
        if (tipCountDic[key] < max) {
            tipCountDic[key] += 1;
        }
        
        return tipCountDic[key];
    }

    /// <summary>
    /// Only updates keys that already exist; an unknown key is logged, not added.
    /// </summary>
    public void setTipCount(string key, int val)
    {
        if (tipCountDic.ContainsKey(key)) {
            tipCountDic[key] = val;
        } else {
            MyJsonObject.logWarning(key + " doesn't exist.");
        }
    }

    public int getTipCount(string key)
    {
        if (tipCountDic.ContainsKey(key)) {
            return tipCountDic[key];
        }
        return 0;
    }

    public void clearTipCount()
    {
        tipCountDic.Clear();
    }

    /// <summary>
    /// Stored as 1 or 0 under the day number as a string.
    /// </summary>
    public void setDailyRewardClaimed(int day, bool bClaimed)
    {
        string key = day.ToString();
        dailyRewardClaimedDic[key] = bClaimed ? 1 : 0;
    }

    public bool getDailyRewardClaimed(int day)
    {
        string key = day.ToString();
        if (dailyRewardClaimedDic.ContainsKey(key)) {
            int val = dailyRewardClaimedDic[key];
            return val == 1 ? true : false;
        }
        return false;
    }

    /// <summary>
    /// Joins the ids with commas; for example, a1 and b2 become "a1,b2". A null list is ignored and
    /// leaves the team unchanged.
    /// </summary>
    public void setTeamData(int index, List<string> monsterIds)
    {
        if (monsterIds == null) {
            return;
        }
        string idStr = string.Empty;
        int i = 0;
        foreach (string id in monsterIds) {
            if (i > 0) {
                idStr += ",";
            }
            idStr += id;
            i++;
        }
        teamDic[index] = idStr;
    }

    /// <summary>
    /// Splits the stored string on commas; an empty stored string splits into a single empty id.
    /// </summary>
    public List<string> getTeamData(int index)
    {
        List<string> list = new List<string>();
        if (teamDic.ContainsKey(index)) {
            string tempStr = teamDic[index];
            if (tempStr != null) {
                string[] idArr = tempStr.Split(',');
                foreach (string id in idArr) {
                    list.Add(id);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Resolves ids through getCustomerById; ids without a matching customer are logged and
    /// skipped.
    /// </summary>
    public List<Monster> getTeamMonsterList(int index)
    {
        List<Monster> list = new List<Monster>();
        List<string> ids = getTeamData(index);
        foreach (string id in ids) {
            Monster m = this.getCustomerById(id);
            if (m != null) {
                list.Add(m);
            } else {
                MyJsonObject.logWarning("cannot get the monster data by id: " + id);
            }
        }
        return list;
    }

    public void clearStoryTrigged()
    {
        storyDic.Clear();
    }

    public bool isStoryTriggered(StoryView.Index index)
    {
        int key = (int)index;
        if (storyDic.ContainsKey(key)) {
            return storyDic[key];
        }
        return false;
    }

    public void setStoryTriggered(StoryView.Index index)
    {
        int key = (int)index;
        storyDic[key] = true;
    }

    public Dictionary<Monster.Type, bool> getKillBossDic()
    {
        return killBossDic;
    }

    public void clearKillBossDic()
    {
        killBossDic.Clear();
    }

    /// <summary>
    /// The final boss is the King type.
    /// </summary>
    public bool isFinalBossKilled()
    {
        return isBossKilled(Monster.Type.King);
    }

    public bool isBossKilled(Monster.Type mType)
    {
        if (killBossDic.ContainsKey(mType)) {
            return killBossDic[mType];
        }
        return false;
    }

    public void setBossKilled(Monster.Type mType)
    {
        killBossDic[mType] = true;
    }

    public void clearPrototypeFamiliarDic()
    {
        prototypeFamiliarDic.Clear();
    }

    /// <summary>
    /// Raises familiarity by one per call up to 3; the first call creates the entry at 1.
    /// </summary>
    public void increasePrototypeFamiliar(Item.Kind kind, int type, int level)
    {
        string key = kind + "_" + type + "_" + level;
        if (prototypeFamiliarDic.ContainsKey(key)) {
            int val = prototypeFamiliarDic[key];
            if (val < 3) {
                prototypeFamiliarDic[key] = val + 1;
            }
        } else {
            prototypeFamiliarDic.Add(key, 1);
        }
    }

    public int getPrototypeFamiliar(Item.Kind kind, int type, int level)
    {
        string key = kind + "_" + type + "_" + level;
        if (prototypeFamiliarDic.ContainsKey(key)) {
            return prototypeFamiliarDic[key];
        }
        return 0;
    }

    public void clearReedemCodeDic()
    {
        reedemCodeDic.Clear();
    }

    public bool isReedemCodeUsed(string code)
    {
        return reedemCodeDic.ContainsKey(code);
    }

    public void setReedemCodeAsUsed(string code)
    {
        if (!reedemCodeDic.ContainsKey(code)) {
            reedemCodeDic.Add(code, 1);
        }
    }

    public int getTotalSoldWeapons()
    {
        return totalSoldWeapons;
    }

    public int getTotalSoldArmors()
    {
        return totalSoldArmors;
    }

    public int getTotalSoldPotions()
    {
        return totalSoldPotions;
    }

    /// <summary>
    /// The counter methods below each raise a total and write it into achievementDic under a fixed
    /// key, replacing whatever value that key held.
    /// </summary>
    public void increaseTotalInvitedCustomers()
    {
        totalInvitedCustomers += 1;
        achievementDic["speecher"] = totalInvitedCustomers;
    }

    public void increaseTotalRecommendItems()
    {
        totalRecommendItems += 1;
        achievementDic["salesman"] = totalRecommendItems;
    }

    public void increaseTotalCatchedThieves()
    {
        totalCatchedThieves += 1;
        achievementDic["thief_catcher"] = totalCatchedThieves;
    }

    /// <summary>
    /// Kept only as a total; it has no achievementDic entry.
    /// </summary>
    public void increaseTotalEarnedMoney(int number)
    {
        totalEarnedMoney += number;
    }

    public int getTotalEarnedMoney()
    {
        return totalEarnedMoney;
    }

    public void increaseTotalMadeWeapons()
    {
        totalMadeWeapons += 1;
        achievementDic["weapon_maker"] = totalMadeWeapons;
    }

    public void increaseTotalMadeArmors()
    {
        totalMadeArmors += 1;
        achievementDic["armor_maker"] = totalMadeArmors;
    }

    public void increaseTotalMadePotions()
    {
        totalMadePotions += 1;
        achievementDic["potion_maker"] = totalMadePotions;
    }

    public void increaseTotalMadeEpicItems()
    {
        totalMadeEpicItems += 1;
        achievementDic["epic_item_maker"] = totalMadeEpicItems;
    }

    public void increaseTotalEnchantCount()
    {
        totalEnchantCount += 1;
        achievementDic["enchanter"] = totalEnchantCount;
    }

    public void increaseTotalRepairCount()
    {
        totalRepairCount += 1;
        achievementDic["repairer"] = totalRepairCount;
    }

    public void increaseTotalUpgradeCount()
    {
        totalUpgradeCount += 1;
        achievementDic["upgrader"] = totalUpgradeCount;
    }

    public void increaseTotalAdventures()
    {
        totalAdventures += 1;
        achievementDic["adventurer"] = totalAdventures;
    }

    public void increaseTotalCollectedGarbages()
    {
        totalCollectedGarbages += 1;
        achievementDic["scavenger"] = totalCollectedGarbages;
    }

    public void increaseTotalCollectedGoldCoins(int value)
    {
        totalCollectedGoldCoins += value;
        achievementDic["gold_collector"] = totalCollectedGoldCoins;
    }

    public void increaseTotalCollectedItems()
    {
        totalCollectedItems += 1;
        achievementDic["item_collector"] = totalCollectedItems;
    }

    public void increaseTotalCuttedTrees()
    {
        totalCuttedTrees += 1;
        achievementDic["woodcutter"] = totalCuttedTrees;
    }

    public void increaseTotalDugRocks()
    {
        totalDugRocks += 1;
        achievementDic["miner"] = totalDugRocks;
    }

    public void increaseTotalCollectedHerbs()
    {
        totalCollectedHerbs += 1;
        achievementDic["gatherer"] = totalCollectedHerbs;
    }
    public void increaseTotalKilledEnemies()
    {
        totalKilledEnemies += 1;
        achievementDic["killer"] = totalKilledEnemies;
    }
    public void increaseTotalInvitedTavernMonsters()
    {
        totalInvitedTavernMonsters += 1;
        achievementDic["headhunter"] = totalInvitedTavernMonsters;
    }
    /// <summary>
    /// Records a new best wave only when it beats the stored one, and copies it to the
    /// village_assaulter entry.
    /// </summary>
    public void setMaxVillageWave(int wave)
    {
        if (wave > maxVillageWave) {
            maxVillageWave = wave;
            achievementDic["village_assaulter"] = maxVillageWave;
        }
    }
    public int getMaxVillageWave()
    {
        return maxVillageWave;
    }

    /// <summary>
    /// True when the stored adjustment exceeds the buffer in either direction.
    /// </summary>
    public bool isSystemTimeError()
    {
        return Mathf.Abs(systemTimeAdjustment) > Const.SYSTEM_TIME_ERROR_BUFFER;
    }

    /// <summary>
    /// Resets every equipment's material timer to now.
    /// </summary>
    public void resetPartialDataByErrorSystemTime()
    {
        List<Equipment> equipments = getEquipments();
        foreach (Equipment equ in equipments) {
            equ.resetGenerateMaterialTime(-1);
        }
    }

    /// <summary>
    /// Recounts learned prototypes from scratch: weapons and armor over types 1 to 8 and levels 1
    /// to 10 (at most 80 each), potions over types 1 to 18 and levels 1 to 5 (at most 90).
    /// </summary>
    public void checkPrototypeAchievements()
    {
        int cnt = 0;
        for (int typeNo = 0; typeNo < 8; typeNo++) {
            for (int level = 0; level < 10; level++) {
                Weapon.Type type = (Weapon.Type)(1 + typeNo);
                int lvl = level + 1;
                if (isLearnedWeaponPrototype(type, lvl)) {
                    cnt += 1;
                }
            }
        }
        achievementDic["weapon_master"] = cnt;

        cnt = 0;
        for (int typeNo = 0; typeNo < 8; typeNo++) {
            for (int level = 0; level < 10; level++) {
                Armor.Type type = (Armor.Type)(1 + typeNo);
                int lvl = level + 1;
                if (isLearnedArmorPrototype(type, lvl)) {
                    cnt += 1;
                }
            }
        }
        achievementDic["armor_master"] = cnt;

        cnt = 0;
        for (int typeNo = 0; typeNo < 18; typeNo++) {
            for (int level = 0; level < 5; level++) {
                Potion.Type type = (Potion.Type)(1 + typeNo);
                int lvl = level + 1;
                if (isLearnedPotionPrototype(type, lvl)) {
                    cnt += 1;
                }
            }
        }
        achievementDic["potion_master"] = cnt;
    }

    /// <summary>
    /// Copies current values into achievementDic. Unlike the counter methods, these are snapshots
    /// and can go down, for example richman when money is spent.
    /// </summary>
    public void checkAchievements()
    {
        if (unlockedLandIndexs != null) {
            achievementDic["explorer"] = unlockedLandIndexs.Count;
        }
        achievementDic["richman"] = playerData.money;
        achievementDic["jeweler"] = gem;

        // The rating entry is only updated after more than 20 reviews, stored as the average times
        // ten, rounded; an average of 4.2 gives 42.
        if (reviews.Count > 20) {
            achievementDic["good_rating"] = Mathf.RoundToInt(getAvgReviewScores() * 10);
        }

        achievementDic["unlock_creature"] = unlockedCreatureTypes.Count;
        // Counts distinct material keys, including entries that have dropped to zero.
        achievementDic["unlock_material"] = materials.Count;
        achievementDic["headhunter"] = totalInvitedTavernMonsters;
    }

    /// <summary>
    /// True when some achievement has reached its goal but is not yet won.
    /// </summary>
    public bool isHaveReachedAchievement()
    {
        List<Achievement> list = getAchievementList();
        foreach (var elem in list) {
            if (elem.isReachGoal() && !elem.isWon()) {
                return true;
            }
        }
        return false;
    }

    public void unlockAllCreatureTypes()
    {
        List<Monster.Type> list = Monster.getAllCreatureTypes();
        foreach (var elem in list) {
            if (!unlockedCreatureTypes.ContainsKey(elem)) {
                unlockedCreatureTypes.Add(elem, 1);
            }
        }
    }

    public void unlockAllItemAttrTypes()
    {
        List<ItemAttr.Type> list = ItemAttr.getAllTypeList();
        foreach (var elem in list) {
            if (!unlockedItemAttrTypes.ContainsKey(elem)) {
                unlockedItemAttrTypes.Add(elem, 1);
            }
        }
    }

    /// <summary>
    /// Stores the colour as a hex string, replacing any earlier colour at that index.
    /// </summary>
    public void saveColor(int index, Color color)
    {
        string hex = Utils.Color2Hex(color);
        if (savedColorDic.ContainsKey(index)) {
            savedColorDic[index] = hex;
        } else {
            savedColorDic.Add(index, hex);
        }
    }

    /// <summary>
    /// Returns Color.clear for an index never saved.
    /// </summary>
    public Color getSavedColor(int index)
    {
        if (savedColorDic.ContainsKey(index)) {
            string hex = savedColorDic[index];
            return Utils.Hex2Color(hex);
        }
        return Color.clear;
    }

    public void clearSavedColor()
    {
        savedColorDic.Clear();
    }

    /// <summary>
    /// Every key written here must match the name parseJSON reads; a required key missing from a
    /// file makes the whole load fail. playerData, applicationVersion and eventData are written
    /// only when set, while the three makers are written without a null check.
    /// </summary>
    public override JsonData toJSON()
    {
        JsonData jsonObj = new JsonData();
        jsonObj.SetJsonType(JsonType.Object);

        // json property
        if (playerData != null) {
            jsonObj["playerData"] = playerData.toJSON();
        }
        if (applicationVersion != null) {
            jsonObj["applicationVersion"] = new JsonData(applicationVersion);
        }
        jsonObj["bFullVersion"] = new JsonData(bFullVersion);
        jsonObj["weaponMaker"] = weaponMaker.toJSON();
        jsonObj["armorMaker"] = armorMaker.toJSON();
        jsonObj["potionMaker"] = potionMaker.toJSON();
        jsonObj["weaponMakerDisplayLevelMin"] = new JsonData(weaponMakerDisplayLevelMin);
        jsonObj["armorMakerDisplayLevelMin"] = new JsonData(armorMakerDisplayLevelMin);
        jsonObj["potionMakerDisplayLevelMin"] = new JsonData(potionMakerDisplayLevelMin);
        jsonObj["bNewGame"] = new JsonData(bNewGame);
        // Timestamps are stored as text from Utils.getTimestamp and read back by
        // Utils.parseTimestamp.
        jsonObj["lastGenerateGarbageTime"] = new JsonData(Utils.getTimestamp(lastGenerateGarbageTime));
        jsonObj["lastGenerateMaterialProductTime"] = new JsonData(Utils.getTimestamp(lastGenerateMaterialProductTime));
        jsonObj["lastGenerateRewardVideoTime"] = new JsonData(Utils.getTimestamp(lastGenerateRewardVideoTime));
        jsonObj["lastGenerateQuestTime"] = new JsonData(Utils.getTimestamp(lastGenerateQuestTime));
        jsonObj["lastRefreshTavernTime"] = new JsonData(Utils.getTimestamp(lastRefreshTavernTime));
        jsonObj["lastLoginTime"] = new JsonData(Utils.getTimestamp(lastLoginTime));
        jsonObj["lastDailyRewardCheckedDate"] = new JsonData(Utils.getTimestamp(lastDailyRewardCheckedDate));
        jsonObj["lastGenerateEventTime"] = new JsonData(Utils.getTimestamp(lastGenerateEventTime));
        jsonObj["lastGenerateSpecialEventTime"] = new JsonData(Utils.getTimestamp(lastGenerateSpecialEventTime));
        jsonObj["lastGenerateStaminaTime"] = new JsonData(Utils.getTimestamp(lastGenerateStaminaTime));
        jsonObj["remainPromotionTime"] = new JsonData(remainPromotionTime);
        jsonObj["remainPromotionMonsterWaves"] = new JsonData(remainPromotionMonsterWaves);
        jsonObj["gem"] = new JsonData(gem);
        jsonObj["skillPoints"] = new JsonData(skillPoints);
        jsonObj["unlockedLandIndex"] = new JsonData(unlockedLandIndex);
        jsonObj["mapCenterX"] = new JsonData(mapCenterX);
        jsonObj["mapCenterY"] = new JsonData(mapCenterY);
        jsonObj["remainRewardVideo"] = new JsonData(remainRewardVideo);
        jsonObj["playElapsedTime"] = new JsonData(playElapsedTime);
        jsonObj["tutorialState"] = new JsonData(tutorialState);
        jsonObj["serialLoginDays"] = new JsonData(serialLoginDays);
        if (eventData != null) {
            jsonObj["eventData"] = eventData.toJSON();
        }
        jsonObj["selectedTeamIndex"] = new JsonData(selectedTeamIndex);
        jsonObj["stamina"] = new JsonData(stamina);
        jsonObj["systemTimeAdjustment"] = new JsonData(systemTimeAdjustment);

        // list
        jsonObj["quests"] = List2JsonArray<Quest>(quests);
        jsonObj["reviews"] = List2JsonArray<Review>(reviews);
        jsonObj["equipments"] = List2JsonArray<Equipment>(equipments);
        jsonObj["garbages"] = List2JsonArray<Garbage>(garbages);
        jsonObj["stashItems"] = List2JsonArray<Item>(stashItems);
        jsonObj["lostItems"] = List2JsonArray<Item>(lostItems);
        jsonObj["lostGolds"] = List2JsonArray<int>(lostGolds);
        jsonObj["lostMaterials"] = List2JsonArray<int>(lostMaterials);
        jsonObj["materialProducts"] = List2JsonArray<MaterialProduct>(materialProducts);
        jsonObj["unlockedLandIndexs"] = List2JsonArray<int>(unlockedLandIndexs);
        jsonObj["tavernMonsters"] = List2JsonArray<Monster>(tavernMonsters);
        jsonObj["customers"] = List2JsonArray<Monster>(customers);
        jsonObj["deadCustomers"] = List2JsonArray<Monster>(deadCustomers);
        jsonObj["viewedEquipments"] = List2JsonArray<int>(viewedEquipments);
        jsonObj["matchedArenaUidList"] = List2JsonArray<string>(matchedArenaUidList);
        jsonObj["landAssociatedMonsterTypes"] = List2JsonArray<int>(landAssociatedMonsterTypes);

        // dictionary
        jsonObj["settingDic"] = Dic2JsonObject<string, int>(settingDic);
        jsonObj["skillDic"] = Dic2JsonObject<PlayerSkill.Type, int>(skillDic);
        jsonObj["toolDic"] = Dic2JsonObject<BossItem.Type, int>(toolDic);
        jsonObj["materials"] = Dic2JsonObject<ItemMaterial.Type, int>(materials);
        jsonObj["unlockedCreatureTypes"] = Dic2JsonObject<Monster.Type, int>(unlockedCreatureTypes);
        jsonObj["unlockedItemAttrTypes"] = Dic2JsonObject<ItemAttr.Type, int>(unlockedItemAttrTypes);
        jsonObj["learnedWeaponPrototypes"] = Dic2JsonObject<string, int>(learnedWeaponPrototypes);
        jsonObj["learnedArmorPrototypes"] = Dic2JsonObject<string, int>(learnedArmorPrototypes);
        jsonObj["learnedPotionPrototypes"] = Dic2JsonObject<string, int>(learnedPotionPrototypes);
        jsonObj["achievementDic"] = Dic2JsonObject<string, int>(achievementDic);
        jsonObj["achievementCondDic"] = Dic2JsonObject<string, int>(achievementCondDic);
        jsonObj["tipCountDic"] = Dic2JsonObject<string, int>(tipCountDic);
        jsonObj["dailyRewardClaimedDic"] = Dic2JsonObject<string, int>(dailyRewardClaimedDic);
        jsonObj["teamDic"] = Dic2JsonObject<int, string>(teamDic);
        jsonObj["storyDic"] = Dic2JsonObject<int, bool>(storyDic);
        jsonObj["killBossDic"] = Dic2JsonObject<Monster.Type, bool>(killBossDic);
        jsonObj["prototypeFamiliarDic"] = Dic2JsonObject<string, int>(prototypeFamiliarDic);
        jsonObj["reedemCodeDic"] = Dic2JsonObject<string, int>(reedemCodeDic);
        jsonObj["savedColorDic"] = Dic2JsonObject<int, string>(savedColorDic);

        // dictionary 2
        JsonData materialsJson = new JsonData();
        materialsJson.SetJsonType(JsonType.Object);
        foreach (var k in landRevealedMaterials.Keys) {
            List<ItemMaterial.Type> list = landRevealedMaterials[k];
            JsonData listJson = MyJsonObject.List2JsonArray<ItemMaterial.Type>(list);
            materialsJson[k.ToString()] = listJson;
        }
        jsonObj["landRevealedMaterials"] = materialsJson;

        // picked
        jsonObj["pickedMoney"] = new JsonData(pickedMoney);
        jsonObj["pickedGems"] = new JsonData(pickedGems);
        jsonObj["pickedMaterials"] = MyJsonObject.Dic2JsonObject<ItemMaterial.Type, int>(pickedMaterials);
        jsonObj["pickedItems"] = MyJsonObject.List2JsonArray<Item>(pickedItems);
        jsonObj["pickedRecipes"] = MyJsonObject.List2JsonArray<Recipe>(pickedRecipes);
        
        // achievement
        jsonObj["totalSoldWeapons"] = new JsonData(totalSoldWeapons);
        jsonObj["totalSoldArmors"] = new JsonData(totalSoldArmors);
        jsonObj["totalSoldPotions"] = new JsonData(totalSoldPotions);
        jsonObj["totalInvitedCustomers"] = new JsonData(totalInvitedCustomers);
        jsonObj["totalRecommendItems"] = new JsonData(totalRecommendItems);
        jsonObj["totalCatchedThieves"] = new JsonData(totalCatchedThieves);
        jsonObj["totalEarnedMoney"] = new JsonData(totalEarnedMoney);
        jsonObj["totalMadeWeapons"] = new JsonData(totalMadeWeapons);
        jsonObj["totalMadeArmors"] = new JsonData(totalMadeArmors);
        jsonObj["totalMadePotions"] = new JsonData(totalMadePotions);
        jsonObj["totalMadeEpicItems"] = new JsonData(totalMadeEpicItems);
        jsonObj["totalEnchantCount"] = new JsonData(totalEnchantCount);
        jsonObj["totalRepairCount"] = new JsonData(totalRepairCount);
        jsonObj["totalUpgradeCount"] = new JsonData(totalUpgradeCount);
        jsonObj["totalAdventures"] = new JsonData(totalAdventures);
        jsonObj["totalCollectedGarbages"] = new JsonData(totalCollectedGarbages);
        jsonObj["totalCollectedGoldCoins"] = new JsonData(totalCollectedGoldCoins);
        jsonObj["totalCollectedItems"] = new JsonData(totalCollectedItems);
        jsonObj["totalCuttedTrees"] = new JsonData(totalCuttedTrees);
        jsonObj["totalDugRocks"] = new JsonData(totalDugRocks);
        jsonObj["totalCollectedHerbs"] = new JsonData(totalCollectedHerbs);
        jsonObj["totalKilledEnemies"] = new JsonData(totalKilledEnemies);
        jsonObj["totalInvitedTavernMonsters"] = new JsonData(totalInvitedTavernMonsters);
        jsonObj["maxVillageWave"] = new JsonData(maxVillageWave);

        return jsonObj;
    }

    /// <summary>
    /// Fills this object from a save. Keys read without a ContainsKey check must be present: a
    /// missing one throws, which is caught, logged and returned as false, and fields set before
    /// that point keep their new values. Keys read behind ContainsKey keep their field defaults
    /// when absent.
    /// </summary>
    public override bool parseJSON(JsonData jsonData)
    {
        try {
            IDictionary<string, JsonData> jsonObj = jsonData.AsObject;
            playerData = new Monster();
            playerData.parseJSON(jsonObj["playerData"]);
            if (jsonObj.ContainsKey("applicationVersion")) {
                applicationVersion = jsonObj["applicationVersion"].AsString;
            }
            if (jsonObj.ContainsKey("bFullVersion")) {
                bFullVersion = jsonObj["bFullVersion"].AsBool;
            }
            weaponMaker = new ItemMaker();
            weaponMaker.parseJSON(jsonObj["weaponMaker"]);
            armorMaker = new ItemMaker();
            armorMaker.parseJSON(jsonObj["armorMaker"]);
            potionMaker = new ItemMaker();
            potionMaker.parseJSON(jsonObj["potionMaker"]);
            weaponMakerDisplayLevelMin = jsonObj["weaponMakerDisplayLevelMin"].AsInt;
            armorMakerDisplayLevelMin = jsonObj["armorMakerDisplayLevelMin"].AsInt;
            potionMakerDisplayLevelMin = jsonObj["potionMakerDisplayLevelMin"].AsInt;
            bNewGame = jsonObj["bNewGame"].AsBool;
            lastGenerateGarbageTime = Utils.parseTimestamp(jsonObj["lastGenerateGarbageTime"].ToString());
            lastGenerateMaterialProductTime = Utils.parseTimestamp(jsonObj["lastGenerateMaterialProductTime"].ToString());
            lastGenerateRewardVideoTime = Utils.parseTimestamp(jsonObj["lastGenerateRewardVideoTime"].ToString());
            lastGenerateQuestTime = Utils.parseTimestamp(jsonObj["lastGenerateQuestTime"].ToString());
            lastRefreshTavernTime = Utils.parseTimestamp(jsonObj["lastRefreshTavernTime"].ToString());
            if (jsonObj.ContainsKey("lastLoginTime")) {
                lastLoginTime = Utils.parseTimestamp(jsonObj["lastLoginTime"].ToString());
            }
            if (jsonObj.ContainsKey("lastDailyRewardCheckedDate")) {
                lastDailyRewardCheckedDate = Utils.parseTimestamp(jsonObj["lastDailyRewardCheckedDate"].ToString());
            }
            if (jsonObj.ContainsKey("lastGenerateEventTime")) {
                lastGenerateEventTime = Utils.parseTimestamp(jsonObj["lastGenerateEventTime"].ToString());
            }
            if (jsonObj.ContainsKey("lastGenerateSpecialEventTime")) {
                lastGenerateSpecialEventTime = Utils.parseTimestamp(jsonObj["lastGenerateSpecialEventTime"].ToString());
            }
            if (jsonObj.ContainsKey("lastGenerateStaminaTime")) {
                lastGenerateStaminaTime = Utils.parseTimestamp(jsonObj["lastGenerateStaminaTime"].ToString());
            }
            remainPromotionTime = jsonObj["remainPromotionTime"].AsInt;
            remainPromotionMonsterWaves = jsonObj["remainPromotionMonsterWaves"].AsInt;
            gem = jsonObj["gem"].AsInt;
            skillPoints = jsonObj["skillPoints"].AsInt;
            unlockedLandIndex = jsonObj["unlockedLandIndex"].AsInt;
            mapCenterX = jsonObj["mapCenterX"].AsFloat;
            mapCenterY = jsonObj["mapCenterY"].AsFloat;
            remainRewardVideo = jsonObj["remainRewardVideo"].AsInt;
            if (jsonObj.ContainsKey("playElapsedTime")) {
                playElapsedTime = jsonObj["playElapsedTime"].AsFloat;
            }
            tutorialState = jsonObj["tutorialState"].AsInt;
            if (jsonObj.ContainsKey("serialLoginDays")) {
                serialLoginDays = jsonObj["serialLoginDays"].AsInt;
            }
            if (jsonObj.ContainsKey("eventData")) {
                eventData = new GameEvent();
                eventData.parseJSON(jsonObj["eventData"]);
            }
            if (jsonObj.ContainsKey("selectedTeamIndex")) {
                selectedTeamIndex = jsonObj["selectedTeamIndex"].AsInt;
            }
            if (jsonObj.ContainsKey("stamina")) {
                stamina = jsonObj["stamina"].AsInt;
            }
            if (jsonObj.ContainsKey("systemTimeAdjustment")) {
                systemTimeAdjustment = jsonObj["systemTimeAdjustment"].AsInt;
            }

            quests = JsonArray2List<Quest>(jsonObj["quests"]);
            reviews = JsonArray2List<Review>(jsonObj["reviews"]);
            garbages = JsonArray2List<Garbage>(jsonObj["garbages"]);
            // stashItems may be absent or parse to null; either way it ends as an empty list so
            // later stash calls have a list to work on.
            if (jsonObj.ContainsKey("stashItems")) {
                stashItems = GameManager.Instance.parseItemListJson(jsonObj["stashItems"].AsArray);
            }
            if (stashItems == null) {
                stashItems = new List<Item>();
            }
            lostItems = GameManager.Instance.parseItemListJson(jsonObj["lostItems"].AsArray);
            lostGolds = JsonArray2IntList(jsonObj["lostGolds"]);
            lostMaterials = JsonArray2IntList(jsonObj["lostMaterials"]);
            materialProducts = JsonArray2List<MaterialProduct>(jsonObj["materialProducts"]);
            unlockedLandIndexs = JsonArray2IntList(jsonObj["unlockedLandIndexs"]);
            tavernMonsters = JsonArray2List<Monster>(jsonObj["tavernMonsters"]);
            customers = JsonArray2List<Monster>(jsonObj["customers"]);
            deadCustomers = JsonArray2List<Monster>(jsonObj["deadCustomers"]);
            viewedEquipments = JsonArray2IntList(jsonObj["viewedEquipments"]);
            if (jsonObj.ContainsKey("matchedArenaUidList")) {
                matchedArenaUidList = JsonArray2StringList(jsonObj["matchedArenaUidList"]);
            }
            if (jsonObj.ContainsKey("landAssociatedMonsterTypes")) {
                landAssociatedMonsterTypes = JsonArray2IntList(jsonObj["landAssociatedMonsterTypes"]);
            }

            if (jsonObj.ContainsKey("settingDic")) {
                settingDic = JsonObject2Dic(jsonObj["settingDic"]);
            }
            skillDic = JsonObject2Dic<PlayerSkill.Type, int>(jsonObj["skillDic"]);
            toolDic = JsonObject2Dic<BossItem.Type, int>(jsonObj["toolDic"]);
            materials = JsonObject2Dic<ItemMaterial.Type, int>(jsonObj["materials"]);
            unlockedCreatureTypes = JsonObject2Dic<Monster.Type, int>(jsonObj["unlockedCreatureTypes"]);
            if (jsonObj.ContainsKey("unlockedItemAttrTypes")) {
                unlockedItemAttrTypes = JsonObject2Dic<ItemAttr.Type, int>(jsonObj["unlockedItemAttrTypes"]);
            }
            learnedWeaponPrototypes = JsonObject2Dic(jsonObj["learnedWeaponPrototypes"]);
            learnedArmorPrototypes = JsonObject2Dic(jsonObj["learnedArmorPrototypes"]);
            learnedPotionPrototypes = JsonObject2Dic(jsonObj["learnedPotionPrototypes"]);
            achievementDic = JsonObject2Dic(jsonObj["achievementDic"]);
            achievementCondDic = JsonObject2Dic(jsonObj["achievementCondDic"]);
            tipCountDic = JsonObject2Dic(jsonObj["tipCountDic"]);
            if (jsonObj.ContainsKey("dailyRewardClaimedDic")) {
                dailyRewardClaimedDic = JsonObject2Dic(jsonObj["dailyRewardClaimedDic"]);
            }
            if (jsonObj.ContainsKey("teamDic")) {
                teamDic = JsonObject2Dic<int, string>(jsonObj["teamDic"]);
            }
            if (jsonObj.ContainsKey("storyDic")) {
                storyDic = JsonObject2Dic<int, bool>(jsonObj["storyDic"]);
            }
            if (jsonObj.ContainsKey("killBossDic")) {
                killBossDic = JsonObject2Dic<Monster.Type, bool>(jsonObj["killBossDic"]);
            }
            if (jsonObj.ContainsKey("prototypeFamiliarDic")) {
                prototypeFamiliarDic = JsonObject2Dic(jsonObj["prototypeFamiliarDic"]);
            }
            if (jsonObj.ContainsKey("reedemCodeDic")) {
                reedemCodeDic = JsonObject2Dic(jsonObj["reedemCodeDic"]);
            }
            if (jsonObj.ContainsKey("savedColorDic")) {
                savedColorDic = JsonObject2Dic<int, string>(jsonObj["savedColorDic"]);
            }

            // A save without the land mapping gets a newly shuffled one, so land-to-monster
            // assignments are new for that game.
            if (landAssociatedMonsterTypes == null || landAssociatedMonsterTypes.Count == 0) {
                initLandAssociatedMonsterTypes();
            }

            // The type field decides whether an entry becomes a Rack or a plain Equipment. Entries
            // that are not objects or have no type are skipped.
            equipments = new List<Equipment>();
            if (jsonObj.ContainsKey("equipments")) {
                JsonData jsonEquipments = jsonObj["equipments"];
                if (jsonEquipments.IsArray) {
                    List<JsonData> jsonlist = jsonEquipments.AsArray;
                    foreach (JsonData jsonEquipment in jsonlist) {
                        if (jsonEquipment.IsObject) {
                            IDictionary<string, JsonData> equipmentObj = jsonEquipment.AsObject;
                            if (equipmentObj.ContainsKey("type")) {
                                Equipment.Type type = (Equipment.Type)equipmentObj["type"].AsInt;
                                if (Equipment.isRack(type)) {
                                    Rack rk = new Rack();
                                    rk.parseJSON(jsonEquipment);
                                    equipments.Add(rk);
                                } else {
                                    Equipment equ = new Equipment();
                                    equ.parseJSON(jsonEquipment);
                                    equipments.Add(equ);
                                }
                            }
                        }
                    }
                }
            }

            // dictionary 2
            landRevealedMaterials = new Dictionary<int, List<ItemMaterial.Type>>();
            if (jsonObj.ContainsKey("landRevealedMaterials")) {
                JsonData materialsJson = jsonObj["landRevealedMaterials"];
                if (materialsJson.IsObject) {
                    IDictionary<string, JsonData> materialsObj = materialsJson.AsObject;
                    foreach (string k in materialsObj.Keys) {
                        int key = 0;
                        // Keys that are not integers are skipped.
                        if (int.TryParse(k, out key)) {
                            JsonData listJson = materialsObj[k];
                            List<ItemMaterial.Type> list = MyJsonObject.JsonArray2EnumList<ItemMaterial.Type>(listJson);
                            landRevealedMaterials.Add(key, list);
                        }
                    }
                }
            }

            // picked
            pickedMoney = jsonObj["pickedMoney"].AsInt;
            pickedGems = jsonObj["pickedGems"].AsInt;
            pickedMaterials = MyJsonObject.JsonObject2Dic<ItemMaterial.Type, int>(jsonObj["pickedMaterials"]);
            pickedItems = GameManager.Instance.parseItemListJson(jsonObj["pickedItems"].AsArray);
            pickedRecipes = MyJsonObject.JsonArray2List<Recipe>(jsonObj["pickedRecipes"]);
        
            // achievement
            totalSoldWeapons = jsonObj["totalSoldWeapons"].AsInt;
            totalSoldArmors = jsonObj["totalSoldArmors"].AsInt;
            totalSoldPotions = jsonObj["totalSoldPotions"].AsInt;
            if (jsonObj.ContainsKey("totalInvitedCustomers")) {
                totalInvitedCustomers = jsonObj["totalInvitedCustomers"].AsInt;
            }
            totalRecommendItems = jsonObj["totalRecommendItems"].AsInt;
            totalCatchedThieves = jsonObj["totalCatchedThieves"].AsInt;
            totalEarnedMoney = jsonObj["totalEarnedMoney"].AsInt;
            totalMadeWeapons = jsonObj["totalMadeWeapons"].AsInt;
            totalMadeArmors = jsonObj["totalMadeArmors"].AsInt;
            totalMadePotions = jsonObj["totalMadePotions"].AsInt;
            totalMadeEpicItems = jsonObj["totalMadeEpicItems"].AsInt;
            totalEnchantCount = jsonObj["totalEnchantCount"].AsInt;
            totalRepairCount = jsonObj["totalRepairCount"].AsInt;
            totalUpgradeCount = jsonObj["totalUpgradeCount"].AsInt;
            totalAdventures = jsonObj["totalAdventures"].AsInt;
            totalCollectedGarbages = jsonObj["totalCollectedGarbages"].AsInt;
            totalCollectedGoldCoins = jsonObj["totalCollectedGoldCoins"].AsInt;
            totalCollectedItems = jsonObj["totalCollectedItems"].AsInt;
            totalCuttedTrees = jsonObj["totalCuttedTrees"].AsInt;
            totalDugRocks = jsonObj["totalDugRocks"].AsInt;
            totalCollectedHerbs = jsonObj["totalCollectedHerbs"].AsInt;
            totalKilledEnemies = jsonObj["totalKilledEnemies"].AsInt;
            if (jsonObj.ContainsKey("totalInvitedTavernMonsters")) {
                totalInvitedTavernMonsters = jsonObj["totalInvitedTavernMonsters"].AsInt;
            }
            if (jsonObj.ContainsKey("maxVillageWave")) {
                maxVillageWave = jsonObj["maxVillageWave"].AsInt;
            }

            return true;
        } catch (Exception e) {
            Utils.logError("get exception: " + e);
        }

        return false;
    }
}
