/*
 * Drives a monster sprite's movement, facing and drawing order, and its decisions once it arrives
 * somewhere in the shop, adventure, arena or a general scene. Every move goes through moveTo,
 * which sets bMoving, turns the sprite toward the target and hands the point to a PolyNavAgent.
 * onMove, onTurning, onArrive and onCantMove react to that movement. onArrive clears the move
 * flags, runs the arrival callbacks and then hands over to a scene-specific decide method. In the
 * shop, decideWhenArriveInShop browses racks, picks items, waits for service or checkout, and then
 * resumes the shop routine. Followers keep a boss, a followOffset slot and a pivotPos that random
 * wandering centres on, with -9999 marking "no position".
 */
using System;
using System.Collections;
using System.Collections.Generic; 

using UnityEngine; 

public partial class MonsterSprite : MyObject {
	/// <summary>
	/// Starts at Normal and moves the score up or down in enum steps for weapon familiarity, an
	/// empty slot, the level gap and quality. It then scales by mainAttrFactor, rounds and clamps
	/// to 1..5. Example of the final step: a raw value of 4 with factor 1.3 gives 5.2, which rounds
	/// to 5; with factor 1.4 it gives 5.6, which rounds to 6 and is clamped to Excellent.
	/// </summary>
	private Review.Score calculateReviewScore(Item purchasedItem) { 
		// scoring
		Review.Score score = Review.Score.Normal;

		// by attribute
		float multiplierByAttr = purchasedItem.mainAttrFactor;

		// count
		if (purchasedItem.kind == Item.Kind.Weapon) {
			Weapon weapon = (Weapon) purchasedItem;
			Monster.WeaponFamiliar v = dataobj.getWeaponFamiliar(weapon);
			if (v == Monster.WeaponFamiliar.Favorite) {
				score = Review.Score.Excellent;
			} else if (v == Monster.WeaponFamiliar.Terrible) {
				score = Review.Score.Poor;
			} 

			// Having no weapon equipped at all makes any weapon one step more welcome.
			if (dataobj.weapon == null) {
				score = score + 1; 
			}
		} else if (purchasedItem.kind == Item.Kind.Armor) {
			Armor armor = (Armor) purchasedItem; 
			// Same bonus per armor type, when the monster has nothing in that armor slot.
			if (dataobj.getArmor(armor.type) == null) { 
				score = score + 1;
			} 
		} 

		// by level
		int itemLevel = purchasedItem.level;
		// Potion levels count double against the monster's level.
		if (purchasedItem.kind == Item.Kind.Potion) {
			itemLevel = itemLevel * 2;
		}
		// Integer division groups the monster's level by tens. Example: level 35 gives 35/10+1 =
		// 4, so an item of level 2 (or a level-1 potion, doubled to 2) leaves a gap of 2 and costs
		// one step.
		int gap = dataobj.level/10 + 1 - itemLevel;
		if (gap >= 2) {
			score = score - 1; 
		}

		// by quality
		if (purchasedItem.quality == Item.Quality.Epic) {
			score = score + 2; 
		} else if (purchasedItem.quality == Item.Quality.Rare) { 
			score = score + 1; 
		}

		// final
		Review.Score fscore = (Review.Score) Mathf.RoundToInt((int) score*multiplierByAttr);
		// The clamp keeps attribute multipliers from pushing the score outside the 1..5 range of
		// review scores.
		if ((int) fscore > 5) {
			fscore = Review.Score.Excellent;
		} else if ((int) fscore < 1) {
			fscore = Review.Score.Poor;
		} 

		return fscore;
	} 

	/// <summary>
	/// Builds a review from the monster's type, style and display colour, stores it in GameData and
	/// tells the scene to refresh. A review scoring at least 4 may then trigger the
	/// learn-item-attribute event, but only when the player can enchant. An Excellent review wins
	/// on 12 of the 100 rolls; a Good one wins on 12/3 = 4.
	/// </summary>
	private void addReview(Review.Score score, string msg) {
		Review review = Review.getInstance(dataobj.type, dataobj.style, dataobj.getDisplayColor(), msg, score); 
		GameData.instance.addReview(review);

		gameScene.notifyReviewDataChanged();

		Player player = getPlayer(); 
		if (player != null && player.isAbleToEnchant() && (int) review.score >= 4) {
			int shuffle = Utils.randomInt(100);
			// 12 is a percentage threshold against a 0..99 roll; a Good
			// review gets a third of the chance an Excellent one gets.
			int needShuffle = 12;
			if (review.score == Review.Score.Good) {
				needShuffle = needShuffle/3;
			}

			if (shuffle < needShuffle) {
				gameScene.showLearnItemAttrEvent(dataobj.type);
			}
		}
	}

	/// <summary>
	/// A null item produces only a warning; no review is added.
	/// </summary>
	private void addReviewByItem(Review.Score score, Item item) {
		if (item != null) {
			string msg = Review.generateMessageByScoreAndItem(score, item);
			addReview(score, msg);
		} else {
			logWarning("item is null!");
		}
	}
	
	/// <summary>
	/// Picks the spawn area on the side the monster is heading, then walks to a random point inside
	/// it. Arrival there is handled later by onArrive.
	/// </summary>
	protected void leaving() {
		GameObject whereToSpawn = dataobj.bDirectionRight ? gameScene.rightSpawnArea : gameScene.leftSpawnArea;

		Vector2 pos = Utils.getRandomPosWithin (whereToSpawn); 
		moveTo(pos);
	}
		
	/// <summary>
	/// Pauses the shop routine and stands still for 2.5 seconds. Then it runs the callback and,
	/// unless told otherwise, resumes the routine. The callback always runs before the routine
	/// resumes.
	/// </summary>
	public void talking(Utils.MyCallback callback=null, bool bContinueAction=true) { 
		stopNextActionInShopRoutine();

		stop();
		idle();

		delayProcess(2.5f, delegate() {
			if (callback != null) { 
				callback.Invoke();
			}

			if (bContinueAction) {
				processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, false); 
			}
		});
	}
	
	/// <summary>
	/// Only a passer-by that has not yet visited is pulled in. Setting bVisistedShop makes this
	/// happen at most once per monster.
	/// </summary>
	public void turnBack() {
		if (isPassingBy() && !dataobj.bVisistedShop) {
			showEmotion(Emotion.Happy);
			SoundManager.play("invited", 0.3f, false); 
			dataobj.status = Monster.Status.Coming;
			dataobj.bVisistedShop = true;
		}
	} 
	
	/// <summary>
	/// Maps the companion index, modulo 8, to one of eight slots one unit from the boss. The four
	/// diagonals come first, then up, right, down and left. Example: index 9 gives 9 % 8 = 1, the
	/// right-up slot, so the ninth companion shares a slot with the second.
	/// </summary>
	public void initFollowOffset(int index) {
		followIndex = index; 
		float offsetLen = 1f;
		switch (index%8) {
		case 0:
			// left up
			followOffset.x = -offsetLen;
			followOffset.y = offsetLen;
			break;
		case 1:
			// right up
			followOffset.x = offsetLen;
			followOffset.y = offsetLen;	
			break;
		case 2:
			// right down
			followOffset.x = offsetLen;
			followOffset.y = -offsetLen;
			break;
		case 3:
			// left down
			followOffset.x = -offsetLen;
			followOffset.y = -offsetLen;
			break;
		case 4:
			followOffset.x = 0;
			followOffset.y = offsetLen;
			break;
		case 5:
			followOffset.x = offsetLen;
			followOffset.y = 0;
			break;
		case 6:
			followOffset.x = 0;
			followOffset.y = -offsetLen;
			break;
		case 7:
			followOffset.x = -offsetLen;
			followOffset.y = 0;
			break;
		} 
	}
		
	/// <summary>
	/// addCompanion returns the companion count, so the newest follower takes slot count-1.
	/// distanceFactor only scales the placement made here. Later follow moves use the plain offset
	/// from getFollowPos. A null boss is stored without registering anything.
	/// </summary>
	public void assignBoss(MonsterSprite aBoss, bool bSetPosition=true, float distanceFactor=1f) { 
		boss = aBoss;
		if (boss != null) {
			int count = boss.addCompanion(this);
			int index = count - 1;
			initFollowOffset(index);

			if (bSetPosition) {
				Vector2 pos = (Vector2) boss.transform.position + followOffset*distanceFactor;
				setFootPos(pos);
			}
		}
	}
	
	/// <summary>
	/// Acts only in adventure, for a monster whose boss is the player while the Follow command is
	/// active. The monster must also be free, with no enemy target, not controlling, and able to
	/// act and move. The follow move is delayed by PERIOD_CALL_INTERVAL and uses a small random
	/// jitter.
	/// </summary>
	public void onPlayerMoving() { 
		Player player = getPlayer();

		// if monster
		if (adventureScene != null && player != null && dataobj.isMonster(true)
					&& boss == player) {
			Const.Command command = adventureScene.getCommand();
			if (command == Const.Command.Follow && targetEnemy == null && 
						!bControlling && isActionable && isMovable) {
				delayProcess(PERIOD_CALL_INTERVAL, delegate() {
					float offsetFactor = 0.02f;
					followBoss(offsetFactor); 
				}); 
			}
		}
	}
	
	/// <summary>
	/// Switching to Hold pins the pivot to the current spot, so moveRandom wanders around where the
	/// monster stopped.
	/// </summary>
	public void onCommandChange() {
		// if monster
		if (adventureScene != null && dataobj.isMonster(true)) { 
			Const.Command command = adventureScene.getCommand();
			if (command == Const.Command.Hold) {
				resetPivotPos();
			}
		} 
	}

	public void resetPivotPos() {
		this.pivotPos = transform.position; 
	}
	
	/// <summary>
	/// Returns the -9999 sentinel when there is no boss. moveRandom treats a pivot at or below that
	/// value as unset.
	/// </summary>
	private Vector2 getFollowPos() { 
		if (boss != null) {
			return (Vector2) boss.transform.position + followOffset; 
		} else {
			logWarning("there is no boss to follow!");
			return new Vector2(-9999f, -9999f);
		}
	}

	/// <summary>
	/// pivotPos is set to the exact slot before the jitter is added, so later wandering centres on
	/// the formation slot and not on the jittered point. The jitter adds a random whole-number step
	/// scaled by offsetFactor on each axis. A factor of 0 or less moves exactly to the slot.
	/// </summary>
	private void followBoss(float offsetFactor=0.02f) {
		Vector2 pos = getFollowPos(); 
		pivotPos = pos;

		if (offsetFactor > 0) { 
			float x = Utils.randomIntWithin(-5, 5) * offsetFactor; 
			float y = Utils.randomIntWithin(-5, 5) * offsetFactor;
			pos.x += x;
			pos.y += y;
		}

		moveTo(pos);
	}

	public bool isMoving() {
		return bMoving;
	}

	/// <summary>
	/// Does nothing while a move is in progress. Otherwise it steps from pivotPos, when set, or
	/// from the current foot position. Each axis moves by a random whole number times factor, so
	/// the default 0.2 gives 0.2-unit steps.
	/// </summary>
	public void moveRandom(float factor = 0.2f) {  
		if (!bMoving) {
			Vector2 pos = getFootPos();
			if (pivotPos.x > -9999 && pivotPos.y > -9999) {
				pos = pivotPos; 
			}  

			Vector2 newPos = Vector2.zero;
			float x = Utils.randomIntWithin(-5, 5) * factor; 
			float y = Utils.randomIntWithin(-5, 5) * factor;
			newPos.x = pos.x + x; 
			newPos.y = pos.y + y;
			moveTo(newPos);
		}
	} 

	/// <summary>
	/// The arena centre is fixed at (0, 1.3). The monster moves only when more than 2 units away,
	/// and the return value reports whether a move started.
	/// </summary>
	public bool moveToArenaCenter() {
		bool bMoved = false;

		Vector2 pos = getFootPos();
		Vector2 centerPos = new Vector2(0, 1.3f);
		float dist = Utils.getDistance(pos, centerPos);
		if (dist > 2f) {
			moveTo(centerPos);
			bMoved = true;
		} 

		return bMoved;
	}

	/// <summary>
	/// Aims half a unit short of the target's foot position, on the side facing this monster, with
	/// a vertical jitter of randomInt(10)*0.1 - 0.5. It then caps the step at one unit. Example: me
	/// at (0,0), target at (3,0) gives (2.5, r), which is farther than 1, so the result is the
	/// point one unit along that line. An invalid sprite or a null target yields the -9999
	/// sentinel.
	/// </summary>
	protected Vector2 getTargetMonsterNearPos(MonsterSprite target) {
		Vector2 pos = new Vector2(-9999f, -9999f);
		if (!isValid) {
			return pos;
		} 
		
		if (target == null) {
			logWarning("target monster is null!!");
			return pos;
		}

		Vector2 myPos = getFootPos();
		pos = target.getFootPos(); 
		if (pos.x > myPos.x) {
			pos.x -= 0.5f;
		} else {
			pos.x += 0.5f;
		}

		float r = Utils.randomInt(10) * 0.1f - 0.5f;
		pos.y += r;

		float dist = Utils.getDistance(myPos, pos);
		if (dist > 1) {
			pos = Utils.getPosBetween2PosByDistance(myPos, pos, 1); 
		} 

		return pos;
	}

	/// <summary>
	/// Within 0.5 units the monster counts as already there. No move starts and so onArrive never
	/// fires, which is why the shop decision is called directly here.
	/// </summary>
	public virtual void moveToEquipment(EquipmentSprite eqs, bool bOperate=false) {
		if (eqs == null) {
			logWarning("the passed equipment variable is null!");
			return;
		}

		Vector2 pos = bOperate ? eqs.getOperatePos() : eqs.getVisitPos();

		Vector2 myPos = getFootPos();
		float dist = Utils.getDistance(myPos, pos); 

		if (dist > 0.5f) {
			moveTo(pos);	
		} else {
			decideWhenArriveInShop();
		} 
	}
		
	/// <summary>
	/// Offsets from transform.position and not from the foot position; the z value is dropped when
	/// passed to moveTo.
	/// </summary>
	public void moveByDistance(float dx, float dy) { 
		Vector3 pos = transform.position;
		pos.x += dx;
		pos.y += dy;
		moveTo(pos);
	}
	
	public void moveTo(float x, float y) { 
		moveTo(new Vector2(x, y));
	}
	
	/// <summary>
	/// movingDuration and tmpArriveCB are reset before the checks, so even a refused move replaces
	/// any earlier one-shot callback. Returns true only when the agent accepts the destination. A
	/// purely vertical move keeps the current facing.
	/// </summary>
	public virtual bool moveTo(Vector2 endPos, TmpArriveDelegate callback=null) { 
		movingDuration = 0;
		tmpArriveCB = callback;

		if (!isActionable || !isMovable) {
			return false;
		}
	
		Vector2 curMyPos = getFootPos();

		// set moving position
		orgMovePos = endPos;

		// set flag
		bMoving = true;

		// change flip
		if (endPos.x != curMyPos.x) {
			changeDirection(endPos.x > curMyPos.x);
		}

		// move
		PolyNavAgent agent = GetComponent<PolyNavAgent>();
		if (agent != null) { 
			// The agent is stopped before the new destination is set, replacing any path in
			// progress.
			agent.Stop(); 
			if (agent.SetDestination(endPos)) {
				return true;
			}
		} else {
			logError("cannot get the PolyNavAgent object!!!"); 
		}

		return false;
	}
	
	/// <summary>
	/// Only a charging monster deals contact damage, and only to attackable monsters on the
	/// opposite side. The victim's collider is turned off and restored after 1 second, so one
	/// charge does not hit the same monster again within that time. The damage is five times the
	/// normal physical damage.
	/// </summary>
	protected virtual void OnTriggerEnter2D(Collider2D other) {
		if (bCharging) {
			MonsterSprite ms = other.GetComponent<MonsterSprite>();
			if (ms != null && ms.bEnemy != bEnemy && ms.isAttackable) {
				ms.disableCollider();
				ms.restoreColliderAfter(1f);

				int damage = dataobj.calculatePhysicalDamage(ms.dataobj) * 5;
				ms.hurt(damage, 0, this, false, false);
				ms.knockback(transform.position, false); 
				SoundManager.play("hit2", 0f, false);
			} 
		}
	}

	/// <summary>
	/// Only the bInvincible flag and an optional shine effect change here.
	/// </summary>
	protected void becomeInvincible(bool bPlayAnim=false) { 
		bInvincible = true;
		if (bPlayAnim) {
			shine(0.2f);
		}
	}
	
	protected void becomeNonInvincible(bool bPlayAnim=false) { 
		bInvincible = false;
		if (bPlayAnim) {
			stopShine();
		}
	}

	/// <summary>
	/// Clears the move and click flags and stops the cached agent. It does not change the
	/// animation, so callers such as talking call idle afterwards.
	/// </summary>
	public virtual void stop() { 
		bClicking = false;
		bMoving = false;

		if (_agent != null) {
			_agent.Stop();
		}
	}
	
	public void face(MonsterSprite another) {
		if (isValid && another != null) {
			face(another.gameObject);
		}
	}
	
	/// <summary>
	/// When the x positions are equal, bRight is false and the sprite faces left.
	/// </summary>
	public void face(GameObject gobj) {
		if (isValid) {
			Vector3 myPos = transform.position;
			Vector3 otherPos = gobj.transform.position;
			bool bRight = otherPos.x > myPos.x;
			changeDirection(bRight);
		}
	}

	/// <summary>
	/// Works only when the facing actually changes: right is a 180° turn about Y, left is 0°. A
	/// visible dialogue's Message child has its local x negated. The money eyes are moved and
	/// mirrored, sitting 0.15 higher on bosses.
	/// </summary>
	public void changeDirection(bool bRight) {
		if (isValid && bRight != bFaceRight) {
			bFaceRight = bRight;
			float angle = bFaceRight ? 180 : 0;
			transform.rotation = Quaternion.Euler(0f, angle, 0.0f);	

			// if dialogue
			if (dialogue != null && dialogue.activeInHierarchy) {
				Transform message = dialogue.transform.Find("Message");
				if (message != null) {
					Vector3 pos = message.localPosition;
					pos.x = pos.x * -1;
					message.localPosition = pos;
				}
			}
			
			// if money eyes
			if (moneyEyes != null) {
				float y = (dataobj != null && dataobj.isBoss) ? 
						  0.15f : 0;
				if (bRight) {
					moneyEyes.transform.localPosition = new Vector2(-0.15f, y);
					moneyEyes.transform.localScale = new Vector3(-1f, 1f, 1f);
				} else {
					moneyEyes.transform.localPosition = new Vector2(0f, y); 
					moneyEyes.transform.localScale = new Vector3(1f, 1f, 1f);	
				}
			}
		}
	}

	// can be overrided
	public virtual void initWalkSpeed() { 
		// Speed starts at 1. In the shop a rushing monster walks at 3. In an adventure battle, a
		// non-NPC walks at 1.5 times its move factor, doubled for Chargers or times 1.5 for
		// bosses. Example: a boss with factor 1 walks at 2.25. Any other scene keeps 1.
		if (isValid) {
			float speed = 1f;
			if (gameScene != null) { // in shop
				if (dataobj.bRush) {
					speed *= 3f;
				}
			} else if (isInBattleScene() && !bNPC) { // in adventure
				float factor = dataobj.getActualMoveSpeedFactor();
				speed = 1.5f*factor; // get faster than in shop

				// boss monster is still slower
				if (dataobj.enemyType == Monster.EnemyType.Charger) {
					speed *= 2;
				} else if (dataobj.isBoss) {
					speed *= 1.5f;
				}
			}
			setWalkSpeed(speed); 
		}
	}
	
	public virtual void setWalkSpeed(float speed) { 
		if (isValid) {
			// Assumes a PolyNavAgent is attached; unlike moveTo there is no null check.
			PolyNavAgent agent = GetComponent<PolyNavAgent>();
			agent.maxSpeed = speed;
		}
	} 
    
    protected virtual void onTurning(Vector2 pos) {
		// change face orientation
		if (isValid) {
			// Faces toward the agent's next path point, not the final destination, so the sprite
			// turns at each corner of the path.
			Vector2 nextPos = _agent.nextPoint;
			changeDirection(nextPos.x > pos.x);
		}
	}

	protected virtual void onMove() { 
		walk();

		// change face orientation
		if (_agent != null) {
			Vector2 pos = _agent.position;
			Vector2 nextPos = _agent.nextPoint; 
			changeDirection(nextPos.x > pos.x);
		}
	} 
	
	/// <summary>
	/// Order matters here. Flags and charge state are cleared first, so the callbacks and decide
	/// methods see a stopped monster. The permanent onArriveCB runs before the one-shot
	/// tmpArriveCB, which is cleared so it fires only once. The battle check comes first, so a
	/// non-NPC in a battle scene never reaches the shop or general decisions.
	/// </summary>
	protected virtual void onArrive() {
		// set flag 
		bMoving = false;

		// if charging
		if (bCharging) {
			bWillCharge = false;
			bCharging = false;

			becomeNonInvincible(true);
			disableCollider();
			removeChargePath();
			initWalkSpeed();
			resetMaterial();
		}

		// if controlling (repairing or upgrading, etc)
		if (bControlling) {
			bControlling = false; 
			// Marks that the interrupted action should be processed again.
			bReProcessAction = true;

			if (adventureScene != null) {
				if (dataobj.isHuman(false)) {
					adventureScene.onHumanPickedBribe();
				} else if (dataobj.isMonster(false) && adventureScene.bTutorialEnabled) {
					adventureScene.clearIndicators();
					adventureScene.showTutorial(158);
				}
			}
		} 

		// idle
		idle();

		// set order 
		initSortingOrder(0);

		// do something
		if (onArriveCB != null) {
			onArriveCB(this);
		} 

		if (tmpArriveCB != null) {
			tmpArriveCB(this);
			tmpArriveCB = null;
		}
		
		if (isInBattleScene() && !bNPC) {	
			decideWhenArriveInAdventure();
		} else if (gameScene != null) {
			decideWhenArriveInShop();
		} else if (myScene != null) {
			decideWhenArriveInGeneralScene();
		}
	}

	protected virtual void decideWhenArriveInAdventure() {}
	
	/// <summary>
	/// Leaves at once while the monster cannot act or is already waiting for a response. bRet
	/// records whether a delayed step now owns the next action. If not, the shop routine is resumed
	/// at the end.
	/// </summary>
	protected virtual void decideWhenArriveInShop() {
		if (!isActionable || bWaitingResponse) {
			return;
		}

		bool bRet = false;

		// face the equipment
		if (targetEquipment != null) {
			face(targetEquipment.gameObject);
		}

		if (isShopping()) { 
		    // Non-rack equipment gets a 0.1–0.3 second pause. For racks the wait covers 1–2
		    // seconds plus 2.5 seconds of thinking, halved for a rushing monster, then 2–4 seconds
		    // more, halved again. Example, rushing: 1.5 + 2.5 = 4, halved to 2, plus 3 = 5, halved
		    // to 2.5 seconds.
		    if (targetEquipment != null && targetEquipment.dataobj.isAbleToBeVisited()) { 
				face(targetEquipment.gameObject);

				float waitSec = Utils.randomWithin(0.1f, 0.3f);
				if (targetEquipment.isRack()) {
					waitSec = Utils.randomWithin(1f, 2f);

					// think about what to buy 
					delayProcess(waitSec, delegate() {
						thinkSerially(2.5f);
					}); 
 
					// process browseItems() function
					waitSec += 2.5f;	

					if (dataobj.bRush) {
						waitSec = waitSec / 2;
					}
					
					// make some time to decide
					waitSec += Utils.randomWithin(2f, 4f);

					if (dataobj.bRush) {
						waitSec = waitSec / 2;
					}
				}

				// The delayed step re-checks targetEquipment, because it may be cleared during the
				// wait.
				delayProcess(waitSec, delegate() {
					// stop thinking
					hideThinkingBubble();

					if (targetEquipment == null) {
						logWarning("should not happen this!!");
						return;
					}

					// add browsed equipment
					if (!browsedEquipments.Contains(targetEquipment)) {
						browsedEquipments.Add(targetEquipment);
					}

					if (targetEquipment.isRack()) {
						RackSprite rs = (RackSprite) targetEquipment;
						if (dataobj.isThief()) {
							stealItem(rs);
						} else {
							// Works on a copy because choosing an item removes it from the rack's
							// own list inside addChosenItem.
							List<Item> browsedItems = new List<Item>(rs.getItems());
							Item.Kind acceptableItemKind = rs.getAcceptableItemKind();

							// browse and choose item if existed
							Item pickedItem = browseItems(browsedItems, acceptableItemKind); 
							if (pickedItem != null) {
								bool bSucceed = addChosenItem(pickedItem);
								if (bSucceed) {
									// A vending machine checks the item out immediately, so it
									// leaves chosenItems straight away. The package is hidden once
									// nothing is left.
									if (targetEquipment.isVendingMachine()) {
										processCheckout(pickedItem);

										// remove this chosen item
										dataobj.chosenItems.Remove(pickedItem);	
										if (dataobj.chosenItems.Count == 0) {
											hidePackage();
										}

										// reset taretEquipment
										targetEquipment = null;
									} else {
										SoundManager.play("choose_item", 0.3f, false);
									}
								}
							}
						}

						// reset taretEquipment
						targetEquipment = null;
							
						// After any rack visit, bought or not, the target is cleared and the
						// routine moves on.
						processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true); 
					} else if (targetEquipment.dataobj.isAbleToBeWaited()) {
						if (!bWaitingResponse && !bHasResponsed) {
							Sprite iconSprite = null;
							switch (targetEquipment.dataobj.type) { 
							case Equipment.Type.Enchanter:
								iconSprite = Utils.getSpriteFromSheet("icon_enchant_item", null);
								break; 
							case Equipment.Type.Repairer:
							case Equipment.Type.AdvanceRepairer:
								iconSprite = Utils.getSpriteFromSheet("icon_repair_item", null);
								break; 
							case Equipment.Type.Upgrader: 
								iconSprite = Utils.getSpriteFromSheet("icon_upgrade_item", null);
								break;
							case Equipment.Type.OperatingTable:
								iconSprite = Utils.getSpriteFromSheet("icon_change_face", null);
								break;
							}

							// The waiting flag is set only if the prompt actually appeared. No
							// routine step is queued here, so the monster stays until it gets a
							// response.
							if (showWaitingResponse(iconSprite)) {  
								bWaitingResponse = true;
							}
						} else {	
							log("already waiting for response...");
						}
					} else if (targetEquipment.dataobj.isAbleToBeOperated()) {
						processOperating();
					}
				});

		        bRet = true;
		    }
		} else if (dataobj.status == Monster.Status.CheckOut) {
			// At checkout the waiting prompt is shown once. Repeated arrivals while waiting only
			// log.
			if (!bWaitingResponse && !bHasResponsed) {
				bRet = showWaitingCheckout(); 
				if (bRet) {
					bWaitingResponse = true;
				}
			} else {
				log("already waiting for checkout...");
			}
		}
		
		if (!bRet) {
			processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true); 
		}
	} 

	/// <summary>
	/// In a general scene the monster is removed through onRemoveCB once it reaches a spawn area.
	/// </summary>
	protected virtual void decideWhenArriveInGeneralScene() {
		if (myScene.isMonsterOnTheSpawnArea(this)) {
			if (onRemoveCB != null) {
				onRemoveCB(this); 
			}
		}
	}
	
	/// <summary>
	/// Succeeds only when the monster's spending money covers the price and its level meets the
	/// requirement. Example: tmpMoney 100 and price 80 leave 20. The money is deducted at
	/// selection, before checkout. The item is taken off its rack, whose display is refreshed, or
	/// out of the stash when it has no rack.
	/// </summary>
	public bool addChosenItem(Item item) {
		int price = item.getAcutalPrice();
		int minLevel = item.getRequiredLevel();
		if (dataobj.tmpMoney >= price && dataobj.level >= minLevel) {
			// subtract fee first
			dataobj.tmpMoney -= price;
		
			// put this item to chosen item
			dataobj.chosenItems.Add(item);

			// to set a flag 
			dataobj.bDidShopping = true;

			if (item.rack != null) {
				RackSprite rs = gameScene.findRackSpriteByData(item.rack);

				// remove this from the rack object
				item.rack.removeItem(item);
				item.rack = null;

				// update the rack display 
				if (rs != null) {
					rs.updateDisplay();  
				}
			} else {
				GameData.instance.removeStashItem(item);
			}

			// show package
			showPackage(); 

			return true;
		}

		logWarning("money or level is not enough");
		return false;
	}
	 
	protected virtual void onCantMove() {
		logWarning("can't move!!!!!!!!!!!!!!!!!!");
		stop();
		idle();

		if (gameScene != null) {
			// Up to three retries: the monster complains, the target blinks, and the shop routine
			// is retried after 4.5 seconds. On the next failure the counter resets, the chosen
			// items are dropped, and the monster is set to Leaving and handed straight to the shop
			// decision.
			if (cantMoveRetry < 3) {
				// retry to move to
				cantMoveRetry ++;

				if (targetEquipment != null) {
					string name = targetEquipment.dataobj.getName();
					string msg = Utils.getString("S_SPEAK_CANT_MOVE_TO", name);
					speak(msg, 1f, true, 2.5f);
					targetEquipment.blink();
				} else {
					speak("S_SPEAK_CANT_MOVE_THERE", 1f, true, 2.5f);
				}

				float interval = 4.5f;
				delayProcess(interval, delegate() {
					processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true);
				});
			} else {
				cantMoveRetry = 0;

				// drop all items & set status to "leaving"
				dropAllChosenItems(); // drop all items
				hidePackage();
				showEmotion(Emotion.Disappoint);
				SoundManager.play("disappoint", 0f, false);
				dataobj.status = Monster.Status.Leaving;

				// let him/her to leave directly
				decideWhenArriveInShop();
			}
		} else if (adventureScene != null) {
			if (bCharging) {
				// next charging point 
				chargePos = Utils.getPosBetween2Pos(getFootPos(), chargePos, 0.5f);
				chargeTo(chargePos);
			} else { 
				List<Building> bldgs = adventureScene.getBuildings();
				float minDist = 999999f;
				Vector2 myPos = getFootPos();
				Building targetBldg = null;

				// Picks the nearest building whose centre-bottom is less than 1 unit away. It hits
				// that building for random base damage plus every elemental damage; if none is
				// close enough, nothing happens.
				foreach (Building bldg in bldgs) {
					Vector2 pos = bldg.getCenterBottomPos();
					float dist = Utils.getDistance(myPos, pos);
					if (dist < 1f && dist < minDist) {
						minDist = dist;
						targetBldg = bldg;
					}
				}

				if (targetBldg != null) {
					int damage = Utils.randomIntWithin(dataobj.getActualMinDamage(), dataobj.getActualMaxDamage());
					damage += dataobj.fireDmg + dataobj.iceDmg + dataobj.lightningDmg + dataobj.poisonDmg;
					targetBldg.hurt(damage);

					// play sound
					takeAndIdle(0.2f);
					SoundManager.play("hit2", 0, true);
				}
			}
		}
	}

	/// <summary>
	/// The running sprite replaces the legs, and unRunning swaps them back.
	/// </summary>
	public void running() {
		if (runningSprite != null) {
			runningSprite.SetActive(true);
		}

		if (legs != null) {
			legs.SetActive(false);
		}
	}
	
	public void unRunning() { 
		if (runningSprite != null) {
			runningSprite.SetActive(false);
		}

		if (legs != null) {
			legs.SetActive(true);
		}
	}
	
	public override int initSortingOrder(int offset=1) {
		return base.initSortingOrder(offset);
	} 

	/// <summary>
	/// Lays every part out relative to z. Example with z = 10: body and legs 10/11, with legs on
	/// top while walking. Head, hands and running sprite are 12, custobj 13, dead face and canvas
	/// 14, icons, effect panel and shield 15, shadow -90 and dead shadow -190.
	/// </summary>
	public override void setSortingOrder(int z) {
		// The old order must be read before the canvas changes, because the effect offsets are
		// measured against it.
		int oriZ = getSortingOrder();
		
		if (head != null) {
			Utils.setSortingOrder(head, z+2);
		}

		if (hands != null) { 
			Utils.setSortingOrder(hands, z+2);
		}

		if (deadFace != null) {
			Utils.setSortingOrder(deadFace, z+4);
		}

		if (shadow != null) {
			Utils.setSortingOrder(shadow, z-100);
		}

		if (deadShadow != null) {
			Utils.setSortingOrder(deadShadow, z-200);
		}
		
		if (runningSprite != null) {
			Utils.setSortingOrder(runningSprite, z+2);
		}
		
		if (custobj != null) {
			Utils.setSortingOrder(custobj, z+3);
		}
		
		if (legs != null && body != null) {
			if (animStatus == AnimStatus.Walk) { 
				Utils.setSortingOrder(legs, z+1);
				Utils.setSortingOrder(body, z);
			} else {
				Utils.setSortingOrder(legs, z);
				Utils.setSortingOrder(body, z+1);
			}	
		}   
		
		// the order in canvas
		canvas.sortingOrder = z + 4;  
		foreach (Transform child in canvas.transform) { 
			Utils.setSortingOrder(child.gameObject, canvas.sortingOrder);
		}
 
		// special icons
		foreach (Transform child in specialIconsPanel.transform) {
			Utils.setSortingOrder(child.gameObject, canvas.sortingOrder+1);
		}

		// effects
		Utils.setSortingOrder(effectPanel, canvas.sortingOrder+1); 
		foreach (Transform child in effectPanel.transform) { 
			int offset = 0;
			Renderer renderer = child.GetComponent<Renderer>();
			if (renderer != null) {
				// Effects keep their distance from the monster. Example: an effect at 20 with an
				// old order of 10 gets offset 10, so it moves to z+10. An effect without a
				// renderer goes to z+5.
				offset = renderer.sortingOrder - oriZ;
			} else {
				offset = 5;
			}
			Utils.setSortingOrder(child.gameObject, z + offset);

			// handle child in effect too
			foreach (Transform eftChild in child.transform) {  
				Utils.setSortingOrder(eftChild.gameObject, z + offset+1);
			}
		}
   
		// stuff
		if (stuffPanel != null) {
			// Stuff goes one above the hands' new order, which is z+3 when hands exist.
			int maxZ = Utils.getSortingOrder(hands);
			foreach (Transform child in stuffPanel.transform) {  
				Utils.setSortingOrder(child.gameObject, maxZ+1);
			}
		}

		// magical shield
		if (magicalShield != null) {
			Utils.setSortingOrder(magicalShield, canvas.sortingOrder+1);
		} 
	}

	public override int getSortingOrder() {
		if (canvas != null) {
			return canvas.sortingOrder - 4;
		}
		return 0;
	}
	
	public int getCanvasSortingOrder() {
		if (canvas != null) {
			return canvas.sortingOrder;
		}
		return 0;
	}

	public void setColor(Color color) {
		if (head != null) {
			Utils.setColor(head, color);
		}

		if (body != null) {
			Utils.setColor(body, color);
		}

		if (hands != null) {
			Utils.setColor(hands, color);
		}

		if (legs != null) {
			Utils.setColor(legs, color);
		}

		if (custobj != null) {
			Utils.setColor(custobj, color);
		} 
	}

	public void setColorFx(Color color) {
		if (head != null) {
			Utils.setFxColorRGB(head, color);
		}
		
		if (body != null) {
			Utils.setFxColorRGB(body, color);
		}
		
		if (hands != null) {
			Utils.setFxColorRGB(hands, color);
		}
		
		if (legs != null) {
			Utils.setFxColorRGB(legs, color);
		}
		
		if (custobj != null) {
			Utils.setFxColorRGB(custobj, color);
		} 
	}

	public void removeColorFx() {
		if (head != null) {
			Utils.removeFxColorRGB(head);
		}
		
		if (body != null) {
			Utils.removeFxColorRGB(body);
		}
		
		if (hands != null) {
			Utils.removeFxColorRGB(hands);
		}
		
		if (legs != null) {
			Utils.removeFxColorRGB(legs);
		}
		
		if (custobj != null) {
			Utils.removeFxColorRGB(custobj);
		} 
	}
	
	/// <summary>
	/// The eighth increment freezes the monster. The cap then stops further counting until
	/// resetFreezeCount runs. Fake and invincible monsters are never counted.
	/// </summary>
	public void increaseFreezeCount() {
		if (!bFake && !bInvincible) {
			if (freezeCount < 8) {
				freezeCount ++;
				if (freezeCount >= 8) {
					freeze();
				}
			}
		}
	}
	
	public void resetFreezeCount() {
		freezeCount = 0;
	}
	
	/// <summary>
	/// A timed potion is refused while another timed potion is still working; instant potions are
	/// always accepted. The true result only means the routine was started, since the routine
	/// checks the potion again.
	/// </summary>
	public bool drink(Potion pt) { 
		if (pt.effectTime > 0 && dataobj.workingPotion != null) { 
			return false;
		} 

		StartCoroutine(processDrinkRoutine(pt)); 
		return true;
	}
	
	/// <summary>
	/// The monster is made invincible, deactivated and stopped before the effect is applied, so
	/// nothing interrupts the drink. Invincibility ends after 0.5 seconds and idle follows 0.5
	/// seconds later. Reactivation happens here only when the potion plays no animation of its own.
	/// </summary>
	private IEnumerator processDrinkRoutine(Potion pt) {
		if (pt != null && pt.isAvailable && isActionable) {
			becomeInvincible();

			deactivate(); 
			stop(); 

			pt.affectEffectWithMonster(this); 
			take(); 
			hideDialogue();

			PotionSprite ps = createHoldingPotion(pt); 
			if (ps != null) {
				int angle = bFaceRight ? 30 : -30;
				ps.transform.Rotate(Vector3.forward*angle);
			}

			playSoundEffect("drink");

			if (pt.hp > 0) {
				showFlyingRestoredHp(pt.hp);
				showHealthBar(true);
			}

			if (pt.mp > 0) {
				showFlyingRestoredMp(pt.mp);
			}

			// Only timed potions are kept as workingPotion, which is what drink checks to refuse a
			// second timed potion.
			if (pt.effectTime > 0) {
				dataobj.workingPotion = pt;
			}

			dataobj.removePotion(pt);

			// response: update info panel
			if (adventureScene != null) {
				adventureScene.showMonsterInfoPanel();
			} else if (arenaScene != null) {
				arenaScene.showMonsterInfoPanel(bEnemy);
			} 

			yield return new WaitForSeconds(0.5f); 
			becomeNonInvincible();

			yield return new WaitForSeconds(0.5f); 
			idle();

			if (!pt.willPlayAnimation()) {
				shouldReactivate();
			}
		}
	} 
	
	public void showFlyingDamage(int val) {
		// Shows the damage number only when the current scene has damage text turned on.
		if (myScene != null && myScene.bShowDamageText) {
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingDamage(val, pos);
    	}
	}
}
