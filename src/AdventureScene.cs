using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Battle scene for one land (TempData.currLand, chosen on the map). The player walks the land with
/// the companions picked for the trip, gathers trees, rocks and chests, recruits the land's wild
/// creature and fights the human adventurers living there; fog lifts around the player and
/// enemies wake when the player comes near. Leaving through the exit shows the result dialog,
/// which pays out what was picked and returns to the shop.
/// </summary>
public class AdventureScene : MyScene
{
	// The land's size when the background has no measurable bounds.
	private const float DEFAULT_LAND_WIDTH = 20f;
	private const float DEFAULT_LAND_HEIGHT = 12f;
	// Nothing is placed this close to the land's border.
	private const float LAND_MARGIN = 1f;
	// Objects keep this distance from the player's arrival point.
	private const float SAFE_DISTANCE = 3f;

	private const float FOG_TILE_SIZE = 1f;
	private const float FOG_REVEAL_RADIUS = 2.5f;
	// A sleeping enemy wakes when the player comes this close: a little beyond the range at which
	// the player stops on seeing an enemy (MonsterSprite.detectEnemy), or it would never wake.
	private const float TRIGGER_ENEMY_DISTANCE = MonsterSprite.DETECT_ENEMY_RANGE + 1f;
	private const float ENEMY_SLEEPING_RADIUS = 1.5f;
	// A bribe lures the nearest human within this range.
	private const float BRIBE_RANGE = 5f;

	private const int MAX_NATURE_OBJECTS = 6;
	private const float NATURE_PERIOD_INTERVAL = 0.5f;
	// Totem.process counts one call per second.
	private const float TOTEM_PERIOD_INTERVAL = 1f;
	// The first summon of a cast waits this long before it acts, so the cast is seen first.
	private const float SUMMON_PAUSE = 0.5f;
	private const int PORTAL_CHANCE = 10;

	public GameObject background;
	public GameObject spawnArea;
	public GameObject fogLayer;
	public ExitArea exitArea;
	public Portal portal;

	public GameObject btnPause;
	public GameObject btnCommand;
	public GameObject btnBribe;
	public GameObject btnFlee;
	public GameObject btnThrowStone;
	public GameObject btnTrap;
	public GameObject btnTower;
	public GameObject btnTotemHealing;
	public GameObject btnTotemRestoreMp;
	public GameObject btnTotemPowerUp;
	public GameObject btnLeave;
	public GameObject lblCommand;
	public GameObject bloodyMask;
	public GameObject monsterInfoPanel;

	public MagicSystem magicSystem;
	public AdventureResultDialog resultDlg;

	private Land land;

	// The player's side: companions, recruited creatures and their summons.
	private List<MonsterSprite> monsters = new List<MonsterSprite>();
	private List<MonsterSprite> enemies = new List<MonsterSprite>();
	// Wild creatures of the land that can be talked into joining.
	private List<MonsterSprite> wildMonsters = new List<MonsterSprite>();
	private List<OpenableObject> openableObjs = new List<OpenableObject>();
	private List<ResourceObject> resourceObjs = new List<ResourceObject>();
	private List<NatureObject> natureObjs = new List<NatureObject>();
	private List<Building> buildings = new List<Building>();
	private List<Totem> totems = new List<Totem>();
	private List<GameObject> fogTiles = new List<GameObject>();
	private List<Monster.Type> encounteredBosses = new List<Monster.Type>();
	private List<MonsterSprite> awakenEnemies = new List<MonsterSprite>();

	private Building tempBuilding;
	private bool bDestroyingBuilding;
	private GameObject draggingArrow;
	private MonsterSprite bribeTaker;
	private bool bShowingResult;
	private bool bReadyToLeave;
	// Waves survived on a village-attack quest.
	private int villageWave;

	private float natureElapsedTime;
	private float totemElapsedTime;

	public static AdventureScene instance = null;

	protected override void Awake()
	{
		base.Awake();

		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy(gameObject);
		}

		showPlayerInfo(true);

		land = TempData.instance.currLand;
		if (land == null) {
			// Reaching the scene without a chosen land explores the last unlocked one.
			land = Land.getInstance(Mathf.Max(1, GameData.instance.unlockedLandIndex));
			TempData.instance.currLand = land;
		}
		land.initResourceAmount();

		bloodyMask.SetActive(false);
		btnLeave.SetActive(false);
		monsterInfoPanel.SetActive(false);

		exitArea.adventureScene = this;
		portal.adventureScene = this;
		// The exit and the portal stand on the land away from the arrival point, or the player would arrive in them.
		exitArea.transform.position = getRandomPosInLand();
		portal.transform.position = getRandomPosInLand();
		// A portal to a secret world shows up now and then.
		portal.gameObject.SetActive(Utils.chance(PORTAL_CHANCE));

		setupDialog(resultDlg);
		resultDlg.bOnlyCollected = false;
	}

	protected override void Start()
	{
		base.Start();

		playerInfoPanel.gameObject.SetActive(true);

		// The player arrives at the spawn area, the companions around.
		Vector2 spawnPos = getSpawnPos();
		createPlayer(spawnPos);
		player.setScene(this);
		player.onRemoveCB = removeMonster;
		player.onDeadCB = onPlayerDead;
		player.getMonstersCB = getMonsters;
		player.getEnemiesCB = getEnemies;
		player.initWalkSpeed();
		player.initPickRadius();
		player.activate();

		createCompanions();
		createEnemies();
		createWildMonsters();
		createResources();
		createChests();
		createNatureObjects();
		createFog();

		updateCommandLabel();
		showMonsterInfoPanel();

		SoundManager.playBGM("BGM_adventure");

		// The advanced tutorial continues here with the battle steps once the map steps are done.
		if (Tutorial.isFinishedAdvance() && !Tutorial.isFinishedAll()) {
			bTutorialEnabled = true;
			tutorial.start(150, 1f);
		} else if (Tutorial.isFinishedAll()) {
			startOperationTutorial();
		}
	}

	protected override void Update()
	{
		base.Update();

		if (bReadyToLeave && Input.GetButtonUp("Fire1")) {
			doLeave();
		}

		if (bPaused) {
			return;
		}

		natureElapsedTime += Time.deltaTime;
		if (natureElapsedTime >= NATURE_PERIOD_INTERVAL) {
			natureElapsedTime -= NATURE_PERIOD_INTERVAL;
			foreach (NatureObject obj in new List<NatureObject>(natureObjs)) {
				if (obj != null) {
					obj.periodCall(NATURE_PERIOD_INTERVAL);
				}
			}
		}

		totemElapsedTime += Time.deltaTime;
		if (totemElapsedTime >= TOTEM_PERIOD_INTERVAL) {
			totemElapsedTime -= TOTEM_PERIOD_INTERVAL;
			foreach (Totem totem in new List<Totem>(totems)) {
				if (totem == null || !totem.process()) {
					totems.Remove(totem);
				}
			}
		}
	}

	#region land

	public Land getLand()
	{
		return land;
	}

	public Transform getObjectLayer()
	{
		return objectLayer;
	}

	private Vector2 getLandCenter()
	{
		return (Vector2)background.transform.position;
	}

	private Vector2 getLandSize()
	{
		Vector2 size = Utils.getBoundarySize(background);
		if (size.x < 1f || size.y < 1f) {
			size = new Vector2(DEFAULT_LAND_WIDTH, DEFAULT_LAND_HEIGHT);
		}
		return size;
	}

	private Vector2 getSpawnPos()
	{
		return (Vector2)spawnArea.transform.position;
	}

	/// <summary>
	/// A random point inside the land's margin that keeps SAFE_DISTANCE from the arrival point;
	/// after a few tries the last point is taken anyway.
	/// </summary>
	private Vector2 getRandomPosInLand()
	{
		Vector2 center = getLandCenter();
		Vector2 half = getLandSize() / 2f;
		Vector2 spawnPos = getSpawnPos();
		Vector2 pos = center;
		for (int i = 0; i < 10; i++) {
			pos.x = Utils.randomWithin(center.x - half.x + LAND_MARGIN, center.x + half.x - LAND_MARGIN);
			pos.y = Utils.randomWithin(center.y - half.y + LAND_MARGIN, center.y + half.y - LAND_MARGIN);
			if (Utils.getDistance(pos, spawnPos) >= SAFE_DISTANCE) {
				break;
			}
		}
		return pos;
	}

	#endregion

	#region creating the land's content

	private MonsterSprite createMonsterSprite(Monster data, bool bEnemy, Vector2 footPos)
	{
		GameObject orgObj = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
		GameObject gObj = Instantiate(orgObj, Vector3.zero, Quaternion.identity) as GameObject;
		gObj.transform.SetParent(monsterLayer.transform);
		gObj.name = data.type.ToString();

		MonsterSprite ms = gObj.GetComponent<MonsterSprite>();
		ms.bEnemy = bEnemy;
		ms.initWithData(data);
		ms.setScene(this);
		ms.getMonstersCB = getMonsters;
		ms.getEnemiesCB = getEnemies;
		ms.onRemoveCB = removeMonster;
		ms.onDeadCB = onMonsterDead;
		ms.onJoinCB = onMonsterJoined;
		ms.setFootPos(footPos);
		ms.initSortingOrder();

		if (bEnemy) {
			enemies.Add(ms);
		} else {
			monsters.Add(ms);
		}
		return ms;
	}

	/// <summary>
	/// The companions paid for on the map follow the player in their team order.
	/// </summary>
	private void createCompanions()
	{
		List<Monster> companions = TempData.instance.companions;
		if (companions == null) {
			return;
		}

		for (int i = 0; i < companions.Count; i++) {
			Monster m = companions[i];
			m.resetForAdventure();
			MonsterSprite ms = createMonsterSprite(m, false, getSpawnPos() + getSpawnOffset());
			ms.initFollowOffset(i);
			ms.assignBoss(player);
			ms.activate();
		}
	}

	/// <summary>
	/// The land's adventurers sleep in small groups and wake when the player comes near. Every
	/// fifth land and the last one hold a boss.
	/// </summary>
	private void createEnemies()
	{
		List<Monster.Type> types = land.enemyTypes;
		if (types == null || types.Count == 0) {
			return;
		}

		int groups = Mathf.Max(1, land.chestCount + 2);
		for (int g = 0; g < groups; g++) {
			Vector2 groupPos = getRandomPosInLand();
			int count = Utils.randomIntWithin(1, 3);
			for (int i = 0; i < count; i++) {
				Monster.Type type = types[Utils.randomInt(types.Count)];
				int lv = Utils.randomIntWithin(land.minMonsterLv, land.maxMonsterLv);
				Monster data = Monster.getInstance(type, lv, true, true);
				if (data.isHuman()) {
					data.feedHumanItems();
				}
				Vector2 pos = groupPos + new Vector2(Utils.randomWithin(-ENEMY_SLEEPING_RADIUS, ENEMY_SLEEPING_RADIUS), Utils.randomWithin(-ENEMY_SLEEPING_RADIUS, ENEMY_SLEEPING_RADIUS));
				MonsterSprite ms = createMonsterSprite(data, true, pos);
				ms.idle();
			}
		}

		Monster.Type bossType = GameManager.getBossTypeByIndex(land.index);
		if (bossType != Monster.Type.Unknown) {
			Monster boss = Monster.getInstance(bossType, land.maxMonsterLv, true, false);
			boss.setAsBoss();
			boss.feedBossAttrAndItems();
			MonsterSprite bs = createMonsterSprite(boss, true, getRandomPosInLand());
			// A boss already beaten tells no story again.
			bs.bSkipStory = GameData.instance.isBossKilled(bossType);
			bs.idle();
		}
	}

	/// <summary>
	/// The creature tied to this land on the map waits to be talked into joining.
	/// </summary>
	private void createWildMonsters()
	{
		Monster.Type type = GameData.instance.getLandAssociatedMonster(land.index);
		if (type == Monster.Type.Unknown) {
			return;
		}

		int lv = Utils.randomIntWithin(land.minMonsterLv, land.maxMonsterLv);
		Monster data = Monster.getInstance(type, lv, true, false);
		MonsterSprite ms = createMonsterSprite(data, false, getRandomPosInLand());
		monsters.Remove(ms);
		wildMonsters.Add(ms);
		ms.bNPC = true;
		ms.bAlly = true;
		ms.onClickCB = onWildMonsterClicked;
		ms.idle();
	}

	private void onWildMonsterClicked(MyObject myobj)
	{
		MonsterSprite ms = myobj.GetComponent<MonsterSprite>();
		if (ms != null && ms.bAlly && !Utils.isClickingGUI()) {
			makePlayerGoToTarget(ms.gameObject);
		}
	}

	private void createResources()
	{
		for (int i = 0; i < land.treeCount; i++) {
			createResourceObject("Tree", ResourceObject.Type.Tree, land.woodTypes);
		}
		for (int i = 0; i < land.rockCount; i++) {
			createResourceObject("Rock", ResourceObject.Type.Rock, land.oreTypes);
		}
	}

	/// <summary>
	/// A tree gives one of the land's woods, a rock one of its ores.
	/// </summary>
	private ResourceObject createResourceObject(string prefabName, ResourceObject.Type type, List<ItemMaterial.Type> matTypes)
	{
		ResourceObject res = ResourceObject.getInstance(prefabName, this);
		if (res == null) {
			logWarning("cannot create the resource: " + prefabName);
			return null;
		}

		res.type = type;
		if (matTypes.Count > 0) {
			res.matType = matTypes[Utils.randomInt(matTypes.Count)];
		}
		res.transform.SetParent(objectLayer);
		res.transform.position = getRandomPosInLand();
		res.decideAmount();
		res.initSortingOrder();
		resourceObjs.Add(res);
		return res;
	}

	/// <summary>
	/// Chests, a few barrels and, on quest lands, a carriage full of materials. Herbs lie on the
	/// ground as materials.
	/// </summary>
	private void createChests()
	{
		for (int i = 0; i < land.chestCount; i++) {
			Chest chest = Chest.getInstance(this, Chest.Quality.Unknown);
			placeOpenableObject(chest);
		}

		int barrels = Utils.randomIntWithin(1, 3);
		for (int i = 0; i < barrels; i++) {
			placeOpenableObject(Barrel.getInstance());
		}

		if (land.bFromQuest) {
			placeOpenableObject(Carriage.getInstance(this));
		}

		for (int i = 0; i < land.herbCount; i++) {
			if (land.herbTypes != null && land.herbTypes.Count > 0) {
				ItemMaterial.Type type = land.herbTypes[Utils.randomInt(land.herbTypes.Count)];
				ItemMaterial mat = createMaterial(type, getRandomPosInLand());
				if (mat != null) {
					mat.initSortingOrder();
				}
			}
		}
	}

	private void placeOpenableObject(OpenableObject obj)
	{
		if (obj == null) {
			return;
		}

		obj.transform.SetParent(objectLayer);
		obj.transform.position = getRandomPosInLand();
		obj.initSortingOrder(0);
		obj.initContent();
		openableObjs.Add(obj);
	}

	/// <summary>
	/// Each kind of land has its own hazard: tornados on plains, rolling rocks on rocky land, fire
	/// in forests and poison pools in swamps.
	/// </summary>
	private void createNatureObjects()
	{
		int count = Utils.randomIntWithin(0, 2);
		for (int i = 0; i < count; i++) {
			NatureObject obj = null;
			switch (land.type) {
			case Land.Type.Plain:
				obj = Tornado.getInstance();
				break;
			case Land.Type.Rocky:
				obj = RollingRock.getInstance();
				break;
			case Land.Type.Forest:
				obj = BurningFire.getInstance(0f);
				break;
			case Land.Type.Swamp:
				obj = PoisonPool.getInstance();
				break;
			}
			addNatureObject(obj, getRandomPosInLand());
		}
	}

	private void addNatureObject(NatureObject obj, Vector2 pos)
	{
		if (obj == null) {
			return;
		}
		obj.transform.SetParent(objectLayer);
		obj.setPosition(pos);
		natureObjs.Add(obj);
	}

	public bool isAbleToCreateNatureObjects()
	{
		return natureObjs.Count < MAX_NATURE_OBJECTS;
	}

	public void createBuringFire(Vector2 pos, float elapsedTime)
	{
		if (isAbleToCreateNatureObjects()) {
			addNatureObject(BurningFire.getInstance(elapsedTime), pos);
		}
	}

	public void removeNatureObject(NatureObject obj)
	{
		natureObjs.Remove(obj);
	}

	public void removeOpenableObj(OpenableObject obj)
	{
		openableObjs.Remove(obj);
	}

	public void removeResoruceObj(ResourceObject obj)
	{
		resourceObjs.Remove(obj);
	}

	/// <summary>
	/// The land starts covered; the tiles around the player are lifted as the player moves.
	/// </summary>
	private void createFog()
	{
		GameObject prefab = Utils.getPrefab("tile_fog");
		if (prefab == null) {
			return;
		}

		Vector2 center = getLandCenter();
		Vector2 size = getLandSize();
		int cols = Mathf.CeilToInt(size.x / FOG_TILE_SIZE);
		int rows = Mathf.CeilToInt(size.y / FOG_TILE_SIZE);
		for (int r = 0; r < rows; r++) {
			for (int c = 0; c < cols; c++) {
				GameObject tile = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				tile.name = "Fog";
				tile.transform.SetParent(fogLayer.transform);
				float x = center.x - size.x / 2f + FOG_TILE_SIZE * (c + 0.5f);
				float y = center.y - size.y / 2f + FOG_TILE_SIZE * (r + 0.5f);
				tile.transform.position = new Vector2(x, y);
				fogTiles.Add(tile);
			}
		}
		removeFogAt(getSpawnPos());
	}

	public void removeFogAt(Vector2 pos)
	{
		for (int i = fogTiles.Count - 1; i >= 0; i--) {
			GameObject tile = fogTiles[i];
			if (tile == null) {
				fogTiles.RemoveAt(i);
			} else if (Utils.getDistance((Vector2)tile.transform.position, pos) <= FOG_REVEAL_RADIUS) {
				fogTiles.RemoveAt(i);
				Fade.OutAndDestroy(tile, 0.5f);
			}
		}
	}

	private bool isUnderFog(Vector2 pos)
	{
		foreach (GameObject tile in fogTiles) {
			if (tile != null && Utils.getDistance((Vector2)tile.transform.position, pos) < FOG_TILE_SIZE / 2f) {
				return true;
			}
		}
		return false;
	}

	#endregion

	#region creatures

	public List<MonsterSprite> getMonsters()
	{
		return monsters;
	}

	public List<MonsterSprite> getEnemies()
	{
		return enemies;
	}

	/// <summary>
	/// Living enemies that are not hidden under the fog.
	/// </summary>
	public List<MonsterSprite> getVisibleEnemies()
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		foreach (MonsterSprite ms in enemies) {
			if (ms != null && ms.isAlive() && !isUnderFog(ms.getFootPos())) {
				list.Add(ms);
			}
		}
		return list;
	}

	public MonsterSprite getRandomMonster()
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		foreach (MonsterSprite ms in monsters) {
			if (ms != null && ms.isAlive() && !ms.bSummoned && !ms.bFake) {
				list.Add(ms);
			}
		}
		if (list.Count > 0) {
			return list[Utils.randomInt(list.Count)];
		}
		return null;
	}

	/// <summary>
	/// Summons and illusions don't count; the land is cleared when its own people are down.
	/// </summary>
	public bool isAllEnemiesDead()
	{
		foreach (MonsterSprite ms in enemies) {
			if (ms != null && !ms.bFake && !ms.bSummoned && ms.isAlive()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sleeping enemies near the player wake up and start their battle routines.
	/// </summary>
	public void triggerEnemies()
	{
		if (player == null) {
			return;
		}
		Vector2 playerPos = player.getFootPos();
		foreach (MonsterSprite ms in new List<MonsterSprite>(enemies)) {
			if (ms != null && !ms.bActive && ms.isAlive()
					&& Utils.getDistance(ms.getFootPos(), playerPos) <= TRIGGER_ENEMY_DISTANCE) {
				awakenEnemies.Add(ms);
				ms.activate();
			}
		}
		foreach (MonsterSprite ms in wildMonsters) {
			if (ms != null && !ms.bActive && Utils.getDistance(ms.getFootPos(), playerPos) <= TRIGGER_ENEMY_DISTANCE) {
				ms.activate();
			}
		}
	}

	public void onPlayerMoving()
	{
		foreach (MonsterSprite ms in monsters) {
			if (ms != null) {
				ms.onPlayerMoving();
			}
		}
	}

	public void makePlayerGoToTarget(GameObject target)
	{
		if (player == null || isPaused() || isBuildingSomething()) {
			return;
		}

		// The player walks to the gathering or opening spot and acts on arrival.
		player.moveToTargetObject(target);
		onPlayerMoving();
	}

	private void removeMonster(MonsterSprite ms)
	{
		monsters.Remove(ms);
		enemies.Remove(ms);
		wildMonsters.Remove(ms);
		if (ms != null) {
			Destroy(ms.gameObject);
		}
	}

	/// <summary>
	/// A quest is won when the land's enemies are down: a loot quest's carriage opens; on a village
	/// attack each wave survived is recorded and the next wave of the land's enemies comes.
	/// </summary>
	private void onMonsterDead(MonsterSprite ms)
	{
		showMonsterInfoPanel();

		if (ms.bEnemy && land.bFromQuest && isAllEnemiesDead()) {
			if (land.quest.type == Quest.Type.Loot) {
				OpenableObject carriage = openableObjs.Find(obj => obj is Carriage);
				if (carriage != null) {
					carriage.open();
				}
			} else if (land.quest.type == Quest.Type.Attack_Village) {
				GameData.instance.setMaxVillageWave(++villageWave);
				createEnemies();
			}
		}
	}

	/// <summary>
	/// The player falling ends the trip: only part of what was picked is kept.
	/// </summary>
	private void onPlayerDead(MonsterSprite ms)
	{
		if (bShowingResult) {
			return;
		}
		GameData.instance.decreasePickedResource();
		Utils.delayProcess(1f, delegate {
			processShowResult();
		});
	}

	/// <summary>
	/// A recruited creature becomes a customer and fights on the player's side for the rest of the
	/// trip.
	/// </summary>
	private void onMonsterJoined(MonsterSprite ms)
	{
		wildMonsters.Remove(ms);
		if (!monsters.Contains(ms)) {
			monsters.Add(ms);
		}
		ms.bNPC = false;
		ms.onClickCB = null;
		ms.dataobj.resetMoney();
		GameData.instance.addCustomer(ms.dataobj);
		ms.deactivate();
		ms.activate();
		showMonsterInfoPanel();
	}

	/// <summary>
	/// A summon fights on its caster's side for time seconds of battle (MonsterSprite counts it
	/// down).
	/// </summary>
	public void createSummonedCreature(MonsterSprite caster, Monster.Type type, int level, int time, bool bAfterPause)
	{
		Monster data = Monster.getInstance(type, level, false, false);
		Vector2 pos = caster.getFootPos() + getSpawnOffset();

		MonsterSprite ms = createMonsterSprite(data, caster.bEnemy, pos);
		ms.bSummoned = true;
		ms.summoner = caster;
		ms.summonedRemainTime = time;
		if (!caster.bEnemy && caster.boss != null) {
			ms.assignBoss(caster.boss, false);
		}

		if (bAfterPause) {
			ms.delayProcess(SUMMON_PAUSE, ms.activate);
		} else {
			ms.activate();
		}
	}

	/// <summary>
	/// Copies of src with hpFactor of its health that fight on its side and vanish after duration
	/// seconds of battle.
	/// </summary>
	public List<MonsterSprite> createIllusions(MonsterSprite src, int count, float hpFactor, int duration)
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		for (int i = 0; i < count; i++) {
			Monster data = src.dataobj.copy(true);
			data.maxHp = Mathf.Max(1, Mathf.RoundToInt(data.maxHp * hpFactor));
			data.hp = data.maxHp;

			MonsterSprite ms = createMonsterSprite(data, src.bEnemy, src.getFootPos() + getSpawnOffset());
			ms.bFake = true;
			ms.summoner = src;
			ms.activate();
			StartCoroutine(removeFakeAfter(ms, duration));

			list.Add(ms);
		}
		return list;
	}

	/// <summary>
	/// Ghosts are copies of the caster's foes that fight for the caster's side.
	/// </summary>
	public List<MonsterSprite> createGhosts(MonsterSprite src, List<MonsterSprite> targets, int duration)
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		foreach (MonsterSprite target in targets) {
			Monster data = target.dataobj.copy(true);
			data.restoreAttributesAndCondition();

			MonsterSprite ms = createMonsterSprite(data, src.bEnemy, target.getFootPos() + getSpawnOffset());
			ms.bFake = true;
			ms.summoner = src;
			ms.setOpacity(0.6f);
			ms.activate();
			StartCoroutine(removeFakeAfter(ms, duration));

			list.Add(ms);
		}
		return list;
	}

	/// <summary>
	/// The party's companions with their level, health and mana.
	/// </summary>
	public void showMonsterInfoPanel()
	{
		string text = string.Empty;
		foreach (MonsterSprite ms in monsters) {
			if (ms != null && !ms.bFake && !ms.bSummoned) {
				Monster m = ms.dataobj;
				text += m.getName() + " Lv " + m.level + "  " + m.hp + "/" + m.maxHp + "  " + m.mp + "/" + m.maxMp + "\n";
			}
		}
		monsterInfoPanel.SetActive(text.Length > 0);
		Utils.changeText(monsterInfoPanel, text);
	}

	#endregion

	#region command

	public Const.Command getCommand()
	{
		return TempData.instance.command;
	}

	public void doSwitchCommand()
	{
		if (isShowingTutorial() && indicatedTarget != btnCommand) {
			showDisableUIMsg();
			return;
		}

		SoundManager.play("beep");
		TempData.instance.switchCommand();
		foreach (MonsterSprite ms in monsters) {
			if (ms != null) {
				ms.onCommandChange();
			}
		}
		updateCommandLabel();

		// The battle tutorial moves on once the command has been tried.
		if (bTutorialEnabled && tutorial.state == 159) {
			clearIndicators();
			showTutorial(160);
		}
	}

	private void updateCommandLabel()
	{
		string key = "S_COMMAND_" + getCommand().ToString().ToUpper();
		Utils.changeText(lblCommand, Utils.getString(key));
	}

	#endregion

	#region dragging arrow

	public void createDraggingArrow(Color color)
	{
		removeDraggingArrow();

		GameObject prefab = Utils.getPrefab("dragging_arrow");
		draggingArrow = (prefab != null) ? Instantiate(prefab) as GameObject : new GameObject();
		draggingArrow.name = "Dragging Arrow";
		draggingArrow.transform.SetParent(getEffectLayer());
		Utils.setColor(draggingArrow, color);
		Utils.setSortingOrder(draggingArrow, Const.SORTING_ORDER_TOPMOST);
	}

	/// <summary>
	/// The arrow starts at the unit, points at the pointer and stretches to its length.
	/// </summary>
	public void updateDraggingArrow(Vector2 fromPos, Vector2 toPos)
	{
		if (draggingArrow == null) {
			return;
		}
		Vector2 delta = toPos - fromPos;
		float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
		draggingArrow.transform.position = (fromPos + toPos) / 2f;
		draggingArrow.transform.rotation = Quaternion.Euler(0, 0, angle);
		draggingArrow.transform.localScale = new Vector2(delta.magnitude, 1f);
	}

	public void removeDraggingArrow()
	{
		if (draggingArrow != null) {
			Destroy(draggingArrow);
			draggingArrow = null;
		}
	}

	public bool isDraggingArrowExisted()
	{
		return draggingArrow != null;
	}

	#endregion

	#region player operations

	public void doBribe()
	{
		if (!isAbleToOperate(btnBribe)) {
			return;
		}

		Gold gold = player.bribe();
		if (gold == null) {
			SoundManager.playError();
			alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
			return;
		}
		finishOperationTutorial(tutorial.isBribeTutorial());
	}

	/// <summary>
	/// The nearest awake human goes for the dropped bag.
	/// </summary>
	public void onBribeDropped(Gold gold)
	{
		Vector2 pos = gold.transform.position;
		MonsterSprite nearest = null;
		float minDist = BRIBE_RANGE;
		foreach (MonsterSprite ms in enemies) {
			if (ms != null && ms.isAlive() && ms.dataobj.isHuman() && !ms.dataobj.isBoss) {
				float dist = Utils.getDistance(ms.getFootPos(), pos);
				if (dist <= minDist) {
					minDist = dist;
					nearest = ms;
				}
			}
		}

		gold.setTriggerFlag(true);
		if (nearest != null) {
			bribeTaker = nearest;
			nearest.targetEnemy = null;
			nearest.moveTo(pos, null);
		}
	}

	/// <summary>
	/// A human who took the bribe leaves the land happily.
	/// </summary>
	public void onHumanPickedBribe()
	{
		if (bribeTaker != null && bribeTaker.isAlive()) {
			MonsterSprite taker = bribeTaker;
			bribeTaker = null;
			enemies.Remove(taker);
			taker.showEmotion(MonsterSprite.Emotion.Happy);
			taker.deactivate();
			taker.fadeOut(1f, true);
		}
		growl("S_GROWL_BRIBE_ACCEPTED");
	}

	public void doFlee()
	{
		if (!isAbleToOperate(btnFlee)) {
			return;
		}
		player.flee();
		finishOperationTutorial(tutorial.isFleeTutorial());
	}

	/// <summary>
	/// With no enemy in reach, the stone just flies off in the facing direction.
	/// </summary>
	public void doThrowStone()
	{
		if (!isAbleToOperate(btnThrowStone)) {
			return;
		}
		if (getVisibleEnemies().Count > 0) {
			player.throwStone();
		} else {
			FlyingStone.getInstance(player.getHandPos(), player.isFaceRight());
		}
		finishOperationTutorial(tutorial.isThrowStoneTutorial());
	}

	public void doTrap()
	{
		if (!isAbleToOperate(btnTrap)) {
			return;
		}
		player.createTrap();
		finishOperationTutorial(tutorial.isTrapTutorial());
	}

	public void doTotemHealing()
	{
		if (createTotem(Totem.Type.Healing, btnTotemHealing)) {
			finishOperationTutorial(tutorial.isTotemHealingTutorial());
		}
	}

	public void doTotemRestoreMp()
	{
		if (createTotem(Totem.Type.RestoreMp, btnTotemRestoreMp)) {
			finishOperationTutorial(tutorial.isTotemRestoreMpTutorial());
		}
	}

	public void doTotemPowerUp()
	{
		if (createTotem(Totem.Type.PowerUp, btnTotemPowerUp)) {
			finishOperationTutorial(tutorial.isTotemPowerUpTutorial());
		}
	}

	private bool createTotem(Totem.Type type, GameObject btn)
	{
		if (!isAbleToOperate(btn)) {
			return false;
		}
		Totem totem = Totem.getInstance(type, player.getFootPos(), player.isFaceRight(), objectLayer);
		if (totem != null) {
			totems.Add(totem);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The first press puts a temporary tower next to the player, which can be dragged into
	/// place; the second press builds it with the picked materials, or takes it back when they
	/// are not enough.
	/// </summary>
	public void doTower()
	{
		if (isShowingTutorial() && indicatedTarget != btnTower) {
			showDisableUIMsg();
			return;
		}

		if (tempBuilding == null) {
			GameObject prefab = Resources.Load("Prefabs/Tower", typeof(GameObject)) as GameObject;
			if (prefab == null) {
				logWarning("cannot get the prefab!");
				return;
			}
			GameObject obj = Instantiate(prefab) as GameObject;
			obj.name = "Tower";
			obj.transform.SetParent(objectLayer);
			float offsetX = player.isFaceRight() ? 1f : -1f;
			obj.transform.position = player.getFootPos() + new Vector2(offsetX, 0.5f);
			tempBuilding = obj.GetComponent<Building>();
			tempBuilding.initSortingOrder(0);
			SoundManager.play("something_dropped");

			if (tutorial.isBuildTutorial() && tutorial.state == Tutorial.OP_BUILD_TUTORIAL_STATE + 3) {
				showTutorial(Tutorial.OP_BUILD_TUTORIAL_STATE + 4);
			}
		} else {
			Building bldg = tempBuilding;
			tempBuilding = null;
			if (bldg.consumeMaterials()) {
				bldg.setTemporary(false);
				bldg.playSmokeAnimation();
				Tower tower = bldg as Tower;
				if (tower != null) {
					tower.startBuildAnimation();
				}
				buildings.Add(bldg);
			} else {
				Destroy(bldg.gameObject);
			}
		}
	}

	/// <summary>
	/// In this mode a click on a building pulls it down.
	/// </summary>
	public void doSwitchDestroyBuilding()
	{
		bDestroyingBuilding = !bDestroyingBuilding;
		SoundManager.play("beep");
	}

	public List<Building> getBuildings()
	{
		buildings.RemoveAll(b => b == null);
		return buildings;
	}

	public void removeBuilding(Building b)
	{
		buildings.Remove(b);
	}

	public bool isBuildingSomething()
	{
		return tempBuilding != null;
	}

	public bool isDestroyingBuilding()
	{
		return bDestroyingBuilding;
	}

	public bool isBuildTutorial()
	{
		return tutorial.isBuildTutorial();
	}

	/// <summary>
	/// The operation buttons work only during play, and during a tip only the indicated one.
	/// </summary>
	private bool isAbleToOperate(GameObject btn)
	{
		if (isShowingTutorial() && indicatedTarget != btn) {
			showDisableUIMsg();
			return false;
		}
		// A tip pauses the battle and points at its button, which is then the one that works.
		if ((isPaused() && indicatedTarget != btn) || player == null || !player.isAlive()) {
			SoundManager.playError();
			return false;
		}
		return true;
	}

	/// <summary>
	/// A battle tip ends when the player uses the button it pointed at.
	/// </summary>
	private void finishOperationTutorial(bool bInTip)
	{
		if (bInTip) {
			tutorial.play(Tutorial.OP_TUTORIAL_STATE_END, false, 0f, true);
		}
	}

	/// <summary>
	/// One battle tip per trip, each shown once: the first whose tip count is still zero.
	/// </summary>
	private void startOperationTutorial()
	{
		int[] states = {
			Tutorial.OP_BRIBE_TUTORIAL_STATE,
			Tutorial.OP_FLEE_TUTORIAL_STATE,
			Tutorial.OP_THROW_STONE_TUTORIAL_STATE,
			Tutorial.OP_TRAP_TUTORIAL_STATE,
			Tutorial.OP_TOTEM_HEALING_TUTORIAL_STATE,
			Tutorial.OP_TOTEM_RESTORE_MP_TUTORIAL_STATE,
			Tutorial.OP_TOTEM_POWER_UP_TUTORIAL_STATE,
			Tutorial.OP_BUILD_TUTORIAL_STATE,
		};
		foreach (int state in states) {
			string tipKey = Tutorial.getTipKey(state);
			if (GameData.instance.getTipCount(tipKey) == 0) {
				// setTipCount changes only a count already kept; the first showing makes it.
				GameData.instance.increaseTipCount(tipKey);
				tutorial.start(state, 2f);
				return;
			}
		}
	}

	public override void doSwitchPause()
	{
		base.doSwitchPause();

		// The build tip asks the player to pause before building.
		if (tutorial.isBuildTutorial() && tutorial.state == Tutorial.OP_BUILD_TUTORIAL_STATE + 1) {
			showTutorial(Tutorial.OP_BUILD_TUTORIAL_STATE + 2);
		}
	}

	public override GameObject getPauseButton()
	{
		return btnPause;
	}

	public void didFinishTutorial()
	{
		bTutorialEnabled = false;
		clearIndicators();
		resume(true);
	}

	#endregion

	#region pickups and messages

	public ItemMaterial createMaterial(ItemMaterial.Type type, Vector2 pos)
	{
		ItemMaterial mat = ItemMaterial.getInstance(type);
		if (mat != null) {
			mat.adventureScene = this;
			mat.transform.SetParent(objectLayer);
			mat.transform.position = pos;
		}
		return mat;
	}

	public override CollectableItem createCollectableItem(Item item)
	{
		CollectableItem it = base.createCollectableItem(item);
		if (it != null) {
			it.adventureScene = this;
			it.transform.SetParent(objectLayer);
		}
		return it;
	}

	public void showFlyingGainedGem(Vector3 pos)
	{
		Sprite sprite = Utils.getSpriteFromSheet("icon_gem");
		showFlyingSprite(sprite, (Vector2)pos, 1f, false, true);
		SoundManager.play("cash_register");
	}

	public void showUnlockMonsterAlert(Monster.Type type)
	{
		Monster m = Monster.getInstance(type, 1, false, false);
		GameObject panel = Monster.createImageObjByType(type, m.style, m.displayColor, 100);
		SoundManager.play("monster_join");
		alert(Utils.getString("S_ALERT_UNLOCK_MONSTER", m.getName()), null, null, panel);
	}

	public void showUnlockedItemPrototype(string msg, string spriteName)
	{
		Sprite sprite = Utils.getSpriteFromSheet(spriteName, Const.ITEM_SPRITE_SHEET_NAME);
		GameObject panel = Utils.createImageGameObject(sprite);
		alert(msg, null, null, panel);
	}

	/// <summary>
	/// Needles fall around the camera's view, offset by pos.
	/// </summary>
	public void playNeedleRain(Vector2 pos)
	{
		GameObject prefab = Utils.getPrefab("anim_needle_rain_prefab");
		if (prefab != null) {
			GameObject anim = Instantiate(prefab) as GameObject;
			anim.transform.SetParent(getEffectLayer());
			Vector2 camPos = Camera.main.transform.position;
			anim.transform.position = camPos + pos;
			Utils.setSortingOrder(anim, Const.SORTING_ORDER_TOPMOST);
		}
	}

	/// <summary>
	/// Meeting a boss for the first time on this trip tells its story (and returns true, so the
	/// boss music starts); once the boss has fallen, it is recorded as beaten.
	/// </summary>
	public bool showStoryByBoss(Monster.Type bossType)
	{
		MonsterSprite boss = null;
		foreach (MonsterSprite ms in enemies) {
			if (ms != null && ms.dataobj.isBoss && ms.dataobj.type == bossType) {
				boss = ms;
				break;
			}
		}

		if (boss == null || !boss.isAlive()) {
			if (!GameData.instance.isBossKilled(bossType)) {
				GameData.instance.setBossKilled(bossType);
				int landIdx = GameManager.getLandIndexByBossType(bossType);
				alert("S_STORY_BOSS_KILLED_" + landIdx);
			}
			return false;
		}

		if (!encounteredBosses.Contains(bossType)) {
			encounteredBosses.Add(bossType);
			int landIdx = GameManager.getLandIndexByBossType(bossType);
			growl(Utils.getString("S_STORY_BOSS_" + landIdx));
			return true;
		}
		return false;
	}

	#endregion

	#region pause

	public override bool pause()
	{
		if (base.pause()) {
			foreach (MonsterSprite ms in getAllCreatures()) {
				ms.stop();
				ms.deactivate();
			}
			foreach (NatureObject obj in natureObjs) {
				if (obj != null) {
					obj.pause();
				}
			}
			if (player != null) {
				player.stop();
				player.deactivate();
			}
			bPaused = true;
			return true;
		}
		return false;
	}

	public override bool resume(bool bForce = false)
	{
		if (base.resume(bForce)) {
			foreach (MonsterSprite ms in getAllCreatures()) {
				// Sleeping enemies stay asleep until the player comes near.
				if (!ms.bEnemy || awakenEnemies.Contains(ms)) {
					ms.activate();
				}
			}
			foreach (NatureObject obj in natureObjs) {
				if (obj != null) {
					obj.resume();
				}
			}
			if (player != null) {
				player.activate();
			}
			bPaused = false;
			return true;
		}
		return false;
	}

	private List<MonsterSprite> getAllCreatures()
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		foreach (MonsterSprite ms in monsters) {
			if (ms != null) list.Add(ms);
		}
		foreach (MonsterSprite ms in enemies) {
			if (ms != null) list.Add(ms);
		}
		foreach (MonsterSprite ms in wildMonsters) {
			if (ms != null) list.Add(ms);
		}
		return list;
	}

	#endregion

	#region leaving

	/// <summary>
	/// Through a portal, the party goes on into a secret world; what was picked stays with them.
	/// </summary>
	public void enterSecretWorld()
	{
		int total = Singleton<GameManager>.Instance.getSecretWorldTotalTypes();
		if (total <= 0) {
			resume(false);
			updatePauseButton(true);
			return;
		}

		if (!bLeaving) {
			bLeaving = true;
			int index = Utils.randomInt(total);
			TempData.instance.currLand = getSecretWorld(index);
			SoundManager.play("beep");
			Singleton<GameManager>.Instance.changeScene("AdventureScene");
		}
	}

	/// <summary>
	/// A secret world is described like a land (type, min_lv, max_lv, enemies, woods, ores, herbs,
	/// chests). Its index stays 0: it has no boss, no wild creature, and leaving it unlocks nothing.
	/// </summary>
	private static Land getSecretWorld(int index)
	{
		Land world = new Land();
		world.index = 0;
		world.name = Utils.getString("S_SECRET_WORLD_NAME_" + (index + 1));
		try {
			IDictionary<string, JsonData> dict = Singleton<GameManager>.Instance.getSecretWorldBasicData(index).AsObject;
			world.type = (Land.Type)dict["type"].AsInt;
			world.minMonsterLv = dict["min_lv"].AsInt;
			world.maxMonsterLv = dict["max_lv"].AsInt;
			foreach (JsonData val in dict["enemies"].AsArray) {
				world.enemyTypes.Add((Monster.Type)val.AsInt);
			}
			foreach (JsonData val in dict["woods"].AsArray) {
				world.woodTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			foreach (JsonData val in dict["ores"].AsArray) {
				world.oreTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			foreach (JsonData val in dict["herbs"].AsArray) {
				world.herbTypes.Add((ItemMaterial.Type)val.AsInt);
			}
			world.chestCount = dict["chests"].AsInt;
		} catch (System.Exception e) {
			Utils.logError("get exception: " + e);
		}
		return world;
	}

	/// <summary>
	/// Stops the battle and shows what was gained; the dialog pays it out and then calls
	/// readyToLeave.
	/// </summary>
	public void processShowResult()
	{
		if (bShowingResult) {
			return;
		}
		bShowingResult = true;

		// A quest is done once its trip ends, however it ends.
		if (land.bFromQuest) {
			GameData.instance.removeQuest(land.quest);
		}

		pause();
		updatePauseButton(false);
		clearIndicators();

		resultDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void readyToLeave()
	{
		bReadyToLeave = true;
		btnLeave.SetActive(true);
	}

	public void doLeave()
	{
		if (!bReadyToLeave || bLeaving) {
			return;
		}
		bLeaving = true;

		// The companions go home rested; their levels and gear stay as they are now.
		if (TempData.instance.companions != null) {
			foreach (Monster m in TempData.instance.companions) {
				m.restoreAttributesAndCondition();
			}
		}
		TempData.instance.companions = null;
		TempData.instance.currLand = null;
		GameData.save();

		SoundManager.play("beep");
		Singleton<GameManager>.Instance.changeScene("GameScene");
	}

	public override void doBack()
	{
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		if (bReadyToLeave) {
			doLeave();
			return;
		}

		// Leaving early keeps only part of what was picked, as when the player falls.
		pause();
		updatePauseButton(false);
		confirm("S_CONFIRM_LEAVE_TERRITORY", delegate {
			GameData.instance.decreasePickedResource();
			processShowResult();
		}, delegate {
			resume(false);
			updatePauseButton(true);
		});
	}

	#endregion

}
