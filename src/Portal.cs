using UnityEngine;

/// <summary>
/// Pauses the adventure and asks whether to enter the secret world.
/// </summary>
public class Portal : TriggerableObject {
    protected override void OnTrigger(GameObject trigger) {
        SoundManager.play("popup_dialog");
        adventureScene.pause();
        adventureScene.updatePauseButton(false);
        adventureScene.confirm("S_CONFIRM_ENTER_PORTAL", confirmedOk, confirmedCancel);
    }

    void confirmedOk() {
        adventureScene.enterSecretWorld();
    }

    void confirmedCancel() {
        adventureScene.resume(false);
        // On cancel, play resumes before the trigger is paused, so the player can leave without
        // being asked again at once.
        adventureScene.updatePauseButton(true);
        //..if portal trigger has been consumed,
        //  then don't make it trigger right away.
        pauseTrigger();
    }
}
