using UnityEngine;
using System.Collections;

/// <summary>
/// A held weapon or tool that swings (Waving, rotating around its anchor by waveAngle) or jabs
/// (Shaking). startAnimation repeats the motion, calling back at the end of each one, until
/// stopAnimation.
/// </summary>
public class WeaponSprite : ItemSprite
{
	public enum AnimationType {
		Unknown = 0,
		Waving,
		Shaking,
	}

	public delegate void AnimationDelegate(WeaponSprite sender);

	public const float DEFAULT_WAVE_ANGLE = 60f;
	public const float SHAKE_DISTANCE = 0.15f;

	public AnimationType animType = AnimationType.Waving;
	public float waveAngle = DEFAULT_WAVE_ANGLE;
	public Vector2 waveAnchorOffset = Vector2.zero;

	private bool bFaceRight;
	private bool bAnimating;
	private int animId;
	private Vector3 orgLocalPos;
	private Quaternion orgLocalRotation;
	private bool bPoseSaved;

	/// <summary>
	/// Daggers and spears jab; everything else swings.
	/// </summary>
	public virtual void init(bool bFaceRight = false)
	{
		Weapon weapon = dataobj as Weapon;
		if (weapon != null && (weapon.type == Weapon.Type.Dagger || weapon.type == Weapon.Type.Spear))
		{
			animType = AnimationType.Shaking;
		}
		else
		{
			animType = AnimationType.Waving;
		}
		initOffset(bFaceRight);
		initWaveAnchorOffset();
	}

	/// <summary>
	/// In the left hand of the holder, a little above its feet.
	/// </summary>
	public virtual void initOffset(bool bFaceRight = false)
	{
		this.bFaceRight = bFaceRight;
		offsetX = -0.45f;
		offsetY = 0.6f;
	}

	/// <summary>
	/// The swing turns around the grip, a little below the sprite's centre.
	/// </summary>
	public virtual void initWaveAnchorOffset()
	{
		waveAnchorOffset.x = 0f;
		waveAnchorOffset.y = -0.15f;
	}

	protected virtual void onAnimStart()
	{
		orgLocalPos = transform.localPosition;
		orgLocalRotation = transform.localRotation;
		bPoseSaved = true;
	}

	protected virtual void onAnimFinish()
	{
		restorePose();
	}

	private void restorePose()
	{
		if (bPoseSaved)
		{
			transform.localPosition = orgLocalPos;
			transform.localRotation = orgLocalRotation;
			bPoseSaved = false;
		}
	}

	public void startAnimation(float duration, AnimationDelegate callback, float delay = 0f)
	{
		stopAnimation();
		bAnimating = true;
		animId++;
		StartCoroutine(processAnimation(animId, duration, callback, delay));
	}

	public void stopAnimation()
	{
		if (bAnimating)
		{
			bAnimating = false;
			restorePose();
		}
	}

	private bool isRunning(int id)
	{
		return bAnimating && id == animId && this != null;
	}

	private IEnumerator processAnimation(int id, float duration, AnimationDelegate callback, float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		float half = (duration > 0f) ? duration / 2f : 0.01f;
		while (isRunning(id))
		{
			onAnimStart();
			float elapsed = 0f;
			while (elapsed < half * 2f && isRunning(id))
			{
				elapsed += Time.deltaTime;
				// 0 -> 1 in the first half, back to 0 in the second
				float progress = (elapsed < half) ? elapsed / half : Mathf.Clamp01((half * 2f - elapsed) / half);
				applyPose(progress);
				yield return null;
			}
			if (!isRunning(id))
			{
				yield break;
			}
			onAnimFinish();
			if (callback != null)
			{
				callback(this);
			}
		}
	}

	private void applyPose(float progress)
	{
		// the swing goes forward: to the left when facing left, to the right when facing right
		float dir = bFaceRight ? -1f : 1f;
		if (animType == AnimationType.Waving)
		{
			float angle = dir * waveAngle * progress;
			float rad = angle * Mathf.Deg2Rad;
			// rotate the item around its anchor rather than its centre
			float ax = -waveAnchorOffset.x;
			float ay = -waveAnchorOffset.y;
			float rx = ax * Mathf.Cos(rad) - ay * Mathf.Sin(rad);
			float ry = ax * Mathf.Sin(rad) + ay * Mathf.Cos(rad);
			transform.localPosition = orgLocalPos + new Vector3(waveAnchorOffset.x + rx, waveAnchorOffset.y + ry, 0f);
			transform.localRotation = orgLocalRotation * Quaternion.Euler(0f, 0f, angle);
		}
		else if (animType == AnimationType.Shaking)
		{
			transform.localPosition = orgLocalPos + new Vector3(-dir * SHAKE_DISTANCE * progress, 0f, 0f);
		}
	}
}
