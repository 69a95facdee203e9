/*
 * Models one creature (a regular monster, human, summoned creature, Demon, Angel or the player)
 * with its growth rates, base and derived stats, gear, potions, magics, timed effects, shop-visit
 * flags and save data. getInstance builds a creature by running initWithType (GUID, base
 * attributes of 3, prototype JSON via init, appearance, grow-rate shuffle, skill), then
 * decideEnemyType, then assignLevel. Most changes end in feedAttr, which scales the base
 * attributes and applies talent and effects; calculateAttributes then rebuilds every derived stat
 * from formulas, gear, talent and skill and clamps them. That rebuild also refills hp and mp, so a
 * feedAttr call resets health unless bRemainHpMp is passed. Rates prefixed r_ are read as
 * per-thousand values wherever this class uses them, and toJSON/parseJSON persist the long-lived
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

// 怪物的属性 در خواص هیولای درون بازی
public class Monster : MyJsonObject
{
	const bool FEED_BOSS_POTIONS = true;
	
	/// <summary>
	/// The numeric values form contiguous blocks that the code relies on. Orc + i, Swordman + i and
	/// Bat + i enumerate the monster, human and summoned groups. The isXxxType checks compare
	/// ranges: monsters run from 1 up to but not including Swordman, humans up to Bat, and summoned
	/// creatures up to Demon. Inserting a value inside a block or leaving a gap breaks enumeration,
	/// random picks and filename lookups, and each *_TOTAL_TYPE count must match its block size.
	/// </summary>
	public enum Type
	{
		// Monsters (1-30)
		Unknown = 0,
		Orc = 1,
		Skeleton = 2,
		Mummy = 3,
		Zombie = 4,
		Death_Knight = 5,
		Cyclops = 6,
		Stone_Golem = 7,
		Ogre = 8,
		Lich = 9,
		Troglodyte = 10,
		Harpy = 11,
		Centaur = 12,
		Gnoll = 13,
		Minotaur = 14,
		Werewolf = 15,
		Medusa = 16,
		Vampire = 17,
		Dark_Elf = 18,
		Mind_Flayer = 19,
		Night_Hag = 20,
		Hezrou = 21,
		Horned_Devil = 22,
		Naga = 23,
		Locathah = 24,
		Faun = 25,
		Rakshasa = 26,
		Bugbear = 27,
		Slaad = 28,
		Blackguard = 29,
		Succubus = 30,

		// Humans (1001-1009)
		Swordman = 1001,
		Guard = 1002,
		Pikeman = 1003,
		Bowman = 1004,
		Knight = 1005,
		Wizard = 1006,
		Priest = 1007,
		Lord = 1008,
		King = 1009,

		// Summoned Creatures (2001 - 2004)
		Bat		= 2001,
		Imp		= 2002,
		Hellhound = 2003,
		Dragon  = 2004,

		// special creatures
		Demon = 6000,
		Angel = 7000,

		// Players
		Player = 8000,
	}

	// تعداد هیولاها
	public const int TOTAL_TYPE = 30;
	/// <summary>
	/// Block sizes for the contiguous enum ranges: TOTAL_TYPE covers Orc..Succubus,
	/// HUMAN_TOTAL_TYPE covers Swordman..King and SUMMONED_TOTAL_TYPE covers Bat..Dragon. The
	/// random pickers and getAll*Types loop over these counts, so a mismatch with the enum produces
	/// undefined enum values.
	/// </summary>
	public const int HUMAN_TOTAL_TYPE = 9;
	public const int SUMMONED_TOTAL_TYPE = 4;
	/// <summary>
	/// Number of head styles. initStyleAndColor draws randomInt(5) + 1, giving styles 1 to 5, and
	/// getHeadSpriteByType appends the style as "-head_&lt;style&gt;" for non-boss sprites.
	/// </summary>
	public const int TOTAL_STYLE = 5;

	// 最大等級
	public const int MAX_LEVEL = 99;
	public const int MAX_LEVEL_DEMO = 20;

	// 属性值可成长上限
	public const int MAX_ATTR_GROW_POINTS = 5;

	// 怪物最多可携带的药水瓶数
	public const int MAX_POTIONS = 4;

	// 基础属性点初始值
	public const int INIT_BASIC_ATTR = 3;

	// 初始精确值
	public const int INIT_ACCURACY = 500;

	// ARMOUR 最大值
	public const int MAX_ARMOR_CLASS = 999;

	// حداکثر امتیاز صفات
	public const int BASIC_ATTR_MAX = 999;

	// 標準(預設)移動速度
	public const float STANDARD_SPEED = 1.0f;
	public const float RUSH_SPEED = 3.0f;

	// 最大閃避率
	public const int MAX_DODGE_RATE = 800;

	// 最大移動速度加成
	public const int MAX_MOVE_SPEED_RATE = 500;

	// 最大暈眩機率
	public const int MAX_STUN_RATE = 800;

	// 最大致命一擊率
	public const int MAX_CRITICAL_HIT = 800;

	// 最大抗性
	public const int MAX_RESISTANCE = 990;

	// 成為小偷、富人或急性子的機率
	public const int THIEF_CHANCE = 70;
	/// <summary>
	/// THIEF_CHANCE is compared against randomInt(1000) in decideCustomerType, so 70 means 70 in
	/// 1000 before the Monitor skill scales it down. RICHMAN_CHANCE and RUSH_CHANCE go through
	/// Utils.chance, and RUSH_CHANCE doubles to 14 during a promotion.
	/// </summary>
	public const int RICHMAN_CHANCE = 12;
	public const int RUSH_CHANCE = 7;

	// 自動生產金幣時間區間（秒數）
	public const int GENERATE_MONEY_INTERVAL = 21600;

	// 最大自動生產金幣數
	public const int MAX_GENERATE_MONEY_COUNT = 8;

	// 學習魔法的等級差距
	public const int LEARNING_MAGIC_LEVEL_GAP = 5;

	// 學習魔法所需等級差距
	public const int MAGIC_REQ_LEVEL_GAP = 20;

	/// <summary>
	/// Odds used by feedSkill when it draws a random skill. A tough monster gets Taunt, and a wise
	/// one gets Healer, Warlock or Summoner, only if this roll passes; otherwise the skill comes
	/// from the general pool.
	/// </summary>
	public const int FEED_SPECIFIC_SKILL_CHANCE = 25;

	// 升級時學新魔法的機率
	public const int LEARN_NEW_MAGIC_CHANCE_WHEN_LEVELUP = 40;

	// learns specific magic with high chance
	public const int LEARN_SPECIFIC_MAGIC_CHANCE = 50;
	
	// 魔盾會濾掉傷害比例
	public const float MAGICAL_SHIELD_ABSORB_DMG_FACTOR = 0.5f;

	// 魔盾的恢復時間（以 round 為單位）
	public const int MAGICAL_SHILED_RECHARGE_INTERVAL = 45;

	// 特殊敵人的機率
	public const int SPECIAL_ENEMY_CHANCE = 10;

	/// <summary>
	/// Stage of a shop visit. reset() puts it back to Unknown; no method in this class sets the
	/// other values.
	/// </summary>
	public enum Status
	{
		Unknown = 0,

		Coming, // 前往商店中
		Shopping, // 購物中
		CheckOut, // 結帳中
		Leaving, // 離開中
		Finished, // 離開 (already left the shop)
	}

	// 顾客类型
	public enum CustomerType
	{
		Normal = 0,
		Thief = 1,
		Richman = 2,
	}

	// 敌人类型
	public enum EnemyType
	{
		/// <summary>
		/// The order is significant. decideEnemyType picks Charger + rnd with rnd below 6, so
		/// random special enemies range from Charger to FireMaster, while NeedleMaster and
		/// SoulHunter come only from setAsBoss. Any value other than Normal makes isSmallBoss true.
		/// </summary>
		Normal, // 一般怪物(無特殊能力)
		Charger, // 衝刺型
		Bomber, // 爆炸型
		LightningAura, // 閃電光環小BOSS
		FrozenAura, // 冰凍光環小BOSS
		Poisoner, // 毒怪物
		FireMaster, // 火焰魔
		NeedleMaster, // 暗器魔
		SoulHunter, // 死神獵手
	}

	// 武器親合力
	public enum WeaponFamiliar
	{
		/// <summary>
		/// The values are consecutive, so code can promote a level by adding 1, which the
		/// WeaponMastery skill does. The static table never returns Expert; only that promotion
		/// reaches it. getWeaponFamiliarFactor maps Terrible, Normal, Favorite and Expert to 0.75,
		/// 1.0, 1.25 and 1.35, and Unknown to 0.
		/// </summary>
		Unknown = 0,
		Terrible = 1,
		Normal = 2,
		Favorite = 3,
		Expert = 4,
	}

	// 怪物種類 نوع کاراکتر
	public Monster.Type type = Monster.Type.Unknown;

	// 外觀樣式和顏色
	public int style = 1;
	/// <summary>
	/// Base tint. initStyleAndColor sets it to grey 225 or white 255 for randomizable types, and
	/// getDisplayColor prefers tmpDisplayColor whenever that one has non-zero alpha.
	/// </summary>
	public Color displayColor = Color.white;

	/// <summary>
	/// Anchor for generateMoney. It moves forward by whole six-hour intervals so leftover seconds
	/// carry into the next check, or jumps to now when more than the cap has piled up. toJSON saves
	/// it as a timestamp.
	/// </summary>
	public System.DateTime lastGenerateMoneyTime = Utils.getNowDate();

	// 天生喜歡的武器類型
	public Weapon.Type dreamWeapon = 0;

	public int maxAttackNumber = 1;

	/// <summary>
	/// Read from the prototype JSON key "talent". loadPrototypeData creates the Talent object only
	/// when this value is not Unknown.
	/// </summary>
	public Talent.Type talentType = 0;

	// 怪物的 GUID (the unique id), case-sensitive
	public string guid = null;
	// 怪物的自訂姓名
	public string displayName = null;
	public bool hasCustImage = false;

	// 身上的財產 پولها
	public int money = 0;

	// 怪物等级 سطح کاراکتر
	public int level = 1;

	// 经验值 تجربه
	public int exp = 0;

	// 每升一级所能增加的属性点（成长值） هر پله بالا رفتن سطح چند امتیاز اضافه میشود
	public float growCon = 0; 
	/// <summary>
	/// Growth per level for each attribute, moved in steps of 0.5 when randomized. assignLevel
	/// turns these rates into base attributes as round(3 + grow * level), and levelUp rolls a
	/// random gain around them. The isTough/Strong/Agile/WiseMonster checks compare them, and
	/// ceil(growInte) caps how far magics can be learned. loadPrototypeData fills them only while
	/// their total is below 0.1.
	/// </summary>
	public float growStr = 0; 
	public float growDex = 0;
	public float growInte = 0;

	// 基本属性值，不包含装备等之类的加成 صفت پایه  بدون احتساب جایزه تجهیزات
	int baseCon = 0;
	/// <summary>
	/// Attributes before gear and effects. initWithType sets them to INIT_BASIC_ATTR, assignLevel
	/// recomputes them, levelUp raises them, copy copies them and parseJSON restores them. feedAttr
	/// derives con/str/dex/inte from these values and never writes them back.
	/// </summary>
	int baseStr = 0;
	int baseDex = 0;
	int baseInte = 0;

	// 特技
	public Skill.Type skillType = 0;

	// 击杀数 آمار کشتن
	public int killCount = 0;
    /// <summary>
    /// Lifetime counters saved by toJSON. onKillEnemy and onDead increase killCount and deadCount;
    /// nothing in this class changes stealCount.
    /// </summary>
    public int deadCount = 0;
    public int stealCount = 0;

	// 当前属性 صفات فعلی
	public int con = 0;
	/// <summary>
	/// Current attributes produced by feedAttr: base times factor and Anger, plus talent and the
	/// Incr/Decr effects, floored at 0. Every derived stat below is computed from these.
	/// </summary>
	public int str = 0;
	public int dex = 0;
	public int inte = 0;

	// 当前生命 & 魔力 HP and MP
	public int hp = 0;
	/// <summary>
	/// calculateAttributes sets hp and mp equal to their maxima, so every feedAttr call refills
	/// them unless it is asked to keep the old values.
	/// </summary>
	public int mp = 0;

	// 最大生命 & 魔力 حداکثر hp و mp
	public int maxHp = 0;
	public int maxMp = 0;

	// 伤害值 حداقل و حداکثر دمیج
	public int dmgMin = 0;
	/// <summary>
	/// calculateAttributes sets both to 1 + round(str / 2), and gear applied afterwards may move
	/// them apart. getActualDamage applies effect bonuses on top.
	/// </summary>
	public int dmgMax = 0;

	// 攻击精确度 دقت حمله
	public int r_accuracy = 0;

	// 攻击速度 سرعت حمله
	public int r_attackSpeed = 0;

	// 元素傷害
	public int fireDmg = 0;
	public int iceDmg = 0;
	public int lightningDmg = 0;
	public int poisonDmg = 0;
	
	// 攻击距离 فاصله حمله
	public int attackRange = 0;

	// 致命一击機率
	public int r_criticalChance = 0;

	// 暈眩機率 احتمال  منگ شدن حریف
	public int r_stunChance = 0;

	// Fear 驚嚇
	public int r_fearChance = 0;

	// Armor Class (護甲) کلاس سپر
	public int ac = 0;

	// 閃避機率 فرار
	public int r_dodgeChance = 0;

	// 抗性
	public int r_fireResist = 0;
	/// <summary>
	/// Elemental resistances start equal to inte (capped at 990) and are out of 1000, so
	/// getResistFactor turns 250 into a 0.75 damage multiplier. checkLimitation caps each one at
	/// MAX_RESISTANCE after gear is applied.
	/// </summary>
	public int r_iceResist = 0;
	public int r_lightningResist = 0;
	public int r_poisonResist = 0;

	// extra exp
	public int r_extraExp = 0;
	/// <summary>
	/// These and the following extras are zeroed on every calculateAttributes pass and rebuilt only
	/// from weapon, armor, talent and skill. A value set on them directly is lost at the next
	/// feedAttr.
	/// </summary>
	public int regenHp = 0;
	public int regenMp = 0;
	public int lifeSteal = 0;
	public int absorbMp = 0;
	public int absorbCon = 0;
	public int absorbStr = 0;
	public int absorbDex = 0;
	public int absorbInt = 0;
	public int breakArmorPts = 0;
	/// <summary>
	/// Shield capacity granted by gear. currMagicalShieldPts holds what is left, and
	/// rechargeMagicalShield copies this value into it.
	/// </summary>
	public int magicalShieldPts = 0;
	public int r_slowEffect = 0;
	public int r_curseEffect = 0;
	public int r_knockbackChance = 0;
	public int r_physicalDmgReflection = 0;
	public int r_magicDmgReflection = 0;
	/// <summary>
	/// Per-thousand bonuses to magic power: 250 makes the matching get*MagicFactor return 1.25.
	/// </summary>
	public int r_extraDestMagicPower = 0;
	public int r_extraPosMagicPower = 0;
	public int r_extraSumMagicPower = 0;

	/// <summary>
	/// Per-thousand movement rate. calculateMoveSpeed gives 1000 + dex / 10, so dex 200 gives 1020,
	/// which getBaseMoveSpeedFactor reads as 1.02.
	/// </summary>
	public int r_moveSpeed = 1000; // 1000: standard speed rate

    // item - weapon
    public Weapon weapon = null;

	// item - armors key: Type of Armor تجهیزات 
	public Dictionary<Armor.Type, Armor> armors = new Dictionary<Armor.Type, Armor>();

	// item - potions
	public List<Potion> potions = new List<Potion>();

	// sub items
	public List<Item> chosenItems = new List<Item>();

	// magic - key: Type of Magic, value: level
	public Dictionary<Magic.Type, int> magics = new Dictionary<Magic.Type, int>();

	// 是否顧客
	public bool bCustomer = false;
	
	/// <summary>
	/// toJSON and parseJSON persist bFavorite and bNew; this class only stores them.
	/// </summary>
	public bool bFavorite = false;
    public bool bNew = false;
	
    /// <summary>
    /// Per-visit shop flags. reset() clears all of them, together with bRush and the position and
    /// status fields.
    /// </summary>
    public bool bVisistedShop = false;
    public bool bDidShopping = false;
    public bool bDidGiveReview = false;
    public bool bDidRecommend = false;
    public bool bDidInvite = false;

	// 是否為急性子
	public bool bRush = false;

	// 顧客類型
	public CustomerType customerType = 0;

	// 效果
	private Dictionary<Effect.Type, Effect> effectDic = new Dictionary<Effect.Type, Effect>();

	// Used for recording displayColor is overridden temporarily
	public Color tmpDisplayColor = new Color32(0, 0, 0, 0);

	// 現在速度 سرعت حاضر کاراکتر
	public float speed = 1.0f;

	// 其他(遊戲時用)
	public bool bPresented = false;

	// 朝向右邊 جهت راست
	public bool bDirectionRight = false;

	// 當前狀態
	public Status status = Status.Unknown;

	// 偷走的道具
	public Item stolenItem = null;

	// 購物前的金幣數 پولها در لحظه خرید
	public int tmpMoney = 0;

	// 是否剛剛才復活
	public bool bResurrect = false;

	// 去商店的路徑點
	public Vector3 shopPosition = new Vector3(-9999, -9999, -9999);

	// 當前的藥水
	public Potion workingPotion = null;

	// 魔盾當前的量
	public int currMagicalShieldPts = 0;

	// 是否為特殊小怪
	public EnemyType enemyType = EnemyType.Normal;

	// 是否是 BOSS 大怪獸
	bool bBoss = false;

	/// <summary>
	/// feedSkill creates skill and loadPrototypeData creates talent. Both are consulted inside
	/// feedAttr/calculateAttributes, so replacing either takes effect only after the next feedAttr.
	/// </summary>
	public Skill skill = null;
	public Talent talent = null;

	/// <summary>
	/// A tmpDisplayColor with alpha above 0 overrides the base tint. reset, onDead and the
	/// restore/adventure helpers set it to transparent black, which switches the override off.
	/// </summary>
	public Color getDisplayColor()
	{
		if(this.tmpDisplayColor.a > 0)
		    return this.tmpDisplayColor;
		else
		    return this.displayColor;
	}
	
	/// <summary>
	/// Leaves every field at its initializer. getInstance is the path in this class that produces a
	/// fully initialised creature.
	/// </summary>
	public Monster ()
	{
	}

	// 傳回怪物顯示訊息
	public override string ToString ()
	{
		string str = this.getName ();

		// Debug text. The hp/mp pair shows current hp and current mp, not current and maximum.
		return "[Monster: " + this.guid
			+ "][" + this.type
				+ "][" + str
				+ "][Lv" + this.level + "]"
				+ "[" + this.hp + "/" + this.mp + "]"
				+ "[" + this.con + "," + this.str + "," + this.dex + "," + this.inte + "]" 
				+ " dmg: " + this.dmgMin + "~" + this.dmgMax
				+ ", accuracy: " + this.r_accuracy
				+ ", ac: " + this.ac
				+ ", dodge:" + this.r_dodgeChance
				+ ", elemental dmg: [" + this.fireDmg + "," + this.iceDmg + "," + this.lightningDmg + "," + this.poisonDmg + "]"
				+ ", elemental resist: [" + this.r_fireResist + "," + this.r_iceResist + "," + this.r_lightningResist + "," + this.r_poisonResist + "]"
				+ " dream weapon: " + this.dreamWeapon;
	}
	
	// 记录
	public void log(string str)
	{
		// Prefixes the message with getName() so each log line identifies the creature; logWarning
		// and logError do the same.
		str = "[" + this.getName() + "] >>> " + str;
		Utils.log (str);
	}

	public void logWarning(string str)
	{
		str = "[" + this.getName() + "] >>> " + str;
		Utils.logWarning (str);
	}

	public void logError(string str)
	{
		str = "[" + this.getName() + "] >>> " + str;
		Utils.logError (str);
	}

	public string getKeyAttrString()
	{
		string nm = this.getName();
		
		// Rough damage-per-second estimate for debugging. It starts from average weapon damage
		// plus all elemental damage and scales the sum by per-thousand accuracy.
		float avgDmg = (this.dmgMin + this.dmgMax) / 2.0f;
		float elmDmg = this.fireDmg + this.iceDmg + this.lightningDmg + this.poisonDmg;
		float fAccuracy = this.r_accuracy / 1000.0f;

		float ratioCriHt = this.r_criticalChance / 1000.0f;
		// A critical hit counts as triple damage, so the expected multiplier is 3p + (1 - p); crit
		// 200 gives p = 0.2 and a multiplier of 1.4.
		float avgCriHt = ratioCriHt * 3.0f + (1 - ratioCriHt);

		// Multi-target weapons are averaged between 1 and targetNumber. Example: damage 10~20
		// (average 15), no elemental damage, accuracy 500, crit 200, no weapon and attack speed
		// 1000 give DPS = 15 * 0.5 * 1.4 * 1 / (1000 / 1000) = 10.5. Dividing by 1000 / speed
		// makes DPS grow linearly with speed.
		float avgTargetNum = this.weapon == null ? 1 : (1 + this.weapon.targetNumber) / 2.0f;

		// DPS is greatly affected by attack speed
		float DPS = (avgDmg + elmDmg) * fAccuracy * avgCriHt * avgTargetNum / (1000.0f / this.r_attackSpeed);
		return "[" + this.type + "]" 
			+ "[" + nm + "]"
                + "[" + this.hp + "/" + this.mp + "]"
				+ "[" + this.con + "," + this.str + "," + this.dex + "," + this.inte + "]" 
				+ " dmg: " + this.dmgMin + "~" + this.dmgMax
				+ ", accuracy: " + this.r_accuracy
				+ ", criticalHit: " + ratioCriHt
				+ ", ac: " + this.ac
				+ ", dodge:" + this.r_dodgeChance
				+ ">>>>>>>> DPS = " + DPS;
	}

	// 產生 GUID
	public string generateGUID()
	{
		// Calling this again never changes identity, because an existing guid is kept. The custom
		// image path and the saved data are both keyed on this value.
		if(this.guid == null)
		    this.guid = System.Guid.NewGuid().ToString("N");	// ("N") 產生無 - 符號的版本

		return this.guid;
	}

	// 讀取怪物姓名 نام هیولا
	public string getName() 
	{
		// A custom name wins. Otherwise the localized key is built from the numeric type, so Orc
		// gives S_MONSTER_NAME_1, and _BOSS is appended for bosses.
		if(!string.IsNullOrEmpty(this.displayName))
		    return this.displayName;

		string strName = "S_MONSTER_NAME_" + (int)this.type;
		if(this.isBoss) strName += "_BOSS";
		return Utils.getString (strName);
	}

	/// <summary>
	/// Reverse of getFilenameByType for regular monsters and humans only. It lowercases each enum
	/// name and compares it with the filename, so "stone_golem" returns Stone_Golem. Boss names
	/// such as "orc_boss", summoned creatures and special types fall through to Unknown. The input
	/// must match exactly, including case.
	/// </summary>
	public static Monster.Type getTypeByFilename(string filename)
	{
		// check monster
		for (int i = 0 ; i < TOTAL_TYPE ; i++) {
			Monster.Type t = Monster.Type.Orc + i;
			if(t.ToString().ToLower() == filename)
				return t;
		}
		
		// check human
		for (int i = 0 ; i < HUMAN_TOTAL_TYPE ; i++) {
			Monster.Type t = Monster.Type.Swordman + i;
			if(t.ToString().ToLower() == filename)
				return t;
		}
		
		// other special creatures are not supported here
		return Monster.Type.Unknown;
	}

	public string getFilename()
	{
		return Monster.getFilenameByType (this.type, this.isBoss);
	}

	/// <summary>
	/// Lowercased enum name, plus "_boss" for bosses: Death_Knight becomes death_knight or
	/// death_knight_boss. The sprite lookups build on this string.
	/// </summary>
	public static string getFilenameByType(Monster.Type type, bool bBoss = false)
	{
		string str = type.ToString ().ToLower ();
		if(bBoss)
		{
			str += "_boss";
		}
		return str;
	}

	public static Monster.Type getRandomMonsterType()
	{
		// Uniform pick over the monster block only (Orc..Succubus); humans and the other groups
		// are never returned.
		int index = Utils.randomInt (TOTAL_TYPE);
		
		return Monster.Type.Orc + index;
	}

	public static Monster.Type getRandomHumanType()
	{
		int index = Utils.randomInt (HUMAN_TOTAL_TYPE);
		
		return Monster.Type.Swordman + index;
	}

	public static Monster.Type getRandomHumanTypeFromList(List<Monster.Type> typeList)
	{
        // Cumulative weights out of 1000, giving the slots 30%, 20%, 10%, 10%, 10%, 5%, 5%, 5% and
        // 5%. The loop stops at the first slot whose threshold exceeds the roll. With a shorter
        // list the loop ends on the last entry, which then absorbs the remaining probability.
        // Example: with three types, rnd 650 never breaks out of the loop and leaves index 2.
        int[] weights = new int[] { 300, 500, 600, 700, 800, 850, 900, 950, 1000 };
        int totalWeight = 1000;
        int rnd = Utils.randomInt(totalWeight); // 0..999

        int index = 0;
        int weight;
        for (int i = 0; i < typeList.Count; i++)
        {
            weight = weights[i];
            index = i;
            if (rnd < weight)
            {
                break;
            }
        }
		return typeList [index];
	}

	public static Monster.Type getRandomUnlockedMonsterType()
	{
		// Draws from the types GameData reports as unlocked. An empty list yields Unknown, which
		// getInstance would replace with a random monster.
		List<Monster.Type> typeList = GameData.instance.getUnlockedMonsterTypes ();
		int count = typeList.Count;
		if (count > 0) {
			int index = Utils.randomInt (count);
			return typeList [index];
		} else {
			return Monster.Type.Unknown;
		}
	}

	/// <summary>
	/// The order matters. initWithType loads prototype growth and picks the look and skill.
	/// decideEnemyType must run before assignLevel, because the final feedAttr doubles HP only for
	/// humans already marked as small bosses. assignLevel then turns growth into level-scaled
	/// attributes. An Unknown type becomes a random monster, never a human.
	/// </summary>
	public static Monster getInstance(Monster.Type type = Monster.Type.Unknown, int lv = 1, bool bRandomize = true, bool bDecideEnemyType = false)
	{
		Monster obj = new Monster ();
		
		if (type == Monster.Type.Unknown) {
			// Choose a random monster type
			type = Monster.getRandomMonsterType();
		}

		obj.initWithType (type, bRandomize);
		
		if (bDecideEnemyType) {
			obj.decideEnemyType(lv, Monster.SPECIAL_ENEMY_CHANCE);
		}
		
		// Modify Level
		obj.assignLevel (lv);
		
		return obj;
	}
	
	/// <summary>
	/// Builds a level-1 creature of the given type in this order: GUID, base attributes at 3,
	/// prototype data with a first feedAttr through init, appearance, then a grow-rate shuffle for
	/// non-players. The skill is drawn last because feedSkill's choice depends on the randomized
	/// grow rates, and feedSkill does nothing here for non-monsters.
	/// </summary>
	public void initWithType(Monster.Type type, bool bRandomize = true)
	{
		this.type = type;

		// 產生 GUID
		this.generateGUID ();
		
		this.baseCon = this.baseStr = this.baseDex = this.baseInte = INIT_BASIC_ATTR;
		this.init (false);
		
		this.initStyleAndColor ();
		
		if(bRandomize == true)
		{
			if(this.isPlayer() == false)
				this.randomizeGrowAttr ();
		}

        this.feedSkill(Skill.Type.Unknown, false);
    }


	// 初始化外觀 init monster appearance
	private void initStyleAndColor()
	{
		// Only regular monsters, humans, Angel and Demon get a random style and shade; summoned
		// creatures and the player keep style 1 and white.
		if(this.isMonster (false) || this.isHuman (false) || this.type == Monster.Type.Angel || this.type == Monster.Type.Demon)
		{
			this.style = Utils.randomInt(Monster.TOTAL_STYLE) + 1;
			
			int rnd = Utils.randomInt (2);
			
			// 225, 255
			byte colorIndex = (byte)(0xE1 + rnd * Monster.TOTAL_TYPE);
			// The shade is 0xE1 (225) plus rnd times TOTAL_TYPE (30), so rnd 1 lands exactly on
			// 255, the byte maximum. All three channels share the value, so the tint is a grey
			// level with full alpha.
			this.displayColor = new Color32 (colorIndex, colorIndex, colorIndex, 0xFF);
		}
	}

	// 初始化屬性 init monster attr
	public void init(bool bSkipFeedAttr = false)
	{
		// Pulls the per-type prototype JSON from GameManager. loadPrototypeData replaces the grow
		// rates only when they total under 0.1, so reloaded or boss-tuned creatures keep their
		// own.
		JsonData json = Singleton<GameManager>.Instance.getMonsterBasicData(this.type);
		this.loadPrototypeData (json);
		
		this.speed = 1.0f;
		if(this.magics == null) {
		    this.magics = new Dictionary<Magic.Type, int>();
		}
		
		// Re-runs init on each equipped item and sets this creature as its owner, so items created
		// elsewhere are tied to this instance before feedAttr reads them.
		if(this.weapon != null) {
			this.weapon.init();
			this.weapon.owner = this;
		}
		foreach(Armor item in this.armors.Values)
		{
			item.init();
			item.owner = this;
		}
		foreach(Potion item in this.potions)
		{
			item.init();
			item.owner = this;
		}
		
		// update attributes base on equipped item
		if(bSkipFeedAttr == false)
		    this.feedAttr();
	}

	// return TRUE if verify OK - the item objects are all exist
	public bool verify(bool bAdjust = false)
	{
		// Returns false if any weapon, armor or potion with a known type fails its own verify, and
		// passes bAdjust through to them. Attributes are recomputed at the end in every case.
		bool bRtn = true;
		
		if(this.weapon != null && this.weapon.type != Weapon.Type.Unknown) {
			if(this.weapon.verify(bAdjust) == false)
				bRtn = false;
		}

		foreach (KeyValuePair<Armor.Type, Armor> item in this.armors)
		{
			Armor.Type type = item.Key;
			Armor armor = item.Value;
			if(armor.type != Armor.Type.Unknown)
			{
				if(armor.verify(bAdjust) == false)
					bRtn = false;
			}
			else
			{
				// An armor object whose type is Unknown but which is stored under a real slot key
				// gets its type restored from that key, so the dictionary key counts as the
				// correct type.
				if(type != Armor.Type.Unknown)
				{
					this.log ("######### reset buggy armor type! " + armor);
					armor.type = type;	// restore the type from the key if the value is invalid
				}
			}
		}
		
		List<Potion> removeList = new List<Potion>();
		foreach(Potion potion in this.potions)
		{
			if(potion.type != Potion.Type.Unknown)
			{
				if(potion.verify(bAdjust) == false)
					bRtn = false;
			}
			else
			{
				removeList.Add(potion);
			}
		}
		
		// update attributes base on equipped item
		this.feedAttr();

		return bRtn;
	}


	// 設定為BOSS怪獸
	public void setAsBoss()
	{
		// Marks the creature as a boss. For human types it also fixes the special enemy role:
		// Swordman stays Normal and King gets SoulHunter, while other types keep their current
		// enemyType. Boss status changes names, filenames and sprites, waives item level limits
		// and multiplies death exp by 20.
		this.bBoss = true;

		switch (this.type)
		{
			case Type.Swordman:
				this.enemyType = Monster.EnemyType.Normal;
				break;
			case Type.Guard:
				this.enemyType = Monster.EnemyType.Charger;
				break;
			case Type.Pikeman:
				this.enemyType = Monster.EnemyType.Bomber;
				break;
			case Type.Bowman:
				this.enemyType = Monster.EnemyType.FrozenAura;
				break;
			case Type.Knight:
				this.enemyType = Monster.EnemyType.LightningAura;
				break;
			case Type.Wizard:
				this.enemyType = Monster.EnemyType.FireMaster;
				break;
			case Type.Priest:
				this.enemyType = Monster.EnemyType.Poisoner;
				break;
			case Type.Lord:
				this.enemyType = Monster.EnemyType.NeedleMaster;
				break;
			case Type.King:
				this.enemyType = Monster.EnemyType.SoulHunter;
				break;
		}
    }

    public bool isBoss {
        get { return this.bBoss; }
    }

    /// <summary>
    /// True for any enemyType other than Normal, so human bosses from Guard upward also count as
    /// small bosses. adjustAttributes and calculateDeadExp check isBoss first, so those bosses get
    /// neither the small-boss HP doubling nor exp ×5.
    /// </summary>
    public bool isSmallBoss {
        get { return this.enemyType != Monster.EnemyType.Normal; }
    }


    public void adjustForArena(bool bResetItemLevel)
	{
		// 競技場中不需要掉錢
		this.money = 0;

		// In the arena every item gets 500 durability and 500 maximum durability.
		if(this.weapon != null)
		{
			this.weapon.durability = this.weapon.maxDurability = 500;
			if(bResetItemLevel)
			{
				this.weapon.assignLevelByOwner();
			}
		}

		foreach(Armor item in this.armors.Values)
		{
			item.durability = item.maxDurability = 500;
			if(bResetItemLevel)
			{
				item.assignLevelByOwner();
			}
		}

		foreach(Potion item in this.potions)
		{
			item.durability = item.maxDurability = 500;
			if(bResetItemLevel)
			{
				item.assignLevelByOwner();
			}
		}

		if(bResetItemLevel)
		{
			// Arena magic level is level / 20 + 1, capped by ceil(growInte) and by 5. Example:
			// level 57 with growInte 2.3 gives 3 with a ceiling of 3, so the result is 3; growInte
			// 0 gives 0. Every known magic is set to this value, whether that raises or lowers it.
			int reqLv = (this.level / 20) + 1;
			int reqIntValue = Mathf.CeilToInt(this.growInte);
			if(reqLv > reqIntValue)
				reqLv = reqIntValue;
			if(reqLv > 5)
				reqLv = 5;
			// The keys are copied to a list before the loop, so the dictionary is not being
			// enumerated while its values are set.
			List<Magic.Type> magicTypes = this.magics.Keys.ToList();
			foreach(Magic.Type magicType in magicTypes)
			{
				this.magics[magicType] = reqLv;
			}
		}

		// Runs last so the new durability, item levels and magic levels appear in the derived
		// stats.
		this.feedAttr ();
	}


	// 複製一份新的怪物
	public Monster copy(bool bDeep = false)
	{
		// Copies identity, growth, base attributes and dream weapon, then rebuilds the skill.
		// feedSkill runs without bSkipCheck, so only monster copies get a skill object. guid, the
		// counters and the customer and shop flags are not copied. With bDeep the weapon, armors,
		// potions and magics are duplicated. Without it the copy shares the same collections and
		// item objects, so equipping or learning on either creature affects both.
		Monster obj = new Monster ();

		// 類型
		obj.type = this.type;
		
		// 外觀
		obj.style = this.style;
		obj.displayColor = this.displayColor;

		// born info
		obj.displayName = this.displayName;
		obj.hasCustImage = this.hasCustImage;
		
		// 是否為特殊敵人
		obj.enemyType = this.enemyType;
		
		// 怪物的金錢
		obj.money = this.money;

		// 怪物等级
		obj.level = this.level;
		
		// 经验值
		obj.exp = this.exp;

		// 升级时每个属性的增加值
		obj.growCon = this.growCon;
		obj.growStr = this.growStr;
		obj.growDex = this.growDex;
		obj.growInte = this.growInte;
		
		// 原本的属性
		obj.baseCon = this.baseCon;
		obj.baseStr = this.baseStr;
		obj.baseDex = this.baseDex;
		obj.baseInte = this.baseInte;
		
		// 天生喜歡的武器類型
		obj.dreamWeapon = this.dreamWeapon;
		
		// 特殊技能
		obj.feedSkill(this.skillType, false);

		if (bDeep) {
			if (this.weapon != null)
				obj.weapon = this.weapon.copy();
			
			obj.armors = new Dictionary<Armor.Type, Armor> ();
			foreach (Armor item in this.armors.Values) {
				// Deep-copied armors are keyed by each item's own type, not by the original
				// dictionary key.
				obj.armors.Add (item.type, item.copy ());
			}

			obj.potions = new List<Potion> ();
			foreach (Potion item in this.potions) {
				obj.potions.Add (item.copy ());
			}
			
			obj.magics = new Dictionary<Magic.Type, int> (this.magics);
		}
		else
		{
			obj.weapon = this.weapon;
			obj.armors = this.armors;
			obj.potions = this.potions;
			obj.magics = this.magics;
		}
		
		// update attributes base on equipped item
		obj.feedAttr ();
		
		return obj;
	}

	/// <summary>
	/// Lists Orc..Succubus by offset from Orc. The human and summoned variants below do the same
	/// from Swordman and Bat, so all of them depend on contiguous enum values.
	/// </summary>
	public static List<Monster.Type> getAllMonsterTypes()
	{
		List<Monster.Type> list = new List<Monster.Type> ();
		for (int i = 0 ; i < Monster.TOTAL_TYPE ; i++) {
            Monster.Type type = (Monster.Type) ((int)Monster.Type.Orc + i);
			list.Add(type);
		}
		return list;
	}
	
	public static List<Monster.Type> getAllHumanTypes()
	{
		List<Monster.Type> list = new List<Monster.Type> ();
		for (int i = 0 ; i < Monster.HUMAN_TOTAL_TYPE ; i++) {
            Monster.Type type = (Monster.Type) ((int)Monster.Type.Swordman + i);
			list.Add(type);
		}
		return list;
	}
	
	public static List<Monster.Type> getAllSpecialTypes()
	{
		List<Monster.Type> list = new List<Monster.Type> ();
		list.Add (Monster.Type.Demon);
		list.Add (Monster.Type.Angel);

		return list;
	}

	public static List<Monster.Type> getAllSummonedTypes()
	{
		List<Monster.Type> list = new List<Monster.Type> ();
		for (int i = 0 ; i < Monster.SUMMONED_TOTAL_TYPE ; i++) {
            Monster.Type type = (Monster.Type) ((int)Monster.Type.Bat + i);
			list.Add(type);
		}
		return list;
	}

	/// <summary>
	/// Concatenates monsters, humans, Demon/Angel and summoned creatures in that order; Player and
	/// Unknown are not included.
	/// </summary>
	public static List<Monster.Type> getAllCreatureTypes()
	{
		List<Monster.Type> list = new List<Monster.Type> ();
		
		List<Monster.Type> list1 = Monster.getAllMonsterTypes ();
		foreach (Monster.Type item in list1) {
			list.Add(item);
		}
		
		List<Monster.Type> list2 = Monster.getAllHumanTypes ();
		foreach (Monster.Type item in list2) {
			list.Add(item);
		}

		List<Monster.Type> list3 = Monster.getAllSpecialTypes ();
		foreach (Monster.Type item in list3) {
			list.Add(item);
		}

		List<Monster.Type> list4 = Monster.getAllSummonedTypes ();
		foreach (Monster.Type item in list4) {
			list.Add(item);
		}
		
		return list;
	}

	public static List<Monster> getAllCreatures()
	{
		List<Monster> list = new List<Monster> ();

		List<Monster.Type> typeList = Monster.getAllCreatureTypes ();
		foreach (Monster.Type type in typeList) {
			// Each entry is built without growth randomization or an enemy-type roll, then forced
			// to style 1 and white, so it shows the plain level-1 form of its type.
			Monster item = Monster.getInstance(type, 1, false, false);
			item.style = 1;
			item.displayColor = Color.white;
			list.Add(item);
		}

		return list;
	}

	// 指定怪物等级
	public void assignLevel(int lv, bool bLearnMagic = true)
	{
		// Sets the level absolutely, raising values below 1 to 1, and sets exp to the amount
		// required for that level. Base attributes are recomputed from growth, which discards any
		// random gains from earlier levelUp calls.
		if(lv < 1) lv = 1;

		this.level = lv;

		// 计算所需经验值
		this.exp = Monster.calculateReqExp (lv);
		
		// 角色當前的屬性
		this.baseCon = this.calculateCurrAttr (lv, this.growCon);
		// round(3 + grow * level): growth 2.5 at level 10 gives 28.
		this.baseStr = this.calculateCurrAttr (lv, this.growStr);
		this.baseDex = this.calculateCurrAttr (lv, this.growDex);
		this.baseInte = this.calculateCurrAttr (lv, this.growInte);

		if(bLearnMagic)
		{
			// One magic attempt per 5 levels, so level 23 makes 4 attempts, each gated by
			// attemptLearnMagic's growInte-based chance.
			int times = (lv / Monster.LEARNING_MAGIC_LEVEL_GAP);
			for (int i = 0 ; i < times ; i++) {
				this.attemptLearnMagic();
			}
		}

		this.feedAttr ();
	}

	// 隨機變更分配成長屬性
	public void randomizeGrowAttr()
	{
		// Moves 0.5 growth from one random attribute to another random one, possibly the same, so
		// the total stays unchanged. If the chosen source is below 0.5, nothing moves.
		bool bDecreased = this.decreaseRandomGrowAttr ();
		if (bDecreased) {
			this.increaseRandomGrowAttr();
		}
	}
					
	public bool decreaseRandomGrowAttr()
	{
		bool bTrue = false;
	
		int rnd = Utils.randomInt (4);
		switch (rnd) {
			case 0:
		    	if(this.growCon >= 0.5f) {
					this.growCon -= 0.5f;
					bTrue = true;
				}
				break;
			case 1:
		    	if(this.growStr >= 0.5f) {
					this.growStr -= 0.5f;
					bTrue = true;
				}
				break;
			case 2:
		    	if(this.growDex >= 0.5f) {
					this.growDex -= 0.5f;
					bTrue = true;
				}
				break;
			case 3:
		    	if(this.growInte >= 0.5f) {
					this.growInte -= 0.5f;
					bTrue = true;
				}
				break;
			default:
				break;
		}

		return bTrue;
	}
		
	public void increaseRandomGrowAttr()
	{
		int rnd = Utils.randomInt (4);
		switch (rnd) {
		case 0:
			this.growCon += 0.5f;
			break;
		case 1:
			this.growStr += 0.5f;
			break;
		case 2:
			this.growDex += 0.5f;
			break;
		case 3:
			this.growInte += 0.5f;
			break;
		default:
			break;
		}
	}
	
	// 增加屬性點 امتیاز صفات
	private void increaseBaseAttr()
	{
		// A random per-level gain rolled around each growth rate; see getRandomGrowedAttrPoint.
		baseCon += getRandomGrowedAttrPoint (this.growCon);
		baseStr += getRandomGrowedAttrPoint (this.growStr);
		baseDex += getRandomGrowedAttrPoint (this.growDex);
		baseInte += getRandomGrowedAttrPoint (this.growInte);

		Utils.logFormat (">>> base attributes: [{0},{1},{2},{3}]", this.baseCon, this.baseStr, this.baseDex, this.baseInte);

		// 避免小於初始值
		if(this.baseCon < INIT_BASIC_ATTR)
			this.baseCon = INIT_BASIC_ATTR;
		
		// getRandomGrowedAttrPoint never returns a negative gain, so this floor only lifts base
		// values that were already below 3.
		if(this.baseStr < INIT_BASIC_ATTR)
			this.baseStr = INIT_BASIC_ATTR;
		
		if(this.baseDex < INIT_BASIC_ATTR)
			this.baseDex = INIT_BASIC_ATTR;
		
		if(this.baseInte < INIT_BASIC_ATTR)
			this.baseInte = INIT_BASIC_ATTR;
		
		// 計算當前屬性
		this.feedAttr();
	}

	/// <summary>
	/// Returns a random gain near growRate. The range runs from the whole part to one above it, and
	/// for whole rates it also reaches one below. Examples: 2.5 uses randomIntWithin(2, 3), 2.0
	/// uses (1, 3) and 0.5 uses (0, 1); zero or negative rates give 0.
	/// </summary>
	public static int getRandomGrowedAttrPoint(float growRate)
	{
		if(growRate > 0)
		{
			int growRateMain = (int)(growRate);
			bool bRound = (growRate - growRateMain) > 0;
			
			int rangeMin = growRateMain - (bRound ? 0 : 1);
			int rangeMax = growRateMain + 1;
			return Utils.randomIntWithin(rangeMin, rangeMax);
		}
		
		return 0;
	}

	public void feedAttr(float factor = 1.0f, bool bRemainHpMp = false)
	{
		// Saved so bRemainHpMp can undo the refill that calculateAttributes performs.
		int orgHp = this.hp;
		int orgMp = this.mp;

		float toughFactor = 1.0f;
		// Anger scales all four base attributes by a percentage, so workingPoints 20 means ×1.2
		// and base 30 becomes 36. The factor argument multiplies on top of that.
		Effect effect = this.getEffect(Effect.Type.Anger);
		if(effect != null)
			toughFactor = (100 + effect.workingPoints) / 100.0f;

		this.con = Mathf.RoundToInt(this.baseCon * factor * toughFactor);
		this.str = Mathf.RoundToInt(this.baseStr * factor * toughFactor);
		this.dex = Mathf.RoundToInt(this.baseDex * factor * toughFactor);
		this.inte = Mathf.RoundToInt(this.baseInte * factor * toughFactor);

		// Talent's first pass runs on the four core attributes before the Incr/Decr effects. Its
		// second pass (false) comes later inside calculateAttributes.
		if(this.talent != null)
			this.talent.affectMonster(true);

		// CON 增加
		effect = this.getEffect(Effect.Type.IncrCon);
		if(effect != null)
			this.con += effect.workingPoints;

		// STR 增加
		effect = this.getEffect(Effect.Type.IncrStr);
		if(effect != null)
			this.str += effect.workingPoints;

		// DEX 增加
		effect = this.getEffect(Effect.Type.IncrDex);
		if(effect != null)
			this.dex += effect.workingPoints;

		// INT 增加
		effect = this.getEffect(Effect.Type.IncrInt);
		if(effect != null)
			this.inte += effect.workingPoints;

		// CON 減少
		effect = this.getEffect(Effect.Type.DecrCon);
		if(effect != null)
			this.con -= effect.workingPoints;
		
		// STR 減少
		effect = this.getEffect(Effect.Type.DecrStr);
		if(effect != null)
			this.str -= effect.workingPoints;
		
		// DEX 減少
		effect = this.getEffect(Effect.Type.DecrDex);
		if(effect != null)
			this.dex -= effect.workingPoints;
		
		// INT 減少
		effect = this.getEffect(Effect.Type.DecrInt);
		if(effect != null)
			this.inte -= effect.workingPoints;
		
		// Flat decreases can push attributes negative, so they are floored at 0 before the derived
		// formulas read them.
		if(this.con < 0) this.con = 0;
		if(this.str < 0) this.str = 0;
		if(this.dex < 0) this.dex = 0;
		if(this.inte < 0) this.inte = 0;
		
		// 計算其他數值
		this.calculateAttributes ();

		// Puts back the hp/mp from before the rebuild, so only the maxima change.
		if (bRemainHpMp) {
		    this.hp = orgHp;
		    this.mp = orgMp;
		}
	}

	/// <summary>
	/// With an explicit type, this sets that skill. With Unknown it draws one: Taunt, Healer,
	/// Warlock and Summoner are removed from the general pool, and a FEED_SPECIFIC_SKILL_CHANCE
	/// roll may give a tough monster Taunt or a wise one Healer, Warlock or Summoner. Otherwise the
	/// skill is a uniform pick from the trimmed pool. Non-monsters return early and keep their
	/// current skill unless bSkipCheck is true.
	/// </summary>
	public void feedSkill(Skill.Type aSkillType = Skill.Type.Unknown, bool bSkipCheck = false)
	{
		if (!this.isMonster () && !bSkipCheck)
			return;

		if (aSkillType == Skill.Type.Unknown) {
			List<Skill.Type> list = Skill.getAllTypeList();

			// 把特定的技能拿掉
			list.Remove (Skill.Type.Taunt);
			list.Remove (Skill.Type.Healer);
			list.Remove (Skill.Type.Warlock);
			list.Remove (Skill.Type.Summoner);

			// 依個性而決定特技
	        if (this.isToughMonster())
	        {
	            if (Utils.chance(Monster.FEED_SPECIFIC_SKILL_CHANCE))
	                aSkillType = Skill.Type.Taunt;
	        }
	        else if (this.isWiseMonster())
	        {
	            // 依機率給予 Healer 或 Warlock 或 Summoner
	            if (Utils.chance(Monster.FEED_SPECIFIC_SKILL_CHANCE))
	            {
	                int rnd = Utils.randomInt(3);

	                switch (rnd % 3)
	                {
	                    case 0:
	                        aSkillType = Skill.Type.Healer;
	                        break;
	                    case 1:
	                        aSkillType = Skill.Type.Warlock;
	                        break;
	                    case 2:
	                        aSkillType = Skill.Type.Summoner;
	                        break;
	                }
	            }
	        }

	        // not match
			if(aSkillType == Skill.Type.Unknown)
			{
				// else 隨機給與特技
				int count = list.Count;
				int index = Utils.randomInt(count);
				
				aSkillType = list[index];
			}
		}
		
		// The Skill instance is rebuilt on each call and bound to this creature.
		this.skillType = aSkillType;
		this.skill = Skill.getInstance (this.skillType, this);
	}

	// 根據類型額外修改 (影響之後計算的數值)
	private void adjustAttributes()
	{
		// 小BOSS 的 HP 多 兩倍 غول کوچک جان دوبرابر
		if(this.isHuman(false) && !this.isBoss && this.isSmallBoss)
		{
			// Human small bosses that are not full bosses get double max HP. This runs before the
			// gear, talent and skill modifiers, so only the attribute-based HP is doubled: 300
			// becomes 600 before gear bonuses are added.
			this.hp = this.maxHp = this.maxHp * 2;
		}
	}
	
	// Calculate sub-attributes and effected attributes
	public void calculateAttributes()
	{
		// Gear's affectMonsterBasicAttributes runs before the formulas below, so anything it
		// changes in con/str/dex/inte feeds into hp, damage, AC and the rest.
		if(this.weapon != null)
			this.weapon.affectMonsterBasicAttributes (this);
		
		foreach (Armor item in this.armors.Values) {
			item.affectMonsterBasicAttributes(this);
		}
	
		// 當前血量
		this.hp = this.maxHp = Monster.calculateHp(this.con, this.str, this.dex, this.inte);
		// 當前魔力
		this.mp = this.maxMp = Monster.calculateMana(this.inte);
		
		// 傷害值
		this.dmgMin = this.dmgMax = Monster.calculateDamage(this.str);
		
		// 攻击精确度
		this.r_accuracy = Monster.INIT_ACCURACY;

		// 攻擊速度
		this.calculateAttackSpeed (1000);
		
		// 行走速度
		this.r_moveSpeed = Monster.calculateMoveSpeed (this.dex);
		
		// elemental damage
		this.fireDmg = this.iceDmg = this.lightningDmg = this.poisonDmg = 0;
		
		// 攻擊距離
		this.attackRange = 0;
		
		// 致命一擊率
		this.r_criticalChance = this.calculateCriticalHitRate(this.dex);
		
		// 暈眩機率
		this.r_stunChance = 0;
		
		// 驚嚇機率
		this.r_fearChance = 0;
		
		// 護甲
		this.ac = this.calculateAC(this.con, this.str, this.dex);
		
		// 閃避機率
		this.r_dodgeChance = this.calculateDodgeRate(this.dex);
		
		// 魔法抗性
		this.r_fireResist = this.r_iceResist = this.r_lightningResist = this.r_poisonResist = calculateMagicResist(this.inte);

		// extra exp
		this.r_extraExp = 0;
		
		// others
		this.regenHp = 0;
		this.regenMp = 0;
		this.lifeSteal = 0;
		this.absorbMp = 0;
		this.absorbCon = 0;
		this.absorbStr = 0;
		this.absorbDex = 0;
		this.absorbInt = 0;
		this.breakArmorPts = 0;
		this.magicalShieldPts = 0;
		this.r_slowEffect = 0;
		this.r_curseEffect = 0;
		this.r_knockbackChance = 0;
		this.r_physicalDmgReflection = 0;
		this.r_magicDmgReflection = 0;
		this.r_extraDestMagicPower = 0;
		this.r_extraPosMagicPower = 0;
		this.r_extraSumMagicPower = 0;
		
		// Order after the reset: human small-boss HP doubling, then weapon and armor modifiers,
		// then the talent's second pass, then the skill, and finally the caps in checkLimitation.
		// The caps therefore apply to the totals from all sources.
		this.adjustAttributes();
		
		if(this.weapon != null)
			this.weapon.affectMonster (this);
		
		foreach (Armor item in this.armors.Values) {
			item.affectMonster(this);
		}
		
		if(this.talent != null)
			this.talent.affectMonster(false);
		
		if(this.skill!= null)
			this.skill.affectMonster ();

		// limitation
		this.checkLimitation ();
	}

	// 檢查是否超過最大值
	private void checkLimitation()
	{
		// 攻击精确度
		if(this.r_accuracy > 3000)
			this.r_accuracy = 3000;
		
		// 致命一擊率
		if(this.r_criticalChance > MAX_CRITICAL_HIT)
			this.r_criticalChance = MAX_CRITICAL_HIT;
		
		// 暈眩機率
		if(this.r_stunChance > MAX_STUN_RATE)
			this.r_stunChance = MAX_STUN_RATE;
		
		// 閃避機率
		if(this.r_dodgeChance > MAX_DODGE_RATE)
			this.r_dodgeChance = MAX_DODGE_RATE;
		
		// 魔法抗性
		if(this.r_fireResist > MAX_RESISTANCE)
			this.r_fireResist = MAX_RESISTANCE;
		// Only upper bounds are enforced here. AC is left uncapped and is bounded later in
		// getActualAC.
		if(this.r_iceResist > MAX_RESISTANCE)
			this.r_iceResist = MAX_RESISTANCE;
		if(this.r_lightningResist > MAX_RESISTANCE)
			this.r_lightningResist = MAX_RESISTANCE;
		if(this.r_poisonResist > MAX_RESISTANCE)
			this.r_poisonResist = MAX_RESISTANCE;

		// extra exp
		if(this.r_extraExp > 3000)
			this.r_extraExp = 3000;
	}

	public float getDestructiveMagicFactor()
	{
		// Turns a per-thousand bonus into a multiplier: r_extraDestMagicPower 300 gives 1.3.
		return 1.0f + this.r_extraDestMagicPower / 1000.0f ;
	}
	
	public float getPositiveeMagicFactor()
	{
		return 1.0f + this.r_extraPosMagicPower / 1000.0f ;
	}

	public float getSummonMagicFactor()
	{
		return 1.0f + this.r_extraSumMagicPower / 1000.0f ;
	}
	
	/// <summary>
	/// Gives a boss human its fixed build: overwritten growth rates, a forced skill, a dream-type
	/// weapon and all 8 armor slots with set affixes, rarity and strength multiplier, plus 3 or 4
	/// potions. Wizard, Priest, Lord and King also learn a set of magics. Items go in through
	/// feedItem, whose level check is waived only for bosses, so setAsBoss must be called first.
	/// Non-human types match no case. The trailing assignLevel(level, false) rebuilds base
	/// attributes from the new growth without extra magic attempts and ends in feedAttr.
	/// </summary>
	public void feedBossAttrAndItems()
	{
		// 設定較高級的武器
		int weaponLevel = this.level / 10 + 1;
		// Gear level is level / 10 + 1, capped at Weapon.MAX_LEVEL, and potion level is level / 20
		// + 1, capped at 5; level 45 gives gear level 5 and potion level 3.
		if(weaponLevel > Weapon.MAX_LEVEL)
			weaponLevel = Weapon.MAX_LEVEL;
		
		// 設定較高級的藥水
		int potionLevel = this.level / 20 + 1;
		if(potionLevel > 5)
			potionLevel = 5;
		
		Weapon.Type dreamType = this.dreamWeapon;

		// Rank among bosses runs from Swordman 1 to King 9. DFRate = 1 + 0.17 * rank becomes both
		// the main and sub attribute factor on every boss item: Swordman 1.17, Knight 1.85, King
		// 2.53.
		int DFIndex = (int)this.type - (int)Type.Swordman + 1;
		float DFRate = 1.0f + DFIndex * 0.17f;

		switch (this.type)
		{
			case Type.Swordman: // 劍士頭目
				Item.Quality qualitySM = Item.Quality.Rare;
				
				// Boss growth replaces whatever the prototype or randomization gave, and the final
				// assignLevel uses these values.
				this.growCon = 5.0f;
				this.growStr = 2.5f;
				this.growDex = 2.5f;
				this.growInte = 0.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Berserk, true);

				// 武器
				Weapon swordWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				swordWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				swordWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				swordWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				swordWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				// Items are created at Normal quality and then given the boss quality.
				// reCalculateAttributes comes after the quality and factor assignments so the
				// recalculation sees them.
				swordWeapon.quality = qualitySM;
				swordWeapon.mainAttrFactor = swordWeapon.subAttrFactor = DFRate;
				swordWeapon.reCalculateAttributes();
				swordWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S") + swordWeapon.getDefaultName();
				// Boss gear starts at half of its maximum durability, using integer division.
				swordWeapon.durability = swordWeapon.maxDurability / 2;
				this.feedItem(swordWeapon);

				// 護甲
				for (int i = 0; i < 8; i++) {
					// The 8 armor slots are the consecutive Armor.Type values starting at Body.
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraStr);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.quality = qualitySM;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualitySM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Revive, potionLevel, qualitySM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Pink, potionLevel, qualitySM, false));

				break;

			case Type.Guard: // 衛兵隊長
				Item.Quality qualityGD = Item.Quality.Rare;

				this.growCon = 7.0f;
				this.growStr = 2.0f;
				this.growDex = 2.0f;
				this.growInte = 0.0f;

				// 特技
				this.feedSkill(Skill.Type.Anger, true);

				// 武器
				Weapon guardWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				guardWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				guardWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				guardWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				guardWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				guardWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				guardWeapon.quality = qualityGD;
				guardWeapon.mainAttrFactor = guardWeapon.subAttrFactor = DFRate;
				guardWeapon.reCalculateAttributes();
				guardWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + guardWeapon.getDefaultName();
				guardWeapon.durability = guardWeapon.maxDurability / 2;
				this.feedItem(guardWeapon);

				// 護甲
				for (int i = 0; i < 8; i++) {

					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard

					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.ExtraCon);
					item.feedNewAttr(ItemAttr.Type.ExtraCon);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.quality = qualityGD;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}
				
				// 道具
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityGD, false));
				this.feedItem(Potion.getInstance(Potion.Type.Revive, potionLevel, qualityGD, false));
				this.feedItem(Potion.getInstance(Potion.Type.Green_Teal, potionLevel, qualityGD, false));
				this.feedItem(Potion.getInstance(Potion.Type.Green_Teal, potionLevel, qualityGD, false));
				
				break;

			case Type.Pikeman: // 狂戰士
				Item.Quality qualityPM = Item.Quality.Rare;

				this.growCon = 6.0f;
				this.growStr = 3.0f;
				this.growDex = 3.0f;
				this.growInte = 0.0f;
				
				// 特技
				this.feedSkill(Skill.Type.WarStomp, true);
				
				// 武器
				Weapon pikeWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				pikeWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				pikeWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				pikeWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				pikeWeapon.feedNewAttr(ItemAttr.Type.LightningDmg);
				pikeWeapon.feedNewAttr(ItemAttr.Type.LightningDmg);
				pikeWeapon.quality = qualityPM;
				pikeWeapon.mainAttrFactor = pikeWeapon.subAttrFactor = DFRate;
				pikeWeapon.reCalculateAttributes();
				pikeWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + pikeWeapon.getDefaultName();
				pikeWeapon.durability = pikeWeapon.maxDurability / 2;
				this.feedItem(pikeWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraStr);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.quality = qualityPM;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}
				
				// 道具 (Red/Blue, Red/Blue, Yellow/Pink, Green/Teal)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityPM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityPM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Yellow_Pink, potionLevel, qualityPM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Green_Teal, potionLevel, qualityPM, false));
				
				break;
				
			case Type.Bowman: // 弓箭暗殺手
				// From Bowman upward the boss quality is Epic instead of Rare.
				Item.Quality qualityBM = Item.Quality.Epic;

				this.growCon = 6.0f;
				this.growStr = 2.0f;
				this.growDex = 5.0f;
				this.growInte = 0.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Invisible, true);
				
				// 武器
				Weapon bowWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				bowWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				bowWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				bowWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				bowWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				bowWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				bowWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				bowWeapon.quality = qualityBM;
				bowWeapon.mainAttrFactor = bowWeapon.subAttrFactor = DFRate;
				bowWeapon.reCalculateAttributes();
				bowWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + bowWeapon.getDefaultName();
				bowWeapon.durability = bowWeapon.maxDurability / 2;
				this.feedItem(bowWeapon);

				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraDex);
					item.feedNewAttr(ItemAttr.Type.ExtraDex);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.quality = qualityBM;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具 (Red/Blue, Red/Blue, Yellow/Pink, Yellow/Pink)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityBM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityBM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Yellow_Pink, potionLevel, qualityBM, false));
				this.feedItem(Potion.getInstance(Potion.Type.Yellow_Pink, potionLevel, qualityBM, false));
				
				break;
				
			case Type.Knight: // 騎士團長
				Item.Quality qualityKT = Item.Quality.Epic;

				this.growCon = 6.0f;
				this.growStr = 5.0f;
				this.growDex = 4.0f;
				this.growInte = 2.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Batter, true);
				
				// 武器
				Weapon knightWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				knightWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				knightWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				knightWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				knightWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				knightWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				knightWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				knightWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				knightWeapon.quality = qualityKT;
				knightWeapon.mainAttrFactor = knightWeapon.subAttrFactor = DFRate;
				knightWeapon.reCalculateAttributes();
				knightWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + knightWeapon.getDefaultName();
				knightWeapon.durability = knightWeapon.maxDurability / 2;
				this.feedItem(knightWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraCon);
					item.feedNewAttr(ItemAttr.Type.ExtraStr);
					item.feedNewAttr(ItemAttr.Type.ExtraDex);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.quality = qualityKT;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具 (Red/Blue, Yellow/Pink, White, Giant)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityKT, false));
				this.feedItem(Potion.getInstance(Potion.Type.Yellow_Pink, potionLevel, qualityKT, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityKT, false));
				this.feedItem(Potion.getInstance(Potion.Type.Giant, potionLevel, qualityKT, false));
				
				break;
				
			case Type.Wizard: // 魔法師
				Item.Quality qualityWZ = Item.Quality.Epic;

				this.growCon = 4.0f;
				this.growStr = 0.0f;
				this.growDex = 3.0f;
				this.growInte = 8.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Warlock, true);
				
				// attempt to learn magics up to max level
				this.magics.Clear();
				// After the magic list is cleared, five passes raise each listed magic by one
				// level per pass whenever learnMagic allows it, up to level 5. Example: with
				// growInte 8 at level 45 each magic reaches level 3, because level 4 requires
				// level 60.
				for(int i = 0; i < 5; ++i) {
					this.learnMagic(Magic.Type.Arrow_Rain);
					this.learnMagic(Magic.Type.Chain_Lightning);
					this.learnMagic(Magic.Type.Icicle);
					this.learnMagic(Magic.Type.Meteor);
					this.learnMagic(Magic.Type.Swarm);
					this.learnMagic(Magic.Type.Cure_Chain);
					this.learnMagic(Magic.Type.Summon_Bat);
					this.learnMagic(Magic.Type.Summon_Imp);
					this.learnMagic(Magic.Type.Summon_Hellhound);
					this.learnMagic(Magic.Type.Summon_Dragon);
				}
				
				// 武器
				Weapon wizWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				wizWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				wizWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				wizWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				wizWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				wizWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				wizWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				wizWeapon.feedNewAttr(ItemAttr.Type.LightningDmg);
				wizWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				wizWeapon.quality = qualityWZ;
				wizWeapon.mainAttrFactor = wizWeapon.subAttrFactor = DFRate;
				wizWeapon.reCalculateAttributes();
				wizWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + wizWeapon.getDefaultName();
				wizWeapon.durability = wizWeapon.maxDurability / 2;
				this.feedItem(wizWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.RegenMp);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraInt);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.quality = qualityWZ;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具 (Red/Blue, Red/Blue, White, Revive)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityWZ, false));
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityWZ, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityWZ, false));
				this.feedItem(Potion.getInstance(Potion.Type.Revive, potionLevel, qualityWZ, false));
				
				break;
				
			case Type.Priest: // 女祭司
				Item.Quality qualityPT = Item.Quality.Epic;

				this.growCon = 6.0f;
				this.growStr = 0.5f;
				this.growDex = 2.5f;
				this.growInte = 7.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Healer, true);
				
				// attempt to learn magics up to max level
				this.magics.Clear();
				// Same five-pass scheme. growInte 7 allows level 5 once the boss is level 80 or
				// higher.
				for(int i = 0; i < 5; ++i) {
					this.learnMagic(Magic.Type.Arrow_Rain);
					this.learnMagic(Magic.Type.Cure_Chain);
					this.learnMagic(Magic.Type.Heal);
					this.learnMagic(Magic.Type.Rejuvenation);
                    this.learnMagic(Magic.Type.Resurrect);
					this.learnMagic(Magic.Type.Summon_Imp);
				}
				
				// 武器
				Weapon priWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				priWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				priWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				priWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				priWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				priWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				priWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				priWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				priWeapon.feedNewAttr(ItemAttr.Type.LightningDmg);
				priWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				priWeapon.quality = qualityPT;
				priWeapon.mainAttrFactor = priWeapon.subAttrFactor = DFRate;
				priWeapon.reCalculateAttributes();
				priWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + priWeapon.getDefaultName();
				priWeapon.durability = priWeapon.maxDurability / 2;
				this.feedItem(priWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.RegenMp);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraInt);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.quality = qualityPT;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具 (Red/Blue, White, White, Revive)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityPT, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityPT, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityPT, false));
				this.feedItem(Potion.getInstance(Potion.Type.Revive, potionLevel, qualityPT, false));
				
				break;
				
			case Type.Lord: // 領主大人
				Item.Quality qualityLD = Item.Quality.Epic;

				this.growCon = 7.0f;
				this.growStr = 5.0f;
				this.growDex = 6.0f;
				this.growInte = 2.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Charm, true);
				
				// attempt to learn magics up to max level
				this.magics.Clear();
				// Lord's growInte of 2 caps these magics at level 2 whatever the boss level,
				// because ceil(growInte) must be at least the next level.
				for(int i = 0; i < 5; ++i) {
					this.learnMagic(Magic.Type.Swarm);
					this.learnMagic(Magic.Type.Heal);
					this.learnMagic(Magic.Type.Summon_Hellhound);
				}

				// 武器
				Weapon loadWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				loadWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				loadWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				loadWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				loadWeapon.quality = qualityLD;
				loadWeapon.mainAttrFactor = loadWeapon.subAttrFactor = DFRate;
				loadWeapon.reCalculateAttributes();
				loadWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + loadWeapon.getDefaultName();
				loadWeapon.durability = loadWeapon.maxDurability / 2;
				this.feedItem(loadWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.RegenMp);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.ExtraCon);
					item.feedNewAttr(ItemAttr.Type.ExtraDex);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.quality = qualityLD;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}

				// 道具 (Red/Blue, Yellow/Orange, White, Giant)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityLD, false));
				this.feedItem(Potion.getInstance(Potion.Type.Yellow_Orange, potionLevel, qualityLD, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityLD, false));
				this.feedItem(Potion.getInstance(Potion.Type.Giant, potionLevel, qualityLD, false));
				
				break;
				
			case Type.King: // 國王殿下
				Item.Quality qualityKG = Item.Quality.Epic;

				this.growCon = 8.0f;
				this.growStr = 6.0f;
				this.growDex = 6.0f;
				this.growInte = 3.0f;
				
				// 特技
				this.feedSkill(Skill.Type.Illusion, true);
				
				// attempt to learn magics up to max level
				this.magics.Clear();
				// King's growInte of 3 allows level 3 at most, which is reached from level 40.
				for(int i = 0; i < 5; ++i) {
					this.learnMagic(Magic.Type.Arrow_Rain);
					this.learnMagic(Magic.Type.Heal);
					this.learnMagic(Magic.Type.Rejuvenation);
					this.learnMagic(Magic.Type.Summon_Dragon);
				}
				
				// 武器
				Weapon kingWeapon = Weapon.getInstance(dreamType, weaponLevel, Item.Quality.Normal, false);
				kingWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				kingWeapon.feedNewAttr(ItemAttr.Type.CriticalChance);
				kingWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				kingWeapon.feedNewAttr(ItemAttr.Type.LifeSteal);
				kingWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				kingWeapon.feedNewAttr(ItemAttr.Type.StunChance);
				kingWeapon.feedNewAttr(ItemAttr.Type.FireDmg);
				kingWeapon.feedNewAttr(ItemAttr.Type.IceDmg);
				kingWeapon.feedNewAttr(ItemAttr.Type.LightningDmg);
				kingWeapon.feedNewAttr(ItemAttr.Type.PoisonDmg);
				kingWeapon.quality = qualityKG;
				kingWeapon.mainAttrFactor = kingWeapon.subAttrFactor = DFRate;
				kingWeapon.reCalculateAttributes();
				kingWeapon.name = this.getName() + Utils.getString("S_SOMEONE_S")  + kingWeapon.getDefaultName();
				kingWeapon.durability = kingWeapon.maxDurability / 2;
				this.feedItem(kingWeapon);
				
				// 護甲
				for (int i = 0; i < 8; i++) {
					
					Armor.Type armorType = (Armor.Type)((int)Armor.Type.Body + i);
					Armor item = Armor.getInstance(armorType, weaponLevel, Item.Quality.Normal, false); // 20151223 Item.Quality.Rare -> Normal, rare becomes too hard
					
					item.feedNewAttr(ItemAttr.Type.RegenHp);
					item.feedNewAttr(ItemAttr.Type.RegenMp);
					item.feedNewAttr(ItemAttr.Type.ExtraCon);
					item.feedNewAttr(ItemAttr.Type.ExtraStr);
					item.feedNewAttr(ItemAttr.Type.ExtraDex);
					item.feedNewAttr(ItemAttr.Type.DodgeChance);
					item.feedNewAttr(ItemAttr.Type.FireResist);
					item.feedNewAttr(ItemAttr.Type.IceResist);
					item.feedNewAttr(ItemAttr.Type.LightningResist);
					item.feedNewAttr(ItemAttr.Type.PoisonResist);
					item.quality = qualityKG;
					item.mainAttrFactor = item.subAttrFactor = DFRate;
					item.reCalculateAttributes();
					item.name = this.getName() + Utils.getString("S_SOMEONE_S")  + item.getDefaultName();
					item.durability = item.maxDurability / 2;
					this.feedItem(item);
				}
				
				// 道具 (Red/Blue, Green/Teal, White, Giant)
				this.feedItem(Potion.getInstance(Potion.Type.Red_Blue, potionLevel, qualityKG, false));
				this.feedItem(Potion.getInstance(Potion.Type.Green_Teal, potionLevel, qualityKG, false));
				this.feedItem(Potion.getInstance(Potion.Type.White, potionLevel, qualityKG, false));
				this.feedItem(Potion.getInstance(Potion.Type.Giant, potionLevel, qualityKG, false));
				
				break;
		}

		// adjust again (because attributes have been feeded)
		this.assignLevel (this.level, false);
	}


	/// <summary>
	/// Equips a regular human enemy with a guaranteed dream-type weapon, each of the 8 armor slots
	/// with probability dice, and each of the MAX_POTIONS potion slots with probability
	/// feedPotionRate. Gear and potion levels follow the same formula as for bosses. Higher ranks
	/// get better odds and quality. Special enemies get Epic quality, doubled odds with armor odds
	/// of at least 70, and stronger stat factors. The method ends with feedAttr because feedItem
	/// does not recompute.
	/// </summary>
	public void feedHumanItems()
	{
		// 設定較高級的武器
		int weaponLevel = this.level / 10 + 1;
		if(weaponLevel > Weapon.MAX_LEVEL)
			weaponLevel = Weapon.MAX_LEVEL;
		
		// 設定較高級的藥水
		int potionLevel = this.level / 20 + 1;
		if(potionLevel > 5)
			potionLevel = 5;
		
		Item.Quality quality = Item.Quality.Normal;

		// dice: chance of each armor, feedPotionRate: chance of each potion
		int dice = 20;
		int feedPotionRate = 5;
		switch (this.type) {
			
		case Type.Swordman: // 劍士
			dice = 20;
			feedPotionRate = 5;
			break;
		case Type.Guard:
			dice = 50;
			feedPotionRate = 5;
			break;
		case Type.Pikeman:
			dice = 20;
			feedPotionRate = 5;
			break;
		case Type.Bowman:
			dice = 20;
			feedPotionRate = 10;
			break;
		case Type.Knight:
			dice = 60;
			feedPotionRate = 10;
			
			quality = Item.Quality.Magic;
			break;
		case Type.Wizard:
			dice = 40;
			feedPotionRate = 15;
			quality = Item.Quality.Magic;
			break;
		case Type.Priest:
			dice = 40;
			feedPotionRate = 20;
			quality = Item.Quality.Magic;
			break;
		case Type.Lord:
			dice = 80;
			feedPotionRate = 25;
			
			quality = Item.Quality.Rare;
			break;
		case Type.King:
			dice = 100;
			feedPotionRate = 30;
			
			quality = Item.Quality.Epic;
			break;
		}

		// Example: a special Swordman goes from 20/5 to 40/10, and its armor odds are then raised
		// to 70; a special King reaches 200/60.
		if(this.enemyType != EnemyType.Normal){
			quality = Item.Quality.Epic;
			
			dice *= 2;
			feedPotionRate *= 2;
			
			// at least 70
			if(dice < 70)
				dice = 70;
		}
		
		Weapon wep = Weapon.getInstance(this.dreamWeapon, weaponLevel, quality, true);
		if (this.enemyType != EnemyType.Normal) {
			// 特殊敵人的武器和護甲比一般敵人強壯些
			float factorWp = Utils.randomWithin (1.2f, 1.5f);
			// The weapon and armor of a special enemy get a random strength factor between 1.2 and
			// 1.5. Armor also gains extra HP, HP regeneration and dodge affixes.
			wep.mainAttrFactor = wep.subAttrFactor = factorWp;
		}
		this.feedItem (wep);
		
		for (int i = 0; i < 8; i++) {
			if (Utils.chance (dice)) {
				Armor.Type armorType = Armor.Type.Body + i ;
				Armor item = Armor.getInstance (armorType, weaponLevel, quality, true);
				if (this.enemyType != EnemyType.Normal) {
					// higher armor attr for special enemy
					float factorAm = Utils.randomWithin (1.2f, 1.5f);
					item.mainAttrFactor = item.subAttrFactor = factorAm;
					// feed extra MaxHp
					item.feedNewAttr (ItemAttr.Type.ExtraHp);
					item.feedNewAttr (ItemAttr.Type.RegenHp);
					item.feedNewAttr (ItemAttr.Type.DodgeChance);
				}
				this.feedItem (item);
			}
		}
		
		// Potions are requested with type Unknown, and feedItem puts each new one at the front of
		// the list.
		for (int i = 0; i < Monster.MAX_POTIONS; i++) {
            if (Utils.chance (feedPotionRate)) {
                Potion pt = Potion.getInstance (Potion.Type.Unknown, potionLevel, quality, false);
                this.feedItem (pt);
            }
		}
		this.feedAttr ();
	}
	
	// 是否適合穿戴
	public bool isAbleToEquipItem(Item item)
	{
		// Bosses may equip anything; other creatures need a level at least as high as the item's
		// required level.
		int reqLv = item.getRequiredLevel ();
        return (this.level >= reqLv || this.isBoss);
	}
	
	// 依據條件選出需用的道具
	public Item getAWishedItem()
	{
		// Builds a list of candidate upgrades. The weapon is a candidate if there is none, or if
		// the current one is below level / 10 + 1 and not Epic; each armor slot follows the same
		// rule. Each empty potion slot adds a potion at level / 20 + 1. Candidates the creature
		// cannot equip are dropped, and a shuffled pick is returned, or null when nothing
		// qualifies. Example: at level 35 the target level is 4, so a level-3 Rare sword is
		// replaced but an Epic one is not.
		List<Item> list = new List<Item> ();
		
		// weapon
		int wepLv = this.level / 10 + 1;
		if(this.weapon == null || (this.weapon != null && this.weapon.level < wepLv && this.weapon.quality != Item.Quality.Epic))
		{
			Weapon wep = Weapon.getInstance(this.dreamWeapon, wepLv, Item.Quality.Normal, false);
			
			if(this.isAbleToEquipItem((Item)wep))
				list.Add((Item)wep);
		}
		
		// armors
		for (int i = 0; i < 8; i++) {
			Armor.Type type = Armor.Type.Body + i;
			
			Armor item = this.getArmor(type);
			if(item == null || (item != null && item.level < wepLv && item.quality != Item.Quality.Epic))
			{
			    item = Armor.getInstance(type, wepLv, Item.Quality.Normal, false);
				if(this.isAbleToEquipItem((Item)item))
				    list.Add((Item)item);
			}
		}
		
		// potions
		wepLv = this.level / 20 + 1;
		for (int i = 0; i < Monster.MAX_POTIONS; i++) {
			Potion pt = this.getPotion(i);
			
			if(pt == null)
			{
				pt = Potion.getInstance(Potion.Type.Unknown, wepLv, Item.Quality.Normal, false);
				if(this.isAbleToEquipItem((Item)pt))
					list.Add((Item)pt);
			}
		}
		
		// choose one of the list
		if(list.Count > 0)
		{
			Utils.shuffle(list);
			return list[0];
		}
		
		return null;
	}

	// 判斷道具的價值是否比現有的高
	public bool checkItemValue(Item item)
	{
		// Decides whether an item is worth at least as much as what is equipped. Potions always
		// qualify. A weapon's value is its price times the familiarity factor, an armor's value is
		// its plain price, and each is compared with the item in the same slot. An empty slot
		// counts as 0, and a tie also returns true. Example: a new axe worth 100 × Favorite 1.25 =
		// 125 against a current sword worth 120 × Terrible 0.75 = 90 returns true.
		if (item == null) {
			this.logWarning ("item is null!!");
			return false;
		}
		
		if (item.isPotion) // 藥水一定是感興趣的
			return true;

		// 武器喜好係數
		float hasScale = 1.0f;
		if (item.isWeapon) {
			Weapon wep = (Weapon)item;
			hasScale = this.getWeaponFamiliarFactor (wep);
		}
		
		// 物品評估
		int price = item.evalPrice(false);

		// 物品價值
		float itemValue = price * hasScale;

		// 現有道具的價值
		float currValue = 0;
		if (item.isWeapon) {
			if (this.weapon != null) {
				hasScale = this.getWeaponFamiliarFactor (this.weapon);
				price = this.weapon.evalPrice(false);
				currValue = price * hasScale;
			}
		} else if (item.isArmor) {
			Armor tgt = (Armor)item;
			Armor orgItem = this.getArmor(tgt.type);
			if(orgItem != null)
			{
				hasScale = 1.0f;
				price = orgItem.evalPrice(false);
				currValue = price * hasScale;
			}
		}

		this.log("item value: " + itemValue + ", currValue: " + currValue);
		
		// 道具價值大於等於現有道具價值
		return itemValue >= currValue;
	}

	// 裝上道具
	public void feedItem(Item item)
	{
		// Equips an item after the level check. A weapon replaces the current one, an armor
		// replaces whatever is in its slot, and a potion goes to the front of the list. When the
		// list already holds MAX_POTIONS, only a recommended potion gets in, and it evicts the
		// last one. The method never recomputes attributes, so callers run feedAttr afterwards.
		if(item != null)
		{
			if(this.isAbleToEquipItem(item))
			{
				item.bHasOwner = true;
				item.owner = this;

				if(item.isWeapon) {
					Weapon wpn = item as Weapon;
					this.weapon = wpn;
				}
				else if(item.isArmor) {
					Armor art = item as Armor;
					this.setArmor(art.type, art);
				}
				else if(item.isPotion) {
					if(this.isAbleToCarryMorePotions()) {
						Potion potion = item as Potion;
						this.potions.Insert(0, potion);	// add to the front
					}
					else if(item.bRecommended)
					{
						Potion potion = item as Potion;
						this.potions.RemoveAt(this.potions.Count - 1);	// remove the last potion
						this.potions.Insert(0, potion);	// add to the front
					}
					else {
						// 已經持有滿藥水了
						this.log("monster's potions is already in maximum.");
					}
				}
			}
			else
			{
				// 不適合穿戴
				this.log ("[" + this.getName() + "] the item level is too high... req lv: " + item.getRequiredLevel());
			}
        }
		else {
			this.logWarning("the item parameter is null!");
		}
	}

	// 判斷是否能獲取經驗
	public bool isLevelExceed()
	{
		// True at MAX_LEVEL, or when the creature is 5 or more levels above the player; with the
		// player at level 20, a level-25 creature is blocked.
		if(this.level >= MAX_LEVEL)
			return true;

		int gdLv = GameData.instance.getPlayerLevel();
		return (this.level - gdLv >= 5);
	}
	
	// 增加經驗值
	public int increaseExp(int val)
	{
		if(this.isLevelExceed())
			return 0;

		// Per-thousand exp bonus: r_extraExp 250 turns 40 into 50. The returned amount is the
		// bonus-adjusted value.
		if(this.r_extraExp > 0)
		{
			float coe = 1.0f + this.r_extraExp / 1000.0f ;
			val = Mathf.RoundToInt(val * coe);
		}

		this.exp += val;

		if(this.exp > 99999999)
			this.exp = 99999999;

		return val;
	}

	// 取得升級所需經驗值 (需求經驗值 - 當前經驗值)
	public int getNextLvDiffExp()
	{
		// Exp still missing for the next level; at level 1 with exp 1 this is 129 - 1 = 128.
		int needExp = Monster.calculateReqExp(level + 1);
		return needExp - exp;
	}
	// 取得升級所需經驗值 (需求經驗值 - 當前等級需求經驗值)
	public int getTotalNextLvDiffExp()
	{
		// Width of the current level band; at level 1 it is 129 - 1 = 128.
		int needExp1 = Monster.calculateReqExp(level);
		int needExp2 = Monster.calculateReqExp(level + 1);
		return needExp2 - needExp1;
	}

	// 檢查是否可升級
	public bool levelUp()
	{
		// Advances at most one level per call, so a large exp gain needs repeated calls until this
		// returns false. Each level adds random base gains and runs feedAttr. Monsters also get a
		// LEARN_NEW_MAGIC_CHANCE_WHEN_LEVELUP roll for a magic attempt.
		int reqExp = Monster.calculateReqExp (this.level + 1);
		if(this.exp >= reqExp && this.level < MAX_LEVEL)
		{
			++this.level;
			
			// 基礎屬性增加
			this.increaseBaseAttr();

			if(this.isMonster(false))
			{
				// 有機會學到新魔法
				if (Utils.chance (Monster.LEARN_NEW_MAGIC_CHANCE_WHEN_LEVELUP))
					this.attemptLearnMagic();
			}
			
			return true;
		}
		return false;
	}

	// 是否可多放一個藥水
	public bool isAbleToCarryMorePotions()
	{
		int count = this.potions.Count;
		return count < Monster.MAX_POTIONS;
	}

	// 拿掉武器
	public void removeWeapon()
	{
		// None of the remove and clear helpers below recompute attributes; call feedAttr
		// afterwards so the change shows in the stats.
		this.weapon = null;
	}

	// 拿掉防具
	public void removeArmor(Armor.Type type)
	{
		this.armors.Remove (type);
	}

	// 清除防具
	public void clearArmors()
	{
		this.armors.Clear ();
	}

	// 拿掉藥水
	public void removePotion(int index)
	{
		// List.RemoveAt throws for an index outside the list.
		this.potions.RemoveAt (index);
	}

	// 拿掉藥水
	public void removePotion(Potion pt)
	{
		this.potions.Remove (pt);
	}

	// 清除藥水
	public void clearPotions()
	{
		this.potions.Clear ();
	}

	public void setArmor(Armor.Type type, Armor arm)
	{
		// The indexer assignment replaces any armor already in the slot.
		this.armors [type] = arm;
	}

	public Armor getArmor(Armor.Type type)
	{
		Armor obj = null;
		if(this.armors.ContainsKey(type))
		{
			obj = this.armors[type];
		}
		
		return obj;
	}

	public Potion getPotion(int index)
	{
		// Returns null for an index at or past the end, which getAWishedItem treats as an empty
		// potion slot.
		if(index < this.potions.Count)
		{
			return this.potions[index];
		}
		
		return null;
	}

	// 成長屬性 (總和)
	public float getTotalGrowlPoints()
	{
		return this.growCon + this.growStr + this.growDex + this.growInte;
	}

	// 很厲害的怪物會有火燄標記
	public static Sprite getStrongerIconSprite()
	{
		return Utils.getSpriteFromSheet ("icon_stronger");
	}

	public static Sprite getSuperIconSprite()
	{
		return Utils.getSpriteFromSheet ("icon_super");
	}
	
	/// <summary>
	/// Only regular monsters count. A growth total of 5.5 is stronger but not super, and a total of
	/// 6 or more is both.
	/// </summary>
	public bool isStronger()
	{
		float totalPoints = this.getTotalGrowlPoints ();
		return (this.isMonster(false) && totalPoints > 5);
	}
	
	public bool isSuper()
	{
		float totalPoints = this.getTotalGrowlPoints ();
		return (this.isMonster(false) && totalPoints >= 6);
	}

	public bool isPlayer()
	{
		return (this.type == Type.Player);
	}

	public bool isMonster(bool bIncludeTransformed = false)
	{
		return Monster.isMonsterType(this.type, bIncludeTransformed);
	}

	public static bool isMonsterType(Monster.Type aType, bool bIncludeTransformed = false)
	{
		// A range test on the numeric values, from 1 up to but not including 1001. With
		// bIncludeTransformed, Demon also counts; isHumanType does the same for Angel.
		if(aType >= Monster.Type.Orc && aType < Monster.Type.Swordman)
			return true;
		if(bIncludeTransformed && aType == Monster.Type.Demon)
			return true;
		
		return false;
	}

	public bool isHuman(bool bIncludeTransformed = false)
	{
		return Monster.isHumanType(this.type, bIncludeTransformed);
	}

	public static bool isHumanType(Monster.Type aType, bool bIncludeTransformed = false)
	{
		if(aType >= Monster.Type.Swordman && aType < Monster.Type.Bat)
			return true;
		if(bIncludeTransformed && aType == Monster.Type.Angel)
			return true;
		
		return false;
	}

	public bool isSummonedCreature()
	{
		return Monster.isSummonedCreatureType (this.type);
	}

	public static bool isSummonedCreatureType(Monster.Type aType)
	{
		// Everything from Bat (2001) up to but not including Demon (6000).
		return aType >= Monster.Type.Bat && aType < Monster.Type.Demon;
	}

	// 依据成長值判斷是否耐打型
	public bool isToughMonster()
	{
		// The rate must be strictly greater than each other growth rate. A tie for the top leaves
		// all four personality checks false, and feedSkill then falls back to its random pool.
		return (this.growCon > this.growStr && this.growCon > this.growDex && this.growCon > this.growInte);
	}
	
	// 依据成長值判斷是否力量型
	public bool isStrongMonster()
	{
		return (this.growStr > this.growCon && this.growStr > this.growDex && this.growStr > this.growInte);
	}

	// 依据成長值判斷是否敏捷型
	public bool isAgileMonster()
	{
		return (this.growDex > this.growCon && this.growDex > this.growStr && this.growDex > this.growInte);
	}

	// 依据成長值判斷是否智慧型
	public bool isWiseMonster()
	{
		return (this.growInte > this.growCon && this.growInte > this.growStr && this.growInte > this.growDex);
	}
	
	// 計算目前該等級的屬性
	private int calculateCurrAttr(int lv, float growRate)
	{
		// Level 10 with growth 2.5 gives round(28.0) = 28. Level 1 with growth 0.5 gives
		// round(3.5) = 4, because Unity rounds halves to even.
		return Mathf.RoundToInt(Monster.INIT_BASIC_ATTR + growRate * lv);
	}
	
	// 計算生命值
	public static int calculateHp(int aCon, int aStr, int aDex, int aInte)
	{
		// Example: con 20, str 15, dex 10 and inte 5 give 30 + 200 + 30 + 10 + 1.5 = 271.5, which
		// rounds to 272.
		return Mathf.RoundToInt(30 + (aCon * 10 + aStr * 2 + aDex + aInte * 0.3f));
	}
	
	public static int calculateMana(int aInte)
	{
		return Mathf.RoundToInt(aInte * 2.0f);
	}
	
	public static int calculateDamage(int aStr)
	{
		// str 15 gives 1 + round(7.5) = 1 + 8 = 9.
		return 1 + Mathf.RoundToInt(0.5f * aStr);
	}
	
	// 攻擊速度
	public void calculateAttackSpeed(int baseAttackSpeed)
	{
		r_attackSpeed = calculateAttackSpeed (baseAttackSpeed, this.dex );
	}

	// 外部引用，e.g. display by hud
	public static int calculateAttackSpeed(int baseAttackSpeed, int aDex)
	{
		// Dex raises attack speed by 30% per 500 dex: base 1000 with dex 500 gives 1300, and with
		// dex 10 it gives 1006.
		float tFactor = aDex / 500.0f;
		float bFactor = 1.0f + 0.3f * tFactor;
		return Mathf.RoundToInt(baseAttackSpeed * bFactor);
	}

	// 計算移動速度
	public static int calculateMoveSpeed(int aDex)
	{
		return Mathf.RoundToInt(1000.0f + 0.1f * aDex);
	}

	// 計算護甲值
	private int calculateAC(int con, int str, int dex)
	{
		// con 20, str 15 and dex 10 give 1.6 + 0.45 + 1.5 = 3.55, which rounds to 4.
		return Mathf.RoundToInt(0.08f * con + 0.03f * str + 0.15f * dex);
	}

	// 計算致命一擊率
	private int calculateCriticalHitRate(int dex)
	{
		// Reads the dex argument and the str field: dex 100 with str 50 gives 60 + 10 = 70.
		// checkLimitation later tightens the 1000 cap here to MAX_CRITICAL_HIT (800).
		int rate = Mathf.RoundToInt(0.6f * dex + 0.2f * str);
		if(rate > 1000)
			rate = 1000;
		return rate;
	}

	// 計算閃避率
	private int calculateDodgeRate(int dex)
	{
		// dex 300 gives 150, which is later capped at MAX_DODGE_RATE.
		int rate = Mathf.RoundToInt(0.5f * dex);
		if(rate > 1000)
			rate = 1000;
		return rate;
	}

    public static float getResistFactor(int resist)
    {
        // Turns a per-thousand resistance into a damage multiplier, so 250 gives 0.75. Any value
        // above 990 is treated as 990, which gives 0.01.
        if (resist > Monster.MAX_RESISTANCE)
            resist = Monster.MAX_RESISTANCE;

        float factor = 1.0f - resist / 1000.0f;
        if (factor < 0)
            factor = 0.00001f;

        return factor;
    }

    // 計算物理抗性
    public static int calculatePhysicalResist(int ac)
	{
		int resist = 0;
		
		// AC relative to the maximum of 999, on a per-thousand scale: AC 333 gives 333, and AC 999
		// gives 1000, which is capped at 990.
		float factor = ((float)ac) / Monster.MAX_ARMOR_CLASS;
		resist = Mathf.RoundToInt(factor * 1000.0f);
			
		if(resist > Monster.MAX_RESISTANCE)
			resist = Monster.MAX_RESISTANCE;
		
		return resist; 
	}

	// 計算魔法抗性
	public static int calculateMagicResist(int inte)
	{
		// One point of resistance per point of inte, capped at 990.
		int resist = 1 * inte;
		if(resist > Monster.MAX_RESISTANCE)
			resist = Monster.MAX_RESISTANCE;
		return resist;
	}

	public int getActualMinDamage()
	{
		return this.getActualDamage (this.dmgMin);
	}
	
	public int getActualMaxDamage()
	{
		return this.getActualDamage (this.dmgMax);
	}

	// 依條件取實際傷害值 (包含效果)
	public int getActualDamage(int dmg)
	{
		float val = dmg;
		
		// Damage effects stack additively as percentages: MightyAura 20 and Curse 30 give 1 + 0.2
		// - 0.3 = 0.9, so 50 damage becomes 45. A net factor below 0 yields 0.
		float factor = 1.0f;
		
		Effect effect = this.getEffect (Effect.Type.MightyAura);
		if(effect != null)
			factor += (effect.workingPoints / 100.0f);
		
		// 怪物咆哮
		effect = this.getEffect (Effect.Type.WarRoar);
		if (effect != null)
		    factor += (effect.workingPoints / 100.0f);

        // 渴血 bonus
		effect = this.getEffect(Effect.Type.Bloodlust);
		if (effect != null)
		    factor += (effect.workingPoints / 100.0f);

        // 詛咒 減少傷害
        effect = this.getEffect(Effect.Type.Curse);
		if (effect != null)
		    factor -= (effect.workingPoints / 100.0f);
		
		effect = this.getEffect (Effect.Type.TotemPowerUp);
		if(effect != null)
			factor += (effect.workingPoints / 100.0f);

        float damage = val * factor;
        if(damage < 0)
            damage = 0;

        return Mathf.RoundToInt(damage);
	}

	public int getActualAC()
	{
		// Fragile cuts AC by a percentage first, then BreakArmor subtracts flat points: AC 200
		// with Fragile 25 becomes 150, and BreakArmor 30 brings it to 120. The result is kept
		// within 0..999.
		int val = this.ac;

		Effect effect = this.getEffect (Effect.Type.Fragile);
		if (effect != null) {
			float factor = (100 - effect.workingPoints) / 100.0f;
			val = Mathf.RoundToInt (val * factor);
		}
		
		// 破壞護甲
		effect = this.getEffect (Effect.Type.BreakArmor);
		if (effect != null)
			val -= effect.workingPoints;
		
		// 範圍
		if(val < 0)
			val = 0;
		else if(val > 999)
			val = 999;

		return val;
	}

	public int getActualDodge()
	{
		int val = this.r_dodgeChance;

		// DodgeAura points are multiplied by 10 to fit the per-thousand dodge scale, and the sum
		// is not capped again here.
		Effect effect = this.getEffect (Effect.Type.DodgeAura);
		if(effect != null)
			val += (effect.workingPoints * 10);

		return val;
	}

	// 實際攻速
	public float getActualAttackSpeedFactor()
	{
		// r_attackSpeed 1300 gives 1.3, and Berserk 20 adds 0.2 for 1.5.
		float factor = this.r_attackSpeed / 1000.0f;

		Effect effect = this.getEffect (Effect.Type.Berserk);
		if(effect != null)
			factor += (effect.workingPoints / 100.0f);
		
		return factor;
	}

	// 基礎移動速度
	public float getBaseMoveSpeedFactor()
	{
		int val = this.r_moveSpeed;
		return val / 1000.0f;
	}

	// 實際移動速度
	public float getActualMoveSpeedFactor()
	{
		// 基礎速度
		float baseFactor = this.getBaseMoveSpeedFactor();

		// 額外增減
		float factor = 0.0f;

		// bonus
		Effect effect = this.getEffect (Effect.Type.Berserk);
		if(effect != null)
			factor += (effect.workingPoints / 100.0f);

		effect = this.getEffect (Effect.Type.SpeedAura);
		if(effect != null)
			factor += (effect.workingPoints / 100.0f);
		
		effect = this.getEffect (Effect.Type.Fear);
		if(effect != null)
			factor += 0.5f;
		
		effect = this.getEffect (Effect.Type.Slow);
		if(effect != null)
			factor -= (effect.workingPoints / 100.0f);
		
		// Modifiers add to the base: 1.02 with SpeedAura 10 and Slow 50 gives 1.02 + 0.1 - 0.5 =
		// 0.62. Fear adds a flat 0.5. The result never drops below 0.1.
		float val = baseFactor + factor;
		if(val < 0.1f)
			val = 0.1f;
		
		return val;
	}

	// 總物理傷害
	public int calculatePhysicalDamage(Monster target)
	{
		if(target == null)
			return 0;

		// Rolls between the actual minimum and maximum damage, then scales by the target's
		// AC-based resistance: 40 damage against AC 250 (resistance 250) becomes 30.
		int dmg = Utils.randomIntWithin(
			this.getActualMinDamage()
			, this.getActualMaxDamage());

		int resist = Monster.calculatePhysicalResist(target.getActualAC());
		if(dmg > 0 && resist > 0)
		{
			// 抗性修飾
			float factor = Monster.getResistFactor(resist);
			dmg = Mathf.RoundToInt (dmg * factor);
		}
		
		return dmg;
	}

	// 總魔法傷害
	public int calculateOverallMagicDamage(Monster target)
	{
		if(target == null)
			return 0;
		
		// Sum of the four elemental damages, each reduced by the target's matching resistance.
		int fireDmg = this.calculateMagicDamage(target, Const.ElementalType.Fire);
		int iceDmg = this.calculateMagicDamage(target, Const.ElementalType.Ice);
		int lightningDmg = this.calculateMagicDamage(target, Const.ElementalType.Lightning);
		int poisonDmg = this.calculateMagicDamage(target, Const.ElementalType.Poison);
		
		return fireDmg + iceDmg + lightningDmg + poisonDmg;
	}

	// 計算魔法傷害
	public int calculateMagicDamage(Monster target, Const.ElementalType elmType)
	{
		if(target == null)
			return 0;

		// Selects this creature's damage for the element and the target's matching resistance. An
		// unmatched element leaves both at 0 and returns 0. Example: fire 20 against fire
		// resistance 500 gives 10.
		int eStat = 0;
		int rStat = 0;

		switch(elmType)
		{
			case Const.ElementalType.Fire:
				eStat = this.fireDmg;
			rStat = target.r_fireResist;
				break;
			case Const.ElementalType.Ice:
				eStat = this.iceDmg;
			rStat = target.r_iceResist;
				break;
			case Const.ElementalType.Lightning:
				eStat = this.lightningDmg;
			rStat = target.r_lightningResist;
				break;
			case Const.ElementalType.Poison:
				eStat = this.poisonDmg;
			rStat = target.r_poisonResist;
				break;
			default:
				break;
		}

		if(eStat > 0 && rStat > 0)
		{
			float factor = Monster.getResistFactor(rStat);
			eStat = Mathf.RoundToInt(eStat * factor);
		}
		
		return eStat;
	}

	// 隨機取得智慧點數
	public int getRandomIntelligencePoints()
	{
		// The range runs from half to 1.5 times inte: inte 9 gives round(4.5) = 4, with halves
		// rounded to even, up to round(13.5) = 14.
		int min = Mathf.RoundToInt( (float)(this.inte) / 2.0f);
		int max = Mathf.RoundToInt( (float)(this.inte) * 1.5f);
		return Utils.randomIntWithin(min, max);
	}

	/// <summary>
	/// Familiarity with the equipped weapon, or Unknown without one. WeaponMastery promotes any
	/// known level by one, so Favorite becomes Expert here. Creatures that are neither regular
	/// monsters nor humans always get Normal. getWeaponFamiliar(Weapon) differs because it promotes
	/// only Terrible and Normal.
	/// </summary>
	public Monster.WeaponFamiliar getEquippedWeaponFamiliar()
	{
		Monster.WeaponFamiliar wpFamiliar = WeaponFamiliar.Unknown;
		if(this.weapon != null)
		{
			wpFamiliar = Monster.getWeaponFamiliar(this.dreamWeapon, this.weapon.type);

			// 武器專家提高喜歡程度
			if(this.skillType == Skill.Type.WeaponMastery && wpFamiliar != Monster.WeaponFamiliar.Unknown)
				wpFamiliar = wpFamiliar + 1; 
			
			// monster and human only
			if(this.isMonster(false) == false && this.isHuman(false) == false)
			    wpFamiliar = Monster.WeaponFamiliar.Normal;
		}
		
		return wpFamiliar;
	}
	
	// 取得裝備武器的親合力係數
	public float getEquippedWeaponFamiliarFactor()
	{
		Monster.WeaponFamiliar wpFamiliar = this.getEquippedWeaponFamiliar();
		return this.getWeaponFamiliarFactor (wpFamiliar);
	}

	// 取得武器喜好係數
	public float getWeaponFamiliarFactor(Weapon wep)
	{
		Monster.WeaponFamiliar wpFamiliar = this.getWeaponFamiliar (wep);
		return this.getWeaponFamiliarFactor (wpFamiliar);
	}

	/// <summary>
	/// Unknown and any other unmatched value give 0, which zeroes an item's value in
	/// checkItemValue.
	/// </summary>
	public float getWeaponFamiliarFactor(Monster.WeaponFamiliar familiar)
	{
		float factor = 0.0f;
		switch(familiar)
		{
			case Monster.WeaponFamiliar.Terrible:
				factor = 0.75f;
				break;
			case Monster.WeaponFamiliar.Normal:
				factor = 1.0f;
				break;
			case Monster.WeaponFamiliar.Favorite:
				factor = 1.25f;
				break;
			case Monster.WeaponFamiliar.Expert:
				factor = 1.35f;
				break;
			default:
				break;
		}

		return factor;
	}

	// 武器親合力
	public Monster.WeaponFamiliar getWeaponFamiliar(Weapon wep)
	{
		// For any given weapon, WeaponMastery lifts Terrible to Normal and Normal to Favorite and
		// leaves Favorite as it is. No creature-kind override is applied here.
		Monster.WeaponFamiliar wpFamiliar = Monster.getWeaponFamiliar (this.dreamWeapon, wep.type);
		
		// the weapon master is more familiar with non-favourite weapons
		if (this.skillType == Skill.Type.WeaponMastery && (wpFamiliar != Monster.WeaponFamiliar.Favorite && (wpFamiliar == Monster.WeaponFamiliar.Normal || wpFamiliar == Monster.WeaponFamiliar.Terrible)))
			wpFamiliar = wpFamiliar + 1;

		return wpFamiliar;
	}

	// 取得武器親合力
	public static Monster.WeaponFamiliar getWeaponFamiliar(Weapon.Type dream, Weapon.Type wepType)
	{
		// Fixed table: the dream type itself is Favorite, two related types are Normal and every
		// other type is Terrible. Example: with dream Bow, Crossbow and Staff are Normal and Sword
		// is Terrible. An Unknown weapon, or a dream type without a case, gives Unknown.
		Monster.WeaponFamiliar wpFamiliar = Monster.WeaponFamiliar.Unknown;

		if(wepType != Weapon.Type.Unknown)
		{
			switch (dream)
			{
				case Weapon.Type.Sword:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Axe || wepType == Weapon.Type.Dagger)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Axe:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Sword || wepType == Weapon.Type.Dagger)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Bow:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Crossbow || wepType == Weapon.Type.Staff)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Staff:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Dagger || wepType == Weapon.Type.Crossbow)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Maul:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Spear || wepType == Weapon.Type.Axe)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Spear:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Bow || wepType == Weapon.Type.Crossbow)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Dagger:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Spear || wepType == Weapon.Type.Sword)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;

				case Weapon.Type.Crossbow:
					if (wepType == dream)
						wpFamiliar = Monster.WeaponFamiliar.Favorite;
					else if (wepType == Weapon.Type.Bow || wepType == Weapon.Type.Spear)
						wpFamiliar = Monster.WeaponFamiliar.Normal;
					else
						wpFamiliar = Monster.WeaponFamiliar.Terrible;
					break;
				default:
					break;
			}
		}

		return wpFamiliar;
	}

	public GameObject createImageObj(float size = 100, string name = null)
	{
		// Builds the layered image. When loading this guid's custom PNG returns a sprite, that
		// sprite is shown on the "Cust" child at the same size.
		GameObject root = Monster.createImageObjByType (this.type, this.style, this.displayColor, size, name, this.isBoss);

		// support custom image
		GameObject custGo = root.transform.Find("Cust").gameObject;
		if(custGo != null)
		{
			Sprite sprite = this.getCustSprite();
			if(sprite != null)
			{
				Utils.changeImage(custGo, sprite);
				custGo.SetSize(new Vector2(size, size));
				custGo.SetActive(true);
			}
		}
		
		return root;
	}


	public static GameObject createImageObjByType(Monster.Type aType, int aStyle, Color aDisplayColor, float size = 100, string name = null, bool bBoss = false)
	{
		GameObject prefab = Utils.getPrefab ("MonsterImage", false);
		if(prefab != null)
		{
			GameObject go = (GameObject)MonoBehaviour.Instantiate(prefab);
			
			// 指定新名
			if(name != null)
				go.name = name;
			
			GameObject headGo = go.transform.Find("Head").gameObject;
			GameObject handsGo = go.transform.Find("Hands").gameObject;
			GameObject legsGo = go.transform.Find("Legs").gameObject;
			GameObject bodyGo = go.transform.Find("Body").gameObject;
			
			go.SetSize(new Vector2(size, size));

			if(Monster.isSummonedCreatureType(aType))
			{
				string filename = Monster.getFilenameByType(aType, bBoss);
				string spriteName = filename + "-walk_1";
				Sprite sprite = Utils.getSpriteFromSheet(spriteName, "monsters_atlas");
				Utils.changeImage(bodyGo, sprite);
				Utils.setColor(bodyGo, aDisplayColor);
				bodyGo.SetSize (new Vector2(size, size));
				
				headGo.SetActive(false);
				handsGo.SetActive(false);
				legsGo.SetActive(false);
			}
			else
			{
				Sprite sprite = Monster.getHeadSpriteByType(aType, aStyle, bBoss);
				Utils.changeImage(headGo, sprite);
				Utils.setColor(headGo, aDisplayColor);
				headGo.SetSize (new Vector2(size, size));
				
				sprite = Monster.getHandsSpriteByType(aType, bBoss);
				Utils.changeImage(handsGo, sprite);
				Utils.setColor(handsGo, aDisplayColor);
				handsGo.SetSize (new Vector2(size, size));
				
				sprite = Monster.getLegsSpriteByType(aType, bBoss);
				Utils.changeImage(legsGo, sprite);
				Utils.setColor(legsGo, aDisplayColor);
				legsGo.SetSize (new Vector2(size, size));
				
				sprite = Monster.getBodySpriteByType(aType, bBoss);
				Utils.changeImage(bodyGo, sprite);
				Utils.setColor(bodyGo, aDisplayColor);
				bodyGo.SetSize (new Vector2(size, size));
				
				headGo.SetActive(true);
				handsGo.SetActive(true);
				legsGo.SetActive(true);
			}
			
			return go;
		}
		else
		{
			Utils.logWarning("cannot get the monster image prefab!");
			return null;
		}
	}

	// for custom images

	public string getCustImageFilePath()
	{
		// The path is <user data dir>/m_<guid>.png.
		string filename = "m_" + this.guid;
		return GameData.getUserDataDirPath() + "/" + filename + ".png";
	}
	
	public Sprite getCustSprite()
	{
		string path = this.getCustImageFilePath ();
		return Utils.loadPNG2Sprite (path);
	}
	
	public Sprite getHeadSprite()
	{
		return Monster.getHeadSpriteByType(this.type, this.style, this.isBoss);
	}

	public static Sprite getHeadSpriteByType(Monster.Type aType, int aStyle, bool bBoss = false)
	{
		string filename = Monster.getFilenameByType(aType, bBoss);
		string str = filename + "-head";
		// Boss heads have no style suffix: orc_boss-head versus orc-head_2.
		if(!bBoss) // bosses don't have style
			str += "_" + aStyle;
		
		return Utils.getSpriteFromSheet(str, "monsters_atlas");
	}
	
	public Sprite getBodySprite()
	{
		return Monster.getBodySpriteByType (this.type, this.isBoss);
	}

	public static Sprite getBodySpriteByType(Monster.Type aType, bool bBoss = false)
	{
		string filename = Monster.getFilenameByType(aType, bBoss);
		string str = filename + "-body";
		return Utils.getSpriteFromSheet(str, "monsters_atlas");
	}
	
	public Sprite getHandsSprite()
	{
		return Monster.getHandsSpriteByType (this.type, this.isBoss);
	}

	public static Sprite getHandsSpriteByType(Monster.Type aType, bool bBoss = false)
	{
		string filename = Monster.getFilenameByType(aType, bBoss);
		string str = filename + "-hands";
		return Utils.getSpriteFromSheet(str, "monsters_atlas");
	}
	
	public Sprite getLegsSprite()
	{
		return Monster.getLegsSpriteByType (this.type, this.isBoss);
	}

	public static Sprite getLegsSpriteByType(Monster.Type aType, bool bBoss = false)
	{
		string filename = Monster.getFilenameByType(aType, bBoss);
		string str = filename + "-legs";
		return Utils.getSpriteFromSheet(str, "monsters_atlas");
	}

	// min level is 1
	public static int calculateReqExp(int lv)
	{
		// Total exp required for a level: 50·lv^2.3 − 37.5·lv^1.3 − 12.5·lv, with each term
		// truncated. Level 1 gives 50 − 37 − 12 = 1, and level 2 gives 246 − 92 − 25 = 129.
		// assignLevel stores this value as exp, so a freshly levelled creature sits exactly at the
		// threshold.
		float factor = 150;
		return (int)(factor / 3 * Mathf.Pow(lv, 2.3f)) - (int)(factor / 4 * Mathf.Pow(lv, 1.3f)) - (int)(factor / 12 * lv);
	}

	// 被打一下後可拿經驗的計算公式
	public int calculateGetHurtedExp()
	{
		// A fifteenth of the death exp, so level 10 gives 243 / 15 = 16.
		int deadExp = this.calculateDeadExp ();
		return deadExp / 15;
	}
	
	// 施出魔法後，可拿到的經驗值
	public int calculateCastMagicExp(float factor)
	{
		// factor scales the death exp, and a tenth of the result is given; level 10 with factor
		// 1.0 gives 24.
		int deadExp = this.calculateDeadExp ();
		deadExp = Mathf.RoundToInt (deadExp * factor);
		return deadExp / 10;
	}

	// 被打死後，可拿到的經驗值
	public int calculateDeadExp()
	{
		// Bosses give 20× and small bosses 5×. The boss check comes first, so a boss that is also
		// a small boss gets only 20×.
		int lv = this.level;

		int result = Monster.calculateDeadExp (lv);
		if(this.isBoss)
		{
			result *= 20;
		}
		else if(this.isSmallBoss)
			result *= 5;
		return result;
	}

	public static int calculateDeadExp(int lv)
	{
		// 135 · (1 + 0.08 · level), so level 10 gives 243.
		float ratio1 = 135 * (1 + lv * 0.08f) ;
		return Mathf.RoundToInt(ratio1);
	}

	// 冒險花費的計算公式
	public static int getAdventureCost(int aLevel)
	{
		// 50 · (1 + 0.05 · (level − 1)), so level 1 gives 50 and level 21 gives 100. Training
		// costs half of this, magic training costs the full amount, and the victory reward is
		// half.
		float r = 1.0f + 0.05f * (aLevel - 1);
		return Mathf.RoundToInt(50 * r);
	}

	public int getAdventureCost()
	{
		return Monster.getAdventureCost(this.level);
	}

	public int getTraningCost()
	{
		return this.getAdventureCost() / 2;
	}

	public int getTraningMagicCost()
	{
		return this.getAdventureCost();
	}

	// 戰鬥獲勝後可拿到的金錢
	public int getReward()
	{
		return Monster.getReward (this.level);
	}
	
	public static int getReward(int aLevel)
	{
		return Monster.getAdventureCost (aLevel) / 2;
	}

	public void resetMoney()
	{
		// Normal customers get 300 + randomIntWithin(10, 50) · level. Richmen roll
		// randomIntWithin(40, 50) and the sum is multiplied by 4: level 10 with a roll of 45 gives
		// (300 + 450) · 4 = 3000.
		float factor = 1.0f;
		
		// 先依基本條件
		int price = Utils.randomIntWithin (10, 50);
		
		// 依類型加成
		if(this.customerType == Monster.CustomerType.Richman)
		{
			factor = 4.0f;
			price = Utils.randomIntWithin (40, 50);
		}

		this.money = Mathf.RoundToInt ((300 + price * level) * factor);
	}
	
	public int increaseMoney(int val)
	{
		// Caps the balance at 99,999,999 but returns the requested amount, not the amount actually
		// added.
		this.money += val;

		if(this.money > 99999999)
			this.money = 99999999;

		return val;
	}

	public bool decreaseMoney(int val, bool bForce = false)
	{
		// Refuses when funds are short unless bForce is set, in which case the balance bottoms out
		// at 0.
		if(this.money >= val || bForce)
		{
			this.money -= val;

			if(this.money < 0)
				this.money = 0;

			return true;
		}
		
		return false;
	}

	public bool increaseHp(int val)
	{
		// Returns false when hp is already full or val is not positive; the new value is clamped
		// to maxHp.
		if(this.hp < this.maxHp && val > 0)
		{
			this.hp += val;
			if(this.hp > this.maxHp)
				this.hp = this.maxHp;
			
			return true;
		}
		
		return false;
	}

	public int decreaseHp(int val)
	{
		int actualVal = 0;
		
		// Returns the hp actually removed: with hp 30 and val 50 it returns 30 and leaves hp at 0.
		if(this.hp > 0 && val > 0)
		{
			if(this.hp > val)
			{
				actualVal = val;
				this.hp -= val;
			}
			else
			{
				actualVal = this.hp;
				this.hp = 0;
			}
		}

		return actualVal;
	}

	public bool increaseMp(int val)
	{
		if(this.mp < this.maxMp && val > 0)
		{
			this.mp += val;
			if(this.mp > this.maxMp)
				this.mp = this.maxMp;

			return true;
		}
		
		return false;
	}
	
	public int decreaseMp(int val)
	{
		int actualVal = 0;
		
		// Same clamping as decreaseHp, applied to mana.
		if(this.mp > 0 && val > 0)
		{
			if(this.mp > val)
			{
				actualVal = val;
				this.mp -= val;
			}
			else
			{
				actualVal = this.mp;
				this.mp = 0;
			}
		}

		return actualVal;
	}

	// 試著學魔法
	public Magic.Type attemptLearnMagic()
	{
		// The chance is growInte × 20, so growInte 2.5 gives 50 and growInte 5 or more reaches
		// 100.
		int rate = Mathf.RoundToInt(this.growInte * 100.0f / Monster.LEARNING_MAGIC_LEVEL_GAP);

		if(Utils.chance(rate))
			return this.learnRandomMagic();

		return Magic.Type.Unknown;
	}
	
	// 學會隨機一個
	public Magic.Type learnRandomMagic()
	{
		// Humans draw from destructive and positive magics only; other creatures draw from all
		// magics. The Healer, Warlock and Summoner skills narrow the pool to their kind on a
		// LEARN_SPECIFIC_MAGIC_CHANCE roll. The chosen magic still goes through learnMagic, which
		// may refuse and return Unknown.
		List<Magic.Type> list = null;
		if(this.isHuman(false))
		{
			list = new List<Magic.Type>();
			list.AddRange(Magic.getDestructiveTypes());
			list.AddRange(Magic.getPositiveTypes());
		}
		else
		{
			list = Magic.getAllTypes();
		}

		int rnd = 0;
		if(this.skill != null)
		{
            if (this.skill.type == Skill.Type.Healer)
			{
				if(Utils.chance(Monster.LEARN_SPECIFIC_MAGIC_CHANCE))
				    list = Magic.getPositiveTypes();
			}
            else if (this.skill.type == Skill.Type.Warlock)
			{
				if(Utils.chance(Monster.LEARN_SPECIFIC_MAGIC_CHANCE))
				    list = Magic.getDestructiveTypes();
			}
            else if (this.skill.type == Skill.Type.Summoner)
			{
				if(Utils.chance(Monster.LEARN_SPECIFIC_MAGIC_CHANCE))
					list = Magic.getSummonTypes();
			}
		}

		rnd = Utils.randomInt(list.Count);
		Magic.Type magicType = list[rnd];
		return this.learnMagic(magicType);
	}

	// 學會一個魔法
	public Magic.Type learnMagic(Magic.Type magicType)
	{
		// Summoned creatures never learn. A new magic needs ceil(growInte) ≥ 1. An existing magic
		// rises one level only while it is below 5, the creature's level is at least the current
		// magic level × 20, and ceil(growInte) is at least the current magic level + 1. Example:
		// growInte 2.2 (cap 3) at level 45 raises a level-2 magic to 3, and going further would
		// need level 60 and a cap of 4. Returns the magic type when something was learned,
		// otherwise Unknown.
		Magic.Type learned = Magic.Type.Unknown;

		// cannot learn any magic when summoned
		if(this.isSummonedCreature())
			return learned;
        
		// 檢查智力是否符合需求
		int reqLv = Mathf.CeilToInt(this.growInte);
		
		// 檢查是否可以學會這個魔法
		if(this.magics.ContainsKey(magicType))
		{
			int currLv = this.magics[magicType];

			if(currLv < Monster.LEARNING_MAGIC_LEVEL_GAP)
			{
				int nextReqLevel = currLv * MAGIC_REQ_LEVEL_GAP;
				if(level >= nextReqLevel)
				{
					if(reqLv >= currLv + 1) // 該魔法的學習規則
					{
						// 學會等級 +1
						++currLv;
						this.magics[magicType] = currLv;
						learned = magicType;
					}
				}
			}
		}
		else if(reqLv >= 1)
		{
			// 學會該魔法
			this.magics.Add(magicType, 1);

			learned = magicType;
		}

		return learned;
	}

	// json
	public bool loadPrototypeData(JsonData jsonobj)
	{
		// Reads dreamWeapon and talent, and reads the four grow rates only while the current
		// growth total is under 0.1. A missing key or bad value is caught and logged, and the
		// method returns false; fields assigned before the failure stay set.
		try
		{ 
			this.dreamWeapon = (Weapon.Type) jsonobj["dreamWeapon"].AsInt;
			this.talentType = (Talent.Type)jsonobj ["talent"].AsInt;
			if (this.talentType != Talent.Type.Unknown)
			{
				this.talent = Talent.getInstance(this.talentType, this);
			}
			
			// 四大屬性的成長值
			float totalGrowPoint = this.getTotalGrowlPoints();
			if(totalGrowPoint < 0.1f) {
			    this.growCon = jsonobj["con"].AsFloat;
			    this.growStr = jsonobj["str"].AsFloat;
			    this.growDex = jsonobj["dex"].AsFloat;
			    this.growInte = jsonobj["inte"].AsFloat;
			}
			
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}

	// 确定自己是否有攻击性魔法 آیا کاراکتر جادوی مخرب دارد
	public bool hasDestructiveMagic()
	{
		return this.hasMagicKind(Magic.Kind.Destructive);
	}
	
	// 确定自己是否有增益性魔法 آیا کاراکتر جادوی مثبت دارد
	public bool hasPostiveMagic()
	{
		return this.hasMagicKind(Magic.Kind.Postive);
	}

	// 確定自己是否有召喚魔法
	public bool hasSummonMagic()
	{
		return this.hasMagicKind(Magic.Kind.Summon);
	}

	// 確定自己是否有主動式的特技
	public bool hasActiveSkill()
	{
		return this.skill != null && this.skill.isActive();
	}

	// 確定自己是否有指定的特技
	public bool hasSkill(Skill.Type aSkillType)
	{
		return this.skill != null && this.skill.type == aSkillType;
	}

	// 检查是否所有魔法都已经学满级
	public bool hasLearnedAllMagic()
	{
		// True only when exactly 13 magics are known and none of them can still be raised under
		// learnMagic's rules: below 5, level at least current × 20, and ceil(growInte) at least
		// the next level.
		bool full = false;
		if(magics.Count == 13)	// means has all magics
		{
			full = true;
			int reqLv = Mathf.CeilToInt(this.growInte);

			foreach (KeyValuePair<Magic.Type, int> kv in magics) { 
				Magic.Type item = kv.Key;
				int currLv = kv.Value;
				
				if(currLv < Monster.LEARNING_MAGIC_LEVEL_GAP)
				{
					int nextReqLevel = currLv * MAGIC_REQ_LEVEL_GAP;
					if(level >= nextReqLevel)
					{
						if(reqLv >= currLv + 1) {
							// 還能再學
							full = false;
							break;
						}
					}
				}
			}
		}
			
		return full;
	}

	/**
	 * 檢查是否具指定種類的魔法
	 */
	private bool hasMagicKind(Magic.Kind kind)
	{
		// Looks up the kind of each learned magic with Magic.getKindByType and returns true at the
		// first match.
		foreach (Magic.Type magicType in this.magics.Keys) {
			Magic.Kind kindOfMagic = Magic.getKindByType(magicType);
			if(kindOfMagic == kind)
				return true;
		}
		return false;
	}

	/**
	 * 檢查是否具指定魔法
	 */
	public bool hasMagic(Magic.Type magicType)
	{
		return this.magics.ContainsKey(magicType);
	}

	/**
	 * 取得魔法等級
	 */
	public int getMagicLevel(Magic.Type magicType)
	{
		if(this.magics.ContainsKey(magicType))
			return this.magics[magicType];
		else
			return 0;
	}

	// 取得隨機一個攻擊性魔法
	public Magic.Type getARandomDestructiveMagic (List<Magic.Type> exceptList = null)
	{
		return this.getARandomLearnedMagic (Magic.Kind.Destructive, exceptList);
	}
	
	// 取得隨機一個增益性魔法
	public Magic.Type getARandomPostiveMagic (List<Magic.Type> exceptList = null)
	{
		return this.getARandomLearnedMagic (Magic.Kind.Postive, exceptList);
	}

	// 取得隨機一個召喚魔法
	public Magic.Type getARandomSummonMagic(List<Magic.Type> exceptList = null)
	{
		return this.getARandomLearnedMagic (Magic.Kind.Summon, exceptList);
	}

	// 取得隨機一個已學會的魔法
	public Magic.Type getARandomLearnedMagic (Magic.Kind kind = Magic.Kind.Unknown, List<Magic.Type> exceptList = null)
	{
		// Shuffles a copy of the learned magics and returns the first one that matches kind
		// (Unknown means any) and is not in exceptList. Returns Unknown when nothing is learned or
		// nothing qualifies.
		Magic.Type magicType = Magic.Type.Unknown;

		if(this.magics.Count > 0)
		{
			List<Magic.Type> list = this.magics.Keys.ToList();
			Utils.shuffle(list);

			if(kind == Magic.Kind.Unknown)
			{
				if(exceptList != null)
				{
					foreach (Magic.Type aMagicType in list) {
						if(!exceptList.Contains(aMagicType))
							return aMagicType;
					}
				}
				else
				{
					magicType = list[0];
				}
			}
			else
			{
				foreach (Magic.Type aMagicType in list) {
					Magic.Kind kindOfMagic = Magic.getKindByType(aMagicType);
					if(kindOfMagic == kind)
					{
						if(exceptList != null)
						{
							if(!exceptList.Contains(aMagicType))
								return aMagicType;
						}
						else
						{
							return aMagicType;
						}
					}
				}
			}
		}

		return magicType;
	}

	// 重置怪物
	public void reset()
	{
		// Clears per-visit state: effects, tint override, speed, shop flags, direction, the
		// resurrection flag, status, target position and stolen item. Unlike
		// removeAllEffectsFunction, it drops the effects without calling unaffectMonster, and it
		// does not recompute stats.
		this.effectDic.Clear();
		this.tmpDisplayColor = new Color32 (0, 0, 0, 0); // until set a colour
		this.speed = 1.0f;
		this.bVisistedShop = false;
		this.bDidShopping = false;
		this.bDidGiveReview = false;
		this.bDidRecommend = false;
		this.bDidInvite = false;
		this.bRush = false;
		this.bPresented = false;
		this.bDirectionRight = false;
		this.bResurrect = false;
		this.status = Status.Unknown;
		this.shopPosition = Vector3.zero;
		this.stolenItem = null;
	}

	// 恢復怪物屬性與狀況
	public void restoreAttributesAndCondition(bool bRestoreHpMp = true)
	{
		// Heals, then clears the working potion, the resurrection flag, effects (without
		// unaffectMonster), the tint and the shield charge, and finally recomputes stats with
		// feedAttr.
		if(bRestoreHpMp)
		{
			this.hp = this.maxHp;
			this.mp = this.maxMp;
		}
		this.workingPotion = null;
		this.bResurrect = false;
		this.effectDic.Clear();
		this.tmpDisplayColor = new Color32 (0, 0, 0, 0);	// until set a colour
		this.currMagicalShieldPts = 0;

		this.feedAttr ();
	}


	// 準備冒險前
	public void resetForAdventure()
	{
		// Clears effects and the tint, and fills the magical shield to the value granted by gear.
		this.effectDic.Clear();
		this.tmpDisplayColor = new Color32 (0, 0, 0, 0);	// until set a colour
		this.rechargeMagicalShield();
	}

	// 魔法護盾恢復
	public void rechargeMagicalShield()
	{
		this.currMagicalShieldPts = this.magicalShieldPts;
	}

	// 準備進去商店前
	public void prepareForInShop()
	{
		// 暫存購物前持有的金錢
		this.tmpMoney = this.money;
	}

	// 在商店中決定速度
	public void decideSpeedInShop()
	{
		// A promotion doubles the rush odds from 7 to 14.
		int chance = Monster.RUSH_CHANCE;
		if(GameData.instance.isInPromotion())
			chance *= 2; // 活動期間是兩倍機率

		this.bRush = Utils.chance(chance);
	}
	
	// 隨機決定顧客類型
	public void decideCustomerType()
	{
		// Runs only after all tutorials are finished. The thief check comes first: the player
		// level must be above 7, and the odds are 70 in 1000 scaled by 1 − the Monitor skill
		// factor (factor 0.3 gives 49 in 1000). Otherwise, above player level 14 and only when
		// bCustomer is false, a Richman roll can pass, which also re-rolls money at the rich rate.
		this.customerType = Monster.CustomerType.Normal;
		
		// 當完成所有教學課程才會出現
		if(Tutorial.isFinishedAll())
		{
			int lv = GameData.instance.playerData.level;
			bool bSelected = false;

			// 小偷
			if(!bSelected && lv > 7)
			{
                PlayerSkill.Type type = PlayerSkill.Type.Monitor;
                PlayerSkill skill = PlayerSkill.getInstance(type);
                float factor = 1.0f - skill.getEffectFactor();
				int chance = Mathf.RoundToInt(Monster.THIEF_CHANCE * factor);
				int rnd = Utils.randomInt(1000);
				if(rnd < chance)
				{
					this.customerType = Monster.CustomerType.Thief;
					bSelected = true;
				}
			}
			
			if(!bSelected && lv > 14)
			{
				if(this.bCustomer == false)
				{
					if(Utils.chance(RICHMAN_CHANCE))
					{
						this.customerType = Monster.CustomerType.Richman;
						bSelected = true;

						// 有錢人
						this.resetMoney();
					}
				}
			}
		}
	}

	// 隨機決定敵人類型
	public void decideEnemyType(int level, int chanceNum = SPECIAL_ENEMY_CHANCE)
	{
		// Only Normal creatures above level 10 can become special. On a chanceNum roll, lv = level
		// / 10, capped at 6, selects Charger + rnd. Level 15 always gives Charger, level 35 gives
		// one of Charger, Bomber or LightningAura, and level 60 or more can reach FireMaster.
		if(this.enemyType == EnemyType.Normal && level > 10)
		{
			if(Utils.chance(chanceNum))
			{
				int lv = level / 10;
				if(lv > 6)
					lv = 6;
				
				int rnd = Utils.randomInt(lv);
				this.enemyType = EnemyType.Charger + rnd;
			}
		}
	}

	// 是否為小偷
	public bool isThief()
	{
		return (this.customerType == Monster.CustomerType.Thief);
	}

	// 是否為有錢人
	public bool isRichman()
	{
		return (this.customerType == Monster.CustomerType.Richman);
	}

	// 隨機決定方向
	public void decideDirection()
	{
		// Even odds of facing right.
		this.bDirectionRight = Utils.chance (50);
	}

	// 殺死敵人時
	public void onKillEnemy(Monster enemy)
	{
		++this.killCount;
	}

    // 死亡時
    public void onDead()
    {
        // Clears effects without calling unaffectMonster. When a human dies, the game-wide total
        // of killed enemies goes up.
        this.effectDic.Clear();
        this.tmpDisplayColor = new Color32(0, 0, 0, 0);	// until set a colour

        ++this.deadCount;
        
        if(this.isHuman())
            GameData.instance.increaseTotalKilledEnemies();
    }
	
	// 身上的裝備數量
	public int getEquipmentsCount()
	{
		// Counts the armors with LINQ Count() on the dictionary and adds one if a weapon is
		// equipped.
		int count = this.armors.Count ();
		if(this.weapon != null) ++count; // 可能沒有武器
		return count;
	}

	// 判斷是否持有某種效果
	public bool hasEffect(Effect.Type eType)
    {
        return this.effectDic.ContainsKey(eType);
    }
	
	// 依類別取得效果
	public Effect getEffect(Effect.Type eType)
	{
		// Returns null when the effect is absent; every effect read in this class goes through
		// here.
		if(this.effectDic != null && this.effectDic.ContainsKey(eType))
		{
			return this.effectDic[eType];
		}
		
		return null;
	}

	// 取得目前所有的效果
	public Dictionary<Effect.Type, Effect> getEffects()
	{
		return this.effectDic;
	}
	
	// 增加狀態
	public Effect addEffect(Effect.Type eType, int remainTime, int workingPoints)
	{
		// Dictionary.Add throws if an effect of this type is already present, so callers must
		// remove the old one before adding it again.
		Effect effect = Effect.getInstance(eType, remainTime, workingPoints);
		this.effectDic.Add(eType, effect);
		return effect;
	}
	
	// 移除狀態
	public void removeEffect(Effect effect)
	{
		if(effect != null)
			this.removeEffect(effect.type);
	}

    /// <summary>
    /// Removes the effect from the dictionary first and then calls unaffectMonster on it.
    /// </summary>
    public void removeEffect(Effect.Type eType)
	{
		Effect oldEffect = this.getEffect(eType);

		if(oldEffect != null)
		{
			this.effectDic.Remove(eType);
			oldEffect.unaffectMonster();
		}
	}

	// 移除所有效果
	public void removeAllEffectsFunction()
	{
		// Calls unaffectMonster on each effect and clears the dictionary only after the loop, so
		// the enumeration is not disturbed.
		foreach(Effect effect in this.effectDic.Values)
		{
			effect.unaffectMonster();
		}
		
		this.effectDic.Clear();
	}

	// 自動生產金幣 (每 6 小時一次, 最多累積 8 次)
	// return TRUE if the money increased >> refresh GUI
	public bool generateMoney()
    {
		// Pays adventureCost / 10 for each full 21600-second interval since the anchor, up to 8
		// intervals. Up to the cap, the anchor moves forward by the intervals paid so leftover
		// seconds carry over; past the cap it jumps to now and the excess time is dropped.
		// Example: 50,000 s gives 2 intervals, moves the anchor by 43,200 s and carries 6,800 s;
		// at level 21 that pays 2 × 10. Returns true when money was added.
		bool ret = false;

        int totalSecs = this.getElapsedSecondsFromLastGenerateMoneyTime();
		int times = totalSecs / GENERATE_MONEY_INTERVAL;

        int plusTotal = 0;

		if(times > 0)
		{
            if (times > Monster.MAX_GENERATE_MONEY_COUNT)
            {
			    times = Monster.MAX_GENERATE_MONEY_COUNT;
                this.resetLastGenerateMoneyTime(-1);
            }
			else {
				int plusSeconds = times * GENERATE_MONEY_INTERVAL;
				this.resetLastGenerateMoneyTime(plusSeconds);
			}

			for (int i = 0 ; i < times ; i++) {
				int plusMoney = this.getAdventureCost() / 10;
				this.increaseMoney(plusMoney);

                plusTotal += plusMoney;
			}

			ret = true;
		}

		return ret;
	}

	public void resetLastGenerateMoneyTime(int seconds)
	{
        // Non-negative seconds move the anchor forward; a negative value resets it to now.
        if (seconds >= 0)
        {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            this.lastGenerateMoneyTime = this.lastGenerateMoneyTime.Add(ts);
        }
        else
        {
            this.lastGenerateMoneyTime = Utils.getNowDate();
        }
	}

	public int getElapsedSecondsFromLastGenerateMoneyTime()
	{
		return Utils.getElapsedSeconds (this.lastGenerateMoneyTime);
	}

	// 被打中后，装备减少耐久值 (隨機一件防具)
	public void decreaseItemDurabilityWhenHurt(bool bCritical)
	{
		// Picks one available armor at random and lowers its durability by randomIntWithin(3, 5),
		// tripled on a critical hit. The weapon is never chosen, and nothing happens when no armor
		// is available.
		List<Item> list = new List<Item> ();

		foreach (Armor item in this.armors.Values) {
			if(item.isAvailable)
				list.Add((Item)item);
		}

		if(list.Count > 0)
		{
			int rnd = Utils.randomInt(list.Count);
			Item wishedItem = list[rnd];

			int decreasePts = Utils.randomIntWithin(3, 5);
			if(bCritical)
				decreasePts *= 3;

			wishedItem.decreaseDurability(decreasePts);
		}
	}

	// 檢查藥水是否已經壞掉
	public void checkPotionsDecayed()
	{
		// Potions whose calculated durability is negative are collected first and removed
		// afterwards, because a List cannot be modified while foreach walks it.
		List<Potion> deleteList = new List<Potion> ();
		foreach (Potion pt in this.potions) {
			int dura = pt.calculateDurability ();
			if(dura < 0)
				deleteList.Add(pt);
		}
		foreach (Potion item in deleteList) {
			this.removePotion(item);
		}
	}

	// called when a currently equipped item is broken
	public void equippedItemBroken(Item aItem)
	{
		// re-calculate attribute
		this.feedAttr ();
	}

	/// <summary>
	/// Puts the weapon first when present, then the armors in dictionary order; potions are not
	/// included.
	/// </summary>
	public List<Item> getAllWeaponAndArmors()
	{
		List<Item> list = new List<Item> ();

		if(this.weapon != null)
			list.Add (this.weapon);

		foreach (Armor item in this.armors.Values) {
			list.Add(item);
		}

		return list;
	}

	// JSON
	public override JsonData toJSON ()
	{
		// Saves only the persistent state; runtime fields such as hp, effects, enemyType, the boss
		// flag, customer type and shop status are not written. Only the RGB channels of
		// displayColor are saved, and parseJSON restores alpha as 1.
		JsonData root = new JsonData();
		root["guid"] = new JsonData(this.guid);
		root["type"] = new JsonData((int)this.type);
		root["style"] = new JsonData(this.style);
		List<double> colorItems = new List <double> (); // array
		colorItems.Add(this.displayColor.r);
		colorItems.Add(this.displayColor.g);
		colorItems.Add(this.displayColor.b);
		root["displayColor"] = MyJsonObject.List2JsonArray<double>(colorItems);

		// born info
		if(this.displayName != null)
			root["displayName"] = new JsonData(this.displayName);
		root["hasCustImage"] = new JsonData(this.hasCustImage);

		root["money"] = new JsonData(this.money);
		root["level"] = new JsonData(this.level);
		root["exp"] = new JsonData(this.exp);
		root["growCon"] = new JsonData((double)this.growCon);
		root["growStr"] = new JsonData((double)this.growStr);
		root["growDex"] = new JsonData((double)this.growDex);
		root["growInte"] = new JsonData((double)this.growInte);

		root["baseCon"] = new JsonData(this.baseCon);
		root["baseStr"] = new JsonData(this.baseStr);
		root["baseDex"] = new JsonData(this.baseDex);
		root["baseInte"] = new JsonData(this.baseInte);

		// parseJSON reads this back with the pattern yyyy-MM-dd HH:mm:ss, so both sides must use
		// the same format.
		root["lastGenerateMoneyTime"] = new JsonData(Utils.getTimestamp(this.lastGenerateMoneyTime));

		// 統計
		root["killCount"] = new JsonData(this.killCount);
		root["deadCount"] = new JsonData(this.deadCount);
		root["stealCount"] = new JsonData(this.stealCount);
		
		root["skillType"] = new JsonData((int)this.skillType);

		// 武器
		if(this.weapon != null)
			root["weapon"] = this.weapon.toJSON();

		// saved as <Armor.Type, Armor.JSON> dictionary, int can't be a key in JSON, so the key is written as string
		JsonData obj = new JsonData();
		// Forced to an object so that an empty armor set still saves as {} and passes parseJSON's
		// IsObject check.
		obj.SetJsonType(JsonType.Object);

		foreach (KeyValuePair<Armor.Type, Armor> item in this.armors) {
			Armor.Type key = item.Key;
			Armor armor = item.Value;
			// The key is the numeric armor type as a string, such as "3", and parseJSON turns it
			// back with int.TryParse.
			obj[((int)key).ToString()] = armor.toJSON();
		}

		root["armors"] = obj;

		// 藥水
		root["potions"] = MyJsonObject.List2JsonArray<Potion>(this.potions);
		// 魔法
		root["magics"] = MyJsonObject.Dic2JsonObject<Magic.Type, int>(this.magics);
		// child items
		root["chosenItems"] = MyJsonObject.List2JsonArray<Item>(this.chosenItems);

		root["bCustomer"] = new JsonData(this.bCustomer);
		root["bFavorite"] = new JsonData(this.bFavorite);
        root["bNew"] = new JsonData(this.bNew);

        return root;
	}

	public override bool parseJSON (JsonData data)
	{
		try
		{
			// Fills this creature from saved JSON. Required keys throw when absent; the exception
			// is caught and logged and the method returns false, leaving the creature partly
			// filled. displayName, hasCustImage, weapon, armors, potions, magics and chosenItems
			// are optional. Armors, potions and magics are added to the existing collections, so
			// parse into a fresh instance. Derived stats are not computed here.
			IDictionary<string, JsonData> json = data.AsObject;

			this.guid = json["guid"].AsString;
			this.type = (Monster.Type)json["type"].AsInt;
			this.style = json["style"].AsInt;
			List<double> colorItems = MyJsonObject.JsonArray2DoubleList(json["displayColor"]);
			this.displayColor = new Color((float)(colorItems[0]), (float)(colorItems[1]), (float)(colorItems[2]), 1.0f);

			// born info
			if (json.ContainsKey("displayName"))
				this.displayName = json["displayName"].AsString;
			if (json.ContainsKey("hasCustImage"))
				this.hasCustImage = json["hasCustImage"].AsBool;

			this.money = json["money"].AsInt;
			this.level = json["level"].AsInt;
			this.exp = json["exp"].AsInt;
			this.growCon = json["growCon"].AsFloat;
			this.growStr = json["growStr"].AsFloat;
			this.growDex = json["growDex"].AsFloat;
			this.growInte = json["growInte"].AsFloat;
			
			this.baseCon = json["baseCon"].AsInt;
			this.baseStr = json["baseStr"].AsInt;
			this.baseDex = json["baseDex"].AsInt;
			this.baseInte = json["baseInte"].AsInt;

			this.lastGenerateMoneyTime = Utils.parseTimestamp(json["lastGenerateMoneyTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
			
			// 統計
			this.killCount = json["killCount"].AsInt;
            this.deadCount = json["deadCount"].AsInt;
            this.stealCount = json["stealCount"].AsInt;
			this.skillType = (Skill.Type)json["skillType"].AsInt;
			// feedSkill runs without bSkipCheck, so it rebuilds the skill object only for regular
			// monsters.
			this.feedSkill (this.skillType);
			
			// 武器
			if(json.ContainsKey("weapon"))
			{
				JsonData wep = json["weapon"];
				if(wep != null)
				{
					this.weapon = new Weapon();
					this.weapon.parseJSON(wep);
				}
			}

			// <Armor.Type, Armor.JSON> dictionary, the key is written as string
			if(json.ContainsKey("armors"))
			{
				JsonData aJson = json["armors"];
				if(aJson.IsObject)
				{
					IDictionary<string, JsonData> obj = aJson.AsObject;
					foreach (string key in obj.Keys) {
						int aInt = 0;
						if(int.TryParse(key, out aInt))
						{
							Armor.Type type = (Armor.Type)aInt;
							JsonData val = obj[key];	// this is a json with armor info

							Armor item = new Armor();
							item.parseJSON(val);

							// Dictionary.Add throws on a repeated armor key.
							this.armors.Add(type, item);
						}
					}
				}
			}
			
			// 藥水
			if(json.ContainsKey("potions"))
			{
				List<JsonData> items = json["potions"].AsArray;
				foreach (JsonData subJson in items) {
					Potion item = new Potion();
					item.parseJSON(subJson);

					this.potions.Add(item);
				}
			}
			
			// 魔法
			if(json.ContainsKey("magics"))
			{
				IDictionary<string, JsonData> dic = json["magics"].AsObject;
				if(dic != null)
				{
					foreach (string key in dic.Keys) {
						// int.Parse throws on a non-numeric key, and the exception lands in the
						// catch below; armor keys, by contrast, are skipped via TryParse.
						int type = int.Parse(key);
						int val = dic[key].AsInt;
						this.magics.Add((Magic.Type)type, val);
					}
				}
			}
			
			// chosen items are moved to the lost items
			if(json.ContainsKey("chosenItems"))
		    {
				// Saved chosen items are not put back on the creature; they are parsed and handed
				// to GameData as lost items.
				List<Item> tmpList = Singleton<GameManager>.Instance.parseItemListJson(json["chosenItems"].AsArray);
				
				foreach(Item item in tmpList)
					GameData.instance.addLostItem(item);
		    }

			// These three keys are read unconditionally, so a save without them makes the parse
			// return false even though everything above was already applied.
			this.bCustomer = json["bCustomer"].AsBool;
			this.bFavorite = json["bFavorite"].AsBool;
            this.bNew = json["bNew"].AsBool;

			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}

}
