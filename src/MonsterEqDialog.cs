/*
 * Shows a monster's equipped items and potions in fixed icon slots. show clears every slot through
 * reset, then showItemSprite fills each slot. A filled slot gets an icon, capacity stars and an
 * availability tint. Depending on the mode it also gets a durability bar or an improper marker,
 * and transformed items get a rotating effect. Effect objects hang under content rather than under
 * a slot and are tracked in effectObjs so that reset can destroy them. doSelectItem passes the
 * clicked slot's item and the current mode to the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonsterEqDialog: MyDialog
{
    public GameObject weapon;
    public GameObject body;
    public GameObject helm;
    public GameObject pauldron;
    public GameObject bracer;
    public GameObject belt;
    public GameObject pants;
    public GameObject boots;
    public GameObject shield;

    public GameObject potion1;
    public GameObject potion2;
    public GameObject potion3;
    public GameObject potion4;

    public GameObject durabilityPanel;
    /// <summary>
    /// These effects are parented to content, so clearing a slot's children does not remove them;
    /// this list is the only way reset reaches them.
    /// </summary>
    private List<GameObject> effectObjs = new List<GameObject>();
    
    private Monster monster;
    /// <summary>
    /// Unknown means view only; the other modes drive the cost checks in showItemSprite.
    /// </summary>
    private ItemInfoDialog.Mode mode;

	protected override void Awake()
    {
		base.Awake();

        // Hides every slot before the first show.
        reset();
	}

	private void reset()
    {
        weapon.SetActive(false);
        body.SetActive(false);
        helm.SetActive(false);
        pauldron.SetActive(false);
        bracer.SetActive(false);
        belt.SetActive(false);
        pants.SetActive(false);
        boots.SetActive(false);
        shield.SetActive(false);

        potion1.SetActive(false);
        potion2.SetActive(false);
        potion3.SetActive(false);
        potion4.SetActive(false);

        durabilityPanel.SetActive(false);

        foreach(GameObject obj in effectObjs)
        {
            GameObject.Destroy(obj);
        }
        effectObjs.Clear();
    }

    public bool show(MyScene aScene, Monster m, ItemInfoDialog.Mode aMode = ItemInfoDialog.Mode.Unknown)
    {
        if (m == null)
        {
            Utils.logWarning("!!!!!!! there is no monster object!");
            return false;
        }

        if(!base.show(AnimationMode.Slide))
        {
            return false;
        }

        monster = m;
        scene = aScene;
        mode = aMode;
        // Clearing here removes the previous monster's slots, effects and leftovers before the new
        // ones are drawn.
        reset();

        showItemSprite(weapon, monster.weapon);
        showItemSprite(body, monster.getArmor(Armor.Type.Body));
        showItemSprite(helm, monster.getArmor(Armor.Type.Helm));
        showItemSprite(pauldron, monster.getArmor(Armor.Type.Pauldron));
        showItemSprite(bracer, monster.getArmor(Armor.Type.Bracer));
        showItemSprite(belt, monster.getArmor(Armor.Type.Belt));
        showItemSprite(pants, monster.getArmor(Armor.Type.Pants));
        showItemSprite(boots, monster.getArmor(Armor.Type.Boots));
        showItemSprite(shield, monster.getArmor(Armor.Type.Shield));

        // Potions fill the four slots in list order. A fifth or later potion gets a null slot,
        // which showItemSprite ignores.
        int i = 0;
        foreach (Potion p in monster.potions)
        {
            GameObject potionObj = null;
            switch(i)
            {
                case 0:
                    potionObj = potion1;
                    break;
                case 1:
                    potionObj = potion2;
                    break;
                case 2:
                    potionObj = potion3;
                    break;
                case 3:
                    potionObj = potion4;
                    break;
                default:
                    break;
            }
            i++;
            showItemSprite(potionObj, p);
        }

		return true;
    }

    public bool isForOperating()
    {
        return mode != ItemInfoDialog.Mode.Unknown;
    }

    private void showItemSprite(GameObject gobj, Item item)
    {
        if (gobj != null && item != null)
        {
			// icon
			string filename = item.getSpriteFilename();
			Sprite sp = Utils.getSpriteFromSheet(filename, "items_atlas");
            Utils.changeImage(gobj, sp);
			gobj.SetActive(true);
			
			// dataobj
			ItemSprite mSP = gobj.GetComponent<ItemSprite>();
			// doSelectItem later reads this item back from the slot.
			mSP.dataobj = item;

			Vector2 gObjSize = gobj.GetSize();

            // color
            if (!item.isAvailable && !item.isPotion)
            {
                // Unavailable items are tinted red, but potions are never tinted.
                Utils.setColor(gobj, new Color32(255, 50, 50, 255));
            }
            else
            {
                Utils.setColor(gobj, MyColor.white);
            }

			// remove all child and refill star
			Utils.removeAllChildren(gobj);
			int cCap = item.getAttrConsumedCapacity();
			// Each pair of capacity points is one star, and an odd point adds a half star at the
			// end. Example: 5 gives 2, then 3 stars with the last one half. Stars are 16 px wide
			// at x = 6 + i*17.
			int starNum = cCap / 2;
			bool showDownStar = false;
			if(cCap % 2 == 1)
			{
				starNum ++;
				showDownStar = true;
			}
			for(int i = 0; i < starNum; i++)
			{
				filename = "icon_star";
				if(i == starNum - 1 && showDownStar)
				{
					filename = "icon_star_half";
				}

				GameObject starObj = Utils.createImageGameObject(filename);
				starObj.name = "star icon";
				starObj.transform.SetParent(gobj.transform);
				starObj.transform.localScale = new Vector2(1, 1);
                Utils.setColor(starObj, new Color32(255, 128, 128, 255));

				RectTransform rt = starObj.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2(16, 16);
                rt.pivot = new Vector2(0, 0.5f);
                rt.anchorMin = new Vector2(0, 0.5f);
                rt.anchorMax = new Vector2(0, 0.5f);
                rt.SetLeftTopPosition(new Vector2(6 + i * 17, 0));
			}

			// 检查
			bool isImproper = false;
            int level = GameData.instance.getPlayerLevel();
			// In enchant mode the item is improper if it is a potion, if the monster's tmpMoney is
			// below the cost, or if its prototype is not learned.
			if(mode == ItemInfoDialog.Mode.Enchant)
			{
                int enchantCost = item.getEnchantCost();
                bool isLearnedPrototype = item.isLearnedPrototype();
                bool isEnoughForEnchant = (monster.tmpMoney >= enchantCost);

                isImproper =  item.isPotion || !isEnoughForEnchant || !isLearnedPrototype;
			}
			else if(mode == ItemInfoDialog.Mode.GeneralRepair || mode == ItemInfoDialog.Mode.AdvanceRepair)
			{
				int repairCost = item.getRepairCost();
				if(item.isPotion 
                    || (monster.tmpMoney < repairCost))
				 {
					isImproper = true;
				}
				// Only items fit for repair get a durability bar. It is cloned from the hidden
				// durabilityPanel and set against the bottom of the slot.
				if(!isImproper)
				{
					// 耐久度
					GameObject durabilityBarObj = GameObject.Instantiate(durabilityPanel);
	                durabilityBarObj.transform.SetParent(gobj.transform);
	                RectTransform rt = durabilityBarObj.GetComponent<RectTransform>();
	                float height = durabilityBarObj.GetHeight();
	                rt.SetLeftTopPosition(new Vector2(0, -gObjSize.y + height));
					durabilityBarObj.SetActive(true);
					
					// 耐久度文本
					GameObject textObj = durabilityBarObj.transform.Find("Text").gameObject;
					// Values are shown divided by 10 and rounded up. Example: 95 of 200 reads 10 /
					// 20.
					int durability = Mathf.CeilToInt(item.durability / 10f);
					int maxDurability = Mathf.CeilToInt(item.maxDurability / 10f);
					Utils.changeText(textObj, durability + " / " + maxDurability);
				}
			}
            else if (mode == ItemInfoDialog.Mode.Upgrade)
            {
                int upgradeCost = item.getUpgradeCost();

                // Both the monster's level and the player's level must reach item level times 10.
                // Example: a level 3 item needs 30. The prototype check uses the next level.
                int need = item.level * 10;
                int type = Item.getType(item);
                bool isLearnedPrototype = Item.isLearnedPrototype(item.kind, type, item.level+1);
                bool isEnoughForUpgrade = (monster.tmpMoney >= upgradeCost);

                if (item.isPotion || !isEnoughForUpgrade || !isLearnedPrototype || monster.level < need || level < need)
                {
                    isImproper = true;
                }
                else
                {
                    Dictionary<ItemMaterial.Type, int> mats = item.getMaterialsForUpgrade();
                    // Each upgrade material must be owned in the needed count. The first shortfall
                    // marks the item improper and stops the loop.
                    foreach (ItemMaterial.Type t in mats.Keys)
                    {
                        int number = mats[t];
                        int enough = GameData.instance.getMaterialNumber(t);
                        if (enough < number)
                        {
                            isImproper = true;
                            break;
                        }
                    }
                }
            }

            // 是否传送
            if (item.bTransformed)
            {
                sp = Utils.getSpriteFromSheet("transformed_effect", null);
                GameObject effectObj = Utils.createImageGameObject(sp);
                
                float length = Utils.getBoundarySize(gobj).x;
                effectObj.name = "Transformed Effect";
                // Taking the slot's sibling index puts the effect just before the slot, so it is
                // drawn behind it. It is offset by half the slot width to the right and down, and
                // sized as a square of that width.
                effectObj.transform.SetParent(this.content.transform);
                int index = gobj.transform.GetSiblingIndex();
                effectObj.transform.SetSiblingIndex(index);
                effectObj.transform.localPosition = gobj.transform.localPosition + new Vector3(length / 2, -length / 2, 0);
                effectObj.SetSize(new Vector2(length, length));

                effectObjs.Add(effectObj);

                MyRotater r = effectObj.AddComponent<MyRotater>();
                r.speed = 1f;
                r.bClockwise = false;
            }

            // 不适合的标志
            if (isImproper)
			{
				// The prefab is loaded on each call. If it is missing, no marker is added.
				GameObject iconInImproperPrefab = Resources.Load("Prefabs/Icon Improper", typeof(GameObject)) as GameObject;
				if(iconInImproperPrefab != null)
				{
					GameObject improperIcon = Object.Instantiate(iconInImproperPrefab);
					improperIcon.transform.SetParent(gobj.transform);
					Vector2 selfSize = Utils.getBoundarySize(gobj);
					// The marker sits at half the slot width minus 3 across and half the height
					// down from the slot origin.
					improperIcon.transform.localPosition = new Vector2(selfSize.x / 2 - 3, -selfSize.y / 2);
				}
			}
        }
    }

	public void doSelectItem()
	{
		GameObject obj = EventSystem.current.currentSelectedGameObject;
		if (obj != null)
        {
			ItemSprite chessModSP = obj.GetComponent<ItemSprite>();
			if(chessModSP != null && scene != null)
			{
				Item item = chessModSP.dataobj;
				// The mode is passed on so the info dialog opens in the same operation.
				scene.showItemInfo(item, mode);
			}
			else
			{
				Utils.logWarning("item sprite or scene is null!");
			}
		}
		else
		{
			Utils.logWarning("there is no selected obj");
		}
	}
}
