using UnityEngine;

/// <summary>
/// Used to disable an ambient sound if the customizer says so.
/// </summary>
public class AmbientEnableCustomizer : PropertyCustomizer
{
	/// <summary>
	/// The sound stays on unless a customizer exists and sets CustomAmbient.
	/// </summary>
	protected override void Apply()
	{
		GetComponent<AudioSource>().enabled = customizer == null || !customizer.CustomAmbient;
	}
}
