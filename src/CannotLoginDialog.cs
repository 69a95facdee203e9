/*
 * Fills in the localized title and button labels for a dialog shown when login fails, then handles
 * its two buttons. One button hands off to the main scene's contact flow, and the other opens a
 * web page in the system browser with a language query parameter.
 */
using UnityEngine;
using UnityEngine.UI;

public class CannotLoginDialog : MyDialog
{
    public GameObject btnConnectedError;
    public GameObject btnForget;

    #region For override initialization.
    protected override void initText()
    {
        string str = Utils.getString("S_CANNOT_LOGIN_DLG_TITLE");
        Utils.changeText(lblTitle, str);

        str = Utils.getString("S_CONNECTED_WITH_OTHER_DEVICE_ERROR");
        // The label is the button's child object named "Text".
        Transform t = btnConnectedError.transform.Find("Text");
        Utils.changeText(t, str);

        str = Utils.getString("S_FORGET_ACCOUNT_OR_PASSWORD");
        t = btnForget.transform.Find("Text");
        Utils.changeText(t, str);
    }
    #endregion

    #region For button event
    public void doConnectedError()
    {
        // If no main scene exists, the button does nothing.
        if(MainScene.instance != null)
        {
            MainScene.instance.doContact(1);
        }
    }

    public void doForget()
    {
        SoundManager.play("beep");

        Const.Language curlang = UserPref.getLanguage();
        // Any language other than the two Chinese variants leaves this empty, so the URL ends in
        // "?lang=".
        string lang = string.Empty;
        if(curlang == Const.Language.TraditionalChinese) lang = "zh-TW";
        else if(curlang == Const.Language.SimpleChinese) lang = "zh-CN";

        // Escaping leaves "zh-TW" and "zh-CN" unchanged.
        lang = WWW.EscapeURL(lang);

        string api = "http://game.example/goblinxshop";
        string url = api + "/player/forget_login" + "?lang=" + lang;

        Utils.openURL(url);
    }
    #endregion
}
