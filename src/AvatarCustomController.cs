/*
 * Registers a material from every child renderer for colouring at half default scale, without
 * setting the avatar type here.
 */
using UnityEngine;

public class AvatarCustomController : AvatarInterface
{
	private void Awake()
	{
		defaultScale = 0.5f;
		RegisterMaterials();
	}

	private void RegisterMaterials()
	{
		foreach(Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			RegisterMaterial(renderer);
		}
	}
}
