/*
 * Animates the dog avatar's panting and sets up its colouring. Awake tags the type and registers
 * torso, neck and head in that colour order. Update cycles between a wait of about 0.01 s and one
 * tongue stroke. In a stroke a counter falls from π at 25 per second, so it lasts about 0.13 s and
 * pushes the tongue up to 0.001 units forward and down.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarDogController : AvatarInterface
{
	[SerializeField]
	private GameObject torso;
	[SerializeField]
	private GameObject neck;
	[SerializeField]
	private GameObject head;
	[SerializeField]
	private GameObject tongue;
	[SerializeField]
	private GameObject nose;

	[SerializeField]
#pragma warning disable IDE0044 // Modifizierer "readonly" hinzufügen
	private float pantDistance = 0.001f;
	[SerializeField]
	private float pantSpeed = 25f;
#pragma warning restore IDE0044 // Modifizierer "readonly" hinzufügen

	private float randomCounterMax = 0.01f;
	private float randomCounter = 0;
	private float tongueOutCounterMax = Mathf.PI;
	private float tongueOutCounter = 0;

	private void Awake()
	{
		avatarType = System.Enum.GetName(typeof(AvatarType), AvatarType.DOG);
		defaultScale = 1f;
		// Colour indices start at 1 and only 2, the neck, is registered here, so the torso shifts
		// the hue by 0.01 but the head keeps the neck's hue.
		noColorShiftAfterMaterialIndex = new List<int>() { 2, 5, 7, 8, 9 };

		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		RegisterMaterial(torso);
		RegisterMaterial(neck);
		RegisterMaterial(head);
	}

	private void Update()
	{
		float dist = 0;

		if(tongueOutCounter > 0)
		{
			tongueOutCounter -= Time.deltaTime * pantSpeed;

			if(tongueOutCounter <= 0)
			{
				randomCounter = 0;
				tongueOutCounter = 0;
			}

			dist = Mathf.Sin(tongueOutCounter) * pantDistance;
		}
		else if(randomCounter <= randomCounterMax)
		{
			randomCounter += Time.deltaTime;

			if(randomCounter > randomCounterMax)
				tongueOutCounter = tongueOutCounterMax;
		}

		tongue.transform.localPosition = new Vector3(0, -dist, dist);
	}
}
