using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main menu: the account panel, the login/register/data/record/language/settings dialogs and the
/// play button. A new game goes to StoryScene first, a saved one straight to GameScene. Behind the
/// menu the hero walks on scrolling ground under drifting clouds; StoryScene derives from this
/// class to reuse that scenery, the hero and the attacking humans.
/// </summary>
public class MainScene : MyScene
{
	// The parallax strips are laid out from the bottom-left corner of the view, the same offset
	// MyParallax wraps against; layout positions below are relative to it.
	protected static readonly Vector2 PARA_OFFSET_POS = new Vector2(-3f, -5f);

	// Seven one-unit tiles make one wrap of the 7-unit loop MyParallax gives a 6-unit-wide view.
	private const int DIRT_COLS = 7;
	private const int DIRT_ROWS = 4;
	private const int CLOUD_COUNT = 3;
	private const int CLOUD_TYPES = 6;
	// The hero stands left of the middle, on the second dirt row.
	private static readonly Vector2 PLAYER_START_POS = new Vector2(2.5f, 1.2f);
	private const int HUMAN_LEVEL = 1;

	public GameObject btnPlay;
	public GameObject btnLogin;
	public GameObject btnData;
	public GameObject btnLanguage;
	public GameObject btnSettings;
	public GameObject lblUserId;

	public LoginDialog loginDlg;
	public RegisterDialog registerDlg;
	public CannotLoginDialog cannotLoginDlg;
	public DataMenuDialog dataDlg;
	public RecordDialog recordDlg;
	public LanguageDialog languageDlg;
	public AdventureSettingsDialog settingsDlg;
	public MyInputDialog redeemDlg;

	protected List<MonsterSprite> humans = new List<MonsterSprite>();
	protected float elapsedTime;

	private List<MyParallax> parallaxObjects = new List<MyParallax>();
	private List<GameObject> dirts = new List<GameObject>();
	private bool bParallaxPaused = true;

	public static MainScene instance = null;

	protected override void Awake()
	{
		base.Awake();

		// StoryScene derives from this class, so the slot belongs to whichever of the two is
		// loaded now; both are never loaded together.
		instance = this;

		// The menu decides between a new and a saved game, so the latest save is read here; with
		// no save file GameData.load starts a new game. The purchase records and the session data
		// every later scene uses are set up with it.
		GameData.load();
		PersistentData.load();
		TempData.getInstance();

		// The story pans the view by giving the camera's SmoothCamera2D a target, so this scene's
		// camera carries one.
		GameObject camObj = GameObject.Find("MainCamera");
		if (camObj != null && camObj.GetComponent<SmoothCamera2D>() == null) {
			camObj.AddComponent<SmoothCamera2D>();
		}

		setupDialog(loginDlg);
		setupDialog(registerDlg);
		setupDialog(cannotLoginDlg);
		setupDialog(dataDlg);
		setupDialog(recordDlg);
		setupDialog(languageDlg);
		setupDialog(settingsDlg);
		setupDialog(redeemDlg);
	}

	protected override void Start()
	{
		base.Start();

		SoundManager.playBGM("BGM_game");

		createDirts();
		createClouds();
		createPlayer();
		resumeParallaxObjects();

		updateUserPanel();
		updatePlayButton();

		// The server's clock and ad switches are asked once a session; ConnManager keeps the clock
		// in ServerInfo.systemTime before this callback runs.
		if (!TempData.getInstance().bLoadServerInfo) {
			Singleton<ConnManager>.Instance.loadServiceInfo(GameManager.getPlatform().ToString(), (result, respCode, data) => {
				if (result && data != null) {
					TempData.getInstance().bLoadServerInfo = true;
					ServerInfo.Instance.bPlayInterstitialAd = data["play_interstitial_ad"].AsBool;
					ServerInfo.Instance.bPlayRewardedVideoAd = data["play_rewarded_video_ad"].AsBool;
				}
			});
		}
	}

	protected override void initText()
	{
		base.initText();

		Utils.changeButtonText(btnLogin, Utils.getString("S_LOGIN"));
		Utils.changeButtonText(btnData, Utils.getString("S_MAIN_MENU_DATA"));
		Utils.changeButtonText(btnLanguage, Utils.getString("S_MAIN_MENU_SET_LANGUAGE"));
		Utils.changeButtonText(btnSettings, Utils.getString("S_MAIN_MENU_ADVENTURE_SETTING"));
	}

	/// <summary>
	/// Called after the language changes: every menu text is written again in the new locale.
	/// </summary>
	public void resetText()
	{
		initText();
		foreach (MyDialog dialog in GetComponentsInChildren<MyDialog>(true)) {
			dialog.resetText();
		}
		updateUserPanel();
		updatePlayButton();
	}

	#region user panel and account

	/// <summary>
	/// Shows the logged-in player ID, or that nobody is logged in when no user ID is stored.
	/// </summary>
	public void updateUserPanel()
	{
		string userId = UserPref.getUserId();
		string text = null;
		if (string.IsNullOrEmpty(userId)) {
			text = Utils.getString("S_NOT_LOGGED_IN");
		} else {
			text = Utils.getString("S_PLAYER_ID") + ": " + userId;
		}
		Utils.changeText(lblUserId, text);
	}

	public void doLogin()
	{
		loginDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void showRegisterDialog()
	{
		registerDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void showCannotLoginDialog()
	{
		loginDlg.hide(MyDialog.AnimationMode.Unknow);
		cannotLoginDlg.show(MyDialog.AnimationMode.Slide);
	}

	/// <summary>
	/// Opens the player's page on the game site for the logged-in account.
	/// </summary>
	public void doUserInfo()
	{
		string userId = UserPref.getUserId();
		if (string.IsNullOrEmpty(userId)) {
			alert("S_ALERT_CANNOT_ACCESS_UID");
			return;
		}
		Utils.openURL(Const.SERVER_SITE_URL + "/player/?uid=" + WWW.EscapeURL(userId));
	}

	/// <summary>
	/// Opens the support page; kind tells which problem the player reports (1: the account is
	/// connected with another device). The device and account are passed so support can find them.
	/// </summary>
	public void doContact(int kind)
	{
		SoundManager.play("beep");

		string account = UserPref.getConnectedAccount();
		string deviceId = UserPref.getDeviceId();
		string url = Const.SERVER_SITE_URL + "/contact?kind=" + kind
			+ "&uid=" + WWW.EscapeURL(account != null ? account : string.Empty)
			+ "&device_id=" + WWW.EscapeURL(deviceId != null ? deviceId : string.Empty);
		Utils.openURL(url);
	}

	/// <summary>
	/// Ends the session on the server. The device stays connected with the account; only the ID
	/// and token that LoginDialog stores are cleared.
	/// </summary>
	public void doLogout()
	{
		Singleton<ConnManager>.Instance.logoutUser(UserPref.getUserId(), UserPref.getToken(), (result, respCode, data) => {
			if (result) {
				UserPref.setUserId(null);
				UserPref.setToken(null);
				updateUserPanel();
			} else {
				alert(Utils.getString("S_ALERT_LOGOUT_FAILED", respCode));
				SoundManager.playError();
			}
		});
	}

	/// <summary>
	/// Asks for a gift code. A code this game has used is refused here; the server gives the gems
	/// of a code it knows.
	/// </summary>
	public void doRedeemCode()
	{
		redeemDlg.clearInputtedText();
		redeemDlg.didOkayCB = didInputRedeemCode;
		redeemDlg.show(MyDialog.AnimationMode.Slide);
	}

	private void didInputRedeemCode(MyInputDialog dlg)
	{
		string code = dlg.getInputtedText();
		if (GameData.instance.isReedemCodeUsed(code)) {
			alert("S_ALERT_REDEEM_CODE_FAILED");
			SoundManager.playError();
			return;
		}
		dlg.hide(MyDialog.AnimationMode.Unknow);
		Singleton<ConnManager>.Instance.sendRedeemCode(code, (result, respCode, data) => {
			if (result && data != null) {
				int gems = data["amount"].AsInt;
				GameData.instance.setReedemCodeAsUsed(code);
				GameData.instance.increaseGem(gems);
				GameData.save();
				playFlyingGemAnimation(gems);
				alert(Utils.getString("S_ALERT_REDEEM_CODE_SUCCESS", gems));
			} else if (respCode != ConnManager.RESP_CODE_UNKNOWN) {
				// ConnManager has already told of a failed connection.
				alert("S_ALERT_REDEEM_CODE_FAILED");
				SoundManager.playError();
			}
		});
	}

	#endregion

	#region data, records, language, settings

	public void doData()
	{
		dataDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void hideDataDialog()
	{
		dataDlg.hide(MyDialog.AnimationMode.Unknow);
	}

	/// <summary>
	/// A null list lists the local save files; a list shows those server records.
	/// </summary>
	public void showRecordDialog(List<GameRecord> records)
	{
		if (records == null) {
			recordDlg.show();
		} else {
			recordDlg.show(records);
		}
	}

	public void doLanguage()
	{
		languageDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void doSettings()
	{
		settingsDlg.show();
	}

	#endregion

	#region play

	/// <summary>
	/// The button reads "new game" until the game has been saved once, then "continue".
	/// </summary>
	public void updatePlayButton()
	{
		string key = isNewGame() ? "S_MAIN_MENU_NEW_GAME" : "S_MAIN_MENU_CONTINUE";
		Utils.changeButtonText(btnPlay, Utils.getString(key));
	}

	private bool isNewGame()
	{
		return GameData.instance == null || GameData.instance.bNewGame;
	}

	public void doPlay()
	{
		if (bLeaving) {
			return;
		}

		// A save that could not be read leaves no game in memory; the player can reset or load
		// another record from the data menu.
		if (GameData.instance == null) {
			alert(Utils.getString("S_ALERT_LOAD_DATA_FAILED", -1));
			SoundManager.playError();
			return;
		}

		bLeaving = true;
		SoundManager.play("beep");
		string sceneName = GameData.instance.bNewGame ? "StoryScene" : "GameScene";
		Singleton<GameManager>.Instance.changeScene(sceneName);
	}

	#endregion

	#region walkers

	/// <summary>
	/// Creates the hero standing on the ground, facing right, and reports its arrivals to
	/// OnPlayerArrived.
	/// </summary>
	public void createPlayer()
	{
		// A save that could not be read leaves no game, and no hero, in memory.
		if (GameData.instance == null) {
			return;
		}
		createPlayer(PLAYER_START_POS + PARA_OFFSET_POS);
		player.onArriveCB = OnPlayerArrived;
		player.activate();
		player.changeDirection(true);
		player.idle();
	}

	/// <summary>
	/// Creates a human of a random kind off to the right of the view; the caller places it. It
	/// reports arrivals to OnHumanArrived and is kept in humans.
	/// </summary>
	public MonsterSprite createHuman()
	{
		Monster data = Monster.getInstance(Monster.getRandomHumanType(), HUMAN_LEVEL, true, false);

		GameObject orgObj = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
		GameObject gObj = Instantiate(orgObj, Vector3.zero, Quaternion.identity) as GameObject;
		gObj.transform.SetParent(monsterLayer.transform);
		gObj.name = data.type.ToString();

		MonsterSprite ms = gObj.GetComponent<MonsterSprite>();
		ms.initWithData(data);
		ms.setScene(this);
		ms.onArriveCB = OnHumanArrived;
		ms.onRemoveCB = removeHuman;
		ms.processNextActionCB = onHumanNextAction;
		ms.changeDirection(false);
		ms.setFootPos(new Vector2(DIRT_COLS + 1, PLAYER_START_POS.y) + PARA_OFFSET_POS);
		ms.initSortingOrder();

		humans.Add(ms);
		return ms;
	}

	/// <summary>
	/// Once the hero has stopped, it turns right again and, while the ground scrolls, walks in
	/// place with it.
	/// </summary>
	protected virtual void OnPlayerArrived(MonsterSprite ms)
	{
		ms.changeDirection(true);
		if (!bParallaxPaused) {
			ms.walk();
		}
	}

	/// <summary>
	/// A human that reaches its spot turns towards its target.
	/// </summary>
	protected virtual void OnHumanArrived(MonsterSprite ms)
	{
		if (ms.targetEnemy != null) {
			ms.face(ms.targetEnemy);
		}
	}

	/// <summary>
	/// An active human keeps swinging at its target while it stands next to it, and otherwise
	/// waits where it is.
	/// </summary>
	private void onHumanNextAction(MonsterSprite ms)
	{
		if (!ms.bMoving && ms.targetEnemy != null && ms.targetEnemy.isAlive()) {
			float dist = Utils.getDistance(ms.getFootPos(), ms.targetEnemy.getFootPos());
			if (dist < 1f) {
				ms.attack(true);
			}
		}
	}

	private void removeHuman(MonsterSprite ms)
	{
		humans.Remove(ms);
		Destroy(ms.gameObject);
	}

	#endregion

	#region parallax scenery

	/// <summary>
	/// Lays a strip of dirt tiles along the bottom of the view, shifted by offset. bClearOld
	/// removes the strips laid before, for when the view jumps straight to the new strip.
	/// </summary>
	public void createDirts(Vector2 offset = default(Vector2), bool bClearOld = false)
	{
		if (bClearOld) {
			foreach (GameObject old in dirts) {
				parallaxObjects.Remove(old.GetComponent<MyParallax>());
				Destroy(old);
			}
			dirts.Clear();
		}

		GameObject dirt = Utils.getPrefab("tile_dirt");
		if (dirt == null) {
			logWarning("cannot find the dirt prefab!");
			return;
		}

		for (int col = 0; col < DIRT_COLS; col++) {
			for (int row = 0; row < DIRT_ROWS; row++) {
				GameObject dirtobj = Instantiate(dirt, Vector3.zero, Quaternion.identity) as GameObject;
				dirtobj.name = "Dirt";
				dirtobj.transform.SetParent(transform);
				// Tiles are one unit wide, centred in their cells.
				Vector2 pos = new Vector2(col + 0.5f, row + 0.5f) + PARA_OFFSET_POS + offset;
				dirtobj.transform.position = pos;

				// The ground scrolls back at the hero's walking speed, so he seems to walk forward.
				addParallax(dirtobj, -Player.STANDARD_SPEED);
				dirts.Add(dirtobj);
			}
		}
	}

	/// <summary>
	/// Scatters a few clouds over the upper part of the view, shifted by offsetX. They drift back
	/// slower than the ground, so they look further away.
	/// </summary>
	public void createClouds(float offsetX = 0f)
	{
		for (int i = 0; i < CLOUD_COUNT; i++) {
			string spriteName = "cloud_" + Utils.randomIntWithin(1, CLOUD_TYPES);
			GameObject cloud = Utils.createSpriteGameObject(spriteName);
			if (cloud == null) {
				logWarning("cannot create the cloud: " + spriteName);
				continue;
			}
			cloud.name = "Cloud";
			cloud.transform.SetParent(transform);
			// One cloud per third of the view width, at a random height in the sky.
			float x = i * 2f + Utils.randomWithin(0.5f, 1.5f) + offsetX;
			float y = Utils.randomWithin(6.5f, 9.5f);
			cloud.transform.position = new Vector2(x, y) + PARA_OFFSET_POS;

			addParallax(cloud, -Utils.randomWithin(0.2f, 0.5f));
		}
	}

	private void addParallax(GameObject obj, float speed)
	{
		MyParallax para = obj.AddComponent<MyParallax>();
		para.speed = speed;
		para.offset = PARA_OFFSET_POS;
		para.bPaused = bParallaxPaused;
		parallaxObjects.Add(para);
	}

	/// <summary>
	/// Stops the ground and the clouds. A call while they are already stopped does nothing unless
	/// bForce is set, which also stops strips created since the last pause.
	/// </summary>
	public void pauseParallaxObjects(bool bForce = false)
	{
		if (bParallaxPaused && !bForce) {
			return;
		}
		bParallaxPaused = true;
		foreach (MyParallax para in parallaxObjects) {
			if (para != null) {
				para.bPaused = true;
			}
		}
	}

	/// <summary>
	/// Sets the ground and the clouds scrolling again, with the hero walking in place.
	/// </summary>
	public void resumeParallaxObjects()
	{
		bParallaxPaused = false;
		foreach (MyParallax para in parallaxObjects) {
			if (para != null) {
				para.bPaused = false;
			}
		}

		if (player != null) {
			player.changeDirection(true);
			player.walk();
		}
	}

	#endregion

	public virtual void doTest()
	{
		testing();
	}
}
