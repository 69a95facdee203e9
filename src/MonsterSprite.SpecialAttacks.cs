/*
 * Sets up a monster's special attacks and its visual effects. Most attack starters stop the
 * monster, pick a pose, raise a flag and set spRemainTime as the attack's duration. The creator
 * methods spawn the actual hazards (bombs, fire columns, needle rain, lightning bolts) around the
 * monster's foot position. A charge has two steps: charge aims a point and draws a path sprite
 * into chargePath, and chargeTo later drives the PolyNavAgent to a given end point. Effect packs
 * are child objects of effectPanel, keyed by their object name so they can be found and reused.
 * The file also declares nested enums and delegates, plus test helpers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PolyNav;

// MonsterSprite
public partial class MonsterSprite : MyObject
{
	/// <summary>
	/// Each filtering step can yield null, and the method then returns null without choosing a
	/// target. When exceptList is given, its members are removed from the living friends before one
	/// is picked at random.
	/// </summary>
	public MonsterSprite getARandomAliveFriendlyTargetWithin(float range, List<MonsterSprite> exceptList = null)
	{
		List<MonsterSprite> friends = getFriendlyTargetsWithin(range, true);
		if (friends != null)
		{
			List<MonsterSprite> alives = getTargetsAliveFromList(friends);
			if (alives != null)
			{
				List<MonsterSprite> filteredList = (exceptList != null) ? getTargetsExceptFromList(alives, exceptList) : alives;					
				return getARandomTargetFromList(filteredList);
			}
		}
		return null;
	}
	
	public void createChargePath(Vector2 beginPos, Vector2 endPos)
	{
		
		GameObject obj = Utils.getPrefab("Charge Path");
		if (obj != null)
		{
			// The path sprite is parented to the scene's effect layer, not to the monster, so it
			// stays put while the monster moves.
			GameObject chargeObj = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
			chargeObj.transform.SetParent(adventureScene.getEffectLayer());
			// 32767 is the largest value a 16-bit sorting order can hold, which keeps the path
			// above everything else in its layer.
			Utils.setSortingOrder(chargeObj, 32767);
			
			float dx = endPos.x - beginPos.x;
			float dy = endPos.y - beginPos.y;
			
			float distance = Utils.getDistance(endPos, beginPos);
			// Only the x scale follows the distance. For example, from (0,0) to (7,0) the distance
			// is 7 and the scale becomes (1.75, 0.5).
			chargeObj.transform.localScale = new Vector2(distance / 4.0f, 0.5f);
			
			float angle = Utils.getAngle(beginPos, endPos);
			float rad = Utils.angle2Radian(angle);
			chargeObj.transform.rotation = Quaternion.Euler(0, 0, angle);
			
			Vector2 size = Utils.getBoundarySize(chargeObj);
			float hx = dx / 2;
			float hy = dy / 2;
			
			// The sprite is placed at the midpoint of the two points. In the example above that is
			// (3.5, 0), so the rotated sprite covers the segment between them.
			chargeObj.transform.position = new Vector2(beginPos.x + hx, beginPos.y + hy);
			
			// Only the most recent path is kept here; removeChargePath destroys it and clears the
			// field.
			chargePath = chargeObj;
		}
		else
		{
			logWarning("cannot get the prefab!");
		}
	}
	
	public void removeChargePath()
	{
		if (chargePath != null)
		{
			Destroy(chargePath);
			chargePath = null;
		}
	}
	
	public bool charge(MonsterSprite refMonster)
	{
		if (isValid && gameObject.activeInHierarchy && isActionable && refMonster != null)
		{
			// Any earlier path is removed first, so at most one path is tracked per monster.
			removeChargePath();
			stop();
			idle();
			
			bWillCharge = true;
			
			becomeInvincible();
			
			spRemainTime = 2.0f;
			
			
			
			Vector2 myPos = getFootPos();
			Vector2 monsterPos = refMonster.getFootPos();
			float angle = Utils.getAngle(myPos, monsterPos);
			// The end point always lies 7 units from the monster's own foot, in the direction of
			// the target, whatever the target's distance. For a target 3 units away, the charge
			// ends 4 units past it.
			chargePos = Utils.getPosWithAngleFromPos(myPos, angle, 7.0f);
			
			createChargePath(getFootPos(), chargePos);
			
			return true;
		}
		return false;
	}
	
	private void chargeTo(Vector2 endPos)
	{
		if (!isActionable)
		{
			logWarning("unable to charge!");
			return;
		}
		Vector2 beginPos = getFootPos();
		// orgMovePos keeps the charge destination, and bMoving and bCharging mark the movement as
		// a charge.
		orgMovePos = endPos;
		bMoving = true;
		bCharging = true;
		
		
		enableCollider(true);
		setWalkSpeed(9.0f);
		// Facing changes only when the x coordinates differ, so a purely vertical charge keeps the
		// current direction.
		if (endPos.x != beginPos.x)
		{
			changeDirection(endPos.x > beginPos.x);
		}
		
		PolyNavAgent agent = GetComponent<PolyNavAgent>();
		if (agent != null)
		{
			// Stopping the agent first discards any path it was following before the new
			// destination is set.
			agent.Stop();
			agent.SetDestination(endPos);
		}
		else
		{
			logError("cannot get the PolyNavAgent object!!!");
		}
	}
	
	public void createHoldingBomb()
	{
		GameObject obj = Utils.getPrefab("static_bomb");
		if (obj != null)
		{
			GameObject bombObj = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
			bombObj.transform.SetParent(stuffPanel.transform);
			bombObj.transform.position = getHandPosLeft();
			
			bombObj.transform.localScale = new Vector2(0.5f, 0.5f);
			bombObj.name = "static_bomb";
			int orgOrder = getSortingOrder();
			Utils.setSortingOrder(bombObj, orgOrder + 5);
			// foreach over a Transform visits only direct children, so deeper descendants do not
			// receive the raised order.
			foreach (Transform child in bombObj.transform)
			{
				Utils.setSortingOrder(child, orgOrder + 5);
			}
		}
		else
		{
			logWarning("cannot find the prefab");
		}
	}
	
	public void createHoldingPoison()
	{
		GameObject obj = Utils.getPrefab("poison_potion");
		if (obj != null)
		{
			GameObject poisonObj = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
			poisonObj.transform.SetParent(stuffPanel.transform);
			poisonObj.transform.position = getHandPosLeft();
			
			poisonObj.transform.localScale = new Vector2(0.5f, 0.5f);
			poisonObj.name = "poison_potion";
			int orgOrder = getSortingOrder();
			Utils.setSortingOrder(poisonObj, orgOrder + 5);
			// As with the bomb, only the root and its direct children get the order 5 above the
			// monster.
			foreach (Transform child in poisonObj.transform)
			{
				Utils.setSortingOrder(child, orgOrder + 5);
			}
		}
		else
		{
			logWarning("cannot find the prefab");
		}
	}
	
	
	
	
	
	public void createLightningBolts()
	{
		// The foot position is captured once, so every delayed bolt spawns where the monster stood
		// at cast time, even if it has moved since.
		Vector2 fromPos = getFootPos();
		// Spawns 3 to 5 bolts from the foot position, each at a random delay of up to
		// 0.2 s, while the sound plays once straight away.
		int num = Utils.randomIntWithin(3, 5);
		for (int i = 0; i < num; i++) {
			float interval = Utils.randomWithin(0f, 0.2f);
			
			delayProcess(interval, delegate {
				MyLightningBolt.getInstance(fromPos);
			});
		}

		SoundManager.play("cast_lightning_bolt");
	}
	
	public void releaseGas()
	{
		stop();
		take();
		
		bPoisoning = true;
		// Gas lasts 4 seconds, twice as long as bombing or needle rain.
		spRemainTime = 4;
		
		playPoisionFog();
		SoundManager.play("smoke_puff2");
	}
	
	public void throwBombs()
	{
		stop();
		stand();
		
		bBombing = true;
		spRemainTime = 2;
	}
	
	/// <summary>
	/// A negative argument means "pick at random", with distance drawn from 0.5 to 2.0 and size
	/// from 0.5 to 1.0. Passing 0 uses 0 as given. The bomb is created with the foot position as
	/// its origin and the random point as its landing position.
	/// </summary>
	public Bomb createBomb(float sizeFactor = -1, float distance = -1)
	{
		Vector2 orgPos = getFootPos();
		
		if (distance < 0)
		{
			distance = Utils.randomWithin(0.5f, 2.0f);
		}
		
		// The angle is a whole number of degrees, so landing points fall on integer-degree
		// directions around the foot.
		int angle = Utils.randomInt(360);
		Vector2 pos = Utils.getPosWithAngleFromPos(orgPos, angle, distance);
		
		if (sizeFactor < 0)
		{
			sizeFactor  = Utils.randomWithin(0.5f, 1.0f);
		}
		
		return Bomb.getInstance(orgPos, pos, sizeFactor, true, true);
	}
	
	public void callFireColumns()
	{
		stop();
		stand();
		
		bCallingFire = true;
		spRemainTime = 3;
	}
	
	public FireColumn createFireColumn(float distance = -1)
	{
		Vector2 orgPos = getFootPos();
		
		if (distance < 0)
		{
			// Fire columns land farther out than bombs by default, between 1 and 3 units.
			distance = Utils.randomWithin(1.0f, 3.0f);
		}
		
		int angle = Utils.randomInt(360);
		Vector2 pos = Utils.getPosWithAngleFromPos(orgPos, angle, distance);
		
		return FireColumn.getInstance(pos);
	}
	
	public NeedleRain callNeedleRain()
	{
		stop();
		take();
		
		bCallingNeedle = true;
		// This 2 seconds matches NeedleRain.DEFAULT_REMAIN_TIME, so the pose lasts as long as the
		// rain does.
		spRemainTime = 2;
		
		return NeedleRain.getInstance(getFootPos());
	}
	
	public void playSpeedUpEffect()
	{
		playEffectsPack("speed_up");
	}
	
	public void playAttackUpEffect()
	{
		playEffectsPack("attack_up");
	}
	
	public virtual void playFrozenEffect()
	{
		playEffectsPack("frozen_retain");
	}
	
	public void playFrozenDisappearEffect()
	{
		playEffectsPack("frozen_disappear");
		// The retained frozen pack stays under the disappear animation for 0.5 s before it is
		// removed.
		delayProcess(0.5f, removeFrozenEffect);
	}
	
	public void removeFrozenEffect()
	{
		removeEffectSprite("frozen_retain");
	}
	
	public void playPoisionFog()
	{
		playEffectsPack("poisonous_fog__appear");
		// The retained fog starts after 0.4 s, following the appear effect.
		delayProcess(0.4f, delegate {
			playEffectsPack("poisonous_fog__retain");
		} );
	}
	
	public void removePoisonFog()
	{
		removeEffectSprite("poisonous_fog__retain");
	}
	
	public void playPoisionEffect()
	{
		playEffectsPack("poisoning_retain");
	}
	
	public void removePoisonEffect()
	{
		removeEffectSprite("poisoning_retain");
	}
	
	public GameObject playEffectsPack(string objectName, int sortingOffset = 0)
	{
		// The lookup is by child name, so asking again for a pack that is already playing returns
		// the existing object and nothing is stacked.
		Transform child = effectPanel.transform.Find(objectName);
		if (child != null)
		{
			return child.gameObject;
		}
		else
		{
			GameObject obj = Utils.getPrefab(objectName, true);
			if (obj != null)
			{
				GameObject effectObj = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.transform.localPosition = Vector2.zero;
				// The object is given the requested name so the Find above matches it on later
				// calls.
				effectObj.name = objectName;
				int orgOrder = getSortingOrder();
				// The effect draws 5 orders above the monster plus sortingOffset, and so do its
				// direct children.
				Utils.setSortingOrder(effectObj, orgOrder + 5 + sortingOffset);
				foreach (Transform childNode in effectObj.transform)
				{
					Utils.setSortingOrder(childNode, orgOrder + 5 + sortingOffset);
				}
				return effectObj;
			}
			else
			{
				logWarning("cannot find the prefab!");
			}
		}
		return null;
	}
	
	
	
	public enum AnimStatus
	{
		Stand = 0,
		Idle,
		Walk,
		Take,
		Dead
	}
	
	public enum Emotion
	{
		Happy = 0,
		Talking,
		Surprise,
		Disappoint,
		Angry
	}
	
	public delegate List<MonsterSprite> GetMonstersDelagte();
	public delegate void OnArriveDelegate(MonsterSprite m);
	public delegate void OnDeadDelegate(MonsterSprite m);
	public delegate void OnHurtDelegate(MonsterSprite m, int dmg);
	public delegate void OnJoinDelegate(MonsterSprite m);
	public delegate void OnRemoveDelegate(MonsterSprite m);
	public delegate void OnTransformDelegate(MonsterSprite m);
	public delegate void ProcessNextActionDelegate(MonsterSprite ms);
	
	public enum Sign
	{
		VIP = 0,
		Richman
	}
	
	public delegate void TmpArriveDelegate(MonsterSprite m);
	
	/// <summary>
	/// The base version only advances testingIndex.
	/// </summary>
	protected virtual void testing()
	{
		++testingIndex;
	}
	
	/// <summary>
	/// Places a check point at each of the monster's key positions, with the talking position taken
	/// for its current facing, to show where they lie.
	/// </summary>
	protected void testing_showKeyPos()
	{
		take();
		
		Utils.createCheckPoint(getHeadPos());
		
		Utils.createCheckPoint(getBodyPos());
		
		
		Utils.createCheckPoint(getHandPos());
		
		
		Utils.createCheckPoint(getFootPos());
		
		Utils.createCheckPoint(getBloodSplashPos());
		
		Utils.createCheckPoint(getTriggerPos());
		
		Utils.createCheckPoint(getTalkingPos(bFaceRight));
	}
	
	protected void testing_drinkPotion()
	{
		// Applies only to a real monster that is not fake, transformed or giant.
		if (dataobj.isMonster())
		{
			if (bFake == false && bTransform == false && bGiant == false)
			{
				if (dataobj.workingPotion != null)
				{
					// Any potion already in effect is removed and cleared before the Green_Purple
					// potion is drunk.
					dataobj.workingPotion.removeEffectWithMonster();
					dataobj.workingPotion = null;
				}
				Potion.Type type = Potion.Type.Green_Purple;
				Potion potion = Potion.getInstance(type, 1);
				drink(potion);
			}
		}
    }
}
