using UnityEngine;

/// <summary>
/// Disables stars only if previously activated.
/// </summary>
public class StarsEnableCustomizer : PropertyCustomizer
{
	/// <summary>
	/// Same rule keyed on HideStars; without a customizer the stars show.
	/// </summary>
	protected override void Apply()
	{
		var enabled = customizer == null || !customizer.HideStars;
		for (var i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(enabled);
		}
	}
}
