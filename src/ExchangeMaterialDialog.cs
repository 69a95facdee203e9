/*
 * Runs the material shop for the current list of gem-priced material offers in GameData. Each row
 * is built by its own coroutine after a delay, so a refresh can make rows appear one after
 * another. Update redraws the countdown to the next two-hour regeneration about once a second.
 * doRefresh charges one gem, replaces the offers with three new ones and rebuilds the rows 0.5
 * seconds apart. The refresh button stays disabled until the last row appears. doClickProduct,
 * confirmedPurchase and cancelPurchase share the selected row and product, the same way the gold
 * exchange dialog does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExchangeMaterialDialog : MyDialog
{
    public GameObject lblRefreshTimeValue;
    public GameObject btnRefresh;
    private MaterialProduct selectedProduct = null;
    private GameObject selectedBlock = null;
    private Color blockColor;
    private Color selectedBlockColor = new Color32 (232, 255, 232, 255);
    /// <summary>
    /// A cache of the last list fetched by updateProductBlocks.
    /// </summary>
    private List<MaterialProduct> products;
    /// <summary>
    /// Seconds gathered since the last tick.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// The number of products in the last build. The coroutine uses it to tell which row is the
    /// last.
    /// </summary>
    private int total;
    /// <summary>
    /// True from the start of a staggered build until its last row is created.
    /// </summary>
    private bool bUpdatingBlocks;

    public ExchangeMaterialDialog ()
    {

    }

    protected override void Awake ()
    {
        base.Awake();
        templateBlock.SetActive(false);
    }

    protected override void Start ()
    {
        base.Start();

        string title = Utils.getString("S_MATERIAL_SHOP_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    protected override void Update ()
    {
        base.Update();
        
        this.elapsedTime += Time.deltaTime;
        // The accumulator is reset to zero rather than reduced by one second, so any leftover time
        // is dropped and ticks come slightly more than a second apart.
        if (this.elapsedTime > 1.0f){
            this.elapsedTime = 0f;
            this.tick();
        }
    }

    private void tick ()
    {
        this.updateRefreshTime();
    }

    public override bool show (AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect)){
            this.updateProductBlocks();
            this.updateRefreshTime();
            return true;
        }
        return false;
    }

    private void updateRefreshTime ()
    {
        int sec = GameData.instance.getElapsedSecondsFromLastGenerateMaterialProductTime();
        // The remaining time is 7200 seconds minus the time already elapsed. For example, 1800
        // seconds elapsed shows 5400.
        int remain = (60 * 120) - sec; // 2 hours
        string str = Utils.getTimeStringShort(remain);
        Utils.changeText(lblRefreshTimeValue, str);
    }

    public void updateProductBlocks (bool bProcessEffect = false, float interval = 0f)
    {
        int num = 0;
        // Old rows are removed at once. New rows appear only after their own delays.
        Utils.removeAllChildren(displayPanel);
        products = GameData.instance.getMaterialProducts();
        if (products != null){
            // total must be set before any coroutine runs, because each coroutine compares its
            // index with it.
            this.total = products.Count;
            if (products.Count > 0){
                foreach (MaterialProduct product in products){
                    // The delay grows with position. With an interval of 0.5, three rows appear at
                    // 0, 0.5 and 1.0 seconds.
                    float delay = num * interval;
                    this.createProductBlock(product, delay, num, bProcessEffect);
                    ++num;
                }
                // The button is disabled only for staggered builds. Every build still re-enables
                // it when its last row is created.
                if (interval > 0f){
                    bUpdatingBlocks = true;
                    disableRefreshButton(btnRefresh);
                }
            }else{ // if data is empty
                // With no offers, a 400 by 50 "no data" label is placed at the middle of the
                // panel's parent.
                Vector2 size = Utils.getBoundarySize(displayPanel.transform.parent);
                string str = Utils.getString("S_NO_DATA");
                GameObject textObj = Utils.createTextGameObject(str, MyColor.textColor, 32);
                textObj.SetSize(new Vector2(400, 50));
                textObj.transform.SetParent(displayPanel.transform);
                textObj.transform.localPosition = new Vector2(size.x / 2f, -size.y / 2f);
            }
        }
    }

    /// <summary>
    /// Called by the coroutine that creates the last row. It ends the staggered state and unlocks
    /// refresh.
    /// </summary>
    private void didFinishUpdateMonsterBlocks ()
    {
        bUpdatingBlocks = false;
        enableRefreshButton(btnRefresh);
    }

    /// <summary>
    /// The button's children are greyed out while it is disabled. enableRefreshButton resets their
    /// material again.
    /// </summary>
    private void disableRefreshButton (GameObject btn)
    {
        Utils.disableButton(btn);
        foreach (Transform child in btn.transform){
            Utils.grayscale(child);
        }
    }

    private void enableRefreshButton (GameObject btn)
    {
        Utils.enableButton(btn);
        foreach (Transform child in btn.transform){
            Utils.resetMaterial(child.gameObject);
        }
    }

    public void createProductBlock (MaterialProduct product, float delay, int index, bool bProcessEffect = false)
    {
        StartCoroutine(_createProductBlock(product, delay, index, bProcessEffect));
    }

    /// <summary>
    /// Each row is positioned from its index alone, so rows land in order whenever their delays
    /// end.
    /// </summary>
    IEnumerator _createProductBlock (MaterialProduct product, float delay, int index, bool bProcessEffect = false)
    {
        yield return new WaitForSeconds(delay);

        float padding = 10f;
        Vector2 blockSize = templateBlock.GetSize();
        float x = 0f;
        float y = index * -(blockSize.y + padding);
        GameObject block = Instantiate<GameObject>(templateBlock);
        block.name = "Product " + (index + 1);
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(x, y);

        RectTransform rt = block.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(0f, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0f, rt.offsetMax.y);

        block.SetActive(true);

        Transform btnObj = block.transform.Find("Button");
        // The caption is the 0-based index, unlike the 1-based one in the gold dialog, and
        // doClickProduct reads it as 0-based.
        Utils.changeText(btnObj, index.ToString());

        Transform imgObj = block.transform.Find("Image");
        Sprite sprite = ItemMaterial.getSpriteByType(product.type);
        Utils.changeImage(imgObj, sprite);

        Transform numberObj = block.transform.Find("Number");
        Utils.changeText(numberObj, product.amount.ToString());

        Transform gemNumberObj = block.transform.Find("Gem Number");
        Utils.changeText(gemNumberObj, product.gems.ToString());

        if (bProcessEffect){
            // A sound plays for each row during an effect build.
            SoundManager.play("generate_tavern_monster");
        }

        if (index == this.total - 1){
            this.didFinishUpdateMonsterBlocks();
        }

        // Each row resizes the panel to reach its own bottom edge. Three 80-high rows give a final
        // height of 160 + 80 = 240, because the lowest row is placed last in a staggered build.
        float totalHeight = -block.transform.localPosition.y + blockSize.y;
        RectTransform dprt = displayPanel.GetComponent<RectTransform>();
        dprt.sizeDelta = new Vector2(dprt.sizeDelta.x, totalHeight);
        displayPanel.transform.localPosition = new Vector2(0f, 0f);
    }

    public void doRefresh ()
    {
        // A refresh costs one gem. The dialog passes no cancel callback and shows the gem icon
        // with the cost.
        int needGem = 1;
        string msg =  Utils.getString("S_CONFIRM_REFRESH_MATERIAL_PRODUCTS", needGem);
        Sprite sprite = Utils.getSpriteFromSheet("icon_gem");
        string str = needGem.ToString();
        scene.confirmCust(msg, this.confirmedRefreshOk, null, sprite, str);
    }

    public void confirmedRefreshOk ()
    {
        int gem = GameData.instance.getGem();
        int reqGems = 1;
        // Gems are checked again at confirm time, because the balance may have changed since the
        // prompt.
        if (gem >= reqGems){
            GameData.instance.decreaseGem(reqGems);
            scene.showPlayerInfo(true);
            // The old offers are cleared before exactly three new ones are generated.
            GameData.instance.clearMaterialProducts();
            for (int i = 0; i < 3; ++i){
                GameData.instance.generateMaterialProduct();
            }
            updateProductBlocks(true, 0.5f);
            if (MarketScene.instance != null){
                MarketScene.instance.showMaterialCrates();
            }
            // The countdown label is redrawn from the reset generation timestamp.
            GameData.instance.resetGenerateMaterialProductTime(-1);
            updateRefreshTime();
        }else{
            // The alert is shown after a 0.1 second delay, like the purchase path.
            Utils.delayProcess(0.1f, delegate {
                string msg =  Utils.getString("S_ALERT_GEM_IS_NOT_ENOUGH", reqGems);
                scene.alert(msg);
                SoundManager.playError();
            });
            
        }
    }

    public void doClickProduct ()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        if (selected != null){

            // change the color of the block
            GameObject block = selected.transform.parent.gameObject;
            if (block){
                selectedBlock = block;
                Image imgBlock = block.GetComponent<Image>();
                blockColor = imgBlock.color;
                imgBlock.color = selectedBlockColor;
            }

            // find the selected text
            Text txt = selected.GetComponent<Text>();
            if (txt != null){

                // parse index
                int index = 0;
                if (int.TryParse(txt.text, out index)){
                    List<MaterialProduct> products = GameData.instance.getMaterialProducts();
                    // The index is 0-based and is checked against the list as it is now.
                    if (index >= 0 && index < products.Count){

                        // find the product with the index
                        selectedProduct = products[index];
                        if (selectedProduct != null){

                            // confirm
                            scene.confirm("S_CONFIRM_EXCHANGE_MATERIAL", confirmedPurchase, cancelPurchase);
                            
                        }else{
                            Utils.logWarning("cannot find the selected product");
                        }

                    }else{
                        Utils.logWarning("selected index value is wrong! " + index);
                    }
                }else{
                    Utils.logWarning("cannot parse text to number");
                }
            }else{
                Utils.logWarning("there is no text component");
            }
        }else{
            Utils.logWarning("there is no selected game object");
        }
    }

    private void confirmedPurchase ()
    {
        // The purchase runs 0.1 seconds later and reads selectedProduct at that time. The
        // highlight below is restored at once.
        Utils.delayProcess(0.1f, delegate {
            if (selectedProduct != null){
                int gem = GameData.instance.getGem();
                int needGem = selectedProduct.gems;
                if (gem >= needGem){
                    GameData.instance.decreaseGem(needGem);
                    GameData.instance.increaseMaterial(selectedProduct.type, selectedProduct.amount);
                    GameData.instance.removeMaterialProduct(selectedProduct);
                    SoundManager.play("buy");
                    // Rebuilding with no interval renumbers the remaining rows. Their captions
                    // then match positions in the shortened list, which later clicks depend on.
                    this.updateProductBlocks(false);
                    if (MarketScene.instance != null){
                        MarketScene.instance.showMaterialCrates();
                    }
                    // selectedProduct is still set here and is only cleared after the animation
                    // call.
                    this.playBuyMaterialAnimation(selectedProduct);
                }else{
                    SoundManager.play("error");
                    scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                }
                selectedProduct = null;
            }else{
                Utils.logWarning("there is no selected product.");
                SoundManager.play("error");
            }
        });

        if (selectedBlock != null){
            Image imgBlock = selectedBlock.GetComponent<Image>();
            imgBlock.color = blockColor;
            selectedBlock = null;
        }
    }

    private void cancelPurchase ()
    {
        if (selectedBlock != null){
            Image imgBlock = selectedBlock.GetComponent<Image>();
            imgBlock.color = blockColor;
            selectedBlock = null;
        }
    }

    private void playBuyMaterialAnimation (MaterialProduct product)
    {
        // One icon is animated per 10 units of material, rounded, with at least one. For example,
        // 34 gives 3 and 4 gives 0, which is then raised to 1.
        int num = Mathf.RoundToInt(product.amount / 10f);
        if (num < 1){
            num = 1;
        }
        scene.playFlyingMaterialAnimation(product.type, num);
    }
}
