/*
 * Animates the frog's throat bubble between random pauses and registers the frog model, then the
 * bubble, for colouring. After a pause the bubble counter drops from π at 2 per second. The Y
 * scale rises from near zero to full in about 0.4 s, holds for about 0.4 s, then shrinks back over
 * about 0.8 s.
 */
using UnityEngine;

public class AvatarFrogController : AvatarInterface
{
	[SerializeField]
	private Transform frogModel;
	[SerializeField]
	private Transform frogBubble;
	private float randomCounterMax = 1.2f;
	private float randomCounter = 0;
	private float bubbleCounterMax = Mathf.PI;
	private float bubbleCounter = 0;
	private float halfPi = Mathf.PI / 2f;
	private float threeQuarterPi = (3f / 4f) * Mathf.PI;
	private float bubbleDefaultYScale;

	private void Awake()
	{
		avatarType = System.Enum.GetName(typeof(AvatarType), AvatarType.FROG);
		defaultScale = 1f;
		bubbleDefaultYScale = frogBubble.localScale.y;
		randomCounter += Random.Range(0f, randomCounterMax); // We should not be ready for full speed immediately.

		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		RegisterMaterial(frogModel);
		RegisterMaterial(frogBubble);
	}

	private void Update()
	{
		if(bubbleCounter > 0)
		{
			bubbleCounter -= Time.deltaTime * 2;

			if(bubbleCounter <= 0)
			{
				randomCounter = 0;
				bubbleCounter = 0;
			}

			// The 0.001 offset keeps the Y scale above zero when the sine reaches 0.
			float scale = Mathf.Sin(bubbleCounter > halfPi ? (bubbleCounter > threeQuarterPi ? ((Mathf.PI - bubbleCounter) * 2) : halfPi) : bubbleCounter) * bubbleDefaultYScale + 0.001f;
			frogBubble.localScale = new Vector3(frogBubble.localScale.x, scale, frogBubble.localScale.z);
		}
		else if(randomCounter <= randomCounterMax)
		{
			// Each frame adds between half and all of deltaTime, so a full pause takes 1.2 to 2.4
			// s.
			randomCounter += Random.Range(Time.deltaTime / 2, Time.deltaTime);

			if(randomCounter > randomCounterMax)
				bubbleCounter = bubbleCounterMax;
		}
	}
}
