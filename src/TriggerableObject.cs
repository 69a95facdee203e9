/*
 * Base for objects that fire OnTrigger when a matching monster comes close. With bDetectBySelf,
 * FixedUpdate polls detect every 0.05 s while the local flag is set; otherwise the 2D trigger
 * callbacks call trigger, optionally after a random delay, gated by the base class's triggerable
 * state. trigger filters by TriggerType and distance and uses bCanBeTriggered as a lock, so an
 * object that fires rests for 0.4 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class TriggerableObject : MyObject
{
	public enum TriggerType {
		Player = 0,
		Monster = 1,
		Human = 2,
		All = 3,
	}

	protected const float DEFAULT_DETECT_DISTANCE = 1.5f;
	protected const float RESET_TRIGGER_DURATION = 7f; //seconds

	protected const float DETECT_INTERVAL = 0.05f; // second

	public bool bCanBeTriggered = true;

	public float detectDistance = DEFAULT_DETECT_DISTANCE;

	public float delayTriggerDuration = -1;//seconds

	[HideInInspector]
	public GameScene gameScene;

	[HideInInspector]
	public AdventureScene adventureScene;

	public TriggerType triggerType = TriggerType.Player;

	public bool bOnlyByEnter = false;

	public bool bDetectBySelf = false;

	protected float detectElaspedTime = 0;

	protected bool _bTriggerable = false;

	protected override void FixedUpdate ()
	{
		if (bDetectBySelf) {
			detectElaspedTime += Time.deltaTime;
			// The remainder is kept, so polling averages one detect per 0.05 s.
			if (_bTriggerable && detectElaspedTime > DETECT_INTERVAL) {
				detectElaspedTime -= DETECT_INTERVAL;
				detect();
			}
		}

		base.FixedUpdate ();
	}

	protected virtual bool detect() {
		if (_bTriggerable) {
			//implemented by child class	
			return true;
		}
		return false;
	}

	protected virtual void OnTriggerEnter2D (Collider2D other)
	{
		// A fresh entry clears the lock left by an earlier check.
		bCanBeTriggered = true;
		if (delayTriggerDuration > 0) {
			StartCoroutine (delayTrigger (other));
		} else {
			trigger (other);	
		}
	}

	protected virtual void OnTriggerStay2D (Collider2D other)
	{
		if (!bOnlyByEnter) {
			if(delayTriggerDuration > 0) {
				StartCoroutine(delayTrigger(other));
			} else {
				trigger(other);
			}		
		}
	}

	protected virtual void OnTriggerExit2D (Collider2D other)
	{
		bCanBeTriggered = true;
	}

	public virtual float getDetectDistance(MonsterSprite ms) {
		return detectDistance;
	}

	public void setTarget(TriggerType aTarget) {
		this.triggerType = aTarget;
	}

	IEnumerator delayTrigger(Collider2D other) {
		// Waits a random time between zero and delayTriggerDuration; the default of -1 means no
		// delay.
		float randomDuration = Utils.randomWithin (0, delayTriggerDuration);
		yield return new WaitForSeconds (randomDuration);
		trigger (other);
	}

	protected virtual bool trigger (Collider2D other)
	{
		if (isValid && other != null && other.gameObject != null && other.transform != null) {
			MonsterSprite ms = other.GetComponent<MonsterSprite> ();
			if (ms != null && isTriggerable () && bCanBeTriggered == true) {
				// The lock is taken while checking and handed back straight away when the monster
				// does not match or is too far.
				bCanBeTriggered = false;
				// Monster matches sprites whose bEnemy is false, Human those whose bEnemy is true,
				// Player those whose data says player, and All any sprite.
				if (
					(triggerType == TriggerType.Player && ms.dataobj.isPlayer ()) || 
					(triggerType == TriggerType.Monster && !ms.bEnemy) || 
					(triggerType == TriggerType.Human && ms.bEnemy) ||
					(triggerType == TriggerType.All)) {

					Collider2D collider = GetComponent<Collider2D> ();
					Bounds bounds = collider.bounds;
					Vector2 src = bounds.center;

					Vector2 des = ms.getTriggerPos ();
					float dist = Vector2.Distance (des, src);
					float distance = getDetectDistance (ms);
					// Strict distance from the collider centre to the monster's trigger point;
					// with the default 1.5, a monster exactly 1.5 away does not fire.
					if (dist < distance) { 
						OnTrigger (other.gameObject);
						// delay trigger flag setting - to prevent duplicate colliison
						delayProcess(0.4f, () => {
							bCanBeTriggered = true;
						});
						return true;
					}				
				}
				bCanBeTriggered = true;
			}
		}
		return false;
	}

	protected void pauseTrigger() {
		var sr = GetComponent<SpriteRenderer> ();
		// Shown at half opacity while paused; resetTrigger restores full opacity and re-enables
		// after 7 s.
		sr.color = new Color(1, 1, 1, 0.5f);
		setTriggerFlag (false);
		StartCoroutine (resetTrigger ());
	}

	IEnumerator resetTrigger() {
		yield return new WaitForSeconds (RESET_TRIGGER_DURATION);
		var sr = GetComponent<SpriteRenderer> ();
		sr.color = new Color(1, 1, 1, 1);
		setTriggerFlag (true);
	}

	protected abstract void OnTrigger (GameObject trigger);

	public override Rect getResponsibleArea (Vector2 posOffset, Vector2 sizeOffset)
	{
		var collider = GetComponent<Collider2D> ();
		if (collider != null) {
			Vector2 center = collider.bounds.center;
			Vector2 size = collider.bounds.size;
			// The rect starts at the bounds' bottom-left corner; the offsets shift it and grow it.
			Vector2 pos = center + new Vector2 (-size.x/2, -size.y/2);
			return new Rect (pos+posOffset, size+sizeOffset);
		}
		return base.getResponsibleArea (posOffset, sizeOffset);
	}

	public override void setTriggerFlag (bool value)
	{
		if (bDetectBySelf) {
			_bTriggerable = value;
		} else {
			base.setTriggerFlag (value);
		}
	}

	public override bool isTriggerable ()
	{
		if (bDetectBySelf) {
			return _bTriggerable;
		} else {
			return base.isTriggerable ();
		}
	}	

}
