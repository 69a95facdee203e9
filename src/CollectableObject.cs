using UnityEngine;

/// <summary>
/// Base of the things a creature picks up by touching them (gold, gems, materials, items...).
/// Triggering collects the object once and removes it from the scene.
/// </summary>
public abstract class CollectableObject : TriggerableObject
{
	protected abstract void OnCollect();

	protected override void OnTrigger(GameObject trigger)
	{
		// The flag is cleared first so a second overlap in the same frame cannot collect it again.
		setTriggerFlag(false);
		OnCollect();
		Destroy(gameObject);
	}
}
