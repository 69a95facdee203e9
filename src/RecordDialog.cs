/*
 * Lists saved game records, either local save files or a record list handed in from the server,
 * and loads the one the player picks. Each `show` overload sets `bRemoteData` first, and
 * `initText`, the row builders and `doSelectRecord` all branch on that flag. One row per record is
 * cloned from `templateBlock` and stacked downward in `displayPanel`. Picking a row highlights it
 * and stores its file path or `pkey`, which a later confirmation callback reads to do the load.
 * Every confirm or cancel path restores the row's colour from `blockColor`.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using LitJson;

public class RecordDialog : MyDialog
{
  /// <summary>
  /// Server key of the row picked in `doSelectRecord`; it is read only after the player confirms,
  /// in `confirmedLoadFromServer`.
  /// </summary>
  private int selectedPkey;
  private GameObject selectedBlock;
  /// <summary>
  /// Captured from the template's `Image` each time rows are built, so un-highlighting restores
  /// whatever colour the template had.
  /// </summary>
  private Color blockColor;
  private Color selectedBlockColor = new Color32(58, 200, 212, 255);

  private List<GameRecord> remoteRecordList;

  /// <summary>
  /// Chooses the title key and how a row's `Button` text is read back: as a file path when false,
  /// as an integer `pkey` when true.
  /// </summary>
  private bool bRemoteData;
  private string localFilePath;

  public RecordDialog() { }

  override protected void Awake() {
    base.Awake();
    // The template stays hidden so only its clones appear in the list.
    templateBlock.SetActive(false);
  }

  public bool show()
  {
    // Must be set before `initText`, because the title key depends on it.
    bRemoteData = false;
    initText();
    // Rows are built only when the base dialog actually opens; otherwise the call returns false
    // and nothing is listed.
    if (this.show(AnimationMode.Slide, true)) {
      initLocalRecords();
      return true;
    }
    return false;
  }

  public bool show(List<GameRecord> aRecordList)
  {
    // A null list returns false and leaves the previous remote list and flag untouched.
    if (aRecordList != null) {
      remoteRecordList = aRecordList;
      bRemoteData = true;

      initText();
      if (this.show(AnimationMode.Slide, true)) {
        initRemoteRecords();
        return true;
      }
    }
    return false;
  }

  override protected void initText()
  {
    string key = bRemoteData? "S_RECORD_DLG_TITLE_REMOTE" : "S_RECORD_DLG_TITLE";
    string title = Utils.getString(key);
    Utils.changeText(lblTitle, title);
  }

  private void initLocalRecords()
  {
    float nextY = 0;
    float gap = 10;
    int index = 0;

    // Worked layout: with a template height of 80 and a gap of 10, rows sit at y = 0, -90 and
    // -180, and after the third row `nextY` = 180 + 80 = 260.
    Vector2 size = templateBlock.GetSize();
    Image image = templateBlock.GetComponent<Image>();
    blockColor = image.color;

    // Old rows are removed first, so reopening the dialog does not stack duplicates.
    Utils.removeAllChildren(displayPanel);
    FileInfo[] infoList = GameData.getFileList();
    if (infoList != null)
    {
      foreach (FileInfo info in infoList)
      {
        float posX = 0;
        float posY = index * -(size.y + gap);

        GameObject block = Object.Instantiate(templateBlock) as GameObject;
        block.name = "Record " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);
        block.transform.localPosition = new Vector2(posX, posY);
        RectTransform blockRect = block.GetComponent<RectTransform>();
        // Zeroing the left and right offsets stretches the row to the panel's full width while
        // keeping its vertical offsets.
        blockRect.offsetMin = new Vector2(0, blockRect.offsetMin.y);  // set left to 0
        blockRect.offsetMax = new Vector2(0, blockRect.offsetMax.y);  // set right to 0
        block.SetActive(true);

        Transform trLabel = block.transform.Find("Button");
        // The full path goes into the button label, and `doSelectRecord` later reads it back as
        // `localFilePath`.
        Utils.changeText(trLabel, info.FullName);

        Transform trTitle = block.transform.Find("Title");
        string timestamp = Utils.getTimestamp(info.CreationTime);
        string title = Utils.getString("S_SAVE_TIME", timestamp);
        Utils.changeText(trTitle, title);

        nextY = - posY + size.y;
        index ++;
      }
    }

    if (index == 0) {
      // The empty message is deferred by 0.1 s rather than shown during the build.
      Utils.delayProcess(0.1f, showEmptyMessage);
    }
    RectTransform panelRect = displayPanel.GetComponent<RectTransform>();
    // Panel height becomes the bottom edge of the last row, so the scroll area fits the list
    // exactly; with no rows it is 0.
    panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, nextY);
    // Resets the scroll position to the top.
    displayPanel.transform.localPosition = new Vector2(0, 0);
  }

  private void initRemoteRecords()
  {
    float nextY = 0;
    float gap = 10;
    int index = 0;

    Vector2 size = templateBlock.GetSize();
    Image image = templateBlock.GetComponent<Image>();
    blockColor = image.color;

    Utils.removeAllChildren(displayPanel);
    foreach (GameRecord record in remoteRecordList)
    {
      float posX = 0;
      float posY = index * -(size.y + gap);

      GameObject block = Object.Instantiate(templateBlock) as GameObject;
      block.name = "Record " + index;
      block.transform.SetParent(displayPanel.transform);
      block.transform.localScale = new Vector2(1, 1);
      block.transform.localPosition = new Vector2(posX, posY);
      RectTransform blockRect = block.GetComponent<RectTransform>();
      blockRect.offsetMin = new Vector2(0, blockRect.offsetMin.y);  // set left to 0
      blockRect.offsetMax = new Vector2(0, blockRect.offsetMax.y);  // set right to 0
      block.SetActive(true);

      Transform trLabel = block.transform.Find("Button");
      // The key is written as text and parsed back with `int.TryParse` on selection.
      Utils.changeText(trLabel, record.pkey.ToString());

      Transform trTitle = block.transform.Find("Title");
      string backupTime = record.getLocalCreatedTime();
      string title = Utils.getString("S_BACKUP_TIME", backupTime);
      Utils.changeText(trTitle, title);

      nextY = - posY + size.y;
      index ++;
    }

    if (index == 0) {
      Utils.delayProcess(0.1f, showEmptyMessage);
    }
    RectTransform panelRect = displayPanel.GetComponent<RectTransform>();
    panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, nextY);
    displayPanel.transform.localPosition = new Vector2(0, 0);
  }

  public void doSelectRecord()
  {
    // The selected object is taken to be a row's `Button` child, so its parent is the row and its
    // sibling `Title` holds the time text.
    GameObject item = EventSystem.current.currentSelectedGameObject;
    if (item != null)
    {
      // Un-highlights the previous row before the new one is coloured.
      if (selectedBlock != null) {
        Utils.setColor(selectedBlock, blockColor);
      }

      GameObject obj = item.transform.parent.gameObject;
      if (obj) {
        selectedBlock = obj;
        Utils.setColor(selectedBlock, selectedBlockColor);
      }

      Text text = item.GetComponent<Text>();
      if (text != null)
      {
        if (bRemoteData) {
          int pkey = 0;
          // On a parse failure only a warning is logged: no confirmation appears and the new
          // highlight remains.
          if (int.TryParse(text.text, out pkey)) {
            Transform trLabel = item.transform.parent.Find("Title");
            GameObject titleObj = trLabel.gameObject;
            string titleWithNewLine = titleObj.GetComponent<Text>().text;

            selectedPkey = pkey;
            // Line breaks are stripped from the row title so it reads inline inside the
            // confirmation sentence.
            string title = Utils.removeCRLF(titleWithNewLine);
            string msg = Utils.getString("S_CONFIRM_LOAD_FROM_SERVER", title);
            scene.confirm(msg, confirmedLoadFromServer, cancelSelection);

          } else {
            Utils.logWarning("cannot parse text to number");
          }
        }
        else {
          localFilePath = text.text;
          Transform trLabel = item.transform.parent.Find("Title");
          GameObject titleObj = trLabel.gameObject;
          string titleWithNewLine = titleObj.GetComponent<Text>().text;

          string title = Utils.removeCRLF(titleWithNewLine);
          string msg = Utils.getString("S_CONFIRM_LOAD_FROM_LOCAL", title);
          scene.confirm(msg, confirmedLoadFromLocal, cancelSelection);
        }
      } else {
        Utils.logWarning("there is no text component");
      }
    } else {
      Utils.logWarning("there is no selected game object");
    }
  }

  private void confirmedLoadFromServer()
  {
    // The highlight is cleared as soon as the player confirms, before any credential check.
    if (selectedBlock != null) {
      Utils.setColor(selectedBlock, blockColor);
      selectedBlock = null;
    }

    string userId = UserPref.getUserId();
    string token = UserPref.getToken();
    // Without a stored user id and token, the player gets an alert and the method returns before
    // any request is made.
    if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
      scene.alert("S_ALERT_CANNOT_ACCESS_UID");
      return;
    }

    // The loading animation and mask are shown before the request and hidden at the start of the
    // callback, whatever the outcome.
    scene.showLoadingAnim(2, true);
    scene.showAlertMask();

    if (MainScene.instance != null) {
      MainScene.instance.hideDataDialog();
    }

    Singleton<ConnManager>.Instance.loadRecord(userId, token, selectedPkey, delegate(bool result, int respCode, JsonData data) {
      scene.hideLoadingAnim();
      scene.hideAlertMask();

      if (result && data != null) {
        // Parsing waits `ANIM_DURATION_SLIDE` seconds after the response arrives.
        Utils.delayProcess(ANIM_DURATION_SLIDE, delegate() {
          if(GameData.parseJsonData(data)) {
            scene.alert("S_ALERT_LOAD_DATA_SUCCESS");
            Utils.delayProcess(0.1f, ()=>{
              SoundManager.play("say_yes");
            });
            // Data is saved and the last-load time updated only when parsing succeeds.
            GameData.save();
            UserPref.updateLastLoadDataTime();
          } else {
            // A parse failure reports the fixed code 9000 in place of `respCode`.
            string msg = Utils.getString("S_ALERT_LOAD_DATA_FAILED", 9000);
            scene.alert(msg);
            SoundManager.playError();
          }

          if (MainScene.instance != null) {
            MainScene.instance.updatePlayButton();
          }
        });

      } else {
        // This branch covers a failed request and a successful request with null data alike, and
        // reports the server's `respCode`.
        string msg = Utils.getString("S_ALERT_LOAD_DATA_FAILED", respCode);
        scene.alert(msg);
        SoundManager.playError();
      }
    });
  }

  private void confirmedLoadFromLocal()
  {
    if (selectedBlock != null) {
      Utils.setColor(selectedBlock, blockColor);
      selectedBlock = null;
    }

    if (MainScene.instance != null) {
      MainScene.instance.hideDataDialog();
    }

    log("########## localFilePath: " + localFilePath);
    if (localFilePath != null)
    {
      // A null result counts as failure and is reported with code -1.
      GameData data = GameData.load(localFilePath, true);
      if (data != null)
      {
        scene.hideMask();
        scene.alert("S_ALERT_LOAD_DATA_SUCCESS");
        Utils.delayProcess(0.1f, ()=>{
          SoundManager.play("say_yes");
        });
      } else {
        string msg = Utils.getString("S_ALERT_LOAD_DATA_FAILED", -1);
        scene.alert(msg);
        SoundManager.playError();
      }

    } else {
      logWarning("there is no file path!");
    }
  }

  /// <summary>
  /// Removes only the highlight; `selectedPkey` and `localFilePath` keep their values until the
  /// next selection overwrites them.
  /// </summary>
  private void cancelSelection()
  {
    if (selectedBlock != null) {
      Utils.setColor(selectedBlock, blockColor);
      selectedBlock = null;
    }
  }
}
