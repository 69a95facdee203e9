/*
 * Marks armor sprites as an ItemSprite subtype with no added behavior.
 */
using UnityEngine;


public class ArmorSprite : ItemSprite
{

    #region constructors

    public ArmorSprite()
	{
	}

	#endregion

}
