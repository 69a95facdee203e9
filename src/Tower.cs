/*
 * Drives a defensive tower that finds the nearest attackable enemy, turns its bow toward it and
 * fires arrows. On each periodCall the base allows, it either counts toward the next shot at its
 * current target or, when that target is gone or not attackable, searches for a new one within
 * five units. Arrows carry a hit callback that rolls and applies damage scaled by player level and
 * the target's armour. The rest sets sorting, colour, opacity, hit points, build cost and the
 * build animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tower : Building
{	
	private const float DETECT_ENEMY_RANGE = 5f;
	private const float SHOOTING_INTERVAL = 0.5f;

	public SpriteMask mask;

	public GameObject platform;
	public GameObject bow;
	public GameObject shootPoint;

	private MonsterSprite target;
	private bool bFaceRight;
	private float shootingElapsedTime = 0;
	private Vector2 bowPos = Vector2.zero;

	protected override void Awake ()
	{
		base.Awake ();
		shootPoint.SetActive (false);
		// The bow's resting local position is cached here so changeDirection can mirror it from
		// the original each time.
		bowPos = bow.transform.localPosition;
	}

	public override int initSortingOrder (int offset = 0)
	{
		int order = base.initSortingOrder (offset);
		Utils.setSortingOrder (platform, order + 1);
		Utils.setSortingOrder (bow, order + 2);
		return order;
	}

	/// <summary>
	/// The mask starts at zero height and grows 0.5 every 0.1 s; it reaches 3 after six steps,
	/// about 0.6 s, and is then destroyed.
	/// </summary>
	public void startBuildAnimation() {
		Vector2 size = mask.size;
		size.y = 0;
		mask.size = size;
		StartCoroutine (processBuildAnimation ());
	}
		
	private IEnumerator processBuildAnimation() {
		Vector2 size = mask.size;
		while (size.y < 3f) {
			yield return new WaitForSeconds (0.1f);
			size.y += 0.5f;
			mask.size = size;
		}
		Destroy (mask.gameObject);
	}

	public void changeDirection(bool bRight) {
		if (isValid) {
			if (bRight != bFaceRight) {
				bFaceRight = bRight;
				// A 180 degree turn about Y mirrors the bow, and its x offset is mirrored to
				// match.
				float angle = bFaceRight ? 180 : 0;
				bow.transform.rotation = Quaternion.Euler (0, angle, 0);

				Vector2 pos = bowPos;
				if (bFaceRight) {
					pos.x *= -1;		
				}
				bow.transform.localPosition = pos;
			}	
		}
	}

	private Vector2 getShootPos() {
		Vector3 pos = shootPoint.transform.position;
		if (bFaceRight) {
			pos.x += 1.1f;
		}
		return pos;
	}

	private MonsterSprite detectEnemy() {
		MonsterSprite ms = null;
		if (isValid) {
			Vector3 refPos = this.transform.position;
			List<MonsterSprite> scrList = scene.getEnemies ();
			List<MonsterSprite> desList = getAttackableTargetsWithinFromList (scrList, refPos, DETECT_ENEMY_RANGE);
			ms = getClosestTargetFromList (desList);
		}
		return ms;
	}

	/// <summary>
	/// Range is inclusive; null or non-attackable entries are skipped. Returns null for a null list
	/// and an empty list when nothing qualifies.
	/// </summary>
	public static List<MonsterSprite> getAttackableTargetsWithinFromList(List<MonsterSprite> list, Vector2 refPos, float range) {
		if (list != null) {
			List<MonsterSprite> adequateList = new List<MonsterSprite> ();
			foreach (MonsterSprite ms in list) {
				if(ms != null && ms.transform != null && ms.isAttackable) {
					Vector3 monsterPos = ms.transform.position;
					float distance = Vector2.Distance (refPos, monsterPos);
					if (distance <= range) {
						adequateList.Add (ms);
					}
				}
			}
			return adequateList;
		}
		Utils.logWarning ("the list is null!");
		return null;	
	}

	/// <summary>
	/// Ties keep the earlier entry because the comparison is strict; an empty list yields null.
	/// </summary>
	public MonsterSprite getClosestTargetFromList(List<MonsterSprite> list) {
		MonsterSprite closestMonster = null;
		if (isValid && list != null) {
			float minDistance = 999999;
			Vector2 refPos = this.transform.position;
			foreach (MonsterSprite ms in list) {
				Vector2 tgtPos = ms.transform.position;
				float distance = Vector2.Distance (refPos, tgtPos);
				if (distance < minDistance) {
					minDistance = distance;
					closestMonster = ms;	
				}
			}
		} else {
			logWarning ("object is invalid or list is null!");
		}

		return closestMonster;
	}

	protected override bool periodCall (float interval)
	{
		if (base.periodCall(interval)) {
			if (target != null && target.isValid && target.isAttackable) {
				shootingElapsedTime += interval;
				// Reset to zero on firing, so any overshoot past 0.5 s is dropped; a tick that
				// picks a new target does not fire.
				if (shootingElapsedTime >= SHOOTING_INTERVAL) {
					shootBullet (target);
					shootingElapsedTime = 0;
				}
			} else {
				target = detectEnemy ();
			}

			if (target != null) {
				// Facing is updated on every tick that has a target, including the tick it was
				// just found.
				bool bRight = target.transform.position.x > this.transform.position.x;
				changeDirection (bRight);
			}

			return true;
		}

		return false;
	}
		
	public Bullet shootBullet(MonsterSprite target) {
		if (target != null && target.isAttackable) {
			Vector2 src = getShootPos ();
			Vector2 des = target.getHitPos ();
			float xAbsoluteErr = 0.2f;
			// Example: source x 3 and target x 1 gives an aim x of 1.2, pulling the point 0.2
			// toward the tower.
			des.x += des.x < src.x ? xAbsoluteErr : -xAbsoluteErr; // preventing blink and very small jump from left to right

			// Damage is rolled only when the arrow reports its hit, against the bullet's own
			// target.
			Bullet bullet = Bullet.getInstance (Bullet.Type.Arrow, src, des, this.gameObject, target, (Bullet aBullet) => {
				attemptHurtTarget(aBullet.target);
			});

			if (bullet != null) {
				bullet.playSoundEffect ();
			}

			return bullet;
		}

		return null;
	}

	private int decideDamage() {
		int lvl = GameData.instance.getPlayerLevel ();
		return lvl * 1;
	}
		
	private void attemptHurtTarget(MonsterSprite ms) {
		if (ms != null) {
			// 70 percent hit chance. Damage equals player level; with level 8 and a resist factor
			// of 0.75 it rounds to 6. Scaling is skipped when either value is zero.
			if (Utils.chance (70)) {
				int atk = decideDamage ();
				int resist = Monster.calculatePhysicalResist (ms.dataobj.getActualAC ());
				if (atk > 0 && resist > 0) {
					float resistFactor = Monster.getResistFactor (resist);
					atk = Mathf.RoundToInt (atk * resistFactor);			
				}
				ms.hurt (atk, 0);				
			} 			
		}
	}

	protected override void destroySelf (bool bPlaySoundEffect)
	{
		base.destroySelf (bPlaySoundEffect);
		// The scene is told to drop this tower after the base teardown.
		scene.removeBuilding (this);
	}

	public override void setColor (Color color)
	{
		base.setColor (color);
		Utils.setColor (platform, color);
		Utils.setColor (bow, color);
	}

	public override void setOpacity (float val)
	{
		base.setOpacity (val);
		Utils.setOpacity (platform, val);
		Utils.setOpacity (bow, val);		
	}

	public override Color getTempColor ()
	{
		return new Color32 (17, 127, 255, 160);
	}

	public override Color getPresentColor ()
	{
		return MyColor.white;
	}

	public override void initHp ()
	{
		int lvl = GameData.instance.getPlayerLevel ();
		// Level 5 gives 10 hit points.
		hp = 2 * lvl;
	}

	public override Dictionary<ItemMaterial.Kind, int> getReqMaterails ()
	{
		Dictionary<ItemMaterial.Kind, int> dict = new Dictionary<ItemMaterial.Kind, int> ();
		dict.Add (ItemMaterial.Kind.Wood, 10);
		dict.Add (ItemMaterial.Kind.Ore, 2);
		dict.Add (ItemMaterial.Kind.Herb, 4);
		return dict;
	}

	public override void showGrowlMessage ()
	{
		// Reads the costs from getReqMaterails so the message matches the requirement.
		var dict = getReqMaterails ();
		int wood = dict [ItemMaterial.Kind.Wood];
		int ore = dict [ItemMaterial.Kind.Ore];
		int herb = dict [ItemMaterial.Kind.Herb];
		string str = Utils.getString ("S_GROWL_BUILDING_TOWER_REQ_MATERIALS", wood, ore, herb);
		scene.growl (str);
	}

	public override float getWorkingDuration ()
	{
		return 30f;
	}

	public override GameObject getPrimaryObject ()
	{
		// for highlight
		return platform;
	}

}
