using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// The tavern's board of monsters waiting to be hired. Inviting one costs gems and turns it into a
/// customer that walks out of the tavern; the board refills every four hours or on a paid refresh.
/// </summary>
public class TavernDialog : MyDialog
{
	public GameObject lblRefreshTime;

	protected override void Awake()
	{
		base.Awake();

		// The template stays hidden. updateDisplay activates each clone it makes.
		templateBlock.SetActive(false);
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect)) {
			Utils.changeText(lblTitle, Utils.getString("S_TAVERN_DLG_TITLE"));

			// A board older than four hours is replaced before it is shown.
			GameData.instance.checkLastRefreshTavernTime();
			updateDisplay();

			displayPanel.transform.localPosition = new Vector2(0, 0);
			return true;
		}
		return false;
	}

	public void updateDisplay()
	{
		Utils.removeAllChildren(displayPanel);

		List<Monster> monsters = GameData.instance.getTavernMonsters();
		float blockHeight = Utils.getBoundarySize(templateBlock).y;

		for (int i = 0; i < monsters.Count; i++) {
			Monster m = monsters[i];

			GameObject block = (GameObject) Instantiate(templateBlock);
			block.name = "Monster Block";
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = new Vector2(1f, 1f);
			block.transform.localPosition = new Vector2(0, -i * blockHeight);
			block.SetActive(true);

			MonsterBlock mb = block.GetComponent<MonsterBlock>();
			if (mb == null) {
				mb = block.AddComponent<MonsterBlock>();
			}
			mb.dataobj = m;

			GameObject imageObj = m.createImageObj(100);
			imageObj.transform.SetParent(block.transform);
			imageObj.transform.localPosition = new Vector2(60, -blockHeight / 2);

			Transform textTr = block.transform.Find("Text");
			if (textTr != null) {
				Utils.changeText(textTr.gameObject, m.getName() + "  Lv." + m.level);
			}
		}

		int remain = Const.REFRESH_TAVERN_INTERVAL - GameData.instance.getElapsedSecondsFromLastRefreshTavernTime();
		if (remain < 0) remain = 0;
		Utils.changeText(lblRefreshTime, Utils.getString("S_TAVERN_REFRESH_TIME", remain / 3600, (remain % 3600) / 60));
	}

	/// <summary>
	/// Runs from a monster block's button; the pressed block is the EventSystem's current
	/// selection.
	/// </summary>
	public void doInvite()
	{
		GameObject clickObj = EventSystem.current.currentSelectedGameObject;
		if (clickObj == null) {
			return;
		}
		MonsterBlock mb = clickObj.GetComponent<MonsterBlock>();
		if (mb == null || mb.dataobj == null) {
			logWarning("cannot get the monster block!");
			return;
		}

		Monster m = mb.dataobj;
		if (!GameData.instance.isAbleToAddCustomer(m)) {
			SoundManager.playError();
			scene.alert("S_ALERT_CUSTOMERS_REACH_MAXIMUM");
			return;
		}

		Sprite icon = Utils.getSpriteFromSheet("icon_gem");
		int cost = Const.INVITE_MONSTER_REQ_GEM_NUMBER;
		string msg = Utils.getString("S_CONFIRM_INVITE_TAVERN_MONSTER", m.getName());
		scene.confirmCust(msg, delegate {
			confirmedInvite(m, cost);
		}, null, icon, cost.ToString(), 50);
	}

	private void confirmedInvite(Monster m, int cost)
	{
		int index = GameData.instance.getTavernMonsters().IndexOf(m);
		if (index < 0) {
			logWarning("the monster has left the tavern!");
			return;
		}

		if (!GameData.instance.decreaseGem(cost)) {
			SoundManager.playError();
			scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
			return;
		}

		GameData.instance.removeTavernMonsterAt(index);
		if (GameData.instance.addCustomer(m)) {
			GameData.instance.increaseTotalInvitedTavernMonsters();
		}
		scene.showPlayerInfo(true);
		SoundManager.play("generate_tavern_monster");

		hide();

		if (MarketScene.instance != null) {
			MarketScene.instance.showInvitedMonster(m);
		}

		// The market tutorial moves on once the first monster is hired.
		if (scene.bTutorialEnabled) {
			scene.clearIndicators();
			scene.showTutorial((int) Tutorial.State.PubToolsDone);
		}
	}

	public void doRefresh()
	{
		refresh(Const.REFRESH_TAVERN_REQ_GEM_NUMBER);
	}

	/// <summary>
	/// The dearer refresh raises the chance that one new monster gets extra grow points, see
	/// GameData.generateTavernMonsters.
	/// </summary>
	public void doSuperRefresh()
	{
		refresh(Const.REFRESH_TAVERN_SUPER_REQ_GEM_NUMBER);
	}

	private void refresh(int gems)
	{
		if (scene.bTutorialEnabled) {
			scene.showDisableUIMsg();
			return;
		}

		Sprite icon = Utils.getSpriteFromSheet("icon_gem");
		scene.confirmCust("S_CONFIRM_REFRESH_TAVERN", delegate {
			if (GameData.instance.decreaseGem(gems)) {
				GameData.instance.generateTavernMonsters(gems);
				GameData.instance.resetRefreshTavernTime(-1);
				scene.showPlayerInfo(true);
				SoundManager.play("generate_tavern_monster");
				updateDisplay();
			} else {
				SoundManager.playError();
				scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
			}
		}, null, icon, gems.ToString(), 50);
	}
}
