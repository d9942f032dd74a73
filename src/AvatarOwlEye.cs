/*
 * Moves one owl eye's iris toward the avatar's pupil target and blinks both lids. The iris shifts
 * by 1/80 of the world offset in local X and Z, capped at 0.1 units, so a target 40 units to the
 * right already gives the full 0.1. The first blink starts at 3 s and later ones every 5 s; the
 * lids rotate 50 degrees about X at 220 degrees per second and back, about 0.23 s each way.
 */
using UnityEngine;

public class AvatarOwlEye : MonoBehaviour
{
	[SerializeField]
	private AvatarInterface avatar;
	public GameObject iris;
	public GameObject lidUpper;
	public GameObject lidLower;

	private float blinkCounterMax = 50;
	private float blinkSpeed = 220;
	private float blinkDirection = -1;
	private float blinkCounter = 0;
	private float nextBlink = 3;
	private Vector3 irisStartPos;
	private Vector3 lidUpperStartRot;
	private Vector3 lidLowerStartRot;

	private void Awake()
	{
		irisStartPos = iris.transform.localPosition;
		lidUpperStartRot = lidUpper.transform.localRotation.eulerAngles;
		lidLowerStartRot = lidLower.transform.localRotation.eulerAngles;
	}

	private void Update()
	{
		Vector2 pos = avatar.GetNearestPOIForPupils();

		float x = ((pos.x - transform.position.x) / 80f);
		float y = -((pos.y - transform.position.y) / 80f);

		iris.transform.localPosition = irisStartPos + Vector3.ClampMagnitude(new Vector3(x, 0, y), 0.1f);

		bool blinkUpdate = false;

		if(blinkDirection > 0 && blinkCounter < blinkCounterMax)
		{
			blinkCounter += Time.deltaTime * blinkSpeed;

			if(blinkCounter >= blinkCounterMax)
			{
				blinkCounter = blinkCounterMax;
				blinkDirection = -1;
			}

			blinkUpdate = true;
		}
		else if(blinkDirection < 0 && blinkCounter > 0)
		{
			blinkCounter -= Time.deltaTime * blinkSpeed;
			if(blinkCounter < 0)
				blinkCounter = 0;
			blinkUpdate = true;
		}

		// Lids are only rewritten while moving, which leaves them at their start rotation between
		// blinks.
		if(blinkUpdate)
		{
			lidUpper.transform.localRotation = Quaternion.Euler(lidUpperStartRot + new Vector3(blinkCounter, 0, 0));
			lidLower.transform.localRotation = Quaternion.Euler(lidLowerStartRot + new Vector3(blinkCounter, 0, 0));
		}

		nextBlink -= Time.deltaTime;
		if(nextBlink <= 0)
		{
			blinkDirection = 1;
			nextBlink = 5;
		}
	}
}
