/*
 * Manages saved game data from one dialog. It labels the buttons with localized strings and saves
 * the current game locally. It opens the record list, either locally or from the server, and
 * uploads the game to the server after the user confirms. It also wipes saved data. Server actions
 * need a stored user id and token, and are throttled by Const.SAVE_LOAD_DATA_INTERVAL counted from
 * the last save or load time kept in UserPref. Each ConnManager callback first removes the loading
 * animation and alert mask, then shows an alert or the next dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System;
using System.Collections.Generic;


public class DataMenuDialog : MyDialog
{
	// Unity 的對應物件
	public Button btnSaveNow;
	public Button btnLoad;
	public Button btnSaveToServer;
	public Button btnLoadFromServer;
	public Button btnClearData;

	
	protected override void Awake() {
		base.Awake();
	}


	/// <summary>
	/// Each button needs a child named "Text"; the Find result is used directly, with no null
	/// check.
	/// </summary>
	protected override void initText()
	{
		string text = Utils.getString("S_MAIN_MENU_DATA");
		Utils.changeText(this.lblTitle, text);

		text = Utils.getString("S_MAIN_MENU_CLEAR_DATA");
		GameObject obj = this.btnClearData.transform.Find("Text").gameObject;
		Utils.changeText(obj, text);

		// 保存游戏数据
		text = Utils.getString("S_MAIN_MENU_DATA_SAVE_NOW");
		obj = this.btnSaveNow.transform.Find("Text").gameObject;
		Utils.changeText(obj, text);

		// 读取
		text = Utils.getString("S_MAIN_MENU_DATA_LOAD");
		obj = this.btnLoad.transform.Find("Text").gameObject;
		Utils.changeText(obj, text);

		// 保存游戏数据到服务器
		text = Utils.getString("S_MAIN_MENU_DATA_SAVE_TO_SERVER");
		obj = this.btnSaveToServer.transform.Find("Text").gameObject;
		Utils.changeText(obj, text);

		// 从服务器载入游戏数据
		text = Utils.getString("S_MAIN_MENU_DATA_LOAD_FROM_SERVER");
		obj = this.btnLoadFromServer.transform.Find("Text").gameObject;
		Utils.changeText(obj, text);
	}


	public void doSaveNow()
	{
		// There is nothing to save when no game exists or the current game is still marked as new.
		if(GameData.instance == null || (GameData.instance != null && GameData.instance.bNewGame)) {
			scene.alert("S_ALERT_NO_RECORD_YET");
			SoundManager.playError();
			return;
		}


		bool result = GameData.save();
		// On success the dialog hides and a saving mask stays up for 0.2 before the success alert.
		// On failure the dialog stays open.
		if(result) {
			hide(MyDialog.AnimationMode.Unknow, true);

			scene.showSavingMask(true);
			Utils.delayProcess(0.2f, delegate() {
				scene.hideMask();
				scene.alert("S_ALERT_SAVE_DATA_SUCCESS");
				SoundManager.play("okay");
			});
		}
		else {
			SoundManager.playError();
			scene.alert("S_ALERT_SAVE_DATA_FAILED");
		}
	}


	public void doLoadFromLocal()
	{
		// Passes null here, while doLoadFromServer passes the list parsed from the server.
		if(MainScene.instance != null) MainScene.instance.showRecordDialog(null);
	}


	public void doSaveToServer()
	{
		string uid = UserPref.getUserId();
		string token = UserPref.getToken();
		// Without both a user id and a token, no request is sent.
		if(String.IsNullOrEmpty(uid) || String.IsNullOrEmpty(token)) {
			scene.alert("S_ALERT_CANNOT_ACCESS_UID");
			SoundManager.playError();
			return;
		}
		if(GameData.instance == null || (GameData.instance != null && GameData.instance.bNewGame)) {
			scene.alert("S_ALERT_NO_RECORD_YET");
			SoundManager.playError();
			return;
		}


		// 取得上次儲存記錄的時間
		DateTime lastSaveTime = UserPref.getLastSaveDataTime();
		// 計算距離現在經過幾秒
		int elapsedSec = Utils.getElapsedSeconds(lastSaveTime);
		// An elapsed time equal to the interval still blocks. For example, with an interval of 60
		// and 45 seconds elapsed, leftSec is 15 and the alert shows 15 seconds.
		if(elapsedSec <= Const.SAVE_LOAD_DATA_INTERVAL) {
			int leftSec = Const.SAVE_LOAD_DATA_INTERVAL - elapsedSec;
			string text = Utils.getString("S_SECONDS", leftSec);
			text = Utils.getString("S_ALERT_SAVE_LOAD_TOO_FREQUENT", text);
			scene.alert(text);
			SoundManager.playError();
			return;
		}


		// The game is saved locally before any server call, even if the user later cancels the
		// upload. The result is not checked.
		GameData.save();


		// 先讀取紀錄列表
		scene.showLoadingAnim(1, true);
		scene.showAlertMask();
		// The callback runs after the request finishes, so the loading animation and mask are
		// cleared before any alert or confirm appears.
		Singleton<ConnManager>.Instance.loadRecordList(uid, token, delegate(bool result, int respCode, JsonData data) {
			scene.hideLoadingAnim();
			scene.hideAlertMask();

			if(result && data != null) {
				string createdTime = null;

				List<JsonData> recordList = data.AsArray;
				// 如果有紀錄，那讀取時間
				if(recordList.Count > 0) {
					// Only the first entry in the list is parsed, and its local creation time goes
					// into the confirm text. An empty list shows the S_NONE string instead.
					JsonData recordObj = recordList[0];
					GameRecord record = new GameRecord();
					record.parseJSON(recordObj);
					createdTime = record.getLocalCreatedTime();
				}
				// 沒有紀錄，顯示「無」
				else {
					createdTime = Utils.getString("S_NONE");
				}


				string text = Utils.getString("S_CONFIRM_SAVE_TO_SERVER", createdTime);
				// The upload itself happens only in confirmedSave, which the confirm dialog calls.
				scene.confirm(text, confirmedSave);
			}
			else {
				string text = Utils.getString("S_ALERT_READ_RECORD_FAILED", respCode);
				scene.alert(text);
			}
			
		});
	}


	private void confirmedSave()
	{
		// Credentials are checked again because this runs later, from the confirm dialog.
		string uid = UserPref.getUserId();
		string token = UserPref.getToken();
		if(String.IsNullOrEmpty(uid) || String.IsNullOrEmpty(token)) {
			scene.alert("S_ALERT_CANNOT_ACCESS_UID");
			SoundManager.playError();
			return;
		}


		scene.showLoadingAnim(2, true);
		scene.showAlertMask();

		// The dialog is hidden before the request is sent, so the callback reports to the scene,
		// not to this dialog.
		hide(MyDialog.AnimationMode.Unknow, true);

		Singleton<ConnManager>.Instance.saveRecord(uid, token, delegate(bool result, int respCode, JsonData data) {
			scene.hideLoadingAnim();
			scene.hideAlertMask();

			if(result) {
				scene.showAlertMask();
				Utils.delayProcess(0.2f, delegate() {
					scene.hideMask();
					scene.alert("S_ALERT_SAVE_DATA_SUCCESS");
					SoundManager.play("okay");
				});
				// The last save time is updated only after a successful upload, so a failed upload
				// does not start the cooldown.
				UserPref.updateLastSaveDataTime();
			}
			else {
				string text = Utils.getString("S_ALERT_BACKUP_DATA_FAILED", respCode);
				scene.alert(text);
				SoundManager.playError();
			}
		});
	}


	public void doLoadFromServer()
	{
		string uid = UserPref.getUserId();
		string token = UserPref.getToken();
		if(String.IsNullOrEmpty(uid) || String.IsNullOrEmpty(token)) {
			scene.alert("S_ALERT_CANNOT_ACCESS_UID");
			SoundManager.playError();
			return;
		}


		// 取得上次讀取記錄的時間
		DateTime lastLoadTime = UserPref.getLastLoadDataTime();
		// 計算距離現在經過幾秒
		int elapsedSec = Utils.getElapsedSeconds(lastLoadTime);
		if(elapsedSec <= Const.SAVE_LOAD_DATA_INTERVAL) {
			int leftSec = Const.SAVE_LOAD_DATA_INTERVAL - elapsedSec;
			string text = Utils.getString("S_SECONDS", leftSec);
			text = Utils.getString("S_ALERT_SAVE_LOAD_TOO_FREQUENT", text);
			scene.alert(text);
			SoundManager.playError();
			return;
		}

		scene.showLoadingAnim(1, true);
		scene.showAlertMask();
		Singleton<ConnManager>.Instance.loadRecordList(uid, token, delegate(bool result, int respCode, JsonData data) {
			scene.hideLoadingAnim();
			scene.hideAlertMask();

			if(result && data != null) {
				List<JsonData> recordList = data.AsArray;
				
				
				// Every record is parsed in server order and the list is handed to the main
				// scene's record dialog. An empty array still opens that dialog.
				List<GameRecord> arr = new List<GameRecord>();
				foreach(JsonData recordObj in recordList) {
					GameRecord record = new GameRecord();
					record.parseJSON(recordObj);
					arr.Add(record);
				}
				
				if(MainScene.instance != null) MainScene.instance.showRecordDialog(arr);
			}
			else {
				// Unlike the save path, the failure alert here waits ANIM_DURATION_SLIDE before it
				// appears.
				Utils.delayProcess(ANIM_DURATION_SLIDE, delegate() {
					string text = Utils.getString("S_ALERT_READ_RECORD_FAILED", respCode);
					scene.alert(text);
				});
			}
		});
	}


	// - Clear Data
	public void doClearData()
	{
		scene.confirm("S_CONFIRM_RESET_GAME", this.confirmedClearData);
	}


	public void confirmedClearData()
	{
		// Stored data is cleared first, then the in-memory GameData and TempData are reset. The
		// play button is refreshed last so it reflects the reset state.
		GameData.clearSavedData();
		GameData.reset();
		TempData.reset();

		hide(MyDialog.AnimationMode.Unknow, true);
		SoundManager.play("reset");
		if(MainScene.instance != null) MainScene.instance.updatePlayButton();
	}
}
