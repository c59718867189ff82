using UnityEngine;

/// <summary>
/// Used for customizing a sun flare in the sky. If the event provides an alternative flare,
/// use it instead.
/// </summary>
public class FlareCustomizer : PropertyCustomizer
{
	/// <summary>
	/// Uses the game's default flare when there is no customizer or no flare.
	/// </summary>
	protected override void Apply()
	{
		GetComponent<LensFlare>().flare = (customizer != null && customizer.SunFlare != null) ? customizer.SunFlare : Game.Instance.DefaultSunFlare;
	}
}
