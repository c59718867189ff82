using UnityEngine;

/// <summary>
/// Used for ignoring the texture customizer.
/// </summary>
public class TextureCustomizerIgnore : MonoBehaviour
{
}
