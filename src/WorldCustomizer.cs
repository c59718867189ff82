using UnityEngine;

/// <summary>
/// Customizer that broadcasts options in the environment of a location.
/// </summary>
public class WorldCustomizer : MonoBehaviour
{
	public Texture2D FrontPalette;
	public Texture2D BackPalette;
	public Texture2D SkyGradient;
	public Texture2D RampGame;
	public Texture2D RampBack;
	public Texture2D RampSelf;
	public Texture2D RampMilestone;
	public GameObject Plant;
	public GameObject Float;
	public GameObject Coin;
	public GameObject Platform;
	public GameObject SmallPlant;

	/// <summary>
	/// A null SunFlare makes FlareCustomizer use the default. Each set flag turns the matching
	/// default element off.
	/// </summary>
	public Flare SunFlare;
	public bool CustomSky;
	public bool CustomLight;
	public bool CustomAmbient;
	public bool HideStars;

	public PrefabGenerator[] PrefabGenerators;

	// Use this for initialization
	void Start()
	{
		// The assigned Plant object is deactivated on start; an empty slot is skipped.
		if (Plant != null)
		{
			Plant.SetActive(false);
		}
	}
}
