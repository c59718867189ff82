using UnityEngine;

public class PlatformEnable : MonoBehaviour
{
  public bool Android = true;
  public bool iOS = true;
  public bool Web = true;
  public bool TV = true;

  /// <summary>
  /// Only the Android flag is read here, once, at Start.
  /// </summary>
  void Start()
  {
    gameObject.SetActive(Android);
  }
}
