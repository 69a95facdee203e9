/*
 * Moves the camera so a target Transform ends up at the viewport center, or toward a fixed
 * targetPosition when no target is set. In frame mode Update eases there with SmoothDamp. When
 * bHandleByPeriod is true at Awake, Update does nothing and a coroutine starts a DOTween move
 * every periodCallInterval seconds instead.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// - It can be attached to a camera that follows a specified target, or it handles by the period call
/// - Use "targetPosition" to specify camera's destination
/// </summary>
public class SmoothCamera2D : MonoBehaviour
{
   public bool bHandleByPeriod = false;   // use period call for handling

   public Transform target;
   public float dampTime = 0.15f;
   private Vector3 velocity = Vector3.zero;
   public Vector3 targetPosition = Vector3.zero;   // this target position is used only when there is no target
   protected IEnumerator periodCallCoroutine = null;
   public float periodCallInterval = 0.15f;

   void Awake()
   {
      if (bHandleByPeriod)
         startPeriodCall();
   }

   void Update()
   {
      if (bHandleByPeriod)
         return;

      if (target)
      {
         Vector3 point = GetComponent<Camera>().WorldToViewportPoint(target.position);

         // The world point at the viewport center, taken at the target's depth, is subtracted from
         // the target position, giving how far the camera must move to center the target.
         Vector3 delta = target.position - GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, point.z));

         Vector3 destination = transform.position + delta;
         transform.position = Vector3.SmoothDamp(transform.position, destination, ref velocity, dampTime);
      }
      else
      {
         // A targetPosition with both x and y at 0 counts as unset here.
         if (targetPosition.x != 0 || targetPosition.y != 0)
         {
            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, dampTime);
         }
      }
   }

   public void startPeriodCall()
   {
      stopPeriodCall();

      // The interval is captured when the coroutine starts; a later change to periodCallInterval
      // needs another startPeriodCall.
      periodCallCoroutine = processPeriodCall(periodCallInterval);
      StartCoroutine(periodCallCoroutine);
   }

   public void stopPeriodCall()
   {
      if (periodCallCoroutine != null)
      {
         StopCoroutine(periodCallCoroutine);
         periodCallCoroutine = null;
      }
   }

   IEnumerator processPeriodCall(float interval)
   {
      while (true)
      {
         yield return new WaitForSeconds(interval);

         if (target)
         {
            Vector3 point = GetComponent<Camera>().WorldToViewportPoint(target.position);

            Vector3 delta = target.position - GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, point.z));

            Vector3 destination = transform.position + delta;
            transform.DOKill();
            // Tween length equals the wait, so linear moves chain back to back; DOKill first drops
            // any unfinished move.
            transform.DOMove(destination, interval).SetEase(Ease.Linear);
         }
         else
         {
            // This path moves only when both x and y are nonzero.
            if (targetPosition.x != 0 && targetPosition.y != 0)
            {
               transform.DOKill();
               transform.DOMove(targetPosition, 0.2f);
            }
         }
      }
   }
}
