/*
 * Asset holding precomputed placements, each with position, enabled flag and platform number, plus
 * a binary search by x.
 */
using System;
using UnityEngine;

public class PrePosition : ScriptableObject {
	[Serializable]
	public struct Value {
		public Vector3 Position;
		public bool Enabled;
		public int Platform;
	}

	public Value[] Values;

	public int Find(float x)
	{
		return Find(x, 0, Values.Length - 1);
	}

	/// <summary>
	/// Values must be sorted by Position.x. The search returns the last index whose x is at or
	/// below x, clamped to the first and last index. It returns 0 when Values is empty.
	/// </summary>
	int Find(float x, int min, int max)
	{
		if (max - min <= 1)
			return max > min && x >= Values[max].Position.x ? max : min;

		float currMinX = Values[min].Position.x;
		float currMaxX = Values[max].Position.x;

		if (x < currMinX)
			return min;

		if (x > currMaxX)
			return max;

		int middle = (max + min) / 2;
		float middleX = Values[middle].Position.x;

		if (x < middleX)
		{
			return Find(x, min, middle);
		}
		else
		{
			return Find(x, middle, max);
		}
	}
}
