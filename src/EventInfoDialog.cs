/*
 * Shows the single active game event held by GameData and lets the player fulfil or drop it. show
 * fills in the event's description, target icon, a quality badge for item orders, the gem and gold
 * reward and the remaining time. doGive checks that the player holds enough matching shop items or
 * materials and takes them away. If that works, it pays out the reward, clears the event, plays
 * the flying gold and gem animations and hides both this dialog and the scene's event button.
 * doAbandon clears the event only after the player confirms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EventInfoDialog : MyDialog
{
    public GameObject btnGive;
    public GameObject btnAbandon;
    public GameObject lblDesc;
    public GameObject orderIcon;
    public GameObject qualityIcon;
    public GameObject rewardPanel;
    public GameObject rewardField;
    public GameObject rewardGem;
    public GameObject rewardGold;
    public GameObject lblRemainTime;

    protected override void Start ()
    {
        base.Start();
    }

    /// <summary>
    /// Each button's caption is set on a child named "Text", so both buttons need that child.
    /// </summary>
    protected override void initText ()
    {
        string title = Utils.getString("S_EVENT_INFO_DLG_TITLE");
        Utils.changeText(lblTitle, title);

        title = Utils.getString("S_OFFER");
        GameObject txtObj = btnGive.transform.Find("Text").gameObject;
        Utils.changeText(txtObj, title);

        title = Utils.getString("S_ABANDON");
        txtObj = btnAbandon.transform.Find("Text").gameObject;
        Utils.changeText(txtObj, title);
    }

    public bool show()
    {
        // The dialog is only filled when the base show succeeds. With no event, the dialog still
        // opens with whatever it showed before and returns true.
        bool bShow = base.show(AnimationMode.Slide);
        if (bShow){
            GameEvent ev = GameData.instance.getEvent();
            if (ev != null){
                string desc = ev.getDescription();
                Utils.changeText(lblDesc, desc);

                Sprite s = ev.getTargetSprite();
                if (s != null){
                    Utils.changeImage(orderIcon, s);
                }

                if (ev.type == GameEvent.Type.OrderItems){
                    // The badge is switched on before the switch runs, so the Normal case has to
                    // hide it again. Magic, Rare and Epic each get the quality's colours and a
                    // one-letter label.
                    qualityIcon.SetActive(true);
                    GameObject textField = qualityIcon.transform.Find("Text").gameObject;
                    Color backgroundColor = Item.getColorByQuality(ev.targetQuality);
                    Color textColor = Item.getIconColorByQuality(ev.targetQuality);
                    switch (ev.targetQuality){
                    case Item.Quality.Normal:
                        qualityIcon.gameObject.SetActive(false);
                        break;
                    case Item.Quality.Magic:
                        Utils.setColor(qualityIcon.gameObject, backgroundColor);
                        Utils.setColor(textField, textColor);
                        Utils.changeText(textField, "M");
                        break;
                    case Item.Quality.Rare:
                        Utils.setColor(qualityIcon.gameObject, backgroundColor);
                        Utils.setColor(textField, textColor);
                        Utils.changeText(textField, "R");
                        break;
                    case Item.Quality.Epic:
                        Utils.setColor(qualityIcon.gameObject, backgroundColor);
                        Utils.setColor(textField, textColor);
                        Utils.changeText(textField, "E");
                        break;
                    }
                }else{
                    // Material orders have no quality, so the badge is hidden.
                    qualityIcon.SetActive(false);
                }

                Utils.changeText(rewardField, Utils.getString("S_REWARD_2") + ":");
                Utils.changeText(rewardGem, ev.gems.ToString());
                Utils.changeText(rewardGold, ev.money.ToString());

                // The absolute value keeps the shown time non-negative whichever sign
                // getElapsedSeconds returns. For example, -3600 and 3600 both give 3600 seconds.
                int remainTime = Mathf.Abs(Utils.getElapsedSeconds(ev.endTime));
                log("remainTime: " + remainTime);
                string remainTimeString = Utils.getTimeString(remainTime);
                Utils.changeText(lblRemainTime, remainTimeString);
                
            }
            return true;
        }
        return false;
    }

    public void doGive ()
    {
        // Without a GameScene nothing happens, and no alert is shown.
        GameScene gs = GameScene.instance;
        if (gs == null){
            return;
        }
        bool bOk = false;
        GameEvent ev = GameData.instance.getEvent();
        if (ev != null){
            int number = ev.targetNumber;
            if (ev.type == GameEvent.Type.OrderItems){
                List<Item> items = new List<Item>();
                // An item counts only if it matches the event on kind, type, level and quality
                // together.
                List<Item> shopItems = GameData.instance.getAllShopItems(true);
                foreach (Item item in shopItems){
                    int type = Item.getType(item);
                    if (item.kind == ev.targetItemKind && type == ev.targetItemType &&
                        item.level == ev.targetItemLv && item.quality == ev.targetQuality){
                        items.Add(item);
                    }
                }
                // The order is filled only when at least targetNumber matching items exist.
                // Otherwise bOk stays false.
                if (items.Count >= number){
                    // The surplus is trimmed by removing the highest-priced item one at a time, so
                    // the cheapest items are handed over. Example: 5 matches with prices 10, 40,
                    // 25, 40 and 5, and 3 needed. The strict > drops the first 40, then the second
                    // one, which leaves 10, 25 and 5.
                    int removeNumber = items.Count - number;
                    for (int i = 0; i < removeNumber; ++i){
                        Item selectedItem = null;
                        int maxPrice = 0;
                        foreach (Item item in items){
                            int price = item.evalPrice(false);
                            if (price > maxPrice){
                                selectedItem = item;
                                maxPrice = price;
                            }
                        }
                        if (selectedItem != null){
                            items.Remove(selectedItem);
                        }
                    }
                    foreach (Item item in items){
                        if (item.rack != null){
                            // The sprite is looked up while item.rack is still set, because the
                            // lookup uses the rack data that is cleared just below.
                            RackSprite rs = gs.findRackSpriteByData(item.rack);
                            item.rack.removeItem(item);
                            item.rack = null;
                            // update the rack on the scene if it exists.
                            if (rs != null){
                                rs.updateDisplay();
                            }
                        }else{ // remove it from the stash
                            GameData.instance.removeStashItem(item);
                        }
                    }
                    bOk = true;
                }
            }else if (ev.type == GameEvent.Type.OrderMaterials){
                ItemMaterial.Type mType = ev.targetMaterialType;
                int mNumber = GameData.instance.getMaterialNumber(mType);
                // A material order only needs the stored count of that one material type to cover
                // targetNumber.
                if (mNumber >= number){
                    GameData.instance.decreaseMaterial(mType, number);
                    bOk = true;
                }
            }
        }
        if (bOk){
            // bOk can only be true inside the ev != null branch, so ev is non-null here.
            GameData.instance.playerData.increaseMoney(ev.money);
            GameData.instance.increaseGem(ev.gems);
            GameData.instance.clearEvent();

            // One gold coin is animated per 100 money, with at least one. For example, 250 gives 2
            // and 50 gives 1.
            int goldAnimationNum = ev.money / 100;
            if (goldAnimationNum < 1){
                goldAnimationNum = 1;
            }
            scene.playFlyingGoldAnimation(goldAnimationNum);
            scene.playFlyingGemAnimation(1);

            hide();
            gs.hideEventButton();
            SoundManager.play("buy");

            // The player info is shown one second later, once the flying animations have started.
            Utils.delayProcess(1.0f, delegate 
            {
                scene.showPlayerInfo(true);
            });
        }else{
            // This alert also covers the case where there is no current event.
            scene.alert("S_ALERT_EVENT_FINISH_FAILED");
            SoundManager.playError();
        }
    }

    public void doAbandon ()
    {
        // Nothing changes unless the player confirms. GameScene is null-checked because the
        // callback may run when no game scene exists.
        scene.confirm("S_CONFIRM_GIVEUP_EVENT", delegate {
            GameData.instance.clearEvent();
            hide();
            if (GameScene.instance != null){
                GameScene.instance.hideEventButton();
            }
        });
    }
}
