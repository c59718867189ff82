using UnityEngine;

/// <summary>
/// Used for the clouds and other stuff in the sky.
/// </summary>
public class SkyEnableCustomizer : PropertyCustomizer
{
	/// <summary>
	/// Only the children are toggled, and this object itself stays active.
	/// </summary>
	protected override void Apply()
	{
		var enabled = customizer == null || !customizer.CustomSky;
		for (var i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(enabled);
		}
	}
}
