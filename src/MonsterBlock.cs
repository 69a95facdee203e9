using UnityEngine;

/// <summary>
/// Data holder for one monster slot in a list, with its selected and locked flags.
/// </summary>
public class MonsterBlock : MonoBehaviour
{
	public Monster dataobj;
	public bool bSelected;
	public bool bLocked;
}
