/*
 * Shows one block per player skill in a grid and lets the player pick a skill, spend a skill point
 * on it up to level five, or reset all spent points for gems. show rebuilds the blocks every time,
 * then selects again the skill last chosen, which selectedType keeps between showings.
 * selectSkill, doLearn and doReset all end in updateDisplay, which reads GameData for the point
 * count, the chosen skill's name and level, whether Learn and Reset are enabled, and each block's
 * level text. Learning and resetting write GameData first and redraw after.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

/// <summary>
/// The shop owner's skill tree. Each level-up grants one skill point; a point raises one
/// PlayerSkill by a level. Resetting returns the points for gems. GameScene pauses the shop while
/// this dialog is open.
/// </summary>
public class SkillTreeDialog : MyDialog
{
	public const int MAX_SKILL_LEVEL = 5;

	public GameObject lblSkillPoints;
	public GameObject lblSkillName;
	public GameObject lblSkillLevel;
	public GameObject btnLearn;
	public GameObject btnReset;

	/// <summary>
	/// Unknown means nothing is chosen: no block is highlighted, both labels are blank and Learn is
	/// disabled.
	/// </summary>
	private PlayerSkill.Type selectedType = PlayerSkill.Type.Unknown;
	/// <summary>
	/// The SkillBlock of each block made by createBlocks, in enum order; it is cleared and refilled
	/// on every rebuild, so selectSkill and updateDisplay only touch current blocks.
	/// </summary>
	private List<SkillBlock> blocks = new List<SkillBlock>();

	protected override void Awake()
	{
		base.Awake();

		templateBlock.SetActive(false);
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect)) {
			Utils.changeText(lblTitle, Utils.getString("S_SKILL_TREE_DLG_TITLE"));

			createBlocks();
			// The old blocks were replaced, so the highlight of the remembered skill must be
			// applied again to the new ones.
			selectSkill(selectedType);
			return true;
		}
		return false;
	}

	/// <summary>
	/// One block per skill type, laid out in rows of four in the order of the enum.
	/// </summary>
	private void createBlocks()
	{
		Utils.removeAllChildren(displayPanel);
		blocks.Clear();

		Vector2 blockSize = Utils.getBoundarySize(templateBlock);
		int numberPerRow = 4;
		int total = 0;

		foreach (PlayerSkill.Type type in Enum.GetValues(typeof(PlayerSkill.Type))) {
			if (type == PlayerSkill.Type.Unknown) {
				continue;
			}

			GameObject block = (GameObject) Instantiate(templateBlock);
			block.name = type.ToString();
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = new Vector2(1f, 1f);
			// Integer division gives the row. For example, the sixth skill (total 5) lands in
			// column 1 of row 1, at (blockSize.x, -blockSize.y).
			float x = (total % numberPerRow) * blockSize.x;
			float y = -(total / numberPerRow) * blockSize.y;
			block.transform.localPosition = new Vector2(x, y);
			block.SetActive(true);

			SkillBlock sb = block.GetComponent<SkillBlock>();
			if (sb == null) {
				sb = block.AddComponent<SkillBlock>();
			}
			sb.skillType = type;
			sb.restoreColor();
			blocks.Add(sb);

			Transform textTr = block.transform.Find("Text");
			if (textTr != null) {
				Utils.changeText(textTr.gameObject, getLevelText(type));
			}

			total++;
		}
	}

	/// <summary>
	/// Runs from a skill block's button; the pressed block is the EventSystem's current selection.
	/// </summary>
	public void doSelectSkill()
	{
		GameObject clickObj = EventSystem.current.currentSelectedGameObject;
		// Without a current selection no block can be found, so the press is ignored.
		if (clickObj == null) {
			return;
		}
		SkillBlock sb = clickObj.GetComponent<SkillBlock>();
		if (sb != null) {
			selectSkill(sb.skillType);
		}
	}

	private void selectSkill(PlayerSkill.Type type)
	{
		selectedType = type;

		foreach (SkillBlock sb in blocks) {
			if (sb.skillType == type) {
				sb.highlight();
			} else {
				sb.restoreColor();
			}
		}

		updateDisplay();
	}

	private void updateDisplay()
	{
		int points = GameData.instance.getSkillPoints();
		Utils.changeText(lblSkillPoints, Utils.getString("S_SKILL_POINTS") + ": " + points);

		if (selectedType != PlayerSkill.Type.Unknown) {
			Utils.changeText(lblSkillName, getSkillName(selectedType));
			Utils.changeText(lblSkillLevel, getLevelText(selectedType));
		} else {
			Utils.changeText(lblSkillName, string.Empty);
			Utils.changeText(lblSkillLevel, string.Empty);
		}

		int level = GameData.instance.getSkillLevel(selectedType);
		// Learn is enabled only for a chosen skill below level 5 while points remain. doLearn
		// checks the same conditions again before it spends anything.
		if (selectedType != PlayerSkill.Type.Unknown && points > 0 && level < MAX_SKILL_LEVEL) {
			Utils.enableButton(btnLearn);
		} else {
			Utils.disableButton(btnLearn);
		}

		// Reset is offered as soon as any skill has an entry in the skill data.
		if (GameData.instance.getSkillData().Count > 0) {
			Utils.enableButton(btnReset);
		} else {
			Utils.disableButton(btnReset);
		}

		// The level text on each block follows the data.
		foreach (SkillBlock sb in blocks) {
			Transform textTr = sb.transform.Find("Text");
			if (textTr != null) {
				Utils.changeText(textTr.gameObject, getLevelText(sb.skillType));
			}
		}
	}

	public static string getSkillName(PlayerSkill.Type type)
	{
		return Utils.getString("S_PLAYER_SKILL_" + type.ToString().ToUpper());
	}

	private string getLevelText(PlayerSkill.Type type)
	{
		// For example, a skill at level 3 reads "3/5".
		return GameData.instance.getSkillLevel(type) + "/" + MAX_SKILL_LEVEL;
	}

	/// <summary>
	/// Spends one skill point on the selected skill.
	/// </summary>
	public void doLearn()
	{
		if (selectedType == PlayerSkill.Type.Unknown) {
			SoundManager.playError();
			return;
		}

		int level = GameData.instance.getSkillLevel(selectedType);
		if (level >= MAX_SKILL_LEVEL) {
			SoundManager.playError();
			scene.growl(Utils.getString("S_GROWL_SOMETHING_LEVEL_REACHES_MAXIMUM", getSkillName(selectedType)));
			return;
		}

		if (GameData.instance.getSkillPoints() <= 0) {
			SoundManager.playError();
			scene.alert("S_ALERT_SKILL_POINTS_ARE_NOT_ENOUGH");
			return;
		}

		// The raised level goes into a copy of the skill data. The copy is stored whole through
		// setSkillData, and only then is one point taken.
		Dictionary<PlayerSkill.Type, int> dic = new Dictionary<PlayerSkill.Type, int>(GameData.instance.getSkillData());
		dic[selectedType] = level + 1;
		GameData.instance.setSkillData(dic);
		GameData.instance.decreaseSkillPoints();

		SoundManager.play("comprehend_item");
		updateDisplay();
	}

	/// <summary>
	/// Gives every spent point back for a few gems.
	/// </summary>
	public void doReset()
	{
		Sprite icon = Utils.getSpriteFromSheet("icon_gem");
		int cost = Const.RESET_PLAYER_SKILL_GEM_NUMBER;
		// Gems are taken only once the player confirms. If decreaseGem reports too few gems,
		// nothing is reset and an alert shows instead.
		scene.confirmCust("S_CONFIRM_RESET_PLAYER_SKILL", delegate {
			if (GameData.instance.decreaseGem(cost)) {
				GameData.instance.resetSkillData();
				scene.showPlayerInfo(true);
				SoundManager.play("reset");
				updateDisplay();
			} else {
				SoundManager.playError();
				scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
			}
		}, null, icon, cost.ToString(), 50);
	}
}
