using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Arena: the player registers a team on the server (rule, then category, then exactly that many
/// teammates), picks one of the opponents the server offers, and the two teams fight here until
/// one side has no original member standing. The result is recorded on the server; a challenge
/// can also be given up. Needs a logged-in account and player level ARENA_FUNCTION_REQ_LEVEL.
/// </summary>
public class ArenaScene : MyScene
{
	// Damage grows by one multiple for each full minute of fighting, so a fight between two
	// sturdy teams still ends.
	private const float DAMAGE_FACTOR_INTERVAL = 60f;
	// Teams stand in columns of four, facing each other across the arena centre (0, 1.3).
	private static readonly Vector2 ARENA_CENTER = new Vector2(0f, 1.3f);
	private const int TEAM_ROWS = 4;
	private const float TEAM_FRONT_X = 2f;
	private const float TEAM_SPACING = 0.8f;
	// How far summons and illusions appear from their caster.
	// The first summon of a cast waits this long before it acts, so the cast is seen first.
	private const float SUMMON_PAUSE = 0.5f;

	public ArenaRuleDialog ruleDlg;
	public ArenaCategoryDialog categoryDlg;
	public CompanionListDialog companionListDlg;
	public ArenaOpponentDialog opponentDlg;
	public ArenaRankingDialog rankingDlg;
	public ArenaRewardDialog rewardDlg;
	public ArenaHistoryDialog historyDlg;
	public MagicSystem magicSystem;
	public GameObject teammateInfoPanel;
	public GameObject opponentInfoPanel;
	public GameObject btnBack;

	private Challenge.Rule selectedRule = Challenge.Rule.Unknown;
	private Challenge.Category selectedCategory = Challenge.Category.Unknown;
	private Challenge opponentData;

	private List<MonsterSprite> teammates = new List<MonsterSprite>();
	private List<MonsterSprite> opponents = new List<MonsterSprite>();
	private bool bFighting;
	private float battleTime;

	public static ArenaScene instance = null;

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

		setupDialog(ruleDlg);
		setupDialog(categoryDlg);
		setupDialog(companionListDlg);
		setupDialog(opponentDlg);
		setupDialog(rankingDlg);
		setupDialog(rewardDlg);
		setupDialog(historyDlg);
	}

	protected override void Start()
	{
		base.Start();

		playerInfoPanel.gameObject.SetActive(true);
		teammateInfoPanel.SetActive(false);
		opponentInfoPanel.SetActive(false);

		SoundManager.playBGM("BGM_game");

		// The arena is an online function for experienced shop owners.
		if (GameData.instance.playerData.level < Const.ARENA_FUNCTION_REQ_LEVEL) {
			alert(Utils.getString("S_ALERT_ARENA_REQ_LEVEL", Const.ARENA_FUNCTION_REQ_LEVEL), leaveArena);
			return;
		}
		if (string.IsNullOrEmpty(UserPref.getUserId()) || string.IsNullOrEmpty(UserPref.getToken())) {
			alert("S_ALERT_CANNOT_ACCESS_UID", leaveArena);
			return;
		}

		// The arena tutorial plays on the first visit only; the tip count marks it as seen.
		string tipKey = Tutorial.getTipKey(Tutorial.ARENA_TUTORIAL_STATE);
		if (GameData.instance.getTipCount(tipKey) == 0) {
			GameData.instance.increaseTipCount(tipKey, 99);
			bTutorialEnabled = true;
			tutorial.start(Tutorial.ARENA_TUTORIAL_STATE, 1f);
		} else {
			loadArenaChallenge();
		}
	}

	protected override void Update()
	{
		base.Update();

		if (bFighting && !isPaused()) {
			battleTime += Time.deltaTime;

			// Summons and illusions do not count; a side loses when its registered members are
			// all down.
			if (!isTeamStanding(opponents)) {
				finishBattle(true);
			} else if (!isTeamStanding(teammates)) {
				finishBattle(false);
			}
		}
	}

	public override void doBack()
	{
		if (isShowingTutorial() || bFighting) {
			showDisableUIMsg();
			return;
		}
		leaveArena();
	}

	private void leaveArena()
	{
		leaveTo("GameScene");
	}

	public void didFinishTutorial()
	{
		bTutorialEnabled = false;
		loadArenaChallenge();
	}

	#region ranking, rewards, history

	public void doShowRanking()
	{
		rankingDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void doShowReward()
	{
		rewardDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void doShowHistory()
	{
		historyDlg.show(MyDialog.AnimationMode.Slide);
	}

	#endregion

	#region registering a team

	/// <summary>
	/// Loads the player's current challenge. With one registered, its opponents are offered;
	/// without one, registering a team starts with the rule.
	/// </summary>
	private void loadArenaChallenge()
	{
		showLoadingAnim(1f, true);
		showMask();
		Singleton<ConnManager>.Instance.loadArenaChallenge(UserPref.getUserId(), UserPref.getToken(), 0, (bool result, int respCode, JsonData data) => {
			hideLoadingAnim();
			hideMask();

			// Code 3 is the server's "no data": no challenge registered.
			if (result || respCode == ConnManager.RESP_CODE_NO_DATA) {
				Challenge challenge = (result && data != null && data.IsObject && data.AsObject.ContainsKey("pkey")) ? parseChallenge(data) : null;
				TempData.instance.arenaData = challenge;
				if (challenge != null) {
					loadArenaOpponents();
				} else {
					ruleDlg.show(MyDialog.AnimationMode.Slide);
				}
			} else {
				alertRequestFailed(respCode);
			}
		});
	}

	public void didSelectRule(Challenge.Rule rule)
	{
		selectedRule = rule;
		ruleDlg.hide(MyDialog.AnimationMode.Unknow);
		categoryDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void didSelectCategory(Challenge.Category category)
	{
		selectedCategory = category;
		categoryDlg.hide(MyDialog.AnimationMode.Unknow);
		companionListDlg.show(Challenge.getTeammateCount(category));
	}

	/// <summary>
	/// Registers the chosen team under the selected rule and category. The team is copied, so
	/// later changes in the shop do not reach the registered party. The gem rule charges its entry
	/// fee first and gives it back if the server refuses.
	/// </summary>
	public void didChooseTeammate(List<Monster> list)
	{
		Challenge challenge = Challenge.getInstance(selectedRule, selectedCategory);
		challenge.monsters = new List<Monster>();
		foreach (Monster m in list) {
			challenge.monsters.Add(m.copy(true));
		}

		bool bPaid = false;
		if (selectedRule == Challenge.Rule.GemReward) {
			if (!GameData.instance.decreaseGem(Const.REGISTER_ARENA_PARTY_GEM_NUMBER)) {
				alert("S_ALERT_GEM_IS_NOT_ENOUGH");
				SoundManager.playError();
				return;
			}
			bPaid = true;
			showPlayerInfo(true);
		}

		showLoadingAnim(1f, true);
		showMask();
		Singleton<ConnManager>.Instance.registerArenaParty(UserPref.getUserId(), UserPref.getToken(), challenge, (bool result, int respCode, JsonData data) => {
			hideLoadingAnim();
			hideMask();

			// Code 5001: a challenge is already registered; it is loaded instead.
			if (result || respCode == ConnManager.RESP_CODE_ARENA_DATA_HAS_EXISTED) {
				if (result) {
					// A new challenge may meet every opponent again.
					GameData.instance.matchedArenaUidList.Clear();
				} else if (bPaid) {
					GameData.instance.increaseGem(Const.REGISTER_ARENA_PARTY_GEM_NUMBER);
					showPlayerInfo(true);
				}
				GameData.save();
				loadArenaChallenge();
			} else {
				if (bPaid) {
					GameData.instance.increaseGem(Const.REGISTER_ARENA_PARTY_GEM_NUMBER);
					showPlayerInfo(true);
				}
				alertRequestFailed(respCode);
			}
		});
	}

	/// <summary>
	/// Called once the server has dropped the challenge: the player registers a new team.
	/// </summary>
	public void abandonArenaData()
	{
		TempData.instance.arenaData = null;
		TempData.instance.arenaOpponentList = null;
		GameData.instance.matchedArenaUidList.Clear();
		GameData.save();

		ruleDlg.show(MyDialog.AnimationMode.Slide);
	}

	#endregion

	#region opponents

	/// <summary>
	/// Asks the server for opponents of the current challenge and offers those not met yet.
	/// </summary>
	private void loadArenaOpponents()
	{
		Challenge challenge = TempData.instance.arenaData;

		showLoadingAnim(1f, true);
		showMask();
		Singleton<ConnManager>.Instance.loadArenaOpponents(UserPref.getUserId(), UserPref.getToken(), challenge, (bool result, int respCode, JsonData data) => {
			hideLoadingAnim();
			hideMask();

			if (result) {
				List<Challenge> list = new List<Challenge>();
				if (data != null && data.IsArray) {
					foreach (JsonData jd in data.AsArray) {
						Challenge opponent = parseChallenge(jd);
						if (opponent != null && !GameData.instance.matchedArenaUidList.Contains(opponent.uid)) {
							list.Add(opponent);
						}
					}
				}
				TempData.instance.arenaOpponentList = list;
				opponentDlg.show(list, challenge.category);
			} else {
				alertRequestFailed(respCode);
			}
		});
	}

	public void didChooseOpponent(Challenge data)
	{
		opponentData = data;

		showLoadingAnim(1f, true);
		showMask();
		Singleton<ConnManager>.Instance.beginArenaFight(UserPref.getUserId(), UserPref.getToken(), TempData.instance.arenaData, opponentData, (bool result, int respCode, JsonData resp) => {
			hideLoadingAnim();
			hideMask();

			if (result) {
				startBattle();
			} else {
				alertRequestFailed(respCode);
			}
		});
	}

	#endregion

	#region battle

	private void startBattle()
	{
		clearBattle();

		List<Monster> myTeam = TempData.instance.arenaData.monsters;
		for (int i = 0; i < myTeam.Count; i++) {
			createMonsterSprite(prepareForBattle(myTeam[i]), false, getTeamPos(i, false));
		}
		for (int i = 0; i < opponentData.monsters.Count; i++) {
			createMonsterSprite(prepareForBattle(opponentData.monsters[i]), true, getTeamPos(i, true));
		}

		battleTime = 0f;
		bFighting = true;
		foreach (MonsterSprite ms in getAllMonsters()) {
			ms.activate();
		}

		teammateInfoPanel.SetActive(true);
		opponentInfoPanel.SetActive(true);
		showMonsterInfoPanel(false);
		showMonsterInfoPanel(true);
	}

	/// <summary>
	/// Fights use a fresh copy at full strength, so the registered party is never worn down.
	/// </summary>
	private Monster prepareForBattle(Monster src)
	{
		Monster m = src.copy(true);
		m.restoreAttributesAndCondition();
		m.resetForAdventure();
		return m;
	}

	/// <summary>
	/// Columns of TEAM_ROWS, the first column nearest the centre; the enemy side is the mirror
	/// image on the right.
	/// </summary>
	private Vector2 getTeamPos(int index, bool bEnemy)
	{
		int col = index / TEAM_ROWS;
		int row = index % TEAM_ROWS;
		float x = TEAM_FRONT_X + col * TEAM_SPACING;
		float y = (row - (TEAM_ROWS - 1) / 2f) * TEAM_SPACING;
		return ARENA_CENTER + new Vector2(bEnemy ? x : -x, y);
	}

	private MonsterSprite createMonsterSprite(Monster data, bool bEnemy, Vector2 footPos)
	{
		GameObject orgObj = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
		GameObject gObj = Instantiate(orgObj, Vector3.zero, Quaternion.identity) as GameObject;
		gObj.transform.SetParent(monsterLayer.transform);
		gObj.name = data.type.ToString();

		MonsterSprite ms = gObj.GetComponent<MonsterSprite>();
		ms.bEnemy = bEnemy;
		ms.initWithData(data);
		ms.setScene(this);
		ms.getMonstersCB = getTeammates;
		ms.getEnemiesCB = getOpponents;
		ms.onRemoveCB = removeMonster;
		ms.setFootPos(footPos);
		// Each side faces the other.
		ms.changeDirection(!bEnemy);
		ms.initSortingOrder();

		if (bEnemy) {
			opponents.Add(ms);
		} else {
			teammates.Add(ms);
		}
		return ms;
	}

	private List<MonsterSprite> getTeammates()
	{
		return teammates;
	}

	private List<MonsterSprite> getOpponents()
	{
		return opponents;
	}

	private List<MonsterSprite> getAllMonsters()
	{
		List<MonsterSprite> list = new List<MonsterSprite>(teammates);
		list.AddRange(opponents);
		return list;
	}

	private bool isTeamStanding(List<MonsterSprite> team)
	{
		foreach (MonsterSprite ms in team) {
			if (ms != null && !ms.bFake && !ms.bSummoned && ms.isAlive()) {
				return true;
			}
		}
		return false;
	}

	private void removeMonster(MonsterSprite ms)
	{
		teammates.Remove(ms);
		opponents.Remove(ms);
		Destroy(ms.gameObject);
	}

	private void clearBattle()
	{
		foreach (MonsterSprite ms in getAllMonsters()) {
			if (ms != null) {
				Destroy(ms.gameObject);
			}
		}
		teammates.Clear();
		opponents.Clear();
		teammateInfoPanel.SetActive(false);
		opponentInfoPanel.SetActive(false);
	}

	/// <summary>
	/// Stops the fight and records it on the server; the opponent is then counted as met and the
	/// next opponents are offered.
	/// </summary>
	private void finishBattle(bool bVictory)
	{
		bFighting = false;
		foreach (MonsterSprite ms in getAllMonsters()) {
			if (ms != null) {
				ms.deactivate();
			}
		}

		Challenge challenge = TempData.instance.arenaData;
		int seconds = Mathf.RoundToInt(battleTime);

		showLoadingAnim(1f, true);
		showMask();
		Singleton<ConnManager>.Instance.createArenaRecord(UserPref.getUserId(), UserPref.getToken(), bVictory, seconds, challenge, opponentData, (bool result, int respCode, JsonData data) => {
			hideLoadingAnim();
			hideMask();

			if (result) {
				GameData.instance.matchedArenaUidList.Add(opponentData.uid);
				GameData.save();
				if (bVictory) {
					challenge.win++;
				} else {
					challenge.lose++;
				}

				SoundManager.play(bVictory ? "promotion" : "disappoint");
				string key = bVictory ? "S_ALERT_ARENA_VICTORY" : "S_ALERT_ARENA_DEFEAT";
				alert(Utils.getString(key, challenge.win, challenge.lose), afterBattle);
			} else {
				alert(Utils.getString("S_ALERT_ARENA_SEND_REQUEST_FAILED", respCode), afterBattle);
				SoundManager.playError();
			}
		});
	}

	private void afterBattle()
	{
		clearBattle();
		loadArenaChallenge();
	}

	/// <summary>
	/// The arena factor that hurt() multiplies both damage parts by.
	/// </summary>
	public int getDamageFactor()
	{
		return 1 + (int)(battleTime / DAMAGE_FACTOR_INTERVAL);
	}

	/// <summary>
	/// A summon fights on its caster's side for time seconds of battle (MonsterSprite counts it
	/// down).
	/// </summary>
	public void createSummonedCreature(MonsterSprite caster, Monster.Type type, int level, int time, bool bAfterPause)
	{
		Monster data = Monster.getInstance(type, level, false, false);
		Vector2 pos = caster.getFootPos() + getSpawnOffset();

		MonsterSprite ms = createMonsterSprite(data, caster.bEnemy, pos);
		ms.bSummoned = true;
		ms.summoner = caster;
		ms.summonedRemainTime = time;

		if (bAfterPause) {
			ms.delayProcess(SUMMON_PAUSE, ms.activate);
		} else {
			ms.activate();
		}
	}

	/// <summary>
	/// Copies of src with hpFactor of its health that fight on its side and vanish after duration
	/// seconds of battle.
	/// </summary>
	public List<MonsterSprite> createIllusions(MonsterSprite src, int count, float hpFactor, int duration)
	{
		List<MonsterSprite> list = new List<MonsterSprite>();
		for (int i = 0; i < count; i++) {
			Monster data = src.dataobj.copy(true);
			data.maxHp = Mathf.Max(1, Mathf.RoundToInt(data.maxHp * hpFactor));
			data.hp = data.maxHp;

			Vector2 pos = src.getFootPos() + getSpawnOffset();
			MonsterSprite ms = createMonsterSprite(data, src.bEnemy, pos);
			ms.bFake = true;
			ms.summoner = src;
			ms.activate();
			StartCoroutine(removeFakeAfter(ms, duration));

			list.Add(ms);
		}
		return list;
	}

	/// <summary>
	/// Lists one side's fighters with their level and health.
	/// </summary>
	public void showMonsterInfoPanel(bool bEnemy)
	{
		List<MonsterSprite> team = bEnemy ? opponents : teammates;
		string text = string.Empty;
		foreach (MonsterSprite ms in team) {
			if (ms != null && !ms.bFake) {
				Monster m = ms.dataobj;
				text += m.getName() + " Lv " + m.level + "  " + m.hp + "/" + m.maxHp + "\n";
			}
		}
		Utils.changeText(bEnemy ? opponentInfoPanel : teammateInfoPanel, text);
	}

	#endregion

	private void alertRequestFailed(int respCode)
	{
		alert(Utils.getString("S_ALERT_ARENA_SEND_REQUEST_FAILED", respCode));
		SoundManager.playError();
	}

	/// <summary>
	/// A challenge as the server sends it. Challenge keeps MyJsonObject's reading, so its fields
	/// are read here: the party comes as party_data, an array of monster objects.
	/// </summary>
	private static Challenge parseChallenge(JsonData jsonData)
	{
		try {
			IDictionary<string, JsonData> obj = jsonData.AsObject;
			Challenge.Rule rule = (Challenge.Rule)obj["rule"].AsInt;
			Challenge.Category category = (Challenge.Category)obj["category"].AsInt;
			Challenge c = Challenge.getInstance(rule, category);
			c.pkey = obj["pkey"].AsInt;
			c.uid = obj.ContainsKey("uid") ? obj["uid"].AsString : null;
			c.nickname = obj.ContainsKey("nickname") ? obj["nickname"].AsString : null;
			c.countryCode = obj.ContainsKey("country_code") ? obj["country_code"].AsString : null;
			c.win = obj.ContainsKey("win") ? obj["win"].AsInt : 0;
			c.lose = obj.ContainsKey("lose") ? obj["lose"].AsInt : 0;
			c.score = obj.ContainsKey("score") ? obj["score"].AsInt : 0;

			c.monsters = new List<Monster>();
			foreach (JsonData jd in obj["party_data"].AsArray) {
				Monster m = new Monster();
				if (m.parseJSON(jd)) {
					m.init(true);
					c.monsters.Add(m);
				}
			}
			return c;
		} catch (System.Exception e) {
			Utils.logError("get exception: " + e);
		}
		return null;
	}
}
