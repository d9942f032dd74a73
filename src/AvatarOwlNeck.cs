/*
 * Adds random sideways head tilts to the owl's neck: after 10 to 20 s it tilts left or right by up
 * to 35 degrees and back over about 6.3 s. Then base.Update combines the tilt with the look
 * rotation.
 */
using UnityEngine;

public class AvatarOwlNeck : AvatarNeck
{
#pragma warning disable IDE0044 // Modifizierer "readonly" hinzufügen
	private float randomCounterMax = 10f;
	private float randomCounter = 0;
	private float neckSideCounterMax = Mathf.PI;
	private float neckSideCounter = 0;
	private int neckSideDirection = 1;
#pragma warning restore IDE0044 // Modifizierer "readonly" hinzufügen

	protected override void Update()
	{
		// Reset each frame so the tilt is zero whenever no tilt is running.
		rotZ = 0;
		if(neckSideCounter > 0)
		{
			neckSideCounter -= Time.deltaTime / 2;

			if(neckSideCounter <= 0)
			{
				randomCounter = 0;
				neckSideCounter = 0;
			}

			rotZ = neckSideDirection * Mathf.Min(35f, Mathf.Sin(neckSideCounter) * 60f);
		}
		else if(randomCounter <= randomCounterMax)
		{
			randomCounter += Random.Range(Time.deltaTime / 2f, Time.deltaTime);

			if(randomCounter > randomCounterMax)
			{
				neckSideCounter = neckSideCounterMax;
				neckSideDirection = Random.Range(0f, 1f) > 0.5 ? 1 : -1;
			}
		}

		base.Update();
	}
}
