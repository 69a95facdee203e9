/*
 * Casts combat spells for monsters: area attacks, a hopping chain lightning, heals, buffs,
 * resurrection and summons. Most spells scale an amount from the caster's random intelligence
 * roll, the spell's effectFactor, its level factor and a caller-supplied extraEffectFactor, then
 * either apply it at once or hand it to a tween completion or bullet hit callback so the effect
 * lands when the visual arrives. The two chain spells run as coroutines on this component, so one
 * hop per frame delay is handled by Unity's scheduler. Visual objects are parented under the
 * effect layer that Start fetches from the current scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DigitalRuby.ThunderAndLightning;

public class MagicSystem : MonoBehaviour
{
	private const bool SHOW_DEBUG_LOG = false;
	public LightningBoltPrefabScriptBase lightningBoltPrefab;
	/// <summary>
	/// Container for spawned spell visuals; it stays null until Start runs, so spells that parent
	/// objects here depend on Start having been called first.
	/// </summary>
	private Transform effectLayer;

	void Start ()
	{
		MyScene currScene = Singleton<GameManager>.Instance.getCurrScene();
		effectLayer = currScene.getEffectLayer();
	}

	/// <summary>
	/// Delegates to the object's MyObject component and returns whatever initSortingOrder gives
	/// back; when the component is absent it logs a warning and returns -1 instead.
	/// </summary>
	public int setSortingOrder (GameObject obj, int offset=0)
	{
		MyObject myObj = obj.GetComponent<MyObject>();
		if (myObj != null) {
			return myObj.initSortingOrder(offset);
		}
		else {
			Utils.logWarning("there is no MyObject component exited.");
			return -1;
		}
	}

	public void performArrowRain (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		// Arrows need a non-null list; a null result skips the whole spell, while an empty list
		// just spawns nothing.
		List<MonsterSprite> targets = caster.getHostileTargetsWithin(magic.range, false);
		if (targets != null) {
			int maxCount = magic.targetNumber;
			float lvFactor = magic.getLevelFactor();
			bool bPlaySoundOnce = true;
			int count = 0;

			GameObject animPrefab = (GameObject)Resources.Load("Prefabs/bullet_arrow", typeof(GameObject));
			if (animPrefab != null) {
				// Shuffling before the capped loop makes the up-to-targetNumber victims a random
				// subset of everyone in range rather than always the first ones listed.
				Utils.shuffle(targets);
				foreach (MonsterSprite target in targets) {
					if (target.isAttackable) {
						GameObject animObj = Instantiate(animPrefab) as GameObject;
						animObj.name = "icicle animation";
						animObj.transform.SetParent(effectLayer);
						// The 135 degree rotation together with the start point five units left
						// and five up makes the arrow fly diagonally down-right onto the target.
						animObj.transform.rotation = Quaternion.Euler(0, 0, 135);

						Vector2 toPos = target.getHitPos();
						Vector2 fromPos = toPos;
						fromPos.x -= 5.0f;
						fromPos.y += 5.0f;
						animObj.transform.position = fromPos;
						// Drawing ten orders above the target keeps the arrow in front of the
						// monster it strikes.
						Utils.setSortingOrder(animObj, target.getSortingOrder() + 10);

						float offset = 0.15f;
						toPos.x += -offset;
						toPos.y += +offset;
	
                        Bullet bullet = animObj.GetComponent<Bullet>();
                        bullet.target = target;
                        bullet.bSkipCheckDistance = true;

						float effectTime = 0.5f;
						// Damage waits for the 0.5 second tween to finish, so the callback
						// re-reads the target from the Bullet and checks it is still valid and
						// alive, since it may have died or been removed during the flight.
						animObj.transform.DOMove(toPos, effectTime).SetEase(Ease.Linear).OnComplete(() => {
							Bullet myBullet = animObj.GetComponent<Bullet>();
							MonsterSprite target2 = myBullet.target;
							if (Utils.isObjValid(target2) && target2.isAlive()) {

							int resist = Monster.calculatePhysicalResist(target2.dataobj.getActualAC());
							float resistFactor = Monster.getResistFactor(resist);

							float factor = magic.effectFactor * lvFactor;
							int intePts = caster.dataobj.getRandomIntelligencePoints();
							// Example: 40 intelligence points, effectFactor 0.5, level factor 1.2,
							// resist factor 0.8 and extra 1 give 40 x 0.6 x 0.8 = 19.2, rounded to
							// 19. Arrow damage goes in the first argument of hurt and is reduced
							// by armour class, unlike the elemental spells below, which pass it
							// second.
							int dmg = Mathf.RoundToInt((float)intePts * factor * resistFactor * extraEffectFactor);
							target2.hurt(dmg, 0, caster, false, false);
							}
							
							Destroy(animObj, 0.1f);
						});

						// The sound plays for the first arrow only, so a volley doesn't stack the
						// same clip once per target.
						if (bPlaySoundOnce) {
							SoundManager.play("bullet_arrow", caster.transform.position);
							bPlaySoundOnce = false;
						}

						// Only attackable targets use up a slot here, so skipped targets don't
						// reduce the volley size.
						count++;
						if (count >= maxCount) {
							break;
						}
					}
				}
			}
		}
	}

	public void performMeteor (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		// The meteor strikes one randomly chosen attackable enemy; if none is in range nothing is
		// spawned and no sound plays.
		MonsterSprite target = caster.getARandomAttackableHostileTargetWithin(magic.range);
		if (target != null) {
			Vector2 toPos = target.getFootPos();
			Vector2 fromPos = toPos;
			fromPos.x -= 5.0f;
			fromPos.y += 5.0f;

			GameObject animObj = Utils.createSpriteGameObject("meteor");
			animObj.name = "Meteor";
			animObj.transform.SetParent(effectLayer);
			animObj.transform.position = fromPos;
			Vector2 animSize = Utils.getBoundarySize(animObj);
			toPos.x -= animSize.x / 2 - 0.6f;
			toPos.y += animSize.y / 2 - 0.42f;
			Utils.setSortingOrder(animObj, target.getSortingOrder() + 10);

			float effectTime = 0.5f;
			animObj.transform.DOMove(toPos, effectTime).SetEase(Ease.Linear).OnComplete(() => {
				GameObject prefab = Utils.getPrefab("explosion_prefab");
				if (prefab != null) {
					GameObject explosionObj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
					explosionObj.transform.SetParent(animObj.transform.parent);
					Vector2 size = Utils.getBoundarySize(explosionObj);
					Vector2 pos = toPos;
					// Places the explosion relative to the meteor's landing point: down by half
					// the meteor height, then up by half the explosion height plus 0.1.
					pos.y += -(animSize.y / 2) + (size.y / 2 + 0.05f * 2);
					explosionObj.transform.position = pos;
					Utils.setSortingOrder(explosionObj, target.getSortingOrder() + 10);
				}

				// Splash radius is 1.0 around the struck target. The target comes first, so it is
				// hit before its nearby allies use up the slots. If the lookup returns null (the
				// target is gone), nothing is damaged.
				List<MonsterSprite> friends = target.getFriendlyTargetsWithin(1.0f, true, false);
				if (friends != null) {
					// Inserting the struck target at index 0 puts it ahead of its neighbours in
					// the damage loop.
					friends.Insert(0, target);

					float lvFactor = magic.getLevelFactor();
					int maxCount = magic.targetNumber;
					int count = 0;
					foreach (MonsterSprite friend in friends) {
						if (friend.isAttackable) {
							// Meteor damage uses fire resistance and, unlike the arrow, every
							// visited creature counts toward targetNumber, attackable or not.
							int resist = friend.dataobj.r_fireResist;
							float resistFactor = Monster.getResistFactor(resist);

							float factor = magic.effectFactor * lvFactor;
							int intePts = caster.dataobj.getRandomIntelligencePoints();
							int dmg = Mathf.RoundToInt((float)intePts * factor * resistFactor * extraEffectFactor);
							friend.hurt(0, dmg, caster, false, false);
						}

						count++;
						if (count >= maxCount) {
							break;
						}
					}
				}

				// The meteor sprite is removed shortly after impact whether or not anyone was
				// damaged.
				Destroy(animObj, 0.1f);
			});

			SoundManager.play("meteor", caster.transform.position);
		}
	}

	public void performIcicle (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		List<MonsterSprite> targets = caster.getHostileTargetsWithin(magic.range, false);
		if (targets != null) {
			int maxCount = magic.targetNumber;
			float lvFactor = magic.getLevelFactor();
			bool bPlaySoundOnce = true;
			int count = 0;

			GameObject animPrefab = (GameObject)Resources.Load("Prefabs/anim_icicle_prefab", typeof(GameObject));
			if (animPrefab != null) {
				Utils.shuffle(targets);
				foreach (MonsterSprite target in targets) {
					if (target.isAttackable) {
						// Icicle damage is applied immediately, before the animation is even
						// created, so the visual is purely cosmetic.
						int resist = target.dataobj.r_iceResist;
						float resistFactor = Monster.getResistFactor(resist);
	
						float factor = magic.effectFactor * lvFactor;
						int intePts = caster.dataobj.getRandomIntelligencePoints();
						int dmg = Mathf.RoundToInt((float)intePts * factor * resistFactor * extraEffectFactor);
						target.hurt(0, dmg, caster, false, false);
	
						GameObject animObj = Instantiate(animPrefab) as GameObject;
						animObj.name = "icicle animation";
						animObj.transform.SetParent(effectLayer);
						Vector2 animSize = Utils.getBoundarySize(animObj);
						Vector2 pos = target.getFootPos();
						// Raising the position by half the sprite height, minus 0.1, sets the
						// icicle's bottom edge just below the target's feet.
						pos.y += (animSize.y / 2) - 0.1f;
						animObj.transform.position = pos;
						Utils.setSortingOrder(animObj, target.getSortingOrder() + 10);

						if (bPlaySoundOnce) {
							SoundManager.play("icicle", caster.transform.position);
							bPlaySoundOnce = false;
						}

						count++;
						if (count >= maxCount) {
							break;
						}
					}
				}
			}
		}
	}

	public void playLightningAnim (Vector2 fromPos, Vector2 toPos)
	{
		lightningBoltPrefab.Trigger(fromPos, toPos);
	}

	public void performChainLightning (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		// Runs as a coroutine so the hops can be spaced 0.1 seconds apart; it stops if this
		// component is disabled or destroyed.
		StartCoroutine(processChainLightning(caster, magic, extraEffectFactor));
	}

	private IEnumerator processChainLightning (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		int maxCount = magic.targetNumber;
		float lvFactor = magic.getLevelFactor();

		MonsterSprite target = null;
		Vector2 fromPos = Vector2.zero, toPos = Vector2.zero;
		List<MonsterSprite> chosenList = new List<MonsterSprite>();

		for (int i=0; i<maxCount; i++) {
			if (i == 0) {
				target = caster.getARandomAttackableHostileTargetWithin(magic.range);
			}
			else {
				// After the first hop, the next victim is picked among the current target's own
				// allies within range; chosenList, holding every creature hit so far, is passed to
				// that lookup.
				target = target.getARandomAttackableFriendlyTargetWithin(magic.range, chosenList);
			}

			if (target == null) break;

			chosenList.Add(target);

			int resist = target.dataobj.r_lightningResist;
			float resistFactor = Monster.getResistFactor(resist);

			// Each hop is weaker by effectFactor of the level factor: with effectFactor 0.2 the
			// first three hops deal 1.0, 0.8 and 0.6 times lvFactor.
			float factor = (1.0f - ((float)i) * magic.effectFactor) * lvFactor;
			int intePts = caster.dataobj.getRandomIntelligencePoints();
			int dmg = Mathf.RoundToInt((float)intePts * factor * resistFactor * extraEffectFactor);
			target.hurt(0, dmg, caster, false, false);

			if (i == 0) {
				// The first bolt starts at the caster's hand; later bolts start where the previous
				// one ended, drawing a connected chain.
				fromPos = caster.getHandPos();
			}
			else {
				fromPos = toPos;
			}
			toPos = target.getHitPos();

			playLightningAnim(fromPos, toPos);

			SoundManager.play("attack_lightning", caster.transform.position);

			yield return new WaitForSeconds(0.1f);
		}
	}

	public void performSwarm (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		List<MonsterSprite> targets = caster.getHostileTargetsWithin(magic.range, false);
		if (targets != null) {
			int maxCount = magic.targetNumber;
			float lvFactor = magic.getLevelFactor();
			bool bPlaySoundOnce = true;
			int count = 0;

			GameObject animPrefab = (GameObject)Resources.Load("Prefabs/anim_icicle_prefab", typeof(GameObject));
			if (animPrefab != null) {
				Utils.shuffle(targets);
				foreach (MonsterSprite target in targets) {
					if (target.isAttackable) {
						// The sound flag is passed to shootBullet for the first attackable target
						// only, then cleared below.
						Bullet bullet = caster.shootBullet(Bullet.Type.Swarm, target, null, bPlaySoundOnce);
						if (bullet != null) {
							bullet.bSkipCheckDistance = true;
							// Damage is deferred to the bullet's hit callback and uses poison
							// resistance; it is skipped if the target died or became invalid while
							// the bullet was flying.
							bullet.onHitCB = delegate(Bullet b) {
								if (Utils.isObjValid(b.target) && b.target.isAlive()) {
									MonsterSprite target2 = b.target;
	
									int resist = target2.dataobj.r_poisonResist;
									float resistFactor = Monster.getResistFactor(resist);
									
									float factor = magic.effectFactor * lvFactor;
									int intePts = caster.dataobj.getRandomIntelligencePoints();
									int dmg = Mathf.RoundToInt((float)intePts * factor * resistFactor * extraEffectFactor);
									target2.hurt(0, dmg, caster, false, false);
								}
							};
						}
		
						bPlaySoundOnce = false;
					}

					// Every visited target counts toward targetNumber here, including ones skipped
					// as not attackable.
					count++;
					if (count >= maxCount) {
						break;
					}
				}
			}
		}
	}

	public void performHeal (MonsterSprite caster, MonsterSprite target, Magic magic, float extraEffectFactor=1.0f)
	{
		if (target != null) {
			Bullet bullet = caster.shootBullet(Bullet.Type.HealingBolt, target, null, true);
			if (bullet != null) {
				bullet.bSkipCheckDistance = true;
				// The heal amount is rolled only when the bolt hits, so it uses a fresh
				// intelligence roll at that moment.
				bullet.onHitCB = delegate(Bullet b) {
					if (Utils.isObjValid(b.target) && b.target.isAlive()) {
						float lvFactor = magic.getLevelFactor();
						float factor = magic.effectFactor * lvFactor;
						int incHp = Mathf.RoundToInt((float)caster.dataobj.getRandomIntelligencePoints() * factor * extraEffectFactor);
						// The health bar and healing particles appear only when increaseHp reports
						// true.
						if (target.increaseHp(incHp)) {
							target.showHealthBar();
	
							Vector2 targetPos = target.getBodyPos();
							Utils.createParticleEffectGameObject("particle_healing_effect", targetPos, effectLayer);
						}
					}
				};
			}
		}
		else {
			Utils.logWarning("there is no target!");
		}
	}

	public void performCureChain (MonsterSprite caster, MonsterSprite target, Magic magic, float extraEffectFactor=1.0f)
	{
		StartCoroutine(processCureChain(caster, target, magic, extraEffectFactor));
	}

	private IEnumerator processCureChain (MonsterSprite caster, MonsterSprite target, Magic magic, float extraEffectFactor=1.0f)
	{
		int maxCount = magic.targetNumber;
		float lvFactor = magic.getLevelFactor();

		Vector2 fromPos = Vector2.zero, toPos = Vector2.zero;
		List<MonsterSprite> chosenList = new List<MonsterSprite>();

		SoundManager.play("healing_beam", caster.transform.position);

		for (int i=0; i<maxCount; i++) {
			// The caster is added to chosenList every pass so a later hop isn't routed back to the
			// caster.
			chosenList.Add(caster);
			if (i > 0) {
				// The first hop uses the target passed in; each later hop picks a random living
				// ally of the previous target within range.
				target = target.getARandomAliveFriendlyTargetWithin(magic.range, chosenList);
			}

			if (target == null) break;

			chosenList.Add(target);

			if (i == 0) {
				fromPos = caster.getHandPos();
			}
			else {
				fromPos = toPos;
			}
			toPos = target.getHitPos();

			GameObject bulletObj = Utils.createParticleEffectGameObject("particle_healing_beam", fromPos, effectLayer);
			Bullet bullet = bulletObj.GetComponent<Bullet>();
			bullet.speed = 1.5f;
			bullet.bDoFadeOutWhenHit = false;
			bullet.shooter = caster.gameObject;
			bullet.target = target;

			float factor = (1.0f - ((float)i) * magic.effectFactor) * lvFactor;
			// The hop's strength travels on the bullet as custVal, and the hit callback reads it
			// back from b.custVal, so each beam heals with its own hop factor even though the
			// callbacks fire later.
			bullet.custVal = factor;
			bullet.bSkipCheckDistance = true;
			bullet.onHitCB = delegate(Bullet b) {
				MonsterSprite target2 = b.target;
				if (target2.isAlive()) {
					int incHp = Mathf.RoundToInt((float)caster.dataobj.getRandomIntelligencePoints() * b.custVal * extraEffectFactor);
					if (target2.increaseHp(incHp)) {
						target2.showHealthBar();
						Vector2 targetPos = target2.getBodyPos();
						Utils.createParticleEffectGameObject("particle_healing_effect", targetPos, effectLayer);
					}
				}
			};

			bullet.move(fromPos, toPos);

			// Beams are launched 0.3 seconds apart; each one heals independently when it arrives.
			yield return new WaitForSeconds(0.3f);
		}
	}

	public void performRejuvenation (MonsterSprite caster, MonsterSprite target, Magic magic, float extraEffectFactor=1.0f)
	{
		if (target != null) {
			int time = magic.effectTime;
			float lvFactor = magic.getLevelFactor();
			float factor = magic.effectFactor * lvFactor;
			// The per-tick amount is fixed at cast time and handed to a RestoreHp effect lasting
			// magic.effectTime.
			int inc = Mathf.RoundToInt((float)caster.dataobj.getRandomIntelligencePoints() * factor * extraEffectFactor);
			target.affectEffect(Effect.Type.RestoreHp, time, inc);

			GameObject iconObj = Utils.createSpriteGameObject("effect_leaf");
			iconObj.name = "magic leaf";
			// Parenting the leaf to the target makes the icon follow the creature while it blinks
			// out over two seconds.
			iconObj.transform.SetParent(target.transform);
			iconObj.transform.position = target.getBodyPos();
			iconObj.transform.localScale = new Vector2(0.4f, 0.4f);
			Utils.setSortingOrder(iconObj, Const.SORTING_ORDER_TOPMOST);
			Utils.blinkFadeOut(iconObj, 2.0f, 10, true);

			SoundManager.play("rejuvenation", caster.transform.position);
		}
		else {
			Utils.logWarning("there is no target!");
		}
	}

	public void performResurrect (MonsterSprite caster, MonsterSprite target, Magic magic, float extraEffectFactor=1.0f)
	{
		float lvFactor = magic.getLevelFactor();
		// Only a dead target is revived; a living or null target falls through to the warning.
		if (target != null && !target.isAlive()) {
			int baseInte = caster.dataobj.level * 5;
			int intePts = caster.dataobj.getRandomIntelligencePoints();
			// The roll is compared with a baseline of five points per caster level.
			float intePtsFactor = (float)intePts / (float)baseInte;
			float factor = magic.effectFactor * lvFactor * intePtsFactor * extraEffectFactor;
			// Capping at 1 keeps revived hp and mp at or below their maximums. Example: caster
			// level 10 gives baseline 50; a roll of 60 gives 1.2; with effectFactor 0.5, level
			// factor 1 and extra 1 the factor is 0.6, so a 200 maxHp target returns with 120 hp.
			if (factor > 1) factor = 1.0f;
			int hp = Mathf.RoundToInt((float)target.dataobj.maxHp * factor);
			// Mana is set directly before resurrect is called, using the same capped factor as
			// health.
			target.dataobj.mp = Mathf.RoundToInt((float)target.dataobj.maxMp * factor);
			target.resurrect(hp);
		}
		else {
			Utils.logWarning("there is no target!");
		}
	}

	public void performSummonBat (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		createSummonedCreature(caster, magic, Monster.Type.Bat, extraEffectFactor);
	}

	public void performSummonImp (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		createSummonedCreature(caster, magic, Monster.Type.Imp, extraEffectFactor);
	}

	public void performSummonHellhound (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		createSummonedCreature(caster, magic, Monster.Type.Hellhound, extraEffectFactor);
	}

	public void performSummonDragon (MonsterSprite caster, Magic magic, float extraEffectFactor=1.0f)
	{
		createSummonedCreature(caster, magic, Monster.Type.Dragon, extraEffectFactor);
	}

	/// <summary>
	/// Returns the square root of the intelligence roll over five points per level, which dampens
	/// high rolls. Example: level 10 and 80 points give 80 / 50 = 1.6, and its square root is about
	/// 1.265.
	/// </summary>
	public static float getInteFactor (int intePts, int casterLevel)
	{
		int baseInte = casterLevel * 5;
		float factor = (float)intePts / (float)baseInte;
		factor = Mathf.Sqrt(factor);

		return factor;
	}

	private void createSummonedCreature (MonsterSprite caster, Magic magic, Monster.Type type, float extraEffectFactor=1.0f)
	{
		int casterLv = caster.dataobj.level;
		float lvFactor = magic.getLevelFactorForSummon();

		int count = magic.targetNumber;
		int time = magic.effectTime;
		float eff = magic.effectFactor;

		for (int i=0; i<count; i++) {
			int intePts = caster.dataobj.getRandomIntelligencePoints();
			float factor = getInteFactor(intePts, casterLv);
			// Level factor and extraEffectFactor are added as bonuses above 1 rather than
			// multiplied in.
			factor = factor + (lvFactor - 1) + (extraEffectFactor - 1);

			// Example: caster level 10, intelligence factor 1.265, level factor 1.1, extra 1 give
			// 1.365; with effectFactor 0.5 the level is 10 x 0.5 x 1.365 = 6.825, rounded to 7.
			// Each creature rolls its own intelligence, so summons from one cast can differ in
			// level.
			int lv = Mathf.RoundToInt((float)casterLv * eff * factor);
			if (lv < 1) {
				lv = 1;
			}

			// Only the first summon of the cast is created with bAfterPause set.
			bool bAfterPause = (i == 0);
			// The adventure scene takes precedence over the arena; when neither instance exists no
			// creature is created.
			if (AdventureScene.instance != null) {
				AdventureScene.instance.createSummonedCreature(caster, type, lv, time, bAfterPause);
			}
			else if (ArenaScene.instance != null) {
				ArenaScene.instance.createSummonedCreature(caster, type, lv, time, bAfterPause);
			}
		}
	}
}
