using UnityEngine;

public class PlatformEnable : MonoBehaviour
{
  public bool Android = true;
  public bool iOS = true;
  public bool Web = true;
  public bool TV = true;

  /// <summary>
  /// The flag of the build's platform is read here, once, at Start.
  /// </summary>
  void Start()
  {
#if UNITY_TVOS
    gameObject.SetActive(TV);
#elif UNITY_IOS
    gameObject.SetActive(iOS);
#elif UNITY_WEBGL
    gameObject.SetActive(Web);
#else
    gameObject.SetActive(Android);
#endif
  }
}
