// Stand-in for DigitalRuby.ThunderAndLightning's LightningBoltPrefabScriptBase (lightning effect; nothing is drawn here).
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
	/// <summary>A lightning bolt effect; Trigger records the last bolt's end points.</summary>
	public class LightningBoltPrefabScriptBase : MonoBehaviour
	{
		public Vector3 lastStart;
		public Vector3 lastEnd;

		public void Trigger(Vector3 start, Vector3 end)
		{
			lastStart = start;
			lastEnd = end;
		}
	}
}
