/*
 * Shows a sliding settings dialog with six on/off toggles for adventure display options, each
 * backed by a UserPref getter and setter pair. show labels every button from string keys, paints
 * each check icon from the stored prefs and may show a growl tip. Each doSwitch method flips one
 * stored pref and then repaints all six icons through updateDisplay, so the icons follow UserPref
 * rather than any state kept in the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AdventureSettingsDialog : MyDialog
{

    /// <summary>
    /// Each button is looked up for children named "Text" and "Checked Icon"; a missing child is
    /// skipped without error.
    /// </summary>
    public MyButton btnShowDamage;
    public MyButton btnShowRestoreHp;
    public MyButton btnShowRestoreMp;
    public MyButton btnShowOtherFlyingText;
    public MyButton btnShowHurtEffect;
    public MyButton btnShowMiniMap;

    // Constructor
    public AdventureSettingsDialog()
    {

    }

    protected override void Awake()
    {
        base.Awake();
    }

    public bool show()
    {
        // Relabelling, repainting and the tip happen only when the base dialog agrees to open;
        // otherwise show returns false and changes nothing.
        if (base.show(AnimationMode.Slide))
        {
            string title = Utils.getString("S_MAIN_MENU_ADVENTURE_SETTING");
            Utils.changeText(lblTitle, title);

            updateDisplayText(btnShowDamage, "S_ADVENTURE_SETTING_SHOW_DAMAGE_TEXT");
            updateDisplayText(btnShowRestoreHp, "S_ADVENTURE_SETTING_SHOW_RESTORE_HP_TEXT");
            updateDisplayText(btnShowRestoreMp, "S_ADVENTURE_SETTING_SHOW_RESTORE_MP_TEXT");
            updateDisplayText(btnShowOtherFlyingText, "S_ADVENTURE_SETTING_SHOW_OTHER_FLYING_TEXT");
            updateDisplayText(btnShowHurtEffect, "S_ADVENTURE_SETTING_SHOW_HURT_EFFECT");
            updateDisplayText(btnShowMiniMap, "S_ADVENTURE_SETTING_SHOW_MINI_MAP");

            // Puts the scroll content back at local (0,0) on every opening.
            displayPanel.transform.localPosition = new Vector2(0,0);
            this.updateDisplay();

            // The growl appears only while the stored tip count for this key is below 3, and the
            // count is raised through increaseTipCount before the growl is shown.
            string wordKey = "S_GROWL_ADVENTURE_SETTINGS";
            int tipCount = GameData.instance.getTipCount(wordKey);
            if(tipCount < 3){
                GameData.instance.increaseTipCount(wordKey, 99);
                string wordStr = Utils.getString(wordKey);
                scene.growl(wordStr);
            }
            return true;
        }
        return false;
    }

    private void updateDisplayText(MyButton btn, string key)
    {
        Transform trf = btn.transform.Find("Text");
        if (trf != null)
        {
            string str = Utils.getString(key);
            Utils.changeText(trf, str);
        }
    }

    /// <summary>
    /// Checked shows sprite icon_vvv tinted green and unchecked shows icon_xxx tinted red; without
    /// a "Checked Icon" child the button is left unchanged.
    /// </summary>
    private void updateCheckedDisplayIcon(MyButton btn, bool bChecked)
    {
        Transform trf = btn.transform.Find("Checked Icon");
        if(trf != null)
        {
            string iconSpriteName = bChecked ? "icon_vvv" : "icon_xxx";
            Sprite iconSprite = Utils.getSpriteFromSheet(iconSpriteName);
            Utils.changeImage(trf, iconSprite);

            Color iconColor = bChecked ? MyColor.green : MyColor.red;
            Utils.setColor(trf.gameObject, iconColor);
        }
    }

    /// <summary>
    /// Reads all six prefs on every call, making it the one place that brings the icons in line
    /// with the stored values.
    /// </summary>
    private void updateDisplay()
    {
        bool bChecked = UserPref.getShowDamageText();
        this.updateCheckedDisplayIcon(this.btnShowDamage, bChecked);

        bChecked = UserPref.getShowRestoreHpText();
        this.updateCheckedDisplayIcon(this.btnShowRestoreHp, bChecked);

        bChecked = UserPref.getShowRestoreMpText();
        this.updateCheckedDisplayIcon(this.btnShowRestoreMp, bChecked);

        bChecked = UserPref.getShowOtherFlyingText();
        this.updateCheckedDisplayIcon(this.btnShowOtherFlyingText, bChecked);

        bChecked = UserPref.getShowHurtEffect();
        this.updateCheckedDisplayIcon(this.btnShowHurtEffect, bChecked);

        bChecked = UserPref.getShowMiniMap();
        this.updateCheckedDisplayIcon(this.btnShowMiniMap, bChecked);
    }

    /// <summary>
    /// Reads the stored value, inverts it, writes it back and repaints; for example, true becomes
    /// false and the damage icon changes to icon_xxx in red.
    /// </summary>
    public void doSwitchShowDamage()
    {
        bool bChecked = UserPref.getShowDamageText();
        bChecked = !bChecked;

        UserPref.setShowDamageText(bChecked);
        updateDisplay();
    }

    /// <summary>
    /// Same read, invert, write and repaint sequence as doSwitchShowDamage, applied to the
    /// restore-HP pref.
    /// </summary>
    public void doSwitchShowRestoreHp()
    {
        bool bChecked = UserPref.getShowRestoreHpText();
        bChecked = !bChecked;

        UserPref.setShowRestoreHpText(bChecked);
        updateDisplay();
    }

    public void doSwitchShowRestoreMp()
    {
        bool bChecked = UserPref.getShowRestoreMpText();
        bChecked = !bChecked;

        UserPref.setShowRestoreMpText(bChecked);
        updateDisplay();
    }

    public void doSwitchShowOtherFlyingText()
    {
        bool bChecked = UserPref.getShowOtherFlyingText();
        bChecked = !bChecked;

        UserPref.setShowOtherFlyingText(bChecked);
        updateDisplay();
    }

    public void doSwitchShowHurtEffect()
    {
        bool bChecked = UserPref.getShowHurtEffect();
        bChecked = !bChecked;

        UserPref.setShowHurtEffect(bChecked);
        updateDisplay();
    }

    /// <summary>
    /// Same toggle sequence for the mini-map pref, again followed by a full repaint of all six
    /// icons.
    /// </summary>
    public void doSwitchShowMiniMap()
    {
        bool bChecked = UserPref.getShowMiniMap();
        bChecked = !bChecked;

        UserPref.setShowMiniMap(bChecked);
        updateDisplay();
    }
}
