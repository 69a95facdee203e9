/*
 * Lets the user draw a custom image over a monster's stacked head, body, hands and legs sprites
 * while choosing a face style from numbered buttons. The dialog must be opened with show(Monster),
 * which loads the monster's style. doOkay writes the chosen style back, records whether anything
 * was drawn and refreshes the game scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawMonsterDialog : DrawBoardDialog {
    public GameObject head;
    public GameObject body;
    public GameObject hands;
    public GameObject legs;
    public GameObject[] faceIndexBtns;

    private Monster monster;
    private int selectedFaceIdx;

    public DrawMonsterDialog()
        : base() {
    }

    public override bool show() {
        // The parameterless show cannot work because every path here needs a monster, so it only
        // warns and returns false.
        logWarning("this function should not be called!");
        return false;
    }

    public bool show(Monster aMonster) {
        monster = aMonster;

        selectedFaceIdx = monster.style;
        updateSelectedFaceIndex(selectedFaceIdx);

        return base.show();
    }

    public override void doOkay() {
        monster.style = selectedFaceIdx;
        finish();

        if(GameScene.instance != null) {
        GameScene.instance.updateDrawingMonster(monster);
            // Passing the list dialog's current visibility back means the refresh leaves it shown
            // or hidden as it was.
            bool isListVisible = GameScene.instance.monsterListDlg.isVisible();
            GameScene.instance.updateMonsterListDialogDisplay(isListVisible);
        }
    }

    protected override void finish() {
        base.finish();

        // This runs after the base finish and takes its value from whether any drawing happened.
        monster.hasCustImage = bDidDraw;
    }

    public void doSelectFaceIndex() {
        GameObject selectedBtn = Utils.getSelectedGUI();
        Transform labelTransform = selectedBtn.transform.Find("Text");
        string faceIndexStr = labelTransform.GetComponent<Text>().text;
        // The button's label text is the face index, so a label that is not a number makes
        // int.Parse throw.
        int index = int.Parse(faceIndexStr);

        updateSelectedFaceIndex(index);
    }

    private void updateSelectedFaceIndex(int index) {
        // clean selections first
        selectedFaceIdx = index;
        int curFaceIdx = 0;
        foreach(GameObject faceBtn in faceIndexBtns) {
            // The counter goes up before the compare, so the buttons count from 1: index 2 shows
            // only the second button's border, and index 0 shows none.
            curFaceIdx++;
            Transform borderTransform = faceBtn.transform.Find("Border");
            borderTransform.gameObject.SetActive(curFaceIdx == index);
        }

        // Only the head sprite depends on the face index, while the other layers depend on the
        // monster type alone.
        Utils.changeImage(head, Monster.getHeadSpriteByType(monster.type, index));

        Utils.changeImage(body, Monster.getBodySpriteByType(monster.type));
        Utils.changeImage(hands, Monster.getHandsSpriteByType(monster.type));
        Utils.changeImage(legs, Monster.getLegsSpriteByType(monster.type));
    }

    public override Vector2 getOutputImageSize() {
        return new Vector2(64.0f, 64.0f);
    }

    public override string getFilePath() {
        if (monster != null) {
            return monster.getCustImageFilePath();
        }
        return null;
    }

    protected override void updateDrawingPanelSize(bool bCheck = true) {
        base.updateDrawingPanelSize(bCheck);

        Vector2 displaySize = getDisplaySize();
        head.SetSize(displaySize);
        body.SetSize(displaySize);
        hands.SetSize(displaySize);
        legs.SetSize(displaySize);
    }

    protected override void updateDrawingPanelPos(Vector2 targetPos) {
        base.updateDrawingPanelPos(targetPos);

        // The layers copy the panel's world position after the base has moved it, so they stay
        // stacked under the drawing.
        Vector3 worldPos = drawingPanel.transform.position;
        head.transform.position = worldPos;
        body.transform.position = worldPos;
        hands.transform.position = worldPos;
        legs.transform.position = worldPos;
    }

    protected override void resetDrwaingPanelPos() {
        drawingPanel.transform.localPosition = Vector2.zero;
        head.transform.localPosition = Vector2.zero;
        body.transform.localPosition = Vector2.zero;
        hands.transform.localPosition = Vector2.zero;
        legs.transform.localPosition = Vector2.zero;
    }
}
