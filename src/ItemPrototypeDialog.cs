/*
 * Shows the craft view for one item prototype: familiarity, required materials and a build-count
 * slider, and starts a build. show lets the base ItemInfoDialog open in Craft mode, then lays out
 * the familiarity row and calls showMaterialBlocks with TempData's lastBuildNumber. The slider and
 * onChangeBuildNumber keep lastBuildNumber in 1..10 and redraw the material counts for it. doBuild
 * passes that number to GameScene. doViewFamiliarity toggles a tooltip panel that a coroutine
 * hides after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemPrototypeDialog : ItemInfoDialog {

	public GameObject btnBuild;
	public GameObject prototypePanel; // where shows the craft materials
	public GameObject lblFamiliarity;
	public GameObject materialsPanel; 
	public GameObject materialBlockTemplate;
	public Slider numberSlider;
	public GameObject lblBuildNumber;
	public MyDialog familiarityDescPanel;
	/// <summary>
	/// Holds the pending auto-hide coroutine so a manual toggle can stop it before it fires.
	/// </summary>
	IEnumerator autoHideDlgCoroutine = null;

	protected override void Awake()
	{
		base.Awake();

		Utils.setOpacity(this.materialsPanel, 0f);
	}
    
	/// <summary>
	/// Returns false, without touching the layout, when the base show refuses the item.
	/// </summary>
	public bool show(MyScene aScene, Item it)
	{
        familiarityDescPanel.gameObject.SetActive(false);
		this.materialBlockTemplate.SetActive(false);

		if(base.show(aScene, it, ItemInfoDialog.Mode.Craft)){
			Vector2 size = Vector2.zero;
			Vector2 pos = Vector2.zero;

			if(Tutorial.isFinishedBasic()){
				// Maps build count 1..10 onto slider range 0..1, e.g. 4 gives 3/9 ≈ 0.333.
				// onChangeBuildNumber applies the inverse mapping.
				float rate = (TempData.instance.lastBuildNumber - 1)/9f;
				this.numberSlider.value = rate;
    			Utils.changeText(lblBuildNumber, TempData.instance.lastBuildNumber.ToString());

				this.numberSlider.gameObject.SetActive(true);
				this.lblBuildNumber.SetActive(true);
			}
			else{
				this.numberSlider.gameObject.SetActive(false);
				this.lblBuildNumber.SetActive(false);
			}

			GameObject go = prototypePanel.transform.Find("Familiarity Field").gameObject;
			Utils.changeText(go, Utils.getString("S_PROTOTYPE_FAMILIAR") + ":");
			float offsetX = Utils.getActualWidth(go);
			GameObject familiarityPanel = prototypePanel.transform.Find("Familiarity Panel").gameObject;
			Utils.setOpacity(familiarityPanel, 0f);
			pos = familiarityPanel.transform.localPosition;
			pos.x = offsetX + 20f;
			familiarityPanel.transform.localPosition = pos;

			int type = Item.getType(item);
			int familiarity = GameData.instance.getPrototypeFamiliar(item.kind, type, item.level);
			// Three icons show familiarity 0..3. The first `familiarity` icons get their material
			// restored and the rest are filled, e.g. 2 leaves icons 1 and 2 restored and icon 3
			// filled.
			for(int i=0; i < 3; ++i){
				Transform tf = familiarityPanel.transform.Find("Icon " + (i+1));
				bool bShowRed = (i < familiarity) ? true : false;
				if(bShowRed){
					Utils.resetMaterial(tf.gameObject);
				}
				else{
					Utils.fillColor(tf.gameObject);
				}
			}

			pos = lblFamiliarity.transform.localPosition;
			// Puts the text label after the icon panel: label width + 20 + panel width + 10.
			pos.x = offsetX + 20f + Utils.getBoundarySize(familiarityPanel).x + 10f;
			lblFamiliarity.transform.localPosition = pos;
			string text = getFamiliarityText(familiarity);
			GameObject goFamiliarity = lblFamiliarity.transform.Find("Text").gameObject;
			Utils.changeText(goFamiliarity, "(" + text + ")");
			Color c = getFamiliarityColor(familiarity);
			Utils.setColor(goFamiliarity, c);

			go = prototypePanel.transform.Find("Materials Field").gameObject;
			Utils.changeText(go, Utils.getString("S_MATERIALS") + ":");
			offsetX = Utils.getActualWidth(go);
			// The materials label width is capped at 160 so the blocks keep enough room.
			if(offsetX > 160f) offsetX = 160f;
			pos = materialsPanel.transform.localPosition;
			pos.x = offsetX + 20f;
			materialsPanel.transform.localPosition = pos;

			size = Utils.getBoundarySize(materialsPanel);
			// The materials panel width is resized to fill the rest of the prototype panel,
			// leaving a 5-unit right margin. showMaterialBlocks wraps against this width.
			size.x = Utils.getBoundarySize(prototypePanel).x - pos.x - 5f;			
			RectTransform rt = materialsPanel.GetComponent<RectTransform>();
			rt.SetSize(size);
			this.showMaterialBlocks(TempData.instance.lastBuildNumber);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds one block per material type and multiplies each per-item requirement by amount,
	/// e.g. 3 per item × 5 builds shows 15 beside the owned total.
	/// </summary>
	void showMaterialBlocks(int amount = 1)
	{
		Utils.removeAllChildren(materialsPanel);
		
		float boundaryX = Utils.getBoundarySize(materialsPanel).x;
		Dictionary<ItemMaterial.Type, int> materials = item.getMaterials();
		if(materials != null){
			int count = 0;
			int numberPerRow = 0;
			foreach(ItemMaterial.Type type in materials.Keys)
			{
				GameObject materialBlock = Instantiate(materialBlockTemplate) as GameObject;
				materialBlock.transform.SetParent(materialsPanel.transform);
				materialBlock.name = "Material Block";

				Utils.setOpacity(materialBlock, 0f);
				
				RectTransform rt = materialBlock.GetComponent<RectTransform>();
				rt.localScale = new Vector2(1f, 1f);
				
				materialBlock.SetActive(true);
				
				//set position.......
				float blockSizeX = Utils.getBoundarySize(materialBlock).x;
				float paddingX = 7f;
				// Blocks first go in one row, each 7 units apart. The first block that would cross
				// the panel edge fixes numberPerRow as the count that fit. That block and every
				// later one are placed by index into rows 45 units apart. For example, if 4 fit,
				// block index 4 goes to x 0, y -45.
				float offsetX = count * (rt.sizeDelta.x + paddingX);
				float offsetY = 0f;
				
				if(offsetX + blockSizeX > boundaryX){
					// when first found out of boundary... set the number...
					if(numberPerRow == 0){
						numberPerRow = count;
					}
					offsetX = (count % numberPerRow) * (rt.sizeDelta.x + paddingX);
					offsetY -= (count / numberPerRow) * 45f;
				} 
                
				rt.localPosition = new Vector2(offsetX, offsetY);


				//icon
				string filename = ItemMaterial.getSpriteFilenameByType(type);
				Sprite sp = Utils.getSpriteFromSheet(filename, "main_atlas");
				GameObject icon = materialBlock.transform.Find("Icon").gameObject;
				Utils.changeImage(icon, sp);
				
				//number
				GameObject goNumber = materialBlock.transform.Find("Number").gameObject;
				int reqMaterialNumber = materials[type] * amount;
				Utils.changeText(goNumber, reqMaterialNumber.ToString());
				
				//total-number
				goNumber = materialBlock.transform.Find("TotalNum").gameObject;
				int ownMaterialNumber = GameData.instance.getMaterialNumber(type);
				Utils.changeText(goNumber, ownMaterialNumber.ToString());
				
				++count;
			}
		}
		else{
			Utils.logWarning("cannot get the materials data!");
		}
	}

	/// <summary>
	/// Maps familiarity 0..3 to a rank string; any other value returns null.
	/// </summary>
	string getFamiliarityText(int familiarity)
	{
		string str = null;
		switch(familiarity){
		case 0:
			str = Utils.getString("S_PROTOTYPE_FAMILIAR_NONE");
			break;
		case 1:
			str = Utils.getString("S_PROTOTYPE_FAMILIAR_ROOKIE");
			break;
		case 2:
			str = Utils.getString("S_PROTOTYPE_FAMILIAR_ADVANCED");
			break;
		case 3:
			str = Utils.getString("S_PROTOTYPE_FAMILIAR_EXPERT");
			break;
		}

		return str;
	}

	/// <summary>
	/// Any value outside 0..3 keeps the transparent default.
	/// </summary>
	Color getFamiliarityColor(int familiarity)
	{
		Color c = MyColor.transparent;
		switch(familiarity){
		case 0:
			c = MyColor.gray;
			break;
		case 1:
			c = MyColor.yellow;
			break;
			case 2:
			c = MyColor.green;
			break;
		case 3:
			c = new Color32(36, 219, 255, 255);
			break;
		}		
		return c;
	}

	/// <summary>
	/// The chosen count is copied into remainBuildNumber before readyToMakeItem, which is handed
	/// only the item.
	/// </summary>
	public void doBuild()
	{
		GameScene gameScene = GameScene.instance;
		if(gameScene == null){
			Utils.logWarning("cannot find gameScene variable!!!!!!!!!!!");
			return;
		}

		if(gameScene.bTutorialEnabled){
			gameScene.clearIndicators();
		}
		TempData.instance.remainBuildNumber = TempData.instance.lastBuildNumber;
		gameScene.readyToMakeItem(item);
	}

	/// <summary>
	/// Acts as a toggle. Closing stops the pending auto-hide so it cannot fire on a later opening.
	/// </summary>
	public void doViewFamiliarity()
	{
		if(familiarityDescPanel.isVisible()){
			if(autoHideDlgCoroutine != null){
				this.StopCoroutine(this.autoHideDlgCoroutine);
				autoHideDlgCoroutine = null;
			}
			familiarityDescPanel.hide(MyDialog.AnimationMode.Unknow, true);
		}
		else{
			//1. set text
			familiarityDescPanel.gameObject.SetActive(true);
			GameObject text = familiarityDescPanel.transform.Find("Text").gameObject;
			int type = Item.getType(item);
			int familiarity = GameData.instance.getPrototypeFamiliar(item.kind, type, item.level);
			// Each familiarity level is shown as 10 percent, e.g. 2 gives 20.
			int percentVal = 10*familiarity;
			string desc = Utils.getString("S_PROTOTYPE_FAMILIAR_DESC", percentVal);
			Utils.changeText(text, desc);
			float textWidth = Utils.getActualWidth(text);
			float panelHeight = 40f;
			float positionOffsetY = 0f;
			// Text wider than 500 is capped at that width. The panel doubles to 80 high and moves
			// 20 down, so the wrapped second line stays below the label.
			if(textWidth > 500f){
				textWidth = 500f;
				panelHeight = 80f;
				positionOffsetY = -20f;
			}
			familiarityDescPanel.SetSize(new Vector2(textWidth + 20, panelHeight));
    		float panelWidth = familiarityDescPanel.GetWidth();

			//2. set anchor position
			GameObject anchor = familiarityDescPanel.transform.Find("Anchor").gameObject;
			Vector3 anchorPos = anchor.transform.localPosition;
			anchorPos.x = 40f;
			anchor.transform.localPosition = anchorPos;

			//3. show to proper position
			Vector3 pos = lblFamiliarity.transform.position;
			// Places the tooltip below and slightly left of the familiarity label in world space,
			// using the vertical shift chosen above.
			familiarityDescPanel.transform.position = new Vector2(pos.x - 50f, pos.y - 65f + positionOffsetY);

			
			familiarityDescPanel.show(MyDialog.AnimationMode.Slide, true);
			
			// Auto-hides after 3 seconds; the handle is kept so the toggle can cancel it.
			autoHideDlgCoroutine = hideFamiliarity(3f);
			this.StartCoroutine(autoHideDlgCoroutine);
		}
	}

	public IEnumerator hideFamiliarity(float delay = 0f)
	{
		yield return new WaitForSeconds(delay);
		familiarityDescPanel.hide(MyDialog.AnimationMode.Unknow, true);
	}

	public void onChangeBuildNumber(){
		float rate = numberSlider.value;
		if(GameData.instance != null){
			// Converts the slider back to a whole count in 1..10, e.g. 0.333 × 9 ≈ 3 rounds to 3,
			// giving 4. Blocks are rebuilt only when the count actually changes.
			int lastBuildNumber = 1 + Mathf.RoundToInt(rate*9f);
			if(TempData.instance.lastBuildNumber != lastBuildNumber){
				TempData.instance.lastBuildNumber = lastBuildNumber;
    			Utils.changeText(lblBuildNumber, lastBuildNumber.ToString());
				showMaterialBlocks(lastBuildNumber);
			}
		}
	}
}
