/*
 * Makes an ear flick now and then: it holds still for a random 20 to 50 seconds, then swings once
 * along the wobble direction and back before drawing a new wait. The swing is the positive half of
 * a sine, so at 17 radians per second and strength 50 it peaks at 50 degrees and lasts about 0.18
 * s.
 */
using UnityEngine;

public class AvatarEar : MonoBehaviour
{
	[SerializeField]
#pragma warning disable IDE0044 // Modifizierer "readonly" hinzufügen
	private Vector3 wobbleDir = new Vector3(0, 1, 0);
	[SerializeField]
	private float wobbleStrength = 50f;
	[SerializeField]
	private float wobbleSpeed = 17f;

	// How long should the ear keep still.
	[SerializeField]
	private float countToBase = 20;
	[SerializeField]
	private float countToVariance = 30;
#pragma warning restore IDE0044 // Modifizierer "readonly" hinzufügen
	[SerializeField]
	private float counter = 0;

	private float countTo = 20;
	private float wobble;
	private float rot;
	private Vector3 startRot;

	private void Awake()
	{
		startRot = transform.localEulerAngles;
		ResetEar();
	}

	protected virtual void Update()
	{
		if(counter >= countTo)
		{
			wobble += Time.deltaTime * wobbleSpeed;
			rot = Mathf.Sin(wobble);

			if(rot >= 0)
			{
				transform.localEulerAngles = startRot + wobbleDir * rot * wobbleStrength;
			}
			else
			{
				// A negative sine means the half swing is over, so the ear snaps back and a new
				// wait is drawn.
				ResetEar();
			}
		}
		else
		{
			counter += Time.deltaTime;
		}
	}

	private void ResetEar()
	{
		transform.localEulerAngles = startRot;
		counter = 0;
		wobble = 0;
		countTo = countToBase + Random.Range(0, countToVariance);
	}

	public Vector3 GetWobbleDir()
	{
		return wobbleDir;
	}

	public void SetWobbleDir(Vector3 wobbleDir)
	{
		this.wobbleDir = wobbleDir;
	}
}
