/*
 * Lists every language as a row cloned from a template block and changes the game language after
 * the player confirms. Each row's button text holds the language index. doSetLanguage() parses it
 * back, highlights the row and asks for confirmation. On confirm the row color is restored and the
 * dialog hides. If the language differs, a loading fade runs first, then the preference is saved
 * and the main scene's text is refreshed or the loading scene moves on. Cancel only restores the
 * row color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;

public class LanguageDialog : MyDialog {

    /// <summary>
    /// Language picked in doSetLanguage(). confirmedSelection() applies it later.
    /// </summary>
    private Const.Language selectedLang;

    private GameObject selectedBlock;
    /// <summary>
    /// Row color saved before highlighting, so confirm or cancel can put it back.
    /// </summary>
    private Color blockColor;
    private Color selectedBlockColor = MyColor.teal;

    protected override void Awake () {
	    base.Awake ();
        templateBlock.SetActive(false);
	}

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        if (base.show(mode, bPlaySoundEffect)) {
            initSelections();

            return true;
        }
        return false;
    }

    protected override void initText() {
        string str = Utils.getString("S_MAIN_MENU_SET_LANGUAGE");
        
        Utils.changeText(lblTitle, str);
	}

    // language list
    List<Const.Language> getLanguageList() {
        List<Const.Language> list = new List<Const.Language>();
        // Total counts the real languages, so every value from 0 below it is a selectable
        // language.
        int n = (int)Const.Language.Total;
        for (int i = 0; i < n; ++i) {
            Const.Language lang = (Const.Language)i;
            list.Add(lang);
        }
        return list;
    }

    /// <summary>
    /// Gives each language's name in its own script, not translated. Languages without a case
    /// return null.
    /// </summary>
    string getLanguageName(Const.Language lang) {
        string str = null;

        switch (lang) {
            case Const.Language.English:
                str = "English";
                break;
            case Const.Language.TraditionalChinese:
                str = "繁體中文";
                break;
            case Const.Language.SimpleChinese:
                str = "简体中文";
                break;
        }

        return str;
    }

    public void initSelections() {
        float totalHeight = 0f;
        float padding = 10f;

        int createCount = 0;

        // Rows are stacked downward with 10 units between them. With an 80-high template, the
        // third row sits at y = -180 and the panel height becomes 180 + 80 = 260.
        Vector2 templateSize = templateBlock.GetSize();
        Utils.removeAllChildren(displayPanel);

        List<Const.Language> list = getLanguageList();
        foreach(Const.Language type in list) {
            float x = 0f;
            float y = (createCount * -(templateSize.y + padding));


            GameObject blockObj = (GameObject) Instantiate(templateBlock);
            blockObj.name = "Language "+createCount;
            blockObj.transform.SetParent(displayPanel.transform);
            blockObj.transform.localScale = new Vector2(1f, 1f);
            blockObj.transform.localPosition = new Vector2(x, y);
            RectTransform rt = blockObj.GetComponent<RectTransform>();
            // Zero horizontal offsets stretch each row to the full panel width.
            rt.offsetMin = new Vector2(0f, rt.offsetMin.y);
            rt.offsetMax = new Vector2(0f, rt.offsetMax.y);

            blockObj.SetActive(true);


            Transform buttonTf = blockObj.transform.Find("Button");
            // The row index stored as button text is what doSetLanguage() parses to find the
            // language.
            Utils.changeText(buttonTf, createCount.ToString());

            Transform titleTransform = blockObj.transform.Find("Title");
            string selName = getLanguageName(type);
            Utils.changeText(titleTransform, selName);

            totalHeight = -y + templateSize.y;
            createCount++;
        }

        RectTransform displayRt = displayPanel.GetComponent<RectTransform>();
        displayRt.sizeDelta = new Vector2(displayRt.sizeDelta.x, totalHeight);
        displayPanel.transform.localPosition = new Vector2(0f, 0f);
    }

    // on click a button in selection
    public void doSetLanguage() {
        GameObject curSelObj = EventSystem.current.currentSelectedGameObject;
        if (curSelObj != null) {
            // The clicked button's parent is the row, which is highlighted and remembered for the
            // confirm and cancel callbacks.
            GameObject parentObj = curSelObj.transform.parent.gameObject;
            if (parentObj) {
                selectedBlock = parentObj;
                Image blockImage = parentObj.GetComponent<Image>();
                blockColor = blockImage.color;
                blockImage.color = selectedBlockColor;
            }

            Text text = curSelObj.GetComponent<Text>();
            if (text != null) {
                int index = 0;
                if (int.TryParse(text.text, out index)) {
                    List<Const.Language> selectionList = getLanguageList();
                    // The index is checked against the language count before it is cast to a
                    // language.
                    if (index < selectionList.Count) {
                        selectedLang = (Const.Language)index;

                        GameObject titleObj = selectedBlock.transform.Find("Title").gameObject;
                        Text titleText = titleObj.GetComponent<Text>();
                        // The confirmation names the language using the row's displayed title.
                        string str = Utils.getString("S_CONFIRM_CHANGE_LANGUAGE", new string[] { titleText.text });
                        scene.confirm(str, confirmedSelection, cancelSelection);
                    }
                    else {
                        Utils.logWarning("index value is wrong! "+index);
                    }
                }
                else {
                    Utils.logWarning("cannot parse text to number");
                }
            }
            else {
                Utils.logWarning("there is no text component");
            }
        }
        else {
            Utils.logWarning("there is no selected game object");
            return;
        }
    }

    private void confirmedSelection() {
        // restore color
        if (selectedBlock != null) {
            Image blockImage = selectedBlock.GetComponent<Image>();
            blockImage.color = blockColor;
            selectedBlock = null;
        }


        // hide this dialog
        this.hide(AnimationMode.Unknow);


        // do change language
        Const.Language curLang = UserPref.getLanguage();
        // Choosing the current language just closes the dialog.
        if (selectedLang != curLang) {
            float fadeDuration = 0.7f;
            scene.showLoadingAnim(fadeDuration, false);

            // The language is only saved once the fade has finished, so the texts change while the
            // screen is covered.
            Utils.delayProcess(fadeDuration, 
                () => { scene.hideLoadingAnim();

                    // set language
                    UserPref.setLanguage(selectedLang);

                    // reset lang dependent texts
                    if (MainScene.instance != null) {
                        MainScene.instance.resetText();
                    }
                    else if (LoadingScene.instance != null) {
                        LoadingScene.instance.goNextScene();
                    }
                } 
            );
        }
        else {
            Utils.log("it's the same language, no need to change.");
        }
    }

    private void cancelSelection() {
        // restore color
        if (selectedBlock != null) {
            Image blockImage = selectedBlock.GetComponent<Image>();
            blockImage.color = blockColor;
            selectedBlock = null;
        }
    }
}
