/*
 * Sells gold for gems. show rebuilds one row per GameManager gold product by cloning a hidden
 * template. A row's button shows its 1-based position, and doClickProduct parses that number back
 * to find the product. doClickProduct also highlights the row and opens a confirmation. Its two
 * callbacks share the selection state: confirmedPurchase spends gems and adds gold when the player
 * has enough, and cancelPurchase only restores the highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExchangeGoldDialog : MyDialog
{
    /// <summary>
    /// The product being confirmed. It is set by doClickProduct and cleared once the delayed
    /// purchase has run.
    /// </summary>
    private GoldProduct selectedProduct = null;
    private GameObject selectedBlock = null;
    /// <summary>
    /// The row's colour before highlighting, saved so confirm or cancel can put it back.
    /// </summary>
    private Color blockColor;
    private Color selectedBlockColor = new Color32 (250, 240, 200, 255);

    protected override void Awake ()
    {
        base.Awake();
        // The template stays hidden so that only its clones appear in the list.
        templateBlock.SetActive(false);
    }

    protected override void Start ()
    {
        base.Start();

        string title = Utils.getString("S_PAWNSHOP_DLG_TITLE");
        Utils.changeText(lblTitle, title);
    }

    public override bool show (AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect)){
            initProducts();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The list is rebuilt from scratch on every show, so the rows always follow the current
    /// product list.
    /// </summary>
    public void initProducts ()
    {
        float y = 0f;
        float padding = 10f;
        int index = 0;
        Vector2 blockSize = templateBlock.GetSize();
        Utils.removeAllChildren(displayPanel);

        List<GoldProduct> products = Singleton<GameManager>.Instance.getGoldProducts();
        if (products != null){
            foreach (GoldProduct product in products){
                float x = 0f;
                // Rows stack downward by block height plus 10. With a height of 100, rows sit at y
                // = 0, -110 and -220.
                y = index * -(blockSize.y + padding);
                int num = index + 1;
                GameObject block = Instantiate<GameObject>(templateBlock);
                block.name = "Product " + num;
                block.transform.SetParent(displayPanel.transform);
                block.transform.localScale = new Vector2(1f, 1f);
                block.transform.localPosition = new Vector2(x, y);

                RectTransform rt = block.GetComponent<RectTransform>();
                // Zeroing the horizontal offsets stretches each row across the full panel width.
                rt.offsetMin = new Vector2(0f, rt.offsetMin.y);
                rt.offsetMax = new Vector2(0f, rt.offsetMax.y);

                block.SetActive(true);

                Transform btnObj = block.transform.Find("Button");
                Utils.changeText(btnObj, num.ToString());

                Transform imgObj = block.transform.Find("Image");
                // The sprite is picked by row position, not by any field of the product.
                Sprite sprite = Utils.getSpriteFromSheet("gold_product_" + num);
                Utils.changeImage(imgObj, sprite);

                Transform titleObj = block.transform.Find("Title");
                Utils.changeText(titleObj, product.title);

                Transform numberObj = block.transform.Find("Number");
                Utils.changeText(numberObj, product.amount.ToString());

                Transform gemNumberObj = block.transform.Find("Gem Number");
                Utils.changeText(gemNumberObj, product.gems.ToString());

                // After the loop, y holds the bottom edge of the last row. With three 100-high
                // rows that is 220 + 100 = 320. With no products it stays 0.
                y = -block.transform.localPosition.y + blockSize.y;
                ++index;
            }
        }

        RectTransform dprt = displayPanel.GetComponent<RectTransform>();
        // The panel's height is set to the content height, and the panel is scrolled back to the
        // top.
        dprt.sizeDelta = new Vector2(dprt.sizeDelta.x, y);
        displayPanel.transform.localPosition = new Vector2(0f, 0f);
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
                    List<GoldProduct> products = Singleton<GameManager>.Instance.getGoldProducts();
                    // The number is 1-based, so it must lie between 1 and the product count before
                    // it is shifted to a list index.
                    if (index > 0 && index <= products.Count){

                        // find the product with the index
                        selectedProduct = products[index - 1];
                        if (selectedProduct != null){

                            // confirm
                            string msg = Utils.getString("S_CONFIRM_EXCHANGE_PRODUCT", selectedProduct.title);
                            scene.confirm(msg, confirmedPurchase, cancelPurchase);
                            
                        }else{
                            Utils.logWarning("cannot find the selected product");
                        }

                    }else{
                        Utils.logWarning("index value is wrong! " + index);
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
                    GameData.instance.playerData.increaseMoney(selectedProduct.amount);
                    SoundManager.play("buy");
                    this.playBuyGoldAnimation(selectedProduct);
                }else{
                    SoundManager.play("error");
                    scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                }
                // The selection is cleared after every attempt, so a second confirm without a new
                // click only logs a warning.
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

    private void playBuyGoldAnimation (GoldProduct product)
    {
        int num = 0;
        // The number of coins scales in steps by amount. For example, 250000 gives 30, 50000 gives
        // 12 and 5000 gives 4.
        if (product.amount >= 200000){
            num = 30;
        }else if (product.amount >= 20000){
            num = 12;
        }else{
            num = 4;
        }
        scene.playFlyingGoldAnimation(num);
    }
}
