/*
 * Every duration seconds, moves its object to a random local position within plus or minus
 * distance of pivotPos on each axis, until bStopped is set.
 */
using UnityEngine;

/// <summary>
/// shaking pivotPos within a distance for the specified duration
/// </summary>
public class Shaking : MonoBehaviour
{
   public bool bStopped = false;

   public Vector2 pivotPos = Vector2.zero;
   public float distance = 1.0f;
   public float duration = 0.04f;
   private float elapsedTime = 0;

   void Update()
   {
      if (bStopped)
         return;

      if (elapsedTime > duration)
      {
         float tX = pivotPos.x + Utils.randomWithin(-distance, distance);
         float tY = pivotPos.y + Utils.randomWithin(-distance, distance);
         this.transform.localPosition = new Vector2(tX, tY);

         // Subtracting keeps the leftover time so jumps stay on the duration grid.
         elapsedTime -= duration;
      }

      elapsedTime += Time.deltaTime;
   }
}
