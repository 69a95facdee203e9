/*
 * Drives a monster's on-screen state: status overlays, body-part animations, the whirl effect and
 * what happens on death. Each create method is find-or-create: it returns an existing child of
 * effectPanel with the requested name, so repeated calls never stack duplicates. The idle, walk,
 * take, stand and dead methods share one currAnimCoroutine slot and the animStatus and animState
 * fields. Each one calls checkAnimStatus while animStatus still holds the old status, so the
 * sprite changes of the state being left are undone first. checkDead handles resurrection, credits
 * the kill, splits experience and money among the hero group and the damage dealers, then fires
 * onDeadCB.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MonsterSprite : MyObject {

	/// <summary>
	/// Returns the existing child of effectPanel named objectName if there is one. Otherwise it
	/// instantiates the fear prefab under effectPanel, places it at getHigherHeadPos and sets its
	/// sorting order 5 above the monster's so it draws on top. Returns null when the sprite is not
	/// valid, effectPanel is null or the prefab cannot be loaded.
	/// </summary>
	public GameObject createFearAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			// Resources.Load yields null when nothing exists at this path, so the else branch
			// below is the only outcome in that case.
			GameObject prefab = Resources.Load("Prefabs/fear_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				// The +5 keeps the overlay above every part of the monster; with a monster order
				// of 100 the overlay gets 105.
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same find-or-create flow as createFearAnimation, using the chaos prefab.
	/// </summary>
	public GameObject createChaosAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/chaos_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same find-or-create flow as createFearAnimation, using the stun prefab.
	/// </summary>
	public GameObject createStunnedAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/stun_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same find-or-create flow as createFearAnimation, using the fragile prefab.
	/// </summary>
	public GameObject createFragileAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/fragile_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same find-or-create flow as createFearAnimation, using the taunt prefab.
	/// </summary>
	public GameObject createTauntAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/taunt_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a particle effect at the foot position plus offset rather than at the head. An offset
	/// of (0, 0.5) places it half a unit above getFootPos. As with the other creators, an existing
	/// child with the same name is returned unchanged and the offset is ignored.
	/// </summary>
	public GameObject createParticleEffect1(string objectName, Vector2 offset)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			Vector2 pos = getFootPos() + offset;
			GameObject go = Utils.createParticleEffectGameObject("particle_1", pos, effectPanel.transform);
			if (go != null)
			{
				go.name = objectName;
				return go;
			}
			else
			{
				logWarning("cannot create particle effect game object!");
			}
		}
		return null;
	}

	/// <summary>
	/// Same find-or-create flow as the other overlays. It also hands the overlay's Shaking
	/// component its resting local position, so the shake oscillates around the head spot.
	/// </summary>
	public GameObject createCurseAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/curse_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);
				// The pivot is read only after SetParent and the position assignment. Reading it
				// earlier would capture the prefab's default position instead of the head spot.
				Shaking shakingScript = go.GetComponent<Shaking>();
				shakingScript.pivotPos = go.transform.localPosition;

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same as createCurseAnimation, including the Shaking pivot setup, but with the slow prefab.
	/// </summary>
	public GameObject createSlowAnimation(string objectName)
	{
		if (isValid && effectPanel != null)
		{
			Transform subObj = effectPanel.transform.Find(objectName);
			if (subObj != null)
			{
				return subObj.gameObject;
			}
			GameObject prefab = Resources.Load("Prefabs/slow_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject go = GameObject.Instantiate(prefab); 
				go.transform.SetParent(effectPanel.transform);
				go.name = objectName;
				Vector2 pos = getHigherHeadPos();
				go.transform.position = pos;
				int sortingOrder = getSortingOrder() + 5;
				Utils.setSortingOrder(go, sortingOrder);
				Shaking shakingScript = go.GetComponent<Shaking>();
				shakingScript.pivotPos = go.transform.localPosition;

				return go;
			}
			else
			{
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Always turns to face the other monster and shows the emotion. If that monster carries a
	/// Player component and this one is marked bAlly inside an adventure, this monster joins the
	/// player. The join closes the player's dialogue, plays a sound, and 2.5 seconds later fires
	/// onJoinCB and unlocks the creature type.
	/// </summary>
	public void talkWith(MonsterSprite monster, Emotion emotion)
	{
		if (isValid && monster != null && monster.transform != null)
		{
			face(monster);
			showEmotion(emotion);

			Player player = monster.GetComponent<Player>();
			if (player != null)
			{
				if (bAlly && adventureScene != null)
				{
					// bAlly is cleared at once, before the delay, so another talk during the 2.5
					// seconds cannot start a second join.
					bAlly = false;

					assignBoss(player, false, 1f);

					player.hideDialogue();

					playSoundEffect("monster_join");

					delayProcess(2.5f, () => {
						
						if (onJoinCB != null) {
							onJoinCB(this);
						}

						// The unlock alert appears only when unlockCreatureType reports that the
						// type was newly unlocked, so a repeat join of a known type shows nothing.
						bool bNewMonster = GameData.instance.unlockCreatureType(dataobj.type);
						if (bNewMonster)
						{
							adventureScene.showUnlockMonsterAlert(dataobj.type);
						}
					});
				}
			}
		}
	}

	/// <summary>
	/// Unlike walk, this restarts the idle coroutine even when already idle, so the bob cycle
	/// restarts from the current animState.
	/// </summary>
	public virtual void idle()
	{
		if (!isAlive())
		{
			return;
		}

		removeExtraDisplay(false);

		// Must run before animStatus is reassigned, because checkAnimStatus compares against the
		// status being left.
		checkAnimStatus(AnimStatus.Idle);
		if (currAnimCoroutine != null)
		{
			StopCoroutine(currAnimCoroutine);
			currAnimCoroutine = null;
		}
		currAnimCoroutine = idleCoroutine();
		StartCoroutine(currAnimCoroutine);
		animStatus = AnimStatus.Idle;
	}

	/// <summary>
	/// Bobs the parts through three steps of animState: 0 all at rest, 1 head and custobj lowered
	/// by 0.03, 2 all parts lowered. animState is shared with walkCoroutine and is not reset on a
	/// switch; the wrap checks in both loops bring any leftover value back into range.
	/// </summary>
	private IEnumerator idleCoroutine()
	{
		while (true)
		{
			if (isValid)
			{
				updateSpriteDisplayLocation(animState);
				animState++;
				if (animState > 2)
				{
					animState = 0;
				}
			}
			yield return new WaitForSeconds(DEFAULT_WALK_INTERVAL);
		}
	}

	/// <summary>
	/// Parts whose threshold is reached move down by 0.03 local units. A state of 0 puts every part
	/// back at zero, which is how checkAnimStatus resets the pose.
	/// </summary>
	private void updateSpriteDisplayLocation(int state=0)
	{
		Vector2 moveOffset = new Vector2(0.0f, -0.03f);

		head.transform.localPosition = (state < 1) ? Vector2.zero : moveOffset;
		body.transform.localPosition = (state < 2) ? Vector2.zero : moveOffset;
		hands.transform.localPosition = (state < 2) ? Vector2.zero : moveOffset;
		custobj.transform.localPosition = (state < 1) ? Vector2.zero : moveOffset;
		stuffPanel.transform.localPosition = (state < 2) ? Vector2.zero : moveOffset;
	}

	/// <summary>
	/// Alternates legs between the "-legs_2" and "-legs" sprites. If idle left animState at 2, the
	/// first pass restores the legs, 3 wraps to 0, and the alternation continues from there.
	/// </summary>
	private IEnumerator walkCoroutine()
	{
		while (true)
		{
			if (animState == 0) {
				changeLegsSprite();
			} else {
				restoreLegsSprite();
			}

			animState++;
			if (animState > 1) {
				animState = 0;
			}
			yield return new WaitForSeconds(walkInterval);
		}
	}

	/// <summary>
	/// Only switches when not already walking, so calling this every frame keeps one running cycle
	/// instead of restarting it. It also clears a frozen effect before walking.
	/// </summary>
	public virtual void walk()
	{
		if (!isAlive())
		{
			logWarning("the monster is still alive, can't process...");
			return;
		}

		if (animStatus != AnimStatus.Walk) {

			removeExtraDisplay(false);

			removeFrozenEffect();

			checkAnimStatus(AnimStatus.Walk);
			if (currAnimCoroutine != null)
			{
				StopCoroutine(currAnimCoroutine);
				currAnimCoroutine = null;
			}
			currAnimCoroutine = walkCoroutine();
			StartCoroutine(currAnimCoroutine);
			animStatus = AnimStatus.Walk;
		}
	}

	public bool isAnimStatus(AnimStatus status)
	{
		return animStatus == status;
	}

	/// <summary>
	/// Undoes the visuals tied to the current animStatus when leaving it: hands after Take, legs
	/// after Walk, and the whole dead pose after Dead. It ends by resetting all part offsets, so no
	/// state inherits a lowered idle pose.
	/// </summary>
	private void checkAnimStatus(AnimStatus nextStatus)
	{
		if (isValid)
		{
			// see if need to restore the hands image
			if (nextStatus != AnimStatus.Take && animStatus == AnimStatus.Take)
			{
				restoreHandsSprite();
			}

			// see if need to restore the legs
			if (nextStatus != AnimStatus.Walk && animStatus == AnimStatus.Walk)
			{
				restoreLegsSprite();
			}

			// see if need to restore from dead
			if (nextStatus != AnimStatus.Dead && animStatus == AnimStatus.Dead)
			{
				// Leaving Dead reloads the head, swaps the dead face and dead shadow back for the
				// normal shadow, and clears the -90 degree tilt on this object and on every
				// effectPanel child. Facing is reset to left.
				restoreHeadSprite();

				// change the standing sprites/shadows visual
				if (deadFace != null)
				{
					deadFace.SetActive(false);
				}
				if (deadShadow != null)
				{
					deadShadow.SetActive(false);
				}
				if (shadow != null)
				{
					shadow.SetActive(true);
				}

				// change rotation
				bFaceRight = false;
				this.transform.rotation = Quaternion.Euler(0, 0, 0);
				foreach (Transform subObj in effectPanel.transform)
				{
					subObj.rotation = Quaternion.Euler(0, 0, 0);
				}
			}

			if (nextStatus != AnimStatus.Idle && animStatus == AnimStatus.Idle)
			{
				stuffPanel.transform.localPosition = Vector2.zero;
			}

			updateSpriteDisplayLocation(0);
		}
	}

	/// <summary>
	/// Switches to the take pose at once and returns to idle after delay seconds, 0.2 by default.
	/// </summary>
	public virtual void takeAndIdle(float delay=0.2f)
	{
		take();

		delayProcess(delay, idle);
	}

	/// <summary>
	/// No coroutine runs in Take. The "-hands_2" sprite is held until the next status change, when
	/// checkAnimStatus restores the normal hands.
	/// </summary>
	public virtual void take()
	{
		if (!isAlive())
		{
			logWarning("the monster is still alive, can't process...");
			return;
		}

		checkAnimStatus(AnimStatus.Take);
		if (currAnimCoroutine != null)
		{
			StopCoroutine(currAnimCoroutine);
			currAnimCoroutine = null;
		}
		changeHandsSprite();
		animStatus = AnimStatus.Take;
	}

	/// <summary>
	/// body is the sprite that processWhirl measures; this returns null when it is missing.
	/// </summary>
	public virtual GameObject getMainSpriteObject()
	{
		if (body != null)
		{
			return body;
		}

		return null;
	}

	/// <summary>
	/// Reloads every part from the atlas with the current colour and opacity. If the monster is in
	/// Take, the grabbing hands are reapplied afterwards so the sprites still match animStatus.
	/// </summary>
	public void restoreSprites()
	{
		restoreHeadSprite();
		restoreHandsSprite();
		restoreLegsSprite();
		restoreBodySprite();

		loadCustSprite();

		if (animStatus == AnimStatus.Take)
		{
			changeHandsSprite();
		}
	}

	/// <summary>
	/// custobj is shown only when the data supplies a custom sprite; otherwise it is hidden. Its
	/// alpha comes from opacity like every other part.
	/// </summary>
	private void loadCustSprite()
	{
		if (custobj != null)
		{
			Sprite custSprite = dataobj.getCustSprite();
			if (custSprite != null) {
				Utils.changeSprite(custobj, custSprite);

				Color newColor = dataobj.getDisplayColor();
				newColor.a = opacity;
				Utils.setColor(custobj, newColor);

				custobj.SetActive(true);
			} else {
				custobj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Non-boss heads carry a style suffix: for filename F and style 3 the sprite is "F-head_3",
	/// while a boss uses "F-head". The dead face is also reloaded, then hidden, so it appears only
	/// once die activates it.
	/// </summary>
	private void restoreHeadSprite()
	{
		if (head != null)
		{
			string headFileName = dataobj.getFilename() + "-head";
			if (!dataobj.isBoss)
			{
				headFileName += "_" + dataobj.style;
			}
			Sprite headSprite = Utils.getSpriteFromSheet(headFileName, "monsters_atlas");
			Utils.changeSprite(head, headSprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(head, newColor);
		}

		if (deadFace != null) {
			string deadFaceFileName = dataobj.getFilename() + "-dead";
			Sprite deadFaceSprite = Utils.getSpriteFromSheet(deadFaceFileName, "monsters_atlas");
			Utils.changeSprite(deadFace, deadFaceSprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(deadFace, newColor);

			deadFace.SetActive(false);
		}
	}

	/// <summary>
	/// Hand, leg and body sprites share one naming scheme, filename plus a part suffix in
	/// "monsters_atlas", tinted with the display colour and with alpha set from opacity.
	/// </summary>
	private void changeHandsSprite()
	{
		if (hands != null)
		{
			string fileName = dataobj.getFilename() + "-hands_2";
			Sprite sprite = Utils.getSpriteFromSheet(fileName, "monsters_atlas");
			Utils.changeSprite(hands, sprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(hands, newColor);
		}
	}

	private void restoreHandsSprite()
	{
		if (hands != null)
		{
			string fileName = dataobj.getFilename() + "-hands";
			Sprite sprite = Utils.getSpriteFromSheet(fileName, "monsters_atlas");
			Utils.changeSprite(hands, sprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(hands, newColor);
		}
	}

	private void changeLegsSprite()
	{
		if (legs != null)
		{
			string fileName = dataobj.getFilename() + "-legs_2";
			Sprite sprite = Utils.getSpriteFromSheet(fileName, "monsters_atlas");
			Utils.changeSprite(legs, sprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(legs, newColor);
		}
	}

	private void restoreLegsSprite()
	{
		if (legs != null)
		{
			string fileName = dataobj.getFilename() + "-legs";
			Sprite sprite = Utils.getSpriteFromSheet(fileName, "monsters_atlas");
			Utils.changeSprite(legs, sprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(legs, newColor);
		}
	}

	private void restoreBodySprite()
	{
		if (body != null)
		{
			string fileName = dataobj.getFilename() + "-body";
			Sprite sprite = Utils.getSpriteFromSheet(fileName, "monsters_atlas");
			Utils.changeSprite(body, sprite);

			Color newColor = dataobj.getDisplayColor();
			newColor.a = opacity;
			Utils.setColor(body, newColor);
		}
	}

	/// <summary>
	/// Holds a still pose: the running coroutine is stopped and none replaces it. The parts are at
	/// rest because checkAnimStatus reset their offsets.
	/// </summary>
	public virtual void stand()
	{
		if (!isAlive())
		{
			logWarning("the monster is not alive, can't process...");
			return;
		}

		removeExtraDisplay(false);

		checkAnimStatus(AnimStatus.Stand);
		if (currAnimCoroutine != null)
		{
			StopCoroutine(currAnimCoroutine);
			currAnimCoroutine = null;
		}
		animStatus = AnimStatus.Stand;
	}

	/// <summary>
	/// Clears every extra display, the health bar and the charge path, and can move the monster to
	/// the dead sorting layer. It then stops the animation coroutine, shows the dead face, swaps
	/// shadows and tilts the monster -90 degrees about z.
	/// </summary>
	public virtual void die(bool bChangeSortingOrder=true)
	{
		if (isValid)
		{
			removeExtraDisplay(true);

			hideHealthBar(false);

			removeChargePath();

			if (bChangeSortingOrder)
			{
				initSortingOrder(SORTING_ORDER_OFFSET_DEAD);
			}

			checkAnimStatus(AnimStatus.Dead);
			if (currAnimCoroutine != null)
			{
				StopCoroutine(currAnimCoroutine);
				currAnimCoroutine = null;
			}

			if (deadFace != null) {
				deadFace.SetActive(true);
			}

			// This tilt is undone only by checkAnimStatus when the monster later leaves Dead.
			float deadAngle = -90;
			this.transform.rotation = Quaternion.Euler(0, 0, deadAngle);

			if (shadow != null) {
				shadow.SetActive(false);
			}

			if (deadShadow != null) {
				deadShadow.SetActive(true);
			}

			animStatus = AnimStatus.Dead;
		}
	}

	//--------------------
	// Effect methods
	//--------------------

	public virtual void whirl()
	{
		// Starts the whirl effect. The monster stops, loses all extra display, is deactivated and
		// has its collider disabled. A running whirl is replaced, and stopWhirl reverses every
		// step.
		elapsedWhirlingTime = 0;

		stop();
		removeExtraDisplay(true);
		deactivate();
		disableCollider();

		// The exact type is compared, so only a plain Player detaches the main camera and the
		// camera of the "MinimapCamera" object; a subclass of Player would not.
		if (typeof(Player) == this.GetType()) {
			Player player = (Player)this;
			player.stopCameraFollow();
			player.stopCameraFollow(GameObject.Find("MinimapCamera"));
		}

		if (whirlCoroutine != null) {
			StopCoroutine(whirlCoroutine);
		}
		whirlCoroutine = processWhirl();
		StartCoroutine(whirlCoroutine);
	}

	/// <summary>
	/// On each PERIOD_CALL_INTERVAL tick it rotates the monster by a random 0 to 360 degrees. The
	/// pivot is 0.4 from the body sprite's bounds centre, turned with the current z angle and
	/// mirrored by facing. At angle 0 the pivot lies 0.4 straight below the centre; at 90 it lies
	/// 0.4 to the side. The loop never ends on its own; only stopWhirl or StopAllCoroutines stops
	/// it.
	/// </summary>
	private IEnumerator processWhirl()
	{
		float interval = PERIOD_CALL_INTERVAL;

		if (shadow != null) {
			shadow.SetActive(false);
		}

		while (true)
		{
			float angle = Utils.randomWithin(0, 360);

			Vector2 pos = getFootPos();
			Vector2 size = getSize();
			float currAngle = transform.rotation.eulerAngles.z;
			float radian = Utils.angle2Radian(currAngle);
			float distance = -0.4f;
			float offsetX = (bFaceRight ? distance : -distance) * Mathf.Sin(radian);
			float offsetY = distance * Mathf.Cos(radian);

			GameObject mainObj = getMainSpriteObject();
			if (mainObj != null)
			{
				SpriteRenderer sr = mainObj.GetComponent<SpriteRenderer>();
				Vector3 anchorPoint = sr.bounds.center;
				anchorPoint.x += offsetX;
				anchorPoint.y += offsetY;

				transform.RotateAround(anchorPoint, Vector3.forward, angle);
			}

			yield return new WaitForSeconds(interval);
		}
	}

	public void stopWhirl()
	{
		if (whirlCoroutine != null) {
			StopCoroutine(whirlCoroutine);
			whirlCoroutine = null;
		}

		elapsedWhirlingTime = 0;

		// Facing is expressed as a 180 degree turn about Y, which also clears any z tilt left by
		// the whirl.
		float angle = bFaceRight ? 180 : 0;
		transform.rotation = Quaternion.Euler(0, angle, 0);

		activate();

		// Charger enemies resume their running state straight away.
		if (dataobj.enemyType == Monster.EnemyType.Charger)
		{
			running();
		}

		if (shadow != null) {
			shadow.SetActive(true);
		}

		// whirl cleared all effect overlays through removeExtraDisplay(true), so each active
		// effect redraws its own display here.
		updateDisplayByEffects();
		enableCollider();

		if (typeof(Player) == this.GetType()) {
			Player player = (Player)this;
			player.makeCameraFollow();
			player.makeCameraFollow(GameObject.Find("MinimapCamera"));
		}
	}

	public void updateDisplayByEffects()
	{
		Dictionary<Effect.Type, Effect> effects = dataobj.getEffects();
		foreach (Effect effect in effects.Values)
		{
			effect.updateOwnerDisplay();
		}
	}

	/// <summary>
	/// Always stops the weapon-holding animation and hides the dialogue, thinking bubble, held item
	/// and magical shield. A complete clear also destroys every child of effectPanel and
	/// specialIconsPanel and hides the health bar. A partial clear destroys only children named
	/// exactly "cast magic animation", so status overlays survive.
	/// </summary>
	public virtual void removeExtraDisplay(bool bComplete=false)
	{
		if (isValid)
		{
			stopHoldingWeaponAnim();

			if (bComplete)
			{
				stopShine();

				Utils.removeAllChildren(effectPanel);
				Utils.removeAllChildren(specialIconsPanel);

				hideHealthBar(true);

				unRunning();

				resetMaterial();
			}
			else
			{
				foreach (Transform subObj in effectPanel.transform)
				{
					if (0 == string.Compare(subObj.name, "cast magic animation"))
					{
						Destroy(subObj.gameObject);
					}
				}
			}

			hideDialogue();

			hideThinkingBubble();

			hideHoldingItem();

			hideMagicalShield();
		}
		else
		{
			logWarning("the object or transform is null!!!");
		}
	}

	/// <summary>
	/// The magic cooldown dictionary is replaced only when bDead is false, so checkDead, which
	/// passes true, keeps existing cooldowns.
	/// </summary>
	public void prepareForAdventure(bool bDead=false)
	{
		dataobj.resetForAdventure();

		if (!bDead)
		{
			magicCdDic = new Dictionary<int, int>();
		}
	}

	public void resetDeadElapsedTime()
	{
		deadElaspedTime = 0;
	}

	public bool isAbleToGainExp()
	{
		return isAlive() && dataobj.bCustomer && dataobj.isMonster() && !bFake;
	}

	// will return the reduced value that share to non-exceded monsters
	private int shareExpMoneyToCompanions(List<MonsterSprite> list, int totalExp, int totalMoney)
	{
		// Splits totalExp and totalMoney evenly among monsters able to gain exp, using integer
		// division: 10 exp among 3 gives 3 each, and the remainder is not handed out. Returns the
		// sum of the shares that increaseExp reported as fully unused, for redistribution. With no
		// eligible monster, nothing is given and 0 is returned.
		int reduced = 0;

		if (list != null)
		{
			// count the current level-available companions
			int count = 0;
			bool bThereAreNonexceeded = false;
			foreach (MonsterSprite monster in list)
			{
				if (monster.isAbleToGainExp())
				{
					count++;

					if (!monster.dataobj.isLevelExceed())
					{
						bThereAreNonexceeded = true;
					}
				}
			}

			// there are monsters need exp
			if (count > 0)
			{
				// average share the exp/money
				int eachExp = totalExp / count;
				int eachMoney = totalMoney / count;

				foreach (MonsterSprite monster in list)
				{
					if (monster.isAbleToGainExp())
					{
						int usedExp = monster.increaseExp(eachExp, bThereAreNonexceeded);
						monster.increaseMoney(eachMoney);

						if (usedExp == 0)
						{
							reduced += eachExp;
						}
					}
				}
			}
		}

		return reduced;
	}

	/// <summary>
	/// Runs the death sequence: halt, reset the sprites, remove the monster (after 1 second if
	/// summoned) or play die, and remove any monsters it summoned. Next it checks for resurrection.
	/// If there is none, it credits the kill, shares rewards, handles boss drops and fires
	/// onDeadCB.
	/// </summary>
	public virtual void checkDead(MonsterSprite killer)
	{
		// stop all action
		stop();

		StopAllCoroutines();

		becomeNonInvincible();

		prepareForAdventure(true);

		restoreSprites();

		hideMoneyEyes();

		if (bSummoned)
		{
			removeSelf(1);
		}
		else
		{
			die();
		}

		// remove summoned companions as well
		List<MonsterSprite> targets = getFriendlyTargets();
		foreach (MonsterSprite target in targets)
		{
			if (target.isValid && target.bSummoned && target.summoner == this)
			{
				target.stop();
				target.removeSelf(1);
			}
		}

		int hp = 0;

		// check if is being protected
		if (dataobj.hasSkill(Skill.Type.AngelBless))
		{
			// The skill's effectPoints is passed to Utils.chance; success revives with full max
			// HP. When the monster has AngelBless, the revive potion branch below is skipped even
			// if the roll fails.
			int chance = dataobj.skill.effectPoints;
			if (Utils.chance(chance))
			{
				dataobj.bResurrect = true;
				hp = dataobj.maxHp;
			}
		}
		// check potion(revive)
		else if (dataobj.workingPotion != null && dataobj.workingPotion.type == Potion.Type.White)
		{
			dataobj.bResurrect = true;
			hp = dataobj.workingPotion.hp;
		}

		// check resurrect
		if (dataobj.bResurrect)
		{
			dataobj.bResurrect = false;
			resurrect(hp, 2.0f);
		}
		else // dead
		{
			// Only humans start the auto-destroy routine; other corpses stay.
			resetDeadElapsedTime();

			if (dataobj.isHuman())
			{
				startAutoDestoryRoutine();
			}

			// if changed by some skill/potion, recover
			if (dataobj.workingPotion != null)
			{
				dataobj.workingPotion.removeEffectWithMonster(1.0f);
				dataobj.workingPotion = null;
			}

			// process bomber
			if (bEnemy && dataobj.enemyType == Monster.EnemyType.Bomber)
			{
				createBomb(1.0f);
			}

			// for killer
			MonsterSprite finalKiller = killer;
			// A kill by a summoned monster is credited to its summoner, so the summoner's data
			// receives onKillEnemy and the kill count.
			if (killer != null && killer.summoner != null) // be killed by the summoned monser
			{
				finalKiller = killer.summoner; // grant kill to summoner
			}
			if (finalKiller != null && finalKiller.dataobj.isMonster())
			{
				// handle kill count
				finalKiller.dataobj.onKillEnemy(dataobj);

				// update monster killcount attribute
				if (adventureScene != null) {
					// The original data object, when present, takes the kill-count record instead
					// of the working copy.
					if (finalKiller.orgDataobj != null) {
						TempData.instance.increaseMonsterKillCount(finalKiller.orgDataobj);
					} else {
						TempData.instance.increaseMonsterKillCount(finalKiller.dataobj);
					}
				}
			}

			// process dead exp/money
			if (hurtDic != null)
			{
				// Example with 100 exp and 50 money: the hero group shares round(100 * 0.3) = 30
				// exp and all 50 money. The other 70 exp go to damage dealers in proportion to
				// hurtDic. A fighter with 60 of 100 recorded damage gets round(70 * 0.6) = 42.
				int totalExp = dataobj.calculateDeadExp();
				int totalMoney = dataobj.getReward();

				int reducedExp = 0; // exp for participants that cannot gain

				// share part of the exp and all the money to hero group
				int halfExp = Mathf.RoundToInt(totalExp * 0.3f);
				int halfMoney = totalMoney;
				totalExp -= halfExp;
				totalMoney -= halfMoney;
				List<MonsterSprite> heroGroup = getMonstersCB();
				reducedExp = shareExpMoneyToCompanions(heroGroup, halfExp, halfMoney);

				// for the remained exp to fighters(based on the hurtDic's ratio)
				int total = 0;
				foreach (KeyValuePair<MonsterSprite, int> entry in hurtDic)
				{
					int val = entry.Value;
					total += val;
				}
				// When no damage was recorded the 70 percent share is not handed out, and the
				// division by total is never reached.
				if (total > 0)
				{
					// find if there are level-available monsters
					bool bThereAreNonexceeded = false;
					foreach (MonsterSprite monster in heroGroup)
					{
						if (monster.isAbleToGainExp() && !monster.dataobj.isLevelExceed())
						{
							bThereAreNonexceeded = true;
							break;
						}
					}

					foreach (KeyValuePair<MonsterSprite, int> entry in hurtDic)
					{
						MonsterSprite fighter = entry.Key;
						int val = entry.Value;
						float factor = (float)val / total;

						int expGain = Mathf.RoundToInt(totalExp * factor);
						int usedExp = fighter.increaseExp(expGain, bThereAreNonexceeded);

						// reduced
						if (usedExp == 0)
						{
							reducedExp += expGain;
						}
					}
				}

				// for the remained reduced exp to Hero Group
				List<MonsterSprite> nonexceedList = new List<MonsterSprite>();
				foreach (MonsterSprite monster in heroGroup)
				{
					if (monster.isAbleToGainExp() && !monster.dataobj.isLevelExceed())
					{
						nonexceedList.Add(monster);
					}
				}
				// Half of the exp refused by capped monsters, rounded, goes again to eligible
				// group members below their level cap. The other half is not handed out, and no
				// money is sent in this pass.
				int expGainOne = Mathf.RoundToInt(reducedExp * 0.5f);
				shareExpMoneyToCompanions(nonexceedList, expGainOne, 0);
			}

			// A real boss kill shows the boss story. When the story is skipped, there is instead a
			// 20 chance through Utils.chance of dropping one random weapon or armour the boss
			// carried.
			if (dataobj.isBoss && !bFake && adventureScene != null)
			{
				if (!bSkipStory)
				{
					adventureScene.showStoryByBoss(dataobj.type);
				}
				else
				{
					if (Utils.chance(20))
					{
						List<Item> equipList = dataobj.getAllWeaponAndArmors();
						int index = Utils.randomInt(equipList.Count);
						Item item = equipList[index];
						dropItem(item);
					}
				}
			}

			// update dataobj
			dataobj.onDead();

			// match damge and dead
			delayProcess(0.03f, () => {
				
				if (onDeadCB != null) {
					onDeadCB(this);
				}
			});
		}
	}

	/// <summary>
	/// The flying number is shown only when the data layer accepts the increase, and the same
	/// boolean is returned.
	/// </summary>
	public bool increaseHp(int val)
	{
		if (dataobj.increaseHp(val))
		{
			showFlyingRestoredHp(val);

			return true;
		}

		return false;
	}

	public int decreaseHp(int val)
	{
		return dataobj.decreaseHp(val);
	}

	/// <summary>
	/// Mirrors increaseHp for MP: the flying number is shown only when the data layer accepts the
	/// change.
	/// </summary>
	public bool increaseMp(int val)
	{
		if (dataobj.increaseMp(val))
		{
			showFlyingRestoredMp(val);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Zero or negative amounts, and any owner whose data is not a monster, are ignored.
	/// </summary>
	public void increaseMoney(int val)
	{
		if (val > 0 && dataobj.isMonster())
		{
			int gainMoney = dataobj.increaseMoney(val);
		}
	}

	/// <summary>
	/// Records earned exp against the original data object when there is one, the same preference
	/// as the kill count in checkDead.
	/// </summary>
	private void saveMonsterEarnedExpRecord(int exp)
	{
		if (orgDataobj != null)
		{
			TempData.instance.increaseMonsterEarnedExp(orgDataobj, exp);
		}
		else
		{
			TempData.instance.increaseMonsterEarnedExp(dataobj, exp);
		}
	}
}
