/*
 * Collects the game's fixed settings as compile-time constants and shared enums, grouped by
 * purpose. These include testing switches, sprite-sheet names, player start values, gem and money
 * costs, caps, timer intervals, UI durations, tuning factors, and the Command, CraftingItemType,
 * Direction, ElementalType, Language and Platform enums. Other code reads them as Const.NAME, for
 * example Const.ITEM_SPRITE_SHEET_NAME when loading item sprites.
 */
using UnityEngine;

//==================================================
public class Const : MonoBehaviour
{
    //==================================================
    // testing flags

    public const bool TESTING_MODE = false;
    /// <summary>
    /// These are const bools, so any branch guarded by one is fixed when the code is compiled and
    /// cannot be toggled at run time.
    /// </summary>
    public const bool TESTING_ENABLE_LOG = false;
    public const bool TESTING_CONNECT_API = false;
    public const bool TESTING_DEMO_VERSION = false;
    public const bool TESTING_SKIP_STORY = false;
    public const bool TESTING_SKIP_TUTORIAL = false;
    public const bool TESTING_DISABLE_FOG = false;
    public const bool TESTING_DISABLE_CONSUME_MANA = false;
    public const bool TESTING_DISABLE_GENERATE_MONSTER = false;
    public const bool TESTING_DISABLE_ITEM_REQ_LEVEL = false;
    public const bool TESITNG_SPECIAL_EVENT = false;
    public const bool TESITNG_AUTO_REMOVE_BUGGY_ITEMS = false;
    public const bool TESITNG_SKIP_ENCRYPT = false;
    public const bool TESITNG_PAYMENTWALL = false;
    public const bool TESTING_SKIP_BUILDING_CHECKING = false;
    public const bool TESTING_SKIP_OPERATION_CHECKING = false;
    public const bool TESTING_SKIP_EXIT_AND_PORTAL = false;
    public const bool PLATFORM_TAPTAP = false;
    public const bool SHOW_DOWNLOAD_EVENT = true;

    //==================================================
    // sprites

    public const FilterMode DEFAULT_TEXTURE_FILTER_MODE = FilterMode.Point;
    /// <summary>
    /// Used together with the filter mode for sprite import settings.
    /// </summary>
    public const int DEFAULT_PIXELS_PER_UNITY = 32;
    /// <summary>
    /// These atlas names are the sheet arguments passed to sprite lookups; Utils.getSpriteFromSheet
    /// is called without a sheet name for icons such as gold and gem.
    /// </summary>
    public const string DEFAULT_SPRITE_SHEET_NAME = "main_atlas";
    public const string MONSTER_SPRITE_SHEET_NAME = "monsters_atlas";
    public const string ITEM_SPRITE_SHEET_NAME = "items_atlas";
    public const string ANIMATION_SHEET_NAME = "anim_atlas";
    public const string STORE_SPRITE_SHEET_NAME = "store_atlas";
    public const string UI_SPRITE_SHEET_NAME = "ui_atlas";
    public const string COUNTRY_FLAG_SPRITE_SHEET_NAME = "country_flag_atlas";

    //==================================================
    // urls

    public const string SERVER_SITE_URL = "http://shop.example/goblinxshop";
    public const string SERVER_SITE_URL_TESTING = "http://localhost/goblinxshop";
    public const string FB_PAGE_URL = "http://facebook.com/example-shop-page";
    public const string TWITTER_PAGE_URL = "http://twitter.com/example-shop-page";
    public const string ANDROID_APP_URL = "https://play.google.com/store/apps/details?id=com.example.shop";
    public const string IOS_APP_URL = "https://itunes.apple.com/app/id0000000000";

    //==================================================
    // player

    public const int INIT_PLAYER_MATERIALS = 30;
    public const int INIT_PLAYER_MONEY = 5000;
    public const int INIT_PLAYER_GEM = 30;
    public const float PLAYER_EXP_FACTOR = 1.2f;
    public const int GEM_WORTH = 250;
    public const int VIEW_VIDEO_AD_GEM_REWARD = 3;
    public const string PRIVATE_KEY = "YOUR_PRIVATE_KEY";

    //==================================================
    // costs

    public const int DEAD_CUSTOMER_RESURRECT_GEM_FACTOR = 10;
    public const int PROMOTION_REQ_MONEY_FACTOR = 30;
    public const int REFRESH_TAVERN_REQ_GEM_NUMBER = 1;
    public const int REFRESH_TAVERN_SUPER_REQ_GEM_NUMBER = 5;
    public const int INVITE_MONSTER_REQ_GEM_NUMBER = 5;
    public const int INVITE_STRONGER_MONSTER_REQ_GEM_NUMBER = 30;
    public const int INVITE_SUPER_MONSTER_REQ_GEM_NUMBER = 200;
    public const int RESTORE_STAMINA_REQ_GEM_NUMBER = 10;
    public const int INCR_MAX_DURABILITY_REQ_GEM_NUMBER = 5;
    public const int RESET_PLAYER_SKILL_GEM_NUMBER = 2;
    public const int RESET_ITEM_MAKER_LEVEL_GEM_NUMBER = 15;
    public const int REGISTER_ARENA_PARTY_GEM_NUMBER = 20;

    //==================================================
    // limits

    public const int MAX_VALUE = 99999999;
    public const int MAX_MONEY = 99999999;
    public const int MAX_GEM = 999999;
    /// <summary>
    /// Counts of how many entries each collection may hold.
    /// </summary>
    public const int MAX_CUSTOMERS = 30;
    public const int MAX_GARBAGES = 10;
    public const int MAX_REVIEWS = 30;
    public const int MAX_COMPANIONS = 4;
    public const int MAX_MARKET_MATERIAL_PRODUCTS = 3;
    public const int MAX_REWARD_VIDEOS = 10;
    public const int MAX_DEAD_CUSTOMERS = 20;
    public const int RATE_BASE_VALUE = 1000;
    public const int MAX_QUESTS = 4;
    public const int MAX_BOSS_ITEM_LEVEL = 5;
    public const int MAX_TAVERN_MONSTERS = 5;
    public const int MAX_DAILY_REWARDS = 7;
    public const int MAX_PROTOTYPE_FAMILIARITY = 3;
    public const int MAX_MONSTER_LEVEL_GAP = 5;
    /// <summary>
    /// Together these bound a user id to between 4 and 20 characters.
    /// </summary>
    public const int MIN_USERID_LENGTH = 4;
    public const int MAX_USERID_LENGTH = 20;
    public const int MAX_TIPS = 13;

    //==================================================
    // intervals (seconds)

    public const int SYSTEM_TIME_ERROR_BUFFER = 600;
    public const int SHOW_AD_INTERVAL = 3600;
    public const int PROMOTION_TIME = 180;
    public const int GENERATE_GARBAGE_INTERVAL = 900;
    public const int GENERATE_REWARD_VIDEO_INTERVAL = 3600;
    /// <summary>
    /// 14400 seconds is 4 hours and 7200 is 2 hours.
    /// </summary>
    public const int GENERATE_QUEST_INTERVAL = 14400;
    public const int REFRESH_TAVERN_INTERVAL = 14400;
    public const int REFRESH_MATERIAL_PRODUCT_INTERVAL = 7200;
    public const int GENERATE_EVENT_INTERVAL = 7200;
    /// <summary>
    /// 345600 seconds is 4 days; 180 is 3 minutes.
    /// </summary>
    public const int GENERATE_SPECIAL_EVENT_INTERVAL = 345600;
    public const int GENERATE_STAMINA_INTERVAL = 180;

    //==================================================
    // durations

    public const float CLICKING_DURATION = 0.3f;
    public const float LONG_PRESS_DURATION = 0.5f;
    /// <summary>
    /// The same 0.03 s as the fast reveal step in the adventure results.
    /// </summary>
    public const float TINY_DURATION = 0.03f;
    public const float TINY_DURATION2 = 0.07f;
    public const float RESET_FLAG_DURATION = 0.3f;
    public const float SCENE_TRANSITION_DURATION = 0.5f;
    /// <summary>
    /// A 0 delay still waits one frame in a coroutine, matching the one-block-per-step list
    /// building.
    /// </summary>
    public const float SHOW_NEXT_DATA_DELAY = 0f;
    /// <summary>
    /// These two are ints among float durations; their unit is not stated in this section.
    /// </summary>
    public const int SAVE_LOAD_DATA_INTERVAL = 300;
    public const float AUTO_HIDE_DIALOG_DURATION = 3f;
    public const float AUTO_HIDE_LOADING_DURATION = 3f;
    public const int AUTO_SAVE_INTERVAL = 180;

    //==================================================
    // misc

    public const int WALL_TYPE = 3;
    public const int PROMOTION_MONSTER_WAVES = 3;
    /// <summary>
    /// 32767 is the largest sorting order a Unity renderer accepts, so this puts an object above
    /// all others.
    /// </summary>
    public const int SORTING_ORDER_TOPMOST = 32767;
    public const int SORTING_ORDER_FACTOR = 100;
    public const int SORTING_ORDER_SHADOW_OFFSET = 100;
    /// <summary>
    /// Latin text uses the pixel font at line spacing 1. Asian text switches to a different font
    /// with tighter spacing of 0.88.
    /// </summary>
    public const string DEFAULT_FONT_NAME = "slkscr";
    public const string DEFAULT_FONT_NAME_BOLD = "slkscrb";
    public const float DEFAULT_FONT_LINE_SPACING = 1f;
    public const string DEFAULT_ASIA_FONT_NAME = "OpenSansRegular";
    public const float DEFAULT_ASIA_FONT_LINE_SPACING = 0.88f;
    public const int EPIC_PREFIX_NAME_TOTAL = 20;
    /// <summary>
    /// Scaling factors applied per item level for attributes, price and exp.
    /// </summary>
    public const float ITEM_NEXT_LEVEL_FACTOR = 0.4f;
    public const float ITEM_NEXT_LEVEL_ATTR_FACTOR = 0.15f;
    public const float ITEM_NEXT_LEVEL_PRICE_FACTOR = 0.5f;
    public const float ITEM_NEXT_LEVEL_EXP_FACTOR = 0.4f;
    public const float DEAD_EXP_LEVEL_FACTOR = 0.08f;
    public const float COMPANION_LEVEL_COST_FACTOR = 0.05f;
    public const int COMPANION_COST_BASE = 50;
    public const int ENCHANT_PAYMENT = 100;
    public const int REPAIR_PAYMENT = 30;
    public const float TILE_SIZE = 1f;
    public const float PROMOTION_PRICE_FACTOR = 0.5f;
    public const int GENERATE_MONSTER_LEVEL_OFFSET = 3;
    public const float MELEE_HURT_MONSTER_MAX_DISTANCE = 1.5f;
    public const float BULLET_HURT_MONSTER_MAX_DISTANCE = 0.8f;
    public const int TAVERN_STRONGER_MONSTER_CHANCE = 20;
    public const int TAVERN_SUPER_MONSTER_CHANCE = 5;
    public const float ADVENTURE_DEAD_PUNISH_FACTOR = 0.4f;
    /// <summary>
    /// Depository capacity grows by 10 per level.
    /// </summary>
    public const int DEPOSITORY_CAPAICTY_PER_LEVEL = 10;
    public const int COMPREHEND_ITEM_CHANCE = 5;
    public const int LEARN_NEW_ITEM_ATTR_CHANCE = 12;
    public const float ITEM_EXTRA_QUALITY_PER_FAMILIAR = 0.1f;
    public const float ITEM_TRANSFORM_EXTRA_FACTOR_MIN = 0.05f;
    public const float ITEM_TRANSFORM_EXTRA_FACTOR_MAX = 0.3f;
    /// <summary>
    /// Arena features need player level 30. The list pages hold 10 ranking, 10 history and 30
    /// reward entries each.
    /// </summary>
    public const int ARENA_FUNCTION_REQ_LEVEL = 30;
    public const int ARENA_RANKING_DATA_PER_PAGE = 10;
    public const int ARENA_HISTORY_DATA_PER_PAGE = 10;
    public const int ARENA_REWARD_DATA_PER_PAGE = 30;
    public const int EXCHANGE_MATERIAL_REQ_COUNT = 3;
    public const int TL_EVENT_DOWNLOAD_APP = 5;
    public const int TL_TUTORIAL_CLOSE_SHOP = 7;
    public const int REEDEM_CODE_DL_GAME_REWARD = 10;
    public const string REDEEM_CODE_FROM_ME = "YOUR_REDEEM_CODE_1";
    public const string REDEEM_CODE_LEGIONDARY = "YOUR_REDEEM_CODE_2";

    //==================================================
    public Const()
    {
    }

    //==================================================
    // enums

    public enum Command
    {
        /// <summary>
        /// Explicit values keep each member's number fixed if members are reordered.
        /// </summary>
        Follow = 0,
        Fight = 1,
        Hold = 2,
    }

    public enum CraftingItemType
    {
        /// <summary>
        /// Unknown = 0 makes an uninitialized field read as unknown.
        /// </summary>
        Unknown = 0,
        BuildingItem = 1,
        EnchantingItem = 2,
        RepairingItem = 3,
        IncrMaxDurItem = 4,
        UpgradingItem = 5,
        DiyingItem = 6,
    }

    public enum Direction
    {
        Unknown = 0,
        Left = 1,
        Right = 2,
        Down = 3,
        Up = 4,
    }

    public enum ElementalType
    {
        Unknown = 0,
        Fire = 1,
        Ice = 2,
        Lightning = 3,
        Poison = 4,
    }

    public enum Language
    {
        /// <summary>
        /// Unknown = -1 sits outside the valid range; Total equals the number of real languages
        /// (3), so it can size arrays or bound loops.
        /// </summary>
        Unknown = -1,
        English = 0,
        TraditionalChinese = 1,
        SimpleChinese = 2,
        Total = 3,
    }

    public enum Platform
    {
        /// <summary>
        /// Build targets, with 0 again meaning unknown.
        /// </summary>
        Unknown = 0,
        UnityEditor = 1,
        Android = 2,
        iOS = 3,
        PC = 4,
        TapTap = 5,
    }
} //>>
