/*
 * Advances its assigned bone once per Unity frame; with no bone it does nothing.
 */
using System;
using UnityEngine;

public class UpdateShell : MonoBehaviour
{
	public SpriterAnimationBone Bone;

	void Update()
	{
		if (Bone != null)
		{
			Bone.Update();
		}
	}
}
