/*
 * Stretches a box to an aspect by moving its right-edge bones and its center along x from a
 * reference point, using the first two bones' vertical gap as the unit.
 */
using UnityEngine;

public class SelfieGalleryResizeItem : MonoBehaviour
{
	public Transform[] EmptyBoxRightBones;
	public Transform EmptyBoxCenter;

	public void UpdateAspect(float aspect, float referenceX)
	{
		var width = Mathf.Abs(EmptyBoxRightBones[0].position.y - EmptyBoxRightBones[1].position.y);

		for (var i = 0; i < EmptyBoxRightBones.Length; i++)
		{
			var pos = EmptyBoxRightBones[i].position;
			// With a gap of 2, aspect 1.5 and reference 0, the bones go to x 3 and the center to
			// 1.5; at least two bones are needed.
			pos.x = referenceX + width * aspect;
			EmptyBoxRightBones[i].position = pos;
		}

		var center = EmptyBoxCenter.position;
		center.x = referenceX + width * aspect / 2;
		EmptyBoxCenter.position = center;
	}
}
