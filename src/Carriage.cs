/*
 * A chest variant that cannot be opened by clicking and always holds wood, ore and herbs. Its
 * contents launch with more jump power, and its open position lies one unit further to the side.
 */
using UnityEngine;
//================================================================================================================
public class Carriage : Chest {

    //----------------
    public static Carriage getInstance(AdventureScene aScene) {
        // Unlike Chest.getInstance, this sets no quality and does no sprite or animator setup;
        // content comes only from initContent.
        GameObject prefab	= Resources.Load("Prefabs/Carriage", typeof(GameObject)) as GameObject;

        if (prefab != null) {
            GameObject obj		= Instantiate(prefab);
            obj.name			= "Carriage";
        
            Carriage cgObj		= obj.GetComponent<Carriage>();
            cgObj.scene			= aScene;
            
            return cgObj;
        }

        return null;
    }
//---------------------------
    override protected void OnMouseUpAsButton() {
    }
    //--------------------
    override public void initContent() {
        // Fixed average of 15 per material group, compared with the chest's 12.
        int avgCount		= 15;

        generateWoods(avgCount);
        generateOres(avgCount);
        generateHerbs(avgCount);

        setupContents();

        contentJumpPower		= 2f;
    }
    //--------------------
    override public Vector2 getOpenPos(bool bFromLeft) {
        Vector2 openPos			= base.getOpenPos(bFromLeft);
        float gap				= 1f;
        // Moves the open position one more unit in the direction of the opening side.
        openPos.x				+= (bFromLeft ? -gap : gap);

        return openPos;
    }
}
