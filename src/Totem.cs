/*
 * Spawns a support totem that tosses itself out, then buffs everyone in the scene for a fixed
 * number of ticks. getInstance loads the prefab, skins it per type and starts a jump whose landing
 * callback lights the particle effect in the type's colour. Each process call applies the type's
 * effect to every live monster and the player; after ten such calls the next one destroys the
 * totem.
 */
using UnityEngine;
using System.Collections.Generic;


public class Totem : MyObject
{
	public enum Type {
		Unknown = 0,
		Healing = 1,
		RestoreMp = 2,
		PowerUp = 3,
	}

	private const int WORKING_DURATION = 10;

	public GameObject particleEffectObj;

	private AdventureScene scene;

	private Type type;

	private float elapsedTime = 0;

	/// <summary>
	/// Returns null, after a warning, when the prefab cannot be loaded.
	/// </summary>
	public static Totem getInstance (Type aType, Vector2 pos, bool bJumpRight, Transform parentLayer)
	{
		GameObject prefab = Resources.Load("Prefabs/Totem", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject tmpObj = (GameObject) GameObject.Instantiate(prefab);
			tmpObj.name = "Totem " + aType;
			tmpObj.transform.SetParent (parentLayer);

			// The sprite name uses the enum's number, so each type needs a matching sheet entry.
			Sprite sp = Utils.getSpriteFromSheet ("totem_style_" + (int)aType);
			Utils.changeSprite (tmpObj, sp);

			// Lifts the object by half its height so pos marks its bottom edge.
			Vector2 size = Utils.getBoundarySize (tmpObj);
			pos.y += size.y/2;		
			tmpObj.transform.position = pos;

			Totem totem = tmpObj.GetComponent<Totem> ();
			totem.scene = AdventureScene.instance;
			totem.type = aType;
			totem.initSortingOrder ();

			MyObject behaviour = tmpObj.GetComponent<MyObject> ();
			Const.Direction hDir = bJumpRight ? Const.Direction.Right : Const.Direction.Left;
			behaviour.jumpByDirection (hDir, 0.5f);
			// Sorting is set again once the jump lands, after the position has changed.
			behaviour.onJumpCB = (MyObject obj) => {
				totem.playParticleEffect();
				totem.initSortingOrder();
			};

			SoundManager.playJump ();

			return totem;
		}
		logWarning ("cannot get prefab!");
		return null;
	}

	public override int initSortingOrder (int offset = 0)
	{
		int order = base.initSortingOrder (offset);
		Utils.setSortingOrder (particleEffectObj, order + 1);
		return order;
	}

	public void playParticleEffect() {		
		var particle = particleEffectObj.GetComponent<ParticleSystem> ();
		particle.startColor = getParticleEffectColor ();
		particleEffectObj.SetActive (true);
	}

	public Color getParticleEffectColor() {
		Color color = MyColor.white;
		// Unknown, and any other value, keeps white.
		switch (type) {
		case Type.Healing:
			color = new Color32 (255, 40, 0, 255);
			break;			
		case Type.RestoreMp:
			color = new Color32 (0, 140, 255, 255);
			break;		
		case Type.PowerUp:
			color = new Color32 (255, 255, 0, 255);
			break;
		}
		return color;
	}

	public bool process() {
		bool bStatus = false;
		if (isValid) {
			if (elapsedTime < WORKING_DURATION) {
				// Copied so that adding the player does not alter the collection the scene
				// returned.
				List<MonsterSprite> list = new List<MonsterSprite> (scene.getMonsters ());
				list.Add (scene.getPlayer ());
				foreach (var monster in list) {
					if (monster.isValid && monster.isAlive()) {
						affectMonster (monster);
					}
				}

				// One unit per call, so the ten-unit duration lasts ten calls; the eleventh call
				// destroys the totem and returns false.
				elapsedTime += 1f;//period call interval
				bStatus = true;
			} else { // destroy
				Destroy (this.gameObject);
			}
		}
		return bStatus;
	}

	private void affectMonster(MonsterSprite ms) {
		// Each type applies a 2-unit effect with a percentage value; Unknown applies nothing.
		switch (type) {
		case Totem.Type.Healing:
			int duration = 2;
			int hp = 5;//percent of max hp
			ms.affectEffect(Effect.Type.TotemHealing, duration, hp);
			break;

		case Totem.Type.RestoreMp:
			int duration2 = 2;
			int mp = 5;//percent of max mp
			ms.affectEffect(Effect.Type.TotemRestoreMp, duration2, mp);
			break;

		case Totem.Type.PowerUp:
			int duration3 = 2;
			int power = 20;//percents
			ms.affectEffect(Effect.Type.TotemPowerUp, duration3, power);
			break;
		}
	}

}
