/*
 * Pairs one Item with selected, locked and learned-prototype flags.
 */
using UnityEngine;

public class ItemBlock : MonoBehaviour
{
	public Item dataobj;
	public bool bSelected;
	public bool bLocked;
	public bool bLearnedPrototype;
}
