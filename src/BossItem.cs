/*
 * Drives a boss tool sprite, built on WeaponSprite, whose type and level decide its picture,
 * animation style, hand offset, wave anchor and finishing sound. init applies these in a fixed
 * order, so type and level have to be set before it runs. Static helpers give the sprite and
 * display name for a type and level, along with upgrade figures: production speed rising by 0.25
 * per level, fixed build costs for levels 1–5, and a required player level of 20 per level.
 */
using UnityEngine;

using System;

public class BossItem : WeaponSprite {

    #region properties

    public Type type = Type.Unknown;
    public int level = 0;

    #endregion

    #region static methods

    /// <summary>
    /// Builds the sprite name from the lowercased type. Axe, Pickaxe and Glove add the level, so
    /// Axe at level 3 gives "boss_axe_3". AdvanceHammer is replaced by "boss_adv_hammer". Other
    /// types, such as Hammer, give "boss_hammer" with no level.
    /// </summary>
    public static Sprite getSpriteByTypeAndLevel(Type type, int level)
    {
        string spriteName = "boss_" + type.ToString().ToLower();
        if (type == Type.Axe || type == Type.Pickaxe || type == Type.Glove) {
            spriteName += "_" + level;
        } else if (type == Type.AdvanceHammer) {
            spriteName = "boss_adv_hammer";
        }

        return Utils.getSpriteFromSheet(spriteName);
    }

    /// <summary>
    /// Only Axe, Pickaxe and Glove have names; every other type returns null.
    /// </summary>
    public static string getNameByType(Type type)
    {
        string itemName = null;
        switch (type) {
        case Type.Axe:
            itemName = Utils.getString("S_BOSS_ITEM_AXE_NAME");
            break;

        case Type.Pickaxe:
            itemName = Utils.getString("S_BOSS_ITEM_PICKAXE_NAME");
            break;

        case Type.Glove:
            itemName = Utils.getString("S_BOSS_ITEM_GLOVE_NAME");
            break;
        }

        return itemName;
    }

    #endregion

    #region override methods 

    /// <summary>
    /// Only Hammer overrides waveAngle, set to 80; every other type keeps the inherited value.
    /// </summary>
    public override void init(bool bFaceRight = false)
    {
        initAnimationType();

        initOffset(bFaceRight);
        initWaveAnchorOffset();

        initSprite();

        if (type == Type.Hammer) {
            waveAngle = 80f;
        }
    }
    
    /// <summary>
    /// Unknown, Depository and Glove match no case and leave animType as it was.
    /// </summary>
    private void initAnimationType()
    {
        switch (type) {
            case Type.Hammer:
            case Type.Wand:
            case Type.Axe:
            case Type.Pickaxe:
            case Type.AdvanceHammer:
                animType = AnimationType.Waving;
                break;
                
            case Type.Knife:
            case Type.Stick:
            case Type.Pliers:
                animType = AnimationType.Shaking;
                break;
        }
    }

    /// <summary>
    /// Uses the SpriteRenderer path when one exists, so the same component works both in the world
    /// and in UI. Does nothing if the sprite is not found or the object has neither component.
    /// </summary>
    public void initSprite()
    {
        Sprite sprite = getSpriteByTypeAndLevel(type, level);
        if (sprite != null) {

            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null) {
                Utils.changeSprite(gameObject, sprite);
            } else {
                UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
                if (image != null) {
                    Utils.changeImage(gameObject, sprite);
                }
            }
        }
    }

    /// <summary>
    /// bFaceRight is not read here. Unknown, Depository and Glove leave offsetX and offsetY
    /// unchanged.
    /// </summary>
    public override void initOffset(bool bFaceRight = false)
	{
		switch (type) {
		case Type.Hammer:
			offsetX = -0.45f;
			offsetY =  0.62f;
			break;

		case Type.Knife:
			offsetX = -0.45f;
			offsetY =  0.53f;
			break;

		case Type.Stick:
			offsetX = -0.45f;
			offsetY =  0.60f;
			break;

		case Type.Wand:
		case Type.Axe:
        case Type.AdvanceHammer:
            offsetX = -0.5f;
			offsetY = 0.7f;
			break;

		case Type.Pickaxe:
			offsetX = -0.44f;
			offsetY =  0.7f;
			break;

		case Type.Pliers:
			offsetX = -0.47f;
			offsetY =  0.52f;
			break;
		}
    }

    /// <summary>
    /// Only Hammer, Wand, Axe, AdvanceHammer and Pickaxe set the anchor; other types keep whatever
    /// waveAnchorOffset already holds.
    /// </summary>
    public override void initWaveAnchorOffset()
    {
        switch (type) {
        case Type.Hammer:
            waveAnchorOffset.x = 0;
            waveAnchorOffset.y = -0.1f;
            break;

        case Type.Wand:
        case Type.Axe:
        case Type.AdvanceHammer:
            waveAnchorOffset.x = 0.06f;
            waveAnchorOffset.y = -0.18f;
            break;

        case Type.Pickaxe:
            waveAnchorOffset.x = -0.03f;
            waveAnchorOffset.y = -0.18f;
            break;
        }
    }

    protected override void onAnimStart()
    {
        base.onAnimStart();

        // Hides the weapon maker's spark only for the hammer, and only when a GameScene instance
        // exists.
        if (type == Type.Hammer && GameScene.instance != null) {
            GameScene.instance.weaponMaker.hideSpark();
        }
    }

    /// <summary>
    /// Unknown, Depository and Glove leave soundName null, and that null is still passed to
    /// SoundManager.play. The sound plays before the base finish handling runs.
    /// </summary>
    protected override void onAnimFinish()
    {
        string soundName = null;
        switch (type) {
        case Type.Hammer:
            soundName = "craft";
            break;

        case Type.Knife:
            soundName = "making_armor";
            break;

        case Type.Stick:
            soundName = "bubble";
            break;

        case Type.Axe:
            soundName = "chop_wood";
            break;

        case Type.Pickaxe:
            soundName = "metal_hit";
            break;

        case Type.Wand:
            soundName = "enchanting";
            break;

        case Type.Pliers:
            soundName = "pliers";
            break;

        case Type.AdvanceHammer:
            soundName = "craft";
            break;
        }
    
        SoundManager.play(soundName);

        base.onAnimFinish();
	}

    #endregion

    public enum Type
    {
        Unknown,
        Depository,
        Hammer,
        Knife,
        Stick,
        Wand,
        Axe,
        Pickaxe,
        Glove,
        Pliers,
        AdvanceHammer
    }

    #region upgrade control

    private const int UPGRADE_REQ_LEVEL_GAP = 20; // player required level for upgrade boss items. 20, 40, 60, 80, 100
    public const float PRODUCTION_FACTOR_PER_LEVEL = 0.25f; 

    #region security deposit

    /// <summary>
    /// Level 1 gives 1.0, level 3 gives 1.5, level 5 gives 2.0; level 0 would give 0.75.
    /// </summary>
    public static float getProductionSpeed(int lv)
    {
        return 1f + (lv-1) * PRODUCTION_FACTOR_PER_LEVEL;
    }

    #endregion

    #region gathering tools

    /// <summary>
    /// Any level outside 1–5 falls through to 999999.
    /// </summary>
    public static int getBuildCost(int lv) 
    {
        int cost = 999999;
        switch (lv)
        {
        case 1:
            cost = 1000;
            break;

        case 2:
            cost = 3000;
            break;

        case 3:
            cost = 10000;
            break;

        case 4:
            cost = 30000;
            break;

        case 5:
            cost = 100000;
            break;
        
        }

        return cost;
    }

    /// <summary>
    /// For example, level 3 requires player level 60.
    /// </summary>
    public static int getReqPlayerLevel(int level)
    {
        return level * UPGRADE_REQ_LEVEL_GAP;
    }

    #endregion

    #endregion
}
