/*
 * Static helpers for transitions: normalized progress, a smoothed form of it, and a size
 * conversion.
 */
using UnityEngine;

public class SMTransitionUtils {
	public static float SmoothProgress(float startOffset, float duration, float time) {
		return Mathf.SmoothStep(0f, 1f, SMTransitionUtils.Progress(startOffset, duration, time));
	}
	
	public static float Progress(float startOffset, float duration, float time) {
        // With startOffset 1, duration 2 and time 2, the result is Clamp(1, 0, 2) / 2 = 0.5.
        return Mathf.Clamp(time-startOffset, 0.0f, duration) / duration;
	}
	
	public static int ToAbsoluteSize(float value, int maxSize) {
        // Values up to 1 are fractions of maxSize: 0.5 with 200 gives 100.
        if (value <= 1.0f) {
			value = maxSize * value;
		}
        return (int) Mathf.Clamp(Mathf.Floor(value), 0.0f, maxSize);
	}
}
