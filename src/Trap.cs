/*
 * Places a stun trap that is tossed out, arms itself on landing and springs once. It springs
 * either from the collider callbacks of its base or, when self-detecting, from detect finding a
 * visible enemy's feet inside the collider area. Springing stuns the monster, disarms the trap,
 * animates it and fades it out.
 */
using UnityEngine;
using System.Collections.Generic;


public class Trap : TriggerableObject
{
	private const int WORKING_DURATION = 10;
	private const int SORTING_ORDER_OFFSET = -300;

	public static Trap getInstance (Vector2 pos, bool bJumpRight)
	{
		GameObject prefab = Resources.Load ("Prefabs/Trap", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject tmpObj = (GameObject)GameObject.Instantiate (prefab);
			tmpObj.name = "Trap";

			// Lifts by half height so pos marks the trap's bottom edge.
			Vector2 size = Utils.getBoundarySize (tmpObj);
			pos.y += size.y / 2;		
			tmpObj.transform.position = pos;

			Trap trap = tmpObj.GetComponent<Trap> ();
			trap.adventureScene = AdventureScene.instance;
			trap.transform.SetParent (trap.adventureScene.getObjectLayer ());
			trap.initSortingOrder (SORTING_ORDER_OFFSET);

			MyObject behaviour = tmpObj.GetComponent<MyObject> ();
			Const.Direction hDir = bJumpRight ? Const.Direction.Right : Const.Direction.Left;
			behaviour.jumpByDirection (hDir, 1f);

			SoundManager.playJump ();

			return trap;
		}
		logWarning ("cannot get prefab!");
		return null;
	}

	protected override void Update ()
	{
		base.Update ();
	}

	protected override bool detect ()
	{
		if (base.detect ()) {
			if (adventureScene != null) {
				List<MonsterSprite> list = adventureScene.getVisibleEnemies ();
				Rect area = getResponsibleArea ();
				foreach (var ms in list) {
					Vector2 tgtPos = ms.getFootPos ();
					if (area.Contains (tgtPos)) {
						process (ms);
						// Only the first enemy found inside the area springs the trap.
						break;
					} 
				}	
			}		
			return true;
		}
		return false;
	}

	protected override void afterJump ()
	{
		base.afterJump ();

		//just in case
		initSortingOrder (SORTING_ORDER_OFFSET);

		// start triggering after the trap reach its final position
		setTriggerFlag(true);
	}

	public void playAnimation() {
		var animator = GetComponent<Animator> ();
		animator.enabled = true;
		animator.Play ("Trap");	
	}

	protected override void OnTrigger (GameObject trigger)
	{		
		MonsterSprite ms = trigger.GetComponent<MonsterSprite> ();
		process (ms);
	}

	private void process(MonsterSprite ms) {
		if (ms != null) {
			int duration = 11; //seconds
			if (ms.dataobj.isBoss) {
				// Integer division: bosses are stunned for 11 / 5 = 2 instead of 11.
				duration /= 5;
			}
			ms.affectEffect (Effect.Type.Stunned, duration, 0);

			// Disarmed at once so no second monster can spring it during the second before it
			// fades.
			setTriggerFlag (false);
			playAnimation();

			SoundManager.play ("trap3"); // shutter

			// After one second the trap fades over one second and is destroyed; the Shadow child,
			// if any, fades with it.
			delayProcess (1f, () => {
				Fade.OutAndDestroy (this.gameObject, 1f);	

				var shadow = transform.Find("Shadow");
				if (shadow != null) {
					Fade.Out(shadow.gameObject, 1f);
				}
			});
		} else {
			logWarning ("the trigger monster sprite is null!");
		}
	}

	private void testing() {

	}

}
