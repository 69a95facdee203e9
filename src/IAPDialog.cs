/*
 * Shows the in-app purchase products as a two-column grid of blocks cloned from a hidden template,
 * and buys the one the player picks through IAPManager. Each show rebuilds the grid from the
 * products IAPManager holds, and shows a loading animation while there are none; didInitProducts
 * rebuilds it once products arrive. Clicking a block highlights it and stores the block and
 * product in fields until the confirm or cancel callback restores its color. didPurchaseProduct
 * applies a store result after a short delay: it grants gems or the full version, records the
 * transaction locally and remotely, saves, and alerts. The two click flags decide whether a null
 * result is reported as a failed purchase or a failed restore.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class IAPDialog : MyDialog {
    
    public Button btnRestorePurchase;
    /// <summary>
    /// Tint applied to a block while its purchase confirmation is open; blockColor keeps the
    /// block's own color so it can be put back.
    /// </summary>
    private Color selectedBlockColor = new Color32(255, 208, 210, 255);
    
    /// <summary>
    /// Set by doClickProduct and cleared by confirmedPurchase; cancelPurchase only clears the
    /// block, not this field.
    /// </summary>
    private IAPProduct selectedProduct;
    private GameObject selectedBlock;
    private Color blockColor;

    /// <summary>
    /// These flags record that the player started a purchase or a restore, so didPurchaseProduct
    /// reports a null result as a failure only in those cases.
    /// </summary>
    private bool bDidClickProduct = false;
    private bool bDidClickRestorePurchase = false;

    protected override void Awake() {
        base.Awake();
        
        // The template stays hidden so only its clones appear; the restore button is hidden here
        // and nothing in this class shows it again.
        templateBlock.SetActive(false);
        btnRestorePurchase.gameObject.SetActive(false);
    }
    
    protected override void Start() {
        base.Start();
        
        string title = Utils.getString("S_IAP_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        
        // The grid is rebuilt only when the base dialog actually opens; otherwise false is
        // returned and the panel is untouched.
        if(base.show(mode, bPlaySoundEffect)) {
            
            // Old blocks are removed first, so a repeated show, such as the one from
            // didInitProducts, does not stack duplicate blocks.
            Utils.removeAllChildren(displayPanel);
            
            List<IAPProduct> products = IAPManager.instance.getProducts();
            float totalHeight = initProducts(products);
            
            // initProducts returns 0 for a null or empty list; the loading animation stays until
            // didInitProducts or hide removes it.
            if(products == null || products.Count == 0) {
                scene.showLoadingAnim();
            }

            // The scroll content is sized to the grid height and moved back to the top, so the
            // scroll range covers exactly the placed rows.
            RectTransform rt = displayPanel.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, totalHeight);
            displayPanel.transform.localPosition = new Vector2(0, 0);
            
            return true;
        }
        
        return false;
    }
    
    public override bool hide(AnimationMode mode = AnimationMode.Unknow, bool bPlaySoundEffect = true) {
        // Hiding always clears the loading animation, including one left by show when the product
        // list was empty.
        scene.hideLoadingAnim();
        return base.hide(mode, bPlaySoundEffect);
    }
    
    /// <summary>
    /// Places products two per row and returns the grid height. With a 200x150 template and 10
    /// spacing, blocks go to (0,0), (210,0), (0,-160) and (210,-160); after three blocks the height
    /// is 160+150 = 310. A null list returns 0.
    /// </summary>
    public float initProducts(List<IAPProduct> products) {
        float totalHeight = 0;
        float spaceY = 10;
        int count = 0;

        Vector2 blockSize = templateBlock.GetSize();
        if(products != null) {
            foreach(IAPProduct product in products) {
                
                // The full-version product is dropped once the game is already full version; count
                // does not advance, so no gap is left in the grid.
                if(product.isFullVersionProduct() && GameManager.isFullVersion()) {
                    continue;
                }
                
                // spaceY is used for both the column and the row gap; integer division count/2
                // gives the row number.
                float x = (count % 2 == 0) ? 0 : blockSize.x + spaceY;
                float y = -(count / 2) * (blockSize.y + spaceY);
                
                GameObject block = GameObject.Instantiate(templateBlock) as GameObject;
                block.transform.SetParent(displayPanel.transform);
                block.transform.localScale = new Vector2(1, 1);
                block.transform.localPosition = new Vector2(x, y);
                block.SetActive(true);
                
                // button
                Transform btn = block.transform.Find("Button");
                // The button text holds the product id, which doClickProduct reads back to find
                // the product, so this text links the block to its product.
                Utils.changeText(btn, product.id);
                
                // image
                string key = null;
                if(product.isGemProduct()) {
                    int index = product.getGemProductIndex();
                    block.name = "Product Gem "+index;
                    key = "iap_product_gem_"+index;
                }
                else if(product.isFullVersionProduct()) {
                    block.name = "Product Full Version";
                    key = "iap_product_full_version";
                }
                Transform image = block.transform.Find("Image");
                
                Sprite sprite = Utils.getSpriteFromSheet(key, null);
                Utils.changeImage(image, sprite);
                
                // title
                Transform title = block.transform.Find("Title");
                Utils.changeText(title, product.title);
                
                // price
                Transform price = block.transform.Find("Price");
                Utils.changeText(price, product.getBeautifulPriceString());
                
                // number
                Transform number = block.transform.Find("Number");
                Utils.changeText(number, product.amount+"");
                
                // Full-version blocks hide the amount, enlarge the image to 160x160 and raise it
                // 15 units.
                if(product.isFullVersionProduct()) {
                    number.gameObject.SetActive(false);
                    image.SetSize(new Vector2(160, 160));
                    Vector3 v = image.transform.localPosition;
                    v.y += 15;
                    image.transform.localPosition = v;
                }
                
                // Rows only move downward, so the last placed block sets the height: its row
                // offset plus one block height.
                totalHeight = -y + blockSize.y;
                count++;
            }
        }

        return totalHeight;
    }
    
    /// <summary>
    /// Called from a product button. The selected object is the button and its parent is the block,
    /// which is highlighted before the id is looked up.
    /// </summary>
    public void doClickProduct() {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if(go != null) {
            GameObject parent = go.transform.parent.gameObject;
            if(parent != null) {
                selectedBlock = parent;
                
                Image image = parent.GetComponent<Image>();
                // The block's current color is kept so confirmedPurchase or cancelPurchase can
                // restore it.
                blockColor = image.color;
                
                image.color = selectedBlockColor;
            }
            
            // The id is read from the Text on the selected object itself, the same text set from
            // product.id in initProducts.
            Text btn = go.GetComponent<Text>();
            if(btn != null) {
                string id = btn.text;
                
                selectedProduct = IAPManager.instance.getProductById(id);
                if(selectedProduct != null) {
                    string msg = null;
                    if(selectedProduct.isFullVersionProduct()) {
                        msg = Utils.getString("S_CONFIRM_PURCHASE_PRODUCT_FULL_VERSION", selectedProduct.title, selectedProduct.amount);
                    }
                    else if(selectedProduct.isGemProduct()) {
                        msg = Utils.getString("S_CONFIRM_PURCHASE_PRODUCT_GEM", selectedProduct.title, selectedProduct.amount);
                    }
                    // The confirm dialog gets confirmedPurchase and cancelPurchase as callbacks;
                    // the click flag is set only once a product was found.
                    scene.confirm(msg, confirmedPurchase, cancelPurchase);
                    
                    bDidClickProduct = true;
                }
                else {
                    Utils.logWarning("cannot find the selected product");
                }
            }
            else {
                Utils.logWarning("there is no text component");
            }
        }
        else {
            Utils.logWarning("there is no selected game object");
        }
    }
    
    /// <summary>
    /// Starts the store purchase, whose result comes back later through didPurchaseProduct.
    /// selectedProduct is cleared, so a second confirm only logs a warning, while bDidClickProduct
    /// stays set so a failure can still be reported.
    /// </summary>
    private void confirmedPurchase() {
        // buy the product
        if(selectedProduct != null) {
            IAPManager.instance.BuyProductID(selectedProduct.id);
            selectedProduct = null;
        }
        else {
            Utils.logWarning("there is no selected product.");
        }
        
        if(selectedBlock != null) {
            Image image = selectedBlock.GetComponent<Image>();
            image.color = blockColor;
            selectedBlock = null;
        }
    }
    
    /// <summary>
    /// Clearing the flag here means a later null result is not reported as a failure of this
    /// cancelled click.
    /// </summary>
    private void cancelPurchase() {
        
        if(selectedBlock != null) {
            Image image = selectedBlock.GetComponent<Image>();
            image.color = blockColor;
            selectedBlock = null;
        }
        
        bDidClickProduct = false;
    }
    
    /// <summary>
    /// On a successful product load while the dialog is visible, show runs again without animation
    /// to rebuild the grid; the loading animation is hidden on every result.
    /// </summary>
    public void didInitProducts(bool result) {
        if(result) {
            if(isVisible()) {
                show(AnimationMode.Immediately);
            }
        }
        scene.hideLoadingAnim();
    }

    /// <summary>
    /// The handling runs 0.1 seconds later through delayProcess. A null product counts as a failed
    /// purchase or restore.
    /// </summary>
    public void didPurchaseProduct(IAPProduct product) {
        Utils.log(">>>>>>>>>>>>>>>>>>>>>>>>> purcahse product: "+product);
        Utils.delayProcess(0.1f, delegate {
            scene.hideLoadingAnim();
            if(product != null) {
                if(product.isFullVersionProduct()) {
                    // If the game is already full version nothing is granted; only a pending
                    // restore gets its success alert, and its flag is cleared.
                    if(!GameManager.isFullVersion()) {
                        GameManager.upgradeFullVersion();
                        
                        // The full-version product also credits its amount of gems.
                        GameData.instance.increaseGem(product.amount);
                        
                        // save the transaction data to the local & cloud datebase.
                        IAPTransaction transaction = PersistentData.instance.saveTransaction(product);
                        if(transaction != null) {
                            string userId = UserPref.getUserId();
                            string accessToken = UserPref.getToken();
                            Singleton<ConnManager>.Instance.createTransactionRecord(userId, accessToken, transaction, null);
                        }
                        
                        // save the local data.
                        GameData.save();
                        PersistentData.save();
                        
                        Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
                        
                        SoundManager.play("promotion", 0);
                        
                        MarketScene.instance.playFireworks(4);
                        
                        // The success alert waits one slide duration so it appears after the
                        // dialog has slid out.
                        hide(AnimationMode.Unknow);
                        Utils.delayProcess(ANIM_DURATION_SLIDE, delegate {
                            scene.alert("S_ALERT_PURCHASE_FULL_VERSION_PRODUCT_SUCCESSFULLY");
                        });
                        
                        // play fly-gem animation.
                        playBuyGemsAnimation(product);
                    }
                    else {
                        logWarning("it's already full version.");
                        
                        if(bDidClickRestorePurchase) {
                            bDidClickRestorePurchase = false;
                            scene.alert("S_ALERT_RESTORE_PURCHASE_SUCCESS");
                        }
                    }
                }
                else if(product.isGemProduct()) {
                    
                    // Gem purchases use the same save sequence as the full version, but the dialog
                    // stays open and the alert shows at once with the gem amount.
                    GameData.instance.increaseGem(product.amount);
                    
                    // save the transaction data to the local & cloud datebase.
                    IAPTransaction transaction = PersistentData.instance.saveTransaction(product);
                    if(transaction != null) {
                        string userId = UserPref.getUserId();
                        string accessToken = UserPref.getToken();
                        Singleton<ConnManager>.Instance.createTransactionRecord(userId, accessToken, transaction, null);
                    }
                    
                    // save the local data.
                    GameData.save();
                    PersistentData.save();
                    
                    Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
                    
                    SoundManager.play("buy", 0);
                    
                    string msg = Utils.getString("S_ALERT_PURCHASE_GEM_PRODUCT_SUCCESSFULLY", product.amount);
                    scene.alert(msg);
                    
                    // play fly-gem animation.
                    playBuyGemsAnimation(product);
                }
            }
            else if(bDidClickProduct || bDidClickRestorePurchase) {
                SoundManager.play("error");
                
                string platform = null;
                if(Utils.isAndroid()) {
                    platform = "Android";
                }
                else if(Utils.isIOS()) {
                    platform = "iOS";
                }
                else {
                    platform = "Simulator";
                }
                
                // When both flags are set, the restore message wins; both flags are cleared after
                // the alert.
                string strId = bDidClickRestorePurchase? "S_ALERT_RESTORE_PURCHASE_FAILED" : "S_ALERT_PURCHASE_GEM_PRODUCT_FAILED";
                string msg = Utils.getString(strId, platform);
                scene.alert(msg);
                
                bDidClickProduct = false;
                bDidClickRestorePurchase = false;
            }
        });
    }
    
    /// <summary>
    /// Integer division comes before the power: 300 gems gives 10^0.7 ≈ 5.01, so 5 gems fly; 1000
    /// gives 33^0.7 ≈ 11.6, so 11; under 30 gems gives 0 and no animation.
    /// </summary>
    private void playBuyGemsAnimation(IAPProduct product) {
        int gems = product.amount;
        int count = (int) Mathf.Pow(gems/30, 0.7f);
        Utils.log("amount: "+product.amount+", count: "+count);
        if(count > 0) {
            scene.playFlyingGemAnimation(count);
        }
    }
    
    /// <summary>
    /// Restore is offered only when GameData exists and the game is not new; otherwise an error
    /// alert is shown.
    /// </summary>
    public void doRestorePurchase() {
        if(GameData.instance != null && !GameData.instance.bNewGame) {
            scene.confirm("S_CONFIRM_RESTORE_PURCHASE", confirmedRestorePurchase);
        }
        else {
            scene.alert("S_ALERT_RESTORE_PURCHASE_ERROR");
        }
    }
    
    /// <summary>
    /// The restore flag is set before anything else so that didPurchaseProduct treats the results
    /// as restore results. RestorePurchases is called only after the slide-out delay, with the
    /// loading animation and mask already showing.
    /// </summary>
    private void confirmedRestorePurchase() {
        
        bDidClickRestorePurchase = true;
        
        hide(AnimationMode.Unknow);
        scene.showLoadingAnim();
        scene.showMask();
        Utils.delayProcess(ANIM_DURATION_SLIDE, delegate {
            IAPManager.getInstnace().RestorePurchases();
        });
        scene.autoHideLoading(Const.AUTO_HIDE_LOADING_DURATION);
    }
}
