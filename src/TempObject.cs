using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// used to alert to destroy the object
/// ex: 1- editor can see this script that testing object, it should be destroy and not include into the game
///     2- when changing scene, all objects with this script should be destroyed
/// </summary>
public class TempObject : MonoBehaviour
{
	/// <summary>
	/// Called each frame when set: MyHttpRequest, not a MonoBehaviour, counts its timeout here.
	/// </summary>
	public System.Action updateCB;

	/// <summary>
	/// Start has no behaviour; without updateCB the component only acts as a tag on its object.
	/// </summary>
	void Start()
	{
	}

   void Update()
   {
      if (updateCB != null) updateCB();
   }
}
