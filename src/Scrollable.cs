/*
 * Moves its GameObject by mouse drag or by fixed animated steps, keeping the accumulated offset
 * inside the content limits. Update starts a drag when Fire1 is pressed inside the object's area
 * and not over GUI. It then feeds each frame's mouse delta into shift and ends the drag on
 * release. shift clamps the move against totalWidth, totalHeight and the boundary size, adds it to
 * overallDiffPos, moves the transform directly or by a DOTween move, then reports the applied
 * distance through onShift. An axis scrolls only when its total exceeds the boundary size.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Scroll the gameObject by dragging
///               /!\ batDisableMouseScrolling must be true for outside circling scrolling base
/// </summary>
public class Scrollable : MonoBehaviour
{
   /// <summary>
   /// Step used by the four shift methods, in world units; they animate, so a step asked for while
   /// one is running is dropped.
   /// </summary>
   const float SHIFT_DISTANCE = 5.0f;

   public delegate void ShiftCallback(Vector2 distance);
   public ShiftCallback onShift = null;

   public bool bDisableMouseScrolling = false;

   public bool bHorizontal = true;// check if need to scroll within horizon boundaries
   public bool bVertical = true; // check if need to scroll within vertical boundaries
   public float totalWidth = 0; // total width.
   public float totalHeight = 0; // total height. these 2 parameters will be calculated with respect to the givenn boundary

   private bool bScrolling = false;  // in the middle of scrolling
   private bool bDisable = false; // disabled
   private bool bAnimating = false; // play animating

   private Vector2 lastPos = Vector2.zero;
   /// <summary>
   /// Sum of every applied distance; shift keeps each axis between 0 and boundary size minus total
   /// size minus 0.1.
   /// </summary>
   private Vector2 overallDiffPos = Vector2.zero;   // the total progress stop by

   /// <summary>
   /// Only sets the totals; overallDiffPos and the transform are left as they are, see
   /// resetOverallDiffPos.
   /// </summary>
   public void reset(float aTotalWidth = 0, float aTotalHeight = 0)
   {
      totalWidth = aTotalWidth;
      totalHeight = aTotalHeight;
   }

   void Update()
   {
      if (bDisable)
         return;

      if (!bDisableMouseScrolling)
      {
         if (Input.GetButtonDown("Fire1"))
         {
            Vector2 tMousePos = Utils.getMousePos();
            if (Utils.isPosInsideArea(tMousePos, this.gameObject) && !Utils.isClickingGUI())
            {
               onStart(tMousePos);
            }
         }

         if (Input.GetButtonUp("Fire1") && bScrolling)
         {
            Vector2 tMousePos = Utils.getMousePos();
            onEnd(tMousePos);
         }

         // Runs in the press frame too, where lastPos equals the mouse position, so the first
         // delta is zero.
         if (bScrolling)
         {
            Vector2 tMousePos = Utils.getMousePos();
            onScrolling(tMousePos);
         }
      }
   }

   void onStart(Vector2 mousePos)
   {
      bScrolling = true;
      lastPos = mousePos;
   }

   void onEnd(Vector2 mousePos)
   {
      bScrolling = false;
   }

   void onScrolling(Vector2 mousePos)
   {
      Vector2 diffPos = mousePos - lastPos;
      lastPos = mousePos;

      shift(diffPos);
   }

   /// <summary>
   /// Also ends any drag in progress, so enable does not resume a drag from a stale lastPos.
   /// </summary>
   public void disable()
   {
      bDisable = true;
      bScrolling = false;
   }

   public void enable()
   {
      bDisable = false;
   }

   public void shiftRight()
   {
      Vector2 tDiffPos = new Vector2(-SHIFT_DISTANCE, 0);
      shift(tDiffPos, true);
   }

   public void shiftLeft()
   {
      Vector2 tDiffPos = new Vector2(SHIFT_DISTANCE, 0);
      shift(tDiffPos, true);
   }

   public void shiftUpper()
   {
      Vector2 tDiffPos = new Vector2(0, -SHIFT_DISTANCE);
      shift(tDiffPos, true);
   }

   public void shiftDown()
   {
      Vector2 tDiffPos = new Vector2(0, SHIFT_DISTANCE);
      shift(tDiffPos, true);
   }

   public void shift(Vector2 distance, bool bAnimate = false)
   {
      if (bAnimate)
      {
         if (bAnimating == false)
            bAnimating = true;
         else
            return;  // block other animations
      }

      float tErrorOffset = 0.1f;

      Vector2 tBoundarySize = Utils.getBoundarySize(this);
      // Example: boundary width 10, totalWidth 30, overallDiffPos.x -18, distance.x -5 gives
      // 10+18+5 = 33 > 30.1, so distance.x becomes -(30.1-10-18) = -2.1 and the offset stops at
      // -20.1. A move that would make the offset positive is cut to bring it back to exactly 0.
      if (bHorizontal && totalWidth > tBoundarySize.x)
      {
         if (tBoundarySize.x - overallDiffPos.x - distance.x > totalWidth + tErrorOffset)
         {
            distance.x = -(totalWidth + tErrorOffset - tBoundarySize.x + overallDiffPos.x);
         }
         else if (-overallDiffPos.x - distance.x < 0)
         {
            distance.x = -overallDiffPos.x;
         }
      }
      else
         distance.x = 0;

      if (bVertical && totalHeight > tBoundarySize.y)
      {
         if (tBoundarySize.y - overallDiffPos.y - distance.y > totalHeight + tErrorOffset)
         {
            distance.y = -(totalHeight + tErrorOffset - tBoundarySize.y + overallDiffPos.y);
         }
         else if (-overallDiffPos.y - distance.y < 0)
         {
            distance.y = -overallDiffPos.y;
         }
      }
      else
         distance.y = 0;

      // When clamping leaves nothing to move, the animation lock is released without calling
      // onShift.
      if (distance.x != 0 || distance.y != 0)
      {
         overallDiffPos += distance;

         Vector2 tPos = transform.position;
         tPos += distance;

         if (bAnimate)
         {
            // The lock is held until the 0.3 s tween ends; onShift then gets the clamped distance,
            // while overallDiffPos was already updated before the move.
            transform.DOMove(tPos, 0.3f).OnComplete(() =>
               {
                  bAnimating = false;

                  if (onShift != null)
                     onShift(distance);
               });
         }
         else
         {
            transform.position = tPos;

            bAnimating = false;

            if (onShift != null)
               onShift(distance);
         }
      }
      else
      {
         bAnimating = false;
      }
   }

   public bool isAnimating()
   {
      return bAnimating;
   }

   public Vector2 getOverallDiffPos()
   {
      return overallDiffPos;
   }

   public void resetOverallDiffPos()
   {
      overallDiffPos = Vector2.zero;
   }
}
