/*
 * Runs the market scene, where the player shops while generated monsters walk across the screen.
 * Awake tiles the background, hides the four shop dialogs, hooks IAP callbacks into the gem dialog
 * and wires each shop's clickable area to a handler. Start then places the player, the shop
 * owners, the material crates and the first crowd of monsters. After that, Update drives a
 * once-per-second tick that may spawn more monsters and runs auto-save. Every spawned monster is
 * tracked in one list, which pause, resume and removal keep in step with the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MarketScene : MyScene
{
	/// <summary>
	/// Base percent chance to spawn monsters on a tick; the same value is also scaled by the
	/// unlocked-type count in tick to make the bonus.
	/// </summary>
	private const int GENERATE_MONSTER_CHANCE_MIN = 35;
	private const int GENERATE_MONSTER_CHANCE_MAX = 70;
	/// <summary>
	/// Divisor for the spawn count: a roll of 0 to 99 divided by 45, plus one, gives one to three
	/// monsters.
	/// </summary>
	private const int GENERATE_MULTIPLE_MONSTER_CHANCE = 45;

	public GameObject background;
	public GameObject colliderPanel;
	public GameObject gemShop;
	public GameObject materialShop;
	public GameObject pawnshop;
	public GameObject tavern;
	public GameObject invitedArea;
	public GameObject passAreaBottom;
	public GameObject passAreaTop;
	public GameObject leftSpawnArea;
	public GameObject leftSpawnArea2;
	public GameObject rightSpawnArea;
	public GameObject rightSpawnArea2;
	public GameObject btnBack;
	public GameObject[] materialCrates;
	public IAPDialog iapDlg;
	public ExchangeMaterialDialog exMatDlg;
	public ExchangeGoldDialog exGoldDlg;
	public TavernDialog tavernDlg;

	/// <summary>
	/// Every monster sprite spawned here; removeMonster takes entries out, and pause and resume
	/// walk the list.
	/// </summary>
	private List<MonsterSprite>		monsters = new List<MonsterSprite>();
	/// <summary>
	/// Seconds accumulated toward the next tick; Update keeps the remainder over one second.
	/// </summary>
	private float					timeElapsed;
	private IAPManager				iapManager;
	private int						tickCount;

	public static MarketScene instance = null;

	/// <summary>
	/// The first instance becomes the static singleton, and any later one destroys its own game
	/// object.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// singleton
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy(gameObject);
		}

		showPlayerInfo(true);

		// The loop lays a 7 by 11 grid of dirt tiles at one-unit steps from (-2.8, -5.25), so tile
		// x runs from -2.8 to 3.2 and y from -5.25 to 4.75.
		float scale = 1.0f;
		int numDirtCols = 7;
		int numDirtRows = 11;
		for (int row = 0; row < numDirtCols; row++) {
			for (int col = 0; col < numDirtRows; col++) {
				GameObject dirt = Utils.getPrefab("tile_dirt");
				if (dirt != null) {
					GameObject dirtobj = Instantiate(dirt, Vector3.zero, Quaternion.identity) as GameObject;
					dirtobj.name = "Dirt";
					dirtobj.transform.SetParent(background.transform);
					float posx = -2.8f + (row * scale);
					float posy = -5.25f + (col * scale);
					dirtobj.transform.position = new Vector2(posx, posy);
				}
			}
		}

		// Dialogs start hidden and are shown only by a shop click, the TempData flags in Start, or
		// the public show methods.
		iapDlg.gameObject.SetActive(false);
		exMatDlg.gameObject.SetActive(false);
		exGoldDlg.gameObject.SetActive(false);
		tavernDlg.gameObject.SetActive(false);

		// Set up static IAP callbacks
		iapManager = IAPManager.getInstnace();
		// Product-init and purchase results from the IAP manager are routed to the gem dialog.
		iapManager.initCB = new IAPManager.InitCallback(iapDlg.didInitProducts);
		iapManager.purchaseCB = new IAPManager.PurchaseCallback(iapDlg.didPurchaseProduct);

		// setup shops
		MyObject myobj;
		// Each shop expects a child named "area" carrying a MyObject, whose click callback opens
		// that shop's dialog.
		myobj = gemShop.transform.Find("area").GetComponent<MyObject>();
		myobj.onClickCB = onClickGemShop;
		myobj = materialShop.transform.Find("area").GetComponent<MyObject>();
		myobj.onClickCB = onClickMaterialShop;
		myobj = pawnshop.transform.Find("area").GetComponent<MyObject>();
		myobj.onClickCB = onClickBank;
		myobj = tavern.transform.Find("area").GetComponent<MyObject>();
		myobj.onClickCB = onClickTavern;

		setupDialog(iapDlg);
		setupDialog(exMatDlg);
		setupDialog(exGoldDlg);
		setupDialog(tavernDlg);

		Utils.setOpacity(btnBack.gameObject, 0);
	}

	/// <summary>
	/// The player is created at the right spawn area with speed 2 and walks 1.5 units left. The
	/// shop bosses are built before showMaterialCrates, because the crates take their sorting order
	/// from the material shop's boss.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		playerInfoPanel.gameObject.SetActive(true);

		// create the player
		Vector2 spawnPos = (Vector2)rightSpawnArea.transform.position;
		createPlayer(spawnPos);
		assignMonsterWithCallbacks(player);
		player.setScene(this);
		player.dataobj.speed = 2.0f;
		player.activate();

		Vector2 destPos = spawnPos + new Vector2(-1.5f, 0);
		player.moveTo(destPos);

		// boss init
		initBoss(gemShop);
		initBoss(materialShop);
		initBoss(pawnshop);

		// material crates
		GameData.instance.updateMaterialProducts();
		showMaterialCrates();

		// decide the first monster's position randomly
		int numMonster = Utils.randomIntWithin(4, 6);
		for (int i = 0; i < numMonster; i++) {
			generateMonster(null, true);
		}

		// play background music
		SoundManager.playBGM("BGM_game");

		//----------------------------------------------------

		if (TempData.instance.bShowIAPDialog) {
			TempData.instance.bShowIAPDialog = false;
			iapDlg.show(MyDialog.AnimationMode.Slide);
		} else if (TempData.instance.bShowExchangeGoldDialog) {
			TempData.instance.bShowExchangeGoldDialog = false;
			exGoldDlg.show(MyDialog.AnimationMode.Slide);
		}

		if (!Tutorial.isFinishedBasic()) {
			displayTutorialMode();
		}
	}

	protected override bool detectKeyCode()
	{
		if (!base.detectKeyCode()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// On resume from pause, the IAP manager rechecks payments only while the gem dialog is open.
	/// </summary>
	protected override void OnApplicationPause(bool paused)
	{
		if (!paused) {
			if (iapDlg.isVisible()) {
				iapManager.checkPaymentCondition();
			}
		}

		base.OnApplicationPause(paused);
	}

	/// <summary>
	/// Tutorial mode hides the testing panel and starts at the ShopIntro state; while it is on, the
	/// click handlers for the gem, material and pawn shops refuse input.
	/// </summary>
	public void displayTutorialMode()
	{
		bTutorialEnabled = true;

		testingPanel.gameObject.SetActive(false);

		// start tutorial
		tutorial.start((int) Tutorial.State.ShopIntro);
	}

	/// <summary>
	/// For each crate slot i, the crate shows product i when one exists; slots past the product
	/// count hide their paper and material. Orders are set 10, 11 and 12 above the material shop
	/// boss, so crate, paper and material stack in front of it.
	/// </summary>
	public void showMaterialCrates()
	{
		// 상품 상자 보이기.
		List<MaterialProduct> matProducts = GameData.instance.getMaterialProducts();
		for(int i = 0; i < materialCrates.Length; i++) {
			MonsterSprite ms = getShopBoss(materialShop);
			int order = ms.getSortingOrder();
			GameObject material_crate = materialCrates[i];
			// 서랍.
			GameObject paper = material_crate.transform.Find("paper").gameObject;
			// 위에 올려진 재료.
			GameObject material = material_crate.transform.Find("material").gameObject;
			// 정렬 순서.
			Utils.setSortingOrder(material_crate, order + 10);
			Utils.setSortingOrder(paper, order + 11);
			Utils.setSortingOrder(material, order + 12);

			if (i < matProducts.Count) {
				MaterialProduct matProduct = matProducts[i];
				ItemMaterial.Type itemType = matProduct.type;
				Sprite spr = ItemMaterial.getSpriteByType(itemType);
				// 모습 바꾸기.
				Utils.changeSprite(material, spr);
				// 재료 보이기.
				material.SetActive(true);
				// 종이도 보이기.
				paper.SetActive(true);
			} else {
				// 재료 숨기기.
				material.SetActive(false);
				// 종이도 숨기기.
				paper.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each shop gets a fixed monster type as its owner, built from the generic Monster prefab and
	/// parented under the shop. Its collider and navigation agent are removed, so the owner takes
	/// no clicks and no pathing. The shop's "front" child is drawn 5 above the owner, so the owner
	/// appears behind the counter.
	/// </summary>
	private void initBoss(GameObject shopObj)
	{
		if (shopObj != null) {
			Monster bossData = null;
			Vector2 displayPos = Vector2.zero;

			if (shopObj == gemShop) {
				bossData = Monster.getInstance(Monster.Type.Lich, 1);
				bossData.style = 1;
				displayPos = new Vector2(0.016f, -1.1f);
			} else if (shopObj == materialShop) {
				bossData = Monster.getInstance(Monster.Type.Night_Hag, 1);
				bossData.style = 1;
				displayPos = new Vector2(0.011f, -1.1f);
			} else if (shopObj == pawnshop) {
				bossData = Monster.getInstance(Monster.Type.Gnoll, 1);
				bossData.style = 1;
				displayPos = new Vector2(0.006f, -0.845f);
			}

			if (bossData != null) {
				GameObject prefab = Utils.getPrefab("Monster");
				if (prefab != null) {
					GameObject boss = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
					boss.name = "Boss";
					boss.transform.SetParent(shopObj.transform);

					// MonsterSprite으로 초기화.
					MonsterSprite bossSprite = boss.GetComponent<MonsterSprite>();
					bossSprite.initWithData(bossData);

					// 다른 거 제거.
					BoxCollider2D boxCollider = boss.GetComponent<BoxCollider2D>();
					if (boxCollider != null) {
						Destroy(boxCollider);
					}

					// Poly navigation 제거.
					PolyNavAgent navAgent = boss.GetComponent<PolyNavAgent>();
					if (navAgent != null) {
						Destroy(navAgent);
					}
					// The display offset is local to the shop object, so the owner moves with the
					// shop.
					bossSprite.transform.localPosition = displayPos;

					int order = bossSprite.initSortingOrder();

					// 정렬 순서 맞추기.
					Transform frontObj = shopObj.transform.Find("front");
					if (frontObj != null) {
						Utils.setSortingOrder(frontObj, order + 5);
					}

					// The object name "Boss" is what getShopBoss looks up later.
					bossSprite.idle();
				}
			} else {
				Utils.logWarning("cannot find boss object!");
			}
		} else {
			Utils.logWarning("shopArea is null!");
		}
	}

	/// <summary>
	/// Only one tick runs per frame even after a long frame; for example, an accumulated 1.02
	/// seconds ticks once and leaves 0.02.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if (bPaused) {
			return;
		}

		// 1초에 한번씩 tick을 실행해기.
		timeElapsed += Time.deltaTime;
		if (timeElapsed > 1.0f) {
			timeElapsed -= 1.0f;
			tick();
		}
	}

	/// <summary>
	/// The spawn chance grows with unlocked monster types: 12 types give a multiplier of 0.4, a
	/// bonus of round(35 × 0.4) = 14 and a chance of 49; 30 types give 35 + 35 = 70.
	/// </summary>
	private void tick()
	{
		/* 모험가. */
		if (GameData.instance != null) {
			List<Monster.Type> unlockedMonsters = GameData.instance.getUnlockedMonsterTypes();
			int typeCount = unlockedMonsters.Count;
			float multiplier = typeCount / 30.0f;
			const int minChance = GENERATE_MONSTER_CHANCE_MIN;
			int addChance = Mathf.RoundToInt(minChance * multiplier);
			int chance = GENERATE_MONSTER_CHANCE_MIN + addChance;

			// 몬스터 생성.
			if (Utils.chance(chance)) {
				int val = Utils.randomInt(100);
				// With a roll of 0 to 44 one monster spawns, with 45 to 89 two, and with 90 and
				// above three.
				int num = val / GENERATE_MULTIPLE_MONSTER_CHANCE + 1;
				for (int i = 0; i < num; i++) {
					generateMonster();
				}
			}
		}

		// 자동 저장.
		processAutoSaveRoutine();

		++tickCount;
	}

	/// <summary>
	/// Closing any dialog re-enables the player, which pause disabled.
	/// </summary>
	protected override void dialogDidHide(MyDialog dlg)
	{
		base.dialogDidHide(dlg);
		player.activate();
	}

	/// <summary>
	/// With no data, a new monster is created with shop speed and a random direction. bExisted
	/// places it already inside the top or bottom pass area. Otherwise it enters from the side
	/// opposite its heading: right-moving monsters start in a left area, and either area of that
	/// side is picked with even odds.
	/// </summary>
	public MonsterSprite generateMonster(Monster data = null, bool bExisted = false)
	{
		if (data == null) {
			data = GameManager.createNewMonsterData();
			if (data != null) {
				data.decideSpeedInShop();
				data.decideDirection();
			}
		}

		if (data != null) {
			GameObject prefab = Utils.getPrefab("Monster");
			if (prefab != null) {
				GameObject monster = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				monster.transform.SetParent(monsterLayer.transform);
				monster.name = data.type.ToString();
				MonsterSprite ms = monster.GetComponent<MonsterSprite>();
				ms.initWithData(data);
				assignMonsterWithCallbacks(ms);
				ms.setScene(this);
				ms.bNPC = true;

				// The monster is added to the list before placement, so pause and removal can
				// reach it at once.
				monsters.Add(ms);

				// 처음엔 양쪽에서 하나씩 나타난다.
				GameObject spawnArea = null;
				if (bExisted) {
					spawnArea = Utils.chance(50) ? passAreaTop : passAreaBottom;
				} else {
					spawnArea = ms.dataobj.bDirectionRight ? leftSpawnArea : rightSpawnArea;

					// 50% 확률로 바꾼다.
					if (Utils.chance(50)) {
						spawnArea = ms.dataobj.bDirectionRight ? leftSpawnArea2 : rightSpawnArea2;
					}
				}

				// The spawn point is uniform within the area's bounds; an area centred at (3, 0)
				// with size (1, 2) gives x in 2.5 to 3.5 and y in -1 to 1.
				Vector2 size = Utils.getBoundarySize(spawnArea);
				Vector3 pos = spawnArea.transform.position;
				float offsetY = size.y / 2;
				float minY = pos.y - offsetY;
				float maxY = pos.y + offsetY;
				float offsetX = size.x / 2;
				float minX = pos.x - offsetX;
				float maxX = pos.x + offsetX;

				// y에 랜덤으로.
				Vector2	spawnPos = new Vector2(-10, -10);
				spawnPos.x = Utils.randomWithin(minX, maxX);
				spawnPos.y = Utils.randomWithin(minY, maxY);

				ms.setFootPos(spawnPos);
				ms.initSortingOrder();
				ms.activate();

				// 지나가자.
				monsterPassBy(ms);

				return ms;
			} else {
				Utils.logWarning("cannot get the monster prefab!");
			}
		} else {
			Utils.logWarning("there is no monste data!");
		}

		return null;
	}

	/// <summary>
	/// The match is by reference to the same Monster object, not by equal values, and the first
	/// match wins.
	/// </summary>
	public MonsterSprite findMonsterSpriteByData(Monster data)
	{
		if (data != null) {
			foreach (MonsterSprite ms in monsters) {
				if (ms.dataobj == data) {
					return ms;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The exit is the spawn area on the side the monster faces, either of that side's two areas
	/// with even odds. The target is a random point inside it with a 0.1 margin.
	/// </summary>
	public void monsterPassBy(MonsterSprite ms)
	{
		GameObject spawnArea = null;

		// 50% 확률로 바꾼다.
		if (Utils.chance(50)) {
			spawnArea = ms.dataobj.bDirectionRight ? rightSpawnArea2 : leftSpawnArea2;
		} else {
			spawnArea = ms.dataobj.bDirectionRight ? rightSpawnArea : leftSpawnArea;
		}

		Vector2 destPos = Utils.getRandomPosWithin(spawnArea, 0.1f);
		ms.assignDestinationPosition(destPos);
	}

	/// <summary>
	/// A foot position inside any of the four side areas counts, whichever way the monster walks.
	/// </summary>
	public override bool isMonsterOnTheSpawnArea(MonsterSprite m)
	{
		Vector2 footpos = m.getFootPos();
		if (Utils.isPosInsideArea(footpos, leftSpawnArea) ||
		    Utils.isPosInsideArea(footpos, rightSpawnArea) ||
		    Utils.isPosInsideArea(footpos, leftSpawnArea2) ||
		    Utils.isPosInsideArea(footpos, rightSpawnArea2)) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Drops the sprite from the tracking list and destroys it. Monsters reach this through the
	/// onRemoveCB hook set below, and the player gets the same hook.
	/// </summary>
	private void removeMonster(MonsterSprite ms)
	{
		monsters.Remove(ms);
		Destroy(ms.gameObject);
	}

	private void assignMonsterWithCallbacks(MonsterSprite ms)
	{
		ms.onRemoveCB = removeMonster;
	}

	//---------------------------------------------------------------------------------------------------

	public override bool pause()
	{
		if (base.pause()) {
			foreach (MonsterSprite ms in monsters) {
				ms.stop();
				ms.deactivate();
			}

			player.stop();
			player.deactivate();

			bPaused = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// resume reactivates monsters and the player only when the base resume succeeds.
	/// </summary>
	public override bool resume(bool bForce = false)
	{
		if (base.resume(bForce)) {
			foreach (MonsterSprite ms in monsters) {
				ms.activate();
			}

			player.activate();
			bPaused = false;
			return true;
		}

		return false;
	}
	//---------------------------------------------------------------------------------------------------

	//---------------------------------------------------------------------------------------------------

	public void increaseMoney(int money)
	{
		GameData.instance.playerData.increaseMoney(money);
		playerInfoPanel.showPlayerMoney(true);
		SoundManager.play("cash_register", 0.0f);
	}

	/// <summary>
	/// Money is refreshed and the sound played only when the player data reports the decrease went
	/// through.
	/// </summary>
	public void decreaseMoney(int money)
	{
		if (GameData.instance.playerData.decreaseMoney(money)) {
			playerInfoPanel.showPlayerMoney(true);
			SoundManager.play("buy", 0.0f);
		}
	}

	/// <summary>
	/// Adds this scene's four dialogs to the base list when they exist and are showing.
	/// </summary>
	public override List<MyDialog> getCurrVisibleDialogs()
	{
		List<MyDialog> dials = base.getCurrVisibleDialogs();

		if (iapDlg != null && iapDlg.isVisible()) {
			dials.Add(iapDlg);
		}

		if (exMatDlg != null && exMatDlg.isVisible()) {
			dials.Add(exMatDlg);
		}

		if (exGoldDlg != null && exGoldDlg.isVisible()) {
			dials.Add(exGoldDlg);
		}

		if (tavernDlg != null && tavernDlg.isVisible()) {
			dials.Add(tavernDlg);
		}

		return dials;
	}

	/// <summary>
	/// Clicks on shop objects are ignored while a popup dialog is open or the pointer is on GUI, so
	/// taps do not pass through overlays.
	/// </summary>
	private bool isAbleToClickObject()
	{
		bool ret = true;

		// 팝업 GUI을 클릭 중이면 실행하지 말아라.
		if (isShowingPopupDlg() || Utils.isClickingGUI()) {
			ret = false;
		}

		return ret;
	}

	/// <summary>
	/// Returns the shop's "spot" child, where the player walks to talk to the owner, or null when
	/// the shop or the child is missing.
	/// </summary>
	private GameObject findSpotInShop(GameObject shopArea)
	{
		if (shopArea != null) {
			Transform spot = shopArea.transform.FindChild("spot");
			if (spot != null) {
				return spot.gameObject;
			}
		} else {
			Utils.logWarning("shopArea is null!");
		}

		return null;
	}

	/// <summary>
	/// The gem, material and pawn shops share one pattern: refuse during the tutorial, refuse while
	/// blocked, walk the player to the shop's spot, and open the matching dialog.
	/// </summary>
	private void onClickGemShop(MyObject myobj)
	{
		if (bTutorialEnabled) {
			showDisableUIMsg();
			return;
		}

		if (!isAbleToClickObject()) {
			return;
		}

		// 주인한테 가서 말하자.
		GameObject spotInShop = findSpotInShop(gemShop);
		Vector2 destPos = Utils.getRandomPosWithin(spotInShop);
		player.moveTo(destPos);
		iapDlg.show(MyDialog.AnimationMode.Slide);
	}

	private void onClickMaterialShop(MyObject myobj)
	{
		if (bTutorialEnabled) {
			showDisableUIMsg();
			return;
		}

		if (!isAbleToClickObject()) {
			return;
		}

		// 주인한테 가서 말하자.
		GameObject spotInShop = findSpotInShop(materialShop);
		Vector2 destPos = Utils.getRandomPosWithin(spotInShop);
		player.moveTo(destPos);
		exMatDlg.show(MyDialog.AnimationMode.Slide);
	}

	private void onClickBank(MyObject myobj)
	{
		if (bTutorialEnabled) {
			showDisableUIMsg();
			return;
		}

		if (!isAbleToClickObject()) {
			return;
		}

		// 주인한테 가서 말하자.
		GameObject spotInShop = findSpotInShop(pawnshop);
		Vector2 destPos = Utils.getRandomPosWithin(spotInShop);
		player.moveTo(destPos);
		exGoldDlg.show(MyDialog.AnimationMode.Slide);
	}

	/// <summary>
	/// The tavern alone stays usable in tutorial mode, and opening it advances the tutorial to
	/// PubToolsIntro.
	/// </summary>
	private void onClickTavern(MyObject myobj)
	{
		if (!isAbleToClickObject()) {
			return;
		}

		// 주인한테 가서 말하자.
		GameObject spotInShop = findSpotInShop(tavern);
		Vector2 destPos = Utils.getRandomPosWithin(spotInShop);
		player.moveTo(destPos);
		tavernDlg.show(MyDialog.AnimationMode.Slide);

		if (bTutorialEnabled) {
			showTutorial((int) Tutorial.State.PubToolsIntro);
		}
	}

	protected override void dialogWillHide(MyDialog dlg)
	{
		base.dialogWillHide(dlg);
	}

	public override void doBack()
	{
		if (bTutorialEnabled) {
			// Leaving during the tutorial is allowed only once the pub tools step is done (its
			// line may already be tapped away to GoBack), and that state is saved as GoBack first.
			if (tutorial.state != (int) Tutorial.State.PubToolsDone && tutorial.state != (int) Tutorial.State.GoBack) {
				showDisableUIMsg();
				return;
			}
			Tutorial.save((int) Tutorial.State.GoBack);
		}
		
		// bLeaving ensures the scene change is requested only once, even when back is pressed
		// repeatedly.
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep", 0.0f);
			Singleton<GameManager>.Instance.changeScene("GameScene");
		}
	}

	/// <summary>
	/// The invited monster is placed idle and inactive at the invited area, with bExisted true so
	/// it first passes through the pass-area placement. It and its sign fade in over one second. A
	/// happy emotion appears after one second, and after two seconds it reactivates and walks to an
	/// exit.
	/// </summary>
	public void showInvitedMonster(Monster monster)
	{
		monster.decideDirection();
		MonsterSprite ms = generateMonster(monster, true);
		ms.name = "Invited Monster";
		ms.deactivate();
		GameObject area = invitedArea;
		Vector3 pos = area.transform.position;
		ms.setFootPos(pos);
		ms.initSortingOrder();
		ms.idle();

		// sign
		GameObject sign = ms.showSign();

		// The sprite is set to zero opacity before the fade-in so the one-second fade starts from
		// invisible.
		ms.setOpacity(0);
		ms.fadeIn(1);

		if (sign != null) {
			Utils.setOpacity(sign, 0);
			Fade.In(sign, 1);
		}

		// delay emotion
		Utils.delayProcess(1, delegate() {
			ms.showEmotion(MonsterSprite.Emotion.Happy);
		});

		// delay move
		Utils.delayProcess(2, delegate() {
			ms.activate();
			monsterPassBy(ms);
		});
	}

	/// <summary>
	/// Finds the owner built by initBoss through its "Boss" name; returns null if initBoss did not
	/// create one.
	/// </summary>
	private MonsterSprite getShopBoss(GameObject shopObj)
	{
		Transform bossObj = shopObj.transform.Find("Boss");
		if (bossObj != null) {
			return bossObj.GetComponent<MonsterSprite>();
		}
		return null;
	}

	/// <summary>
	/// Plays an error sound and shows the login-and-email alert, whose confirmation runs
	/// goToMainMenu.
	/// </summary>
	public void alertReqLoginAndEmail()
	{
		SoundManager.playError();
		alert("S_ALERT_REQ_LOGIN_AND_EMAIL", goToMainMenu);
	}

	private void goToMainMenu()
	{
		// Guarded by bLeaving like doBack, so the alert can start at most one scene change.
		if (!bLeaving) {
			bLeaving = true;
			Singleton<GameManager>.Instance.changeScene("MainScene");
			Utils.openURL("http://goblinxshop.example/player/");
		}
	}

	public void showIAPDialog()
	{
		iapDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void showExGoldDialog()
	{
		exGoldDlg.show(MyDialog.AnimationMode.Slide);
	}

	//---------------------------------------------------------------------------------------------------

	public void doTest()
	{
		Utils.log(">>> do test 1...");

		GameData.instance.clearMaterialProducts();
		for (int i = 0; i < 3; i++) {
			GameData.instance.generateMaterialProduct();
		}
		showMaterialCrates();

		GameData.save();
		Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
	}

	public void doTest2()
	{
		Utils.log(">>> do test 2...");
		GameData.instance.increaseGem(30);
		playerInfoPanel.showPlayerGem(true);
	}

	public void doTest3()
	{
		Utils.log(">>> do test 3...");
	}

	/// <summary>
	/// Test hook that regenerates three material products and refreshes the crates, then downgrades
	/// the full version.
	/// </summary>
	protected override void testing()
	{
		base.testing();

		GameData.instance.clearMaterialProducts();
		for (int i = 0; i < 3; i++) {
			GameData.instance.generateMaterialProduct();
		}
		showMaterialCrates();

		GameManager.downgradeFullVersion();
	}
}
