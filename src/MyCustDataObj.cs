/*
 * A component that only holds spare numbers and strings attached to an object.
 */
using UnityEngine;

public class MyCustDataObj : MonoBehaviour
{
	public int number;
	public int number2;
	public int number3;
	public int number4;
	public string text;
	public string text2;
}
