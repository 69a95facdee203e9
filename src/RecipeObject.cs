/*
 * A collectable recipe pickup. getInstance loads the "recipe" prefab and binds a Recipe built from
 * the kind, type and level. On collect, it picks an unlock message and item sprite filename by
 * item kind, shows them in the adventure scene, and records the recipe in GameData.
 */
using UnityEngine;

public class RecipeObject : CollectableObject {
    Recipe dataobj;

    public static RecipeObject getInstance(Item.Kind kind, int type, int level) {
        GameObject prefab = Resources.Load("Prefabs/recipe", typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject gobj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            RecipeObject recipe = gobj.GetComponent<RecipeObject>();
            recipe.dataobj = Recipe.getInstance(kind, type, level);
            return recipe;
        } else {
            Utils.logWarning("cannot load prefab");
        }
        return null;
    }

    protected override void OnCollect() {
        string msg = null;
        string spriteName = null;
        // The stored integer item type is cast to the enum of the matching item kind to find its
        // sprite.
        if (dataobj.itemKind == Item.Kind.Weapon) {
            msg = Utils.getString("S_ALERT_UNLOCK_WEAPON_PROTOTYPE");
            spriteName = Weapon.getSpriteFilenameByTypeAndLevel((Weapon.Type)dataobj.itemType, dataobj.itemLevel);
        } else if (dataobj.itemKind == Item.Kind.Armor) {
            msg = Utils.getString("S_ALERT_UNLOCK_ARMOR_PROTOTYPE");
            spriteName = Armor.getSpriteFilenameByTypeAndLevel((Armor.Type)dataobj.itemType, dataobj.itemLevel);
        } else if (dataobj.itemKind == Item.Kind.Potion) {
            msg = Utils.getString("S_ALERT_UNLOCK_POTION_PROTOTYPE");
            spriteName = Potion.getSpriteFilenameByTypeAndLevel((Potion.Type)dataobj.itemType, dataobj.itemLevel);
        }

        // Nothing is shown or recorded for other kinds, or when no adventure scene is set.
        if (msg != null && adventureScene != null) {
            adventureScene.showUnlockedItemPrototype(msg, spriteName);
            GameData.instance.increasePickedRecipe(dataobj);
        }
    }
}
