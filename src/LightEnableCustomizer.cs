using UnityEngine;

/// <summary>
/// Used for disabling lights in the sky.
/// </summary>
public class LightEnableCustomizer : PropertyCustomizer
{
	/// <summary>
	/// The light stays on unless a customizer exists and sets CustomLight.
	/// </summary>
	protected override void Apply()
	{
		GetComponent<Light>().enabled = customizer == null || !customizer.CustomLight;
	}
}
