/*
 * Attaches a Quest data object to a game object.
 */
using UnityEngine;

public class QuestObject : MonoBehaviour {
    public Quest dataobj;
}
