/*
 * Keeps the two owl eyes symmetric: setting EyeDistance moves the right eye by half the change,
 * clamps its X to 0.18 to 0.2425 and mirrors the left eye to the negative X.
 */
using UnityEngine;

public class AvatarOwlEyes : MonoBehaviour
{
	[SerializeField]
	private AvatarOwlEye leftEye;
	[SerializeField]
	private AvatarOwlEye rightEye;

	private float eyeDistance = 0.36f;

	public float EyeDistance
	{
		get
		{
			return eyeDistance;
		}
		set
		{
			float calcDist = (value - eyeDistance) / 2f; // Calc distance we need to move. Use half of it on each eye.
			Vector3 rightEyePos = rightEye.transform.localPosition;
			rightEye.transform.localPosition = new Vector3(Mathf.Min(0.2425f, Mathf.Max(0.18f, (rightEyePos.x + calcDist))), rightEyePos.y, rightEyePos.z);
			leftEye.transform.localPosition = new Vector3(-rightEye.transform.localPosition.x, rightEyePos.y, rightEyePos.z);

			// Stores the requested value even when the clamp held the eye back.
			eyeDistance = value;
		}
	}
}
