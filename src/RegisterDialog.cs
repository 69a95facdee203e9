/*
 * Runs a registration form with id, password and confirm-password fields. Each field is validated
 * when editing ends and all three again on submit, with a tick or cross icon beside each.
 * Submitting clears the stored credentials first, then sends a token built from the lowercased id
 * and the password. On success the id, token and email are stored, the dialog closes, and a chain
 * of delayed alerts follows, ending in the user-info view and, for a game that is not new, a save
 * to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class RegisterDialog : MyDialog
{
  [Header ("[Dialog Config]")]
  public GameObject idField;
  public GameObject pwdField;
  public GameObject cfmField;
  public InputField idInputer;
  public InputField pwdInputer;
  public InputField cfmInputer;
  public GameObject btnSubmit;
  public GameObject lblErrorMsg;

  /// <summary>
  /// Field last focused by `switchFocus`, which cycles id → password → confirm → id.
  /// </summary>
  private InputField focusedInputer;
  private string lastInputUserId;
  private bool bUserIDValid;

  public RegisterDialog() { }

  override protected void Awake() {
    base.Awake();
  }

  override protected void Update() {
    base.Update();
  }

  public void switchFocus()
  {
    // Null or any other value falls through to `idInputer`, so `show` sets this to null and then
    // lands focus on the id field.
    if (focusedInputer == idInputer) {
      focusedInputer = pwdInputer;
    } else if (focusedInputer == pwdInputer) {
      focusedInputer = cfmInputer;
    } else {
      focusedInputer = idInputer;
    }
    if (focusedInputer != null) {
      EventSystem.current.SetSelectedGameObject(focusedInputer.gameObject, null);
    }
  }

  override public bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
  {
    if (base.show(mode, bPlaySoundEffect))
    {
      // Fields, error label and icons are reset each time the dialog opens, not only the first
      // time.
      idInputer.text = string.Empty;
      pwdInputer.text = string.Empty;
      cfmInputer.text = string.Empty;
      lblErrorMsg.SetActive(false);

      hideInputerIcon(idInputer);
      hideInputerIcon(pwdInputer);
      hideInputerIcon(cfmInputer);

      focusedInputer = null;
      lastInputUserId = null;
      switchFocus();
      return true;
    }
    return false;
  }

  override protected void initText()
  {
    string title = Utils.getString("S_MAIN_MENU_REGISTER");
    Utils.changeText(lblTitle, title);

    title = Utils.getString("S_PLAYER_ID");
    Utils.changeText(idField, title);

    title = Utils.getString("S_PLAYER_PWD");
    Utils.changeText(pwdField, title);

    title = Utils.getString("S_PLAYER_CFM_PWD");
    Utils.changeText(cfmField, title);

    title = Utils.getString("S_REGISTER");
    Transform tr = btnSubmit.transform.Find("Text");
    Utils.changeText(tr, title);
  }

  public void doRegister()
  {
    // Stored credentials are cleared before validation, so even a rejected attempt leaves the
    // player signed out and the user panel refreshed.
    UserPref.setUserId(null);
    UserPref.setToken(null);
    if (MainScene.instance != null) {
      MainScene.instance.updateUserPanel();
    }
    hideErrorMessage();

    // All three checks run even after one fails, so every field gets its icon; each failing check
    // may raise its own alert.
    bool valid = true;
    if (!checkUserId()) {
      valid = false;
    }
    if (!checkPassword()) {
      valid = false;
    }
    if (!checkCfmPassword()) {
      valid = false;
    }

    if (valid) {
      // The id is lowercased before the token is built and stored, so "Player1" registers as
      // "player1"; the password is used as typed.
      string userId = idInputer.text.ToLower();
      string pwd = pwdInputer.text;
      string cfm = cfmInputer.text;

      // send register request
      scene.showLoadingAnim(2, true);
      scene.showAlertMask();
      string now = Utils.getNow();
      // Only the derived token, not the password, is passed to `registerUser`.
      string token = GameManager.generatePlayerToken(userId, pwd);
      Singleton<ConnManager>.Instance.registerUser(userId, token, now, delegate(bool result, int respCode, JsonData data) {
        scene.hideLoadingAnim();
        scene.hideAlertMask();

        if (result) {
          // `email` is read only when response data is present; otherwise null is stored.
          string email = data != null? data["email"].AsString : null;
          UserPref.setConnectedAccount(userId);
          UserPref.setUserId(userId);
          UserPref.setToken(token);
          UserPref.setEmail(email);
          if (MainScene.instance != null) {
            MainScene.instance.updateUserPanel();
          }
          // The dialog hides before the success alerts appear.
          hide(AnimationMode.Unknow);
          Utils.delayProcess(0.5f, ()=>{
            string msg = Utils.getString("S_ALERT_REGISTER_USER_SUCCESS") + "\n\n" + Utils.getString("S_DEVICE_CONNECTED");
            scene.alert(msg, ()=>{
              if (MainScene.instance != null) {
                string url = "http://players.example/goblinxshop/player/";
                msg = Utils.getString("S_NOTIFY_USER_INFO_WEB_PAGE", url);
                scene.alert(msg, ()=>{
                  MainScene.instance.doUserInfo();
                  // After the web-page notice and the user-info view, an existing game, one whose
                  // `bNewGame` is false, is saved to the server.
                  if (GameData.instance != null && !GameData.instance.bNewGame) {
                    MainScene.instance.dataDlg.doSaveToServer();
                  }
                });
              }
            });
          });

        } else if (respCode == ConnManager.RESP_CODE_RESGISTER_DENY) {
          showErrorMessage("S_ID_ALREADY_EXISTED");
          SoundManager.playError();

        } else {
          string msg = Utils.getString("S_ALERT_REGISTER_USER_FAILED", respCode);
          showErrorMessage(msg);
          SoundManager.playError();
        }
      });

    } else {
      SoundManager.playError();
    }
  }

  public void onEndEdit()
  {
    // https://forum.unity3d.com/threads/problem-with-keycode-inconsistency-with-mobile-and-desktop.236365
    GameObject go = Utils.getSelectedGUI();
    // Validation runs only when the selected object is an `InputField`.
    InputField inputer = go.GetComponent<InputField>();
    if (inputer != null) {
      onDeselectInputer(inputer);
    }
  }

  private void onDeselectInputer(InputField inputer)
  {
    if (inputer == idInputer) {
      checkUserId();
    } else if (inputer == pwdInputer) {
      checkPassword();
    } else if (inputer == cfmInputer) {
      checkCfmPassword();
    }
  }

  private bool checkUserId()
  {
    bool valid = false;
    InputField inputer = idInputer;
    string userId = inputer.text;
    // An empty id hides the icon and returns false with no alert.
    if (userId == string.Empty)
    {
      hideInputerIcon(inputer);

    } else if (Utils.checkStringLength(userId, Const.MIN_USERID_LENGTH, Const.MAX_USERID_LENGTH)) {
      // The id must pass both the length bounds from `Const` and the alphanumeric check; either
      // failure shows the same format message.
      if (Utils.isAlphaNumber(userId)) {
        changeInputerIcon(inputer, true);
        valid = true;
      } else {
        showErrorMessage("S_ID_FORMAT_INVALID");
        changeInputerIcon(inputer, false);
      }
    } else {
      showErrorMessage("S_ID_FORMAT_INVALID");
      changeInputerIcon(inputer, false);
    }
    return valid;
  }

  private void checkUserIdExistance()
  {
    InputField inputer = idInputer;
    string userId = inputer.text;
    if (userId != lastInputUserId)
    {
      lastInputUserId = userId;
      Singleton<ConnManager>.Instance.checkUserIdExist(userId, delegate(bool result, int respCode, JsonData data) {
        if (result || respCode == ConnManager.RESP_CODE_INVALID_UID)
        {
          showErrorMessage("S_ID_ALREADY_EXISTED");
          changeInputerIcon(inputer, false);
          bUserIDValid = false;

        } else {
          hideErrorMessage();
          changeInputerIcon(inputer, true);
          bUserIDValid = true;
        }
      });
    }
  }

  private bool checkPassword()
  {
    bool valid = false;
    InputField inputer = pwdInputer;
    string pwd = inputer.text;
    if (pwd == string.Empty)
    {
      hideInputerIcon(inputer);

    } else if (Utils.checkStringLength(pwd, 4, 20)) {
      hideErrorMessage();
      changeInputerIcon(inputer, true);
      valid = true;

    } else {
      showErrorMessage("S_PASSWORD_FORMAT_INVALID");
      changeInputerIcon(inputer, false);
    }
    return valid;
  }

  private bool checkCfmPassword()
  {
    bool valid = false;
    InputField inputer = cfmInputer;
    string cfm = inputer.text;
    string pwd = pwdInputer.text;
    if (cfm == string.Empty)
    {
      hideInputerIcon(inputer);

    } else if (cfm != pwd) {
      showErrorMessage("S_PASSWORD_CONFIRM_FAILED");
      changeInputerIcon(inputer, false);

    } else {
      hideErrorMessage();
      changeInputerIcon(inputer, true);
      valid = true;
    }
    return valid;
  }

  private void changeInputerIcon(InputField inputer, bool bValid)
  {
    // Each input field needs a child named "Icon", which both icon helpers look up.
    Transform tr = inputer.transform.Find("Icon");
    if (bValid) {
      Sprite sprite = Utils.getSpriteFromSheet("icon_vvv");
      Utils.changeImage(tr, sprite);
      Utils.setColor(tr.gameObject, MyColor.green);
    } else {
      Sprite sprite = Utils.getSpriteFromSheet("icon_xxx");
      Utils.changeImage(tr, sprite);
      Utils.setColor(tr.gameObject, MyColor.red);
    }
    tr.gameObject.SetActive(true);
  }

  private void hideInputerIcon(InputField inputer)
  {
    Transform tr = inputer.transform.Find("Icon");
    tr.gameObject.SetActive(false);
  }

  private void showErrorMessage(string key)
  {
    // The argument goes straight to `scene.alert`; callers pass either a string key or an already
    // formatted message.
    scene.alert(key);
  }

  private void hideErrorMessage()
  {
    // Only hides `lblErrorMsg`; it does not close an alert already raised by `showErrorMessage`.
    lblErrorMsg.SetActive(false);
  }
}
