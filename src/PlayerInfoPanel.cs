/*
 * Keeps three HUD labels (level, money, gems) in step with GameData and handles taps that open an
 * experience popup or send the player toward the market. Each show method reads the current value
 * and compares it with a cached copy. It rewrites the label, and optionally animates it, only when
 * the value has changed, so calling show repeatedly is cheap. The money and gem figures add
 * amounts picked up during play to the stored totals. The experience dialog is opened by one
 * coroutine that then starts an auto-hide coroutine; its handle is kept so that a second tap can
 * cancel it.
 */
using UnityEngine;
using System.Collections;

public class PlayerInfoPanel : MonoBehaviour {
    public GameObject lblLevel;
    public GameObject lblMoney;
    public GameObject lblGem;
    public MyDialog expDialog;

    /// <summary>
    /// Handle of the pending three-second auto-hide, kept so doShowExp can stop it when the player
    /// closes the dialog early.
    /// </summary>
    IEnumerator autoHideDlgCoroutine;
    /// <summary>
    /// Sentinel caches: the first show call sees a difference and writes the label, unless the
    /// value read is itself -7777.
    /// </summary>
    int level = -7777;
    int money = -7777;
    int gem   = -7777;

    void Start() {
        // Fills the labels on scene start without the text animation.
        show(false);
    }

    public void show(bool bAnimate = true) {
        showPlayerLevel(bAnimate);
        showPlayerMoney(bAnimate);
        showPlayerGem(bAnimate);
    }

    public void showPlayerLevel(bool bAnimate = true) {
        if (GameData.instance == null) {
            Utils.logWarning("game data is null!");
            return;
        }
        
        int v = GameData.instance.playerData.level;
        if (v != level) {
            level = v;
            Utils.changeText(lblLevel, level + "");
            if (bAnimate) {
                Utils.animateText(lblLevel);
            }
        }
    }

    public void showPlayerMoney(bool bAnimate = true) {
        if (GameData.instance == null) {
            Utils.logWarning("game data is null!");
            return;
        }
        
        // The shown money is stored money plus money picked up so far, e.g. 100 stored and 15
        // picked shows 115.
        int v = GameData.instance.playerData.money + GameData.instance.getPickedMoney();
        if (v != money) {
            money = v;
            Utils.changeText(lblMoney, money + "");
            if (bAnimate) {
                Utils.animateText(lblMoney);
            }
        }
    }

    public void showPlayerGem(bool bAnimate = true) {
        if (GameData.instance == null) {
            Utils.logWarning("game data is null!");
            return;
        }
        
        // Gems are computed the same way: stored gems plus picked gems.
        int v = GameData.instance.getGem() + GameData.instance.getPickedGems();
        if (v != gem) {
            gem = v;
            Utils.changeText(lblGem, gem + "");
            if (bAnimate) {
                Utils.animateText(lblGem);
            }
        }
    }

    public void doShowExp() {
        // Acts as a toggle: a tap while the dialog is visible cancels the pending auto-hide and
        // hides it after 0.02 s; otherwise it opens the dialog.
        if (expDialog.isVisible()) {
            if (autoHideDlgCoroutine != null) {
                StopCoroutine(autoHideDlgCoroutine);
            }
            StartCoroutine(hideExpDialog(0.02f));
        } else {
            StartCoroutine(showExpDialog());
        }
    }

    public IEnumerator showExpDialog() {
        GameObject expVal = expDialog.transform.Find("EXP Value").gameObject;
        GameObject expBar = expDialog.transform.Find("EXP Bar").gameObject;
        GameObject valBar = expBar.transform.Find("Value Bar").gameObject;

        int exp = GameData.instance.playerData.exp;        
        Utils.changeText(expVal, exp + "");

        // The bar shows progress between the current level's required exp and the next level's,
        // e.g. 100 and 200 with exp 150 gives 0.5.
        int currLvExp = Monster.calculateReqExp(GameData.instance.playerData.level);
        int nextLvExp = Monster.calculateReqExp(GameData.instance.playerData.level + 1);
        float percent = (float)(exp - currLvExp)/(float)(nextLvExp - currLvExp);
        // Only the upper bound is clamped, so the bar never grows wider than the full bar.
        if (percent > 1) {
            percent = 1;
        }

        // The value bar's width is the full bar's width scaled by the progress fraction; its
        // height is kept.
        Vector2 size = expBar.GetSize();
        size.x = size.x * percent;
        valBar.SetSize(size);
        expDialog.show(MyDialog.AnimationMode.Slide, true);

        // After a short wait, the auto-hide is scheduled and its handle is stored for doShowExp.
        yield return new WaitForSeconds(0.03f);
        autoHideDlgCoroutine = hideExpDialog(3);
        StartCoroutine(autoHideDlgCoroutine);
    }

    public IEnumerator hideExpDialog(float delay = 0) {
        yield return new WaitForSeconds(delay);
        expDialog.hide(MyDialog.AnimationMode.Unknow, true);
    }

    /// <summary>
    /// Checks the scenes in order: GameScene, then MapScene, then MarketScene. In the market it
    /// opens the exchange dialog directly. In the other two it asks for confirmation, only once the
    /// basic tutorial is finished. On OK it sets a TempData flag so that the market scene can open
    /// the dialog after the scene change.
    /// </summary>
    public void doExchangeGold() {
        MyScene curScene = null;
        if (GameScene.instance != null) {
            curScene = GameScene.instance;
        } else if (MapScene.instance != null) {
            curScene = MapScene.instance;
        } else if (MarketScene.instance != null) {
            MarketScene.instance.showExGoldDialog();
        }

        if (curScene != null && Tutorial.isFinishedBasic()) {
            curScene.confirm("S_CONFIRM_EXCHANGE_GOLD_COINS", delegate {
                TempData.instance.bShowExchangeGoldDialog = true;
                Singleton<GameManager>.Instance.changeScene("MarketScene");
            }, null);
        }
    }

    /// <summary>
    /// Mirrors doExchangeGold, but for the gem purchase dialog and its TempData flag.
    /// </summary>
    public void doPurchaseGem() {
        MyScene curScene = null;
        if (GameScene.instance != null) {
            curScene = GameScene.instance;
        } else if (MapScene.instance != null) {
            curScene = MapScene.instance;
        } else if (MarketScene.instance != null) {
            MarketScene.instance.showIAPDialog();
        }

        if (curScene != null && Tutorial.isFinishedBasic()) {
            curScene.confirm("S_CONFIRM_PURCHASE_GEMS", delegate {
                TempData.instance.bShowIAPDialog = true;
                Singleton<GameManager>.Instance.changeScene("MarketScene");
            }, null);
        }
    }
}
