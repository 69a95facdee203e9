/*
 * Treasure chests whose quality, either given or rolled, selects their sprite, opening animation
 * and loot table. getInstance sets the quality, rolls one if it is Unknown, then swaps the sprite
 * and the animation clip to the matching "a"–"d" variant. initContent fills materials, and at
 * higher qualities adds gold, an item, recipes and gems, before setupContents. open plays the
 * chest sound and enables the Animator.
 */
using UnityEngine;
//================================================================================================================
public class Chest : OpenableObject {
    public enum Quality {
        Unknown				= 0,
        Normal				= 1,
        Magic				= 2,
        Rare				= 3,
        Epic				= 4,
    };

    public Quality quality;
    /// <summary>
    /// Percent thresholds compared with a 0–99 roll in decideQuality.
    /// </summary>
    public const int QUALITY_EPIC_CHANCE	= 10;
    public const int QUALITY_RARE_CHANCE 	= 20;
    public const int QUALITY_MAGIC_CHANCE	= 30;

    public const int CONTAIN_RECIPE_CHANCE	= 40;
    /// <summary>
    /// Not read in this class.
    /// </summary>
    public const int CONTAIN_RECIPE_CHANCE_PER_QUALITY = 10;
    public const int CONTAIN_GEM_CHANCE		= 15;

    public const int AVG_CONTENT_COUNT		= 12;

    //----------------
    public static Chest getInstance(AdventureScene aScene, Quality aQuality) {
        GameObject prefab	= Resources.Load("Prefabs/Chest", typeof(GameObject)) as GameObject;

        if (prefab != null) {
            GameObject obj		= Instantiate(prefab);
            obj.name			= "Chest";
        
            Chest cgObj			= obj.GetComponent<Chest>();
            cgObj.scene			= aScene;

            cgObj.quality		= aQuality;
            if (cgObj.quality == Quality.Unknown)
                cgObj.decideQuality();

            cgObj.initSpriteAndAnimator();
            
            return cgObj;
        }

        return null;
    }
    //------------------------
    private void initSpriteAndAnimator() {
        // Unknown falls to the default branch and keeps the "a" variant, after logging a warning.
        string nameSuffix		= "a";
        switch (quality) {
        case Quality.Normal:
            nameSuffix			= "a";
            break;
        case Quality.Magic:
            nameSuffix			= "b";
            break;
        case Quality.Rare:
            nameSuffix			= "c";
            break;
        case Quality.Epic:
            nameSuffix			= "d";
            break;
        default:
            logWarning("cannot find matched quality... " + quality);
            break;
        }

        string spriteedName		= "chest_" + nameSuffix + "_1";
        changeSprite(spriteedName);

        string animatorName		= "open_chest_" + nameSuffix;
        changeAnimator(animatorName);
    }
    //--------------------
    override public void initContent() {
        generateContentByQuality();
    }
    //---------------------
    private void changeSprite(string spriteName) {
        Sprite sp			= Utils.getSpriteFromSheet(spriteName);
        if (sp != null) {
            Utils.changeSprite(this, sp);
        } else {
            logError("cannot find the sprite...");
        }
    }
    //-----------------------
    private void changeAnimator(string filename) {
        Animator animator			= GetComponent<Animator>();

        RuntimeAnimatorController controller = Resources.Load("Animations/AnimController/chest-anim", typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
        // All qualities share one controller, and only the "open_chest_a" clip slot is replaced
        // with the chosen quality's clip. The override is a new object for each chest.
        AnimatorOverrideController overrideController = new AnimatorOverrideController();
        overrideController.runtimeAnimatorController = controller;
        overrideController["open_chest_a"] = Resources.Load("Animations/" + filename, typeof(AnimationClip)) as AnimationClip;
        animator.runtimeAnimatorController = overrideController;
    }
    //-----------------------
    private void decideQuality() {
        int rand		= Utils.randomInt(100);

        if (rand < QUALITY_EPIC_CHANCE) {
            quality		= Quality.Epic;
        } else if (rand < QUALITY_MAGIC_CHANCE) {
            quality		= Quality.Rare;
        } else if (rand < (QUALITY_MAGIC_CHANCE + 30)) {
            quality		= Quality.Magic;
        } else {
            quality		= Quality.Normal;
        }
    }
    //-----------------------
    private void generateContentByQuality() {
        // A single 0–99 roll chooses both the material mix and, for Rare and Epic, which of the
        // two item qualities is used.
        int randKind	= Utils.randomInt(100);
        int avgCount	= AVG_CONTENT_COUNT;

        switch (quality) {
        case Quality.Normal:
            // Normal gives one material group, chosen by thirds of the roll.
            if (randKind < 33) {
                generateWoods(avgCount);
            } else if (randKind < 66) {
                generateOres(avgCount);
            } else {
                generateHerbs(avgCount);
            }

            if (Utils.chance(CONTAIN_RECIPE_CHANCE)) {
                generateRecipe();
            }
            break;
        case Quality.Magic:
            // Magic gives two of the three groups; each pair comes from one third of the roll.
            if (randKind < 33) {
                generateWoods(avgCount);
                generateOres(avgCount);
            } else if (randKind < 66) {
                generateOres(avgCount);
                generateHerbs(avgCount);
            } else {
                generateHerbs(avgCount);
                generateWoods(avgCount);
            }

            if (Utils.chance(50)) {
                generateRecipe();
            }
            break;
        case Quality.Rare:
            generateWoods(avgCount);
            generateOres(avgCount);
            generateHerbs(avgCount);
            generateGolds(2);

            Item.Quality itemQua;
            // A roll of 0–49 gives a Magic item; 50–99 gives a Rare one.
            if (randKind < 50)
                itemQua			= Item.Quality.Magic;
            else
                itemQua			= Item.Quality.Rare;
            genrateItem(itemQua);

            if (Utils.chance(60))
                generateRecipe();

            if (Utils.chance(CONTAIN_GEM_CHANCE))
                generateGems(1);

            break;
        case Quality.Epic:
            generateWoods(avgCount);
            generateOres(avgCount);
            generateHerbs(avgCount);
            generateGolds(3);
            
            Item.Quality itemQua2;
            // A roll of 0–49 gives Epic; otherwise the item is Legendary.
            if (randKind < 50)
                itemQua2			= Item.Quality.Epic;
            else
                itemQua2			= Item.Quality.Legendary;

            genrateItem(itemQua2);

            if (Utils.chance(70))
                generateRecipe();

            if (Utils.chance(CONTAIN_GEM_CHANCE))
                generateGems(1);
            break;
        }
        
        // Runs for every quality, after all generated content has been added.
        setupContents();
    }
    //----------------
    override public bool open(bool bAutoDestroy = true) {
        // base.open() receives bAutoDestroy as the caller passed it.
        if (base.open(bAutoDestroy)) {
            SoundManager.play("open_chest");
            
            // The Animator is enabled only after a successful base open, so the opening clip plays
            // at that point.
            if (GetComponent<Animator>() != null) {
                GetComponent<Animator>().enabled = true;
            }
            return true;
        }
        return false;
    }
}
