using UnityEngine;

public class ExitArea : TriggerableObject
{
	/// <summary>
	/// Pauses the adventure and asks for confirmation; the text warns when enemies remain.
	/// </summary>
	protected override void OnTrigger (GameObject trigger)
	{
		SoundManager.play("popup_dialog");
		string yourMonsterAreSafeStr = "S_CONFIRM_LEAVE_TERRITORY";
		if (!adventureScene.isAllEnemiesDead())
		{
			yourMonsterAreSafeStr = "S_CONFIRM_LEAVE_TERRITORY_NOT_CLEARED";
		}

		adventureScene.pause();
		adventureScene.updatePauseButton(false);
		adventureScene.confirm(yourMonsterAreSafeStr, confirmedOk, confirmedCancel);
	}

	private void confirmedOk()
	{
		adventureScene.processShowResult();
		if (TempData.instance.currLand != null)
		{
			int landIdx = TempData.instance.currLand.index;
			// The next land unlocks only for an index above 0 with every enemy dead, and never lowers the
			// unlocked index; currLand is cleared either way.
			if (landIdx > 0 && adventureScene.isAllEnemiesDead() && landIdx+1 > GameData.instance.unlockedLandIndex)
			{
				GameData.instance.unlockedLandIndex = landIdx+1;
				MyObject.log("unlock next territory: " + (landIdx+1));
			}
			TempData.instance.currLand = null;
		}
	}
	
	private void confirmedCancel()
	{
		adventureScene.resume(false);
		adventureScene.updatePauseButton(true);
		// Re-arms the trigger so walking into the exit again asks again.
		pauseTrigger();
	}
}
