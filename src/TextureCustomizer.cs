/*
 * Copies textures from the active customizer into named material properties on child renderers,
 * one per Textures entry. Renderers are collected once, leaving out TextMeshPro ones and any under
 * a TextureCustomizerIgnore. In play mode edited material instances go into a static cache shared
 * by every TextureCustomizer, and a renderer is first switched to a matching cached material, so
 * no new instance is made when that material already has the texture. In the editor a property
 * block is used instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Used for customizing the textures in, for example, the character.
/// </summary>
public class TextureCustomizer : PropertyCustomizer
{

	/// <summary>
	/// One substitution: which customizer texture (Source) goes into which shader property name
	/// (Target).
	/// </summary>
	[Serializable]
	public struct TextureCustomize
	{
		public TextureClass Source;
		public string Target;

		public TextureCustomize(TextureClass source, string target)
		{
			Source = source;
			Target = target;
		}
	}

	public enum TextureClass
	{
		FrontPalette,
		BackPalette,
		SkyGradient,
		RampGame,
		RampBack,
		RampSelf,
		RampMilestone,
	}

	// Texture substitutions.
	public TextureCustomize[] Textures;
	private List<Renderer> Renderers = null;
	private void GetRenderers()
	{
		// An empty list counts as not collected, so a hierarchy with no matching renderers is
		// searched again on every Apply.
		if (Renderers != null && Renderers.Count > 0)
		{
			return;
		}

		Renderers = new List<Renderer>();
		foreach (var r in GetComponentsInChildren<Renderer>(true))
		{
			if (r.GetComponent<TextMeshPro>() == null && r.GetComponentsInParent<TextureCustomizerIgnore>(true).Length == 0)
			{
				Renderers.Add(r);
			}
		}
	}

	protected override void Apply()
	{
		if (customizer == null || Textures == null)
		{
			return;
		}

		GetRenderers();
		for (int i = 0; i < Renderers.Count; i++)
		{
			var renderer = Renderers[i];
			for (var j = 0; j < Textures.Length; j++)
			{
				var texture = GetCustomizerTexture(Textures[j].Source);
				if (texture == null || !renderer.sharedMaterial.HasProperty(Textures[j].Target))
				{
					continue;
				}

				if (renderer.sharedMaterial.HasProperty("_LightRamp"))
				{
					var rampTexture = renderer.sharedMaterial.GetTexture("_LightRamp");
					// Stops the game ramp from replacing a light ramp that is the Ramp_Self
					// texture.
					if (Textures[j].Source == TextureClass.RampGame && rampTexture != null && rampTexture.name == "Ramp_Self")
					{
						continue;
					}
				}

				if (Application.isPlaying)
				{
					if (renderer.sharedMaterial.shader.name == "Pomelo/ToonLighting" || renderer.sharedMaterial.shader.name == "Unlit/Texture")
					{
						foreach (var mat in materialCache)
						{
							// A cached material is used only when its shader name and main texture
							// offset match and its light ramp, if it has one, is the same; the
							// loop does not stop, so the last match wins.
							if (mat.mainTextureOffset == renderer.sharedMaterial.mainTextureOffset && mat.shader.name == renderer.sharedMaterial.shader.name)
							{
								if (!mat.HasProperty("_LightRamp") || mat.GetTexture("_LightRamp") == renderer.sharedMaterial.GetTexture("_LightRamp"))
								{
									renderer.sharedMaterial = mat;
								}

							}
						}
					}
					if (renderer.sharedMaterial.GetTexture(Textures[j].Target) != texture)
					{
						renderer.material.SetTexture(Textures[j].Target, texture);
						materialCache.Add(renderer.material);
					}
				}
				else
				{
					var prop = new MaterialPropertyBlock();
					renderer.GetPropertyBlock(prop);
					prop.SetTexture(Textures[j].Target, texture);
					renderer.SetPropertyBlock(prop);
				}
			}
		}
	}

	private Texture2D GetCustomizerTexture(TextureClass source)
	{
		switch (source)
		{
			case TextureClass.FrontPalette:
				return customizer.FrontPalette;
			case TextureClass.BackPalette:
				return customizer.BackPalette;
			case TextureClass.SkyGradient:
				return customizer.SkyGradient;
			case TextureClass.RampGame:
				return customizer.RampGame;
			case TextureClass.RampBack:
				return customizer.RampBack;
			case TextureClass.RampSelf:
				return customizer.RampSelf;
			case TextureClass.RampMilestone:
				return customizer.RampMilestone;
			// Unknown values give null, which Apply treats as nothing to substitute.
			default:
				return null;
		}
	}

	private static List<Material> materialCache = new List<Material>();

}
