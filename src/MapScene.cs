using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// World map: one sprite per land the player has reached, the land info dialog with the chosen
/// companions and their commission, the stamina display, and the departure to AdventureScene.
/// </summary>
public class MapScene : MyScene
{
	// Lands run from 1 to 44; the last one holds the final boss.
	private const int MAX_LAND_INDEX = 44;
	// The land info dialog has room for four companions.
	private const int MAX_COMPANIONS = 4;
	private const int MAX_STAMINA = 100;
	// Lands are laid out in rows of five, snaking upwards, LAND_SPACING units apart.
	private const int LANDS_PER_ROW = 5;
	private const float LAND_SPACING = 1.2f;
	// The first step of the map tutorial; GameScene's part ends by saving state 103.
	private const int MAP_TUTORIAL_STATE = 104;

	public LandInfoDialog landInfoDlg;
	public CompanionListDialog companionListDlg;
	public GameObject landsPanel;
	public GameObject lblStamina;
	public GameObject btnBack;

	private List<LandSprite> landSprites = new List<LandSprite>();
	private float timeElapsed;
	// -1 matches no stamina value, so the first update always writes the label.
	private int shownStamina = -1;

	public static MapScene instance = null;

	protected override void Awake()
	{
		base.Awake();

		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy(gameObject);
		}

		showPlayerInfo(true);

		setupDialog(landInfoDlg);
		setupDialog(companionListDlg);
	}

	protected override void Start()
	{
		base.Start();

		playerInfoPanel.gameObject.SetActive(true);

		createLandSprites();
		createQuests();

		// Stamina regenerates while the player is away, so it is brought up to date on arrival.
		GameData.instance.checkStamina();
		updateStamina(false);

		SoundManager.playBGM("BGM_game");

		// The advanced tutorial continues here from where the shop left it.
		if (Tutorial.isStartedAdvance() && !Tutorial.isFinishedAdvance()) {
			bTutorialEnabled = true;
			tutorial.start(MAP_TUTORIAL_STATE, 1f);
		}
	}

	protected override void Update()
	{
		base.Update();

		timeElapsed += Time.deltaTime;
		if (timeElapsed > 1f) {
			timeElapsed -= 1f;
			GameData.instance.checkStamina();
			updateStamina(true);
		}
	}

	public override void doBack()
	{
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}

		leaveTo("GameScene");
	}

	#region lands

	/// <summary>
	/// Land 1 is always open; clearing a land opens the next, up to the last land opened.
	/// </summary>
	private void createLandSprites()
	{
		int lastIndex = getLastLandIndex();
		for (int idx = 1; idx <= lastIndex; idx++) {
			GameData.instance.addUnlockedLandIndex(idx);

			Land land = Land.getInstance(idx);
			if (land == null) {
				logWarning("cannot get the land: " + idx);
				continue;
			}

			GameObject landObj = Utils.createSpriteGameObject(land.getTypeIconSpriteName());
			landObj.name = "Land " + idx;
			landObj.transform.SetParent(landsPanel.transform);
			landObj.transform.position = (Vector2)landsPanel.transform.position + getLandPos(idx);
			landObj.AddComponent<BoxCollider2D>();

			LandSprite ls = landObj.AddComponent<LandSprite>();
			ls.landIndex = idx;
			landSprites.Add(ls);

			MyObject myobj = landObj.AddComponent<MyObject>();
			myobj.custValue = idx;
			myobj.onClickCB = onClickLand;
		}
	}

	/// <summary>
	/// A save may hold an unlockedLandIndex that clearing an earlier land again once set back; the
	/// lands opened before stay in the unlocked list, so the highest of both counts.
	/// </summary>
	private int getLastLandIndex()
	{
		int lastIndex = GameData.instance.unlockedLandIndex;
		foreach (int idx in GameData.instance.getUnlockedLandIndexs()) {
			lastIndex = Mathf.Max(lastIndex, idx);
		}
		return Mathf.Clamp(lastIndex, 1, MAX_LAND_INDEX);
	}

	/// <summary>
	/// Rows of five from the bottom; odd rows run right to left so the path snakes upwards.
	/// </summary>
	private Vector2 getLandPos(int index)
	{
		int n = index - 1;
		int row = n / LANDS_PER_ROW;
		int col = n % LANDS_PER_ROW;
		if (row % 2 == 1) {
			col = LANDS_PER_ROW - 1 - col;
		}
		float x = (col - (LANDS_PER_ROW - 1) / 2f) * LAND_SPACING;
		float y = row * LAND_SPACING;
		return new Vector2(x, y);
	}

	public List<LandSprite> getLandSpritesByIndex(int index)
	{
		return landSprites.FindAll(ls => ls.landIndex == index);
	}

	private void onClickLand(MyObject obj)
	{
		// During the tutorial a land opens only at the step that asks for it.
		if (bTutorialEnabled && tutorial.state != MAP_TUTORIAL_STATE + 1) {
			showDisableUIMsg();
			return;
		}

		Land land = Land.getInstance(obj.custValue);
		if (landInfoDlg.show(land) && bTutorialEnabled) {
			clearIndicators();
			Utils.delayProcess(MyDialog.ANIM_DURATION_SLIDE, () => { showTutorial(MAP_TUTORIAL_STATE + 2); });
		}
	}

	#endregion

	#region quests

	/// <summary>
	/// A quest comes every four hours (GameData.getNewQuestCount, up to four) on a land already
	/// reached, and waits beside that land until its trip is over.
	/// </summary>
	private void createQuests()
	{
		int lastIndex = getLastLandIndex();
		int count = GameData.instance.getNewQuestCount();
		for (int i = 0; i < count; i++) {
			Quest q = new Quest();
			q.type = Utils.chance(50) ? Quest.Type.Loot : Quest.Type.Attack_Village;
			q.landIndex = Utils.randomIntWithin(1, lastIndex);
			GameData.instance.addQuest(q);
		}

		List<Quest> quests = GameData.instance.getQuests();
		for (int i = 0; i < quests.Count; i++) {
			GameObject questObj = Utils.createSpriteGameObject("icon_quest");
			questObj.name = "Quest " + (i + 1);
			questObj.transform.SetParent(landsPanel.transform);
			questObj.transform.position = (Vector2)landsPanel.transform.position + getLandPos(quests[i].landIndex) + new Vector2(0f, LAND_SPACING / 2f);
			questObj.AddComponent<BoxCollider2D>();
			questObj.AddComponent<QuestObject>().dataobj = quests[i];
			questObj.AddComponent<MyObject>().onClickCB = onClickQuest;
		}
	}

	/// <summary>
	/// A quest is taken like a land, with the quest and its description on it.
	/// </summary>
	private void onClickQuest(MyObject obj)
	{
		if (bTutorialEnabled) {
			showDisableUIMsg();
			return;
		}

		Quest q = obj.GetComponent<QuestObject>().dataobj;
		Land land = Land.getInstance(q.landIndex);
		land.bFromQuest = true;
		land.quest = q;
		land.desc = Utils.getString("S_QUEST_DESC_" + q.type.ToString().ToUpper());
		landInfoDlg.show(land);
	}

	#endregion

	#region companions

	public void showCompanionsDlg()
	{
		companionListDlg.show(MAX_COMPANIONS);
	}

	/// <summary>
	/// The commission is what each companion asks for the trip, added up.
	/// </summary>
	public int calculateCompanionsCost(List<Monster> list)
	{
		int cost = 0;
		if (list != null) {
			foreach (Monster m in list) {
				cost += m.getAdventureCost();
			}
		}
		return cost;
	}

	public void didPickCompanions(List<Monster> list, int payment)
	{
		landInfoDlg.didPickCompanions(list, payment);
	}

	#endregion

	public void updateStamina(bool bAnimate)
	{
		int stamina = GameData.instance.stamina;
		if (stamina != shownStamina) {
			shownStamina = stamina;
			Utils.changeText(lblStamina, stamina + "/" + MAX_STAMINA);
			if (bAnimate) {
				Utils.animateText(lblStamina);
			}
		}
	}

	/// <summary>
	/// The chosen land is handed to AdventureScene through TempData; the payment and the team were
	/// settled by LandInfoDialog.
	/// </summary>
	public void goToAdventure(Land land)
	{
		if (!bLeaving) {
			bLeaving = true;
			TempData.instance.currLand = land;
			Singleton<GameManager>.Instance.changeScene("AdventureScene");
		}
	}
}
