/*
 * Builds a breakable barrel that, when created, randomly becomes either normal or explosive, rolls
 * its loot from one random draw, and breaks apart when opened. getInstance loads the prefab,
 * attaches the shared adventure scene and calls init, which sets the type; initContent reads that
 * type, so it has to run after init. Opening plays debris effects. An explosive barrel also
 * damages and knocks back every attackable monster, and the player, standing close to it.
 */
using UnityEngine;

using System.Collections.Generic;

public class Barrel : OpenableObject {

    #region constants

    /// <summary>
    /// Base amount passed to the wood, ore and herb generators; an explosive barrel adds 2 to it,
    /// making 4.
    /// </summary>
    public const int AVG_CONTENT_COUNT = 2;

    /// <summary>
    /// An explosive barrel is chosen when the roll in init from Utils.randomInt(100) is below this
    /// value.
    /// </summary>
    public const int EXPLOSION_CHANCE = 10;

    #endregion

    #region properties

    /// <summary>
    /// Starts as Normal; only init changes it.
    /// </summary>
    private Type type = Type.Normal;

    #endregion

    public enum Type {

		Normal,
        Explosion
	}

    #region override methods

    /// <summary>
    /// Returns null when the prefab cannot be loaded. Otherwise type is already fixed when the
    /// caller gets the barrel.
    /// </summary>
    public static Barrel getInstance()
    {
        GameObject prefabObj = Resources.Load("Prefabs/Barrel", typeof(GameObject)) as GameObject;
        if (prefabObj != null) {
            GameObject duplicatedObj = Instantiate(prefabObj) as GameObject;
            duplicatedObj.name = "Barrel";

            Barrel comp = duplicatedObj.GetComponent<Barrel>();
            comp.scene = AdventureScene.instance;
            comp.init();

            return comp;
        }

        return null;
    }

    private void init()
    {
        int rnd = Utils.randomInt(100);
        if (rnd < EXPLOSION_CHANCE) {
            type = Type.Explosion;
        }
    }

    /// <summary>
    /// A single roll picks at most one kind of loot. For a normal barrel the bands are: 0–1 special
    /// material, 2–6 one gold, 7–21 wood, 22–36 ore, 37–51 herbs, and anything higher gives
    /// nothing. For an explosive barrel every limit moves up by 3 (5, 10, 25, 40, 55), so the
    /// special band widens and the empty band shrinks. setupContents runs even when nothing was
    /// generated.
    /// </summary>
    public override void initContent()
    {
        int avgContentCount = AVG_CONTENT_COUNT;
        int rnd = Utils.randomInt(100);
        int specialCntIncRate = 0;
        if (type == Type.Explosion) {
            avgContentCount += 2;

            specialCntIncRate += 3;
        }

        if (rnd < 2 + specialCntIncRate) {
            generateRandomSpecialMaterial();
        }
        else if (rnd < 7 + specialCntIncRate) {
            generateGolds(1);
        }
        else if (rnd < 22 + specialCntIncRate) {
            generateWoods(avgContentCount);
        }
        else if (rnd < 37 + specialCntIncRate) {
            generateOres(avgContentCount);
        }
        else if (rnd < 52 + specialCntIncRate) {
            generateHerbs(avgContentCount);
        }

        setupContents();
    }

    /// <summary>
    /// Does nothing and returns false unless base.open succeeds. The explosion effect is placed
    /// under the same parent and drawn one sorting order above the barrel.
    /// </summary>
    public override bool open(bool bAutoDestroy = true)
	{
		if (base.open (bAutoDestroy)) {
            SoundManager.play("wood_debris");

            if (this.GetComponent<Animator>() != null) {
                this.GetComponent<Animator>().enabled = true;
            }

            if (type == Type.Explosion) {
                GameObject fxPrefab = Utils.getPrefab("explosion3_prefab");
                if (fxPrefab != null) {
                    GameObject duplicatedObj = Instantiate(fxPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                    duplicatedObj.transform.SetParent(transform.parent);
                    duplicatedObj.transform.position = transform.position;
                    Utils.setSortingOrder(duplicatedObj, Utils.getSortingOrder(this) + 1);
                }

                SoundManager.play("explosion2");
            
                Vector2 centerBottomPos = getCenterBottomPos();
                Player player = scene.getPlayer();
			    // Copies the scene's monster list so that adding the player does not change the
			    // scene's own list; the copy is then filtered to targets within 1 unit of the
			    // barrel's bottom centre.
			    List<MonsterSprite> targets = new List<MonsterSprite>(scene.getMonsters());
			    targets.Add(player);
			    targets = MonsterSprite.getTargetsWithinFromList(targets, centerBottomPos, 1f);
                foreach (MonsterSprite m in targets) {
                    if (m.isAttackable) {
                        // Deals 10–20% of the target's max HP without reduction; for example maxHp
                        // 200 with factor 0.15 rounds to 30.
                        float dmgFactor = Utils.randomWithin(0.1f, 0.2f);
                        int dmg = Mathf.RoundToInt(m.dataobj.maxHp * dmgFactor);
                        m.hurtByNature(dmg);

                        m.jumpFromPos(centerBottomPos, 2f);
                    }
                }
            }
            
            return true;
		}

		return false;
	}

	/// <summary>
	/// Logs a warning when a dimension is zero but still returns that size.
	/// </summary>
	public override Vector2 getSize()
	{
		Vector2 size = Utils.getSpriteActualSize (this);
		if (size.x == 0 || size.y == 0) {
			Barrel.logWarning("the size is incorrect! " + this + ", size: " + size);
		}
		
		return size;
	}

	public override Vector2 getOpenPos(bool bFromLeft)
	{
		Vector2 pos = base.getOpenPos (bFromLeft);
        // fix open position for Barrel
        float offset = 0.15f;
        // Pushes the open position 0.15 further out on the side it is opened from: left gives x −
        // 0.15, right gives x + 0.15.
        pos.x += (bFromLeft) ? -offset : offset;

		return pos;
	}

    #endregion
}
