/*
 * Sets up the owl avatar and makes it stand up now and then. Awake tags the type, picks a small
 * default scale, caches the body and eye helpers and registers thirteen materials in a fixed order
 * that the hue-shift exclusions rely on. Update waits a random 20 to 40 s, then lifts the upper
 * body by up to 0.15 units and lowers it again over about 6.3 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarOwlController : AvatarInterface
{
#pragma warning disable CS0649 // Feld niemals zugewiesen; wird immer der Standardwert "null" sein
	[SerializeField]
	private GameObject upperBody;
	[SerializeField]
	private GameObject torso;
	[SerializeField]
	private GameObject neck;
	[SerializeField]
	private GameObject head;
	[SerializeField]
	private GameObject feathers;
	[SerializeField]
	private GameObject eyeBrowns;
	[SerializeField]
	private GameObject eyes;
	[SerializeField]
	private GameObject beak;
	[SerializeField]
	private GameObject feet;
#pragma warning restore CS0649 // Feld niemals zugewiesen; wird immer der Standardwert "null" sein

	private float randomCounterMax = 20f;
	private float randomCounter = 0f;
	private float standUpCounterMax = Mathf.PI;
	private float standUpCounter = 0f;
	private Vector3 upperBodyStartPos;
	private AvatarOwlBody bodyController;
	private AvatarOwlEyes eyesController;

	private void Awake()
	{
		avatarType = System.Enum.GetName(typeof(AvatarType), AvatarType.OWL);
		defaultScale = 0.15f;
		// Traced against the numbered registrations below: 2 and 3 (torso front and buttocks)
		// share a hue, as do 5 and 6 (the eyes) and 7 through 10 (the blinkers).
		noColorShiftAfterMaterialIndex = new List<int>() { 2, 5, 7, 8, 9 };

		// Stand-up offsets are added to this start position so they never accumulate.
		upperBodyStartPos = upperBody.transform.localPosition;
		bodyController = torso.GetComponent<AvatarOwlBody>();
		eyesController = eyes.GetComponent<AvatarOwlEyes>();

		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		RegisterMaterial(torso); // index 1

		// The GetChild paths depend on the prefab's child order; reordering children changes which
		// renderers land at which index.
		RegisterMaterial(torso.transform.GetChild(0).GetChild(0)); // index 2 - Torso front
		RegisterMaterial(torso.transform.GetChild(1).GetChild(0)); // index 3 - Torso buttocks

		RegisterMaterial(head); // index 4

		Transform eyeL = eyes.transform.GetChild(0).GetChild(0);
		Transform eyeR = eyes.transform.GetChild(1).GetChild(0);
		RegisterMaterial(eyeL); // index 5 - Left eye
		RegisterMaterial(eyeR); // index 6 - Right eye
		RegisterMaterial(eyeL.GetChild(2)); // index 7 - blinker upper left
		RegisterMaterial(eyeL.GetChild(3)); // index 8 - blinker lower left
		RegisterMaterial(eyeR.GetChild(2)); // index 9 - blinker upper right
		RegisterMaterial(eyeR.GetChild(3)); // index 10 - blinker lower right

		Transform eyeBrownL = head.transform.GetChild(0);
		RegisterMaterial(eyeBrownL.GetChild(0)); // index 11 - eyebrown left
		RegisterMaterial(eyeBrownL.GetChild(1));  // index 12 - eyebrown middle
		RegisterMaterial(eyeBrownL.GetChild(2));// index 13 - eyebrown right
	}

	private void Update()
	{
		float jumpDist = 0;

		if(standUpCounter > 0)
		{
			standUpCounter -= Time.deltaTime / 2;

			if(standUpCounter <= 0)
			{
				randomCounter = 0;
				standUpCounter = 0;
			}

			// The sine exceeds 0.15 for almost the whole half wave, so the body rises quickly,
			// stays at 0.15 and drops near the end.
			jumpDist = Mathf.Min(0.15f, (Mathf.Sin(standUpCounter) * 1f));
		}
		else if(randomCounter <= randomCounterMax)
		{
			// Adding half to all of deltaTime per frame makes the 20-unit wait last 20 to 40 s.
			randomCounter += Random.Range(Time.deltaTime / 2f, Time.deltaTime);

			if(randomCounter > randomCounterMax)
				standUpCounter = standUpCounterMax;
		}

		// This is written every frame, so a jumpDist of 0 puts the upper body back at its start
		// between stand-ups.
		upperBody.transform.localPosition = upperBodyStartPos + new Vector3(0, jumpDist, 0);
	}

	public void OnAgeChanged()
	{
		float calcAge = 0;
		Camera.main.transform.Translate(new Vector3(0, calcAge * 1.6f, -calcAge * 4.25f)); // Compensate height by movement adjust and zoom out
		transform.Translate(new Vector3(0, calcAge * 1.35f, 0));

		bodyController.Scale += new Vector3(calcAge * 0.8f, calcAge, calcAge * 0.8f);

		neck.transform.Translate(new Vector3(0, calcAge * 1.25f, 0), transform);

		head.transform.localScale += new Vector3(calcAge * 0.8f, calcAge * 0.8f, calcAge * 0.8f);

		feathers.transform.localScale -= new Vector3(calcAge * 0.125f, calcAge * 0.125f, calcAge * 0.125f);

		eyeBrowns.transform.Translate(new Vector3(0, 0, -calcAge * 0.12f));
		eyeBrowns.transform.localScale += new Vector3(calcAge * 0.5f, calcAge * 0.5f, calcAge * 0.5f);

		eyes.transform.localScale -= new Vector3(calcAge * 0.1f, calcAge * 0.1f, calcAge * 0.1f);
		eyesController.EyeDistance = eyesController.EyeDistance + calcAge / 12;

		beak.transform.localScale += new Vector3(calcAge * 0.2f, calcAge * 0.5f, calcAge * 0.2f);

		feet.transform.Translate(new Vector3(0, -calcAge * 1.25f, 0), transform);

		feet.transform.localScale += new Vector3(0.65f * calcAge, 0.65f * calcAge, 0.65f * calcAge);
	}
}
