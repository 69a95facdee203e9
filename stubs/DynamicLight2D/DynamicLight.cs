// Stand-in for the DynamicLight2D plug-in's DynamicLight component (2D light; nothing is drawn here).
using UnityEngine;

namespace DynamicLight2D
{
	/// <summary>A 2D light; it keeps its radius (in world units) for whatever reads it.</summary>
	public class DynamicLight : MonoBehaviour
	{
		public float LightRadius;
	}
}
