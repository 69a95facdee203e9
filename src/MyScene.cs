using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base of every scene: registers itself with the GameManager, owns the popups (alert, confirm,
/// growl), the masks and loading indicator, the pause state, the tutorial and its indicators, the
/// flying texts, the layers, the player and the info dialogs shared by the scenes.
/// </summary>
public class MyScene : MonoBehaviour {

	private const float GROWL_DURATION = Const.AUTO_HIDE_DIALOG_DURATION;
	private const float SAVING_MASK_DURATION = 1f;
	private const float FLYING_ICON_DURATION = 0.6f;
	protected const float SPAWN_RADIUS = 0.5f;
	private const int MAX_FLYING_ICONS = 10;

	// layers
	public Transform objectLayer;
	public Transform monsterLayer;
	public Transform effectLayer;

	// HUD
	public PlayerInfoPanel playerInfoPanel;
	public GameObject lblPaused;
	public GameObject lblGrowl;
	public GameObject testingPanel;

	// masks and loading
	public GameObject mask;
	public GameObject alertMask;
	public GameObject savingMask;
	public GameObject targetedMask;
	public GameObject loadingAnim;

	// tutorial and story
	public Tutorial tutorial;
	public StoryView storyView;

	// dialogs owned by every scene
	public MyAlertDialog alertDlg;
	public MyConfirmDialog confirmDlg;
	public ItemInfoDialog itemInfoDlg;
	public ItemAttrsDialog itemAttrsDlg;
	public MonsterInfoDialog monsterInfoDlg;
	public MonsterEqDialog monsterEqDlg;
	public MonsterExtraInfoDialog monsterExtraInfoDlg;
	public MonsterMagicDialog monsterMagicDlg;

	[HideInInspector]
	public Player player;
	[HideInInspector]
	public bool bTutorialEnabled = false;
	[HideInInspector]
	public bool bLeaving = false;
	[HideInInspector]
	public GameObject indicatedTarget;

	// what MonsterSprite shows while fighting (the adventure settings)
	[HideInInspector]
	public bool bShowDamageText = true;
	[HideInInspector]
	public bool bShowRestoreHpText = true;
	[HideInInspector]
	public bool bShowRestoreMpText = true;
	[HideInInspector]
	public bool bShowOtherFlyingText = true;
	[HideInInspector]
	public bool bShowHurtEffect = true;

	// modifier keys, updated by detectKeyCode
	[HideInInspector]
	public bool bAltPressed = false;
	[HideInInspector]
	public bool bShiftPressed = false;

	protected bool bPaused = false;
	protected int testingIndex = 0;

	private List<GameObject> indicators = new List<GameObject>();
	private IEnumerator showLoadingCoroutine = null;
	private IEnumerator autoHideLoadingCoroutine = null;
	private IEnumerator hideGrowlCoroutine = null;
	private IEnumerator hideSavingMaskCoroutine = null;

	protected virtual void Awake() {
		// Placeholder scenes nested under other objects never take over the current scene.
		if (transform.parent == null) {
			Singleton<GameManager>.Instance.init();
			Singleton<GameManager>.Instance.setCurrentScene(this);
		}

		bShowDamageText = UserPref.getShowDamageText();
		bShowRestoreHpText = UserPref.getShowRestoreHpText();
		bShowRestoreMpText = UserPref.getShowRestoreMpText();
		bShowOtherFlyingText = UserPref.getShowOtherFlyingText();
		bShowHurtEffect = UserPref.getShowHurtEffect();

		if (tutorial != null) {
			tutorial.scene = this;
			tutorial.gameObject.SetActive(false);
		}
		if (storyView != null) {
			storyView.gameObject.SetActive(false);
		}

		setActive(mask, false);
		setActive(alertMask, false);
		setActive(savingMask, false);
		setActive(targetedMask, false);
		setActive(loadingAnim, false);
		setActive(lblGrowl, false);
		setActive(lblPaused, false);
		// The testing panel is only for developer mode.
		setActive(testingPanel, UserPref.getDeveloperMode());

		initDialogs();
	}

	protected virtual void Start() {
		initText();
	}

	/// <summary>
	/// Only the current scene answers the keys.
	/// </summary>
	protected virtual void Update() {
		if (!bLeaving && Singleton<GameManager>.Instance.getCurrScene() == this) {
			detectKeyCode();
		}
	}

	/// <summary>
	/// Backgrounding saves the game.
	/// </summary>
	protected virtual void OnApplicationPause(bool paused) {
		if (paused && GameData.instance != null) {
			GameData.save();
		}
	}

	/// <summary>
	/// A scene that is gone is no longer the current scene.
	/// </summary>
	protected virtual void OnDestroy() {
		if (Singleton<GameManager>.Instance.getCurrScene() == this) {
			Singleton<GameManager>.Instance.setCurrentScene(null);
		}
	}

	/// <summary>
	/// Called by GameManager.changeScene before the next scene loads.
	/// </summary>
	public virtual void onExit() {
		bLeaving = true;
		clearIndicators();
		hideLoadingAnim();
	}

	/// <summary>
	/// The dialogs every scene owns: each gets this scene and its hide callbacks, and starts
	/// hidden.
	/// </summary>
	protected virtual void initDialogs() {
		setupDialog(alertDlg);
		setupDialog(confirmDlg);
		setupDialog(itemInfoDlg);
		setupDialog(itemAttrsDlg);
		setupDialog(monsterInfoDlg);
		setupDialog(monsterEqDlg);
		setupDialog(monsterExtraInfoDlg);
		setupDialog(monsterMagicDlg);
	}

	protected virtual void initText() {
		if (alertDlg != null && alertDlg.btnOkay != null) {
			Utils.changeText(alertDlg.btnOkay.transform.Find("Text"), Utils.getString("S_OKAY"));
		}
		if (confirmDlg != null) {
			if (confirmDlg.btnOkay != null) {
				Utils.changeText(confirmDlg.btnOkay.transform.Find("Text"), Utils.getString("S_YES"));
			}
			if (confirmDlg.btnCancel != null) {
				Utils.changeText(confirmDlg.btnCancel.transform.Find("Text"), Utils.getString("S_NO"));
			}
		}
	}

	/// <summary>
	/// Keys: the modifier flags, and Escape (the Android back key) which closes the top dialog or
	/// goes back. Returns true only in developer mode, where the subclasses' debug keys work and T
	/// runs testing().
	/// </summary>
	protected virtual bool detectKeyCode() {
		bAltPressed = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		bShiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

		if (Input.GetKeyUp(KeyCode.Escape)) {
			List<MyDialog> dlgs = getCurrVisibleDialogs();
			if (dlgs.Count > 0) {
				dlgs[dlgs.Count - 1].doClose();
			} else {
				doBack();
			}
		}

		if (!UserPref.getDeveloperMode()) {
			return false;
		}

		if (Input.GetKeyUp(KeyCode.T)) {
			testing();
		}
		return true;
	}

	/// <summary>
	/// Developer hook; each run moves testingIndex on, which the scenes use to cycle test cases.
	/// </summary>
	protected virtual void testing() {
		testingIndex++;
		log("testing #" + testingIndex);
	}

	/// <summary>
	/// Back button of a scene without its own: to the main menu, once.
	/// </summary>
	public virtual void doBack() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		leaveTo("MainScene");
	}

	/// <summary>
	/// Changes to the scene once: a second back press while the scene changes is ignored.
	/// </summary>
	protected void leaveTo(string sceneName) {
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep");
			Singleton<GameManager>.Instance.changeScene(sceneName);
		}
	}

	#region Dialogs

	public void setupDialog(MyDialog dlg) {
		if (dlg == null) {
			return;
		}
		dlg.scene = this;
		dlg.willHideCB = dialogWillHide;
		dlg.didHideCB = dialogDidHide;
		dlg.gameObject.SetActive(false);
	}

	/// <summary>
	/// A parent dialog closing takes its child dialogs with it.
	/// </summary>
	protected virtual void dialogWillHide(MyDialog dlg) {
		if (dlg == monsterInfoDlg) {
			hideIfVisible(monsterEqDlg);
			hideIfVisible(monsterExtraInfoDlg);
			hideIfVisible(monsterMagicDlg);
		} else if (dlg == itemInfoDlg) {
			hideIfVisible(itemAttrsDlg);
		}
	}

	/// <summary>
	/// A tutorial arrow pointing into a closed dialog is removed with it.
	/// </summary>
	protected virtual void dialogDidHide(MyDialog dlg) {
		if (indicatedTarget != null && isDescendantOf(indicatedTarget.transform, dlg.transform)) {
			clearIndicators();
		}
	}

	public virtual List<MyDialog> getCurrVisibleDialogs() {
		List<MyDialog> dlgArr = new List<MyDialog>();
		MyDialog[] owned = new MyDialog[] { itemInfoDlg, itemAttrsDlg, monsterInfoDlg, monsterEqDlg,
			monsterExtraInfoDlg, monsterMagicDlg, alertDlg, confirmDlg };
		foreach (MyDialog dlg in owned) {
			if (dlg != null && dlg.isVisible()) {
				dlgArr.Add(dlg);
			}
		}
		return dlgArr;
	}

	public bool isShowingPopupDlg() {
		return getCurrVisibleDialogs().Count > 0;
	}

	public void showItemInfo(Item item, ItemInfoDialog.Mode mode) {
		itemInfoDlg.show(this, item, mode);
	}

	public void hideItemInfo() {
		hideIfVisible(itemInfoDlg);
	}

	public void showItemAttrsDlg(Item item) {
		itemAttrsDlg.show(this, item);
	}

	public void showMonsterInfo(Monster m, ItemInfoDialog.Mode mode = ItemInfoDialog.Mode.Unknown) {
		// A repair, enchant or upgrade waits paused for the player's choice; GameScene resumes when it closes.
		if (monsterInfoDlg.show(this, m, mode) && monsterInfoDlg.isForOperating()) {
			pause();
		}
	}

	public void hideMonsterInfo() {
		hideIfVisible(monsterInfoDlg);
	}

	public void showMonsterEquipmentDlg(Monster m, ItemInfoDialog.Mode mode) {
		monsterEqDlg.show(this, m, mode);
	}

	public void showMonsterExtraInfoDlg(Monster m) {
		monsterExtraInfoDlg.show(m, this);
	}

	public void showMonsterMagicDlg(Monster m) {
		monsterMagicDlg.show(m, this);
	}

	#endregion

	#region Popups

	/// <summary>
	/// msgOrKey is a localization key or an already translated text. okCB runs after the box is
	/// closed with its okay button.
	/// </summary>
	public void alert(string msgOrKey, Utils.MyCallback okCB = null, string okText = null, GameObject custPanel = null) {
		alertDlg.didOkayCB = okCB;
		alertDlg.show(Utils.getString(msgOrKey), okText, custPanel);
	}

	public void alertNoMoney() {
		alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
	}

	/// <summary>
	/// Yes/no box: okCB runs on okay, cancelCB on cancel, each after the box is hidden.
	/// </summary>
	public void confirm(string msgOrKey, Utils.MyCallback okCB, Utils.MyCallback cancelCB = null, string okText = null, string cancelText = null, GameObject custPanel = null) {
		confirmDlg.onOkayCB = (okCB != null) ? new MyConfirmDialog.OnOkayDelegate(okCB) : null;
		confirmDlg.onCancelCB = (cancelCB != null) ? new MyConfirmDialog.OnCancelDelegate(cancelCB) : null;
		confirmDlg.show(Utils.getString(msgOrKey), okText, cancelText, custPanel);
	}

	/// <summary>
	/// Confirm with a cost line: an icon of iconSize followed by the text (the price).
	/// </summary>
	public void confirmCust(string msgOrKey, Utils.MyCallback okCB, Utils.MyCallback cancelCB, Sprite icon, string text, float iconSize = 40f) {
		GameObject panel = Utils.createUIPanel(MyColor.transparent);
		panel.SetSize(new Vector2(500f, iconSize));
		GameObject block = Utils.createImageTextPanel("Cust Block", iconSize, icon, (text != null) ? text : string.Empty);
		block.transform.SetParent(panel.transform);
		block.transform.localPosition = new Vector2(0f, iconSize);
		confirm(msgOrKey, okCB, cancelCB, null, null, panel);
	}

	/// <summary>
	/// A short message that disappears by itself; a new one replaces the one showing.
	/// </summary>
	public void growl(string msgOrKey) {
		if (lblGrowl == null) {
			return;
		}
		Utils.changeText(lblGrowl, Utils.getString(msgOrKey));
		lblGrowl.SetActive(true);
		if (hideGrowlCoroutine != null) {
			StopCoroutine(hideGrowlCoroutine);
		}
		hideGrowlCoroutine = hideAfter(lblGrowl, GROWL_DURATION);
		StartCoroutine(hideGrowlCoroutine);
	}

	public void showDisableUIMsg() {
		growl("S_GROWL_DISABLE_UI_TEMPORARILY");
		SoundManager.playError();
	}

	#endregion

	#region Masks and loading

	public void showMask() {
		setActive(mask, true);
	}

	/// <summary>
	/// Hides the mask together with the saving note shown on it, and the alert mask
	/// (DataMenuDialog.confirmedSave shows that one and ends with hideMask).
	/// </summary>
	public void hideMask() {
		setActive(mask, false);
		setActive(alertMask, false);
		setActive(savingMask, false);
	}

	public void showAlertMask() {
		setActive(alertMask, true);
	}

	public void hideAlertMask() {
		setActive(alertMask, false);
	}

	/// <summary>
	/// The mask with the saving note; with bAutoHide (as the arena reward's call leaves it) it goes away after a second.
	/// </summary>
	public void showSavingMask(bool bAutoHide = true) {
		showMask();
		setActive(savingMask, true);
		if (hideSavingMaskCoroutine != null) {
			StopCoroutine(hideSavingMaskCoroutine);
			hideSavingMaskCoroutine = null;
		}
		if (bAutoHide) {
			hideSavingMaskCoroutine = hideSavingMaskAfter(SAVING_MASK_DURATION);
			StartCoroutine(hideSavingMaskCoroutine);
		}
	}

	IEnumerator hideSavingMaskAfter(float delay) {
		yield return new WaitForSeconds(delay);
		hideSavingMaskCoroutine = null;
		hideMask();
	}

	/// <summary>
	/// The loading indicator appears after delay seconds unless hidden before, so quick answers
	/// never flash it. bBlockTouch puts its own backdrop behind it.
	/// </summary>
	public void showLoadingAnim(float delay = 0f, bool bBlockTouch = false) {
		if (showLoadingCoroutine != null) {
			StopCoroutine(showLoadingCoroutine);
		}
		showLoadingCoroutine = showLoadingAfter(delay, bBlockTouch);
		StartCoroutine(showLoadingCoroutine);
	}

	IEnumerator showLoadingAfter(float delay, bool bBlockTouch) {
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}
		showLoadingCoroutine = null;
		if (loadingAnim != null) {
			loadingAnim.SetActive(true);
			Transform bg = loadingAnim.transform.Find("BG");
			if (bg != null) {
				bg.gameObject.SetActive(bBlockTouch);
			}
		}
	}

	public void hideLoadingAnim() {
		if (showLoadingCoroutine != null) {
			StopCoroutine(showLoadingCoroutine);
			showLoadingCoroutine = null;
		}
		if (autoHideLoadingCoroutine != null) {
			StopCoroutine(autoHideLoadingCoroutine);
			autoHideLoadingCoroutine = null;
		}
		setActive(loadingAnim, false);
	}

	/// <summary>
	/// After seconds the loading indicator and the mask are taken down and cb runs.
	/// </summary>
	public void autoHideLoading(float seconds, Utils.MyCallback cb = null) {
		if (autoHideLoadingCoroutine != null) {
			StopCoroutine(autoHideLoadingCoroutine);
		}
		autoHideLoadingCoroutine = autoHideLoadingAfter(seconds, cb);
		StartCoroutine(autoHideLoadingCoroutine);
	}

	IEnumerator autoHideLoadingAfter(float seconds, Utils.MyCallback cb) {
		yield return new WaitForSeconds(seconds);
		autoHideLoadingCoroutine = null;
		hideLoadingAnim();
		hideMask();
		if (cb != null) {
			cb();
		}
	}

	public void showTargetedMask(Vector2 pos, float radius) {
		if (targetedMask != null) {
			targetedMask.transform.position = pos;
			targetedMask.transform.localScale = new Vector3(radius, radius, 1f);
			targetedMask.SetActive(true);
		}
	}

	public void hideTargetedMask() {
		setActive(targetedMask, false);
	}

	#endregion

	#region Pause

	/// <summary>
	/// Returns false when already paused, so subclasses freeze their objects only once.
	/// </summary>
	public virtual bool pause() {
		if (bPaused) {
			return false;
		}
		bPaused = true;
		return true;
	}

	/// <summary>
	/// Returns false when not paused, or, unless forced, while a popup dialog is still open.
	/// </summary>
	public virtual bool resume(bool bForce = false) {
		if (!bPaused) {
			return false;
		}
		if (!bForce && isShowingPopupDlg()) {
			return false;
		}
		bPaused = false;
		// A real resume takes the "Paused" label down and gives the pause button back.
		updatePauseLabel(false);
		updatePauseButton();
		return true;
	}

	public bool isPaused() {
		return bPaused;
	}

	/// <summary>
	/// Where a summoned or illusory creature appears: a random offset within SPAWN_RADIUS of its caster.
	/// </summary>
	protected Vector2 getSpawnOffset() {
		return new Vector2(Utils.randomWithin(-SPAWN_RADIUS, SPAWN_RADIUS), Utils.randomWithin(-SPAWN_RADIUS, SPAWN_RADIUS));
	}

	/// <summary>
	/// Removes an illusion or fake creature once it has lasted DURATION seconds of unpaused play.
	/// </summary>
	protected IEnumerator removeFakeAfter(MonsterSprite ms, int duration) {
		float remain = duration;
		while (remain > 0f) {
			yield return null;
			if (!isPaused()) {
				remain -= Time.deltaTime;
			}
		}
		if (ms != null) {
			ms.removeSelf(1);
		}
	}

	/// <summary>
	/// The pause button: toggles the pause and its label.
	/// </summary>
	public virtual void doSwitchPause() {
		if (bPaused) {
			resume(true);
		} else {
			if (pause()) {
				updatePauseLabel(true);
			}
		}
		SoundManager.play("beep");
		// The basic tutorial's pause step (32) goes on to the racks.
		if (bTutorialEnabled && tutorial.state == 32) {
			showTutorial(33);
		}
	}

	/// <summary>
	/// The scene's pause button; a scene without one returns null.
	/// </summary>
	public virtual GameObject getPauseButton() {
		Transform tr = transform.Find("btnPause");
		return (tr != null) ? tr.gameObject : null;
	}

	public void updatePauseButton(bool bEnable = true) {
		GameObject btn = getPauseButton();
		if (btn != null) {
			if (bEnable) {
				Utils.enableButton(btn);
			} else {
				Utils.disableButton(btn);
			}
		}
	}

	public void updatePauseLabel(bool bShow) {
		setActive(lblPaused, bShow);
	}

	#endregion

	#region Tutorial and story

	public void showTutorial(int state) {
		if (tutorial != null) {
			tutorial.play(state);
		}
	}

	/// <summary>
	/// True while the tutorial overlay shows, or all along a tutorial that runs the scene in tutorial
	/// mode (GameScene's basic tutorial), also while its panel is hidden between steps.
	/// </summary>
	public bool isShowingTutorial() {
		return (tutorial != null && tutorial.isActiveAndEnabled) || bTutorialEnabled;
	}

	/// <summary>
	/// Puts a tutorial arrow at target, moved by offset and flipped as asked; with bFollowTarget it
	/// moves along with the target. The target becomes the indicated target.
	/// </summary>
	public GameObject showIndicatorAtTarget(GameObject target, Vector2 offset, float scale, bool bFlipX, bool bFlipY, bool bFollowTarget = false) {
		if (target == null) {
			return null;
		}
		GameObject indicator = createIndicator();
		if (bFollowTarget) {
			indicator.transform.SetParent(target.transform, false);
			indicator.transform.localPosition = (Vector3)offset;
		} else {
			indicator.transform.SetParent(target.transform.parent, false);
			indicator.transform.localPosition = target.transform.localPosition + (Vector3)offset;
		}
		indicator.transform.localScale = new Vector3(bFlipX ? -scale : scale, bFlipY ? -scale : scale, 1f);
		indicatedTarget = target;
		return indicator;
	}

	public void showIndicator(Vector3 pos, float scale) {
		GameObject indicator = createIndicator();
		indicator.transform.SetParent(getEffectLayer(), false);
		indicator.transform.position = pos;
		indicator.transform.localScale = new Vector3(scale, scale, 1f);
	}

	public void setIndicatedTarget(GameObject target) {
		indicatedTarget = target;
	}

	public void clearIndicators() {
		foreach (GameObject indicator in indicators) {
			if (indicator != null) {
				Destroy(indicator);
			}
		}
		indicators.Clear();
		indicatedTarget = null;
	}

	private GameObject createIndicator() {
		GameObject indicator = null;
		GameObject prefab = Resources.Load("Prefabs/Indicator", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			indicator = Instantiate(prefab) as GameObject;
		} else {
			indicator = new GameObject();
		}
		indicator.name = "Indicator";
		indicators.Add(indicator);
		return indicator;
	}

	/// <summary>
	/// Plays a story once; with bPauseScene the scene waits paused until it ends.
	/// </summary>
	public void showStory(StoryView.Index index, bool bPauseScene) {
		if (storyView == null) {
			return;
		}
		if (bPauseScene) {
			pause();
		}
		storyView.show(index, () => {
			GameData.instance.setStoryTriggered(index);
			if (bPauseScene) {
				resume(true);
			}
		});
	}

	#endregion

	#region Player and HUD

	public void createPlayer(Vector2 pos) {
		GameObject prefab = Resources.Load("Prefabs/Player", typeof(GameObject)) as GameObject;
		if (prefab == null) {
			logWarning("cannot find the player prefab!");
			return;
		}
		GameObject gObj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		gObj.name = "Player";
		gObj.transform.SetParent(monsterLayer);
		player = gObj.GetComponent<Player>();
		if (GameData.instance != null) {
			player.initWithData(GameData.instance.playerData);
		}
		player.setScene(this);
		player.setFootPos(pos);
		player.initSortingOrder();
	}

	public Player getPlayer() {
		return player;
	}

	public void showPlayerInfo(bool bAnimate = true) {
		if (playerInfoPanel != null) {
			playerInfoPanel.show(bAnimate);
		}
	}

	public void playFlyingGemAnimation(int count) {
		GameObject target = (playerInfoPanel != null) ? playerInfoPanel.lblGem : null;
		StartCoroutine(flyIcons(Utils.getSpriteFromSheet("icon_gem"), count, target, () => {
			if (playerInfoPanel != null) {
				playerInfoPanel.showPlayerGem(true);
			}
		}));
	}

	public void playFlyingGoldAnimation(int count) {
		GameObject target = (playerInfoPanel != null) ? playerInfoPanel.lblMoney : null;
		StartCoroutine(flyIcons(Utils.getSpriteFromSheet("icon_gold"), count, target, () => {
			// Gold is also bought with gems (the pawnshop), so every label is brought up to date.
			if (playerInfoPanel != null) {
				playerInfoPanel.show(true);
			}
		}));
	}

	public void playFlyingMaterialAnimation(ItemMaterial.Type type, int count) {
		// Materials are also bought with gems (the material shop): the labels are brought up to date.
		StartCoroutine(flyIcons(ItemMaterial.getSpriteByType(type), count, null, () => showPlayerInfo(true)));
	}

	/// <summary>
	/// Up to ten icons fly from the middle of the screen to the target label (or float up and fade
	/// when there is none); done runs when the last one arrives.
	/// </summary>
	IEnumerator flyIcons(Sprite sprite, int count, GameObject target, Utils.MyCallback done) {
		int number = Mathf.Clamp(count, 1, MAX_FLYING_ICONS);
		Vector3 fromPos = (Vector3)(Utils.getScreenSize() / 2);
		Vector3 toPos = (target != null) ? target.transform.position : fromPos + new Vector3(0f, 200f, 0f);
		Transform parent = (playerInfoPanel != null) ? playerInfoPanel.transform.parent : transform;

		List<GameObject> icons = new List<GameObject>();
		for (int i = 0; i < number; i++) {
			GameObject icon = Utils.createImageGameObject(sprite);
			icon.name = "Flying Icon";
			icon.transform.SetParent(parent, false);
			icon.transform.position = fromPos + new Vector3(Random.Range(-40f, 40f), Random.Range(-40f, 40f), 0f);
			icons.Add(icon);
		}

		float elapsed = 0f;
		List<Vector3> starts = new List<Vector3>();
		foreach (GameObject icon in icons) {
			starts.Add(icon.transform.position);
		}
		while (elapsed < FLYING_ICON_DURATION) {
			yield return null;
			elapsed += Time.deltaTime;
			float percent = Mathf.Clamp01(elapsed / FLYING_ICON_DURATION);
			for (int i = 0; i < icons.Count; i++) {
				if (icons[i] != null) {
					icons[i].transform.position = Vector3.Lerp(starts[i], toPos, percent);
				}
			}
		}
		foreach (GameObject icon in icons) {
			if (icon != null) {
				Destroy(icon);
			}
		}
		if (done != null) {
			done();
		}
	}

	public void playFireworks(int count) {
		Vector2 world = Utils.getWorldSize();
		for (int i = 0; i < count; i++) {
			float delay = i * 0.3f;
			Vector2 pos = new Vector2(Random.Range(-world.x / 3, world.x / 3), Random.Range(0f, world.y / 3));
			Utils.delayProcess(delay, () => {
				GameObject prefab = Resources.Load("Prefabs/Fireworks", typeof(GameObject)) as GameObject;
				if (prefab != null && this != null) {
					GameObject fw = Instantiate(prefab) as GameObject;
					fw.transform.SetParent(getEffectLayer());
					fw.transform.position = pos;
					Destroy(fw, 2f);
				}
			});
		}
	}

	#endregion

	#region Flying texts

	public void showFlyingText(string text, Vector3 pos, int fontSize, Color color, bool bLongStay = false) {
		GameObject obj = new GameObject("Flying Text");
		obj.transform.SetParent(getEffectLayer());
		obj.transform.position = pos;
		TextMesh tm = obj.AddComponent<TextMesh>();
		tm.text = text;
		tm.fontSize = fontSize;
		tm.color = color;
		FlyingSprite fs = obj.AddComponent<FlyingSprite>();
		fs.duration = bLongStay ? 2f : 1f;
		fs.distance = 0.5f;
	}

	public FlyingSprite showFlyingSprite(Sprite sprite, Vector2 pos, float scale, bool bFlipX, bool bLongStay) {
		GameObject obj = Utils.createSpriteGameObject(sprite);
		obj.name = "Flying Sprite";
		obj.transform.SetParent(getEffectLayer());
		obj.transform.position = pos;
		obj.transform.localScale = new Vector3(bFlipX ? -scale : scale, scale, 1f);
		FlyingSprite fs = obj.AddComponent<FlyingSprite>();
		fs.duration = bLongStay ? 2f : 1f;
		fs.distance = 0.5f;
		return fs;
	}

	public void showFlyingDamage(int val, Vector2 pos) {
		showFlyingText("-" + val, pos, 40, Color.red);
	}

	public void showFlyingMiss(Vector2 pos) {
		showFlyingText("MISS", pos, 36, Color.white);
	}

	public void showFlyingCriticalHit(Vector2 pos) {
		showFlyingText("CRITICAL!", pos, 40, Color.yellow);
	}

	public void showFlyingRestoredHp(int val, Vector2 pos) {
		showFlyingText("+" + val, pos, 40, Color.green);
	}

	public void showFlyingRestoredMp(int val, Vector2 pos) {
		showFlyingText("+" + val, pos, 40, Color.blue);
	}

	public void showFlyingGainedExp(int exp, Vector2 pos) {
		showFlyingText("+" + exp + " EXP", pos, 36, MyColor.cyan);
	}

	public void showFlyingLevelUp(Vector2 pos) {
		showFlyingText("LEVEL UP!", pos, 44, Color.yellow, true);
	}

	public void showFlyingGainedMoney(int amount, Vector3 pos) {
		showFlyingText("+" + amount, pos, 40, Color.yellow);
	}

	public void showFlyingLostMoney(int amount, Vector3 pos) {
		showFlyingText("-" + amount, pos, 40, Color.red);
	}

	/// <summary>
	/// One rising material icon after another, interval seconds apart.
	/// </summary>
	public void showFlyingMaterials(List<ItemMaterial.Type> mats, Vector3 pos, float interval) {
		for (int i = 0; i < mats.Count; i++) {
			Sprite sprite = ItemMaterial.getSpriteByType(mats[i]);
			Utils.delayProcess(i * interval, () => {
				if (this != null) {
					showFlyingSprite(sprite, pos, 1f, false, false);
				}
			});
		}
	}

	#endregion

	#region Objects

	public Transform getEffectLayer() {
		return (effectLayer != null) ? effectLayer : transform;
	}

	/// <summary>
	/// A collectable sprite for the item, placed in the object layer.
	/// </summary>
	public virtual CollectableItem createCollectableItem(Item item) {
		CollectableItem it = CollectableItem.getInstance(item);
		if (it != null) {
			it.transform.SetParent(objectLayer);
		}
		return it;
	}

	/// <summary>
	/// Spawn areas lie at the left and right edges, outside the visible world.
	/// </summary>
	public virtual bool isMonsterOnTheSpawnArea(MonsterSprite m) {
		Vector2 footPos = m.getFootPos();
		float halfWidth = Utils.getWorldSize().x / 2;
		return (footPos.x < -halfWidth || footPos.x > halfWidth);
	}

	/// <summary>
	/// Pressing a clickable object keeps the player from walking to the pressed point.
	/// </summary>
	public void onMouseDownObjectRoutine(MyObject obj) {
		if (player != null && obj != null) {
			player.setClickingObj(obj.gameObject);
		}
	}

	/// <summary>
	/// A tap on shop furniture: refused during a tutorial unless the object is the indicated
	/// target, and while paused unless bAllowWhenPaused; otherwise the action runs.
	/// </summary>
	public void onClickObjectRoutine(MyObject obj, Utils.MyCallback action, bool bAllowWhenPaused = false) {
		if (Utils.isClickingGUI()) {
			return;
		}
		if (isShowingTutorial() && (obj == null || indicatedTarget != obj.gameObject)) {
			showDisableUIMsg();
			return;
		}
		if (bPaused && !bAllowWhenPaused && !bTutorialEnabled) {
			showDisableUIMsg();
			return;
		}
		if (player != null && obj != null) {
			player.setClickingObj(obj.gameObject);
		}
		SoundManager.play("beep");
		if (action != null) {
			action();
		}
	}

	/// <summary>
	/// Called every second by the scenes: counts down and saves the game every
	/// Const.AUTO_SAVE_INTERVAL seconds, except during the tutorial.
	/// </summary>
	public void processAutoSaveRoutine() {
		if (bTutorialEnabled || GameData.instance == null || TempData.instance == null) {
			return;
		}
		TempData.instance.autoSaveRemain--;
		if (TempData.instance.autoSaveRemain <= 0) {
			TempData.instance.autoSaveRemain = Const.AUTO_SAVE_INTERVAL;
			if (GameData.save()) {
				log("auto saved.");
			}
		}
	}

	#endregion

	#region Helpers

	private void setActive(GameObject obj, bool bActive) {
		if (obj != null) {
			obj.SetActive(bActive);
		}
	}

	private void hideIfVisible(MyDialog dlg) {
		if (dlg != null && dlg.isVisible()) {
			dlg.hide(MyDialog.AnimationMode.Immediately, false);
		}
	}

	private bool isDescendantOf(Transform child, Transform parent) {
		for (Transform t = child; t != null; t = t.parent) {
			if (t == parent) {
				return true;
			}
		}
		return false;
	}

	IEnumerator hideAfter(GameObject obj, float delay) {
		yield return new WaitForSeconds(delay);
		setActive(obj, false);
	}

	public void log(string str) {
		Utils.log("[" + GetType().Name + "] " + str);
	}

	public void logWarning(string str) {
		Utils.logWarning("[" + GetType().Name + "] " + str);
	}

	public void logError(string str) {
		Utils.logError("[" + GetType().Name + "] " + str);
	}

	#endregion
}
