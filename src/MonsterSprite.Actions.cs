/*
 * Drives a monster's behaviour through coroutine loops and supplies the points on its body that
 * effects and movement use. reProcessNextActionRoutine picks one loop by scene: the battle AI loop
 * (stand, wander, special action, potion, skill, magic, attack or chase, then command-driven
 * movement), the shop loop (advance the shop status, then act on it), or the general-scene loop.
 * Each loop's IEnumerator is kept in a field so it can be stopped before a new one starts.
 * processDetectRoutine restarts the monster when a loop stops calling resetDetectNoActionCount.
 * Position helpers offset the transform position by localScale.x, and magic cooldowns live in
 * magicCdDic.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public partial class MonsterSprite : MyObject {

	/// <summary>
	/// processDetectRoutine ticks once per second and needs the count to exceed 3, so a restart
	/// comes on the fourth tick without a reset.
	/// </summary>
	protected const int NO_ACTION_DETECT_THRESHOLD = 3;
	/// <summary>
	/// The count only rises while bInvincible is true, so the forced exit comes on the sixth such
	/// tick.
	/// </summary>
	protected const int INVINCIBLE_DETECT_THRESHOLD = 5;

	/// <summary>
	/// Example: with a base of 10, rush, a Calm factor of 0.2 and 1 second already waited, this
	/// gives 10 / 2 = 5, then 5 * 1.2 = 6, then 6 - 1 = 5. The result is zero or negative once
	/// elapsedWaitingTime passes the scaled time.
	/// </summary>
	private float getWaitingRemainTime() {
		float waitTime = WAIT_RESPONSE_TIME;
		if (dataobj.bRush) {
			waitTime /= 2f;
		}
		PlayerSkill.Type skillType = PlayerSkill.Type.Calm;
		PlayerSkill skill = PlayerSkill.getInstance(skillType);
		float factor = 1f + skill.getEffectFactor();
		waitTime *= factor;
		waitTime -= elapsedWaitingTime;
		return waitTime;
	}

	/// <summary>
	/// Must be run with StartCoroutine. After the remaining wait it gives up: it clears the waiting
	/// state, leaves a review, waits for it to show, runs the callback, and then restarts the shop
	/// loop.
	/// </summary>
	private IEnumerator scheduleCancelWaiting(Utils.MyCallback callback = null) {

		float delay = getWaitingRemainTime();
		yield return new WaitForSeconds(delay);
		bWaitingResponse = false;
		elapsedWaitingTime = 0;

		showEmotion(Emotion.Disappoint);
		SoundManager.play("disappoint", 0f);

		if (targetEquipment != null) {
			// The seat is cleared only if this monster still holds it, so another monster's claim
			// on the same equipment is left alone.
			if (targetEquipment.occupiedMonster == this) {
				targetEquipment.occupiedMonster = null;
			}
			targetEquipment = null;
		}

		// add a bad review when the monster gave up waiting
		Review.Score score = Review.Score.Bad;
		// A rushing customer leaves the Poor score, and any other customer leaves Bad.
		if (dataobj.bRush) {
			score = Review.Score.Poor;
		}
		string msg = Review.generateMessageByNoCheckoutScore(score);
		addReview(score, msg);

		// wait for review showing
		yield return new WaitForSeconds(1f);

		if (callback != null) {
			callback();
		}

		// Restarts the shop loop with a status change, so the status machine advances from
		// whatever state this monster is in now.
		processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
	}

	public bool isShopping() {
		return dataobj.status == Monster.Status.Coming ||
				dataobj.status == Monster.Status.Shopping;
	}

	/// <summary>
	/// Finished matches none of these three checks, and CheckOut counts as in the shop but not as
	/// shopping.
	/// </summary>
	public bool isInShop() {
		return dataobj.status == Monster.Status.Coming ||
			dataobj.status == Monster.Status.Shopping ||
			dataobj.status == Monster.Status.CheckOut;
	}

	public bool isPassingBy() {
		return dataobj.status == Monster.Status.Unknown ||
				dataobj.status == Monster.Status.Leaving;
	}

	public bool isWaitingResponse() {
		return bWaitingResponse;
	}

	public bool isStealing() {
		return dataobj.stolenItem != null;
	}

	/// <summary>
	/// Effect sprites are children of effectPanel found by name. If a child with this name exists,
	/// it is returned as it is and is not moved to the new offset. A new sprite takes the canvas
	/// sorting order so it draws with the monster. Returns null when the sprite is invalid or
	/// creation fails.
	/// </summary>
	public GameObject createEffectSprite(string spriteName, Vector2 offset) {
		if (isValid) {
			Transform tr = effectPanel.transform.Find(spriteName);
			if (tr != null) {
				return tr.gameObject;
			} else {
				GameObject go = Utils.createSpriteGameObject(spriteName);
				if (go != null) {
					go.name = spriteName;
					go.transform.SetParent(effectPanel.transform);
					go.transform.localPosition = offset;
					Utils.setSortingOrder(go, canvas.sortingOrder);
					return go;
				} else {
					this.logWarning("cannot create sprite object! spriteName: " + spriteName);
				}
			}
		}
		return null;
	}

	public bool removeEffectSprite(string spriteName) {
		if (isValid && effectPanel != null) {
			// Only the first child with this name is destroyed. The method returns false when no
			// child has the name.
			Transform tr = effectPanel.transform.Find(spriteName);
			if (tr != null) {
				Destroy(tr.gameObject);
				return true;
			}
		}
		return false;
	}

// override
	public override Vector2 getSize() {
		// A fixed size that ignores the sprite parts and the scale.
		return new Vector2(1f, 1.5625f);
	}

	/// <summary>
	/// Example: a foot at (2, 1) with a sprite height of 3 gives a center of (2, 2.5). Returns zero
	/// when invalid.
	/// </summary>
	public override Vector2 getActualCenter() {

		Vector2 pos = Vector2.zero;

		if (isValid) {
			pos = getFootPos();

			float height = getSpriteSize().y;

			pos.y += height / 2;
		}

		return pos;
	}

	public virtual Vector2 getSpriteSize() {

		// Width is the wider of head and body, and height is the stacked head, body and legs. Both
		// axes are scaled by localScale.x only. Example: widths 0.8 and 1.0 and heights 0.5 + 0.6
		// + 0.4 = 1.5 at scale 2 give (1.0 * 2 * 0.891, 1.5 * 2 * 0.8434) = (1.782, 2.5302).
		if (isValid) {

			// Get sprite content size.
			float width1 = Utils.getSpriteActualSize(head).x; 
			float width2 = Utils.getSpriteActualSize(body).x;
			float width = (width1 > width2) ? width1 : width2;
							
			float height1 = Utils.getSpriteActualSize(head).y;
			float height2 = Utils.getSpriteActualSize(body).y;
			float height3 = Utils.getSpriteActualSize(legs).y;
			float height = height1 + height2 + height3;

			float widthFactor = 0.891f;	// modify for matching content size
			float heightFactor = 0.8434f;	// modify for matching content size
			float localScale = transform.localScale.x;
			return new Vector2(width * localScale * widthFactor, height * localScale * heightFactor);
		}

		return Vector2.zero;
	}

	public override Vector2 getCenterBottomPos() {
		// The transform origin is the foot, so the bottom center is the same point.
		return getFootPos();
	}

	// Get a position of the bottom of monster.
	public Vector2 getFootPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {
			// The transform position is the foot point, with z dropped by the Vector2 conversion.
			pos = transform.position;
		}

		return pos;
	}

	// Set a position of the bottom of monster.
	public virtual void setFootPos(Vector2 pos) {
		if (isValid) {
			// Every move through this method pins z at -1, whatever z the transform had before.
			transform.position = new Vector3(pos.x, pos.y, -1f);
		}
	}

	public Vector2 getTalkingPos(bool bFromLeft) {

		Vector2 pos = Vector2.zero;

		// The spot is to the left or right of the foot by half the sprite width plus a 0.3 margin,
		// with the sum multiplied by localScale. Example at scale 1 with width 1.2: disX = 0.9.
		// Each call gets a fresh y jitter of up to 0.1.
		if (isValid) {

			float localScale = transform.localScale.x;

			// foot position.
			pos = getFootPos();

			// compensation.
			float objWidthMargin = 0.3f;
			float width = getSpriteSize().x;
			float disX = (width / 2 + objWidthMargin) * localScale;
			float disY = Utils.randomWithin(-0.1f, 0.1f);	// add random value for randomly blinking.

			pos.x += (bFromLeft) ? -disX : disX;
			pos.y += disY;
		}

		return pos;
	}

	public Vector2 getTriggerPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {
			
			float localScale = transform.localScale.x;

			// foot position
			pos = getFootPos();

			// The trigger point is just above the foot, at 0.1 units times the scale.
			pos.y += 0.1f * localScale;
		}

		return pos;
	}

	// hit.
	public Vector2 getBodyPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {

			float localScale = transform.localScale.x;

			// foot position.
			pos = getFootPos();

			// The body point is 0.42 units times the scale above the foot, and getHitPos jitters
			// around it.
			pos.y += 0.42f * localScale;
		}

		return pos;
	}

	// random hit position.
	public Vector2 getHitPos() {

		// When invalid, the body point is zero, so the jitter is applied around the origin.
		Vector2 pos = getBodyPos();

		float disX = Utils.randomWithin(-0.2f, 0.2f);
		float disY = Utils.randomWithin(-0.3f, 0.3f);
		pos.x += disX;
		pos.y += disY;

		return pos;
	}

	/// <summary>
	/// The top of the sprite is the foot plus the full scaled height from getSpriteSize.
	/// </summary>
	public Vector2 getHeadPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {

			// foot position.
			pos = getFootPos();

			float height = getSpriteSize().y;

			pos.y += height;
		}

		return pos;
	}

	// for detecting -y axis sort position onCollision.
	public Vector2 getHigherHeadPos() {

		Vector2 pos = getHeadPos();
		// The 0.15 lift is not multiplied by the scale.
		pos.y += 0.15f; // add distance value.

		return pos;
	}

	// effect.
	public Vector2 getHandPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {

			float localScale = transform.localScale.x;

			// foot position.
			pos = getFootPos();

			// The hand sits on the side the monster faces: 0.45 forward and 0.54 up, both times
			// the scale.
			float disX = (bFaceRight) ? 0.45f : -0.45f;
			float disY = 0.54f;

			pos.x += disX * localScale;
			pos.y += disY * localScale;
		}

		return pos;
	}

	// effect.
	public Vector2 getHandPosLeft() {

		Vector2 pos = Vector2.zero;

		if (isValid) {

			float localScale = transform.localScale.x;

			// foot position.
			pos = getFootPos();

            // This point is on the side opposite the facing direction, so it flips with
            // bFaceRight.
            float disX = (bFaceRight) ? -0.35f : 0.35f;
            float disY = 0.3f;

			pos.x += disX * localScale;
			pos.y += disY * localScale;
		}

		return pos;
	}

	// sprite origin is not at the center.
	public Vector2 getBloodSplashPos() {

		Vector2 pos = Vector2.zero;

		if (isValid) {

			float localScale = transform.localScale.x;

			// foot position.
			pos = getFootPos();

			// The splash is 0.27 behind the facing side, at a random height of 0.3 to 0.5, both
			// times the scale.
			float disX = (bFaceRight) ? -0.27f : 0.27f;
			float disY = Utils.randomWithin(0.3f, 0.5f);

			pos.x += disX * localScale;
			pos.y += disY * localScale;
		}

		return pos;
	}

	protected Potion findHealingPotion() {

		// Returns the first healing potion in list order, or null. The this != null test uses
		// Unity's check for destroyed objects. The three searches below follow the same pattern
		// with different predicates.
		if (this != null && dataobj != null && dataobj.potions.Count > 0) {
			foreach (Potion potion in dataobj.potions) {
				if (potion.isHealingPotion()) {
					return potion;
				}
			}
		}
		return null;
	}

	protected Potion findManaPotion() {

		if (this != null && dataobj != null && dataobj.potions.Count > 0) {
			foreach (Potion potion in dataobj.potions) {
				if (potion.isManaPotion()) {
					return potion;
				}
			}
		}
		return null;
	}

	protected Potion findResurrectPotion() {
		// Resurrect and revive potions are looked up by exact type through findPotion, unlike the
		// predicate-based searches.
		return findPotion(Potion.Type.White);
	}

	protected Potion findRevivePotion() {
		return findPotion(Potion.Type.Revive);
	}

	protected Potion findPowerUpPotion() {

		if (this != null && dataobj != null && dataobj.potions.Count > 0) {
			foreach (Potion potion in dataobj.potions) {
				if (potion.isPowerUpPotion()) {
					return potion;
				}
			}
		}
		return null;
	}

	protected Potion findDefenceUpPotion() {

		if (this != null && dataobj != null && dataobj.potions.Count > 0) {
			foreach (Potion potion in dataobj.potions) {
				if (potion.isDefenceUpPotion()) {
					return potion;
				}
			}
		}
		return null;
	}

	protected Potion findPotion(Potion.Type type) {

		if (this != null && dataobj != null && dataobj.potions.Count > 0) {
			foreach (Potion potion in dataobj.potions) {
				if (potion.type == type) {
					return potion;
				}
			}
		}
		return null;
	}

	private void stopNextActionInAdventureRoutine() {

		// Stops only the coroutine stored in the field and clears it, so the next process call can
		// store a fresh one. The two methods below do the same for the shop and general loops.
		if (this != null && this.gameObject != null && nextActionInAdventureCoroutine != null) {
			StopCoroutine(nextActionInAdventureCoroutine);
			nextActionInAdventureCoroutine = null;
		}
	}

	private void stopNextActionInShopRoutine() {

		if (this != null && this.gameObject != null && nextActionInShopCoroutine != null) {
			StopCoroutine(nextActionInShopCoroutine);
			nextActionInShopCoroutine = null;
		}
	}

	private void stopNextActionGeneralRoutine() {
		
		if (this != null && this.gameObject != null && nextActionInGeneralSceneCoroutine != null) {
			StopCoroutine(nextActionInGeneralSceneCoroutine);
			nextActionInGeneralSceneCoroutine = null;
		}
	}

	// was able to cast a magic within N seconds.
	bool isAbleToCastMagic(Magic.Type magicType) {

		// For non-bosses, all summon magics share one key and all destructive magics share
		// another, so one cast blocks its whole family. Bosses use a key for each magic type. This
		// mapping must match setMagicCD. Returns false when there is no dictionary.
		if (magicCdDic != null) {
			int key = (int)magicType;
			if (!dataobj.isBoss) {
				if (Magic.isSummonKind(magicType)) {
					key = SUMMON_MAGIC_CD_KEY;
				} else
				if (Magic.isDestructiveKind(magicType)) {
					key = DESTRUCTIVE_MAGIC_CD_KEY;
				}
			}
			return (!magicCdDic.ContainsKey(key));
		}
		return false;
	}

	bool setMagicCD(Magic.Type magicType, int seconds) {
		
		if (magicCdDic != null) {
			int key = (int)magicType;
			if (!dataobj.isBoss) {
				if (Magic.isSummonKind(magicType)) {
					key = SUMMON_MAGIC_CD_KEY;
				} else
				if (Magic.isDestructiveKind(magicType)) {
					key = DESTRUCTIVE_MAGIC_CD_KEY;
				}
			}
			// An existing cooldown is not refreshed or extended, and the call returns false.
			if (!magicCdDic.ContainsKey(key)) {
				magicCdDic.Add(key, seconds);
				return true;
			} else {
				this.logWarning("the magic CD has already existed! magic type: " + magicType);
			}
		} else {
			this.logWarning("there is no magic CD dictionary!");
		}
		return false;
	}

	void decreaseMagicCD() {
		
		if (magicCdDic != null) {
			List<int> removes = new List<int>();
			// The keys are copied first because assigning through the indexer while enumerating
			// Keys would invalidate the enumeration. Removal is deferred for the same reason.
			List<int> keys = new List<int>(magicCdDic.Keys);
			foreach(int k in keys) {
				// Each call takes one unit off every entry. Example: {summon: 2, 5: 1} becomes
				// {summon: 1} after one call.
				magicCdDic[k]--;
				// is cd 0?
				if (magicCdDic[k] <= 0) {
					// marked removable.
					removes.Add(k);
				}
			}
			// cd clear
			foreach(int k in removes) {
				magicCdDic.Remove(k);
			}
		}
	}

	protected virtual void processNextActionInAdventureRoutine() {
		// The IEnumerator is kept so stopNextActionInAdventureRoutine can stop it. Calling this
		// without stopping first leaves the earlier loop running as well.
		nextActionInAdventureCoroutine = _processNextActionInAdventureRoutine();
		StartCoroutine(nextActionInAdventureCoroutine);
	}

	/// <summary>
	/// The battle AI loop. Each pass tries its actions in priority order until one sets bDidAction.
	/// Most branches call resetDetectNoActionCount before waiting, which keeps the watchdog from
	/// restarting the monster.
	/// </summary>
	protected virtual IEnumerator _processNextActionInAdventureRoutine() {

		yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);

		while (isActionable) {
			// A paused scene, player control, recall or a running special action skips the whole
			// pass and retries after PERIOD_CALL_INTERVAL.
			if ((adventureScene != null && adventureScene.isPaused()) ||
				(arenaScene != null && arenaScene.isPaused()) ||
				bControlling || bRecalling || isProcessingSpecialAction) {
	
				yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);
				continue;
			}

			// Fight is the default, used when the monster is in neither an adventure nor an arena
			// scene.
			Const.Command command = Const.Command.Fight;
			if (adventureScene != null) {
				command = adventureScene.getCommand();
			} else if (arenaScene != null) {
				// The arena has no leader to stay near (Fight keeps within 6 units of one): each side chases its foes.
				command = Const.Command.Follow;
			}

			bool bDidAction = false;

			// 마비, 얼음에 걸려있으면 멈추고 서있는다.
			if (isMovable == false) {
				// This stand sets bDidAction, but the fear branch below does not check it, so a
				// feared monster can still move in the same pass.
				stand();
				bDidAction = true;

				resetDetectNoActionCount();
				yield return new WaitForSeconds(1f);
			}

			// 겁에 질림... 자포자기한 몹들이 막 돌아다님.
			if (dataobj.hasEffect(Effect.Type.Fear) || bFake) {
				moveRandom(0.2f);	// 임의로 이동함.
				resetDetectNoActionCount();			// 임의 이동하므로 diagnose리셋하고 간다...
				yield return new WaitForSeconds(1f);
				bDidAction = true;
				// A fake monster only wanders. The continue skips everything else, including the
				// 0.05 second pause at the end of the pass.
				if (bFake) {
					continue;
				}
			}

/////////////////////////////// special action ///////////////////////////
			if (bDidAction == false && bFake == false) {
				// A duration above zero means a special action started, and the loop waits for it
				// to end.
				float spActionDuration = processSpecialAction();
				if (spActionDuration > 0f) {
					yield return new WaitForSeconds(spActionDuration);
					bDidAction = true;
				}
			}

			// Summoned creatures skip potions, skills and all magic, and go straight to basic
			// attacks.
			if (!dataobj.isSummonedCreature()) {	// Skeleton이 포션 마시고, 부하 소환하고 그러함 안됨.

//////////////////////////////// potion //////////////////////////////////////////
				// drink potion.
				if (bDidAction == false && chance(DRINK_POTION_CHANCE) && attemptDrinkPotion()) {
					resetDetectNoActionCount();
					yield return new WaitForSeconds(1f);
					bDidAction = true;
				}
////////////////////////////////////////////////////////////////////////////////////////


////////////////////////////// 스킬 /////////////////////////////////////////////////////
				if (bDidAction == false && dataobj.hasActiveSkill() && chance(90)) {
					// bDidAction takes the attempt's result. No wait or watchdog reset happens
					// here.
					bDidAction = attemptPerformSkill();
				}
////////////////////////////////////////////////////////////////////////////////////////


/////////////////////////////// 마법 - positive ///////////////////////////////////

				// focus to cast the postive magic.
				if (bDidAction == false && dataobj.hasPostiveMagic() && chance(90)) {

					// try to find friend.
					float findRange = 3f;
					// Friends within 3 units are shuffled so that the same friend is not always
					// served first. The first successful cast ends the search.
					List<MonsterSprite> friends = getFriendlyNonSummonedFakeTargetsWithin(findRange);
					Utils.shuffle(friends);

					// attempt to Resurrect or cast another positive magic.
					foreach(MonsterSprite ms in friends) {

						// A dead friend other than self can only be resurrected, and only when
						// this monster knows Resurrect.
						if (!ms.isAlive() && ms != this) {
							if (dataobj.hasMagic(Magic.Type.Resurrect)) {
								if (attemptCastMagic(Magic.Type.Resurrect, ms)) {
									bDidAction = true;
									break;
								}
							}
						} else if (ms.isHpLower(0.7f)) {
							bool bGoAhead = true;
							List<Magic.Type> exceptList = new List<Magic.Type>();
							exceptList.Add(Magic.Type.Resurrect);
							Magic.Type mt = dataobj.getARandomPostiveMagic(exceptList);
							if (mt != Magic.Type.NONE) {
								// Rejuvenation is skipped on a friend who already has RestoreHp.
								if (mt == Magic.Type.Rejuvenation && ms.dataobj.hasEffect(Effect.Type.RestoreHp)) {
									bGoAhead = false;
								}

								if (bGoAhead && attemptCastMagic(mt, ms)) {
									bDidAction = true;
									break;
								}
							}
						}
					}


					if (bDidAction) {
						resetDetectNoActionCount();
						yield return new WaitForSeconds(1.5f);
					}
				}
////////////////////////////////////////////////////////////////////////////

////////////////////////////////////// 마법 - 파괴 ////////////////////
				// focus to cast destructive magic within a range with high priority than personal attack.
				if (bDidAction == false && dataobj.hasDestructiveMagic() && chance(90)) {

					// 가용한 대상들중 실제 공격가능한 대상이 없으면, 마법을 쓰지 않고 평타를 친다. 이상한 곳에서 마법이 나가는 경우 없애기 위해.
					List<MonsterSprite> targets = getHostileTargetsWithin(4f);
					// Only targets that can actually be hit are counted, so magic is not spent
					// where nothing can be struck.
					targets = getTargetsAttackableFromList(targets);
					// 마법은 여러놈 잡으라고 있는 건데, 한놈이면, 가만히 다가가서 물리공격하는 게 훨씬 경제적이다.
					bool bProceed = false;
					// Three or more targets always qualify. With one or two targets, regenMp must
					// exceed 3. Example: two targets with regenMp 5 proceed, and with regenMp 3
					// they do not.
					if (targets.Count >= 3f) {
						bProceed = true;	// castMagic condition met.
					} else
					if (targets.Count > 0) {
						if (dataobj.regenMp > 3) {
							bProceed = true;
						}
					}

					if (bProceed) {
						Magic.Type mt = dataobj.getARandomDestructiveMagic();
						// Destructive magic is cast without a target sprite.
						if (attemptCastMagic(mt)) {
							resetDetectNoActionCount();
							yield return new WaitForSeconds(1.5f);
							bDidAction = true;
						}
					}
				}
/////////////////////////////////////////////////////////////////////////////////

/////////////////////// 마법 소환 ///////////////////////////////////////////////
				if (bDidAction == false && dataobj.hasSummonMagic() && chance(90)) {

					// 타겟 있을 경우만 소환한다.
					MonsterSprite target = getARandomAttackableHostileTargetWithin(4f);
					// Summoning happens only when an attackable hostile is within 4 units.
					if (target != null) {
						Magic.Type mt = dataobj.getARandomSummonMagic();
						if (attemptCastMagic(mt)) {
							resetDetectNoActionCount();
							yield return new WaitForSeconds(1.5f);
							bDidAction = true;
						}
					}
				}
////////////////////////////////////////////////////////////////////////////////
			}


			if (bDidAction == false) {
				// 여기서부터는 기본 평타 전략 - 타겟 잡고, 죽일 때가지 패기.
				if (dataobj.hasEffect(Effect.Type.Taunt)) {
					if (targetEnemy != null) {
						// 선공 상황이면... allow other enemy..
					} else {
						targetEnemy = detectEnemy();
					}
				} else {
					// 타겟 탐색.
					targetEnemy = detectEnemy();
				}

				if (targetEnemy != null) {

					if (dataobj.isBoss) {
						// The boss music starts only when showStoryByBoss reports that a story was
						// shown.
						if (adventureScene != null && !bSkipStory && adventureScene.showStoryByBoss(dataobj.type)) {
							SoundManager.playBGM("BGM_adventure_boss");
						}
					}

					// 놀람 1번하고
					if (bSurprised == false) {
						bSurprised = true;
						stand();	// 추가. stand를 먼저한 다음에, stop
						stop();		// RUN하고 있었다면 그 것을 멈추기 위해.

						showEmotion(Emotion.Surprise);

						resetDetectNoActionCount();

						yield return new WaitForSeconds(TRACE_ENEMY_DELAY); // 놀람 후 타겟을 쫒아가는 대기.
					}

					// The target is checked again because it can be cleared during the surprise
					// wait.
					if (targetEnemy != null) {

						// compare distance between the attacker and the target
						Vector2 currPos = getFootPos();
						Vector2 enemyPos = targetEnemy.getFootPos();

						// add to encyclopedia..
						if (targetEnemy.dataobj.isHuman(false)) {
							GameData.instance.unlockCreatureType(targetEnemy.dataobj.type);
						}

						// 공격사거리 받아옴.
						float range = 1f; // 약간 여유
						// The vertical reach is 0.5 for short ranges, and half the attack range
						// from 2 up. Example: attackRange 3 gives rangeY 1.5, and attackRange 1
						// gives 0.5.
						float rangeY = 0.5f;
						float attackRange = dataobj.attackRange;
						if (attackRange >= 2f) {
							rangeY = attackRange / 2;
						}
						range += attackRange * ATTACK_RANGE_FACTOR;

						float distance = Vector2.Distance(currPos, enemyPos);

						float diffY = Mathf.Abs(enemyPos.y - currPos.y);
						// Both the straight-line distance and the vertical gap must be within
						// reach before the monster attacks in place.
						if (distance <= range && diffY <= rangeY) {

							// 충분히 인접해 있어 바로 공격해도 됨.
							bool bAttackTarget = true;
							// A player creature under Fight holds its attack when it is more than
							// 6 units from its follow position.
							if (dataobj.isMonster(true) && command == Const.Command.Fight) {
								Vector2 followPos = getFollowPos();
								distance = Utils.getDistance(followPos, currPos);
								if (distance > 6f) {
									// 적이 너무 멀리 떨어지면 공격 안함.
									bAttackTarget = false;
								}
							}

							if (bAttackTarget) {
								face(targetEnemy);

								resetDetectNoActionCount();
								yield return new WaitForSeconds(0.15f);

								// attack returns how long the attack takes, and the loop waits
								// that long before the next pass.
								float duration = attack(false);

								// next action delay
								yield return new WaitForSeconds(duration);	

								bDidAction = true;
							}
						} else {
							// 아직 멀리 떨어져 있음. 추적해야 함.
							bool bMoveToTarget = true;
							// For player creatures, Fight moves the pivot to the follow position,
							// while Hold keeps its last pivot. If the enemy is more than 6 from
							// the pivot, the chase is dropped and bDidAction stays false, so the
							// fallback movement below runs.
							if (dataobj.isMonster(true)) { // player creature
								if (command == Const.Command.Fight) {
									pivotPos = getFollowPos();
								}

								if (command == Const.Command.Fight || command == Const.Command.Hold) {
									distance = Utils.getDistance(pivotPos, enemyPos);
									if (distance > 6f) {
										bMoveToTarget = false;
									}
								}
							}

							if (bMoveToTarget) {
								Vector2 targetPos = getTargetMonsterNearPos(targetEnemy);
								moveTo(targetPos);

								bDidAction = true;
							}

							// The watchdog is reset in this branch even when the monster did not
							// move.
							resetDetectNoActionCount();
							yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);
						}
					}
				} else {
					// 적이 없을 경우...
					bSurprised = false;	// 가시권에 또 다른 적이 등장할때 surprise를 다시 표현해줄라면 필요함.
				}
			}

			// 적을 찾지 못해서 dataobj의 status 명령을 따를 경우.
			if (bDidAction == false) {
			
				// Command-driven movement runs when no action was taken.
				if (dataobj.isMonster(true)) // player creature
				{
					// In the arena the monster heads to the center, and wanders when
					// moveToArenaCenter returns false.
					if (arenaScene != null) {
						// resister has no barrier line in arenaScene
						if (!moveToArenaCenter()) {
							moveRandom(0.2f);
						}
					} else {
						switch(command) {
						// Follow and Fight both follow the boss, but with different arguments.
						// Without a boss, the monster wanders.
						case Const.Command.Follow:
							// follow
							if (boss != null) {
								followBoss(0.02f);
							} else {
								moveRandom(0.2f);	// if player creatures exist, those exist but boss is null.
							}
							break;
							
						case Const.Command.Fight:
							if (boss != null) {
								followBoss(0.3f);  
							} else {
								moveRandom(0.2f);
							}
							break;
							
						case Const.Command.Hold:
							// Hold returns the monster to pivotPos.
							idle();
							moveTo(pivotPos);
							break;
						}
					}
				}
				else
				if (dataobj.isSummonedCreature()) {
					followBoss(0.3f);	// 본체에 붙어서 다니도록...
				}
				else		// 적일 경우
				{
					moveRandom(0.2f);
				}

				resetDetectNoActionCount();
				yield return new WaitForSeconds(1f);
			}

			// 다음 AI 수행까지 기다린다...
			yield return new WaitForSeconds(0.05f);
		}

		// Reached only once isActionable turns false. The loop does not restart itself.
		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// Only humans have special actions. Each type rolls chance(4) and is blocked while its own
	/// flag shows it is already running. The return value is the time the AI loop waits, and 0
	/// means nothing started.
	/// </summary>
	protected virtual float processSpecialAction() {
	
		float actionDuration = 0f;

		if (dataobj.isHuman(false)) {
			switch(dataobj.enemyType) {
			case Monster.EnemyType.Charger:
				if (bWillCharge == false) {
					if (Utils.chance(4)) {
						// A charge needs a player to aim at, and it is skipped when getPlayer
						// returns null.
						Player player = getPlayer();
						if (player != null) {
							charge(player);
							actionDuration = 3.0f;
						}
					}
				}
				break;

			case Monster.EnemyType.Bomber:
				if (bBombing == false) {
					if (Utils.chance(4)) {
						throwBombs();
						actionDuration = 3.0f;
					}
				}
				break;

			case Monster.EnemyType.Poisoner:
				if (bPoisoning == false) {
					if (Utils.chance(4)) {
						releaseGas();
						actionDuration = 5.0f;
					}
				}
				break;

			case Monster.EnemyType.FireMaster:
				if (bCallingFire == false) {
					if (Utils.chance(4)) {
						callFireColumns();
						actionDuration = 4.0f;
					}
				}
				break;

			case Monster.EnemyType.NeedleMaster:
				// NeedleMaster and SoulHunter each spend 50 spEnergy, and cannot act below that.
				if (bCallingNeedle == false && spEnergy >= 50) {
					if (Utils.chance(4)) {
						spEnergy -= 50;
						callNeedleRain();
						actionDuration = 3.0f;
					}
				}
				break;

			case Monster.EnemyType.SoulHunter:
				if (spEnergy >= 50) {
					if (Utils.chance(4)) {
						spEnergy -= 50;
						summonGhosts();
						actionDuration = 2.5f;
					}
				}
				break;
			}
		}

		return actionDuration;
	}

	protected virtual void processNextActionGeneralRoutine() {
		// The IEnumerator is kept so stopNextActionGeneralRoutine can stop it.
		nextActionInGeneralSceneCoroutine = _processNextActionInGeneralSceneRoutine();
		StartCoroutine(nextActionInGeneralSceneCoroutine);
	}

	protected virtual IEnumerator _processNextActionInGeneralSceneRoutine() {

		yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);

		// A pause ends this loop instead of waiting it out. Each pass either hands control to
		// processNextActionCB after a short random delay, or walks toward destinationPos.
		while (isActionable && !myScene.isPaused()) {

			if (processNextActionCB != null) {
				float beginingDelay = Utils.randomWithin(0.05f, 0.3f);
				yield return new WaitForSeconds(beginingDelay);

				processNextActionCB(this);
			} else {
				moveTo(destinationPos);
			}

			// next action delay
			float delay = Utils.randomWithin(0.5f, 1.5f);
			yield return new WaitForSeconds(delay);
		}
	}

	protected virtual void processNextActionInShopRoutine(float delay = 0.7f, bool bShouldChangeStatus = true) {
		// The IEnumerator is kept so stopNextActionInShopRoutine can stop it before a restart.
		nextActionInShopCoroutine = _processNextActionInShopRoutine(delay, bShouldChangeStatus);
		StartCoroutine(nextActionInShopCoroutine);
	}

	bool willEnterShop() {

		// The base chance of 20 is shifted by review quality once there are more than 10 reviews.
		// The shift is (avg - 3) * 8, truncated toward zero. Example: avg 4.5 adds 12 for 32, and
		// adding a promotion and a thief gives 57. Avg 2 takes 8 for 12.
		if (GameScene.instance.isShopClosed()) {
			return false;
		} else {
			int chanceNum = 20;

			// sum of all reviews' score / count of total reviews = AVG
			int revCount = GameData.instance.getReviews().Count;
			if (revCount > 10) {
				float avg = GameData.instance.getAvgReviewScores();
				if (avg > 0) {
					float delta = avg - 3;
					chanceNum += (int)(delta * 8f);
				}
			}

			if (GameData.instance.isInPromotion()) {
				chanceNum += 5;
			}

			if (dataobj.isThief()) {
				chanceNum += 20;
			}

			return (chance(chanceNum));
		}
	}

	// chance to enter shop..
	public void changeStatusInShop() {

		// Unknown defaults to Leaving, and turns into Coming only for a monster in the outside
		// area that passes willEnterShop.
		if (dataobj.status == Monster.Status.Unknown) {
			dataobj.status = Monster.Status.Leaving;

			if (gameScene.isMonsterOnOutsideArea(this)) {
				if (willEnterShop()) {
					dataobj.status = Monster.Status.Coming;
					dataobj.bVisistedShop = true;	// 방문했다는 것을 표시
				}
			}
		} else if (dataobj.status == Monster.Status.Coming) {
			// Coming always becomes Shopping on the next step.
			dataobj.status = Monster.Status.Shopping;
		} else if (dataobj.status == Monster.Status.Shopping) {
			// continue to shop.
			if (chance(CONTINUE_SHOPPING_CHANCE)) {
			} else if (dataobj.chosenItems.Count > 0) {
				dataobj.status = Monster.Status.CheckOut;
			} else {
				dataobj.status = Monster.Status.Leaving;
			}
		} else if (dataobj.status == Monster.Status.CheckOut) {
			// A customer at checkout leaves only after its chosen items are cleared.
			if (dataobj.chosenItems.Count == 0) {
				dataobj.status = Monster.Status.Leaving;
			}
		} else if (dataobj.status == Monster.Status.Leaving) {
			// Leaving becomes Finished once the monster reaches the spawn area, and Finished has
			// no transition out.
			if (gameScene.isMonsterOnSpawnArea(this)) {
				dataobj.status = Monster.Status.Finished;
			}
		}
	}

	public void reProcessNextActionRoutine(float delay = 0.1f) {

		// After the delay, one loop is picked by scene. Only that loop's old coroutine is stopped
		// before it is started again, so only one of that kind runs.
		delayProcess(delay, delegate() {
			// boss or natural field monster
			if (isInBattleScene() && !bNPC) {
				stopNextActionInAdventureRoutine();
				processNextActionInAdventureRoutine();
			} else
			if (gameScene != null) {	// GameScene.instance
				stopNextActionInShopRoutine();
				processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
			} else
			if (myScene != null) {	// CollectionScene.instance
				stopNextActionGeneralRoutine();
				processNextActionGeneralRoutine();
			}
		});
	}

	// in shop scene...
	protected virtual IEnumerator _processNextActionInShopRoutine(float delay = 0.7f, bool bShouldChangeStatus = true) {

		// changeStatusInShop always moves Unknown on, so status is Unknown below only when the
		// status change was skipped.
		if (bShouldChangeStatus) {
			changeStatusInShop();
		}
		// The status is read before the delay, so this step acts on it even if it changes during
		// the wait.
		Monster.Status status = dataobj.status;
		yield return new WaitForSeconds(delay);

		// When the monster is not actionable or the scene is paused, this step does nothing but
		// the final wait. The routine never starts another step itself.
		if (isActionable && !gameScene.isPaused()) {
			
			if (status == Monster.Status.Unknown) {
				// go to shop or leave
				goOutsideArea();
			} else {
				if (status == Monster.Status.Coming || status == Monster.Status.Shopping) {

					// move to the area of products the monster wants to see.
					if (targetEquipment != null) {
						moveToEquipment(targetEquipment, false);	// 장비 구경하러 간다.
					} else {
						// try to find a target.
						goShopping();
					}
				} else if (status == Monster.Status.CheckOut) {
					readyToCheckout();
				}
				else if (status == Monster.Status.Leaving) {

					// 리뷰를 남기지 않았을 경우.
					if (dataobj.bDidGiveReview == false && dataobj.bVisistedShop && dataobj.bDidShopping == false && dataobj.isThief() == false)
					{
						dataobj.bDidGiveReview = true;
			
						int chanceNum = 30;
						// Only rush customers review here. randValue runs from 0 to 99: below 15
						// gives Poor, 15 to 29 gives Bad, and 30 or more gives no review. Example:
						// 20 gives Bad.
						int randValue = Utils.randomInt(100);
						if (dataobj.bRush) {
							if (randValue < chanceNum) {	// 30
								Review.Score score = Review.Score.Bad;
								if (randValue < chanceNum / 2) {	// 15
									score = Review.Score.Poor;
								}

								string msg = Review.generateMessageByNoPurchaseScore(score);
								addReview(score, msg);
								showEmotion(Emotion.Disappoint);
								SoundManager.play("disappoint", 0f);
								stop();

								yield return new WaitForSeconds(PROCESS_ACTION_IN_SHOP_DELAY);
							}
						}
					}

					// leaving runs whether or not a review was left.
					leaving();
				}
				else if (status == Monster.Status.Finished) {

					// 도둑이 아닌 일반 고객은 이후에 소지하고 있는 아이템 떨굴 수 있음.
					if (dataobj.isThief() == false) {
						// drop all chosen Items..
						dropAllChosenItems();
					}

					if (onRemoveCB != null) {
						onRemoveCB(this);
					}
				}
			}
		}

		yield return new WaitForSeconds(PROCESS_ACTION_IN_SHOP_DELAY);
	}

	public EquipmentSprite getTargetEquipment() {
		return targetEquipment;
	}

	void resetDetectNoActionCount() {
		detectNoActionCount = 0;
	}

	void resetDetectInvincibleCount() {
		detectInvincibleCount = 0;
	}

	protected virtual IEnumerator processDetectRoutine() {
		// Runs for the life of the coroutine with a one-second tick. The action loops reset the
		// no-action count each time they act, so it passes the threshold only when the monster
		// stalls.
		while (true) {

			yield return new WaitForSeconds(1f);

			// detect No Action...
			if (isActionable == true) {

				detectNoActionCount++;

				if (detectNoActionCount > NO_ACTION_DETECT_THRESHOLD) {
					// Deactivating before activating tears down the current loops, so the restart
					// begins from a clean state.
					deactivate();	// deactivate current action flow.
					activate();		// reactivate from the beginning.
				}
			}

			// detect No Invincible
			if (bInvincible == true) {	// if invincible
				detectInvincibleCount++;

				if (detectInvincibleCount > INVINCIBLE_DETECT_THRESHOLD) {	// 5초 동안 유지되면 심하다.
					this.log("is invincible!!!!!!!!!");	// debug.
					becomeNonInvincible(true);	// become non-invincible.
					// The count is cleared so the next stuck period is measured from zero.
					detectInvincibleCount = 0;
				}
			}
		}
	}

	protected IEnumerator processThinkRoutine(Utils.MyCallback callback) {
		// bThinking is true from here until the 2.5 second wait ends. The callback runs right
		// after the monster stops, before the wait.
		bThinking = true;

		stop();
		idle();

		if (callback != null) {
			callback();
		}

		// wait for stopping and emotion action.
		yield return new WaitForSeconds(2.5f);
	 
		// After thinking, the monster walks back to orgMovePos and clears willThinkCoroutine.
		bThinking = false;

		// return to the previous pos...
		moveTo(orgMovePos);	// no affected by bNPC because it's for monster only.

		// clear..
		willThinkCoroutine = null;
	}

	// return affected effect object...
	public Effect affectEffect(Effect.Type eType, int remainTime, int aWorkingPoints) {
	
		// Bosses ignore Chaos and Fear, and the caller gets null instead of an effect.
		if (dataobj.isBoss && (eType == Effect.Type.Chaos || eType == Effect.Type.Fear)) {
			this.log("boss won't be chaos or fear.");
			return null;
		}

		Effect effect = dataobj.getEffect(eType);
		if (effect == null) {
			// add new one..
			effect = dataobj.addEffect(eType, remainTime, aWorkingPoints);

			// A new effect learns its owner before affectMonster is called on it.
			effect.owner = dataobj; // add owner data...
			effect.ownerSprite = this;

			{	// Server
				effect.affectMonster();
			}
		} else {
			// A repeat replaces the remaining time instead of adding to it. A non-accumulable
			// effect gets only this timer reset, and affectMonster is not called again.
			effect.remainTime = remainTime;

			if (effect.isAbleToAccumulate()) {
				// may have multiple workingPoints...
				effect.workingPoints += aWorkingPoints;

				if (eType == Effect.Type.Anger || eType == Effect.Type.Bloodlust) {
					// Anger and Bloodlust stack up to 50. Example: 40 plus 15 is capped at 50.
					if (effect.workingPoints > 50) {
						effect.workingPoints = 50;
					}
				}

				{	// Server
					effect.affectMonster();
				}
			}
		}

		return effect;
	}

	protected void goOutsideArea() {
		// The monster goes to a random point inside the shop's outside door area. Without a
		// gameScene, nothing happens.
		if (gameScene != null) {
			// Outside area.
			GameObject outsideArea = gameScene.doorOutsideArea;
	
			// get any position of inside the area.
			Vector2 pos = Utils.getRandomPosWithin(outsideArea);
	
			// move auto..
			moveTo(pos);
		}
	}

}
