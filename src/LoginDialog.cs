/*
 * Runs a login dialog. Showing it clears both fields, focuses the id field, and shows either the
 * register button or a connected-account label, depending on whether the device has a stored
 * connected account. doLogin clears the stored id and token, checks both fields locally, then
 * sends the lowercased id, a token built from id and password, and the device id through
 * ConnManager. On success the account is saved to UserPref, after a confirmation prompt if the
 * device isn't linked yet; the dialog then hides and a success alert follows. The other buttons
 * hand off to dialogs on MainScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class LoginDialog : MyDialog {
    public GameObject idField;
    public GameObject pwdField;

    public InputField idInputer;
    public InputField pwdInputer;

    public GameObject btnSubmit;
    public GameObject btnRegister;
    public GameObject btnCantLogin;
    public GameObject lblConnected;
    public GameObject lblErrorMsg;

    /// <summary>
    /// Remembers which field switchFocus last selected; null means neither, so the next switch goes
    /// to the id field.
    /// </summary>
    private InputField focusedInputer;

    protected override void Awake() {
        base.Awake();
    }

    protected override void Update() {
        base.Update();
    }

    /// <summary>
    /// Moves focus to the password field only when the id field has it; from the password field or
    /// null it goes to the id field. Example: show sets null, so the first call selects idInputer
    /// and a second call selects pwdInputer.
    /// </summary>
    public void switchFocus() {
        if (focusedInputer == idInputer) {
            focusedInputer = pwdInputer;
        } else {
            focusedInputer = idInputer;
        }

        if (focusedInputer != null) {
            EventSystem.current.SetSelectedGameObject(focusedInputer.gameObject,
                null);
        }
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, 
        bool bPlaySoundEffect = true) {
        if (base.show(mode, bPlaySoundEffect)) {
            this.idInputer.text = string.Empty;
            this.pwdInputer.text = string.Empty;
            this.lblErrorMsg.SetActive(false);
            // Resetting to null before switchFocus makes the id field take focus however the
            // dialog was left when last closed.
            this.focusedInputer = null;
            this.switchFocus();

            // An empty connected account means the device isn't linked, so registering is offered;
            // otherwise the register button is hidden and the label explains that the device
            // already has an account.
            string connectedAccount = UserPref.getConnectedAccount();
            if (string.IsNullOrEmpty(connectedAccount)) {
                btnRegister.SetActive(true);
                lblConnected.SetActive(false);
            } else {
                // registered
                string msg = Utils.getString("S_DEVICE_HAS_REGISTER_ACCOUNT");
                Utils.changeText(lblConnected, msg);

                btnRegister.SetActive(false);
                lblConnected.SetActive(true);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Button captions sit on a child object named "Text" under each button, so the child is looked
    /// up before its text is changed.
    /// </summary>
    protected override void initText() {
        string text = Utils.getString("S_LOGIN_DLG_TITLE");
        Utils.changeText(this.lblTitle, text);

        text = Utils.getString("S_PLAYER_ID");
        Utils.changeText(idField, text);

        text = Utils.getString("S_PLAYER_PWD");
        Utils.changeText(pwdField, text);

        text = Utils.getString("S_LOGIN");
        Transform child = this.btnSubmit.transform.Find("Text");
        Utils.changeText(child, text);

        text = Utils.getString("S_REGISTER_NEW_USER");
        child = this.btnRegister.transform.Find("Text");
        Utils.changeText(child, text);

        text = Utils.getString("S_CANONOT_LOGIN");
        child = this.btnCantLogin.transform.Find("Text");
        Utils.changeText(child, text);
    }

    public void doLogin() {
        // Clearing the stored id and token first means any attempt that doesn't succeed leaves the
        // player logged out; updateUserPanel refreshes the panel to match.
        UserPref.setUserId(null);
        UserPref.setToken(null);
        if (MainScene.instance != null) {
            MainScene.instance.updateUserPanel();
        }
        
        this.hideErrorMessage();
        // The id is checked before the password, so only the first failing field's message
        // appears, and each failure plays the error sound.
        if (this.checkUserId()) {
            if (this.checkPassword()) {
                // The id is lowercased before the token is generated and sent, so "Bob1" and
                // "bob1" give the same token.
                string userId = this.idInputer.text.ToLower();
                string password = this.pwdInputer.text;

                // send login request    
                scene.showLoadingAnim(2f, true);
                scene.showAlertMask();

                string now = Utils.getNow();
                string token = GameManager.generatePlayerToken(userId, password);
                string deviceId = UserPref.getDeviceId();

                ConnManager.Instance.loginUser(userId, token, deviceId,
                    (result, respCode, data) => {
                        // The loading animation and mask are removed on every response before
                        // branching, whether the login succeeded or not.
                        scene.hideLoadingAnim();
                        scene.hideAlertMask();
                        log(">>>>>> result = " + result);
                        if (result) {
                            log("############### data: " + (data != null ? data.ToJson() : null));
                            // The email comes from the "email" key of the response data and is
                            // null when no data came back.
                            string email = data != null ? data["email"].AsString : null;
                            log("############## email: " + email);
                            string connectedAccount = UserPref.getConnectedAccount();
                            // For a device's first link, only the confirm callback saves the
                            // account; no other handlers are passed to confirm here.
                            if (string.IsNullOrEmpty(connectedAccount)) {
                                // show confirm dialog
                                scene.confirm("S_CONFIRM_CONNECT_WITH_ACCOUNT",
                                    delegate {
                                        confirmedConnected(userId, token, email);
                                    }, null, null, null, null);
                            } else {
                                confirmedConnected(userId, token, email);
                            }
                        } else {
                            string msg = null;
                            // An invalid device id gets its own message; any other code is passed
                            // into the generic failure message.
                            if (respCode == ConnManager.RESP_CODE_INVALID_DEVICE_ID) {
                                msg = Utils.getString("S_ALERT_LOGIN_FAILED_302");
                            } else {
                                msg = Utils.getString("S_ALERT_LOGIN_FAILED", respCode);
                            }
                            scene.alert(msg);

                            SoundManager.playError();
                        }
                    });
            } else {
                SoundManager.playError();
            }
        } else {
            SoundManager.playError();
        }
    }

    public void doRegister() {
        // go to register dialog
        this.hide(AnimationMode.Unknow, true);
        if (MainScene.instance != null) {
            MainScene.instance.showRegisterDialog();
        }
    }

    /// <summary>
    /// Stores the connected account, user id, token and email, refreshes the panel and hides the
    /// dialog; the success alert is shown 0.5 seconds after the hide call.
    /// </summary>
    private void confirmedConnected(string userId, string token, string email) {
        UserPref.setConnectedAccount(userId);
        UserPref.setUserId(userId);
        UserPref.setToken(token);
        UserPref.setEmail(email);
        if (MainScene.instance != null) {
            MainScene.instance.updateUserPanel();
        }

        this.hide(AnimationMode.Unknow, true);

        Utils.delayProcess(0.5f,
            delegate {
                string msg = Utils.getString("S_ALERT_LOGIN_SUCCESS") + "\n\n" 
                    + Utils.getString("S_DEVICE_CONNECTED");
                scene.alert(msg);
            });
    }

    private bool checkUserId() {
        bool result = false;

        InputField inputer = idInputer;
        string fieldValue = inputer.text;
        // The id must fit the Const length bounds and be alphanumeric; both failures show the same
        // message key.
        if (Utils.checkStringLength(fieldValue, Const.MIN_USERID_LENGTH, Const.MAX_USERID_LENGTH)) {
            if (Utils.isAlphaNumber(fieldValue)) {
                result = true;
            } else {
                this.showErrorMessage("S_ID_FORMAT_INVALID");
            }
        } else {
            this.showErrorMessage("S_ID_FORMAT_INVALID");
        }

        return result;
    }

    private bool checkPassword() {
        bool result = false;
        InputField inputer = pwdInputer;
        string fieldValue = inputer.text;
        // The password's length bounds of 4 and 20 are written here directly, unlike the id's
        // bounds from Const.
        if (Utils.checkStringLength(fieldValue, 4, 20)) {
            this.hideErrorMessage();
            result = true;
        } else {
            this.showErrorMessage("S_PASSWORD_FORMAT_INVALID");
        }

        return result;
    }

    /// <summary>
    /// The key is handed straight to scene.alert, so errors appear as an alert rather than on
    /// lblErrorMsg.
    /// </summary>
    private void showErrorMessage(string key) {
        this.scene.alert(key);
    }

    private void hideErrorMessage() {
        this.lblErrorMsg.SetActive(false);
    }

    /// <summary>
    /// Does nothing when MainScene has no instance.
    /// </summary>
    public void doCannotLogin() {
        if (MainScene.instance != null) {
            MainScene.instance.showCannotLoginDialog();
        }
    }
}
