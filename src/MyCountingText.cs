/*
 * Animates a number in the text component on this object, counting up from zero and playing a
 * sound on each step. startCounting works out a step size and tick interval from the target and
 * duration, then starts the process coroutine. bProcessing blocks a second start until the
 * coroutine has shown the final value and run the callback.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class MyCountingText : MonoBehaviour
{
	public delegate void OnFinishDelegate();
	OnFinishDelegate onFinishCB;

	int number;
	int endNumber;

	int incrNum = 1;
	float interval = 0.01f;

	bool bProcessing = false;

	public void startCounting(int endNumber, float duration, OnFinishDelegate callback = null)
	{
		if (bProcessing == false) {
			number = 0;
			this.endNumber = endNumber;

			bProcessing = true;

			onFinishCB = callback;

			// Larger targets tick faster: up to 10 uses 0.1 s, up to 100 uses 0.05 s, and anything
			// above uses 0.01 s.
			if (endNumber <= 10)
				interval = 0.1f;
			else if (endNumber <= 100) {
				interval = 0.05f;
			} else {
				interval = 0.01f;
			}

			// For example, a target of 50 over 1 s gives interval 0.05, 20 iterations and incrNum
			// 2. A target of 5 over 0.05 s gives 0 iterations, raised to 1, so incrNum is 5.
			int iteration = (int)(duration / interval);
			if (iteration < 1)
				iteration = 1;
			incrNum = endNumber / iteration;
			if (incrNum < 1)
				incrNum = 1;

			StartCoroutine (process ());
		} else {
			Utils.logWarning ("still runnning...");
		}

	}

	IEnumerator process()
	{
		// The loop stops one step short of the target and the exact endNumber is written below.
		// With incrNum 2 and target 50 the display reaches 48, then 50. With incrNum 5 and target
		// 5 the loop is skipped.
		while (number < endNumber-incrNum ) {
			number += incrNum;
			SoundManager.play("counting");
			Utils.changeText (this, number.ToString ());
			yield return new WaitForSeconds (interval);
		}

		SoundManager.play("counting");
		Utils.changeText (this, endNumber.ToString ());
		if (onFinishCB != null) {
			onFinishCB ();
		}

		bProcessing = false;

		yield return null;
	}
}
