/*
 * Loads the game's static JSON tables, answers lookups into them, switches scenes with a
 * transition prefab, and holds helpers for monster levels, mapping bosses to lands, comparing
 * versions, hashing tokens, restoring purchases and working out compensation gems. init must run
 * before any lookup method, because each lookup indexes a JsonData field that only loadStaticData
 * fills; until then those fields are null. changeScene calls onExit on the scene last passed to
 * setCurrentScene and then loads the next scene. The static check methods build game objects and
 * write derived numbers to the log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SceneManagerExample;	// here you specify the namespace specified in the "Example Project Namespace" field in the _SMSceneManagerCreator_ menu (see the window "Using Scene Manager with this project?")

/// <summary>
/// Inherits the Singleton base, so other code reaches the loaded tables and scene state through one
/// shared instance rather than by creating new managers.
/// </summary>
public class GameManager : Singleton<GameManager> {
	// static data directory
	private const string STATIC_DATA_DIRECTOR = "Data";	
	
	// game manager inherited from a singleton pattern, call "GameManager.instance" to access its functions
	// variables and functions for SceneManager example
	private static string[] transitionPrefab = new string[] {
		"Transitions/SMPlainTransition",
		"Transitions/SMFadeTransition",
		// transition prefab examples:
		"Transitions/SMBlindsTransition",
		"Transitions/SMNewspaperTransition",
		"Transitions/SMCartoonTransition",
		"Transitions/SMNinjaTransition",
		"Transitions/SMCinemaTransition",
		"Transitions/SMPixelateTransition",
		"Transitions/SMTetrisTransition",
		"Transitions/SMTilesTransition"
	};
	
	/// <summary>
	/// Set to true only after both steps in init finish. If loading throws, it stays false, so the
	/// next init call tries again.
	/// </summary>
	public bool bInitialized = false;
	
	/// <summary>
	/// Only setCurrentScene writes this field; changeScene reads it to call onExit on the scene
	/// being left, and does not clear it.
	/// </summary>
	private MyScene currentScene;

    // =========================== 游戏静态数据
    // 角色基础数据
    private JsonData monsterBasicDatas;
    // 装备基础数据
    private JsonData equipmentBasicDatas;
	// 角色技能基础数据
	private JsonData skillBasicDatas;
	// 角色其他可选技能基础数据
	private JsonData playerSkillBasicDatas;
	// 天赋基础数据
	private JsonData talentBasicDatas;
	// 武器基础数据
	private JsonData weaponBasicDatas;
    // 护甲基础数据
	private JsonData armorBasicDatas;
    // 药剂基础数据
	private JsonData potionBasicDatas;
	// 物品材料数据
	private JsonData itemMaterialDatas;
	// 地图基础数据
	private JsonData landBasicDatas;
	// 秘密世界基础数据
	private JsonData secretWorldBasicDatas;
	// 魔法基础数据
	private JsonData magicBasicDatas;
	// 游戏内付费产品数据
	private JsonData productBasicDatas;
	// 成就数据
	private JsonData achievementBasicDatas;
	
	#region utility functions for SceneManager example
		
	// initialize static data and locale settings
	public void init(bool bForce = false)
	{
		// Repeat calls do nothing unless bForce is true; a forced call reloads every table from
		// scratch and runs the locale setup again.
		if (! bInitialized || bForce) {
			// init resource references
			loadStaticData();
			
			// init locale settings
			UserPref.initLocale();
			
			bInitialized = true;
		}
	}
	#endregion
	
	#region Basic Game Data
	
	// load static data from JSON file.
	private void loadStaticData() {
		// Each table is read as text from "Data/<name>", parsed into a LitJson tree and stored in
		// its own field. A reload replaces every field.
		Utils.log(">>> load static data...");

		string tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/monsters_data");
		// Monster, skill, talent, weapon, armor, potion, magic and land tables are read later with
		// keys made from numbers, such as "3". Equipment and player-skill tables are read with
		// enum names.
		monsterBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/equipments_data");
		equipmentBasicDatas = JsonMapper.ToObject(tempData);

		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/skills_data");
		skillBasicDatas = JsonMapper.ToObject(tempData);

		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/player_skills_data");
		playerSkillBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/talents_data");
		talentBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/weapons_data");
		weaponBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/armors_data");
		armorBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/potions_data");
		potionBasicDatas = JsonMapper.ToObject(tempData);

		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/item_materials_data");
		itemMaterialDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/lands_data");
		landBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/secret_worlds_data");
		secretWorldBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/magics_data");
		magicBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/products_data");
		productBasicDatas = JsonMapper.ToObject(tempData);
		
		tempData = Utils.readResFile(STATIC_DATA_DIRECTOR + "/achievements_data");
		achievementBasicDatas = JsonMapper.ToObject(tempData);
	}
	
    /// <summary>
    /// Returns the materials needed for an item as a map from material type to amount, or null when
    /// the tables are not loaded or the type block is empty.
    /// </summary>
    public Dictionary<ItemMaterial.Type, int> getItemMaterials(Item.Kind kind, int level, int type) {
		JsonData materialsJson = itemMaterialDatas;
		if (materialsJson != null) {
			Dictionary<ItemMaterial.Type, int> itemMaterials = new Dictionary<ItemMaterial.Type, int>();
			
			// The kind block is looked up by the enum name, such as "Potion". The type block
			// inside it is looked up by the number passed in as text.
			JsonData kindBlock = materialsJson[kind.ToString()];
			JsonData typeBlock = kindBlock[type.ToString()];
			if(typeBlock.Count > 0) {
				// traverse
				foreach(string key in typeBlock.Keys) {
					// Each JSON key is a base material number. Its real type moves up by one step
					// per level above 1, and potions move two steps.
					int stepCount = kind == Item.Kind.Potion ? 2 : 1;
					// Example: key "3" at level 4 gives 3 + 3 × 1 = 6 for a weapon, and 3 + 3 × 2
					// = 9 for a potion.
					int materialType = int.Parse(key) + (level - 1) * stepCount;
					JsonData typeValue = typeBlock[key];
					// A value that is not an integer is logged and skipped, so the map holds only
					// the valid entries.
					if(typeValue.IsInt) {
						int materialAmount = (int)typeValue;
						itemMaterials.Add((ItemMaterial.Type)materialType, materialAmount);
					} else {
						// wrong type!
						Utils.logWarning("value type is not a integer!");
					}
				}
				
				return itemMaterials;
			}
		}
		
		return null;
	}
	
	/**
	 * 获得角色基础数据
	 */
	public JsonData getMonsterBasicData(Monster.Type type) {
		// The key is the enum's numeric value as text, so a type with value 3 reads entry "3".
		string strType = ((int)type).ToString();
		return monsterBasicDatas[strType];
	}
	
	/**
	 * 获得装备基础数据
	 */
    public JsonData getEquipmentBasicData(Equipment.Type type) {
        string strType = type.ToString();
        // Unlike the other tables, this one is keyed by the enum name, not its number.
        return equipmentBasicDatas[strType];
    }
	
	/**
	 * 获得技能基础数据
	 */
	public JsonData getSkillBasicData(Skill.Type type) {
		string strType = ((int)type).ToString();
		// The key is checked first, so an unknown type logs a warning and returns null instead of
		// indexing a missing entry.
		IDictionary<string, JsonData> tempSkillDic = skillBasicDatas.AsObject;
		if(tempSkillDic.ContainsKey(strType)) {
			return skillBasicDatas[strType];
		} else {
			Utils.logWarning("wrong skill type! " + type);
			return null;
		}
	}

	/**
	 * 获得角色其他可选技能基础数据
	 */
	public JsonData getPlayerSkillBasicData(PlayerSkill.Type type) {
		// This table is keyed by the enum name, and unknown names return null after a warning.
		string strType = type.ToString();
		IDictionary<string, JsonData> tempSkillDic = playerSkillBasicDatas.AsObject;
		if(tempSkillDic.ContainsKey(strType)) {
			return playerSkillBasicDatas[strType];
		} else {
			Utils.logWarning("wrong skill type! " + type);
			return null;
		}
	}
	
	/**
	 * 获得天赋数据
	 */
	public JsonData getTalentBasicData(Talent.Type type) {
		// Keyed by the numeric enum value. A missing key returns null and logs the same skill-type
		// warning as the skill lookup.
		string strType = ((int)type).ToString();
		IDictionary<string, JsonData> tempTalentDic = talentBasicDatas.AsObject;
		if(tempTalentDic.ContainsKey(strType)) {
			return talentBasicDatas[strType];
		} else {
			Utils.logWarning("wrong skill type! " + type);
			return null;
		}
	}
	
	/**
	 * 获得武器基础数据
	 */
	public JsonData getWeaponBasicData(Weapon.Type type) {
		// None returns null without touching the table, so callers can pass an empty weapon slot.
		if(type != Weapon.Type.None) {
			string strType = ((int)type).ToString();
			return weaponBasicDatas[strType];
		} else {
			return null;
		}
	}

	/**
	 * 获得护甲基础数据
	 */
	public JsonData getArmorBasicData(Armor.Type type) {
		// Unknown returns null without a lookup. Every other armor type is keyed by its number.
		if(type != Armor.Type.Unknown) {
			string strType = ((int)type).ToString();
			return armorBasicDatas[strType];
		} else {
			return null;
		}
	}

	/**
	 * 获得药水基础数据
	 */
	public JsonData getPotionBasicData(Potion.Type type) {
		// None returns null without a lookup. Every other potion type is keyed by its number.
		if(type != Potion.Type.None) {
			string strType = ((int)type).ToString();
			return potionBasicDatas[strType];
		} else {
			return null;
		}
	}
	
	/**
	 * 获得地图基础数据
	 * index - 地图序号
	 */
	public JsonData getLandBasicData(int index) {
		// The land number is turned into a text key, so land 1 reads entry "1". It is not an array
		// position.
		string strIndex = index.ToString();
		return landBasicDatas[strIndex];
	}
	
	/**
	 * 获得秘密世界总数
	 */
	public int getSecretWorldTotalTypes() {
		// The secret-world table is used as an array, so this count is the number of entries.
		// Valid indexes for getSecretWorldBasicData run from 0 to Count − 1.
		return secretWorldBasicDatas.Count;
	}
	
	/**
	 * 获得秘密世界基础数据
	 * index - 秘密世界序号
	 */
	public JsonData getSecretWorldBasicData(int index) {
		// Indexed by array position, unlike the land table, which uses text keys.
		return secretWorldBasicDatas[index];
	}

	/**
	 * 获得魔法基础数据
	 */
	public JsonData getMagicBasicData(Magic.Type type) {
		string strType = ((int)type).ToString();
		return magicBasicDatas[strType];
	}
	
	/**
	 * 获得游戏内付费产品数据
	 */
	public List<GoldProduct> getGoldProducts() {
		string productTypeName = "gold_product";
		// Products are read from the "gold_product" array. Any other shape returns null.
		JsonData jsonData = productBasicDatas[productTypeName];
		if(jsonData != null && jsonData.IsArray) {
			List<JsonData> jsonList = jsonData.AsArray;
			List<GoldProduct> productList = new List<GoldProduct>();
			
			int index = 0;
			// parse json data to GoldProduct data
			foreach(JsonData tempData in jsonList) {
				// Display names are localized strings numbered from 1 in array order, so the first
				// entry uses "S_GOLD_PRODUCT_1".
				string name = Utils.getString("S_GOLD_PRODUCT_" + (index + 1));
				// Each entry must have integer "amount" and "gems" fields; both are cast directly.
				int amount = (int)tempData["amount"];
				int gems = (int)tempData["gems"];
				GoldProduct product = GoldProduct.getInstance(name, amount, gems);
				
				productList.Add(product);
				index++;
			}
			
			return productList;
		}
		
		return null;
	}
	
	/**
	 * 获得成就数据
	 */
	public JsonData getAchievementBasicDatas() {
		// Returns the whole achievement tree rather than one entry, so callers walk it themselves.
		return achievementBasicDatas;
	}

	#endregion
	
	#region 场景管理相关方法
	/**
	 * 切换场景，进入新的场景
	 */
	public void changeScene(string sceneName, bool bPixelEffect = false) {
		// trigger: scene's onExit() method
		if(currentScene != null) {
			// The scene being left is told first, before the new manager starts loading the next
			// scene.
			currentScene.onExit();
		}
		
		// initialize SceneManager with an specified SMSceneConfiguration file and the template
		SMSceneManager sm = new SMSceneManager( SMSceneConfigurationLoader.LoadActiveConfiguration( "SceneManagerConfig" ) );
		// Picks a slot in transitionPrefab: 7 is SMPixelateTransition and 2 is SMBlindsTransition.
		int transitionIndex = bPixelEffect ? 7 : 2;
		sm.TransitionPrefab = transitionPrefab[transitionIndex];
		
		// this is, by default, how you can switch scenes. This will use the transition prefab
		// to alpha on/off and will cross fade audio from the current audio source to the new one
		sm.LoadScreen(sceneName);
	}
	
	/**
	 * 设置当前场景
	 */
	public void setCurrentScene(MyScene aScene) {
		// Stores the scene that the next changeScene call will send onExit to.
		currentScene = aScene;
	}
	
	/**
	 * 获取当前场景
	 */
	public MyScene getCurrScene() {
		// Returns null until setCurrentScene has been called.
		return currentScene;
	}
	
	#endregion
	
	#region Game Data设置
	
	// 为游戏玩家创建一个随机等级的客户角色
	public static Monster createNewMonsterData(int lvOffset = 0) {
		// Reads the player's monster from GameData, so GameData.instance and its playerData must
		// exist before this runs.
		Monster playerData = GameData.instance.playerData;
		// The random level falls 6 to 3 levels below the player, moved by lvOffset. Example:
		// player level 10 with offset 0 gives the range 4 to 7.
		int minLevel = playerData.level - 6 + lvOffset;
		int maxLevel = playerData.level - 3 + lvOffset;
		// Both ends are clamped. At player level 2, the range -4..-1 becomes 1..1, so the monster
		// is level 1.
		if(minLevel < 1) {
			minLevel = 1;
		}
		if(maxLevel > 99) {
			maxLevel = 99;
		} else if(maxLevel < 1) {
			maxLevel = 1;
		}
		int monsterLevel = Utils.randomIntWithin(minLevel, maxLevel);
		// 随机一个角色类型
		Monster.Type monsterType = Monster.getRandomUnlockedMonsterType();
		// The monster is created at level 1 and then raised to the rolled level. Its money is
		// reset after the level is set.
		Monster monster = Monster.getInstance(monsterType, 1);
		monster.assignLevel(monsterLevel, true);
		monster.resetMoney();
		
		return monster;
	}

	// 将服务器传回的json格式的item list解析为item 对象列表
	public List<Item> parseItemListJson(List<JsonData> jsonArray) {
		// Builds one Item per JSON element, in the same order. An empty array gives an empty list.
		List<Item> items = new List<Item>();
		
		foreach(JsonData itemData in jsonArray) {
			Item item = Item.getInstanceFromJSON(itemData);
			items.Add(item);
		}
		
		return items;
	}
	
	// 获得Item原型
	public static Item getPrototypeItem(Item item) {
		// Uses the item's own kind, type and level to look up a fresh prototype of the same item.
		int type = Item.getType(item);
		return getPrototypeItem(item.kind, type, item.level);
	}

	// 获得Item原型
	public static Item getPrototypeItem(Item.Kind kind, int type, int level) {
		// Only weapons, armor and potions have prototypes. Any other kind returns null.
		switch(kind) {
			case Item.Kind.Weapon:
				return Weapon.getPrototype((Weapon.Type)type, level);
			case Item.Kind.Armor:
				return Armor.getPrototype((Armor.Type)type, level);
			case Item.Kind.Potion:
				return Potion.getPrototype((Potion.Type)type, level);
			default:
				return null;
		}
	}
	
	// 根据关卡索引值获取对应的NPC角色类型
	public static Monster.Type getBossTypeByIndex(int landIdx) {
		int bossIdx = 0;
		// Every fifth land has a boss. Land 10 gives boss slot 2, which maps to Swordman + 1. Land
		// 0 also passes the modulo test but gives slot 0, so it returns Unknown.
		if(landIdx % 5 == 0) {
			bossIdx = landIdx / 5;
		}
		// Land 44 is not a multiple of 5 but is forced to boss slot 9, which maps to Swordman + 8.
		if(landIdx == 44) {	// 第44关特殊处理为Evil King
			bossIdx = 09;
		}
		
		// 如果属于需要特殊处理的NPC角色
		if(bossIdx > 0) {
			// Relies on the boss types following Swordman in the enum in slot order.
			return Monster.Type.Swordman + bossIdx - 1;
		}
		
		return Monster.Type.Unknown;
	}
	
	// 根据NPC角色类型获取其关卡索引值
	public static int getLandIndexByBossType(Monster.Type type) {
		int result = 0;
		// This reverses getBossTypeByIndex. Swordman gives land 5, Swordman + 1 gives land 10, and
		// King is mapped to land 44.
		if(type != Monster.Type.King) {
			int tempIndex = (int)type - (int)Monster.Type.Swordman;
			result = (tempIndex + 1) * 5;
		} else {
			result = 44;
		}

		return result;
	}
	
	#endregion
	
	#region 数据检验方法
	
	/*
	 * 获得每个等级武器的评分
	 */
	public static void checkWeaponScore() {
		Utils.log("=============== check weapon score ===============");
		// check weapon score for each level
		for(int level=1; level<=10; level++) {
			Utils.log("=================[level " + level + "]====================");
			List<Weapon> weapons = Weapon.getPrototypeList(true, level, level);
			foreach(Weapon weapon in weapons) {
				// The rating fields are per mille: accuracy 900 means 0.9. Example: damage 10–20
				// (average 15) plus 5 elemental damage, accuracy 0.9, crit 0.1 (multiplier 0.3 +
				// 0.9 = 1.2), one target (factor 1) and attack speed 1000 (interval 1) gives 20 ×
				// 0.9 × 1.2 × 1 / 1 = 21.6 dps.
				float dmgAvg = (weapon.dmgMin + weapon.dmgMax) / 2f;	// 攻击力
				float elementDmgAvg = weapon.fireDmg + weapon.iceDmg + weapon.lightningDmg + weapon.poisonDmg;	// 元素伤害
				float accuracy = weapon.r_accuracy / 1000f;	// 命中率
				float criticalProb = weapon.r_criticalChance / 1000f;	// 暴击几率
				// A critical hit counts as triple damage and every other hit as single damage, so
				// this is the expected damage multiplier.
				float multiple = (criticalProb * 3f) + (1 - criticalProb);	// 暴击浮动倍数
				// Extra targets count at half weight: one target gives 1 and three targets give 2.
				float targetFactor = (1 + weapon.targetNumber) / 2f;	// 目标数量
				float interval = 1000f / weapon.r_attackSpeed;	// 攻击频率
				// 计算获得武器的dps
				float finalDmgAvg = ((dmgAvg + elementDmgAvg) * accuracy * multiple * targetFactor) / interval;
				// calculate stun per seconds = stunChance / interval
				float stunPS = weapon.r_stunChance / 1000f / interval;
				// print results:
				Utils.logFormat("[{0} >>> dps: {1}, damage: {2} ~ {3}, accuracy: {4}, interval: {5}, stunPS: {6}, range: {7}",
				                weapon.name, finalDmgAvg, weapon.dmgMin, weapon.dmgMax, weapon.r_accuracy, interval, stunPS, weapon.attackRange);
			}
		}
	}

	/*
	 * 获得每个等级护甲的评分
	 */
	public static void checkArmorScore() {
		Utils.log("=============== check armor score ===============");
		// check armor score for each level
		for(int level=1; level<=10; level++) {
			Utils.log("=================[level " + level + "]====================");
			List<Armor> armors = Armor.getPrototypeList(true, level, level);
			foreach(Armor armor in armors) {
				// The resist value is divided by 10 for display, so it is treated as tenths of a
				// percent; 125 prints as "12.5%".
				float physicalRestRate = Monster.calculatePhysicalResist(armor.ac);	// 物理减伤百分比
				string physicalRest = (physicalRestRate / 10f) + "%";
				int staticAttrs = armor.con + armor.str + armor.dex + armor.inte;	// 静态属性和
				// 元素抗性和
				int elementalResist = armor.r_fireResist + armor.r_iceResist + armor.r_lightningResist + armor.r_poisonResist;

				// 计算获得护甲的评分
				// score = ac * 5 + (con + str + dex + inte) * 10 + hp * 0.67 + dodge * 3 + (fire + ice + lightning + poison) * 2 + move * 3.5
				float score = armor.ac * 5 + (staticAttrs * 10) + armor.hp * 0.67f + armor.r_dodgeChance * 3 + elementalResist * 2 + armor.r_moveSpeed * 3.5f;
				// print results:
				Utils.logFormat("[{0} >>> score: {1}, ac: {2}, physicalResist: {3}, hp/mp:[{4}/{5}], attrs: [{6}, {7}, {8}, {9}], dodge: {10}, elemental resist:[{11}, {12}, {13}, {14}], move speed: {15}",
				                armor.name, score, armor.ac, physicalRest, armor.hp, armor.mp, armor.con, armor.str, armor.dex, armor.inte, armor.r_dodgeChance, 
				                armor.r_fireResist, armor.r_iceResist, armor.r_lightningResist, armor.r_poisonResist, armor.r_moveSpeed);
			}
		}
	}
	
	/*
	 * 检查全部角色数据
	 */
	public static void checkAllMonsters() {
		Utils.log("=============== check all monsters ===============");
		Dictionary<Weapon.Type, int> weaponTypes = new Dictionary<Weapon.Type, int>();
		// Prepares a zero counter for the eight weapon types starting at Sword. Each monster's
		// dreamWeapon must be one of these, because the increment below needs the key to exist.
		for(int idx=0; idx<8; idx++) {
			Weapon.Type type = Weapon.Type.Sword + idx;
			weaponTypes.Add(type, 0);
		}
		// Checks the 30 monster types starting at Orc, each created at level 1.
		for(int idx=0; idx<30; idx++) {
			Monster.Type type = Monster.Type.Orc + idx;
			Monster monster = Monster.getInstance(type, 1);
			float totalGrowPts = monster.growCon + monster.growStr + monster.growDex + monster.growInte;
			Utils.log(monster.getName() + " > [" + monster.growCon + "," + monster.growStr + "," + monster.growDex + "," + monster.growInte + "], totalGrowPts = " + totalGrowPts 
			          + ", dream weapon: " + monster.dreamWeapon + ", talent: " + monster.talentType);
			// A monster whose four growth values add up to less than 5 gets a warning.
			if(totalGrowPts < 5) {
				Utils.logWarning(monster.getName() + "'s grow points value is wrong! totalGrowPts: " + totalGrowPts);
			}
			weaponTypes[monster.dreamWeapon]++;
		}
		Utils.log("=============== dream weapon spread ===============");
		foreach(KeyValuePair<Weapon.Type, int> kvp in weaponTypes) {
			Weapon.Type type = kvp.Key;
			int typeNum = kvp.Value;
			Utils.log(" > " + type + ": " + typeNum);
		}
	}
	
	/*
	 * 输出角色等级从1到99需要的经验值
	 */
	public static void checkMonsterReqExp() {
		Utils.log("=============== check monster req exp ===============");
		int prevLvReqExp = 0;
		for(int i=0; i<99; i++) {
			int level = i + 1;
			int reqExp = Monster.calculateReqExp(level);
			int expGap = reqExp - prevLvReqExp;
			int expPerKill = Monster.calculateDeadExp(level);
			// Rounds the division up. Example: a gap of 250 with 100 experience per kill gives 2 +
			// 1 = 3 kills.
			int shouldKill = expGap / expPerKill + (expGap % expPerKill > 0 ? 1 : 0);
			Utils.log("Level " + level + " = " + reqExp + ", expGap: " + expGap + ", should kill: " + shouldKill);
			// Each level's gap is measured from the level before it. Level 1 is measured from 0.
			prevLvReqExp = reqExp;
		}
	}
	
	/*
	 * 检查全部地图数据
	 */
	public static void checkAllLands() {
		Utils.log("============ check all lands ==============");
		// Lands are numbered 1 to 44, which matches the land count used by the boss mapping.
		for(int idx=1; idx<=44; idx++) {
			Land land = Land.getInstance(idx);
			// init resource amount
			land.initResourceAmount();
			land.logData();
		}
	} 
	
	/*
	 * 检查当前地图的平均可获得的金币值
	 */
	public static void checkAllLandsAvgGold() {
		Utils.log("============ check all lands avg gold ==============");
		for(int idx=1; idx<=44; idx++) {
			// calculate avg chest amount
			Land land = Land.getInstance(idx);
			int chestTypes = land.chestCount;
			// Half of the chest slots are counted as filled on average. Example: 4 chests gives 2,
			// and then 0.1 × 12 × 2 = 2.4 gold drops.
			float avgChestCount = (chestTypes * 0.5f);
			// calculate avg gold amount
			int count = 12;
			float avgGoldCount = 0.1f * count * avgChestCount;
			// 根据关卡最低可获得的金币计算该关卡获得的平均金币价值
			int minMonsterLv = land.minMonsterLv;
			// Gold value is taken at the land's lowest monster level, so the result is the low end
			// for that land.
			float goldValue = Gold.getAvgValueByLevel(minMonsterLv);
			float avgGoldValue = avgGoldCount * goldValue;
			Utils.log("[" + idx + "] >>> avgChestCount: " + avgChestCount + ", avgGoldCount: " + avgGoldCount 
				+ ", goldValue: " + goldValue + " ===> " + avgGoldValue);
		}
	}
	
	/*
	 * 计算每种类型的地图有多少
	 */
	public static void calculateAllLandTypes() {
		Utils.log("============ calcualte all land types ==============");
		Dictionary<Land.Type, int> typeCountDic = new Dictionary<Land.Type, int>();
		// The counter holds only these four land types. Any land with another type would fail the
		// increment below.
		typeCountDic.Add(Land.Type.Plain, 0);
		typeCountDic.Add(Land.Type.Rocky, 0);
		typeCountDic.Add(Land.Type.Forest, 0);
		typeCountDic.Add(Land.Type.Swamp, 0);
		
		for(int idx=1; idx<=44; idx++) {
			Land land = Land.getInstance(idx);
			Land.Type type = land.type;
			typeCountDic[type]++;
		}

		Utils.logDictionary(typeCountDic);
	}
	
	/*
	 * 计算每种地图中可获得的平均木材、石材和药草数量
	 */
	public static void calculateLandResoruce() {
		// Runs 10 samples for each of the four land types. Each sample takes land 1 and overrides
		// its type before rolling resources, so only the type changes between runs.
		for(int i=0; i<4; i++ ) {
			Utils.log("=====================================");
			for(int n=0; n<10; n++) {
				Land land = Land.getInstance(1);
				switch(i) {
					case 0:
						land.type = Land.Type.Plain;
						break;
					case 1:
						land.type = Land.Type.Forest;
						break;
					case 2:
						land.type = Land.Type.Rocky;
						break;
					case 3:
						land.type = Land.Type.Swamp;
						break;
				}
				land.initResourceAmount();
				int factor = 7;
				// Trees and rocks count 7 each and herbs count 1. Example: 3 trees, 2 rocks and 5
				// herbs give 21 + 14 + 5 = 40.
				int total = land.treeCount * factor + land.rockCount * factor + land.herbCount;
				Utils.log("[" + land.type + "] ####### res = " + land.treeCount + ", " + land.rockCount + ", " + land.herbCount + " >>> total = " + total);
			}
		}
	}
	
	/*
	 * 检查全部Boss数据
	 */
	public static void checkAllBosses() {
		Utils.log("=============== check all bosses ===============");
		// Checks the nine boss types starting at Swordman, the same range that getBossTypeByIndex
		// produces. Each is created at level 99 and given boss attributes and items before
		// logging.
		for(int idx=0; idx<9; idx++) {
			Monster.Type type = Monster.Type.Swordman + idx;
			int level = 99;
			Monster monster = Monster.getInstance(type, level);
			monster.setAsBoss();
			monster.feedBossAttrAndItems();
			Utils.log(monster.getKeyAttrString());
		}
	}
	
	/*
	 * 检查攻击魔法的数值
	 */
	public static void checkAllDestructiveMagic() {
		Utils.log("=============== check all destructive magic ===============");
		// Checks five magic types starting at Ice_Bolt, each at level 5, against a base damage of
		// 400.
		for(int idx=0; idx<5; idx++) {
			Magic.Type type = Magic.Type.Ice_Bolt + idx;
			Magic magic = Magic.getInstance(type, 5);
			float levelFactor = magic.getLevelFactor();
			float damageFactor = magic.effectFactor * levelFactor;
			int targetNumber = magic.targetNumber;
			int magicDmg = 400;
			// Example: effect factor 1.5, level factor 1 and 2 targets gives 400 × 1.5 × 2 = 1200.
			int tempDmg = Mathf.RoundToInt(magicDmg * damageFactor * targetNumber);
			if(type == Magic.Type.Chain_Lightning) {
				// 链式魔法特殊处理
				damageFactor = 0;
				// For chain lightning, the effect factor is how much each of the four hops loses.
				// With effect factor 0.2 and level factor 1, the hops add 1 + 0.8 + 0.6 + 0.4 =
				// 2.8, giving a damage of 1120, and the target number is not used.
				for(int chainNum=0; chainNum<4; chainNum++) {
					damageFactor += ((1 - chainNum * magic.effectFactor) * levelFactor);
				}
				tempDmg = Mathf.RoundToInt(magicDmg * damageFactor);
			}
			Utils.log("[" + magic.name + "] factor: " + damageFactor + ", number: " + targetNumber + ", total dmg: " + tempDmg);
		}
	}
	
	/*
	 * 检查Item属性范围计算
	 */
	public static void checkAllItemAttrs() {
		// The loop runs only for level 10.
		for(int level=10; level<=10; level++) {
			float attrFactor = Item.getLevelFactor(Item.Kind.Weapon, level);
			// Attribute rolls range from half to one and a half times the level factor; the
			// minimum and maximum values are computed at those two ends.
			float randMin = attrFactor * 0.5f;
			float randMax = attrFactor * 1.5f;
			Utils.log("=============== check all item attributes, level: " + level + ", factor: " + attrFactor + " ===============");
			for(int idx=0; idx<39; idx++) {
				ItemAttr.Type type = ItemAttr.Type.CriticalChance + idx;
				string name = ItemAttr.getName(type, false);
				int min = ItemAttr.calculateValue(type, randMin);
				int max = ItemAttr.calculateValue(type, randMax);
				string minStr = string.Empty;
				string maxStr = string.Empty;
				string unit = string.Empty;
				if(ItemAttr.isValuePercentage(type)) {
					// Percentage attributes are stored in tenths, so 125 prints as "12.5%". Other
					// attributes print as whole points.
					minStr = (min / 10f).ToString("F1");
					maxStr = (max / 10f).ToString("F1");
					unit = "%";
				} else {
					minStr = min.ToString();
					maxStr = max.ToString();
					unit = " pts";
				}
				Utils.log("[" + name + "] value: " + minStr + " ~ " + maxStr + unit);
			}
		}
	}
	
	/*
	 * 检查当前全部天赋
	 */
	public static void checkAllTalents() {
		Utils.log("============ check all talents ==============");
		// Talent types 1 to 39 are cast directly from their numbers, with a null owner.
		for(int idx=1; idx<=39; idx++) {
			Talent.Type type = (Talent.Type)idx;
			Talent talent = Talent.getInstance(type, null);
			Utils.log(talent.ToString());
		}
	}
	
	/*
	 * 随机数测算
	 */
	public void checkRandomNumberGenerator() {
		// Runs as a coroutine so that the draws are spread over frames instead of blocking one
		// frame.
		StartCoroutine(processRandomNumberGenerator());
	}
	
	/*
	 * 随机数测算 - 运行100次，统计比较指定数值内出现的次数
	 */
	IEnumerator processRandomNumberGenerator() {
		Utils.log("=================================");
		Dictionary<int, int> summary = new Dictionary<int, int>();
		// The threshold is 0.07 × 1000 = 70, so count tallies draws below 70 out of 100.
		int chanceNum = Mathf.RoundToInt(0.07f * 1000);
		int count = 0;
		for (int i = 0; i < 100; i++) {
			// Waits 0.01 seconds before each draw, so the 100 draws take at least one second.
			yield return new WaitForSeconds(0.01f);
			int num = Utils.randomInt(1000);
			Utils.log(">>> " + num);
			if(summary.ContainsKey(num)) {
				int val = summary[num] + 1;
				summary[num] = val;
			} else {
				summary.Add(num, 1);
			}
			if(num < chanceNum) {
				count++;
			}
		}
		
		Utils.log(">>>>>>>>>>>>>>>>> count = " + count);
	}
	#endregion
	
	#region 工具方法
	
	/**
	 * 判断当前语言是否为中文或者日文
	 */
	public static bool isAsiaLanguage() {
		Const.Language language = UserPref.getLanguage();
		// Returns true for every language other than English, not only for Chinese or Japanese.
		return language != Const.Language.English;
	}
	
	/**
	 * 判断当前语言是否为英文
	 */
	public static bool isEnglish() {
		Const.Language language = UserPref.getLanguage();
		return language == Const.Language.English;
	}
	
	/**
	 * 判断当前版本是否高于目标版本
	 */
	public static bool isHigherVersion(string version, string targetVersion) {
		if(version == null || targetVersion == null) {
			return false;
		}
		// Equal strings are never higher. Otherwise, the three dot-separated numbers are compared
		// in order as integers, so "1.10.0" is higher than "1.9.3" even though it sorts lower as
		// text.
		if(version.CompareTo(targetVersion) != 0) {
			string[] versions = version.Split('.');
			string[] targetVersions = targetVersion.Split('.');
			bool bHigher = false;
			// Versions that do not have exactly three parts are never reported as higher. Parts
			// that are not numbers make int.Parse throw.
			if(versions.Length == 3 && targetVersions.Length == 3) {
				int mainVersion = int.Parse(versions[0]);
				int subVersionR = int.Parse(targetVersions[0]);
				int subVersionM = int.Parse(versions[1]);
				int subVersionMR = int.Parse(targetVersions[1]);
				int minVersion = int.Parse(versions[2]);
				int minVersionR = int.Parse(targetVersions[2]);
				if(mainVersion > subVersionR) {
					bHigher = true;
				} else if(mainVersion == subVersionR) {
					if(subVersionM > subVersionMR) {
						bHigher = true;
					} else if(subVersionM == subVersionMR) {
						if(minVersion > minVersionR) {
							bHigher = true;
						}
					}
				}
			}
			return bHigher;
		}
		return false;
	}
	
	/**
	 * 判断当前版本是否低于目标版本
	 */
	public static bool isLowerVersion(string version, string targetVersion) {
		if(version == null || targetVersion == null) {
			return false;
		}
		// 当前版本与目标版本不相同，并且不高于目标版本
		if(version.CompareTo(targetVersion) != 0 && !isHigherVersion(version, targetVersion)) {
			return true;
		}
		return false;
	}
	
	
	/**
	 * 生成用户登陆的token信息：Md5(userId_password_salt)
	 */
	public static string generatePlayerToken(string userId, string password) {
		// The hash input joins the user id, the password and a fixed suffix with underscores; the
		// same inputs always give the same token.
		string str = userId + "_" + password + "_TOKEN_SALT_PLACEHOLDER";
		return Utils.md5(str);
	}
	
	/**
	 * 生成游戏通讯token信息：Md5(token_salt_timestamp)
	 */
	public static string generateAccessToken(string userId, string token, string timestamp = null) {
		// When no timestamp is given, the current time from Utils.getNow is used. A caller that
		// needs to reproduce the hash must pass that same timestamp back in.
		if(timestamp == null) {
			timestamp = Utils.getNow();
		}
		// Only the token and the timestamp go into the hash; userId does not.
		string str = token + "_TOKEN_SALT_PLACEHOLDER_" + timestamp;
		return Utils.md5(str);
	}
	
	/**
	 * 生成设备号(UUID)
	 */
	public static string generateDeviceId(bool bForce = false) {
		string deviceId = UserPref.getDeviceId();
		// The id is created once and stored in UserPref. Later calls return the stored value
		// unless bForce is true or nothing was stored yet.
		if(bForce || string.IsNullOrEmpty(deviceId)) {
			deviceId = "device_" + SystemInfo.deviceUniqueIdentifier;
			UserPref.setDeviceId(deviceId);
		}
		return deviceId;
	}
	
	/**
	 * 获取当前运行平台
	 */
	public static Const.Platform getPlatform() {
		Const.Platform platform = Const.Platform.Unknown;
		
		// The Unknown default is overwritten straight away, so this always returns Android.
		platform = Const.Platform.Android;
		
		return platform;
	}
	
	/*
	 * 判断当前版本是否完整版
	 */
	public static bool isFullVersion() {
		// Returns false while GameData has no instance.
		return GameData.instance != null && GameData.instance.bFullVersion;
	}
	
	/**
	 * 升级为完整版
	 */
	public static void upgradeFullVersion() {
		if(GameData.instance != null) {
			GameData.instance.bFullVersion = true;
		} else {
			Utils.logWarning("game data is null!");
		}
	}
	
	/**
	 * 升级为试玩版
	 */
	public static void downgradeFullVersion() {
		if(GameData.instance != null) {
			GameData.instance.bFullVersion = false;
		} else {
			Utils.logWarning("game data is null!");
		}
	}
	
	/**
	 * 恢复历史交易
	 */
	public static List<IAPTransaction> restorePurchasedTransactions() {
		// restore purchased full version or gems
		List<IAPTransaction> restoredTransactions = new List<IAPTransaction>();
		List<IAPTransaction> transactions = PersistentData.instance.getTransactions();
		foreach(IAPTransaction transaction in transactions) {
			// A full-version purchase is restored only while the game is not yet full version.
			// Once the first one sets the flag, later full-version records are skipped, so their
			// gems are not added twice.
			if(IAPManager.isFullVersionProduct(transaction.productId)) {
				if(!GameData.instance.bFullVersion) {
					GameManager.upgradeFullVersion();
					GameData.instance.increaseGem(transaction.amount);
					restoredTransactions.Add(transaction);
				}
			} else if(IAPManager.isGemProduct(transaction.productId)) {
				GameData.instance.increaseGem(transaction.amount);
				restoredTransactions.Add(transaction);
			}
		}
		
		return restoredTransactions;
	}

	/*
	 * 恢复交易中完整版数据
	 */
	public static bool restoreFullVersionTransaction() {
		List<IAPTransaction> transactions = PersistentData.instance.getTransactions();
		// Stops at the first full-version record that applies and returns true. Returns false when
		// there is none or the game is already full version.
		foreach(IAPTransaction transaction in transactions) {
			if(IAPManager.isFullVersionProduct(transaction.productId)) {
				if(!GameData.instance.bFullVersion) {
					GameManager.upgradeFullVersion();
					GameData.instance.increaseGem(transaction.amount);
					Utils.log(">>>>>>>>> has restored full version transaction.");
					return true;
				}
			}
		}
		return false;
	}
	
	/*
	 * 清除交易数据
	 */
	public static void clearTransactions() {
		PersistentData.instance.clearTransactions(true);
	}
	
	#endregion
	
	#region 补偿机制
	
	/*
	 * 计算补偿的蛋石数量
	 */
	public static int calculateGemsForCompensation() {
		int result = 0;
		if(GameData.instance != null) {
			GameData gameData = GameData.instance;
			// 已购买的蛋石数量
			int gemCount = gameData.getGem();
			
			// player's hero
			Monster heroMonster = gameData.playerData;
			// player's money
			int playerMoney = heroMonster.money;
			// Example: 100 stored gems, 1000 money (4 gems) and level 10 (50 gems) make 154 before
			// customers are added.
			int moneyGem = playerMoney / 250;
			// player's level
			int level = heroMonster.level;
			int levelGem = level * 5;
			
			// total gems = gemCount + moneyGem + levelGem + enemyGems
			result += gemCount;
			result += moneyGem;
			result += levelGem;
			
			// monster's gems
			List<Monster> customers = gameData.getCustomers();
			// Each customer adds 200 if super, 30 if stronger and 5 otherwise. Super is checked
			// first, so a customer that is both gets 200.
			foreach(Monster customerMonster in customers) {
				if(customerMonster.isSuper()) {
					result += 200;
				} else if(customerMonster.isStronger()) {
					result += 30;
				} else {
					result += 5;
				}
			}

			// 55 is subtracted only when the total is above 55. Example: 154 + 200 + 30 + 5 = 389
			// becomes 334, while a total of 40 stays 40. With no GameData, the result is 0.
			if(result > 55) {
				result -= 55;
			}
		}
		
		return result;
	}
	
	#endregion
}
