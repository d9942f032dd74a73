/*
 * Makes the owl's torso breathe and its shoulders roll. Each frame the torso's X and Z scale add a
 * sine of amplitude 0.045, clipped to ±0.04, with a cycle of about 5.2 s. The shoulders turn in
 * opposite Z directions by a 6-degree sine, clipped to ±5, with a cycle of about 10.5 s. Scale
 * sets the base that the breathing adds to, so a change to it persists.
 */
using UnityEngine;

public class AvatarOwlBody : MonoBehaviour
{
	[SerializeField]
	private GameObject shoulderLeft;
	[SerializeField]
	private GameObject shoulderRight;
#pragma warning disable IDE0044 // Modifizierer "readonly" hinzufügen
	private float breathSpeed = 1.2f;
	private float shoulderRotationSpeed = 0.6f;
#pragma warning restore IDE0044 // Modifizierer "readonly" hinzufügen
	public Vector3 Scale
	{
		get
		{
			return startScale;
		}
		set
		{
			startScale = value;
		}
	}

	private Vector3 startScale;
	private Vector3 startRotationShoulderLeft;
	private Vector3 startRotationShoulderRight;
	private float scaleCounter = 0;
	private float shoulderRotationCounter = 0;

	private void Awake()
	{
		startScale = transform.localScale;
		startRotationShoulderLeft = shoulderLeft.transform.localRotation.eulerAngles;
		startRotationShoulderRight = shoulderRight.transform.localRotation.eulerAngles;
	}

	private void Update()
	{
		scaleCounter += Time.deltaTime * breathSpeed;
		// Clipping below the sine's peak flattens the top and bottom of each breath.
		float scale = Mathf.Max(-0.04f, Mathf.Min(0.04f, Mathf.Sin(scaleCounter) * 0.045f));
		shoulderRotationCounter += Time.deltaTime * shoulderRotationSpeed;
		float shoulderRotation = Mathf.Max(-5f, Mathf.Min(5f, Mathf.Sin(shoulderRotationCounter) * 6f));
		transform.localScale = startScale + new Vector3(scale, 0, scale);
		shoulderLeft.transform.localRotation = Quaternion.Euler(startRotationShoulderLeft + new Vector3(0, 0, shoulderRotation));
		shoulderRight.transform.localRotation = Quaternion.Euler(startRotationShoulderRight - new Vector3(0, 0, shoulderRotation));
	}
}
