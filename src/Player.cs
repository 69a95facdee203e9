/*
 * Drives the player character on top of MonsterSprite: mouse clicks become walks, and the player
 * also builds and crafts items, gathers resources, and talks to, invites or recommends to
 * monsters. Update turns a mouse press into a slightly delayed moveTo. That move is dropped if
 * bSkipMoving, clickingObj or bDisableClickMoving says an object click or a controller has taken
 * over. On arrival, decideWhenArriveInShop or decideWhenArriveInAdventure picks an action by which
 * component targetObj carries. Each tool swing then reaches onWaveWeapon, which raises the
 * building or crafting percent or spawns materials. Call setBuildingItem, or setCraftingItem plus
 * setOperatingEquipment, before the start methods, and stand within 0.5 of the work position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Player : MonsterSprite {

	public const float MOVE_DISTANCE = 0.3f;
	/// <summary>
	/// Walk speed used outside adventure scenes; in an adventure initWalkSpeed uses
	/// STANDARD_SPEED_ADVENTURE times the move speed factor instead.
	/// </summary>
	public const float STANDARD_SPEED = 1.3f;
	public const float STANDARD_SPEED_ADVENTURE = 1.8f;
	public const int CHOP_MATERIAL_REQ_COUNT = 2;

	/// <summary>
	/// Caps the gold lost per hit in hurt and per bribe; for example 2% of 50,000 money is 1,000,
	/// which bribe clamps to 500.
	/// </summary>
	const int MAX_DROP_MONEY = 500;
	/// <summary>
	/// Base seconds between tool swings; startBuildingItem divides it by the maker's production
	/// speed, so speed 2 gives 0.25 second swings.
	/// </summary>
	const float BUILDING_ITEM_INTERVAL = 0.5f;
	/// <summary>
	/// Base percent chances for a successful invite or recommendation; the Speecher or Salesman
	/// skill effect value is added before the roll.
	/// </summary>
	const int SUCCESS_INVITE_CHANCE = 50;
	const int SUCCESS_RECOMMEND_CHANCE = 40;
	/// <summary>
	/// Seconds without moving or swinging before tick may roll an idle speech line.
	/// </summary>
	const float IDLE_CEHCK_DURATION = 10f;
	/// <summary>
	/// Each swing adds a random share between these bounds, so an item takes about 10 to 15 swings
	/// to reach 1.0, and a potion, whose share is doubled, about 5 to 8.
	/// </summary>
	const float BUILDING_ITEM_PRECENTAGE_MIN = 0.07f;
	const float BUILDING_ITEM_PRECENTAGE_MAX = 0.1f;
	/// <summary>
	/// The progress bar keeps the maker's x, but its world y is always replaced by this value.
	/// </summary>
	const float BUILDING_ITEM_POS_Y = 2.15f;
	const float BUILDING_ITEM_DELAY = 0.1f;
	/// <summary>
	/// If the player already stands closer than this to the gather position, gathering starts at
	/// once instead of moving.
	/// </summary>
	const float GATHERING_RESOURCE_AWAY_DISTANCE = 0.1f;
	/// <summary>
	/// After an invite, bAskable stays false for this many seconds before another invite can be
	/// tried.
	/// </summary>
	const float RESET_ASKABLE_DELAY = 3f;
	/// <summary>
	/// Flee ends once fleeElaspedTime, summed in periodCall, passes this many seconds.
	/// </summary>
	const float FLEE_DURATION = 3f;

	/// <summary>
	/// Object the player is heading for; the arrival handlers act on it, and a plain ground click
	/// sets it to null.
	/// </summary>
	GameObject targetObj;
	/// <summary>
	/// Set when an object is clicked and cleared 0.3 seconds later, so the same press does not also
	/// start a ground move in Update.
	/// </summary>
	GameObject clickingObj;
	/// <summary>
	/// One-shot veto for the next delayed click move; skipMoving also clears it after 0.3 seconds
	/// so a later click is not swallowed.
	/// </summary>
	bool bSkipMoving;

	bool bBuildingItem;
	bool bCraftingItem;
	bool bGatheringRes;
	/// <summary>
	/// While true, isActionable is false and no new invite or recommendation starts.
	/// </summary>
	bool bSpeaking;
	bool bDisableClickMoving;

	/// <summary>
	/// Gate against asking monsters repeatedly; it is cleared on each invite or recommendation and
	/// set again after a delay or on deactivate.
	/// </summary>
	bool bAskable = true;
	bool bFlee;

	/// <summary>
	/// Kept so the wandering loop can be stopped before a new one starts, which keeps at most one
	/// loop running.
	/// </summary>
	IEnumerator randomMoveCoroutine;
	Coroutine clearClickingObjectCoroutine;

	Vector2 moveOffset = Vector2.zero;
	/// <summary>
	/// Progress values that start at 0 and finish the job when they reach 1.0; the stop methods
	/// reset them.
	/// </summary>
	float buildingItemPercent, craftingItemPercent;
	Item buildingItem;
	Item craftingItem;
	Const.CraftingItemType craftingType;
	ItemAttr.Type enchantAttrType;
	/// <summary>
	/// Equipment the crafting happens at; its guid keys the progress panel, and stopCraftingItem
	/// sets it to null.
	/// </summary>
	EquipmentSprite operatingEqs;

	/// <summary>
	/// Created lazily by showCursor and reused for every later click.
	/// </summary>
	GameObject cursor;

	/// <summary>
	/// Timers summed from periodCall intervals; moveTo resets the first two, flee resets the third.
	/// </summary>
	float movingElapsedTime, idleElapsedTime, fleeElaspedTime;

	protected override void Awake() {
		base.Awake();
	}

	protected override void Start() {
		base.Start();
		// An interval of 1 passes the 0.2 threshold in onMoving, so fog is cleared and enemies are
		// triggered at the spawn point right away.
		onMoving(1);
	}

	protected override void Update() {
		base.Update();
		if(bActive && Input.GetButtonDown("Fire1")) {
			
			// Clicks are ignored completely while the adventure scene is building something.
			if(adventureScene != null && adventureScene.isBuildingSomething()) {
				return;
			}

			if(myScene != null) {
				// The move runs after this short delay, so flags set by object clicks in that
				// window are seen before any ground move starts.
				float delay = 0;
				if(gameScene != null) delay = 0.1f;
				else if(adventureScene != null) delay = 0.03f;

				this.delayProcess(delay, ()=>{
					// The skip is consumed here, so only one pending click move is dropped.
					if(bSkipMoving) {
						bSkipMoving = false;
						return;
					}

					// A ground move needs all four: not over GUI, click moving enabled, no object
					// clicked in the last 0.3 seconds, and a movable player.
					if(!Utils.isClickingGUI() && !bDisableClickMoving && clickingObj == null && isMovable) {
						Vector3 clickPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
						// ScreenToWorldPoint returns the camera's z; the player's z is used
						// instead so the cursor and the move stay in the player's plane.
						clickPos.z = transform.position.z;
						moveTo((Vector2)clickPos);
						showCursor((Vector2)clickPos);

						// Dropping the target means arrival handlers do not act on an object
						// chosen earlier.
						targetObj = null;

						if(isUnityNull(adventureScene) == false) {
							adventureScene.onPlayerMoving();
						}
					}
				});
			}
		}
	}

	protected override bool periodCall(float interval) {
		// The player bookkeeping only runs on the calls where the base reports that an interval
		// has passed.
		if(base.periodCall(interval)) {

			idleElapsedTime += interval;

			if(bFlee) {
				fleeElaspedTime += interval;
				if(fleeElaspedTime > FLEE_DURATION) {
					bFlee = false;
					// bFlee is already false here, so initWalkSpeed drops the extra +1 speed
					// factor before running stops.
					initWalkSpeed();
					unRunning();
				}
			}

			// onMoving is called only while moving, so the fog and enemy timer pauses when the
			// player stands still.
			if(bMoving) onMoving(interval);

			return true;
		} 
		return false;
	}

	/// <summary>
	/// Sums the interval and acts at most once per 0.2 seconds of movement; with 0.1 second
	/// intervals it clears fog and triggers enemies every second call.
	/// </summary>
	void onMoving(float interval) {
		movingElapsedTime += interval;

		if(movingElapsedTime >= 0.2f) {
			
			if(adventureScene != null) {
				removeFog();
				adventureScene.triggerEnemies();
			}
			movingElapsedTime = 0;
		}
 	}

	void removeFog() {
		if(adventureScene != null) {
			adventureScene.removeFogAt(getActualCenter());
		}
	}

	/// <summary>
	/// Sets bRecalling before speaking; hideDialogue is suppressed while it is set, so the recall
	/// line stays up until stopRecall clears it.
	/// </summary>
	public override bool recall() {
		if(isActionable) {
			bRecalling = true;
			speak("S_SPEAK_COME_BACK", 3f, true, 5f);
			return true;
		}
		return false;
	}

	public override bool stopRecall() {
		if(isActionable) {
			bRecalling = false;
			// bRecalling is cleared first, because hideDialogue would otherwise skip the base
			// call.
			hideDialogue();
			return true;
		}
		return false;
	}

	public override void hideDialogue() {
		if(!bRecalling) {
			base.hideDialogue();
		} else {
			log("skip hide dialog");
		}
	}

	/// <summary>
	/// Each call moves the shared cursor to pos, restarts its grow tween from 0.3 to 0.5 scale over
	/// 0.4 seconds, and fades it out from full opacity over 0.5 seconds.
	/// </summary>
	public void showCursor(Vector2 pos) {
		if(cursor == null) {
			GameObject prefab = Resources.Load("Prefabs/Cursor", typeof(GameObject)) as GameObject; 
			if(prefab != null) {
				GameObject obj = Instantiate (prefab);
				obj.name = "Cursor";
				obj.SetActive(true);
				cursor = obj;
			}
		}

		cursor.transform.localScale = new Vector2(.3f, .3f);
		cursor.transform.position = pos;
		// DOKill stops a running tween, so a quick second click restarts the animation instead of
		// layering two scale tweens.
		cursor.transform.DOKill();
		cursor.transform.DOScale(0.5f, 0.4f);

		float fadeTime = 0.5f;
		Utils.setOpacity(cursor, 1);
		Fade.Out(cursor, fadeTime);

	}

	/// <summary>
	/// Looks up the camera by the object name MainCamera and hands it to the overload below.
	/// </summary>
	public void makeCameraFollow() {
		GameObject camera = GameObject.Find("MainCamera");
		makeCameraFollow(camera);
	}

	/// <summary>
	/// Snaps the camera to the player's x and y, keeping the camera's own z, then makes the player
	/// its follow target, so following starts without a slide.
	/// </summary>
	public void makeCameraFollow(GameObject cameraObj) {
		if(cameraObj != null) {
			SmoothCamera2D smoothCam = cameraObj.GetComponent<SmoothCamera2D>();
			Vector3 pos = transform.position;
			pos.z = smoothCam.transform.position.z;
			smoothCam.transform.position = pos;
			smoothCam.target = this.transform;
		} else {
			logWarning("cameraObj is null!");
		}
	}

	public void stopCameraFollow() {
		GameObject camera = GameObject.Find("MainCamera");
		stopCameraFollow(camera);
	}

	/// <summary>
	/// Only the follow target is cleared; the camera stays where it is.
	/// </summary>
	public void stopCameraFollow(GameObject cameraObj) {
		if(cameraObj != null) {
			SmoothCamera2D smoothCam = cameraObj.GetComponent<SmoothCamera2D>();
			Vector3 pos = transform.position;
			pos.z = smoothCam.transform.position.z;
			smoothCam.target = null;
		} else {
			logWarning("cameraObj is null!");
		}
	}

	protected override void tick() {
		base.tick();

		// Idle chatter needs a shop scene with no tutorial, more than 10 idle seconds, an
		// actionable player who is standing still and no visible dialogue, and then passes a 15%
		// roll on each tick.
		if(gameScene != null && !gameScene.bTutorialEnabled && idleElapsedTime > IDLE_CEHCK_DURATION && isActionable && !bMoving
			&& !dialogue.activeInHierarchy && Utils.chance(15)) {			
			// The key ends in a random number from randomIntWithin(1, 5).
			string key = "S_SPEAK_IDLE_" + Utils.randomIntWithin(1, 5);
			speak(key, 0.5f, true, 6);
		}
	}

	/// <summary>
	/// These overrides yield once and end, so the player takes no detect or next-action steps from
	/// the MonsterSprite routines.
	/// </summary>
	protected override IEnumerator processDetectRoutine() {
		yield return null;
	}

	protected override IEnumerator _processNextActionInAdventureRoutine() {
		yield return null;
	}

	protected override IEnumerator _processNextActionInShopRoutine(float delay = 0, bool bShouldChangeStatus = true) {
		yield return null;
	}

	protected override IEnumerator _processNextActionInGeneralSceneRoutine () {
		yield return null;
	}

	/// <summary>
	/// Loops until stopped, calling moveRandom(0.2f) every half second; makeUncontrollable starts
	/// it and stopProcessRandomMoveRoutine ends it.
	/// </summary>
	IEnumerator processRandomMove() {
		while(true) {
			moveRandom(0.2f);
			yield return new WaitForSeconds(0.5f);
		}
	}

	void stopProcessRandomMoveRoutine() {
		// this != null uses Unity's equality, which is false for a destroyed component, so the
		// stop is skipped after destruction.
		if(this != null && this.gameObject != null && randomMoveCoroutine != null) {
			StopCoroutine (randomMoveCoroutine);
			randomMoveCoroutine = null;
		}
	}

	/// <summary>
	/// The player is also not actionable while crafting or speaking, which blocks recall, idle
	/// chatter and moveToTargetObject.
	/// </summary>
	public override bool isActionable {
		get {
			return base.isActionable && !bCraftingItem && !bSpeaking;
		}
	}

	/// <summary>
	/// Only crafting counts as busy here; building an item does not.
	/// </summary>
	public bool isBusy {
		get {
			return bCraftingItem;
		}
	}

	protected override void didClick() {
		base.didClick();

		if(gameScene != null && !gameScene.isPaused() && !gameScene.bTutorialEnabled) {

			// While building or crafting, clicking the player stops the swinging and asks whether
			// to cancel.
			if(bBuildingItem || bCraftingItem) {
				stopHoldingWeaponAnim();

				gameScene.confirm(
					"S_CONFIRM_CANCEL_BUILDING_ITEM",
					()=>{
						// Crafting takes priority: the sprite of the item's owner is told the
						// equipment action failed before the crafting state is cleared.
						if(craftingItem != null && craftingItem.owner != null) {
							Monster monster = craftingItem.owner;
							MonsterSprite ms = gameScene.findMonsterSpriteByData(monster);
							if(ms != null) {
								ms.notifyEquipmentActionDone(false);
							} else {
								logWarning("cannot find monster sprite!");
							}
							stopCraftingItem();
						} else if(buildingItem != null) {
							stopBuildingItem();
						}
					}, 
					()=>{

						// restore the hammering

						if(bBuildingItem && buildingItem != null) {
							// Declining restores the swing speed from the maker's production
							// speed, as startBuildingItem does; crafting resumes at the base
							// interval.
							ItemMakerSprite maker = gameScene.getItemMakerSpriteByItemKind(buildingItem.kind);
							if(maker != null) {
								float speed = maker.dataobj.getProductionSpeed();
								float interval = BUILDING_ITEM_INTERVAL;
								interval /= speed;
								playHoldingWeaponAnim(interval);
							} else {
								logWarning("cannot get target maker!");
							}
						} else {
							playHoldingWeaponAnim(BUILDING_ITEM_INTERVAL);
						}

					});

				return;
			}
		}
	}

	protected override void didDoubleClick() {
		base.didDoubleClick();

		// A 15% roll drops gold scaled by player level: at level 30 the factor is 2, so the amount
		// is between RoundToInt(5) = 5 and RoundToInt(15) = 15.
		if(gameScene != null && Utils.chance(15) && isActionable) {
			int base_value = 5;
			int playerLevel = GameData.instance.playerData.level;
			float factor = 1 + ((float)playerLevel / 30);
			int minMoney = Mathf.RoundToInt((float)base_value * 0.5f * factor);
			int maxMoney = Mathf.RoundToInt((float)base_value * 1.5f * factor);
			int money = Utils.randomIntWithin(minMoney, maxMoney);
			dropGold(money, 2, 1, 1, true);

			// bSpeaking blocks isActionable for one second while the annoyed line plays.
			bSpeaking = true;
			string key = "S_SPEAK_ANNOYED_"+Utils.randomIntWithin(1, 5);
			speak(key, 1, true, 2.5f);
			delayProcess(1, ()=>{
				bSpeaking = false;
			});
		}
	}

	protected override void onControl(Vector2 targetPos) {
		log("player do something........");
	}

	// controller
	public void makeUncontrollable() {

		// Click moves are blocked and wandering starts; any earlier wandering loop is stopped
		// first.
		disableClickMoving();

		stopProcessRandomMoveRoutine();
		randomMoveCoroutine = processRandomMove();
		StartCoroutine (randomMoveCoroutine);
	}

	/// <summary>
	/// Restores click moving and ends the wandering loop.
	/// </summary>
	public void makeControllable() {
		enableClickMoving();

		stopProcessRandomMoveRoutine();
	}

	public void disableClickMoving() {
		bDisableClickMoving = true;
	}

	public void enableClickMoving() {
		bDisableClickMoving = false;
	}


	public override void activate() {
		base.activate();

		if(gameScene != null) {
			bool bSucceeded = false;

			// A pending crafting job is tried before a pending building job, and only one of them
			// is attempted.
			if(craftingItem != null) {
				bSucceeded = startCraftingItem();
			} else if(buildingItem != null) {
				bSucceeded = startBuildingItem();
			} 

			// if player did not begin to do something, move it to target object
			if(bSucceeded == false) {
				// If the job could not start, which happens when the player is too far away, the
				// player walks to a maker or to equipment whose data is able to be waited.
				if(targetObj != null) {
					ItemMakerSprite maker = targetObj.GetComponent<ItemMakerSprite>();
					if(maker != null) {
						moveToTargetObject(targetObj);
					} else {
						EquipmentSprite eqs = targetObj.GetComponent<EquipmentSprite>();
						if(eqs != null && eqs.dataobj.isAbleToBeWaited()) {
							moveToTargetObject(targetObj);
						}
					}
				} else {
					// With no target left, both work flags are cleared.
					bBuildingItem = false;
					bCraftingItem = false;
				}
			}

		}
	}

	public override void deactivate() {
		base.deactivate();
		
		// Resets the speech and click flags so the player starts clean after reactivation; an
		// active build also hides the weapon maker's spark.
		bSkipMoving = false;
		bSpeaking = false;
		bAskable = true;

		if(bBuildingItem && gameScene != null) {
			bBuildingItem = false;
			gameScene.weaponMaker.hideSpark();
		}
	}

	public override void setFootPos(Vector2 pos) {
		if(this != null && transform != null) {
			// z is always set to 1 here; only x and y come from pos.
			transform.position = new Vector3(pos.x, pos.y, 1); 
		}
	}

	protected override void decideWhenArriveInAdventure() {
		base.decideWhenArriveInAdventure();

		if(targetObj != null) {
			Vector2 footPos = transform.position;
			Vector2 targetPos =  Utils.getColliderPosition(targetObj);
			float distance = Utils.getDistance(footPos, targetPos);
			// Arriving more than 1.7 away from the target's collider counts as a failed approach,
			// and nothing is done.
			if(distance > 1.7f) {
				logWarning("the distance is too far! it should not happen this...");
				return;
			}

			ResourceObject resource = targetObj.GetComponent<ResourceObject>();
			OpenableObject openObj = targetObj.GetComponent<OpenableObject>();
			MonsterSprite targetAlly = targetObj.GetComponent<MonsterSprite>();

			if(isUnityNull(resource) == false) {
				// Drawn one sorting order above the resource so the player shows in front of it
				// while gathering.
				int order = resource.getSortingOrder() + 1;
				setSortingOrder(order);
				startGatheringRes();
			}
			else if(isUnityNull(openObj) == false) {
				// Faces the object from whichever side the player stands on before taking it and
				// opening it.
				bool bFaceRight = targetPos.x > footPos.x;
				changeDirection(bFaceRight);
				takeAndIdle(0.2f);
				if(openObj != null) {
					openObj.open();
				}
			} 
			else if(isUnityNull(targetAlly) == false) {
				// The player talks first; one second later the ally answers with the Happy
				// emotion, unless it has been destroyed by then.
				talkWith(targetAlly, MonsterSprite.Emotion.Talking);
				this.delayProcess(1, ()=>{
					if(targetAlly != null) {
						targetAlly.talkWith(this, MonsterSprite.Emotion.Happy);
					} else {
						log("targetAlly is null!");
					}
				});
			}
		}
	}

	protected override void decideWhenArriveInShop() {

		// Pending crafting or building is tried first; if it starts, no talking happens on this
		// arrival.
		bool bSucceeded = false;
		if(craftingItem != null) {
			bSucceeded = startCraftingItem();
		} else {
			bSucceeded = startBuildingItem();
		}

		if(bSucceeded) return; // skip other process

		if(isUnityNull(targetObj) == false) {
			MonsterSprite targetMonster = targetObj.GetComponent<MonsterSprite>();

			if(targetMonster != null) {
				
				float distance = getDistance(targetObj);
				float distanceRange = MAX_TALKING_DISTANCE;
				// A monster waiting for a response at waitable equipment can be reached from 0.5
				// further away than MAX_TALKING_DISTANCE.
				if(targetMonster.isWaitingResponse()) {
					EquipmentSprite eqs = targetMonster.getTargetEquipment();
					if(eqs.dataobj.isAbleToBeWaited()) {
						distanceRange += 0.5f;
					}
				}

				if(distance < distanceRange) {
					face(targetMonster);
					// The monster's state picks the action: waiting for a response gets a
					// response, passing by gets an invite, shopping gets a recommendation.
					if(targetMonster.isWaitingResponse()) {
						targetMonster.processResponse();

					} else  if(targetMonster.isPassingBy()) {
						
						bool bDidVisit = targetMonster.dataobj.bVisistedShop;

						// Invites need a silent, askable player and a monster that has not visited
						// the shop; one that was already invited only triggers a growl.
						if(bSpeaking == false && bAskable && bDidVisit == false) {

							if(targetMonster.dataobj.bDidInvite == false) {
								bSpeaking = true;
								bAskable = false;
								face(targetMonster);

								// The key ends in a random number from randomIntWithin(1, 10).
								string key = "S_SPEAK_INVITE_ENTER_SHOP_" + Utils.randomIntWithin(1, 10);

								speak(key, 1, true, 2.5f);

								targetMonster.talking(()=>{
									bSpeaking = false;
									// The roll happens in the monster's talking callback: 50 plus
									// the Speecher effect, so an effect of 10 gives 60%; success
									// turns the monster back and counts an invited customer.
									int chance = SUCCESS_INVITE_CHANCE;
									PlayerSkill.Type skillType = PlayerSkill.Type.Speecher;
									PlayerSkill skill = PlayerSkill.getInstance(skillType);
									int bonus = skill.getEffectValue();
									chance += bonus;
									if(Utils.chance(chance)) {
										targetMonster.turnBack();
										GameData.instance.increaseTotalInvitedCustomers();
										gameScene.updatePrizeCupDisplay();
									}
								}, true);
								// bAskable returns after 3 seconds whether or not the invite
								// worked.
								delayProcess(RESET_ASKABLE_DELAY, ()=>{
									bAskable = true;
								});	
							} else {
								gameScene.growl("S_GROWL_ALREADY_INVITED");
							}
						}

					} else if(targetMonster.isShopping()) {

						MonsterSprite monster = targetObj.GetComponent<MonsterSprite>();
						// Recommendations happen only while the shopping monster stands inside the
						// shop area.
						bool bInShopArea = gameScene.isMonsterInsideShopArea(monster);
						if(bSpeaking == false && bAskable && bInShopArea) {

							if(targetMonster.dataobj.bDidRecommend == false) {
								bSpeaking = true;
								bAskable = false;
								face(targetMonster);
								speak("S_SPEAK_RECOMMEND_ITEM", 1, true, 2.5f);
								// The monster is deactivated, turned to face the player and has
								// its bubble hidden, so it stands still while listening.
								targetMonster.deactivate();
								targetMonster.face(this);
								targetMonster.hideThinkingBubble();

								// The roll is made at once with 40 plus the Salesman effect; on
								// success the monster waits in waitingRecommendMonster while the
								// game pauses and opens the item list in PickForRecommend mode.
								int chance = SUCCESS_RECOMMEND_CHANCE;
								PlayerSkill.Type skillType = PlayerSkill.Type.Salesman;
								PlayerSkill skill = PlayerSkill.getInstance(skillType);
								int bonus = skill.getEffectValue();
								chance += bonus;
								if(Utils.chance(chance)) {
									gameScene.waitingRecommendMonster = targetMonster;
									targetMonster.talking(()=>{
										bSpeaking = false;
										targetMonster.hideThinkingBubble();
										targetMonster.speak("S_SPEAK_OKAY", 1, true, 2.5f);
										delayProcess(1, ()=>{
											gameScene.pause();
											gameScene.updatePauseLabel(true);
											gameScene.showAllItemListDlg(ItemInfoDialog.Mode.PickForRecommend);
										});
									}, false);
								} else {
									// On failure the monster complains with one of keys 1 to 3 and
									// becomes active again after one second.
									targetMonster.talking(()=>{
										bSpeaking = false;
										targetMonster.hideThinkingBubble();
										string key = "S_SPEAK_COMPLAIN_"+Utils.randomIntWithin(1, 3);
										targetMonster.speak(key, 1, true, 2.5f);		
										targetMonster.activateAfter(1);
									}, true);
								}

								// The recommend lockout is a fixed 5 seconds, longer than
								// RESET_ASKABLE_DELAY.
								delayProcess(5f, ()=>{
									bAskable = true;
								});

							} else {
								gameScene.growl("S_GROWL_ALREADY_RECOMMENDED");
							}
						}
					}

				} else {
					log("distance is too far! " + targetObj + ", distance: " + distance);
				}
			}
		}
	}

	/// <summary>
	/// Returns null when there is no target or the target carries no MonsterSprite.
	/// </summary>
	public MonsterSprite getTalkingMonster() {
		if(targetObj != null) {
			return targetObj.GetComponent<MonsterSprite>();
		}
		return null;
	}

	public void skipMoving() {
		bSkipMoving = true;
		delayProcess(0.3f, ()=>{
			bSkipMoving = false;
		});
	}

	public void clearTargetObj() {
		targetObj = null;
	}

	/// <summary>
	/// Restarts the 0.3 second clear timer; stopping the old coroutine keeps it from clearing a
	/// newer object early.
	/// </summary>
	public void setClickingObj(GameObject aObj) {
		clickingObj = aObj;
		if(clearClickingObjectCoroutine != null) {
			StopCoroutine(clearClickingObjectCoroutine);
		}

		clearClickingObjectCoroutine = StartCoroutine (clearClickingObject());
	}

	IEnumerator clearClickingObject() {
		yield return new WaitForSeconds (0.3f);
		clickingObj = null;
	}

	public bool hasClickingObj() {
		return clickingObj != null;
	}

	public void moveToTalk(MonsterSprite ms) {
		// A position of -9999 on both axes tells the overload to work out the talking spot itself.
		moveToTalk(ms, new Vector2(-9999, -9999));
	}

	public void moveToTalk(MonsterSprite ms, Vector2 targetPos) {
		if(ms != null && ms != this) {

			bool bProceeded = false;
			// Talking moves only happen in a shop or adventure scene.
			if(gameScene != null || adventureScene != null) {
				bProceeded = true;
			}
			if(bProceeded) {

				targetObj = ms.gameObject;
				setClickingObj(ms.gameObject);

				Vector2 footPos = (Vector2)transform.position;
				Vector2 msPos = (Vector2)ms.transform.position;

				// For the sentinel, the talking spot is on the side the player comes from; a
				// player left of the monster gives bFaceRight true.
				if(targetPos.x < -9000 && targetPos.y < -9000) {
					bool bFaceRight = footPos.x < msPos.x;
					targetPos = ms.getTalkingPos(bFaceRight);
				}

				moveTo(targetPos);
			} else {
				logWarning("not proceeded...");
			}

		}
	}

	public override void moveToEquipment(EquipmentSprite eqs, bool bOperate = false) {
		if(eqs != null) {
			// The base move is always asked to operate, then the equipment becomes the target and
			// clicking object so the pending ground click is dropped.
			base.moveToEquipment(eqs, true);
			targetObj = eqs.gameObject;
			setClickingObj(eqs.gameObject);
		} else {
			logWarning("eqs is null!");
		}
	}

	public void moveToTargetObject(GameObject obj) {
		// Nothing happens, not even a target change, unless the player is actionable and movable.
		if(!isActionable || !isMovable) return;

		targetObj = obj;
		setClickingObj(obj);


		Vector2 footPos = getFootPos();

		if(targetObj != null) {

			ResourceObject res = targetObj.GetComponent<ResourceObject>();
			OpenableObject open = targetObj.GetComponent<OpenableObject>();
			MonsterSprite ms = targetObj.GetComponent<MonsterSprite>();
			ItemMakerSprite maker = targetObj.GetComponent<ItemMakerSprite>();

			// Only the first matching component counts, in this order: resource, openable,
			// monster, maker.
			if(res != null) {
				Vector2 resPos = Utils.getColliderPosition(res);
				// The gather and open positions are taken on the side nearer the player, based on
				// the x order of foot and collider.
				bool bFaceRight = footPos.x < resPos.x;
				Vector2 targetPos = res.getGatherPos(bFaceRight);

				float distance = Utils.getDistance(footPos, targetPos);
				if(distance < GATHERING_RESOURCE_AWAY_DISTANCE) {
					this.startGatheringRes();
				} else {
					moveTo(targetPos);
				}

			} else if(open != null) {
				Vector2 openPos = Utils.getColliderPosition(open);
				bool bFaceRight = footPos.x < openPos.x;
				Vector2 targetPos = open.getOpenPos(bFaceRight);
				moveTo(targetPos);

			}
			else if(ms != null) {
				// Only allies are approached; other monsters are ignored.
				if(ms.bAlly) {
					moveToTalk(ms);
				} 
			} else if(maker != null) {
				
				Vector2 targetPos = maker.getMakingPos();
				float distance = Utils.getDistance(footPos, targetPos);
				// Within 0.5 of the making position the player stops and calls onArrive directly;
				// bBuildingItem is cleared first so the !bBuildingItem guard in startBuildingItem
				// passes.
				if(distance > 0.5f) {
					moveTo(targetPos);
				} else {
					bBuildingItem = false;
					stop();
					onArrive();
				}

			} else {
                logWarning("cannot find any suitable type to process!");
            }
		} else {
			logWarning("target object is null!");
		}
	}

	/// <summary>
	/// moveTo zeroes movingElapsedTime, so it is saved and put back to keep the 0.2 second fog and
	/// enemy cadence across repeated moves.
	/// </summary>
	public bool moveToWithoutResetMovingElaspedTime(Vector2 endPos) {

		float tmpElapsedTime = movingElapsedTime;
		bool bSucceeded = moveTo(endPos);
		movingElapsedTime = tmpElapsedTime;
		return bSucceeded;
    }


	public override bool moveTo(Vector2 endPos, TmpArriveDelegate callback = null) {
		// Only a move the base accepts resets the idle and moving timers.
		if(base.moveTo(endPos, callback)) {
			idleElapsedTime = 0;
			movingElapsedTime = 0;

			// Walking away ends building and gathering; buildingItem and its percent are kept, so
			// the build can resume on arrival.
			if(bBuildingItem && gameScene != null) {
				bBuildingItem = false;
				gameScene.weaponMaker.hideSpark();
			}
			if(bGatheringRes) {
				bGatheringRes = false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called once per tool swing; it raises the building or crafting progress in a shop scene, or
	/// spawns materials while gathering in an adventure.
	/// </summary>
	protected override void onWaveWeapon(WeaponSprite ws) {
		idleElapsedTime = 0;
		if(gameScene != null) {
			if(bBuildingItem && buildingItem != null) {
				float percent = Utils.randomWithin(BUILDING_ITEM_PRECENTAGE_MIN, BUILDING_ITEM_PRECENTAGE_MAX);
				// Potions progress twice as fast; a 0.08 roll becomes 0.16.
				if(buildingItem.kind == Item.Kind.Potion) percent *= 2;
				buildingItemPercent += percent;
				ItemMakerSprite maker = gameScene.getTargetMakerByItem(buildingItem);
				string guid = maker.dataobj.guid;
				gameScene.updateCraftingItemPanelWithPercent(guid, buildingItemPercent);
				if(buildingItem.kind == Item.Kind.Weapon) {
					gameScene.weaponMaker.showSpark();
				}


				// For example 0.95 plus 0.08 gives 1.03, which finishes the item; stopBuildingItem
				// then clears the item so later swings cannot finish it again.
				if(buildingItemPercent >= 1.0f) {
					gameScene.onFinishBuildingItem(buildingItem);
					stopBuildingItem();
				}
			} else if(bCraftingItem && craftingItem != null) {
				float percent = Utils.randomWithin(BUILDING_ITEM_PRECENTAGE_MIN, BUILDING_ITEM_PRECENTAGE_MAX);
				craftingItemPercent += percent;

				if(operatingEqs != null) {
					string guid = operatingEqs.dataobj.guid;
					GameObject percentObj = gameScene.updateCraftingItemPanelWithPercent(guid, craftingItemPercent);
					if(percentObj != null && craftingType == Const.CraftingItemType.EnchantingItem) {
						
						// Enchanting also plays a magic effect at the progress panel, drawn three
						// sorting orders above it.
						GameObject obj = playCastMagicAnimation(0.4f);
						obj.transform.position = percentObj.transform.position;
						int canvasOrder = Utils.getSortingOrder(percentObj);
						Utils.setSortingOrder(obj, canvasOrder+3);
					}
				} else {
					logWarning("operatingEqs is null.");
				}

				if(craftingItemPercent >= 1.0f) {
					// The crafting type picks the finish call; repairing and raising maximum
					// durability share one call and differ only in its flag.
					if(craftingType == Const.CraftingItemType.EnchantingItem) {
						gameScene.onFinishEnchatingItem(craftingItem, operatingEqs, enchantAttrType);	
					} else if(craftingType == Const.CraftingItemType.RepairingItem) {
						gameScene.onFinishRepairingItem(craftingItem, operatingEqs, false);	
					} else if(craftingType == Const.CraftingItemType.IncrMaxDurItem) {
						gameScene.onFinishRepairingItem(craftingItem, operatingEqs, true);	
					} else if(craftingType == Const.CraftingItemType.UpgradingItem) {
						gameScene.onFinishUpgradingItem(craftingItem, operatingEqs);	
					}
					stopCraftingItem();
				} 
			}
		} else if(adventureScene != null && bGatheringRes) {
			generateMatieral();
		}
	}

	protected override void onMove() {
		base.onMove();
	}

	/// <summary>
	/// Each swing plays the resource's tree or rock reaction, spawns one material, or two if the
	/// matching skill's effect value passes as a percent chance, and lowers the resource amount
	/// once.
	/// </summary>
	void generateMatieral() {

		if(targetObj != null) {
			ResourceObject res = targetObj.GetComponent<ResourceObject>();
			if(res != null) {
				if(res.type == ResourceObject.Type.Tree) {
					// The cast depends on the type field matching the subclass of the resource.
					Tree tree = (Tree)res;
					tree.shake();
				} else if(res.type == ResourceObject.Type.Rock) {
					Rock rock = (Rock)res;
					rock.spout();
				}

				int count = 1;
				PlayerSkill.Type skillType = PlayerSkill.Type.Unknown;
				if(res.type == ResourceObject.Type.Tree) {
					skillType = PlayerSkill.Type.Woodcutter;
				} else if(res.type == ResourceObject.Type.Rock) {
					skillType = PlayerSkill.Type.Miner;
				}
				if(skillType != PlayerSkill.Type.Unknown) {
					PlayerSkill skill = PlayerSkill.getInstance(skillType);
					int chance = skill.getEffectValue();
					if(Utils.chance(chance)) {
						count++;
					}
				}

				Vector2 pos = res.getCenterBottomPos();
				// Materials appear 0.7 above the resource's bottom centre, start with their
				// trigger flag off and then jump away.
				pos.y += 0.7f;

				for(int i = 0; i < count; i++) {
					ItemMaterial mat = adventureScene.createMaterial(res.matType, pos);
					mat.setTriggerFlag(false);
					mat.initSortingOrder(100);
					mat.jumpRandomly();
					playSoundEffect("material_dropped");
				}

				res.decreaseAmount();

				// Gathering ends when the amount reaches zero or below.
				if(res.amount <= 0) {
					stopGatheringResource();
				}

			}
		}
	}

	public void setOperatingEquipment(EquipmentSprite eqs) {
		operatingEqs = eqs;
	}

	public EquipmentSprite getOperatingEquipment() {
		return operatingEqs;
	}

	/// <summary>
	/// attrType stays Unknown unless an enchantment attribute is passed; stopCraftingItem resets it
	/// to Unknown as well.
	/// </summary>
	public void setCraftingItem(Item aItem, Const.CraftingItemType aType, ItemAttr.Type attrType = ItemAttr.Type.Unknown) {
		craftingItem = aItem;
		craftingType = aType;
		enchantAttrType = attrType;
	}

	/// <summary>
	/// Needs both a crafting item and operating equipment, with the player within 0.5 of the
	/// operate position; the progress panel sits 0.2 above the equipment.
	/// </summary>
	public bool startCraftingItem() {
		if(craftingItem != null && operatingEqs != null) {

			face(operatingEqs.gameObject);

			Vector2 footPos = getFootPos();
			Vector2 targetPos = operatingEqs.getOperatePos();
			float distance = Utils.getDistance(footPos, targetPos);
			if(distance > 0.5f) {
				log("distance is too far... " + distance);
				return false;
			}

			bCraftingItem = true;

			Vector3 barPos = operatingEqs.transform.position;
			barPos.y += 0.2f;

			string guid = operatingEqs.dataobj.guid;

			gameScene.showCraftingItemPanel(craftingItem, barPos, guid, craftingType, operatingEqs.gameObject);

			take();

			// The crafting type picks the tool: wand to enchant, pliers to repair or raise
			// durability, advanced hammer to upgrade.
			BossItem.Type toolType = BossItem.Type.Unknown;
			if(craftingType == Const.CraftingItemType.EnchantingItem) {
				toolType = BossItem.Type.Wand;
			} else if(craftingType == Const.CraftingItemType.RepairingItem || craftingType == Const.CraftingItemType.IncrMaxDurItem) {
				toolType = BossItem.Type.Pliers;
			} else if(craftingType == Const.CraftingItemType.UpgradingItem) {
				toolType = BossItem.Type.AdvanceHammer;
			}

			if(toolType != BossItem.Type.Unknown) {
				// A tool already in hand is kept without restarting the animation, and the method
				// still reports success.
				if(holdingItem == null) {
					take();
					createHoldingTool(toolType);
					playHoldingWeaponAnim(BUILDING_ITEM_INTERVAL);
				}
				return true;
			}

			logWarning("cannot find suitable tool.");
		} else {
			logWarning("cannot get crafting item or operating equipment.");
		}
		return false;

	}

	// building item, the player should move to maker first
	public void setBuildingItem(Item item) {
		buildingItem = item;
	}

	// when touching the equipment maker, this method will be called to begin to craft item
	public bool startBuildingItem() {
		// A paused game, a missing item or a build already running all make this return false.
		if(gameScene != null && !gameScene.isPaused() && buildingItem != null && !bBuildingItem) {
			ItemMakerSprite maker = gameScene.getTargetMakerByItem(buildingItem);
			if(maker != null) {
				Vector2 footPos = getFootPos();
				// If the maker lookup fails, the -9999 position makes the distance check fail, so
				// the method returns false.
				Vector2 targetPos = new Vector2(-9999, -9999);
				float speed = 1;
				ItemMakerSprite targetMaker = gameScene.getTargetMakerByItem(buildingItem);
				if(targetMaker != null) {
					targetPos = targetMaker.getMakingPos();
					speed = targetMaker.dataobj.getProductionSpeed();
				} else {
					logWarning("cannot get target maker!");
				}

				float distance = Utils.getDistance(footPos, targetPos);
				if(distance > 0.5f) {
					log("distance is too far... " + distance);
					return false;
				}

				Vector2 barPos = maker.getCenterBottomPos();
				barPos.y = BUILDING_ITEM_POS_Y;

				bBuildingItem = true;

				string guid = maker.dataobj.guid;
				gameScene.showCraftingItemPanel(buildingItem, barPos, guid, Const.CraftingItemType.BuildingItem, this.gameObject);

				BossItem.Type toolType = BossItem.Type.Unknown;
				// The item kind picks the tool and facing: a weapon faces left with a hammer, a
				// potion faces right with a stick, armor keeps its facing with a knife; other
				// kinds get no tool.
				switch(buildingItem.kind) {
				case Item.Kind.Weapon:
					changeDirection(false);
					toolType = BossItem.Type.Hammer;
					break;
				case Item.Kind.Armor:
					toolType = BossItem.Type.Knife;
					break;
				case Item.Kind.Potion:
					changeDirection(true);
					toolType = BossItem.Type.Stick;
					break;
				}

				if(toolType != BossItem.Type.Unknown) {
					if(holdingItem == null) {

						take();

						createHoldingTool(toolType);
						float interval = BUILDING_ITEM_INTERVAL;
						interval /= speed;
						// The swing interval is scaled by production speed and starts after
						// BUILDING_ITEM_DELAY.
						playHoldingWeaponAnim(interval, false, BUILDING_ITEM_DELAY);

					} 
					return true;
				} 

				logWarning("cannot find suitable tool.");

			} else {
				logWarning("cannot find target maker...");
			}
		}
		return false;
	}

	/// <summary>
	/// Reaches into gameScene without a null check, so it relies on being called in the shop scene;
	/// the panel is found through the maker for the item's kind.
	/// </summary>
	public void stopBuildingItem() {
		if(buildingItem != null) {
			ItemMakerSprite maker = gameScene.getItemMakerSpriteByItemKind(buildingItem.kind);
			if(maker != null) {
				string guid = maker.dataobj.guid;
				gameScene.hideCraftingItemPanel(guid);
			}
		}

		bBuildingItem = false;
		buildingItemPercent = 0;
		buildingItem = null;

		stopHoldingWeaponAnim();

		gameScene.weaponMaker.hideSpark();

		idle();
	}

	/// <summary>
	/// Also clears operatingEqs, so setOperatingEquipment must be called again before the next
	/// startCraftingItem.
	/// </summary>
	public void stopCraftingItem() {
		if(operatingEqs != null) {
			string guid = operatingEqs.dataobj.guid;
			gameScene.hideCraftingItemPanel(guid);
		}

		bCraftingItem = false;
		craftingItemPercent = 0;
		craftingItem = null;
		enchantAttrType = ItemAttr.Type.Unknown;

		stopHoldingWeaponAnim();

		operatingEqs = null;
		idle();
	}

	public void stopGatheringResource() {
		bGatheringRes = false;

		// The tool is put away only if one is held; the player then goes idle either way.
		if(holdingItem != null) {
			stopHoldingWeaponAnim();
			hideHoldingItem();
		}
		idle();
	}

	public void resetBuildingItemPercent() {
		buildingItemPercent = 0;
	}

	public bool hasBuildingItem() {
		return buildingItem != null;
	}

	public Item getBuildingItem() {
		return buildingItem;
	}

	public bool isBuildingItem() {
		return bBuildingItem;
	}

	public void startGatheringRes() {
		
		if(isUnityNull(targetObj)) {
			logWarning("there is no target object!");
			return;
		}

		face(targetObj);

		// if already started to gathering res but the target res sprite is changed
		if(bGatheringRes) {
			generateMatieral();
		}

		ResourceObject res = targetObj.GetComponent<ResourceObject>();
		if(res != null && res.amount > 0) {
			// A held item is reused; otherwise an axe for trees or a pickaxe for rocks is created.
			// bGatheringRes is set even when no tool matches.
			if(holdingItem == null) {
				ResourceObject.Type resType = res.type;
				BossItem.Type toolType = BossItem.Type.Unknown;
				if(resType == ResourceObject.Type.Tree) {
					toolType = BossItem.Type.Axe;
				} else if(resType == ResourceObject.Type.Rock) {
					toolType = BossItem.Type.Pickaxe;
				}

				if(toolType != BossItem.Type.Unknown) {
					take();
					createHoldingTool(toolType);
					playHoldingWeaponAnim(BUILDING_ITEM_INTERVAL);
				}
			}

			bGatheringRes = true;
		} else {
			logWarning("there is not resource!");
			idle();
		}
	}

	public void flee() {
		// bFlee is set before initWalkSpeed so the extra +1 factor applies; periodCall undoes it
		// after FLEE_DURATION.
		bFlee = true;
		fleeElaspedTime = 0;
		initWalkSpeed();
		playSpeedUpEffect();
		running();
		affectEffect(Effect.Type.Invisible, 4, 0);
		showSweatIcon();
	}

	public override void initWalkSpeed() {
		if(isValid) {
			float speed = STANDARD_SPEED;
			if(adventureScene != null) {
				float factor =  dataobj.getActualMoveSpeedFactor();
				// With a move speed factor of 1.0, fleeing gives 2.0, so 1.8 times 2 is 3.6 before
				// setWalkSpeed adds its bonuses.
				if(bFlee) factor += 1;
				speed = STANDARD_SPEED_ADVENTURE * factor;
			}
			setWalkSpeed(speed);
		}
	}

	public float getPickRadius() {
		float radius = 1;
		PlayerSkill.Type skillType = PlayerSkill.Type.Picker;
		PlayerSkill skill = PlayerSkill.getInstance(skillType);
        float bonus = skill.getEffectFactor();
		// The radius is 1 plus the Picker effect factor; a factor of 0.2 gives 1.2.
		radius = 1 + bonus;
		return radius;
	}

	public void initPickRadius() {
        PlayerSkill.Type skillType = PlayerSkill.Type.Picker;
		PlayerSkill skill = PlayerSkill.getInstance(skillType);
        float bonus = skill.getEffectFactor();
        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        Vector2 size = collider.size;
        // Width grows by the bonus and height by three times the bonus; a 0.2 factor makes width
        // 1.2 times and height 1.6 times the current collider size.
        size.x *= (1.0f + bonus);
        size.y *= (1.0f + (bonus * 3)); // higher a bit
        collider.size = size;
	}

	public override void setWalkSpeed(float speed) {
		PlayerSkill.Type skillType = PlayerSkill.Type.Adventurer;
		PlayerSkill skill = PlayerSkill.getInstance(skillType);
		float bonus = skill.getEffectFactor();
		// The Adventurer factor and SpeedAura points divided by 100 are added to the speed; 1.3
		// plus 0.1 plus 20 points gives 1.6.
		float actual = speed + bonus;

		float speedUpEffect = 0;
		if(dataobj != null && dataobj.hasEffect(Effect.Type.SpeedAura)) {
			Effect speedAura = dataobj.getEffect(Effect.Type.SpeedAura);
			speedUpEffect = (float)speedAura.workingPoints / 100;
			actual += speedUpEffect;
		}

		base.setWalkSpeed(actual);
	}

	protected override void onCantMove() {
		
		// The player stops and idles; in a shop scene the player also gets a growl and an error
		// sound.
		stop();
		idle();

		if(gameScene != null) {
			gameScene.growl("S_GROWL_CANT_MOVE");
			SoundManager.playError();
		}
	}

	public void comprehend() {
		// After 0.03 seconds the anim_comprehend child is created under specialIconsPanel, and the
		// level-up animation's callback destroys that child again.
		delayProcess(0.03f, ()=>{
			playLevelUpAnim(()=>{
				Transform thinkingAnimation = specialIconsPanel.transform.Find("anim_comprehend");
				if(thinkingAnimation != null) {
					Object.Destroy(thinkingAnimation.gameObject);
				}
			});
			SoundManager.play("comprehend_item");
			GameObject prefab = Resources.Load("Prefabs/anim_comprehend", typeof(GameObject)) as GameObject; 
			if(prefab != null) {
				GameObject obj = Instantiate (prefab);
				obj.name = "anim_comprehend";
				obj.transform.SetParent(specialIconsPanel.transform);
				obj.transform.localPosition = new Vector2(0, 0.13f);
				int canvasOrder = getCanvasSortingOrder();
				Utils.setSortingOrder(obj, canvasOrder+1);
			}
			if(gameScene != null) {
				gameScene.growl("S_GROWL_COMPREHEND_ITEM");
			}
		});
	}

	public override void hurt(int physicalDmg, int magicalDmg, MonsterSprite attacker, bool bCritical = false, bool bReflection = false) {

		// Damage only applies in adventure scenes.
		if(adventureScene == null) return;

		base.hurt(physicalDmg, magicalDmg, attacker, bCritical, bReflection);

		int playerMoney = GameData.instance.playerData.money;
		// The loss is 1% to 3% of money, cut off to whole numbers and capped at 500; 10,000 money
		// loses 100 to 300, and under 34 money both bounds are 0, so nothing drops.
		int minDecreasingMoneyAmount = (int)(playerMoney * 0.01f);
		int maxDecreasingMoneyAmount = (int)(playerMoney * 0.03f);

		int decreasingMoneyAmount = Utils.randomIntWithin(minDecreasingMoneyAmount, maxDecreasingMoneyAmount);
		if(decreasingMoneyAmount > MAX_DROP_MONEY) {
			decreasingMoneyAmount = MAX_DROP_MONEY;
		}

		// drop gold bag
		if(decreasingMoneyAmount > 0) {

			GameData.instance.playerData.decreaseMoney(decreasingMoneyAmount, false);
			adventureScene.showPlayerInfo();

			Gold gold = dropGold(decreasingMoneyAmount, 1.5f, 0.3f, 0.3f);
			if(gold != null) {
				// The dropped gold is half transparent and cannot be picked up for 3 seconds;
				// after that its trigger flag and full opacity are restored.
				gold.bAutoSetTriggerFlag = false;
				Utils.setOpacity(gold.gameObject, 0.5f);
				this.delayProcess(3, ()=>{
					gold.setTriggerFlag(true);
					Utils.setOpacity(gold.gameObject, 1.0f);
				});
			}
		}

		// Getting hit interrupts gathering, and the bloody mask flashes for 0.1 seconds.
		stopGatheringResource();

		if(adventureScene != null) {
			adventureScene.bloodyMask.SetActive(true);
			Utils.delayProcess(0.1f, ()=>{
				adventureScene.bloodyMask.SetActive(false);
			});
		}
	}

	public Gold bribe() {

		if(adventureScene == null) return null;

		int playerMoney = GameData.instance.playerData.money;
		// The bribe is 2% of money, cut off to a whole number and capped at 500; below 50 money it
		// is 0 and null is returned.
		int decreasingMoneyAmount = (int)(playerMoney * 0.02f);
		if(decreasingMoneyAmount > MAX_DROP_MONEY) {
			decreasingMoneyAmount = MAX_DROP_MONEY;
		}

		if(decreasingMoneyAmount > 0) {
			
			GameData.instance.playerData.decreaseMoney(decreasingMoneyAmount, false);
			adventureScene.showPlayerInfo();


			Gold gold = Gold.getInstance(decreasingMoneyAmount);
			if(gold != null) {

				gold.setTriggerFlag(false);
				gold.adventureScene = adventureScene;
				gold.transform.SetParent(adventureScene.getObjectLayer());

				gold.transform.localScale = new Vector2(0.5f, 0.5f);
				Sprite bribeSprite = Utils.getSpriteFromSheet("bribe");
				Utils.changeSprite(gold, bribeSprite);

				Vector2 pos = getFootPos();
				Vector2 boundary = Utils.getBoundarySize(gold);
				// Raising y by half the gold's height puts the bag's bottom at the player's feet.
				pos.y += boundary.y / 2;
				gold.transform.position = pos;

				gold.initSortingOrder(0);
				int order = getSortingOrder();
				// The bag is drawn 10 orders above the player and jumps toward the facing side;
				// its Human trigger type sets who can trigger it.
				Utils.setSortingOrder(gold, order+10);
				Const.Direction dir = bFaceRight ? Const.Direction.Right : Const.Direction.Left;
				gold.jumpByDirection(dir, 0.5f);
				gold.triggerType = TriggerableObject.TriggerType.Human;

				SoundManager.playJump();

				return gold;
			}
		}
		return null;
	}

	protected override Gold dropGold(int value, float jumpPower = 1.0f, float offsetXRange = 0.3f, float offsetYRange = 0.3f, bool bPlaySoundEffect = true) {
		Gold gold = base.dropGold(value, jumpPower, offsetXRange, offsetYRange, bPlaySoundEffect);
		if(gold != null) {
			// Gold that passes through here is marked as coming from the player.
			gold.bFromPlayer = true;
			return gold;
		}
		return null;

	}

	public static string getSkillName(Skill skill) {
		return Utils.getString("S_PLAYER_SKILL_1");
	}

	public override int increaseExp(int val, bool bSaveNonUsedExp = false) {
		// The base is always called with false for saving unused experience; then the player info
		// is refreshed in whichever scene is active.
		int expRemnant = base.increaseExp(val, false);
		if(adventureScene != null) {
			adventureScene.showPlayerInfo();
		} else if(gameScene != null) {
			gameScene.showPlayerInfo();
		}
		return expRemnant;
	}

	public override void levelUp() {
		base.levelUp();
		// Each level-up grants a skill point; in a shop scene the toolbar is refreshed.
		GameData.instance.increaseSkillPoints();
		if(gameScene != null) {
			gameScene.updateToolbar();
		}
	}

	public bool isAbleToEnchant() {
		Equipment enchanter = Equipment.getInstance(Equipment.Type.Enchanter);
		// Enchanting unlocks once the player's level reaches the enchanter's required level.
		return dataobj.level >= enchanter.reqLevel;
	}


	public void throwStone() {
		// Nothing is thrown when no enemy is detected; the hit callback runs only while the player
		// is still valid and the target is alive.
		MonsterSprite ms = detectEnemy();
		if(ms != null) {
			Vector2 handPos = getHandPos();
			Vector2 hitPos = ms.getHitPos();
			Bullet p = Bullet.getInstance(Bullet.Type.Stone, handPos, hitPos, this.gameObject, ms,  (aBullet)=>{
				if(isValid) {
					MonsterSprite target = aBullet.target;
					if(target != null && target.isAlive()) {
						if(attemptHit(target)) {
							// A hit deals 1 physical damage; non-boss targets then face a 5% roll,
							// split evenly into a 1 second stun or a 3 second taunt that makes
							// them target the player, so 2.5% each.
							target.hurt(1, 0, this);
							SoundManager.play("attack_punch");

							// stunned
							if(!target.dataobj.isBoss) {
								int stunnedChance = Utils.randomInt(100);
								if(stunnedChance < 5) {
									int chance = 50;
									if(Utils.chance(chance)) {
										target.affectEffect(Effect.Type.Stunned, 1, 0);
									} else {
										ms.affectEffect(Effect.Type.Taunt, 3, 0);
										ms.targetEnemy = this;
									}
								}
							}
						}
					}
				}
			});
			takeAndIdle(0.1f);
        }
	}

	/// <summary>
	/// Swings a hammer in 0.5 second steps until elapsedOperatingTime reaches 10, then destroys the
	/// held item and resets the counter.
	/// </summary>
	IEnumerator testing_startOperating() {
        
        take();

        float interval = 0.5f;

		if(holdingItem == null) {
			createHoldingTool(BossItem.Type.Hammer);
			playHoldingWeaponAnim(interval);
		}
		while(elapsedOperatingTime < 10f) {
			yield return new WaitForSeconds(interval);
			elapsedOperatingTime += interval;
		}
		if(holdingItem != null) {
			Object.Destroy(holdingItem);
			holdingItem = null;
		}
        elapsedOperatingTime = 0;
        yield return null;
	}

	protected override void afterJump() {
		base.afterJump();
		// Landing from a jump clears fog at the new position.
		removeFog();
	}

	public Trap createTrap() {
		// The trap is created at the player's feet, facing the same way as the player.
		return Trap.getInstance(getFootPos(), bFaceRight);
	}

	protected override void testing() {
		base.testing();
	}
}
