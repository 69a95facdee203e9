using UnityEngine;

/// <summary>
/// use with a component having a SpriteRenderer, it creates a shadown from the sprite renderer of the component
/// </summary>
public class MySpriteShadow : MonoBehaviour
{
   public enum Mode
   {
      Default,// default, just move it back a little
      TopDown,   // top down shadown, center it and make it a little bigger
   }

   public Mode mode;

   void Start()
   {
      SpriteRenderer tSpriter = GetComponent<SpriteRenderer>();

      if (tSpriter != null)
      {
         GameObject tObj = new GameObject();
         tObj.name = "Shadow";

         SpriteRenderer tSpriterR = tObj.AddComponent<SpriteRenderer>();
         tSpriterR.sprite = tSpriter.sprite;
         tSpriterR.color = new Color32(0, 0, 0, 128);
         // One below the source's order so the shadow draws behind it.
         tSpriterR.sortingOrder = tSpriter.sortingOrder - 1;

         tObj.transform.SetParent(this.transform);
         tObj.transform.localScale = new Vector2(1, 1);
         tObj.transform.localRotation = Quaternion.Euler(0, 0, 0);

         // adjust the location
         if (mode == Mode.Default)
         {
            // The shadow is a child, so this local offset gets rotated by the parent's z angle.
            // The sin/cos terms undo that rotation, so the shadow always sits 0.03 units (times
            // parent scale) straight below in world space. At 90 degrees the local offset is
            // (-0.03, 0).
            float tRotZ = this.transform.rotation.eulerAngles.z;
            float tRotZSin = Utils.angle2Radian(tRotZ);
            float tOffset = -0.03f;
            float tX = tOffset * Mathf.Sin(tRotZSin);
            float tY = tOffset * Mathf.Cos(tRotZSin);

            tObj.transform.localPosition = new Vector2(tX, tY);
         }
         else
         {
            // Top-down shadows stay centred and are 5% larger than the sprite.
            tObj.transform.localScale = new Vector2(1.05f, 1.05f);
            tObj.transform.localPosition = new Vector2(0, 0);
         }
      }
   }
}
