/*
 * Drives a monster's on-screen sprite in this part of the partial class: setup, repeating timers,
 * touch control, timed callbacks and corpse removal. Awake hooks the navigation agent's events,
 * and one of the init entry points assigns dataobj and then resets the sprite. Two coroutine loops
 * run the behaviour. periodCall runs every 0.1 s and handles the waiting-dialogue fade, special
 * enemy attacks and enemy detection. tick runs every second and handles cooldowns, regeneration,
 * effect expiry, summon lifetime, auras and idle thinking. In an adventure scene, a press and drag
 * on the monster shows an arrow, and releasing it either sends this monster to that point or moves
 * the player there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MonsterSprite : MyObject
{
	/// <summary>
	/// Wait between periodCall runs; also used as the delay before re-planning an action and before
	/// the dragging arrow appears.
	/// </summary>
	public const float PERIOD_CALL_INTERVAL 			= 0.1f;
	public const float STANDARD_SPEED 					= 1.0f;
	public const float STANDARD_SPEED_ADVENTURE 		= 1.5f;
	public const bool TESTING_DRAGGING_ARROW 			= true;
	public const bool SHOW_CHECK_POINT		 			= false;
	public const float DEFAULT_SCALE					= 1.0f;
	public const int SORTING_ORDER_OFFSET				= 1;
	public const int SORTING_ORDER_OFFSET_DEAD			= -300;
	public const float PROCESS_ACTION_DELAY 			= 2.0f;					// 怪物間のアクション遅延
	public const float PROCESS_ACTION_IN_SHOP_DELAY 	= 0.7f;					// ショップシーン内でのアクションの遅延
	public const float WALK_DELAY						= 1.0f;					// 歩くモーション間の秒数
	public const float DRINK_DELAY						= 1.0f;					// ポーション飲むモーション間の秒数
	public const float CAST_MAGIC_DELAY					= 1.5f;					// 魔法を使う前の秒数
	public const float TRACE_ENEMY_DELAY				= 0.4f;					// 敵を追う秒数
	public const float CRITICAL_HIT_FACTOR				= 3.0f;					// クリティカルヒットする時のダメージ係数
	public const float ATTACK_INTERVAL					= 1.0f;					// 敵を攻撃する間隔
	public const float WAIT_RESPONSE_TIME				= 20.0f;				// 返事を待つ秒数
	public const float THINKING_WAIT_TIME				= 4.0f;
	public const int RETRY_MOVE_TO_COUNT				= 12;					// 行動失敗した時のリトライ数
	public const float RUSH_FACTOR						= 2.0f;					// 走る時のスピード係数
	public const float DETECT_ENEMY_RANGE				= 6.0f;
	public const float CHARGE_DELAY						= 2.0f;	// 突撃前後の秒数
	public const float DETECT_NEARBY_RANGE				= 0.5f;
	public const float POISON_NEARBY_RANGE				= 1.0f;
	public const float FROZEN_NEARBY_RANGE				= 2.0f;
	public const float CAST_POSITIVE_MAGIC_DETECT_RANGE = 3.0f;
	public const float CAST_DESTRUCTIVE_MAGIC_DETECT_RANGE = 4.0f;
	public const float CAST_DESTRUCTIVE_MAGIC_DETECT_ENEMY_COUNT = 3.0f;
	public const float SOUND_EFFECT_OFFSET				= 0.3f;
	public const float THINK_DURATION					= 2.5f;					// アイドル中の吹き出しを出る秒数
	public const float MAX_TALKING_DISTANCE				= 1.2f;					// 会話する時の距離
	public const float MAX_MOVE_DISTANCE				= 1.0f;					// 人間プレイヤーの前に移動する時の目的地の距離（汎用）
	public const float CHARGE_DISTANCE					= 7.0f;					// チャージする距離
	public const float SPEAKING_DEFAULT_DURATION		= 2.5f;					// 台詞の吹き出しを出る秒数
	public const float TAKE_ANIMATION_DURATION			= 2.0f;					// アイテムを拾うアニメーション秒数
	public const float EQUIPMENT_AWAY_DISANCE			= 0.5f;					// 防具を獲得する時に二人間の距離
	public const float AUTO_DESTROY_CORPSE_DURATION		= 7.0f;				// 自動で死体を消す秒数
	private const float ATTACK_RANGE_FACTOR				= 0.6f;
	private const float EXP_SHARE_FACTOR				= 0.3f;					// 経験値の評価に参加する係数
	private const float NONUSED_EXP_SHARE_FACTOR		= 0.5f;
	private const float DEFAULT_WALK_INTERVAL			= 0.2f;					// デフォルトの歩くアニメーションの間隔
	private const int BRIBE_CHANCE						= 70;					// 袖の下チャンス
	private const int PROCESS_SPECIAL_ACTION_CHANCE 	= 4;					// 特殊アクションの発生チャンス
	private const int DESTRUCTIVE_MAGIC_CD_KEY			= 2005;					// 破壊魔法CD化するKEY
	private const int POSITIVE_MAGIC_CD_KEY				= 2006;					// 補助魔法CD化するKEY
	private const int SUMMON_MAGIC_CD_KEY				= 2007;					// 召喚魔法CD化するKEY
	private const int MAX_CANT_MOVE_RETRY				= 3;					// 移動失敗の再挑戦を何回できるか
	private const int BOSS_DROP_ITEM_CHANCCE			= 20;
	private const int CHARGE_DAMAGE_FACTOR				= 5;					// 突撃ダメージ係数
	private const int FROZEN_COUNT						= 8;					// 凍結状態と判断する凍結カウント
	public const float THROW_BOMBS_DELAY				= 2.0f;
	public const float RELEASE_GAS_DELAY				= 4.0f;
	public const float CALL_FIRE_COLUMN_DELAY			= 3.0f;
	public const float CALL_NEEDLE_RAIN_DELAY			= 2.0f;
	private const int ENTER_SHOP_CHANCE					= 20;
	private const int CONTINUE_SHOPPING_CHANCE			= 40;
	private const int THINKING_CHANCE					= 7;
	private const int DRINK_POTION_CHANCE				= 80;
	private const int CAST_SKILL_CHANCE					= 90;
	private const int CAST_MAGIC_CHANCE					= 90;

	public GetMonstersDelagte getMonstersCB;
	public GetMonstersDelagte getEnemiesCB;

	public OnJoinDelegate onJoinCB;
	public OnHurtDelegate onHurtCB;
	public OnDeadDelegate onDeadCB;
	public OnTransformDelegate onTransformCB;
	public OnRemoveDelegate onRemoveCB;
	public OnArriveDelegate onArriveCB;
	public TmpArriveDelegate tmpArriveCB;
	public ProcessNextActionDelegate processNextActionCB;

	/// <summary>
	/// Set by setScene; the three typed fields below it are filled only when the scene's exact type
	/// matches.
	/// </summary>
	[HideInInspector]
	public MyScene myScene;
	protected GameScene gameScene;
	protected AdventureScene adventureScene;
	protected ArenaScene arenaScene;
	
	public Canvas canvas;
	public GameObject componentsPanel;
	public GameObject dialogue;
	public GameObject signIcon;
	public GameObject specialIconsPanel;
	public GameObject effectPanel;
	public GameObject stuffPanel;
	public GameObject healthBar;
	[HideInInspector]
	public GameObject thinkingBubble;
	[HideInInspector]
	public GameObject magicalShield;
	public GameObject deadFace;
	public GameObject head;
	public GameObject body;
	public GameObject hands;
	public GameObject legs;
	public GameObject runningSprite;
	public GameObject custobj;
	public GameObject shadow;
	public GameObject deadShadow;
	public GameObject moneyEyes;

	[HideInInspector]
	public MonsterSprite boss;
	[HideInInspector]
	public MonsterSprite summoner;
	[HideInInspector]
	public Monster dataobj;
	[HideInInspector]
	public int summonedRemainTime;
	[HideInInspector]
	public string attackSoundName;
	[HideInInspector]
	public MonsterSprite targetEnemy;
	[HideInInspector]
	public Dictionary<MonsterSprite, int> hurtDic;
	[HideInInspector]
	public float deadElaspedTime;
	[HideInInspector]
	public int followIndex;
	[HideInInspector]
	public bool bSkipStory;
	[HideInInspector]
	public float elapsedWhirlingTime;
	[HideInInspector]
	public bool bTriggeredNature;

	[HideInInspector]
	public bool bNPC;
	[HideInInspector]
	public bool bActive;
	[HideInInspector]
	public bool bEnemy;
	[HideInInspector]
	public bool bAlly;
	[HideInInspector]
	public bool bSummoned;
	[HideInInspector]
	public bool bFake;
	[HideInInspector]
	public bool bTransform;
	[HideInInspector]
	public bool bGiant;
	[HideInInspector]
	public bool bInvincible;
	[HideInInspector]
	protected bool bFaceRight;
	[HideInInspector]
	public bool bMoving;
	[HideInInspector]
	protected bool bThinking;
	protected bool bSurprised;
	/// <summary>
	/// While true, periodCall counts elapsedWaitingTime and fades the dialogue, tick suppresses
	/// idle thinking, and the clickable area is enlarged.
	/// </summary>
	protected bool bWaitingResponse;
	protected bool bHasResponsed;
	protected bool bControlling;
	protected bool bRecalling;
	/// <summary>
	/// Consumed by the next periodCall, which clears it and re-plans the action instead of doing
	/// movement or battle work that call.
	/// </summary>
	protected bool bReProcessAction;
	protected bool bThinkingSerially;
	protected bool bOperating;
	protected bool bWillRemove;
	protected bool bFlashed;
	protected bool bWillCharge;
	protected bool bCharging;
	protected bool bBombing;
	protected bool bPoisoning;
	protected bool bCallingFire;
	protected bool bCallingNeedle;

	/// <summary>
	/// Navigation agent whose start, arrival, turning and invalid-destination events are wired in
	/// Awake; stays null if the GameObject has none.
	/// </summary>
	protected PolyNavAgent _agent;
	/// <summary>
	/// Coroutine handles are kept so that a running loop can be stopped; the start methods stop the
	/// old one before starting a new one, so each loop runs at most once.
	/// </summary>
	protected IEnumerator nextActionInAdventureCoroutine;
	protected IEnumerator nextActionInShopCoroutine;
	protected IEnumerator nextActionInGeneralSceneCoroutine;
	protected IEnumerator tickCoroutine;
	protected IEnumerator periodCallCoroutine;
	protected IEnumerator autoDestroyCoroutine;
	protected IEnumerator detectRoutineCoroutine;
	protected IEnumerator hideHpbarCoroutine;
	protected IEnumerator punchCoroutine;
	protected IEnumerator takeAnimCoroutine;
	protected IEnumerator willCancelWaitingResponseCoroutine;
	protected IEnumerator willThinkCoroutine;
	protected IEnumerator operatingCoroutine;
	protected IEnumerator willCreateDraggingArrowCoroutine;
	protected IEnumerator moneyEyesCoroutine;
	protected IEnumerator whirlCoroutine;
	protected IEnumerator shineCoroutine;

	protected GameObject holdingItem;
	protected Monster orgDataobj;
	protected float movingDuration;
	protected float detectEnemyDuration;
	protected int periodicCallCount;
	protected int tickCount;
	/// <summary>
	/// Counts down by one per tick, so its value is in seconds.
	/// </summary>
	protected int skillCooldown;
	protected Dictionary<int, int> magicCdDic;
	protected List<EquipmentSprite> browsedEquipments;
	protected Coroutine autoHideThinkCoroutine;
	protected Coroutine autoHideSpeakCoroutine;
	protected float elapsedWaitingTime;
	protected float elapsedOperatingTime;
	protected EquipmentSprite targetEquipment;
	protected List<MonsterSprite> companions;
	protected int cantMoveRetry;
	protected int detectNoActionCount;
	protected int detectInvincibleCount;
	protected GameObject chargePath;
	protected int freezeCount;
	/// <summary>
	/// Seconds left in the current special attack or the charge wind-up; periodCall subtracts the
	/// interval from it each call.
	/// </summary>
	protected float spRemainTime;
	protected int spEnergy;

	[HideInInspector]
	public Vector2 pivotPos = new Vector2(-9999, -9999);
	protected Vector2 destinationPos = Vector2.zero;
	protected float opacity = 1.0f;
	protected Vector2 followOffset = Vector2.zero;
	protected Vector2 mouseDownPos = Vector2.zero;
	protected Vector2 orgMovePos = Vector2.zero;
	protected Vector2 chargePos = Vector2.zero;
	protected float walkInterval = DEFAULT_WALK_INTERVAL;

	/// <summary>
	/// Starting colour of the dialogue while waiting for a response; periodCall fades its green and
	/// blue toward 64 as the time runs out.
	/// </summary>
	Color32 CHECKOUT_DIALOG_COLOR = new Color32(255, 230, 107, 255);

	private AnimStatus animStatus;
	private int animState;
	IEnumerator currAnimCoroutine;

	protected int testingIndex;

	/// <summary>
	/// If no PolyNavAgent is present, no movement callbacks are hooked, so onMove, onArrive and the
	/// others never fire for this sprite.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		_bDetectClickingByCheckMousePos = true;

		_agent = gameObject.GetComponent<PolyNavAgent>();
		if( _agent != null ) {
			_agent.OnNavigationStarted += onMove;
			_agent.OnDestinationReached += onArrive;
			_agent.OnNavigationPointReached += onTurning;
			_agent.OnDestinationInvalid += onCantMove;
		}

		hideHealthBar(false);
		hideDialogue();
		hideSign();
	}

	protected override void Start () {
		base.Start();

		// Sorting order is set after a short 0.03 s delay rather than at once; no delay is
		// scheduled if the object is inactive.
		delayProcess(0.03f, ()=>{
			initSortingOrder(0);
		});

		if( dataobj != null ) {
			dataobj.workingPotion = null;
		}

		browsedEquipments = new List<EquipmentSprite>();

		// For centaurs the shadow is stretched 1.8 times horizontally and its local x is set to
		// 0.2.
		if (dataobj != null && dataobj.type == Monster.Type.Centaur && shadow != null) {
			{
				var scale = shadow.transform.localScale;
				scale.x	= scale.x * 1.8f;
				shadow.transform.localScale = scale;
			}

			{
				var pos = shadow.transform.localPosition;
				pos.x = 0.2f;
				shadow.transform.localPosition = pos;
			}
		}

		// The package display appears only when the monster has at least one chosen item.
		if (dataobj != null && dataobj.chosenItems.Count > 0)
		{
			showPackage();
		}
	}

	public override string ToString() {
		if (dataobj != null)
		{
			return dataobj.ToString();
		}
		else
		{
			return "[MonsterSprite] there is no dataobj...";
		}
	}
		
	/// <summary>
	/// Prefixes the message with the monster's name when data exists; the warning and error
	/// variants below do the same.
	/// </summary>
	public void log(string str) {
		if (dataobj != null)
		{
			str = "[" + dataobj.getName() + "] >>> " + str;
		}
		Utils.log(str);
	}

	public void logWarning(string str) {
		if (dataobj != null)
		{
			str = "[" + dataobj.getName() + "] >>> " + str;
		}
		Utils.logWarning(str);
	}

	public void logError(string str) {
		if (dataobj != null)
		{
			str = "[" + dataobj.getName() + "] >>> " + str;
		}
		Utils.logError(str);
	}

	// 完全ランダムで作る場合
	public void initWithType(Monster.Type type, int level = 1) {
		// Replaces any existing data with a fresh instance and reruns init; initWithEnemy differs
		// only in the last argument passed to getInstance.
		dataobj = Monster.getInstance(type, level, true, false);
		init();
	}

	// 強制的に敵として作る場合
	public void initWithEnemy(Monster.Type type, int level = 1) {
		dataobj = Monster.getInstance(type, level, true, true);
		init();
	}

	public bool isInBattleScene() {
		// True when either battle scene reference is set; a game scene alone counts as non-battle.
		return (adventureScene != null || arenaScene != null);
	}

	public void setScene(MyScene aScene){
		// A non-null scene sets only the field of its exact type and leaves the other two
		// untouched; only null clears all three. Subclasses of these scenes match none of the
		// branches.
		myScene = aScene;

		if (aScene == null)
		{
			gameScene		= null;
			adventureScene	= null;
			arenaScene		= null;
		}
		else if (aScene.GetType() == typeof(GameScene))
		{
			gameScene		= (GameScene)aScene;
		}
		else if (aScene.GetType() == typeof(AdventureScene))
		{
			adventureScene	= (AdventureScene)aScene;
		}
		else if (aScene.GetType() == typeof(ArenaScene))
		{
			arenaScene		= (ArenaScene)aScene;
		}
	}

	public void initWithData(Monster data) {
		dataobj = data;
		init();
	}

	/// <summary>
	/// Resets visuals before any enemy-type decoration is added, so the stand pose and walk speed
	/// are in place before updateDisplayByEnemyType.
	/// </summary>
	protected virtual void init() {
		hideHealthBar(false);
		restoreSprites();
		if (moneyEyes != null) moneyEyes.SetActive(false);
		stand();
		initWalkSpeed();
		updateDisplayByEnemyType();
	}

	public void updateDisplayByEnemyType() {
		// Requires dataobj. Each enemy type gets its own look: Charger shows the running pose, and
		// Bomber, Poisoner and the two aura types get their held item or aura object.
		if (dataobj.enemyType == Monster.EnemyType.Charger) {
			running();
		}
		else if (dataobj.enemyType == Monster.EnemyType.Bomber) {
			createHoldingBomb();
		}
		else if (dataobj.enemyType == Monster.EnemyType.LightningAura) {
			createLightningAura("lightning_aura");
		}
		else if (dataobj.enemyType == Monster.EnemyType.FrozenAura) {
			createFrozenAura("frozen_aura");
		}
		else if (dataobj.enemyType == Monster.EnemyType.Poisoner)
		{
			createHoldingPoison();
		}
	}

	public void startPeriodCall() {
		// Stopping first guarantees only one period loop runs even if this is called repeatedly.
		stopPeriodCall();
		periodCallCoroutine = processPeriodCall(PERIOD_CALL_INTERVAL);
		StartCoroutine(periodCallCoroutine);
	}
	
	public void stopPeriodCall() {
		if( periodCallCoroutine != null )
		{
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}
	}

	/// <summary>
	/// Waits before the first call, so the first periodCall happens 0.1 s after start; while not
	/// actionable the loop keeps running but skips the call.
	/// </summary>
	IEnumerator processPeriodCall(float interval) {
		while (true)
		{
			yield return new WaitForSeconds(interval);
			if (isActionable)
			{
				periodCall(interval);
			}
		}
	}

	protected override void Update () {
		// In an adventure scene, base.Update runs only while the scene is paused or for sprites
		// whose dataobj.isMonster(false) is true; in every other scene it always runs.
		bool canUpdate = true;
		if (adventureScene != null)
		{
			canUpdate = false;
			if (adventureScene.isPaused() || dataobj.isMonster(false))
			{
				canUpdate = true;
			}
		}

		if (canUpdate)
		{
			base.Update();
		}
	}

	/// <summary>
	/// Returns false, and does nothing, when the sprite is not valid; otherwise returns true.
	/// </summary>
	protected virtual bool periodCall(float interval) {
		if (!isValid)
		{
			return false;
		}

		// A flash lasts until the next period call, roughly 0.1 s, when the normal material is
		// restored.
		if (bFlashed)
		{
			bFlashed = false;
			resetMaterial();
		}

		if (gameScene != null && !gameScene.isPaused() && bWaitingResponse)
		{
			elapsedWaitingTime += interval;
			if (dialogue != null && dialogue.activeInHierarchy) {
				float remainTime = getWaitingRemainTime();
				// Fades the colour with remaining time: with 10 s of 20 left the ratio is 0.5, so
				// green becomes round(166*0.5)+64 = 147 and blue round(43*0.5)+64 = 86. At a ratio
				// of 1 or more nothing changes; at 0 the colour is (255,64,64).
				float ratio = remainTime / WAIT_RESPONSE_TIME;
				if (ratio < 1)
				{
					var srcColor = CHECKOUT_DIALOG_COLOR;
					int standard = 64;
					byte g = (byte)(Mathf.RoundToInt((srcColor.g - standard)*ratio) + standard);
					byte b = (byte)(Mathf.RoundToInt((srcColor.b - standard)*ratio) + standard);
					var destColor = new Color32((byte)255, g, b, (byte)255);
					Utils.setColor(dialogue, destColor);
				}
			}
		}

		if (bReProcessAction)
		{
			bReProcessAction = false;
			reProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
		}
		else
		{
			// While moving, the sorting order is refreshed every call so depth follows the
			// sprite's changing position.
			if (bMoving)
			{
				movingDuration += interval;

				initSortingOrder(0);
			}

			// Only one special behaviour runs per call, checked in this order: charge wind-up,
			// bombing, poisoning, fire columns, needle rain, then ordinary enemy detection.
			if (isInBattleScene() && !bNPC) {
				if (bWillCharge) {
					// Counts down the wind-up time, then calls chargeTo with the stored charge
					// position on each call once the time has run out.
					if (spRemainTime > 0f) {
						spRemainTime -= interval;
					}
					else  {
						chargeTo(chargePos);
					}
				}
				else if (bBombing) {
					if (spRemainTime > 0.0f) {
						spRemainTime -= interval;
						// Bombs are thrown on every second period call, about every 0.2 s, while
						// time remains.
						if (periodicCallCount % 2 == 0) {
							takeAndIdle(PERIOD_CALL_INTERVAL);
							createBomb(0.5f, -1f);
						}
					}
					else {
						bBombing = false;
					}
				}
				else if (bPoisoning) {
					if (spRemainTime > 0.0f) {
						spRemainTime -= interval;

						// Targets already poisoned are skipped, so each target is poisoned once
						// per fog and the sound plays only for new victims.
						var targets = getHostileTargetsWithin(POISON_NEARBY_RANGE, true);
						foreach (var target in targets) {
							if (!target.isPoisoned) {
								target.poison(-1);

								SoundManager.play("poisoned", 0.0f, true);
							}
						}
					}
					else {
						bPoisoning = false;
						removePoisonFog();
					}
				}
				else if (bCallingFire) {
					if (spRemainTime > 0.0f) {
						spRemainTime -= interval;
						// Fire columns appear on every sixth call, about every 0.6 s.
						if (periodicCallCount % 6 == 0) {
							takeAndIdle(0.3f);
							createFireColumn(-1f);
						}
					}
					else {
						bCallingFire = false;
					}
				}
				else if (bCallingNeedle) {
					if (spRemainTime > 0.0f) {
						spRemainTime -= interval;
					}
					else {
						bCallingNeedle = false;
					}
				}
				else if (!bControlling && !isProcessingSpecialAction) {
					detectEnemyDuration += interval;
					if (detectEnemyDuration > TRACE_ENEMY_DELAY)
					{
						// Subtracting instead of resetting keeps the remainder: 0.1 s steps pass
						// 0.4 after about five calls and carry roughly 0.1 s into the next count.
						detectEnemyDuration -= (TRACE_ENEMY_DELAY);
						// Detection runs only when there is no current target; finding one stops
						// movement and re-plans the action at once.
						if (targetEnemy == null)
						{
							targetEnemy = detectEnemy();
							if (targetEnemy != null)
							{
								stop();
								reProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
							}
						}
					}
				}
			}
		}

		// The call counter advances only while the scene is unpaused, so the bomb and fire
		// cadences pause with it.
		if (myScene != null && !myScene.isPaused())
		{
			periodicCallCount++;
		}

		return true;
	}

	public void startTick() {
		stopTick();

		tickCoroutine = processTickRoutine();
		StartCoroutine(tickCoroutine);
	}

	public void stopTick() {
		if( tickCoroutine != null )
		{
			StopCoroutine(tickCoroutine);
			tickCoroutine = null;
		}
	}

	/// <summary>
	/// Unlike the period loop, tickCount advances even when the sprite is not actionable.
	/// </summary>
	protected virtual IEnumerator processTickRoutine() {
		while (true)
		{
			yield return new WaitForSeconds(1f);
			if (isActionable)
			{
				tick();
			}

			tickCount++;
		}
	}

	/// <summary>
	/// Does nothing for an invalid sprite. Magic and skill cooldowns drop on every valid tick; the
	/// battle work below happens only for non-NPCs in an unpaused adventure or arena scene.
	/// </summary>
	protected virtual void tick() {
		if (!isValid)
		{
			return;
		}
			
		decreaseMagicCD();

		if (skillCooldown > 0)
		{
			skillCooldown--;
		}

		if (!bNPC)
		{
			if (	(adventureScene != null && !adventureScene.isPaused())
				|| 	(arenaScene != null && !arenaScene.isPaused()))
			{
				int regenHp = dataobj.regenHp;
				int regenMp = dataobj.regenMp;
				int regenPoison = 0;
				// A working potion is cleared when its remaining effect time runs out.
				if (dataobj.workingPotion != null
                    && dataobj.workingPotion.decreseEffectRemainTime())
				{
					dataobj.workingPotion = null;
				}

				var effs = dataobj.getEffects();
				// Expired effect keys are collected here and removed only after the loop, keeping
				// removal out of the enumeration.
				var removingEffectKeyList = new List<Effect.Type>();
				foreach (var item in effs.Values) {
					if (item.type == Effect.Type.RestoreHp) {
						regenHp += item.workingPoints;
					}
					else if (item.type == Effect.Type.TotemHealing) {
						// Totem values are a percentage of the maximum with integer division:
						// maxHp 150 and 5 points give 750/100 = 7 HP.
						int totemValue = (dataobj.maxHp * item.workingPoints) / 100;
						regenHp += totemValue;
					}
					else if (item.type == Effect.Type.TotemRestoreMp) {
						int totemValue = (dataobj.maxMp * item.workingPoints) / 100;
						regenMp += totemValue;
					}
					else if (item.type == Effect.Type.Poison) {
						regenPoison += item.workingPoints;
					}

					if (item.decreseRemainTime() == true)
					{
						removingEffectKeyList.Add(item.type);
					}
				}

				foreach (var key in removingEffectKeyList) {
					dataobj.removeEffect(key);
				}

				// Fake sprites still have their effects expire, but their HP, MP and shield do not
				// change.
				if (!bFake)
				{
					if (regenHp > 0)
					{
						increaseHp(regenHp);
					}

					if (regenMp > 0)
					{
						increaseMp(regenMp);
					}

					if (regenPoison > 0)
					{
						// Poison damage shows a number and the health bar only if some HP was
						// actually lost; reaching 0 HP runs the death check with no attacker.
						int damage = decreaseHp (regenPoison);
						if (damage > 0) {
							showFlyingDamage (damage);

							showHealthBar (true);

							if (dataobj.hp <= 0) {
								checkDead (null);
							}
						}
					}

					// Because tickCount is incremented after tick runs, the first tick sees 0 and
					// so grants the bonus MP and recharges the shield at once.
					if (tickCount % 5 == 0)
					{
						increaseMp(1);
					}

					if (tickCount % 45 == 0)
					{
						dataobj.rechargeMagicalShield();
					}
				}

				// Summoned sprites count down their lifetime in ticks and remove themselves when
				// it reaches zero.
				if (bSummoned)
				{
					summonedRemainTime--;
					if (summonedRemainTime <= 0)
					{
						removeSelf(1);
					}
				}

				var skill = dataobj.skill;
				if (skill != null && skill.isAura())
				{
					// Aura skills act on friendly targets within 5 units on every tick.
					var targets = getFriendlyTargetsWithin(5f, false, true);
					if (targets != null)
					{
						skill.perform(this, targets, null);
					}
				}

				if (dataobj.enemyType == Monster.EnemyType.FrozenAura)
				{
					// Each tick, hostiles within 2 units get their freeze count raised by one.
					var targets = getHostileTargetsWithin(FROZEN_NEARBY_RANGE, true);
					if (targets != null)
					{
						foreach (var target in targets)
						{
							target.increaseFreezeCount();
						}
					}
				}


			}
		}

		// The local bThinking shadows the field; the field, this.bThinking, means a thought is
		// already showing. A category of 2 is used only in the game scene for monsters whose
		// status is Unknown; other scenes use -1 with a 3 percent chance.
		if (!isInBattleScene() && dataobj.isMonster(false) && !bWaitingResponse)
		{
			bool bThinking = false;
			int category = -1;

			if (gameScene != null && !gameScene.isPaused()) {
				if (dataobj.status == Monster.Status.Unknown) {
					bThinking = Utils.chance(THINKING_CHANCE);
					category = 2;
				}
			}
			else if (myScene != null && !myScene.isPaused()) {
				bThinking = Utils.chance(3);
			}

			// A new think is scheduled only if none is showing and none is pending.
			if (!this.bThinking && bThinking && willThinkCoroutine == null)
			{
				willThinkCoroutine = processThinkRoutine(()=>{
					think(THINK_DURATION, category);
				});
				StartCoroutine(willThinkCoroutine);
			}
		}
	}

	public void startAutoDestoryRoutine () {
		// Coroutines cannot be started on an inactive GameObject, so an inactive sprite is removed
		// at once. Otherwise the period loop is stopped and the corpse timer takes over.
		if (gameObject.activeInHierarchy)
		{
			stopPeriodCall();
			autoDestroyCoroutine = processAutoDestroyRoutine(PERIOD_CALL_INTERVAL);
			StartCoroutine(autoDestroyCoroutine);
		}
		else
		{
			removeSelf(0);
		}
	}

	public void stopAutoDestoryRoutine() {
		if( autoDestroyCoroutine != null )
		{
			StopCoroutine(autoDestroyCoroutine);
			autoDestroyCoroutine = null;
		}
	}

	/// <summary>
	/// Dead time builds up only while an adventure scene is running and unpaused; past 7 s the
	/// sprite removes itself and the loop ends. The loop also ends as soon as the sprite is
	/// invalid.
	/// </summary>
	IEnumerator processAutoDestroyRoutine(float interval) {
		while (true)
		{
			yield return new WaitForSeconds(interval);
			if (isValid)
			{
				if (adventureScene != null && !adventureScene.isPaused() && !isAlive())
				{
					deadElaspedTime += interval;
					if (deadElaspedTime > AUTO_DESTROY_CORPSE_DURATION)
					{
						removeSelf(2);
						break;
					}
				}
			}
			else 
			{
				break;
			}
		}
	}

	public override Rect getResponsibleArea() {
		Vector2 pos = Vector2.zero;
		// While awaiting a response, the clickable area is enlarged by this offset.
		if (bWaitingResponse) {
			pos = new Vector2(0.4f, 0.6f);
		}
		return base.getResponsibleArea(Vector2.zero, pos);
	}

	IEnumerator willCreateDraggingArrow(float delay = 0.0f) {
		yield return new WaitForSeconds(delay);
		// The handle is cleared first, so didMouseUp treats the arrow as already created.
		willCreateDraggingArrowCoroutine = null;

		if (adventureScene != null && dataobj.isMonster(true))
		{
			Color color = new Color32(44, 180, 243, 128);
			adventureScene.createDraggingArrow(color);

			// For a non-player monster, the player is told what was clicked and halted, so it does
			// not walk off during the drag.
			if (!dataobj.isPlayer())
			{
				Player player = getPlayer();
				if (player != null) {
					player.setClickingObj(gameObject);
					player.stop();
					player.idle();
				}
			}
		}
	}

	protected override void didMouseDown() {
		base.didMouseDown();

		if (adventureScene != null && isControllable()) {
			// A new press cancels any pending arrow and starts the delay again, so the arrow shows
			// only if the press lasts about 0.1 s.
			mouseDownPos = (Vector2)Utils.getMousePos();
			// 怪物を操作する/追う場合を処理
			if (willCreateDraggingArrowCoroutine != null)
			{
				StopCoroutine(willCreateDraggingArrowCoroutine);
			}
			willCreateDraggingArrowCoroutine = willCreateDraggingArrow(PERIOD_CALL_INTERVAL);
			StartCoroutine(willCreateDraggingArrowCoroutine);
		}
	}

	protected override void didMouseMove() {
		base.didMouseMove();

		if (adventureScene != null && isControllable()) {
			Vector2 fromPos = getFootPos();
			Vector2 toPos = Utils.getMousePos();
			adventureScene.updateDraggingArrow(fromPos, toPos);
		}
	}

	protected override void didMouseUp() {
		base.didMouseUp();

		if (adventureScene != null && isControllable()) {
			// 長押し中の時、アクション遅延コルーチンを止める
			if (willCreateDraggingArrowCoroutine != null)
			{
				StopCoroutine(willCreateDraggingArrowCoroutine);
				willCreateDraggingArrowCoroutine = null;
			}

			// 怪物をアクションする場合
			if (adventureScene.isDraggingArrowExisted()) {
				Vector2 toPos = Utils.getMousePos();
				// A drag longer than 0.1 units commands this monster to the release point. A
				// shorter one sends the player there instead. The arrow is removed in both cases.
				float distance = Utils.getDistance(mouseDownPos, toPos);
				if (distance > 0.1f) {
					onControl(toPos);
				}
				else {
					Player player = getPlayer();
					if (player != null) {
						player.moveTo(toPos, null);
					}
				}
				adventureScene.removeDraggingArrow();
			}
		}
	}

	// 操作権利を返す
	public virtual bool recall() {
		if (isActionable && isControllable()) {
			bControlling = true;
			bRecalling = true;
			followBoss(0.02f);
			return true;
		}
		return false;
	}

	// 操作権利をキャンセル
	public virtual bool stopRecall() {
		if (isActionable && isControllable()) {
			bControlling = false;
			bRecalling = false;
			reProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks the monster as player-controlled before moving it. Under the Hold command the target
	/// also becomes the pivot it keeps.
	/// </summary>
	protected virtual void onControl(Vector2 targetPos) {
		if (adventureScene != null) {
			bControlling = true;
			moveTo(targetPos, null);

			Const.Command command = adventureScene.getCommand();
			if (command == Const.Command.Hold) {
				pivotPos = targetPos;
			}
		}
		else {
			logWarning("adventureScene is null!");
		}
	}

	/// <summary>
	/// Creates the list on first use; the same companion can be added more than once. Returns the
	/// new count.
	/// </summary>
	public int addCompanion(MonsterSprite ms) {
		if (companions == null) {
			companions = new List<MonsterSprite>();
		}
		companions.Add(ms);
		return companions.Count;
	}

	/// <summary>
	/// Removes one occurrence and returns the remaining count, or 0 if no companion was ever added.
	/// </summary>
	public int removeCompanion(MonsterSprite ms) {
		if (companions != null) {
			companions.Remove(ms);
			return companions.Count;
		}
		return 0;
	}

	// 効果音を再生
	protected void playSoundEffect(string soundName) {
		// Plays at the sprite's world position, only while it is valid.
		if (isValid)
		{
			SoundManager.play(soundName, gameObject.transform.position, 0f, -1, false, 0.5f);
		}
	}

	public MonsterSprite getTargetEnemy() {
		return targetEnemy;
	}

	protected override void afterJump() {
		base.afterJump();

		initSortingOrder(0);
	}
		
	/// <summary>
	/// Activates the sprite under the first scene found running, checked as adventure, arena, game,
	/// then the generic scene; the adventure scene must also have no popup open. Returns false,
	/// without activating, if none qualify.
	/// </summary>
	bool shouldReactivate() {
		if (adventureScene != null && !adventureScene.isPaused() &&
			!adventureScene.isShowingPopupDlg())
		{
			activate();
			return true;
		}
		else if (arenaScene != null && !arenaScene.isPaused())
		{
			activate();
			return true;
		}
		else if (gameScene != null && !gameScene.isPaused())
		{
			activate();
			return true;
		}
		else if (myScene != null && !myScene.isPaused())
		{
			activate();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns null and never runs the callback when the object is inactive. Because it is a
	/// coroutine on this object, the callback is also lost if the object is disabled before the
	/// delay ends.
	/// </summary>
	public Coroutine delayProcess(float delay, Utils.MyCallback callback) {
		if (gameObject.activeInHierarchy)
		{
			return StartCoroutine(delayRoutine(delay, callback));
		}
		else
		{
			return null;
		}
	}

	IEnumerator delayRoutine(float delay, Utils.MyCallback callback) {
		yield return new WaitForSeconds(delay);
	
		if (callback != null)
		{
			callback();
		}
	}

	public delegate void DelayProcessDelegate(MonsterSprite sender);
	/// <summary>
	/// Same as delayProcess, but the callback receives this sprite as its sender.
	/// </summary>
	public Coroutine delayProcess2(float delay, DelayProcessDelegate callback) {
		if (gameObject.activeInHierarchy)
		{
			return StartCoroutine(delayRoutine2(delay, callback));
		}
		else
		{
			return null;
		}
	}
		
	IEnumerator delayRoutine2(float delay, DelayProcessDelegate callback) {
		yield return new WaitForSeconds(delay);

		if (callback != null)
		{
			callback(this);
		}
	}

	public void enableCollider(bool bForce = false) {
		// Non-human monsters always get their collider enabled; humans get it only when forced.
		bool bFORCE = bForce;
		if (!bFORCE)
		{
			if (!dataobj.isHuman(true)) {
				bFORCE = true;
			}
		}
		if (bFORCE) base.enableCollider();
	}

	public virtual void activateAfter(float delay) {
		// Relies on delayProcess, so nothing is scheduled if the object is inactive now.
		delayProcess(delay, activate);
	}
}
