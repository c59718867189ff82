/*
 * Applies a colour to the MeshRenderer through one reused MaterialPropertyBlock, setting both
 * _Color and _TintColor, so the shared material itself is left unchanged.
 */
using UnityEngine;

public class ColorDirector : MonoBehaviour
{
	private MaterialPropertyBlock propertyBlock;
	private Color color;

	public Color Color
	{
		get
		{
			return color;
		}
		set
		{
			color = value;
			var renderer = GetComponent<MeshRenderer>();
			if (propertyBlock == null)
			{
				propertyBlock = new MaterialPropertyBlock();
			}
			propertyBlock.SetColor("_Color", color);
			propertyBlock.SetColor("_TintColor", color);
			renderer.SetPropertyBlock(propertyBlock);
		}
	}
}
