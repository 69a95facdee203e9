// Stand-in for UnityEngine.UI.Extensions' UIPolygon (a UI graphic drawing a regular polygon, used as a radar chart; nothing is drawn here).
namespace UnityEngine.UI.Extensions
{
	/// <summary>
	/// A polygon graphic: vertex i lies at VerticesDistances[i] (0..1) of the radius along its axis.
	/// It keeps the distances and the colour for whatever reads them.
	/// </summary>
	public class UIPolygon : Graphic
	{
		/// <summary>One distance per side; the game's charts have eight axes.</summary>
		public float[] VerticesDistances = new float[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };
	}
}
