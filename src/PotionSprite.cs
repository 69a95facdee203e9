/*
 * A potion item sprite whose initOffset sets fixed display offsets.
 */
using UnityEngine;

public class PotionSprite : ItemSprite {

    public void initOffset() {
        offsetX = -0.4f;
        offsetY = 0.62f;
    }
}
