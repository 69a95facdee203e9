/*
 * Runs a monster sprite's side of combat: it plays the attack animations, rolls hit, critical,
 * stun and on-hit effects, applies damage, attaches held weapons, potions and tools, and spawns
 * effect prefabs. attack() picks a weapon swing or a punch. A swing reaches onWaveWeapon through
 * the weapon's animation callback, and a punch resolves at once. Both paths call
 * attemptHurtTarget, which rolls the hit and then calls the target's hurt. hurt adjusts hp, the
 * shield and the per-attacker damage tally, reflects damage, and either calls checkDead or plays
 * hit feedback. Shared state includes holdingItem, targetEnemy and the coroutine fields that each
 * restart path stops before it starts again.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public partial class MonsterSprite : MyObject
{
	/// <summary>
	/// The critical text sits 0.1 higher than the head position that the miss and HP texts use. It
	/// appears only when a scene is set and bShowOtherFlyingText is on.
	/// </summary>
	public void showFlyingCriticalHit() {
		if (myScene != null && myScene.bShowOtherFlyingText) {
			Vector2 pos = getHigherHeadPos();
			pos.y += 0.1f;
			myScene.showFlyingCriticalHit(pos);
		}
	}

	public void showFlyingMiss() {
		if (myScene != null && myScene.bShowOtherFlyingText) {
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingMiss(pos);			
		}
	}

	public void showFlyingRestoredHp(int val) {
		if (myScene != null && myScene.bShowRestoreHpText) {
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingRestoredHp(val, pos);
		}
	}

	/// <summary>
	/// The MP text is moved 0.04 up and 0.3 right of the HP text's position, so both can show at
	/// once without overlapping.
	/// </summary>
	public void showFlyingRestoredMp(int val) {
		if (myScene != null && myScene.bShowRestoreMpText) {
			Vector2 pos = getHigherHeadPos();
			pos.y += 0.04f;
			pos.x += 0.3f;
			myScene.showFlyingRestoredMp(val, pos);
		}
	}

	/// <summary>
	/// The interval is one second divided by the attack speed factor. For example, a factor of 2
	/// gives 0.5 s and a factor of 0.8 gives 1.25 s.
	/// </summary>
	public float getAttackInterval() {
		float duration = 1f;
		float factor = dataobj.getActualAttackSpeedFactor();
		duration /= factor;
		return duration;
	}

	/// <summary>
	/// Returns the interval whether or not an attack started. bSimulate skips the target check and
	/// plays the animation with sounds only. createHoldingWeapon replaces the held object each
	/// time. If it creates nothing, holdingItem keeps its earlier object, and the branch below is
	/// chosen by that object.
	/// </summary>
	public virtual float attack(bool bSimulate = false) {
		float duration = getAttackInterval();
		if ((targetEnemy != null && targetEnemy.isAttackable) || bSimulate) {
			stop();
			face(targetEnemy);
			take();
			hideDialogue();
			createHoldingWeapon(dataobj.weapon);

			if (holdingItem != null) {
				playHoldingWeaponAnim(duration, bSimulate);
			} else {
				playPunchAnim(duration, bSimulate);
			}
		} else {
			// With no attackable target, any weapon swing still running is stopped.
			stopHoldingWeaponAnim();
		}
		return duration;
	}
	
	/// <summary>
	/// Calls hurt with no attacker, so there is no reflection, no experience and no hurtDic entry.
	/// hurt runs before becomeInvincible so that this damage lands first. Both the invincibility
	/// and bTriggeredNature last 0.5 s.
	/// </summary>
	public virtual void hurtByNature(int dmg) {
		hurt(dmg, 0, null);
		becomeInvincible(true);
		bTriggeredNature = true;
		delayProcess(0.5f,
			delegate {
				becomeNonInvincible(true);
				bTriggeredNature = false;
			});
	}

	public virtual void hurt(int physicalDmg, int magicalDmg, MonsterSprite attacker = null, bool bCritical = false, bool bReflection = false) {
		if (isAttackable) {
			// The arena factor scales both parts before anything else. For example, factor 2 turns
			// 30 physical and 10 magical into 60 and 20.
			if (arenaScene != null) {
				int factor = arenaScene.getDamageFactor();
				physicalDmg *= factor;
				magicalDmg *= factor;
			}

			int dmg = physicalDmg + magicalDmg;
			if (bCritical) {
				showFlyingCriticalHit();
			}
			// The number shown is the full damage, including any part the shield absorbs below.
			showFlyingDamage(dmg);

			int extra = dmg;
			// The shield absorbs at most half the damage, rounded by Mathf.RoundToInt, which
			// rounds .5 to the even number. For example, dmg 25 with 40 shield points gives max
			// 12, so hp loses 13 and the shield drops to 28. With 5 shield points, hp loses 20 and
			// the shield drops to 0.
			if (dataobj.currMagicalShieldPts > 0) {
				int max = Mathf.RoundToInt((float)dmg * 0.5f);
				int absorption = dataobj.currMagicalShieldPts;
				if (absorption > max) {
					absorption = max;
				}
				extra -= absorption;
				dataobj.currMagicalShieldPts -= absorption;
				showMagicalShield();
			}
			if (dataobj.enemyType == Monster.EnemyType.LightningAura) {
				createLightningBolts();
			}

			// Only the part left after the shield reaches hp, and hp is clamped so it never goes
			// below 0.
			dataobj.hp -= extra;
			if (dataobj.hp < 0) {
				dataobj.hp = 0;
			}

			// A monster that is hit gains experience, and the attacker's data decides how much.
			if (dataobj.isMonster()) {
				if (attacker != null) {
					int increasingExp = attacker.dataobj.calculateGetHurtedExp();
					increaseExp(increasingExp);
				}
			}
			// Every enemy type other than Normal gains one spEnergy per hit, whatever the damage.
			if (dataobj.enemyType != Monster.EnemyType.Normal) {
				spEnergy++;
			}

			if (!bFake && !bSummoned) {
				dataobj.decreaseItemDurabilityWhenHurt(bCritical);
			}

			// Reflection rates are in thousandths and apply to the post-arena damage, not the
			// damage left after the shield. For example, a rate of 250 on 40 physical reflects 10.
			// The reflected hurt passes bReflection true and a null attacker, so it cannot bounce
			// back again.
			if (!bReflection && attacker != null) {
				int reflectedPhysicalDmg = 0;
				int reflectedMagicalDmg = 0;
				if (dataobj.r_physicalDmgReflection > 0) {
					float factor = (float)dataobj.r_physicalDmgReflection / 1000f;
					reflectedPhysicalDmg = Mathf.RoundToInt((float)physicalDmg * factor);
				}
				if (dataobj.r_magicDmgReflection > 0) {
					float factor = (float)dataobj.r_magicDmgReflection / 1000f;
					reflectedMagicalDmg = Mathf.RoundToInt((float)magicalDmg * factor);
				}
				if (reflectedPhysicalDmg > 0 || reflectedMagicalDmg > 0) {
					attacker.hurt(reflectedPhysicalDmg, reflectedMagicalDmg, null, false, true);
				}
			}

			// Damage is tallied per attacker, and a summon's damage is credited to its summoner.
			// Only attackers for which isMonster(false) is true are counted, and the full dmg is
			// added before the shield.
			if (hurtDic != null && attacker != null) {
				MonsterSprite msprite = attacker;
				if (attacker.bSummoned && attacker.summoner != null) {
					msprite = attacker.summoner;
				}
				if (msprite != null && msprite.dataobj.isMonster(false)) {
					int val = 0;
					if (hurtDic.ContainsKey(msprite)) {
						val = hurtDic[msprite];
					}
					val += dmg;
					hurtDic[msprite] = val;
				}
			}

			// A sprite that survives flashes if the scene allows it, shakes, shows its health bar
			// and, with the Anger skill, gets the Anger effect again on every hit.
			if (dataobj.hp <= 0) {
				checkDead(attacker);
			} else {
				if (myScene != null && myScene.bShowHurtEffect) {
					flash();
				}
				shaking();
				showHealthBar();

				if (dataobj.hasSkill(Skill.Type.Anger)) {
					affectEffect(Effect.Type.Anger, dataobj.skill.duration, dataobj.skill.effectPoints);
				}
			}

			// The callback receives dmg before shield absorption.
			if (onHurtCB != null) {
				onHurtCB(this, dmg);
			}
		}
	}

	/// <summary>
	/// Resets the material on each body part that is present, the same set of parts that flash
	/// swaps.
	/// </summary>
	public virtual void resetMaterial() {
		if (head != null) {
			Utils.resetSpriteMaterial(head);
		}
		if (body != null) {
			Utils.resetSpriteMaterial(body);
		}
		if (hands != null) {
			Utils.resetSpriteMaterial(hands);
		}
		if (legs != null) {
			Utils.resetSpriteMaterial(legs);
		}
		if (custobj != null) {
			Utils.resetSpriteMaterial(custobj);
		}
	}

	/// <summary>
	/// bFlashed is set here and nothing in this file clears it. Until something clears it, later
	/// calls, including those from processShine, do nothing.
	/// </summary>
	public virtual void flash() {
		if (!bFlashed && isAlive()) {
			bFlashed = true;
			if (head != null) {
				flashObj(head);
			}
			if (body != null) {
				flashObj(body);
			}
			if (hands != null) {
				flashObj(hands);
			}
			if (legs != null) {
				flashObj(legs);
			}
			if (custobj != null) {
				flashObj(custobj);
			}
		}
	}

	protected void flashObj(GameObject obj) {
		Utils.changeMaterial(obj, "FlashMaterial");
	}

	/// <summary>
	/// Stopping first means only one shine loop runs at a time. processShine loops with no end,
	/// calling flash every interval, until stopShine or removeSelf's StopAllCoroutines stops it.
	/// </summary>
	public virtual void shine(float interval = 0.2f) {
		stopShine();
		shineCoroutine = processShine(interval);
		StartCoroutine(shineCoroutine);
	}

	public virtual void stopShine() {
		if (shineCoroutine != null) {
			StopCoroutine(shineCoroutine);
			shineCoroutine = null;
		}
	}

	private IEnumerator processShine(float interval) {
		while (true) {
			yield return new WaitForSeconds(interval);
			flash();
		}
	}

	/// <summary>
	/// Players and bosses never shake. Others shake horizontally for 0.2 s with strength 0.07,
	/// vibrato 10, randomness 90 and no snapping.
	/// </summary>
	public virtual void shaking(){
		if (!dataobj.isPlayer() && !dataobj.isBoss) {
			transform.DOShakePosition(0.2f, new Vector3(0.07f, 0, 0), 10, 90, false);
		}
	}

	/// <summary>
	/// Builds a level-1 BossItem and attaches it through createHoldingItem. A Stick is then moved
	/// to 100 above this sprite's sorting order, which overrides the hands-based order that
	/// createHoldingItem sets.
	/// </summary>
	public GameObject createHoldingTool(BossItem.Type type) {
		GameObject obj = new GameObject();
		obj.name = "Tool";
		obj.AddComponent<SpriteRenderer>();
		BossItem item = obj.AddComponent<BossItem>();
		item.type = type;
		item.level = 1;
		item.init(false);
		createHoldingItem(obj);

		if (type == BossItem.Type.Stick) {
			Utils.setSortingOrder(obj, getSortingOrder() + 100);
		}

		return obj;
	}

	private WeaponSprite getHoldingWeapon() {
		if (holdingItem != null) {
			return holdingItem.GetComponent<WeaponSprite>();
		}
		return null;
	}

	/// <summary>
	/// Returns null when the weapon is null or unavailable, and also when its sprite cannot be
	/// created. Only the missing sprite case logs a warning. The weapon's display scale is set here
	/// first, and createHoldingItem then multiplies it by the master's factor.
	/// </summary>
	public virtual WeaponSprite createHoldingWeapon(Weapon weapon) {
		if (weapon != null && weapon.isAvailable) {
			string spriteName = weapon.getSpriteFilename();
			GameObject child = Utils.createSpriteGameObject(spriteName, "items_atlas");
			if (child != null) {
				child.name = "weapon";
				WeaponSprite sprite = child.AddComponent<WeaponSprite>();
				sprite.dataobj = weapon;
				float scale = sprite.dataobj.getDisplayScale();
				sprite.transform.localScale = new Vector2(scale, scale);
				sprite.init(bFaceRight);
				createHoldingItem(child);
				return sprite;
			} else {
				this.logWarning("cannot get sprite data!!! spriteName: " + spriteName);
			}
		}

		return null;
	}

	private PotionSprite getHoldingPotion() {
		if (holdingItem != null) {
			return holdingItem.GetComponent<PotionSprite>();
		}
		return null;
	}

	/// <summary>
	/// Follows the same pattern as weapons, but with no facing argument. createHoldingItem does the
	/// flip when the sprite faces right.
	/// </summary>
	public virtual PotionSprite createHoldingPotion(Potion potion) {
		if (potion != null) {
			string spriteName = potion.getSpriteFilename();
			GameObject child = Utils.createSpriteGameObject(spriteName, "items_atlas");
			if (child != null) {
				child.name = "potion";
				PotionSprite sprite = child.AddComponent<PotionSprite>();
				sprite.dataobj = potion;
				float scale = potion.getDisplayScale();
				sprite.transform.localScale = new Vector2(scale, scale);
				sprite.initOffset();
				createHoldingItem(child);
				return sprite;
			} else {
				this.logWarning("cannot get sprite data!!! spriteName: " + spriteName);
			}
		}

		return null;
	}

	/// <summary>
	/// Does nothing unless isValid is true. In that case obj is left unparented and is not stored.
	/// factor is the master's x scale plus 0.2 for bosses, and it scales both the offset and the
	/// item. For example, a boss at scale 1.3 gets factor 1.5, so an offset of (0.2, 0.4) becomes
	/// (0.3, 0.6). Waving weapons above factor 1.4 also rise 0.1.
	/// </summary>
	public virtual void createHoldingItem(GameObject obj) {
		if (isValid) {
			if (holdingItem != null) {
				Destroy(holdingItem);
			}

			ItemSprite itemSprite = obj.GetComponent<ItemSprite>();
			itemSprite.master = this;

			float masterScale = transform.localScale.x;
			float factor = masterScale / 1f;
			Vector2 objPos = transform.position;
			Vector2 offset = itemSprite.getOffset();
			if (dataobj.isBoss) {
				factor += 0.2f;
			}
			offset.x *= factor;
			offset.y *= factor;
			if (itemSprite is WeaponSprite) {
				if (factor > 1.4f) {
					WeaponSprite wep = (WeaponSprite)itemSprite;
					if (wep.animType == WeaponSprite.AnimationType.Waving) {
						offset.y += 0.1f;
					}
				}
			}
			objPos += offset;
			obj.transform.position = objPos;

			// World position is set before parenting. The scale below is set after parenting, so
			// it is local to this transform.
			obj.transform.SetParent(transform);
			
			// Placing the item one order above the hands draws it over them.
			int lastSortingOrder = Utils.getSortingOrder(hands) + 1;
			Utils.setSortingOrder(obj, lastSortingOrder);
			float scaleAbsolute = Mathf.Abs(obj.transform.localScale.y);
			scaleAbsolute *= factor;
			obj.transform.localScale = new Vector2(scaleAbsolute, scaleAbsolute);

			if (bFaceRight) {
				itemSprite.flipHorizontalAsRight();
			}

			holdingItem = obj;
		}
	}

	public virtual void hideHoldingItem() {
		if (holdingItem != null) {
			Destroy(holdingItem);
			holdingItem = null;
		}
	}

	/// <summary>
	/// startAnimation decides when onWaveWeapon fires. In simulate mode a miss sound is added after
	/// it, but onWaveWeapon can still deal damage if the target is in range.
	/// </summary>
	public void playHoldingWeaponAnim(float duration = 1.0f, bool bSimulate = false, float delay = 0f) {
		WeaponSprite wepSprite = getHoldingWeapon();
		if (wepSprite != null) {
			wepSprite.startAnimation(duration, delegate (WeaponSprite aWeaponSprite) {
				onWaveWeapon(aWeaponSprite);
				if (bSimulate) {
					playSoundEffect("attack_miss");
				}
			}, delay);
		} else {
			this.logWarning("there is no holding weapon.");
		}
	}

	public void stopHoldingWeaponAnim() {
		WeaponSprite wepSprite = getHoldingWeapon();
		if (wepSprite != null) {
			wepSprite.stopAnimation();
		}
	}

	/// <summary>
	/// Range is measured from this transform's position to the target's body position, with 1.5 as
	/// the limit.
	/// </summary>
	protected bool isWithinHurtTargetDistance() {
		if (isValid && targetEnemy != null) {
			Vector2 srcPos = transform.position;
			Vector2 targetPos = targetEnemy.getBodyPos();
			float dist = Utils.getDistance(srcPos, targetPos);
			if (dist <= 1.5f) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ranged weapons skip melee damage here. Extra targets come from the target's own friendly
	/// targets within 0.5 and are hit in staggered steps. For example, maxAttackNumber 3 hits up to
	/// two more targets, at 1 and 2 times PERIOD_CALL_INTERVAL, limited to as many as were found.
	/// </summary>
	protected virtual void onWaveWeapon(WeaponSprite ws) {
		Weapon wep = (Weapon)ws.dataobj;
		if (wep != null && !wep.isRangedWeapon()) {
			if (isWithinHurtTargetDistance()) {
				attemptHurtTarget(targetEnemy, wep.soundName);

				if (dataobj.maxAttackNumber > 1) {
					List<MonsterSprite> targets = targetEnemy.getFriendlyTargetsWithin(0.5f, true);
					for (int i = 0, count = dataobj.maxAttackNumber - 1; i < count; i++) {
						float callInterval = (1 + i) * PERIOD_CALL_INTERVAL;
						if (i < targets.Count) {
							MonsterSprite extraTarget = targets[i];
							delayProcess(callInterval,
								delegate{
									attemptHurtTarget(extraTarget, wep.soundName, true);
								});
						}
					}
				}
			}
		}
		// Durability drops on every swing when not bOperating, even on a miss or out of range.
		if (!bOperating) {
			wep.decreaseDurability();
		}
		ws.stopAnimation();
	}

	/// <summary>
	/// bWillRemove makes this one-shot. Mode 1 plays a silent smoke puff, and mode 2 fades over 1 s
	/// before the callback. Every other mode calls back after a zero delay.
	/// </summary>
	public void removeSelf(int mode = 0) {
		if (!bWillRemove) {
			bWillRemove = true;
			StopAllCoroutines();
			float delay = 0f;
			if (mode == 1) {
				playSmokeAnimation(false);
			} else if (mode == 2) {
				delay = 1f;
				fadeOut(delay,false);
			}
			delayProcess(delay,
				delegate{
					if (onRemoveCB != null) {
						onRemoveCB(this);
					}
				});
		}
	}

	public virtual Vector2 getBoundarySize() {
		return Utils.getBoundarySize(head);
	}

	/// <summary>
	/// The puff scales with the head width divided by 1.8, so a width of 0.9 gives scale 0.5. It is
	/// placed 0.992 above this sprite, under the same parent, and drawn 4 orders above it.
	/// </summary>
	public void playSmokeAnimation(bool bPlaySoundEffect = true) {
		float adjustingScaleFactor = 1.8f;
		Vector2 boundarySize = getBoundarySize();
		float weightedRange = boundarySize.x / adjustingScaleFactor;
		GameObject prefab = Resources.Load("Prefabs/anim_smoke_puff_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject obj = Instantiate(prefab);
			obj.transform.SetParent(transform.parent);
			obj.name = "Smoke Animation";
			obj.transform.position = transform.position + new Vector3(0f, 0.992f, 0f);
			obj.transform.localScale = new Vector2(weightedRange, weightedRange);
			Utils.setSortingOrder(obj, getSortingOrder() + 4);
			if (bPlaySoundEffect) {
				playSoundEffect("smoke_puff");
			}
		} else {
			this.logWarning("cannot get the prefab!");
		}
	}

	/// <summary>
	/// Damage is resolved at once when the punch starts, not partway through the animation. A
	/// simulated punch only plays the sound.
	/// </summary>
	protected virtual void playPunchAnim(float duration, bool bSimulate = false) {
		if (punchCoroutine != null) {
			StopCoroutine(punchCoroutine);
		}
		punchCoroutine = startPunch(duration);
		StartCoroutine(punchCoroutine);

		if (bSimulate) {
			playSoundEffect("attack_punch");
		} else {
			if (isWithinHurtTargetDistance()) {
				attemptHurtTarget(targetEnemy);
			}
		}
	}

	/// <summary>
	/// Splits the duration evenly, so 0.8 s gives 0.4 s of take followed by 0.4 s of stand.
	/// </summary>
	protected IEnumerator startPunch(float duration) {
		take();
		float delay = duration / 2;
		yield return new WaitForSeconds(delay);
		stand();
		yield return new WaitForSeconds(delay);
	}

	/// <summary>
	/// Uses takeAnimCoroutine. If the coroutine is stopped partway, the steps that end
	/// invincibility, reactivate the sprite and invoke the callback never run.
	/// </summary>
	public void playLevelUpAnim(Utils.MyCallback callback = null) {
		if (takeAnimCoroutine != null) {
			StopCoroutine(takeAnimCoroutine);
		}
		takeAnimCoroutine = processLevelUpAnim(0.03f, 2f, callback);
		StartCoroutine(takeAnimCoroutine);
	}

	private IEnumerator processLevelUpAnim(float delay= 0, float duration = 1f, Utils.MyCallback callback = null) {
		becomeInvincible();
		deactivate();
		yield return new WaitForSeconds(delay);
		take();
		yield return new WaitForSeconds(duration);
		idle();
		becomeNonInvincible();
		shouldReactivate();
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Accuracy above 1000 is capped, and the excess comes off the dodge. For example, accuracy
	/// 1200 against dodge 300 becomes 1000 against 100, so hitPts is 900 and the roll must be below
	/// 900. Players add their Luck effect value times 10 to dodge. A negative dodge pushes hitPts
	/// above the accuracy.
	/// </summary>
	protected bool attemptHit(MonsterSprite target) {
		int srcAccuracy = dataobj.r_accuracy;
		int targetDodge = target.dataobj.getActualDodge();
		if (srcAccuracy > 1000) {
			int extra = srcAccuracy - 1000;
			targetDodge -= extra;
			srcAccuracy = 1000;
		}
		
		if (target.dataobj.isPlayer()) {
			PlayerSkill.Type stype = PlayerSkill.Type.Luck;
			PlayerSkill skill = PlayerSkill.getInstance(stype);
			int effectVal = skill.getEffectValue();
			targetDodge += effectVal * 10;
		}
		
		int hitPts = (srcAccuracy * (1000 - targetDodge)) / 1000;
		int rand = Utils.randomInt(1000);
		return (rand < hitPts);
	}

	/// <summary>
	/// The critical chance is in thousandths and compared with a randomInt(1000) roll. attemptStun
	/// uses the same scheme.
	/// </summary>
	protected bool attemptCriticalHit() {
		int rand = Utils.randomInt(1000);
		int val = dataobj.r_criticalChance;
		return (rand < val);
	}
	
	protected bool attemptStun() {
		int rand = Utils.randomInt(1000);
		int val = dataobj.r_stunChance;
		return (rand < val);
	}
	
	/// <summary>
	/// Each damage part is floored at 1, so a hit deals at least 2 before the arena and shield
	/// rules, and a critical triples each part. The return value is this pre-arena, pre-shield sum,
	/// or 0 on a miss.
	/// </summary>
	public int attemptHurtTarget(MonsterSprite target, string soundName = null, bool bExtraAttack = false) {
		int dmg = 0;
		if (isValid) {
			if (target != null && target.isAlive()) {
				if (attemptHit(target)) {
					int phyDmg = dataobj.calculatePhysicalDamage(target.dataobj);
					int magDmg = dataobj.calculateOverallMagicDamage(target.dataobj);
					if (phyDmg < 1) {
						phyDmg = 1;
					}
					if (magDmg < 1) {
						magDmg = 1;
					}
					
					bool bCritical = attemptCriticalHit();
					if (bCritical) {
						phyDmg = Mathf.RoundToInt((float)phyDmg * (3.0f));
						magDmg = Mathf.RoundToInt((float)magDmg * (3.0f));
					}
					dmg = phyDmg + magDmg;
					
					// Extra attacks from multi-target swings and Batter skip every on-hit effect
					// in this block.
					if (!bExtraAttack) {
						if (attemptStun()) {
							target.stun();
						}
						
						// Life steal takes hp directly through decreaseHp, outside hurt, so it
						// shows its own number and checks for death itself.
						if (dataobj.lifeSteal > 0) {
							int suckingHp = target.dataobj.decreaseHp(dataobj.lifeSteal);
							if (suckingHp > 0) {
								increaseHp(suckingHp);
								target.showFlyingDamage(suckingHp);
								target.showHealthBar();
								if (target.dataobj.hp <= 0) {
									target.checkDead(this);
								}
							}
						}
						
						if (dataobj.absorbMp > 0) {
							int absorptionMp = target.dataobj.decreaseMp(dataobj.absorbMp);
							increaseMp(absorptionMp);
						}

						// Each attribute steal gives the attacker a 3-s increase and the target a
						// matching decrease. Any steal calls feedAttr on both sides.
						int durationTime = 3;
						bool intent = false;
						if (dataobj.absorbCon > 0 && target.dataobj.con > 0) {
							affectEffect(Effect.Type.IncrCon, durationTime, dataobj.absorbCon);
							target.affectEffect(Effect.Type.DecrCon, durationTime, dataobj.absorbCon);
							intent = true;
						}
						if (dataobj.absorbStr > 0 && target.dataobj.str > 0) {
							affectEffect(Effect.Type.IncrStr, durationTime, dataobj.absorbStr);
							target.affectEffect(Effect.Type.DecrStr, durationTime, dataobj.absorbStr);
							intent = true;
						}
						if (dataobj.absorbDex > 0 && target.dataobj.dex > 0) {
							affectEffect(Effect.Type.IncrDex, durationTime, dataobj.absorbDex);
							target.affectEffect(Effect.Type.DecrDex, durationTime, dataobj.absorbDex);
							intent = true;
						}
						if (dataobj.absorbInt > 0 && target.dataobj.inte > 0) {
							affectEffect(Effect.Type.IncrInt, durationTime, dataobj.absorbInt);
							target.affectEffect(Effect.Type.DecrInt, durationTime, dataobj.absorbInt);
							intent = true;
						}
						if (intent) {
							dataobj.feedAttr(1f, true);
							target.dataobj.feedAttr(1f, true);
						}

						if (dataobj.r_knockbackChance > 0) {
							int rand = Utils.randomInt(1000);
							if (rand < dataobj.r_knockbackChance) {
								target.knockback(transform.position, true);
							}
						}
						
						// Curse and slow strengths are divided by 10 with integer division, so 25
						// becomes 2 and 9 becomes 0.
						if (dataobj.r_curseEffect > 0) {
							target.curse(dataobj.r_curseEffect / 10);
						}
						
						if (dataobj.r_slowEffect > 0) {
							target.slow(dataobj.r_slowEffect / 10);
						}
						
						if (dataobj.breakArmorPts > 0) {
							target.breakArmor(dataobj.breakArmorPts);
						}

						if (dataobj.hasSkill(Skill.Type.Bloodlust)) {
							affectEffect(Effect.Type.Bloodlust, dataobj.skill.duration, dataobj.skill.effectPoints);							
						}
						// The fear chance is in thousandths, and the fear's duration comes from
						// the attacker's skill.
						if (dataobj.r_fearChance > 0) {
							int rand = Utils.randomInt(1000);
							if (rand < dataobj.r_fearChance) {
								target.fear(dataobj.skill.duration);
							}
						}
					}

					target.playBloodAnimation();
					target.hurt(phyDmg, magDmg, this, bCritical);
				} else { // miss
					target.showFlyingMiss();
				}

				// Batter rolls out of 100, not 1000, and it rolls even after a miss. The repeat is
				// itself an extra attack that can roll Batter again, so chains can continue.
				if (dataobj.hasSkill(Skill.Type.Batter)) {
					int chance = dataobj.skill.effectPoints;
					int rand = Utils.randomInt(100);
					if (rand < chance) {
						delayProcess(0.3f,
							delegate {
								attemptHurtTarget(target, soundName, true);
							});
					}
				}
			} else {
				this.log("there is no target enemy, or it's already dead.");
			}

			// The miss sound also plays when the target was null or already dead.
			if (dmg > 0) {
				if (soundName != null) {
					playSoundEffect(soundName);
				} else {
					playSoundEffect("attack_punch");
				}
			} else {
				playSoundEffect("attack_miss");
			}
		}

		return dmg;
	}

	/// <summary>
	/// The splash is drawn 3 orders above this sprite and is mirrored on x when the sprite faces
	/// left.
	/// </summary>
	private void playBloodAnimation(float scaleFactor = 1f) {
		Vector2 pos = getBloodSplashPos();
		GameObject prefab = Resources.Load("Prefabs/anim_blood_splash_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject obj = Instantiate(prefab);
			obj.transform.SetParent(transform.parent);
			obj.name = "blood animation";
			obj.transform.position = pos;
			float scale = obj.transform.localScale.x * scaleFactor;
			obj.transform.localScale = new Vector2(scale, scale);
			Utils.setSortingOrder(obj, getSortingOrder() + 3);
			if (!bFaceRight) {
				Vector3 scaleVecter = obj.transform.localScale;
				scaleVecter.x *= -1;
				obj.transform.localScale = scaleVecter;
			}
		}
	}

	/// <summary>
	/// The effect is parented to effectPanel at the hand position, drawn above the hands, and
	/// destroyed after 1.5 s.
	/// </summary>
	protected GameObject playCastMagicAnimation(float scale = 0.2f) {
		GameObject prefab = Resources.Load("Prefabs/anim_cast_magic_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject obj = Instantiate(prefab);
			obj.transform.SetParent(effectPanel.transform);
			obj.name = "cast magic animation";
			obj.transform.position = getHandPos();
			obj.transform.localScale = new Vector2(scale, scale);
			int lastSortingOrder = Utils.getSortingOrder(hands) + 1;
			Utils.setSortingOrder(obj, lastSortingOrder);
			Destroy(obj, 1.5f);

			return obj;
		}

		return null;
	}

	/// <summary>
	/// Only the Centaur type changes: the effect is stretched to 1.5 times its width, and its local
	/// x is set to 0.2 rather than shifted by it.
	/// </summary>
	private void adjustEffectSpriteScaleAndPos(GameObject gobj) {
		if (gobj != null && dataobj != null) {
			Monster.Type mtyp = dataobj.type;
			if (mtyp == Monster.Type.Centaur) {
				//NOTE: shifting about one and a half characters
				Vector3 scale = gobj.transform.localScale;
				scale.x *= 1.5f;
				gobj.transform.localScale = scale;
				Vector3 pos = gobj.transform.localPosition;
				pos.x = 0.2f;
				gobj.transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// An existing effectPanel child with the same name is reused with its rotation reset, so
	/// repeated calls never stack copies. A new one is placed at the foot position, 99 orders below
	/// this sprite, so it draws behind it.
	/// </summary>
	public GameObject createLightningAura(string objectName = "lightning_aura") {
		if (isValid && effectPanel != null) {
			Transform trans = effectPanel.transform.Find(objectName);
			if (trans != null) {
				trans.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				return trans.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/lightning_aura_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject obj = Instantiate(prefab);
				obj.transform.SetParent(effectPanel.transform);
				obj.name = objectName;
				obj.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				obj.transform.position = getFootPos();
				int lastSortingOrder = getSortingOrder() - 99;
				Utils.setSortingOrder(obj, lastSortingOrder);
				adjustEffectSpriteScaleAndPos(obj);
				return obj;
			} else {
				this.logWarning("cannot get the prefab: " + prefab);
			}
		}

		return null;
	}

	/// <summary>
	/// Follows the same reuse and placement rules as the lightning aura, with a different prefab.
	/// </summary>
	public GameObject createFrozenAura(string objectName = "frozen_aura") {
		if (isValid && effectPanel != null) {
			Transform trans = effectPanel.transform.Find(objectName);
			if (trans != null) {
				trans.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				return trans.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/frozen_aura_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject obj = Instantiate(prefab);
				obj.transform.SetParent(effectPanel.transform);
				obj.name = objectName;
				obj.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				obj.transform.position = getFootPos();
				int lastSortingOrder = getSortingOrder() - 99;
				Utils.setSortingOrder(obj, lastSortingOrder);
				adjustEffectSpriteScaleAndPos(obj);
				return obj;
			} else {
				this.logWarning("cannot get the prefab: " + prefab);
			}
		}
		
		return null;
	}

	/// <summary>
	/// The color is applied only when the object is created. A reused object keeps the color it was
	/// first given.
	/// </summary>
	public GameObject createAuraAnimation(string objectName, Color color) {
		if (isValid && effectPanel != null) {
			Transform trans = effectPanel.transform.Find(objectName);
			if (trans != null) {
				trans.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				return trans.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/aura_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject obj = Instantiate(prefab);
				obj.transform.SetParent(effectPanel.transform);
				obj.name = objectName;
				obj.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				obj.transform.position = getFootPos();
				int lastSortingOrder = getSortingOrder() - 99;
				Utils.setSortingOrder(obj, lastSortingOrder);
				Utils.setColor(obj, color);
				adjustEffectSpriteScaleAndPos(obj);
				return obj;
			} else {
				this.logWarning("cannot get the prefab: " + prefab);
			}
		}

		return null;
	}

	/// <summary>
	/// Follows the same pattern as the aura animation, but sits 0.13 above the foot position.
	/// </summary>
	public GameObject createEffect1Animation(string objectName, Color color) {
		if (isValid && effectPanel != null) {
			Transform trans = effectPanel.transform.Find(objectName);
			if (trans != null) {
				trans.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				return trans.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/effect1_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject obj = Instantiate(prefab);
				obj.transform.SetParent(effectPanel.transform);
				obj.name = objectName;
				obj.transform.rotation = Quaternion.Euler(0, 0, 0); //NOTE: can't override the prefab's rotation property;
				Vector2 footPos = getFootPos();
				footPos.y += 0.13f;
				obj.transform.position = footPos;
				int lastSortingOrder = getSortingOrder() - 99;
				Utils.setSortingOrder(obj, lastSortingOrder);
				Utils.setColor(obj, color);
				adjustEffectSpriteScaleAndPos(obj);
				return obj;
			} else {
				this.logWarning("cannot get the prefab: " + prefab);
			}
		}
		
		return null;
	}
}
