// Stand-in for PolyNav's PolyNavAgent (2D path-finding agent): moves straight to its destination, no nav-mesh.
using System;
using UnityEngine;

namespace PolyNav
{
	/// <summary>
	/// An agent whose path is the straight line from where it stands to its destination. Its path's
	/// points are the start and the destination: when a destination is set it raises
	/// OnNavigationStarted and then OnNavigationPointReached for the start point (nextPoint is then
	/// the destination); each frame it moves toward the destination at maxSpeed, and on arrival it
	/// stops there and raises OnDestinationReached.
	/// </summary>
	public class PolyNavAgent : MonoBehaviour
	{
		public float maxSpeed = 3.5f;

		public event Action OnNavigationStarted;
		public event Action OnDestinationReached;
		public event Action<Vector2> OnNavigationPointReached;
		public event Action OnDestinationInvalid;

		private bool moving;
		private Vector2 destination;

		public Vector2 position {
			get { return transform.position; }
		}

		/// <summary>The point the agent is heading to; its own position when it has no path.</summary>
		public Vector2 nextPoint {
			get { return moving ? destination : position; }
		}

		/// <summary>
		/// Starts moving to goal. A goal that cannot be reached (not a finite point, or the agent is
		/// disabled or inactive) raises OnDestinationInvalid and returns false.
		/// </summary>
		public bool SetDestination(Vector2 goal)
		{
			if (float.IsNaN(goal.x) || float.IsNaN(goal.y) || float.IsInfinity(goal.x) || float.IsInfinity(goal.y)
				|| !enabled || !gameObject.activeInHierarchy) {
				moving = false;
				if (OnDestinationInvalid != null) {
					OnDestinationInvalid();
				}
				return false;
			}
			Vector2 start = position;
			destination = goal;
			moving = true;
			if (OnNavigationStarted != null) {
				OnNavigationStarted();
			}
			if (moving && OnNavigationPointReached != null) {
				OnNavigationPointReached(start);
			}
			return true;
		}

		/// <summary>Drops the current path and stands still; no callback is raised.</summary>
		public void Stop()
		{
			moving = false;
		}

		private void Update()
		{
			if (!moving) {
				return;
			}
			Vector3 pos = transform.position;
			float dx = destination.x - pos.x;
			float dy = destination.y - pos.y;
			float distance = (float)Math.Sqrt(dx * dx + dy * dy);
			float step = maxSpeed * Time.deltaTime;
			if (step >= distance) {
				transform.position = new Vector3(destination.x, destination.y, pos.z);
				moving = false;
				if (OnDestinationReached != null) {
					OnDestinationReached();
				}
				return;
			}
			transform.position = new Vector3(pos.x + dx / distance * step, pos.y + dy / distance * step, pos.z);
		}
	}
}
