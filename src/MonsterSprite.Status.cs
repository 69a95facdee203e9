/*
 * Drives a monster sprite's active state and its on-screen status. activate and deactivate mirror
 * each other: the first starts the periodic call, the tick, the battle detection coroutine and
 * exactly one action routine chosen by scene, and the second stops them along with every stored
 * coroutine handle. Status effects call affectEffect, using the effect's default duration unless a
 * non-negative one is given. Overlays (health bar, special icons, shield, dialogue bubble,
 * thinking bubble, sign) are created or switched on under child objects. Most hide themselves
 * through delayProcess or a coroutine whose handle is kept in a field, so a repeat call cancels
 * the earlier timer first. Nearly every public entry first checks isValid.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;

public partial class MonsterSprite : MyObject {

	/// <summary>
	/// Activating only acts while bActive is false, so a second call does nothing until deactivate
	/// clears the flag. Coroutines start only when the GameObject is active in the hierarchy,
	/// because Unity cannot run coroutines on inactive objects.
	/// </summary>
	public virtual void activate() {

		if (!isValid) {
			this.logWarning("invalid!!!!!!!!");
			return;
		}

		if (!bActive) {
			bActive = true;

			enableCollider(false);
			// Sorting order is set 0.03 seconds later, not at once; the collider stays disabled
			// from the line above.
			delayProcess(0.03f, () => {
				initSortingOrder(0);
			});
			if ( gameObject.activeInHierarchy ) {
				startPeriodCall();
			}
			startTick();

			if (isInBattleScene() && !bNPC && gameObject.activeInHierarchy) {
				// An existing enumerator is reused instead of created again; deactivate stops it
				// and sets it back to null, so the next activation builds a new one.
				if (detectRoutineCoroutine == null) {
					detectRoutineCoroutine = processDetectRoutine();
				}

				StartCoroutine(detectRoutineCoroutine);
			}

			// The branches are checked in this order and only the first match runs. Each routine
			// is stopped before it is started, so an earlier instance is never left running beside
			// the new one.
			if (bControlling) {
				moveTo(orgMovePos, null);
			} else if (isInBattleScene() && !bNPC) {
				stopNextActionInAdventureRoutine();
				processNextActionInAdventureRoutine();
			} else if (gameScene != null) {
				stopNextActionInShopRoutine();
				processNextActionInShopRoutine(0f, false);
			} else if (myScene != null) {
				stopNextActionGeneralRoutine();
				processNextActionGeneralRoutine();
			}
		}
	}

	/// <summary>
	/// delayProcess calls deactivate later, and deactivate checks isValid again when it runs.
	/// </summary>
	public virtual void deactivateAfter(float delay) {
		delayProcess(delay, deactivate);
	}

	/// <summary>
	/// Undoes activate. It runs only while bActive is true and resets the waiting and thinking
	/// flags, so a later activate starts from idle.
	/// </summary>
	public virtual void deactivate() {

		if (!isValid) {
			return;
		}

		if (bActive) {
			bActive = false;

			stop();
			idle();
			removeExtraDisplay(false);
			bWaitingResponse = false;
			bThinking = false;
			disableCollider();
			// Invincibility survives deactivation only when bWillCharge is true; otherwise it is
			// cleared.
			if (bInvincible) {
				bInvincible = bWillCharge;
			}

			// Unity overloads == so that a destroyed component or object compares equal to null;
			// this check skips the coroutine cleanup in that case.
			if (this != null && gameObject != null) {
				stopCanelWaitingRoutine();
				stopNextActionInAdventureRoutine();
				stopNextActionInShopRoutine();
				stopNextActionGeneralRoutine();

				stopPeriodCall();
				stopTick();
				if (detectRoutineCoroutine != null) {
					StopCoroutine(detectRoutineCoroutine);
					detectRoutineCoroutine = null;
				}
				if (operatingCoroutine != null) {
					StopCoroutine(operatingCoroutine);
					operatingCoroutine = null;
				}
				if (willCreateDraggingArrowCoroutine != null) {
					StopCoroutine(willCreateDraggingArrowCoroutine);
					willCreateDraggingArrowCoroutine = null;
				}
				// Each stored handle is stopped and then nulled, so later null checks in activate
				// and deactivate see a clean state.
				clearAllTempCoroutines();
			}
		}
	}

	public void showHealthBar(bool bFade=true) {
		if ( isValid ) {
			if ( gameObject.activeInHierarchy ) {
				// Bar width is hp divided by maxHp, held to 0..1; for example hp 30 of maxHp 120
				// gives an x scale of 0.25, and an hp above max gives 1.
				float p = (float)dataobj.hp / (float)dataobj.maxHp;
				if ( p < 0 ) {
					p = 0;
				} else if ( p > 1 ) {
					p = 1;
				}

				if (healthBar != null) {
					healthBar.SetActive(true);
			        healthBar.transform.localScale = new Vector3(p, healthBar.transform.localScale.y, healthBar.transform.localScale.z);
			        if (bFade) {
						Fade.In(healthBar, 0.3f);
					} else {
						Fade.Set(healthBar, 1);
					}
				}

		        // The 3-second hide timer restarts on each call, so repeated hits keep the bar
		        // visible until 3 seconds after the last one.
		        if (hideHpbarCoroutine != null) {
					StopCoroutine(hideHpbarCoroutine);
				}
		        hideHpbarCoroutine = willHideHealthbar();
		        StartCoroutine(hideHpbarCoroutine);
		    }
		} else {
			this.logWarning("the monster " + dataobj.getName() + " is invalid.");
		}
	}

	public void changeDisplayColor(Color color) {
		dataobj.displayColor = color;
		restoreSprites();
	}

	/// <summary>
	/// Sets alpha at once on the body parts and costume. Unlike fadeIn and fadeOut, it leaves
	/// shadow and deadShadow alone.
	/// </summary>
	public void setOpacity(float aOpacity) {
		opacity = aOpacity;
		if (head != null) {
			Utils.setOpacity(head, opacity);
		}
		if (hands != null) {
			Utils.setOpacity(hands, opacity);
		}
		if (legs != null) {
			Utils.setOpacity(legs, opacity);
		}
		if (body != null) {
			Utils.setOpacity(body, opacity);
		}
		if (deadFace != null) {
			Utils.setOpacity(deadFace, opacity);
		}
		if (runningSprite != null) {
			Utils.setOpacity(runningSprite, opacity);
		}
		if (custobj != null) {
			Utils.setOpacity(custobj, opacity);
		}
	}

	/// <summary>
	/// The opacity field becomes 1 at once, while each part tweens with DOTween toward the display
	/// color over duration seconds. The shadows are tweened too.
	/// </summary>
	public virtual void fadeIn(float duration=1) {
		opacity = 1;
		Color color = dataobj.getDisplayColor();
		color.a = opacity;

		if (head != null) {
			head.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (hands != null) {
			hands.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (legs != null) {
			legs.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (body != null) {
			body.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (deadFace != null) {
			deadFace.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (shadow != null) {
			shadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (deadShadow != null) {
			deadShadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (runningSprite != null) {
			runningSprite.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (custobj != null) {
			custobj.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
	}

	public virtual void fadeOut(float duration=1, bool bDestroy=false) {
		opacity = 0;
		Color color = dataobj.getDisplayColor();
		color.a = opacity;

		// the anchor--
		if (head != null) {
			// The optional Destroy is attached only to the head's tween, so bDestroy takes effect
			// only when a head exists.
			head.GetComponent<SpriteRenderer>().DOColor(color, duration).OnComplete(() => {
				if (bDestroy) {
					Destroy(gameObject);
				}
			});
		}
		if (hands != null) {
			hands.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (legs != null) {
			legs.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (body != null) {
			body.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (deadFace != null) {
			deadFace.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (shadow != null) {
			shadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (deadShadow != null) {
			deadShadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (runningSprite != null) {
			runningSprite.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
		if (custobj != null) {
			custobj.GetComponent<SpriteRenderer>().DOColor(color, duration);
		}
	}

	/// <summary>
	/// Started by showHealthBar and stopped by it on the next show; after waiting 3 seconds it
	/// hides the bar only if the monster is still valid.
	/// </summary>
	IEnumerator willHideHealthbar() {
		yield return new WaitForSeconds(3);
		
		if ( isValid ) {
			hideHealthBar();
		}
	}

	public void hideHealthBar(bool bFade=true) {
		if (!isValid) {
			return;
		}
		if (healthBar != null) {
			if (bFade) {
		        // The bar is turned off only after the 0.3-second fade ends; without a fade, alpha
		        // is set to 0 and the bar is turned off at once.
		        Fade.Out(healthBar, 0.3f, () => {
					healthBar.SetActive(false);
				});
			} else {
				Fade.Set(healthBar, 0);
				healthBar.SetActive(false);
			}
		}
	}

	public void assignDestinationPosition(Vector2 pos) {
		destinationPos = pos;
	}

	public GameObject showSweatIcon() {
		string spriteName = "icon_sweat";
		// An existing sweat icon is returned unchanged, so overlapping calls do not stack icons.
		GameObject go = getSpecialIcon(spriteName);
		if (go == null) {
			go = showSpecialIcon(spriteName, 0.5f);
			if (go != null) {
				// The new icon drops from y -0.4 to -0.7 over half a second and then destroys
				// itself.
				go.transform.localPosition = new Vector2(0.25f,-0.4f);
				go.transform.DOLocalMoveY(-0.7f, 0.5f).OnComplete(() => {
					Destroy(go);
				});
			}
		}
		return go;
	}

	public GameObject showThiefIcon() {
		// Removes any current thief icon first, so at most one exists.
		hideThiefIcon();

		GameObject go = showSpecialIcon("icon_thief", 0.7f);
		if (go != null) {
			// The icon is tinted dark grey and given a vertical MyShaker, so it shakes up and
			// down.
			Utils.setColor(go, new Color32(32,32,32,255));
			MyShaker shaker = go.AddComponent<MyShaker>();
			shaker.direction = MyShaker.Direction.Vertical;
			shaker.speed = 30;
			shaker.distance = 0.5f;
		} else {
			this.logWarning("cannot create sprite object...");
		}

		return go;
	}

	bool hideThiefIcon() {
		return hideSpecialIcon("icon_thief");
	}

	public bool isThiefIconExist() {
		GameObject go = Utils.getChild(specialIconsPanel, "icon_thief");
		if (go != null) {
			// An icon that is still a child but inactive counts as absent.
			return go.activeInHierarchy;
		}
		return false;
	}

	public GameObject showSpecialIcon(string spriteName, float scale = 1) {
		if (!isValid) {
			return null;
		}
		if (spriteName != null && canvas != null) {
			// A child of the canvas with the same name is returned as is, without scaling or
			// reordering it.
			Transform trans = canvas.transform.Find(spriteName);
			if (trans != null) {
				return trans.gameObject;
			}
			GameObject go = Utils.createSpriteGameObject(spriteName);
			if (go != null) {
				go.name = spriteName;
				go.transform.SetParent(specialIconsPanel.transform);

				// The requested scale is multiplied by the monster's x scale and mirrored when it
				// faces right. For example, scale 0.7 with localScale.x 2 facing right gives
				// (-1.4, 1.4).
				scale *= transform.localScale.x;
				float scaleX = bFaceRight ? -scale : scale;
				go.transform.localScale = new Vector2(scaleX, scale);
				go.transform.localPosition = new Vector2(0, 0);

				int sorderLayer = getCanvasSortingOrder();
				// One above the canvas sorting order, so the icon draws over the monster.
				Utils.setSortingOrder(go, sorderLayer + 1);
			} else {
				this.logWarning("create sprite object failed! spriteName: " + spriteName);
			}
			return go;
		} else {
			// The same warning is logged when canvas is null, even if spriteName is set.
			this.logWarning("spriteName is null!");
		}
		return null;
	}

	public GameObject getSpecialIcon(string spriteName) {
		if (isValid && specialIconsPanel != null) {
			Transform trans = specialIconsPanel.transform.Find(spriteName);
			if (trans != null) {
				return trans.gameObject;
			}
		}
		return null;
	}

	public bool hideSpecialIcon(string spriteName) {
		// Returns whatever removeChild reports for the child with this name under
		// specialIconsPanel.
		return removeChild(specialIconsPanel, spriteName);
	}

	public void hideThinkingBubble() {
		if (thinkingBubble != null) {
			Destroy(thinkingBubble);
			thinkingBubble = null;
		}
		// Clearing this flag makes the callbacks that thinkSerially has already scheduled do
		// nothing.
		bThinkingSerially = false;
	}

	public void showMagicalShield() {
		// At most one shield exists; a call while one is showing does not extend its life, though
		// the sound below still plays each time.
		if (magicalShield == null) {
			GameObject prefab = Resources.Load("Prefabs/MagicalShield", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				float fadeDuration = 0.1f;
				GameObject go = (GameObject)Instantiate(prefab);
				go.name = "MagicShield";
				go.transform.SetParent(effectPanel.transform);
				go.transform.localPosition = new Vector2(0, 0.8f);

				Utils.setSortingOrder(go, getCanvasSortingOrder());
				Utils.setOpacity(go, 0);
				Fade.In(go, fadeDuration);
				magicalShield = go;

				// The shield fades in over 0.1 seconds and, one second later, fades out and is
				// destroyed if it is still referenced. hideMagicalShield nulls the reference, so
				// the delayed step then does nothing.
				delayProcess(1, () => {
					if (magicalShield != null) {
						Fade.OutAndDestroy(magicalShield, fadeDuration);
						magicalShield = null;
					}
				});
			} else {
				this.logWarning("the prefab is null! prefab: " + prefab);
			}
		}
		SoundManager.play("magical_shield", 0, true);
	}

	public void hideMagicalShield() {
		if (magicalShield != null) {
			Destroy(magicalShield);
			magicalShield = null;
		}
	}

	public void knockback(Vector2 fromPos, bool bPlaySoundEffect=true) {
		jumpFromPos(fromPos, 0.5f, 0.5f);

		if (bPlaySoundEffect) {
			SoundManager.play("knockback");
		}
	}

	/// <summary>
	/// curse, slow, freeze and breakArmor always use the effect's default duration. effectVal or
	/// points is passed through as the effect value.
	/// </summary>
	public void curse(int effectVal) {
		Effect.Type effectType = Effect.Type.Curse;
		int duration = Effect.getDefaultDuration(effectType);
		affectEffect(effectType, duration, effectVal);
	}

	public void slow(int effectVal) {
		Effect.Type effectType = Effect.Type.Slow;
		int duration = Effect.getDefaultDuration(effectType);
		affectEffect(effectType, duration, effectVal);
	}

	/// <summary>
	/// A negative duration, the default, means the effect's default duration; 0 is passed through
	/// unchanged.
	/// </summary>
	public void stun(int duration=-1) {
		Effect.Type effectType = Effect.Type.Stunned;
		if (duration < 0) {
			duration = Effect.getDefaultDuration(effectType);
		}
		affectEffect(effectType, duration, 0);
	}

	public void fear(int duration=-1) {
		Effect.Type effectType = Effect.Type.Fear;
		if (duration < 0) {
			duration = Effect.getDefaultDuration(effectType);
		}
		affectEffect(effectType, duration, 0);
		// Fear also sets bReProcessAction.
		bReProcessAction = true;
	}

	public void freeze() {
		Effect.Type effectType = Effect.Type.Frozen;
		int duration = Effect.getDefaultDuration(effectType);
		affectEffect(effectType, duration, 0);
	}

	public bool isPoisoned {
		get {
			return dataobj.hasEffect(Effect.Type.Poison);
		}
	}

	public void poison(int duration=-1) {
		// Damage per application is a random 2% to 4% of maxHp, scaled by the poison resistance
		// factor and rounded at each step. For example, maxHp 200 at 3% gives 6, and a factor of
		// 0.5 gives 3.
		float percentDamageMin = 2f / 100;
		float percentDamageMax = 4f / 100;

		float percentDamage = Utils.randomWithin(percentDamageMin, percentDamageMax);
		int dmg = Mathf.RoundToInt(dataobj.maxHp * percentDamage);
		float resistFactor = Monster.getResistFactor(dataobj.r_poisonResist);
		dmg = Mathf.RoundToInt(dmg * resistFactor);
		if (duration < 0) {
			duration = Effect.getDefaultDuration(Effect.Type.Poison);
		}
		poison(dmg, duration);
	}

	public void poison(int dmg, int duration) {

		// Nothing is applied when bFake is set.
		if (!bFake) {
			affectEffect(Effect.Type.Poison, duration, dmg);
		}
	}

	public void breakArmor(int points) {
		Effect.Type effectType = Effect.Type.BreakArmor;
		int duration = Effect.getDefaultDuration(effectType);
		affectEffect(effectType, duration, points);
	}

	public virtual void showDialogue(Sprite sprite, float scale=1) {
		if (!isValid) {
			return;
		}

		if (dialogue != null && sprite != null) {
			// Clears the old bubble content and resets scale and position, because speak uses a
			// larger bubble at another spot. The color is reset to white because
			// showWaitingCheckout tints it.
			Utils.removeAllChildren(dialogue);
			dialogue.transform.localScale = new Vector2(1,1);
			dialogue.transform.localPosition = new Vector2(-0.15f,1.73f);

			Utils.setColor(dialogue, MyColor.white);
			dialogue.SetActive(true);
			Utils.setSortingOrder(dialogue, getCanvasSortingOrder());

			GameObject go = Utils.createSpriteGameObject(sprite);
			if (go != null) {
				go.name = "Sprite";
				go.transform.SetParent(dialogue.transform);
				go.transform.localScale = new Vector2(scale, scale);
				go.transform.localPosition = new Vector2(0, 0.06f);

				SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
				// The child sprite takes the bubble's sorting layer and order plus one, so it
				// draws on top of the bubble.
				sr.sortingLayerName = dialogue.GetComponent<SpriteRenderer>().sortingLayerName;
				sr.sortingOrder = dialogue.GetComponent<SpriteRenderer>().sortingOrder + 1;
			} else {
				this.logWarning("create sprite object failed! sprite: " + sprite);
			}
		} else {
			this.logWarning("dialogue or sprite is null!");
		}
	}

	public virtual void hideDialogue() {
		if (dialogue != null) {
			dialogue.SetActive(false);
		}
	}

	public void showEmotion(Emotion type) {
		if (!isValid) {
			return;
		}

		string spriteName = null;
		// Any emotion not mapped here leaves spriteName null and only logs a warning.
		switch (type) {
		case Emotion.Happy:
			spriteName = "emotion_happy";
			break;
		case Emotion.Talking:
			spriteName = "emotion_talking";
			break;
		case Emotion.Surprise:
			spriteName = "emotion_surprise";
			break;
		case Emotion.Disappoint:
			spriteName = "emotion_disappoint";
			break;
		case Emotion.Angry:
			spriteName = "emotion_angry";
			break;
		}

		if (spriteName != null) {
			Sprite sprite = Utils.getSpriteFromSheet(spriteName);
			// The bubble content is sized at 80% of the monster's x scale.
			float scale = transform.localScale.x * 0.8f;
			showDialogue(sprite, scale);
		} else {
			this.logWarning("spriteName is null!");
		}
	}

	public void hideEmotion() {
		hideDialogue();
	}

	public void speak(string key, float speed=1, bool bSpeedUp=true, float duration=2.5f, Utils.MyCallback callback=null) {
		if (!isValid) {
			return;
		}

		if (dialogue == null) {
			this.logWarning("there is no dialogue object!");
			return;
		}

		string text = Utils.getString(key);

		Utils.removeAllChildren(dialogue);
		// The bubble is enlarged to 1.6 and raised for text. The text's x offset flips with
		// facing, and English text gets font size 15 instead of 17.
		dialogue.transform.localScale = new Vector2(1.6f,1.6f);
		dialogue.transform.localPosition = new Vector2(-0.25f,2);
		dialogue.SetActive(true);
		Utils.setSortingOrder(dialogue, getCanvasSortingOrder());

		float x = bFaceRight ? 0.45f : -0.45f;
		Vector2 localPos = new Vector2(x, 0.32f);

		int fontSize = GameManager.isEnglish() ? 15 : 17;

		GameObject go = Utils.createTextMeshGameObject(string.Empty, localPos, MyColor.black, fontSize);
		go.name = "Message";
		go.transform.SetParent(dialogue.transform);
		go.transform.localPosition = localPos;
		go.transform.localScale = new Vector2(0.7f, 0.7f);
		Utils.setSortingOrder(go, getCanvasSortingOrder()+1);

		CameraFacingBillboard cfb = go.AddComponent<CameraFacingBillboard>();
		cfb.reverseFace = true;

		TextMesh tm = go.GetComponent<TextMesh>();
		tm.alignment = TextAlignment.Left;

		TextTyper tt = go.AddComponent<TextTyper>();
		tt.bSpeedUp = bSpeedUp;
		// For Asian languages the typer splits text by character.
		tt.bSeperatedByChar = GameManager.isAsiaLanguage();
		tt.maxWidth = 1.4f;
		tt.maxHeight = 0.9f;
		tt.onFinishCB = callback;

		// The per-step typing interval shrinks as speed grows; speed 2 gives 0.015 seconds.
		float interval = 0.03f / speed;
		tt.begin(text, interval);

		// Any earlier auto-hide is cancelled first. A duration of 0 or less leaves the bubble up
		// until hideDialogue is called.
		if (autoHideSpeakCoroutine != null) {
			StopCoroutine(autoHideSpeakCoroutine);
			autoHideSpeakCoroutine = null;
		}
		if (duration > 0) {
			autoHideSpeakCoroutine = delayProcess(duration, () => {
				hideDialogue();
			});
		}
	}

	public GameObject showSign() {
		// The customer sign takes priority over the rich-man sign. When neither applies, it
		// returns null and leaves the current sign untouched.
		if (dataobj.bCustomer) {
			return showSign(Sign.VIP);
		} else if (dataobj.isRichman()) {
			return showSign(Sign.Richman);
		}
		return null;
	}

	public GameObject showSign(Sign sign) {
		string spriteName = null;
		Color color = MyColor.transparent;
		bool bAnimatied = false;
		switch (sign) {
		case Sign.VIP:
			spriteName = "sign_vip";
			color = MyColor.skyblue;
			break;
		case Sign.Richman:
			spriteName = "sign_richman";
			color = MyColor.gold;
			bAnimatied = true;
			break;
		}
		// An unhandled sign returns null without changing signIcon. Only the rich-man sign blinks.
		if (spriteName != null) {
			Sprite sprite = Utils.getSpriteFromSheet(spriteName);
			Utils.changeImage(signIcon, sprite);
			Utils.setColor(signIcon, color);
			signIcon.SetActive(true);

			if (bAnimatied) {
				Utils.blink(signIcon, 300, 0.3f);
			}
			return signIcon;
		}
		return null;
	}

	public void hideSign() {
		if (signIcon != null) {
			signIcon.SetActive(false);
		}
	}

	public bool showWaitingResponse(Sprite sprite) {
		// Returns false only when there is no dialogue object; the bubble is shown at a scale of
		// 0.6.
		if (dialogue == null) {
			this.logWarning("there is no dialogue object!");
			return false;
		}

		showDialogue(sprite, 0.6f);
		SoundManager.play("cough", 0.3f);

		stopCanelWaitingRoutine();
		// Unlike showWaitingCheckout, the action handed to scheduleCancelWaiting does nothing.
		willCancelWaitingResponseCoroutine = scheduleCancelWaiting(() => {});
		StartCoroutine(willCancelWaitingResponseCoroutine);
		return true;
	}

	public bool showWaitingCheckout() {
		if (dialogue == null) {
			this.logWarning("there is no dialogue object!");
			return false;
		}

		if (dataobj.chosenItems.Count <= 0) {
			this.logWarning("there is no chosen items!");
			return false;
		}
		SoundManager.play("cough", 0.3f);

		Sprite sprite = Utils.getSpriteFromSheet("icon_checkout");
		float scale = 0.5f;
		showDialogue(sprite, scale);
		// The tint is applied after showDialogue, because showDialogue resets the bubble to white.
		Utils.setColor(dialogue, CHECKOUT_DIALOG_COLOR);

		stopCanelWaitingRoutine();
		// When the wait is cancelled, the chosen items are dropped and the package is hidden.
		willCancelWaitingResponseCoroutine = scheduleCancelWaiting(() => {
			dropAllChosenItems();
			hidePackage();
		});
		StartCoroutine(willCancelWaitingResponseCoroutine);
		return true;
	}

	public void thinkSerially(float duration) {
		bThinkingSerially = true;
		float firstDelay = 0.3f;
		float interval = 0.3f;
		// After the first bubble, it re-shows an item bubble every 0.3 seconds. Duration 1.5 gives
		// round(1.2/0.3) = 4 callbacks at 0.3, 0.6, 0.9 and 1.2 seconds. Each callback restarts
		// the auto-hide, so the last one hides at 1.5. A duration under 0.3 schedules none.
		int times = Mathf.RoundToInt((duration-firstDelay)/interval);
		float delay = firstDelay;
		think(duration, -1);
		for (int i=0; i<times; i++) {
			delayProcess(delay, () => {
				if (bThinkingSerially) {
					think (interval, 2);
				}
			});
			delay += interval;
		}
	}

	public void think(float duration, int category=-1) {
		Sprite sprite = null;
		float scale = 0;
		float offsetY = 0.1f;
		// A negative category picks randomInt(100) modulo 3, meant to pick gold, gem or item.
		if (category < 0) {
			int random = Utils.randomInt(100);
			category = (random % 3);
		}

		switch (category) {
		case 0:
			sprite = Utils.getSpriteFromSheet ("icon_gold", "main_atlas");
			scale = 0.4f;
			break;
		case 1:
			sprite = Utils.getSpriteFromSheet ("icon_gem", "main_atlas");
			scale = 0.4f;
			break;
		case 2:
			Item item = dataobj.getAWishedItem ();
			if (item == null) {
				// With no wished item, it shows the dream weapon at star level/10+1, so level 25
				// gives star 3.
				int star = dataobj.level / 10 + 1;
				item = Weapon.getInstance (dataobj.dreamWeapon, star, Item.Quality.Unknown, true);
			}
			sprite = Utils.getSpriteFromSheet (item.getSpriteFilename (), "items_atlas");
			scale = 0.5f;
			break;
		default:
			break;
		}
		if (sprite != null) {
			think (duration, sprite, scale, offsetY);
		} else {
			this.logWarning ("sprite is null!");
		}
	}

	public void think(float duration, Item item) {
		string spriteName = item.getSpriteFilename();
		Sprite sprite = Utils.getSpriteFromSheet(spriteName, "items_atlas");
		if (sprite == null) {
			this.logWarning("sprite is null! spriteName: " + spriteName);
		}
		// Still called when the sprite lookup fails; that call then only warns, and it still
		// schedules the hide.
		think(duration, sprite, 0.5f, 0.1f);
	}

	public void think(float duration, Sprite sprite, float scale=1, float offsetY=0) {
		// Inactive monsters show no bubble and schedule no hide.
		if (!bActive) {
			return;
		}
		if (autoHideThinkCoroutine != null) {
			StopCoroutine(autoHideThinkCoroutine);
			autoHideThinkCoroutine = null;
		}

		// The bubble is created once, parented to the monster and reused; only its content is
		// replaced on later calls.
		if (thinkingBubble == null) {
			GameObject prefab = Resources.Load("Prefabs/anim_thinking_bubble_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject go = (GameObject)Instantiate(prefab);
				go.name = "thinking bubble";
				go.transform.SetParent(transform);
				float x = bFaceRight ? 0.1f : -0.1f;
				go.transform.localPosition = new Vector2(x, 1.8f);
				Utils.setSortingOrder(go, getCanvasSortingOrder());
				thinkingBubble = go;
			} else {
				this.logWarning("the prefab is null! prefab: " + prefab);
			}
		}
		if (sprite != null && thinkingBubble != null) {
			GameObject go = thinkingBubble;
			Utils.removeAllChildren(go);
			GameObject spriteObj = Utils.createSpriteGameObject(sprite);
			spriteObj.name = "Sprite";
			spriteObj.transform.SetParent(go.transform);

			scale *= transform.localScale.x;
			spriteObj.transform.localScale = new Vector2(scale, scale);
			spriteObj.transform.localPosition = new Vector2(0, offsetY);

			SpriteRenderer sr = spriteObj.GetComponent<SpriteRenderer>();
			sr.sortingLayerName = go.GetComponent<SpriteRenderer>().sortingLayerName;
			sr.sortingOrder = go.GetComponent<SpriteRenderer>().sortingOrder + 1;

			Animator anim = go.GetComponent<Animator>();
			float length = anim.GetCurrentAnimatorStateInfo(0).length;
			float current = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
			// The content stays hidden until half the bubble's current animation has passed. For
			// example, length 0.6 with normalized time 0.1 gives 0.2 seconds of delay.
			float display = length / 2 - current;
			if (display > 0) {
				spriteObj.SetActive(false);
				delayProcess(display, () => {
					if (spriteObj != null) {
						spriteObj.SetActive(true);
					}
				});
			} else {
				spriteObj.SetActive(true);
			}
		} else {
			this.logWarning("the sprite is null!");
		}
		// Scheduled even when no sprite was placed, so an empty bubble still closes after
		// duration.
		autoHideThinkCoroutine = delayProcess(duration, () => {
			hideThinkingBubble();
		});
	}

	/// <summary>
	/// Stops the pending cancel-waiting coroutine and clears its handle, so only one cancel timer
	/// is ever pending.
	/// </summary>
	void stopCanelWaitingRoutine() {
		if (willCancelWaitingResponseCoroutine != null) {
			StopCoroutine(willCancelWaitingResponseCoroutine);
			willCancelWaitingResponseCoroutine = null;
		}
	}
}
