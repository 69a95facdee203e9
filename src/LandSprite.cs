using UnityEngine;

/// <summary>
/// A land on the world map. landIndex is the index of the land it shows, which MapScene uses to
/// find the sprites of one land.
/// </summary>
public class LandSprite : MonoBehaviour
{
	public int landIndex;
}
