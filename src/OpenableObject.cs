/*
 * An abstract clickable scene object that holds a list of loot game objects and releases them when
 * it is opened. The generate methods create gold, gems, materials, items and recipes through the
 * scene's Land and append them to contents. afterJump calls setupContents, which hides them as
 * children of this object; showContents later reparents them, makes them visible and scatters
 * them. open works once per object: it shows the contents, drops the collider, unregisters from
 * the scene and can fade the object out. The generators and open read scene without a null check,
 * so it must be assigned before they run.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class OpenableObject : MyObject {

	protected AdventureScene scene;
	/// <summary>
	/// Set by the first successful open, so later calls return false and do nothing.
	/// </summary>
	protected bool bOpened = false;
	public abstract void initContent();
	
	/// <summary>
	/// Generators only append here and nothing clears the list, so repeated generate calls add to
	/// the same loot.
	/// </summary>
	protected List<GameObject> contents = new List<GameObject>();
	/// <summary>
	/// Passed to jumpRandomly for every content when they are shown.
	/// </summary>
	protected float contentJumpPower = 1.0f;
	
	public void setContentJumpPower(float val) {
		contentJumpPower = val;
	}
	
	protected override void OnMouseUpAsButton() 
	{
		base.OnMouseUpAsButton ();
		
		// The player is sent here only when a scene is assigned and the click did not land on GUI.
		if(scene != null && !Utils.isClickingGUI()) {
			scene.makePlayerGoToTarget(gameObject);
		}
	}
	
	/// <summary>
	/// Returns a standing spot just outside the collider's left or right edge, near its bottom.
	/// With a collider centred at (2,1) and size (1,0.6), y becomes 1-(0.3-0.1)=0.8, and from the
	/// left x becomes 2-(0.5+0.15)=1.35.
	/// </summary>
	public virtual Vector2 getOpenPos(bool bFromLeft) {
		Vector2 pos = Utils.getColliderPosition(this);
		Vector2 size = Utils.getColliderSize(this);
		float oWidth = size.x;
		float oHeight = size.y;
		
		// 아랫쪽으로 내려 보낸다.
		pos.y -= oHeight / 2 - 0.1f;
		
		float margin = 0.15f;
		if(bFromLeft) {
			pos.x -= (oWidth / 2) + margin;
		} else {
			pos.x += (oWidth / 2) + margin;
		}
		
		return pos;
	}
	
	public virtual bool open(bool bAutoDestroy = true) {
		if(!bOpened) {	
			bOpened = true;
		
			// Contents are shown before the collider is removed and before the object is taken off
			// the scene's openable list.
			showContents ();
			removeCollider();
			scene.removeOpenableObj(this);

			if(bAutoDestroy) {
				// After 0.5s the object fades out over another 0.5s, unless isValid is false by
				// then.
				delayProcess(0.5f, delegate () {
					if(isValid) {
						Fade.OutAndDestroy(gameObject, 0.5f);
					}
				} );
			}
			
			return true;
		}
		return false;
	}

	public virtual void setupContents() 
	{
		// Each content must carry a MyObject component; it is parented here, placed at this
		// position with z set to 0 and hidden until opening.
		foreach(GameObject content in contents) {
			MyObject obj = content.GetComponent<MyObject>();
			obj.transform.SetParent(transform);
			Vector3 vTarget = transform.position;
			vTarget.z = 0;
			obj.transform.position = vTarget;
			obj.initSortingOrder(0);
			obj.setVisible(false);
		}
	}

	public virtual void showContents() 
	{
		foreach(GameObject content in contents) {		
			if(content.gameObject != null) {
				MyObject obj = content.GetComponent<MyObject>();
				// Moving the contents to this object's parent keeps them alive when the object is
				// later destroyed, since Unity destroys children with their parent.
				obj.transform.SetParent(transform.parent);
				obj.setVisible(true);
				obj.jumpRandomly(contentJumpPower);
			}
		}
	}

	public void generateGolds(int count, bool bRandom = true) {
		// 수량 계산.
		if(bRandom) {
			// For count 5 the margin is 2, so the count is drawn by Utils.randomIntWithin between
			// 3 and 7.
			int margin = count / 2;
			int minCount = count - margin;
			int maxCount = count + margin;
			count = Utils.randomIntWithin(minCount, maxCount);
		}
		
		Land land = scene.getLand();
		for(int i=0; i<count; i++) {
			Gold gold = Gold.getInstanceByLv(land.minMonsterLv);
			gold.adventureScene = scene;
			gold.setTriggerFlag(false);
			contents.Add (gold.gameObject);
		}
	}

	public void generateGems(int count) {
		for(int i=0; i<count; i++) {
			Gem gem = Gem.getInstance(1);
			gem.adventureScene = scene;
			contents.Add (gem.gameObject);
		}
	}

	public void generateWoods(int count, bool bRandom = true) {
		Land land = scene.getLand();
		
		// Quest lands pick material types by monster level from a base offset (100, 200 or 300).
		// Other lands pick from the land's own type lists.
		if(land.bFromQuest == true) {
			generateMaterialsByEnemyLv(count,
			                           100,
			                           10,
			                           bRandom,
			                           10);
		} else {
			generateMaterialsByTypeList(count, land.woodTypes);
		}
	}

	public void generateOres(int count, bool bRandom = true) {
		Land land = scene.getLand();
		
		if(land.bFromQuest == true) {
			generateMaterialsByEnemyLv(count,
			                           200,
			                           10,
			                           bRandom,
			                           10);
		} else {
			generateMaterialsByTypeList(count, land.oreTypes);
		}
	}	

	public void generateHerbs(int count, bool bRandom = true) {
		Land land = scene.getLand();
		
		if(land.bFromQuest == true) {
			generateMaterialsByEnemyLv(count,
			                           300,
			                           12,
			                           bRandom,
			                           9);
		} else {
			generateMaterialsByTypeList(count, land.herbTypes);
		}
	}

	public void generateMaterialsByEnemyLv(int count, 
	                                       int baseType, 
	                                       int topLevel, 
	                                       bool bRandom = true,
	                                       int levelFactor = 10) 
	{
		// 수량 계산.
		if(bRandom) {
			// The spread here is a third of count, so count 6 gives a range of 4 to 8.
			int margin = count / 3;
			int minCount = count - margin;
			int maxCount = count + margin;
			count = Utils.randomIntWithin(minCount, maxCount);
		}

		Land land = scene.getLand();
		// With minMonsterLv 35, maxMonsterLv 58, levelFactor 10 and topLevel 10, bottomLv is 1 and
		// topLv is 5. Types from baseType+1 up to baseType+5 are then drawn, and both bounds stay
		// within 0 to topLevel-1.
		int bottomLv = land.minMonsterLv / levelFactor - 2;
		int topLv = land.maxMonsterLv / levelFactor;
		if(bottomLv < 0) bottomLv = 0;
		if(bottomLv > topLevel - 1) bottomLv = topLevel - 1;
		if(topLv > topLevel - 1) topLv = topLevel - 1;
		
		for(int i=0; i<count; i++) {
			int matType = Utils.randomIntWithin(bottomLv, topLv) + baseType;
			ItemMaterial mat = ItemMaterial.getInstance((ItemMaterial.Type)matType);
			if(mat != null) {
				mat.adventureScene = scene;
				mat.setTriggerFlag(false);
				contents.Add (mat.gameObject);
			} else {
				// A failed instance is skipped, so fewer than count materials may be added.
				MyObject.logWarning("cannot generate the material: " + baseType);
			}
		}
	}
	
	public void generateMaterialsByTypeList(int count, List<ItemMaterial.Type> typeList) {
		if(typeList != null && typeList.Count > 0) {
			for(int i=0; i<count; i++) {
				// Each pick is independent, so the same type can appear more than once.
				int index = Utils.randomInt(typeList.Count);
				ItemMaterial.Type type = typeList[index];
				generateMaterial(type);
			}
		} else {
			logWarning("typeList is empty!");
		}
	}
	
	// 특수한 재료들은 우선 타일 테마를 고려하지 않는다.
	public void generateRandomSpecialMaterial() {
		ItemMaterial.Type type = ItemMaterial.getRandomSpecialType();
		generateMaterial(type);
	}
	
	// 단일 재료
	public void generateMaterial(ItemMaterial.Type type) {
		ItemMaterial material = ItemMaterial.getInstance(type);
		if(material != null) {
			material.adventureScene = scene;
			material.setTriggerFlag(false);
			contents.Add (material.gameObject);
		} else {
			logWarning("cannot generate the material!");
		}
	}

	public void genrateItem(Item.Quality itemQuality) {
		Land land = scene.getLand();
		// Rare or better quality splits 50/50 between weapon and armor. Lower quality splits about
		// into thirds, with potions in the last third.
		int ret = Utils.randomInt(100);
		// minMonsterLv 35 gives level 4. The potion branch uses /20 instead and gives level 2.
		int toplv = land.minMonsterLv / 10 + 1;
		Item item = null;
		if(itemQuality >= Item.Quality.Rare) {
			if(ret < 50) {
				item = Weapon.getInstance(Weapon.Type.Unknown, 
				                        	toplv, 
				                        	itemQuality,
				                        	true);
			} else {
				item = Armor.getInstance(Armor.Type.Unknown,
				                        toplv,
				                        itemQuality,
				                        true);
			}
		} else {
			if(ret < 33) {
				item = Weapon.getInstance(Weapon.Type.Unknown, 
				                        	toplv, 
				                        	itemQuality,
				                        	true);
			} else if(ret < 66) {
				item = Armor.getInstance(Armor.Type.Unknown,
				                         toplv,
				                         itemQuality,
				                         true);
			} else {
				toplv = land.minMonsterLv / 20 + 1;	// 포션은 하나 단순화 시킴.
				item = Potion.getInstance(Potion.Type.Unknown, 
				                          toplv, 
				                          Item.Quality.Unknown, 
				                          true);
			}
		}
		
		CollectableItem obj = CollectableItem.getInstance(item);
		obj.adventureScene = scene;
		obj.setTriggerFlag(false);
		contents.Add(obj.gameObject);
	}
	
	// 주 무기나 주 방어구는 하나만 생성하면 된다!
	public void generateRecipe() {
		Land land = scene.getLand();
		int toplv = 1;
		
		int ret = Utils.randomInt(100);
		RecipeObject obj = null;
		string resultMessage = string.Empty;
		// With monster levels 40 to 55 the average is 47, so weapon and armor try level 5 and then
		// 6, capped at 10.
		int averageLv = (land.minMonsterLv + land.maxMonsterLv) / 2;
		
		if(ret < 33) {	
			// weapon
			resultMessage = "weapon";
			toplv = averageLv / 10;
			
			for(int i=0; i<2; i++) {
				toplv += 1;
				if(toplv > 10) toplv = 10;
				List<Weapon.Type> typeList = GameData.instance.getUnlearnedWeaponPrototypeList(toplv);
				if(typeList != null && typeList.Count > 0) {
					int index = Utils.randomInt(typeList.Count);
					Weapon.Type takenWeapon = typeList[index];
					obj = RecipeObject.getInstance(Item.Kind.Weapon, (int)takenWeapon, toplv);
				}
				
				// The second pass only runs when the first level had no unlearned type left.
				if(obj != null) break;
			}
		} else if(ret < 66) {
			// armor
			resultMessage = "armor";
			toplv = averageLv / 10;
			for(int i=0; i<2; i++) {
				toplv += 1;
				if(toplv > 10) toplv = 10;
				List<Armor.Type> typeList = GameData.instance.getUnlearnedArmorPrototypeList(toplv);
				if(typeList != null && typeList.Count > 0) {
					int index = Utils.randomInt(typeList.Count);
					Armor.Type takenArmor = typeList[index];
					obj = RecipeObject.getInstance(Item.Kind.Armor, (int)takenArmor, toplv);
				}
				
				if(obj != null) break;
			}
		} else {
			// potion
			resultMessage = "potion";
			// Potions get a single attempt, and their level is capped at 5.
			toplv = averageLv / 20 + 1;
			if(toplv > 5) toplv = 5;
			List<Potion.Type> typeList = GameData.instance.getUnlearnedPotionPrototypeList(toplv);
			if(typeList != null && typeList.Count > 0) {
				int index = Utils.randomInt(typeList.Count);
				Potion.Type takenPotion = typeList[index];
				obj = RecipeObject.getInstance(Item.Kind.Potion, (int)takenPotion, toplv);
			}
		}
		
		// When no unlearned recipe is found, nothing is added.
		if(obj != null) {
			obj.adventureScene = scene;
			obj.setTriggerFlag(false);
			contents.Add(obj.gameObject);
		}
	}

	protected override void afterJump()
	{
		// When this object's own jump ends, its sorting order is reset and its contents are hidden
		// inside it.
		initSortingOrder (0);
		setupContents ();
	}
}
