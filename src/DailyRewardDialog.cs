/*
 * Shows a list of daily rewards, one row per day, and pays out a reward when the claim button on a
 * row is pressed. show resets the panel and calls updateDisplay, whose coroutine chain calls
 * createBlock for each index from 0 up to Const.MAX_DAILY_REWARDS and then sizes the panel from
 * totalHeight. Each row stores its zero-based index as text in its "Index" child. doGetReward
 * reads that text back, marks day index+1 claimed, pays out through earnReward and switches the
 * row to its claimed look. The reward amount, reward kind and chest sprite all come from fixed
 * tables keyed by index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardDialog : MyDialog
{
	public enum Reward
	{
		Gold,
		SpecialMaterial,
	}

	/// <summary>
	/// Overwritten by each createBlock call, so after the last row it holds the height that fits
	/// every row.
	/// </summary>
	private float totalHeight;
	private GameObject selectedBlock;
	/// <summary>
	/// Next row index for the showNextData chain; updateDisplay resets it to zero.
	/// </summary>
	private int tmpIndex;
	/// <summary>
	/// Copied from serialLoginDays in show; only rows whose index is below it get a claim button or
	/// a claimed label.
	/// </summary>
	private int unlockedDays;
		
	protected override void Awake () 
	{
		base.Awake ();

		// The template is only a source for Instantiate, so it stays hidden and each copy is
		// activated.
		templateBlock.SetActive (false);
	}

	public bool show()
	{
		if (base.show (AnimationMode.Slide)) {

			unlockedDays = GameData.instance.serialLoginDays;

			Utils.removeAllChildren (displayPanel.transform);
			
			string title = Utils.getString ("S_DAILY_REWARD_DLG_TITLE");
			Utils.changeText (lblTitle, title);

			displayPanel.transform.localPosition = new Vector2 (0, 0);

			updateDisplay ();

			return true;
		}
		return false;
	}

	public void updateDisplay()
    {
		tmpIndex = 0;

		Utils.removeAllChildren (displayPanel);

		// Rows are added one per coroutine step instead of all at once.
		StartCoroutine (showNextData ());
	}

	private void didUpdateDisplay()
	{
		var spec = displayPanel.GetComponent<RectTransform> ();
		spec.sizeDelta = new Vector2 (spec.sizeDelta.x, totalHeight);
	}

	private IEnumerator showNextData()
	{
		// Each step builds one row, yields, then starts a new coroutine for the next index; once
		// the index reaches the maximum, the panel is resized.
		if (tmpIndex < Const.MAX_DAILY_REWARDS) {

			createBlock (tmpIndex++);

			yield return new WaitForSeconds(0.0f);

			StartCoroutine (showNextData ());
		} else {
			
			didUpdateDisplay ();
		}

		yield break;
	}

	private GameObject createBlock(int index)
	{
		if (templateBlock != null) {

			var size = templateBlock.GetSize ();
			// The template's height is used as the row pitch.
			int blockHeight = (int)size.y;

			GameObject newBlock = Instantiate (templateBlock);
			newBlock.transform.SetParent (displayPanel.transform);
			newBlock.transform.localScale = new Vector2 (1f, 1f);
			newBlock.SetActive (true);

			float blockSpacing = 10f;

			// index.
			var dayIndex = index + 1;
			bool bClaimed = GameData.instance.getDailyRewardClaimed (dayIndex);

			var nodeIndex = newBlock.transform.Find ("Index");
			// Stores the zero-based index as text; doGetReward parses it back, so it must stay a
			// plain integer string.
			Utils.changeText (nodeIndex, index.ToString());

			string spriteName = getSpriteName (index, bClaimed);
			var nodeImg = newBlock.transform.Find ("Image");
			var spr = Utils.getSpriteFromSheet (spriteName);
			Utils.changeImage (nodeImg, spr);

			// day.
			var nodeDay = newBlock.transform.Find ("Day");
			string txt = Utils.getString ("S_DAY_N", index + 1);
			Utils.changeText (nodeDay.gameObject, txt);

			// icon.
			var nodeRewardIcon = newBlock.transform.Find ("Reward Icon");
			var rewardType = getRewardType (index);
			if (rewardType == Reward.Gold) {
				spriteName = "icon_gold";
			} else if (rewardType == Reward.SpecialMaterial) {
				spriteName = "icon_special_materials";
			}

			spr = Utils.getSpriteFromSheet (spriteName);
			Utils.changeImage (nodeRewardIcon, spr);

			// number.
			var nodeRewardNumber = newBlock.transform.Find ("Reward Number");
			int number = getRewardNumber (index);
			txt = "+" + number.ToString ();
			Utils.changeText (nodeRewardNumber.gameObject, txt);

			// claim button.
			var btnImg = newBlock.transform.Find ("Claim Button");
			var goBtnImg = btnImg.gameObject;

			// text image.
			var claimedImg = newBlock.transform.Find ("Claimed Text");
			var goClaimedImg = claimedImg.gameObject;

			var goText = goBtnImg.transform.Find ("Text").gameObject;
			Utils.changeText (goText, Utils.getString ("S_CLAIM"));
			Utils.changeText (goClaimedImg, Utils.getString ("S_CLAIMED"));

			// With unlockedDays 3, rows 0–2 show either the button or the claimed label, and rows
			// 3 onward show neither.
			if (index < unlockedDays) {
				goBtnImg.SetActive (!bClaimed);
				goClaimedImg.SetActive (bClaimed);
			} else {
				goBtnImg.SetActive (false);
				goClaimedImg.SetActive (false);
			}

			// Rows stack downward; with a template 100 high, row 2 sits at y = 2 * -(100 + 10) =
			// -220.
			float newY = index * -(blockHeight + blockSpacing);

			newBlock.transform.localPosition = new Vector2 (0f, newY);

			// fix offset.
			var spec = newBlock.GetComponent<RectTransform>();
			// Zeroes the horizontal offsets so the row's edges sit on its anchors, while the
			// vertical offsets stay as they are.
			spec.offsetMin = new Vector2 (0f, spec.offsetMin.y);
			spec.offsetMax = new Vector2 (0f, spec.offsetMax.y);

			// panel height.
			totalHeight = -newY + size.y;

			return newBlock;
		}
		return null;
	}

	/// <summary>
	/// Indices 3 and 6 give material counts and the rest give gold amounts; any index outside 0–6
	/// gives 0.
	/// </summary>
	private int getRewardNumber(int index)
	{
		int number = 0;
		switch (index) {
		case 0:
			number = 200;
			break;
		case 1:
			number = 300;
			break;
		case 2:
			number = 400;
			break;
		case 3:
			number = 2;
			break;
		case 4:
			number = 600;
			break;
		case 5:
			number = 700;
			break;
		case 6:
			number = 3;
			break;
		}
		return number;
	}

	private Reward getRewardType(int index)
	{
		var reward = Reward.Gold;
		if (index == 3 || index == 6) {
			reward = Reward.SpecialMaterial;
		}
		return reward;
	}

	/// <summary>
	/// The index picks the chest letter and the claimed flag picks the suffix, so index 3 when
	/// claimed gives "chest_c_2".
	/// </summary>
	private string getSpriteName(int index, bool bClaimed)
	{
		string itemName = "chest_a_";
		if (index == 2 || index == 4 || index == 5) {
			itemName = "chest_b_";
		} else if (index == 3) {
			itemName = "chest_c_";
		} else if (index == 6) {
			itemName = "chest_d_";
		}
		itemName += (bClaimed ? "2" : "1");
		return itemName;
	}

	public void doGetReward()
    {
		var currentSelectedGameObj = EventSystem.current.currentSelectedGameObject;
		if (currentSelectedGameObj != null) {

			// Relies on the pressed button being a direct child of its row.
			selectedBlock = currentSelectedGameObj.transform.parent.gameObject;
			log ("selectedBlock: " + selectedBlock);

			var dayIndexNode = selectedBlock.transform.Find ("Index");
			if (dayIndexNode != null) {
				var txt = dayIndexNode.GetComponent<Text> ();
				// int.Parse throws if the label holds anything other than an integer.
				int selectedIndex = int.Parse (txt.text);
				log ("selectedIndex: " + selectedIndex);

				var dayIndex = selectedIndex + 1;
				// The claimed flag is keyed by day number, one above the row index, which matches
				// the lookup in createBlock.
				GameData.instance.setDailyRewardClaimed (dayIndex, true);

				this.earnReward (selectedIndex);

				// btn claim.
				currentSelectedGameObj.SetActive (false);

				// txt claimed.
				var goTxtClaimed = currentSelectedGameObj.transform.parent.Find ("Claimed Text").gameObject;
				goTxtClaimed.SetActive(true);

				// change sprite.
				string spriteName = getSpriteName (selectedIndex, true);
				var nodeImg = currentSelectedGameObj.transform.parent.Find ("Image");
				var spr = Utils.getSpriteFromSheet (spriteName);
				Utils.changeImage (nodeImg, spr);

			} else {
				logWarning ("cannot find the node.");
			}
		} else {
			Utils.logWarning ("cannot find the selected button.");
			SoundManager.playError ();
		}
	}

	private void earnReward(int index)
	{
		int number = this.getRewardNumber (index);
		var rewardType = this.getRewardType (index);
		if (rewardType == Reward.Gold) {
			GameData.instance.playerData.increaseMoney (number);

			// Integer division turns the amount into hundreds, so 300 gold plays 3 coins and any
			// remainder is dropped.
			int goldCount = (number / 100);
			scene.playFlyingGoldAnimation (goldCount);
		} else if (rewardType == Reward.SpecialMaterial) {

			var typeList = ItemMaterial.getSpecialMaterialTypeList ();
			// The result of Utils.randomInt over the list count is used as the list index.
			int rnd = Utils.randomInt (typeList.Count);
			var type = typeList [rnd];

			GameData.instance.increaseMaterial (type, number);

			int materialCount = number;
			scene.playFlyingMaterialAnimation (type, materialCount);
		}

		SoundManager.playPickUp ();

		// The player info is shown again after a one-second delay.
		Utils.delayProcess (1f, ()=>{
			scene.showPlayerInfo(true);
		});
	}
}
