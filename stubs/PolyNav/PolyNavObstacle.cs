// Stand-in for PolyNav's PolyNavObstacle (a nav-mesh hole); agents here move in straight lines, so it only carries its enabled flag.
using UnityEngine;

namespace PolyNav
{
	/// <summary>Marks an object agents should walk around; the game switches it on and off through enabled.</summary>
	public class PolyNavObstacle : MonoBehaviour
	{
	}
}
