/*
 * Drives the in-game tutorials as a numbered step machine. A tap calls doShowNextTutorial, which
 * either completes the message being typed or calls play with the next step number; play stores
 * that number in _state and runs process, whose switch performs the step's scene work. Steps form
 * groups: the basic game flow from 1 to 67, the map and adventure flow from 100 to 163, and
 * one-off groups that begin at the public *_STATE constants. Characters slide in with DOTween and
 * speak through a TextTyper, and the speaking flag and skipRemain decide what a tap does.
 * Checkpoints are written to GameData.tutorialState through save, and the static is* queries read
 * that saved value.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class Tutorial : MonoBehaviour {

	// const
	private const float DEFAULT_SKIP_REMAIN = 1f;
	/// <summary>
	/// Length of every character slide in or out. Calls to hide that follow a slide-out are delayed
	/// by the same amount, so the slide finishes before the tutorial root is deactivated.
	/// </summary>
	private const float ANIM_DURATION = 0.5f;

	// state const
	public const int BEGIN_STATE = 1;
	/// <summary>
	/// Lies above every basic and adventure step, so the &gt;= checks in isFinishedPreBasic,
	/// isFinishedBasic, isStartedAdvance and isFinishedAdvance all pass once it is saved.
	/// isFinishedAll tests for this exact value.
	/// </summary>
	public const int FINISH_STATE = 900;
	public const int THIEF_TUTORIAL_STATE = 1000;
	public const int RICHMAN_TUTORIAL_STATE = 1100;
	public const int ARENA_TUTORIAL_STATE = 2000;
	public const int CLOSE_SHOP_TUTORIAL_STATE = 3000;
	public const int DECOMPOSER_TUTORIAL_STATE = 7100;
	public const int REPAIRER_TUTORIAL_STATE = 7200;
	public const int ENCHANTER_TUTORIAL_STATE = 7300;
	public const int TRANSFORMER_TUTORIAL_STATE = 7400;
	public const int OPERATING_TABLE_TUTORIAL_STATE = 7500;
    /// <summary>
    /// Operation groups are 100 apart, so the +0 to +10 windows tested by their is* methods never
    /// overlap.
    /// </summary>
    public const int OP_BRIBE_TUTORIAL_STATE = 90000;
    public const int OP_FLEE_TUTORIAL_STATE = 90100;
    public const int OP_THROW_STONE_TUTORIAL_STATE = 90200;
    public const int OP_TRAP_TUTORIAL_STATE = 90300;
    public const int OP_TOTEM_HEALING_TUTORIAL_STATE = 90400;
    public const int OP_TOTEM_RESTORE_MP_TUTORIAL_STATE = 90500;
    public const int OP_TOTEM_POWER_UP_TUTORIAL_STATE = 90600;
    public const int OP_BUILD_TUTORIAL_STATE = 91000;
    public const int OP_TUTORIAL_STATE_END = 92000;

	// market steps: 50 points at the tavern, 52 follows the tavern dialog, 55 shows the back
	// button and 56 is the checkpoint saved on leaving.
	public enum State {
		ShopIntro		= 50,
		PubToolsIntro	= 52,
		PubToolsDone	= 55,
		GoBack			= 56,
	}


	/// <summary>
	/// Scene used for pause, resume and indicator calls in most steps. process calls it without a
	/// null check, so it must be assigned.
	/// </summary>
	public MyScene scene = null;
	public GameObject teacher = null;
	public GameObject student = null;
	/// <summary>
	/// The character whose dialog speak last started. displayFullMessage and stop act on its
	/// dialog.
	/// </summary>
	private GameObject speaker = null;
	/// <summary>
	/// True from the start of typing until the TextTyper callback didSpeak, or a tap through
	/// doShowNextTutorial, clears it. While it is true, speak ignores new messages and a tap
	/// completes the text instead of advancing.
	/// </summary>
	private bool speaking = false;
	/// <summary>
	/// Current step number. play moves it forward one step at a time; init, start and
	/// resetStateAsFinish set it directly.
	/// </summary>
	private int _state = 0;
	/// <summary>
	/// Resting screen positions captured in Awake. The slides start or end off-screen, at x -300
	/// for the teacher or x 1000 for the student, keeping the same y, and return to these
	/// positions.
	/// </summary>
	private Vector2 orgTeacherPos = Vector2.zero;
	private Vector2 orgStudentPos = Vector2.zero;
	/// <summary>
	/// Starts at one second so taps are ignored right after the component is created, as well as
	/// after each start.
	/// </summary>
	private float skipRemain = DEFAULT_SKIP_REMAIN;

	protected void Awake() {
		// Read before any slide has moved the characters, so these are the positions set up in the
		// scene.
		orgTeacherPos = teacher.transform.position;	
		orgStudentPos = student.transform.position;
	}

	protected void Update() {
		// Counts down only while positive. After start it reaches zero or below in about one
		// second and stays there until the next start.
		if (skipRemain > 0f) {
			skipRemain -= Time.deltaTime;
		}
	}

	public void reset() {}
	
	/// <summary>
	/// Restores the in-memory step from the saved tutorialState. Without GameData the step keeps
	/// its current value.
	/// </summary>
	public void init() {
		if (GameData.instance != null) {	
			_state = GameData.instance.tutorialState;	
		}
	}

	public int state {
		get { return _state; }
	}

	/// <summary>
	/// Builds the tip counter key for a group; for example, state 1000 gives "TUTORIAL_1000".
	/// setAllTipTriggered uses the same keys.
	/// </summary>
	public static string getTipKey(int state) {
		return "TUTORIAL_" + state;
	}

	/// <summary>
	/// Sets only the in-memory step. Unlike finish and setAsFinalState, it writes nothing to
	/// GameData, so the saved tutorialState is unchanged.
	/// </summary>
	public void resetStateAsFinish() {
		_state = Tutorial.FINISH_STATE;
	}

	/// <summary>
	/// Tap handler with three outcomes. During the skip delay the tap is logged and ignored. While
	/// a message is typing, the tap shows the full text and clears speaking. Otherwise it requests
	/// the next step; from step 9, for example, it calls play(10), which passes the order check.
	/// </summary>
	public void doShowNextTutorial() {

		if (skipRemain > 0f) {
			log ("cannot be skipped right now... skipDelay: " + skipRemain);
		} else {
			if (speaking) {
				displayFullMessage();
				speaking = false;
			} else {
				play (_state + 1);
			}
		}
	}

	/// <summary>
	/// Resets tap handling and hides both characters and their dialogs before running the target
	/// step, so every step run through start begins from an empty stage. With aState -1 it resumes
	/// the saved tutorialState. A saved 38, for example, replays step 38 with bJustStarted true, so
	/// that checkpoint is not saved a second time.
	/// </summary>
	public void start(int aState = -1, float delayTime = DEFAULT_SKIP_REMAIN) {
		speaking = false;
		skipRemain = DEFAULT_SKIP_REMAIN;

		teacher.SetActive (false);
		GameObject teacherDlg = teacher.transform.Find ("SpeakDlg").gameObject;
		teacherDlg.SetActive (false);

		student.SetActive (false);
		GameObject studentDlg = student.transform.Find ("SpeakDlg").gameObject;
		studentDlg.SetActive (false);

		int targetState = (aState == -1) ? GameData.instance.tutorialState : aState;
		// Setting _state one below the target makes play's order check pass for any target,
		// including a jump into another group.
		_state = targetState - 1;
		// delayTime defaults to the same one second as the skip delay, so by default the step's
		// work starts about when taps begin to be accepted.
		play (targetState, true, delayTime);
	}
	
	/// <summary>
	/// Advances only to the step directly after _state unless bSkipChecking is set; a mismatch logs
	/// a warning and returns false without changing anything. The new number is stored before
	/// process runs, even when process is delayed by delayTime, so state reads in delayed callbacks
	/// and the next tap already see the new step. Returns true even when process has no case for
	/// the number.
	/// </summary>
	public bool play(int aState, bool bJustStarted = false, float delayTime = 0f, bool bSkipChecking = false) {
		if (_state != aState-1 && !bSkipChecking) {
			Utils.logWarning("wrong state! current state: " + state + ", target state: " + aState);
			return false;
		}
		
		_state 	= aState;
		if (delayTime > 0f) {
			Utils.delayProcess(delayTime, delegate {
				process(bJustStarted);
			});
		}
		else {
			process(bJustStarted);
		}
		return true;
	}

	public void show() {
		gameObject.SetActive (true);
	}
	
	public void hide() {
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Runs the work of the step held in _state. Most cases either speak a line, or hide the
	/// tutorial and mark the control the player should use with an indicator. Scene singletons are
	/// read once at the top, and several cases use a scene without a null check, so those steps
	/// must only be reached in that scene. Returns false only for numbers with no case.
	/// </summary>
	private bool process(bool bJustStarted = false) {
		
		bool bSatisfied	= true;
		string msgKey = null;
		
		GameScene gameScene			= GameScene.instance;
		MarketScene marketScene		= MarketScene.instance;
		MapScene mapScene			= MapScene.instance;
		AdventureScene adventureScene	= AdventureScene.instance;
		ArenaScene arenaScene		= ArenaScene.instance;
		
		// Shared downward offset for indicators placed under HUD buttons.
		float uiButtonOffsetY		= -130f;
		
		switch(_state) {
		// Opening step of the game. It lifts the scene mask, resumes play and slides the teacher
		// in; the first line is spoken when the slide completes.
		case 1:
			gameScene.hideMask();
			gameScene.resume(false);
			show();
			showTeacher("S_TUTORIAL_1");
			break;
		case 2:
			// The teacher's bubble is hidden before the student slides in, so only one bubble
			// shows at a time. The later dialogues use the same silent-then-speak order.
			silent(teacher);
			showStudent("S_TUTORIAL_2");
		break;
		case 3:
			silent(student);
			speak("S_TUTORIAL_3");
			
			break;
		case 4:
			silent(student);
			speak("S_TUTORIAL_4");
			
			// The HUD button is activated before the indicator is attached to it.
			gameScene.btnMaterial.SetActive(true);
			Vector2 offset = new Vector2(50, uiButtonOffsetY);
			GameObject mark = scene.showIndicatorAtTarget(gameScene.btnMaterial, offset, 1f, false, false);
			break;
		case 5:
			
			silent(student);
			
			hideStudent();
			hideTeacher();
			hide();
			
			break;
		case 6:
			speak("S_TUTORIAL_5");
			break;
		case 7:	
			speak("S_TUTORIAL_6");
			break;
		case 8:
			
			// Grants 30 of each of three materials and 5000 money. The three material animations
			// start 0, 0.1 and 0.2 seconds apart.
			int materialCount = 30;
			GameData.instance.increaseMaterial(ItemMaterial.Type.Wood_1, materialCount);
			GameData.instance.increaseMaterial(ItemMaterial.Type.Ore_1, materialCount);
			GameData.instance.increaseMaterial(ItemMaterial.Type.Herb_1, materialCount);
			scene.playFlyingMaterialAnimation(ItemMaterial.Type.Wood_1, 1);
			Utils.delayProcess(0.1f, delegate{
				scene.playFlyingMaterialAnimation(ItemMaterial.Type.Ore_1, 1);
			});
			Utils.delayProcess(0.2f, delegate{
				scene.playFlyingMaterialAnimation(ItemMaterial.Type.Herb_1, 1);
			});
			
			GameData.instance.playerData.increaseMoney(5000);
			scene.playFlyingGoldAnimation(1);
			
			Utils.delayProcess(1f, delegate{
				// The material list opens only if no later step has started during the one-second
				// delay; the player info is shown either way.
				if (state == 8) {
					gameScene.showMaterialListDlg(false, false);
				}
				gameScene.showPlayerInfo(true);
			});
			break;
		case 9:	
			
			gameScene.materialListDlg.enableGUI();
			gameScene.hideMaterialListDlg();
			speak("S_TUTORIAL_7");
			break;
		case 10:
			speak("S_TUTORIAL_8");
			break;
		case 11:	
			
			hide();
			gameScene.hideMaterialListDlg();
			Vector2 offset2 = new Vector2(0, -120);
			scene.showIndicatorAtTarget(gameScene.weaponMaker.gameObject, offset2, 1f, false, false);
			break;
		case 12:
			hide();
			
			scene.clearIndicators();
			scene.hideTargetedMask();
			
			// The line is spoken three seconds after the step begins, with the tutorial hidden in
			// between. speak calls show itself.
			Utils.delayProcess(3f, delegate {
				speak("S_TUTORIAL_9");
			});
			break;
		case 13:
			
			speak ("S_TUTORIAL_10");
			
			gameScene.btnEquipment.SetActive(true);
			Vector2 offset6 = new Vector2(50, uiButtonOffsetY);
			GameObject mark2 = scene.showIndicatorAtTarget(gameScene.btnEquipment, offset6, 1f, false, false);
			
			// Equipment list GUI stays disabled while the tutorial points at the button; step 17
			// enables it again.
			gameScene.eqListDlg.disableGUI();
			break;
		case 14:
			hide();
			break;
		case 15:
			
			msgKey = "S_TUTORIAL_11";
			// The line is built with the level-1 names of the weapon rack and the checkout counter
			// filled in.
			string rackName = Equipment.getNameByTypeAndLevel(Equipment.Type.WeaponRack, 1);
			string counterName = Equipment.getNameByTypeAndLevel(Equipment.Type.CheckoutCounter, 1);
			string msg = Utils.getString(msgKey, rackName, counterName);
			
			speak (msg);
			
			Vector2 offset4 = new Vector2(150, -340);
			GameObject block = gameScene.eqListDlg.getBlockAt(0);
			GameObject mark3 = scene.showIndicatorAtTarget(block, offset4, 1f, false, false);
			break;
		case 16:
			hide();
			break;
		case 17:
			gameScene.eqListDlg.hide(MyDialog.AnimationMode.Unknow, true);
			gameScene.eqListDlg.enableGUI();	
			
			speak ("S_TUTORIAL_12");
			
			gameScene.clearIndicators();
			gameScene.btnArrange.SetActive(true);
			Vector2 offset7 = new Vector2(50, uiButtonOffsetY);
			GameObject mark5 = scene.showIndicatorAtTarget(gameScene.btnArrange, offset7, 1f, false, false);
			break;
		case 18:
			hide();
			
			break;
		case 19:
			
			gameScene.clearIndicators();
			speak ("S_TUTORIAL_13");
			gameScene.btnArrange.SetActive(true);
			// The marker starts on the first stash equipment and slides linearly to the screen
			// centre over 2 seconds; -1 loops repeats this without end.
			EquipmentSprite equip = gameScene.getStashEquipment(0);
			Vector2 offset8 = new Vector2(50, -50);
			GameObject mark6 = scene.showIndicatorAtTarget(equip.gameObject, offset8, 1f, false, false);
			Vector2 buttonPos = Utils.getScreenSize()/2;
			mark6.transform.DOMove(buttonPos, 2f).SetEase(Ease.Linear).SetLoops(-1);
			break;
		case 20:	
			hide();
			break;
		case 21:
			
			speak ("S_TUTORIAL_14");
			
			gameScene.btnArrange.SetActive(true);
			Vector2 offset9 = new Vector2(50, uiButtonOffsetY);
			GameObject mark7 = scene.showIndicatorAtTarget(gameScene.btnArrange, offset9, 1f, false, false);
			break;
		case 22:
			hide();
			break;
		case 23:
			
			gameScene.clearIndicators();
			gameScene.hideTargetedMask();

			speak ("S_TUTORIAL_15");
			
			Vector2 offset3 = new Vector2(0, -120);
			scene.showIndicatorAtTarget(gameScene.weaponMaker.gameObject, offset3, 1f, false, false);
			break;
		case 24:
			hide();
			break;
		case 25:
			
			gameScene.clearIndicators();
			speak("S_TUTORIAL_16");
			// Points at the maker block at index 1, with the marker shifted right by half the
			// block's width. The maker and info dialogs stay disabled until step 29 enables them.
			GameObject makerBlock = gameScene.itemMakerDlg.getItemBlockAt (1);
			Vector2 makerBlockSize = makerBlock.GetSize();
			Vector2 markerOffset = new Vector2 (makerBlockSize.x / 2, -160);
			scene.showIndicatorAtTarget (makerBlock, markerOffset, 1f, false, false);
			gameScene.itemMakerDlg.disableGUI();
			gameScene.itemInfoDlg.disableGUI();
			break;
		case 26:
			hide();
			break;
		case 27:
			
			speak("S_TUTORIAL_17");
			scene.clearIndicators();
			Vector2 bluePrintOffset		= new Vector2(0, -110);
			gameScene.showIndicatorAtTarget(gameScene.itemPrototypeDlg.btnBuild, bluePrintOffset, 1f, false, false);
			break;
		case 28:
			hide();
			break;
		case 29:	
			
			gameScene.itemMakerDlg.enableGUI();
			gameScene.itemInfoDlg.enableGUI();
			
			speak("S_TUTORIAL_18");
			
			break;
		case 30:	
			
			speak("S_TUTORIAL_19");
			break;
		case 31:	
			
			speak("S_TUTORIAL_20");
			
			gameScene.btnPause.SetActive(true);

			scene.clearIndicators();
			Vector2 mark8Offset = new Vector2(50, uiButtonOffsetY);
			gameScene.showIndicatorAtTarget(gameScene.btnPause, mark8Offset, 1f, false, false);
			break;
		case 32:
			hide();
			
			break;
		case 33:
			speak("S_TUTORIAL_21");
			scene.clearIndicators();
			Vector2 mark9Offset = new Vector2(0, -110);
			// A random rack of any kind is chosen. When none is returned, the step only speaks.
			RackSprite rack = gameScene.getARandomRack(Item.Kind.Unknown);
			if (rack != null) {
				gameScene.showIndicatorAtTarget(rack.gameObject, mark9Offset, 1f, false, false);
				gameScene.showTargetedMask((Vector2)rack.gameObject.transform.position, 2f);
			}
			break;
		case 34:
			hide();
			break;
		case 35:
			speak("S_TUTORIAL_22");
			
			gameScene.hideTargetedMask();
			gameScene.itemListDlg.enableGUI();
			gameScene.itemInfoDlg.enableGUI();
			scene.clearIndicators();
			// Same centring as step 25, applied to the first item block; it is skipped when the
			// list returns no block.
			GameObject block2 = gameScene.itemListDlg.getItemBlockAt(0);
			if (block2 != null) {
				Vector2 itemBlockSize = block2.GetSize();
				Vector2 mark10Offset = new Vector2(itemBlockSize.x / 2, -250);
				scene.showIndicatorAtTarget(block2, mark10Offset, 1f, false, false);
			}
			break;
		case 36:
			hide();
			break;
		case 37:
			speak("S_TUTORIAL_23");
			break;
		case 38:
			
			// Checkpoint. Restores all four HUD buttons for the resumed game, then saves step 38
			// unless this is the replay run by start.
			if (gameScene != null) {
				gameScene.hideMask();
				gameScene.resume(false);
			
				speak ("S_TUTORIAL_24");
				
				gameScene.btnPause.SetActive(true);
				gameScene.btnMaterial.SetActive(true);
				gameScene.btnEquipment.SetActive(true);
				gameScene.btnArrange.SetActive(true);
			}
			if (!bJustStarted) {
				save(_state);
			}
			break;
		case 39:	
			
			speak("S_TUTORIAL_25");
			
			gameScene.btnMarketArea.SetActive(true);
			Vector2 mark11Offset = new Vector2(20, 90);
			GameObject mark11 = gameScene.showIndicatorAtTarget(gameScene.btnMarketArea, mark11Offset, 1f, false, false);
			// Mirrors the marker vertically, because it sits above the button (offset y +90)
			// rather than below it.
			mark11.transform.localScale = new Vector2(1, -1);
			break;
		case 40:	
			
			hide();
			break;
		case (int)State.ShopIntro:
			if (marketScene != null) {
				speak ("S_TUTORIAL_50");
				
				Vector2 mark50Offset = new Vector2(0, -150);
				marketScene.showIndicatorAtTarget(marketScene.tavern, mark50Offset, 1f, false, false, true);
			} 
			break;
		case 51:	
			
			hide();
			
			break;
		case (int)State.PubToolsIntro:	
			
			if (marketScene != null) {
				marketScene.clearIndicators();
				speak("S_TUTORIAL_51");
			}
			
			break;
		case 53:	
			
			if (marketScene != null) {
				speak("S_TUTORIAL_52");
				
				// Grants 30 gems with a flying animation; the player info appears after one
				// second.
				GameData.instance.increaseGem(30);
				scene.playFlyingGemAnimation(1);
				Utils.delayProcess(1f, delegate{
					marketScene.showPlayerInfo(true);
				});
			}
			
			break;
		case 54:	
			
			hide();
			break;
		case (int)State.PubToolsDone:
			if (marketScene != null) {
				speak("S_TUTORIAL_53");
				
				marketScene.btnBack.SetActive(true);
				Vector2 mark3Offset = new Vector2(-20, 90);
				// Same mirrored marker as step 39, placed above the back button.
				GameObject backMark = marketScene.showIndicatorAtTarget(marketScene.btnBack, mark3Offset, 1f, false, false);
				backMark.transform.localScale = new Vector2(1f, -1f);
			}
			break;
		case (int)State.GoBack:
			
			// Step 56 is reached in the market scene as a checkpoint. If it is resumed in the game
			// scene instead, it advances at once to 57 (the tap-skip delay does not apply).
			if (marketScene != null) {
				hide();
				if (!bJustStarted) {
					save(_state);
				}
			}
			else if (gameScene != null) {
				play(57);
			}
			break;
		case 57:
			// Resumes the game scene with all HUD buttons shown and generates a monster before the
			// next line.
			if (gameScene != null) {
				gameScene.hideMask();
				gameScene.resume(false);
				gameScene.btnMaterial.SetActive(true);
				gameScene.btnEquipment.SetActive(true);
				gameScene.btnArrange.SetActive(true);
				gameScene.btnMarketArea.SetActive(true);
				gameScene.generateMonster(null);
				speak("S_TUTORIAL_54");
			}
			break;
		case 58:	
			speak("S_TUTORIAL_55");
			break;
		case 59:	
			speak("S_TUTORIAL_56");
			
			gameScene.btnCustomer.SetActive(true);
			Vector2 uiButtonOffsetY2 = new Vector2(50, uiButtonOffsetY);
			gameScene.showIndicatorAtTarget(gameScene.btnCustomer, uiButtonOffsetY2, 1f, false, false);
			break;
		case 60:
			hide();
			break;
		case 61:
		case 62:
		case 63:
		case 64:
		case 65:
		case 66:
			
			// Steps 61 to 66 share one key pattern offset by 4: step 61 speaks S_TUTORIAL_57 and
			// step 66 speaks S_TUTORIAL_62.
			msgKey = "S_TUTORIAL_" + (state - 4);
			speak(msgKey);
			break;
		case 67:
			// End of the basic flow. The step is saved as a checkpoint, both characters slide out,
			// and the tutorial is hidden once the slides have run.
			gameScene.finishBasicTutorial();
			if (!bJustStarted) {
				save(_state);
			}
			
			gameScene.clearIndicators();
			gameScene.hideTargetedMask();
			hideTeacher(false);
			hideStudent(false);
			Utils.delayProcess(Tutorial.ANIM_DURATION, delegate {
				hide();
			});
			break;

		// ADVENTURE TUTORIAL
		case 100:
			// Stops the player's current item building before the adventure lines begin.
			if (gameScene != null) {
				Player player = gameScene.getPlayer();
				player.stopBuildingItem();
			}
			show();
			showTeacher("S_TUTORIAL_100");
			break;
		case 101:
			speak ("S_TUTORIAL_101");
			break;
		
		case 102:
			speak ("S_TUTORIAL_102");
			
			gameScene.btnMapArea.SetActive(true);
			Vector2 mark12Offset = new Vector2(-20, 90);
			GameObject mark12 = gameScene.showIndicatorAtTarget(gameScene.btnMapArea, mark12Offset, 1f, false, false);
			mark12.transform.localScale = new Vector2(1, -1);
			break;
		case 103:
			hide();
			// Checkpoint for the map step. A replay through start only hides the tutorial, because
			// the save is skipped.
			if (!bJustStarted) {
				save(_state);
			}
			break;
		case 104:
			
			if (mapScene != null) {
				speak ("S_TUTORIAL_103");
				// Marks the first land sprite returned for index 1, so the list must hold at least
				// one sprite.
				List<LandSprite> landList	= mapScene.getLandSpritesByIndex(1);
				LandSprite firstLand		= landList[0];
				Vector2 mark13Offset		= new Vector2(20, -120);
				GameObject mark13			= mapScene.showIndicatorAtTarget(firstLand.gameObject, mark13Offset, 1f, false, false);
			}
			break;
		case 105:
			hide();
			break;
		case 106:	
			speak("S_TUTORIAL_104");
			scene.clearIndicators();
			Vector2 mark14Offset = new Vector2(50, -90);
			mapScene.showIndicatorAtTarget(mapScene.landInfoDlg.btnPick, mark14Offset, 1f, false, false);
			// Land info GUI stays disabled while companions are picked; step 114 enables it again.
			mapScene.landInfoDlg.disableGUI();	
			break;
		case 107:	
			hide();
			break;
		case 108:	
			scene.clearIndicators();
			speak("S_TUTORIAL_105");
			break;
		case 109:	
			speak("S_TUTORIAL_106");
			break;
		case 110:	
			speak("S_TUTORIAL_107");
			scene.clearIndicators();
			Vector2 mark15Offset			= new Vector2(70, -200);
			GameObject companionMarkTarget	= mapScene.companionListDlg.getBlockAt(0);
			// Marks the first companion block and locks the list GUI; when there is no block, only
			// a warning is logged and the GUI stays enabled.
			if (companionMarkTarget != null) {
				mapScene.showIndicatorAtTarget(companionMarkTarget, mark15Offset, 1f, false, false);
				mapScene.companionListDlg.disableGUI();
			}
			else {
				logWarning("should not happen this!");
			}	
			break;
		case 111:
			hide();
			break;
		case 112:
			speak("S_TUTORIAL_108");
			scene.clearIndicators();
			Vector2 mark16Offset = new Vector2(-10, 90);
			GameObject mark16 = mapScene.showIndicatorAtTarget(mapScene.companionListDlg.btnOkay, mark16Offset, 1f, false, false);
			mark16.transform.localScale = new Vector2(1f, -1f);
			break;
		case 113:	
			hide();
			break;
		case 114:	
			speak("S_TUTORIAL_109");
			scene.clearIndicators();
			Vector2 mark17Offset = new Vector2(200, -110);
			mapScene.showIndicatorAtTarget(mapScene.landInfoDlg.btnAdventure, mark17Offset, 1f, false, false);
			mapScene.landInfoDlg.enableGUI();
			break;
		case 115:	
			hide();
			// Saving 115 makes isFinishedAdvance true for later sessions.
			if (!bJustStarted) {
				save (_state);
			}
			break;
		// ADVENTURE START
		case 150:
			if (adventureScene != null) {
				scene.pause();
				speak ("S_TUTORIAL_" + _state);
			}
			break;
		case 151:
		case 152:
		case 153:
		case 154:
		case 155:
			speak ("S_TUTORIAL_" + _state);
			break;
		case 156:
			speak ("S_TUTORIAL_156");
			scene.clearIndicators();
			// The marker is placed on a random monster, then tweened 300 right and 50 up from
			// there in a 2-second linear loop. Without a monster, only the line is spoken.
			MonsterSprite randMonster = adventureScene.getRandomMonster();
			if (randMonster != null) {
				Vector2 monsterPos = new Vector2(0, -50);
				GameObject mark18 = adventureScene.showIndicatorAtTarget(randMonster.gameObject, monsterPos, 1f, false, false, true);
				
				Vector2 screenSize = Utils.getScreenSize();
				Vector3 afterMonsterPos = mark18.transform.position;
				afterMonsterPos.x += 300;
				afterMonsterPos.y += 50;
				
				mark18.transform.DOMove(afterMonsterPos, 2f).SetEase(Ease.Linear).SetLoops(-1);
			}
			break;
		case 157:	
			hide();
			scene.clearIndicators();
			scene.resume(false);
			break;
		
		case 158:	
			// Pauses again after the resume in step 157, then shows and points at the command
			// button.
			scene.pause();
			
			speak ("S_TUTORIAL_157");
			
			adventureScene.btnCommand.gameObject.SetActive(true);
			scene.clearIndicators();
			Vector2 uiButtonOffsetY3 = new Vector2(0, uiButtonOffsetY);
			adventureScene.showIndicatorAtTarget(adventureScene.btnCommand.gameObject, uiButtonOffsetY3, 1f, false, false);
			break;
		
		case 159:
			hide();
			break;
		
		case 160:	
			speak("S_TUTORIAL_158");
			break;
		case 161:	
			speak("S_TUTORIAL_159");
			break;
		case 162:	
			speak("S_TUTORIAL_160");
			break;
		case 163:
			// Saves FINISH_STATE and hides everything through finish before telling the adventure
			// scene that the tutorial ended.
			finish ();
			adventureScene.didFinishTutorial();
			break;

        //==========================
        // operation tutorial
        //==========================
        case OP_BRIBE_TUTORIAL_STATE:
            // Each operation group opens with showOperationTutorial (pause, show, teacher slides
            // in). One or two steps later it hides the teacher and points at the matching
            // adventure button.
            showOperationTutorial("S_TUTORIAL_OP_BRIBE_1");
			break;
		case OP_BRIBE_TUTORIAL_STATE+1:
            speak("S_TUTORIAL_OP_BRIBE_2");
            break;
        case OP_BRIBE_TUTORIAL_STATE+2:
            showIndicatorAtButton(adventureScene.btnBribe.gameObject);
			break;
		//--------------------------
		case OP_FLEE_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_FLEE");
			break;
		case OP_FLEE_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnFlee.gameObject);
            break;
        //--------------------------
		case OP_THROW_STONE_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_THROW_STONE");
			break;
		case OP_THROW_STONE_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnThrowStone.gameObject);
            break;
        //--------------------------
		case OP_TRAP_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_TRAP");
			break;
		case OP_TRAP_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnTrap.gameObject);
            break;
        //--------------------------
		case OP_TOTEM_HEALING_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_TOTEM_HEALING");
			break;
		case OP_TOTEM_HEALING_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnTotemHealing.gameObject);
            break;
        //--------------------------
		case OP_TOTEM_RESTORE_MP_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_TOTEM_RESTORE_MP");
			break;
		case OP_TOTEM_RESTORE_MP_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnTotemRestoreMp.gameObject);
            break;
        //--------------------------
		case OP_TOTEM_POWER_UP_TUTORIAL_STATE:
			showOperationTutorial("S_TUTORIAL_OP_TOTEM_POWER_UP");
			break;
		case OP_TOTEM_POWER_UP_TUTORIAL_STATE+1:
            showIndicatorAtButton(adventureScene.btnTotemPowerUp.gameObject);
            break;
        //--------------------------
		case OP_BUILD_TUTORIAL_STATE:
            showOperationTutorial("S_TUTORIAL_OP_BUILD_1");
			break;
		case OP_BUILD_TUTORIAL_STATE+1:
            // Resumes play before pointing at the pause button with its own offset (20, -110)
            // instead of the default (40, -130).
            scene.resume(false);
            showIndicatorAtButton(adventureScene.btnPause, 20f, -110f);
			break;
		case OP_BUILD_TUTORIAL_STATE+2:
            scene.clearIndicators();
            speak("S_TUTORIAL_OP_BUILD_2");
			break;
		case OP_BUILD_TUTORIAL_STATE+3:
            showIndicatorAtButton(adventureScene.btnTower.gameObject);
			break;
		case OP_BUILD_TUTORIAL_STATE+4:
            scene.clearIndicators();
            speak("S_TUTORIAL_OP_BUILD_3");
			break;
		case OP_BUILD_TUTORIAL_STATE+5:
            // The build group ends by hiding the tutorial and resetting the step to FINISH_STATE
            // in memory only.
            hide();
            resetStateAsFinish();
			break;

		case OP_TUTORIAL_STATE_END:
            scene.clearIndicators();
            scene.resume(false);
            resetStateAsFinish();
            break;

		//==========================
		// thief tutorial
		//==========================
		case THIEF_TUTORIAL_STATE:
			// Thief group: the game pauses and the teacher slides in for three lines, then step +3
			// marks the thief and step +4 resumes.
			scene.pause();
			show();
			showTeacher("S_TUTORIAL_THIEF_1");
			break;
        case THIEF_TUTORIAL_STATE+1:
            speak("S_TUTORIAL_THIEF_2");
			break;
		case THIEF_TUTORIAL_STATE+2:
			speak ("S_TUTORIAL_THIEF_3");
			break;
		case THIEF_TUTORIAL_STATE+3:
			hideStudent();
			hideTeacher();
			hide();
			if (gameScene != null) {
				MonsterSprite thief = gameScene.getThiefMonster();
				if (thief != null) {
					// Indicator position: the thief's body position is raised 0.2 world units,
					// converted to screen space, then moved 100 pixels down. The targeted mask
					// uses the raised world position.
					Vector2 thiefPos = thief.getBodyPos() + new Vector2(0, 0.2f);
					Vector3 screenPos = new Vector3(0, -100, 0);
					Vector3 targetPos = Camera.main.WorldToScreenPoint(thiefPos) + screenPos;
					gameScene.showIndicator(targetPos, 1f);
					gameScene.setIndicatedTarget(thief.gameObject);
					gameScene.showTargetedMask(thiefPos, 2f);
				}
				else {
					logWarning("cannot get the thief monster!");
				}
			}
			break;
		case THIEF_TUTORIAL_STATE+4:
			scene.clearIndicators();
			scene.hideTargetedMask();
			scene.resume(false);
			resetStateAsFinish();
			break;

		//==========================
		// richman tutorial
		//==========================
		case RICHMAN_TUTORIAL_STATE:
			scene.pause();
			show();
			showTeacher("S_TUTORIAL_RICHMAN_1");
			break;
		case RICHMAN_TUTORIAL_STATE+1:
			hideStudent();
			hideTeacher();
			hide();
			if (gameScene != null) {
				// The target comes from TempData.focusedMonster, which is cleared once read, so a
				// second run of this step without a new focus logs a warning.
				MonsterSprite richman = TempData.instance.focusedMonster;
				if (richman != null) {
					TempData.instance.focusedMonster = null;
					Vector2 richmanPos = richman.getBodyPos() + new Vector2(0, 0.2f);
					Vector3 screenPos = new Vector3(0, -100, 0);
					Vector3 targetPos = Camera.main.WorldToScreenPoint(richmanPos) + screenPos;
					gameScene.showIndicator(targetPos, 1f);
					gameScene.setIndicatedTarget(richman.gameObject);
					gameScene.showTargetedMask(richmanPos, 2f);
				}
				else {
					logWarning("cannot get the richman monster!");
				}
			}
			break;
			
		case RICHMAN_TUTORIAL_STATE+2:
			scene.clearIndicators();
			scene.hideTargetedMask();
			scene.resume(false);
			resetStateAsFinish();
			break;

		//=========================
		// close shop tutorial
		//=========================
		case CLOSE_SHOP_TUTORIAL_STATE:
			// Close shop group: six dialogue lines, then step +6 points at the switcher and step
			// +7 resumes the scene.
			scene.pause();
			scene.updatePauseButton(false);
			show();
			showTeacher("S_TUTORIAL_CLOSE_SHOP_1");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+1:
			silent(teacher);
			showStudent("S_TUTORIAL_CLOSE_SHOP_2");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+2:
			silent(student);
			speak("S_TUTORIAL_CLOSE_SHOP_3");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+3:
			speak("S_TUTORIAL_CLOSE_SHOP_4");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+4:
			speak("S_TUTORIAL_CLOSE_SHOP_5");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+5:
			speak("S_TUTORIAL_CLOSE_SHOP_6");
			break;
		case CLOSE_SHOP_TUTORIAL_STATE+6:
			hideStudent();
			hideTeacher();
			hide();
			if (gameScene != null) {
				Vector2 switcherOffset = new Vector2(20, uiButtonOffsetY);
				GameObject indicator = scene.showIndicatorAtTarget(gameScene.switcher, switcherOffset, 1f, false, false);
			}
			break;

		case CLOSE_SHOP_TUTORIAL_STATE+7:
			scene.clearIndicators();
			scene.hideTargetedMask();
			scene.resume(false);
			resetStateAsFinish();
			break;

		/*--------------------------------
		  ADD NEW EQUIPMENT TUTORIAL
		  --------------------------------*/

		//=========================
		// decomposer tutorial
		//=========================
		case DECOMPOSER_TUTORIAL_STATE:
			scene.pause();
			scene.updatePauseButton(false);
			show();
			// The first two lines are formatted with the level-1 decomposer name.
			string name = Equipment.getNameByTypeAndLevel(Equipment.Type.Decomposer, 1);
			string msgKey1 = Utils.getString("S_TUTORIAL_DECOMPOSER_1", name);
			showTeacher(msgKey1);
			break;
		case DECOMPOSER_TUTORIAL_STATE+1:
			string name2 = Equipment.getNameByTypeAndLevel(Equipment.Type.Decomposer, 1);
			string msgKey2 = Utils.getString("S_TUTORIAL_DECOMPOSER_2", name2);
			speak (msgKey2);
			break;
		case DECOMPOSER_TUTORIAL_STATE+2:
			speak ("S_TUTORIAL_DECOMPOSER_3");
			break;
		case DECOMPOSER_TUTORIAL_STATE+3:
			// Step +3 slides the characters out, resumes the game, re-enables the pause button and
			// points at it; step +4 then points at the placed decomposer, or logs a warning when
			// none is found.
			hideAllUIs();
			scene.resume(false);
			scene.updatePauseButton(true);
			gameScene.btnPause.SetActive(true);
			scene.clearIndicators();
			Vector2 mark8Offset2 = new Vector2(50, uiButtonOffsetY);
			gameScene.showIndicatorAtTarget(gameScene.btnPause, mark8Offset2, 1f, false, false);
			break;
		case DECOMPOSER_TUTORIAL_STATE+4:
			scene.clearIndicators();
			if (gameScene != null) {
				EquipmentSprite equip3 = gameScene.getTargetEquipmentSprite(Equipment.Type.Decomposer);
				if (equip3 != null) {
					Vector3 offset1 = new Vector3(0, -120, 0);
					gameScene.showIndicatorAtTarget(equip3.gameObject, offset1, 1f, false, false);
				}
				else {
					logWarning("cannot get the equipment!");
				}
			}
			break;
		case DECOMPOSER_TUTORIAL_STATE+5:
			scene.clearIndicators();
			scene.hideTargetedMask();
			resetStateAsFinish();
			break;

		//=========================
		// repairer tutorial
		//=========================
		case REPAIRER_TUTORIAL_STATE:
			scene.pause();
			scene.updatePauseButton(false);
			show();
			string name3 = Equipment.getNameByTypeAndLevel(Equipment.Type.Repairer, 1);
			string msgKey3 = Utils.getString("S_TUTORIAL_REPAIRER_1", name3);
			showTeacher(msgKey3);
			break;
		case REPAIRER_TUTORIAL_STATE+1:
			string name4 = Equipment.getNameByTypeAndLevel(Equipment.Type.Repairer, 1);
			string msgKey4 = Utils.getString("S_TUTORIAL_REPAIRER_2", name4);
			speak (msgKey4);
			break;
		case REPAIRER_TUTORIAL_STATE+2:
			speak ("S_TUTORIAL_REPAIRER_3");
			break;
		case REPAIRER_TUTORIAL_STATE+3:
			speak ("S_TUTORIAL_REPAIRER_4");
			break;
		case REPAIRER_TUTORIAL_STATE+4:
			hideAllUIs();
			scene.resume(false);
			resetStateAsFinish();
			break;

		//=========================
		// enchanter tutorial
		//=========================
		case ENCHANTER_TUTORIAL_STATE:
			scene.pause();
			scene.updatePauseButton(false);
			show();
			string name5 = Equipment.getNameByTypeAndLevel(Equipment.Type.Enchanter, 1);
			string msgKey5 = Utils.getString("S_TUTORIAL_ENCHANTER_1", name5);
			showTeacher(msgKey5);
			break;
		case ENCHANTER_TUTORIAL_STATE+1:
			silent(teacher);
			showStudent("S_TUTORIAL_ENCHANTER_2");
			break;
		case ENCHANTER_TUTORIAL_STATE+2:
			silent(student);
			string name6 = Equipment.getNameByTypeAndLevel(Equipment.Type.Enchanter, 1);
			string msgKey6 = Utils.getString("S_TUTORIAL_ENCHANTER_3", name6);
			speak (msgKey6);
			break;
		case ENCHANTER_TUTORIAL_STATE+3:
			speak ("S_TUTORIAL_ENCHANTER_4");
			break;
		case ENCHANTER_TUTORIAL_STATE+4:
			speak ("S_TUTORIAL_ENCHANTER_5");
			break;
		case ENCHANTER_TUTORIAL_STATE+5:
			speak ("S_TUTORIAL_ENCHANTER_6");
			break;
		case ENCHANTER_TUTORIAL_STATE+6:
			silent(teacher);
			// The student speaks the closing line into its own bubble after the teacher's bubble
			// is hidden.
			speak ("S_TUTORIAL_ENCHANTER_7", student);
			break;
		case ENCHANTER_TUTORIAL_STATE+7:
			hideAllUIs();
			scene.resume(false);
			resetStateAsFinish();
			break;

		//=========================
		// transformer tutorial
		//=========================
		case TRANSFORMER_TUTORIAL_STATE:
			scene.pause();
			scene.updatePauseButton(false);
			show();
			string name7 = Equipment.getNameByTypeAndLevel(Equipment.Type.Transformer, 1);
			string msgKey7 = Utils.getString("S_TUTORIAL_TRANSFORMER_1", name7);
			showTeacher(msgKey7);
			break;
		case TRANSFORMER_TUTORIAL_STATE+1:
			silent(teacher);
			showStudent("S_TUTORIAL_TRANSFORMER_2");
			break;
		case TRANSFORMER_TUTORIAL_STATE+2:
			silent(student);
			string name8 = Equipment.getNameByTypeAndLevel(Equipment.Type.Transformer, 1);
			string msgKey8 = Utils.getString("S_TUTORIAL_TRANSFORMER_3", name8);
			speak (msgKey8);
			break;
		case TRANSFORMER_TUTORIAL_STATE+3:
			// Hides the tutorial root at once while the characters keep their own active flags, so
			// the line at step +5 appears through speak without sliding them in again.
			hide();
			scene.resume(false);
			scene.updatePauseButton(true);
			gameScene.btnPause.SetActive(true);
			scene.clearIndicators();
			Vector2 mark4Offset = new Vector2(50, uiButtonOffsetY);
			gameScene.showIndicatorAtTarget(gameScene.btnPause, mark4Offset, 1f, false, false);
			break;
		case TRANSFORMER_TUTORIAL_STATE+4:
			scene.clearIndicators();
			if (gameScene != null) {
				EquipmentSprite transformer = gameScene.getTargetEquipmentSprite(Equipment.Type.Transformer);
				if (transformer != null) {
					Vector3 transformerOffset = new Vector3(0, -120, 0);
					gameScene.showIndicatorAtTarget(transformer.gameObject, transformerOffset, 1f, false, false);
				}
				else {
					logWarning("cannot get the equipment!");
				}
			}
			break;
		case TRANSFORMER_TUTORIAL_STATE+5:
			scene.clearIndicators();
			scene.hideTargetedMask();
			speak ("S_TUTORIAL_TRANSFORMER_4");
			break;
		case TRANSFORMER_TUTORIAL_STATE+6:
			speak ("S_TUTORIAL_TRANSFORMER_5");
			break;
		case TRANSFORMER_TUTORIAL_STATE+7:
			speak ("S_TUTORIAL_TRANSFORMER_6");
			break;
		case TRANSFORMER_TUTORIAL_STATE+8:
			silent(teacher);
			speak ("S_TUTORIAL_TRANSFORMER_7", student);
			break;
		case TRANSFORMER_TUTORIAL_STATE+9:
			hideAllUIs();
			resetStateAsFinish();
			break;

		//=========================
		// operating table tutorial
		//=========================
		case OPERATING_TABLE_TUTORIAL_STATE:
			scene.pause();
			scene.updatePauseButton(false);
			show();
			string name9 = Equipment.getNameByTypeAndLevel(Equipment.Type.OperatingTable, 1);
			string msgKey9 = Utils.getString("S_TUTORIAL_OPERATING_TABLE_1", name9);
			showTeacher(msgKey9);
			break;
		case OPERATING_TABLE_TUTORIAL_STATE+1:
			speak ("S_TUTORIAL_OPERATING_TABLE_2");
			break;
		case OPERATING_TABLE_TUTORIAL_STATE+2:
			hideAllUIs();
			scene.resume(false);
			scene.updatePauseButton(true);
			resetStateAsFinish();
			break;

		
		/*--------------------------------
		  ARENA TUTORIAL
		  --------------------------------*/

		//=========================
		// start
		//=========================
		case ARENA_TUTORIAL_STATE:
			show();
			showTeacher("S_TUTORIAL_ARENA_1");
			break;
		case ARENA_TUTORIAL_STATE+1:
			silent(teacher);
			showStudent("S_TUTORIAL_ARENA_2");
			break;
		case ARENA_TUTORIAL_STATE+2:
			silent(student);
			speak("S_TUTORIAL_ARENA_3");
			break;
		case ARENA_TUTORIAL_STATE+3:
			silent(teacher);
			speak ("S_TUTORIAL_ARENA_4", student);
			break;
		case ARENA_TUTORIAL_STATE+4:
			silent(student);
			speak("S_TUTORIAL_ARENA_5");
			break;
		
		case ARENA_TUTORIAL_STATE+5:
		case ARENA_TUTORIAL_STATE+6:
		case ARENA_TUTORIAL_STATE+7:
		case ARENA_TUTORIAL_STATE+8:
		case ARENA_TUTORIAL_STATE+9:
		case ARENA_TUTORIAL_STATE+10:
		case ARENA_TUTORIAL_STATE+11:
		case ARENA_TUTORIAL_STATE+12:
		case ARENA_TUTORIAL_STATE+13:
			// Steps +5 to +13 map to keys ARENA_6 to ARENA_14 (offset plus one), which matches the
			// explicit keys used around them.
			msgKey = "S_TUTORIAL_ARENA_" + (_state - Tutorial.ARENA_TUTORIAL_STATE + 1);
			speak (msgKey);
			break;
		
		case ARENA_TUTORIAL_STATE+14:
			silent(teacher);
			speak("S_TUTORIAL_ARENA_15", student);
			break;
		
		case ARENA_TUTORIAL_STATE+15:
			silent(student);
			speak("S_TUTORIAL_ARENA_16");
			break;
		
		
		case ARENA_TUTORIAL_STATE+16:
			// Arena end: slides both characters out, hides after the slide, resets the step in
			// memory and notifies the arena scene.
			arenaScene.clearIndicators();
			arenaScene.hideTargetedMask();
			hideTeacher(false);
			hideStudent(false);
			Utils.delayProcess(Tutorial.ANIM_DURATION, delegate {
				hide();
			});
			resetStateAsFinish();
			arenaScene.didFinishTutorial();
			break;
		
		default:
			bSatisfied	= false;
			break;
		}
		return bSatisfied;
	}

	/// <summary>
	/// Persists a checkpoint: writes tutorialState, saves GameData and shows the saving mask on the
	/// current scene. When GameData is missing, it logs a warning and does nothing else.
	/// </summary>
	public static void save(int aState) {
		if (GameData.instance != null) {
			GameData.instance.tutorialState = aState;
			GameData.save(null);
			Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
		}
		else {
			Utils.logWarning ("there is no game data!");
		}
	}

	/// <summary>
	/// Shared opening of every operation group: pauses the scene, shows the tutorial and slides the
	/// teacher in with the given key.
	/// </summary>
	private void showOperationTutorial(string msgkey) {
		scene.pause();
		show();
		showTeacher(msgkey);
	}

	/// <summary>
	/// Hides the teacher at once, hides the tutorial root and clears earlier markers, then places
	/// one marker on the given adventure button. The defaults put it 40 right of and 130 below the
	/// button.
	/// </summary>
	private void showIndicatorAtButton(GameObject btn, float offsetX = 40.0f, float offsetY = -130.0f)
    {
        hideTeacher();
		hide();
		scene.clearIndicators();
		Vector2 mark9Offset = new Vector2(offsetX, offsetY);
		AdventureScene.instance.showIndicatorAtTarget(btn.gameObject, mark9Offset, 1f, false, false);
	}

	/// <summary>
	/// These queries read the saved tutorialState, not _state, and return false without GameData.
	/// 56 is the market checkpoint, 67 the end of the basic flow, and 100 and 115 bound the
	/// adventure flow; FINISH_STATE (900) passes every &gt;= test.
	/// </summary>
	public static bool isFinishedPreBasic() {
		return (GameData.instance != null && GameData.instance.tutorialState >= (int)State.GoBack);
	}

	public static bool isFinishedBasic() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 67);
	}

	public static bool isStartedAdvance() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 100);
	}

	public static bool isFinishedAdvance() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 115);
	}

	public static bool isFinishedAll() {
		return (GameData.instance != null && GameData.instance.tutorialState == Tutorial.FINISH_STATE);
	}
	
	/// <summary>
	/// These checks test the live _state against a window above each group constant: +10 for the
	/// thief, richman, operation and close shop groups, +4 for the decomposer, enchanter, repairer
	/// and transformer groups, and +16 for arena.
	/// </summary>
	public bool isThiefTutorial() {
		return (_state >= Tutorial.THIEF_TUTORIAL_STATE && _state <= Tutorial.THIEF_TUTORIAL_STATE+10);
	}

	public bool isRichmanTutorial() {
		return (_state >= Tutorial.RICHMAN_TUTORIAL_STATE && _state <= Tutorial.RICHMAN_TUTORIAL_STATE+10);
	}

	public bool isBribeTutorial() {
		return (_state >= Tutorial.OP_BRIBE_TUTORIAL_STATE && _state <= Tutorial.OP_BRIBE_TUTORIAL_STATE+10);
	}

	public bool isFleeTutorial() {
		return (_state >= Tutorial.OP_FLEE_TUTORIAL_STATE && _state <= Tutorial.OP_FLEE_TUTORIAL_STATE+10);
	}

	public bool isThrowStoneTutorial() {
		return (_state >= Tutorial.OP_THROW_STONE_TUTORIAL_STATE && _state <= Tutorial.OP_THROW_STONE_TUTORIAL_STATE+10);
	}

	public bool isTrapTutorial() {
		return (_state >= Tutorial.OP_TRAP_TUTORIAL_STATE && _state <= Tutorial.OP_TRAP_TUTORIAL_STATE+10);
	}

	public bool isTotemHealingTutorial() {
		return (_state >= Tutorial.OP_TOTEM_HEALING_TUTORIAL_STATE && _state <= Tutorial.OP_TOTEM_HEALING_TUTORIAL_STATE+10);
	}

	public bool isTotemRestoreMpTutorial() {
		return (_state >= Tutorial.OP_TOTEM_RESTORE_MP_TUTORIAL_STATE && _state <= Tutorial.OP_TOTEM_RESTORE_MP_TUTORIAL_STATE+10);
	}

	public bool isTotemPowerUpTutorial() {
		return (_state >= Tutorial.OP_TOTEM_POWER_UP_TUTORIAL_STATE && _state <= Tutorial.OP_TOTEM_POWER_UP_TUTORIAL_STATE+10);
	}
	
	public bool isBuildTutorial() {
		return (_state >= Tutorial.OP_BUILD_TUTORIAL_STATE && _state <= Tutorial.OP_BUILD_TUTORIAL_STATE+10);
	}

	public bool isDecomposerTutorial() {
		return (_state >= Tutorial.DECOMPOSER_TUTORIAL_STATE && _state <= Tutorial.DECOMPOSER_TUTORIAL_STATE+4);
	}

	public bool isEnchanterTutorial() {
		return (_state >= Tutorial.ENCHANTER_TUTORIAL_STATE && _state <= Tutorial.ENCHANTER_TUTORIAL_STATE+4);
	}

	public bool isRepairerTutorial() {
		return (_state >= Tutorial.REPAIRER_TUTORIAL_STATE && _state <= Tutorial.REPAIRER_TUTORIAL_STATE+4);
	}

	public bool isTransformerTutorial() {
		return (_state >= Tutorial.TRANSFORMER_TUTORIAL_STATE && _state <= Tutorial.TRANSFORMER_TUTORIAL_STATE+4);
	}
	
	public bool isCloseShopTutorial() {
		return (_state >= Tutorial.CLOSE_SHOP_TUTORIAL_STATE && _state <= Tutorial.CLOSE_SHOP_TUTORIAL_STATE+10);
	}

	public bool isArenaTutorial() {
		return (_state >= Tutorial.ARENA_TUTORIAL_STATE && _state <= Tutorial.ARENA_TUTORIAL_STATE+16);
	}
	
	/// <summary>
	/// Clears markers and the mask, slides both characters out, and hides the root after
	/// ANIM_DURATION so the slides are seen.
	/// </summary>
	private void hideAllUIs() {
		scene.clearIndicators();
		scene.hideTargetedMask();
		
		hideTeacher(false);
		hideStudent(false);
		
		Utils.delayProcess(Tutorial.ANIM_DURATION, delegate {
			hide();
		});
	}

	/// <summary>
	/// Writes FINISH_STATE to GameData, unlike resetStateAsFinish, and then slides everything out.
	/// </summary>
	public void finish() {
		Utils.log ("!!!!!!!!!!!!! did finish all tutorial !!!!!!!!!!!!!!!");
		save (Tutorial.FINISH_STATE);
		hideAllUIs();
	}

	/// <summary>
	/// Static form of finish's save, usable without an instance; it hides nothing.
	/// </summary>
	public static void setAsFinalState() {
		save(FINISH_STATE);
	}

	/// <summary>
	/// Places the teacher off-screen at x -300 on its resting row, activates it and slides it home
	/// over 0.5 seconds. The line is spoken on completion only if the teacher is still active, so a
	/// hide during the slide drops the line. The show-up sound plays 0.2 seconds in.
	/// </summary>
	private void showTeacher(string msgKey) {

		Vector2 beginPos = new Vector2(-300, orgTeacherPos.y);
		teacher.transform.position = beginPos;
		teacher.SetActive(true);

		teacher.transform.DOMove (orgTeacherPos, Tutorial.ANIM_DURATION).OnComplete (delegate {
			if (teacher.activeInHierarchy) {
				speak (msgKey);
			}
		});

		Utils.delayProcess (0.2f, delegate {
			SoundManager.play ("person_show_up");
		});
	}

	/// <summary>
	/// By default the teacher is hidden at once. With false, it slides out to x -300, is
	/// deactivated on completion, and a sound plays. When the tutorial root or the teacher is
	/// already inactive, the method only logs.
	/// </summary>
	private void hideTeacher(bool bImmediately = true) {

		if (gameObject.activeInHierarchy && teacher.activeInHierarchy) {
			if (bImmediately) {
				teacher.SetActive (false);
			}
			else {
				Vector2 endPos = new Vector2(-300, orgTeacherPos.y);
				teacher.transform.DOMove (endPos, Tutorial.ANIM_DURATION).OnComplete(delegate{
					teacher.SetActive(false);
				});

				SoundManager.play ("person_disappear");
			}
		}
		else {
			Utils.log ("teacher is already invisible...");
		}
	}

	/// <summary>
	/// Mirror of showTeacher from the right side, starting at x 1000; the line goes to the
	/// student's own bubble.
	/// </summary>
	private void showStudent(string msgKey) {
		Vector2 beginPos = new Vector2(1000, orgStudentPos.y);
		student.transform.position = beginPos;
		student.SetActive(true);
		student.transform.DOMove (orgStudentPos, Tutorial.ANIM_DURATION).OnComplete (delegate {
			if (student.activeInHierarchy) {
				speak (msgKey, student);
			}
		});

		Utils.delayProcess (0.2f, delegate {
			SoundManager.play ("person_show_up");
		});
	}

	/// <summary>
	/// Mirror of hideTeacher, sliding out to x 1000.
	/// </summary>
	private void hideStudent(bool bImmediately = true) {
		if (gameObject.activeInHierarchy && student.activeInHierarchy) {
			if (bImmediately) {
				student.SetActive (false);
			}
			else {
				Vector2 endPos = new Vector2(1000, orgStudentPos.y);

				student.transform.DOMove (endPos, Tutorial.ANIM_DURATION).OnComplete(delegate{
					student.SetActive(false);
				});

				SoundManager.play ("person_disappear");
			}
		}
		else {
			Utils.log ("student is already invisible...");
		}
	}

	private void speak(string msgKey) {
		speak (msgKey, teacher);
	}
	
	/// <summary>
	/// Ignored while another message is typing. Otherwise it shows the tutorial, activates the
	/// speaker and its SpeakDlg, finds the TextTyper under Scroll View/Viewport/Content, and starts
	/// typing the localized text with 0.03 as the interval. didSpeak clears speaking when the typer
	/// calls back.
	/// </summary>
	private void speak(string msgKey, GameObject target) {
		if (!speaking) {
			show();
			
			speaking = true;
			speaker = target;
			speaker.SetActive (true);
			
			GameObject speakDlg			= speaker.transform.Find("SpeakDlg").gameObject;		
			speakDlg.SetActive(true);
			
			Transform scroll			= speakDlg.transform.Find("Scroll View");	
			Transform viewPort			= scroll.transform.Find ("Viewport");
			Transform content			= viewPort.transform.Find ("Content");
			
			TextTyper typer				= content.GetComponent<TextTyper>();
			
			string content2 			= Utils.getString(msgKey);
			
			typer.onFinishCB 			= didSpeak;
			typer.begin (content2, 0.03f);
		}
	}

	/// <summary>
	/// Follows the same dialog path and shows the rest of the current message at once. Before any
	/// speak, speaker is null and nothing happens.
	/// </summary>
	private void displayFullMessage() {
		if (speaker != null) {
			GameObject speakDlg			= speaker.transform.Find("SpeakDlg").gameObject;		
			speakDlg.SetActive(true);
			
			Transform scroll			= speakDlg.transform.Find("Scroll View");	
			Transform viewPort			= scroll.transform.Find ("Viewport");
			Transform content			= viewPort.transform.Find ("Content");
			
			TextTyper typer				= content.GetComponent<TextTyper>();
			typer.displayFull();
		}
	}

	/// <summary>
	/// Stops the typer in the current speaker's dialog; speaking and _state keep their values.
	/// </summary>
	public void stop() {
		if (speaker != null) {
			GameObject speakDlg			= speaker.transform.Find("SpeakDlg").gameObject;
			speakDlg.SetActive(true);
			
			Transform scroll			= speakDlg.transform.Find("Scroll View");
			Transform viewPort			= scroll.transform.Find ("Viewport");
			Transform content			= viewPort.transform.Find ("Content");
			
			TextTyper typer				= content.GetComponent<TextTyper>();
			typer.stop();
		}
	}

	/// <summary>
	/// Hides only the given character's speech bubble; the character stays on screen.
	/// </summary>
	private void silent(GameObject target) {
		GameObject speakDlg			= target.transform.Find("SpeakDlg").gameObject;		
		speakDlg.SetActive(false);
	}
	
	private void didSpeak() {
		speaking = false;
	}

	public void log(string str) {
		Utils.log (str);
	}

	public void logWarning(string str) {
		Utils.logWarning (str);
	}

	public void logError(string str) {
		Utils.logError (str);
	}

	/// <summary>
	/// Lists the 17 group start states that have tip keys, in declaration order.
	/// OP_TUTORIAL_STATE_END and the basic and adventure steps are not included.
	/// </summary>
	public static List<int> getAllTipState() {
		var states = new List<int>();
		states.Add(Tutorial.THIEF_TUTORIAL_STATE);
		states.Add(Tutorial.RICHMAN_TUTORIAL_STATE);
		states.Add(Tutorial.ARENA_TUTORIAL_STATE);
		states.Add(Tutorial.CLOSE_SHOP_TUTORIAL_STATE);
		states.Add(Tutorial.DECOMPOSER_TUTORIAL_STATE);
		states.Add(Tutorial.REPAIRER_TUTORIAL_STATE);
		states.Add(Tutorial.ENCHANTER_TUTORIAL_STATE);
		states.Add(Tutorial.TRANSFORMER_TUTORIAL_STATE);
		states.Add(Tutorial.OPERATING_TABLE_TUTORIAL_STATE);
		states.Add(Tutorial.OP_BRIBE_TUTORIAL_STATE);
		states.Add(Tutorial.OP_FLEE_TUTORIAL_STATE);
		states.Add(Tutorial.OP_THROW_STONE_TUTORIAL_STATE);
		states.Add(Tutorial.OP_TRAP_TUTORIAL_STATE);
		states.Add(Tutorial.OP_TOTEM_HEALING_TUTORIAL_STATE);
		states.Add(Tutorial.OP_TOTEM_RESTORE_MP_TUTORIAL_STATE);
		states.Add(Tutorial.OP_TOTEM_POWER_UP_TUTORIAL_STATE);
		states.Add(Tutorial.OP_BUILD_TUTORIAL_STATE);
		return states;
	}

	/// <summary>
	/// Adds 99 to each tip counter from getAllTipState, plus the DL_Legiondary event tip and the
	/// monster info tip. GameData.instance must exist.
	/// </summary>
	public static void setAllTipTriggered() {
		var states = getAllTipState();

		for (int i = 0; i < states.Count; ++i) {
			int state = states[i];
			GameData.instance.increaseTipCount(Tutorial.getTipKey(state), 99);
		}

		GameData.instance.increaseTipCount(GameEvent.Type.DL_Legiondary .ToString(), 99);
		GameData.instance.increaseTipCount("MonsterInfoTip", 99);
	}
}
