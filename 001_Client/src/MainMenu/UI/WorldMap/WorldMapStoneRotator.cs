/*
 * Rotates the object about its local Z on a fixed 90° X tilt, using unscaled time so it keeps
 * moving while time is paused. With use360Rotate it spins steadily at 45°/s. Otherwise it swings
 * back and forth with acceleration toward random targets on alternating sides.
 */
using UnityEngine;

namespace Client.MainMenu.UI.WorldMap
{
	public sealed class WorldMapStoneRotator : MonoBehaviour
	{
		public bool use360Rotate;

		private float targetAngle;

		private float delayTime;

		private const float Ac = 10f;

		private const float Dec = 15f;

		private const float MaxSpeed = 15f;

		private float currentSpeed;

		private float currentAngle;

		private void Update()
		{
			if (use360Rotate)
			{
				((Component)this).transform.Rotate(0f, 0f, -45f * Time.unscaledDeltaTime);
				return;
			}
			delayTime -= Time.unscaledDeltaTime;
			if (delayTime <= 0f)
			{
				delayTime = Random.Range(0.5f, 1.5f);
				// The target is truncated before taking its sign, so a target between -1 and 1
				// counts as positive. The next target is then 30–45° on the opposite side.
				int targetSign = System.Math.Sign((int)targetAngle);
				if (targetSign == 0)
				{
					targetSign = 1;
				}
				targetAngle = Random.Range(30f * -targetSign, 45f * -targetSign);
			}
			// Within 1° of the target, speed is left unchanged and the stone coasts on it.
			if (Mathf.Abs(currentAngle - targetAngle) >= 1f)
			{
				if (targetAngle > currentAngle)
				{
					// If still moving away from the target, it brakes at 15°/s² instead of
					// accelerating at 10, and the speed stays within ±15°/s.
					currentSpeed = ((!(currentSpeed < 0f)) ? (currentSpeed + Time.unscaledDeltaTime * 10f) : (currentSpeed + Time.unscaledDeltaTime * 15f));
					currentSpeed = Mathf.Clamp(currentSpeed, -15f, 15f);
				}
				else
				{
					currentSpeed = ((!(currentSpeed > 0f)) ? (currentSpeed - Time.unscaledDeltaTime * 10f) : (currentSpeed - Time.unscaledDeltaTime * 15f));
					currentSpeed = Mathf.Clamp(currentSpeed, -15f, 15f);
				}
			}
			currentAngle += currentSpeed * Time.unscaledDeltaTime;
			((Component)this).transform.rotation = Quaternion.Euler(90f, 0f, currentAngle);
		}
	}
}
