/*
 * A rock resource. At start it remembers its original sprite name, so that when emptied it can
 * switch to the "_ex" variant from main_atlas. spout throws ten small stone sprites out in jumps
 * that then fade away.
 */
using UnityEngine;
using DG.Tweening;

public class Rock : ResourceObject {
    public const int    TOTAL_TYPE = 2;

    public GameObject   body;
    
    string originSpriteName = null;
    
    protected override void Start() {
        base.Start();
        
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null && sr.sprite != null) {
            // changeToEmptySprite depends on this name; without it, no swap happens.
            originSpriteName = sr.sprite.name;
        } else {
            logWarning("cannot get the sprite name!");
        }
    }

    public override void changeToEmptySprite() {
        if (originSpriteName != null) {
            string spriteName = originSpriteName + "_ex";
            Sprite sprite = Utils.getSpriteFromSheet(spriteName, "main_atlas");
            if (sprite != null) {
                Utils.changeSprite(this, sprite);
            }
        }
    }

    public void spout() {
        int n = 10;
        int sortingOrder = Utils.getSortingOrder(this);
        // Each chip is parented to the rock and drawn one above it. It jumps once, 0.8 high, over
        // 0.5 s to a random point within ±1.5 in x and ±1 in y of the rock, then fades out and is
        // destroyed over 1 s.
        for (int i = 0; i < n; i ++) {
            GameObject gobj = Utils.createSpriteGameObject("dirt_stone_1");
            gobj.transform.SetParent(transform);
            gobj.transform.position = transform.position;
            gobj.transform.localScale = new Vector2(0.2f, 0.2f);
            Utils.setSortingOrder(gobj, sortingOrder + 1);

            Vector2 pos = transform.position;
            pos.x += Utils.randomWithin(-1.5f, 1.5f);
            pos.y += Utils.randomWithin(-1f, 1f);

            float jumpPower = 0.8f;
            int numJumps = 1;
            float duration = 0.5f;
            gobj.transform.DOJump(pos, jumpPower, numJumps, duration)
                .SetEase(Ease.Linear)
                .OnComplete(delegate{
                    Fade.OutAndDestroy(gobj, 1);
                });
        }
    }
}
