/*
 * Base component with empty virtual Awake, Start and OnDestroy methods that subclasses can
 * override to hook into Unity's lifecycle.
 */
using UnityEngine;

public class BaseMonoBehaviour : MonoBehaviour
{
    protected virtual void Awake() {}

    protected virtual void Start() {}

    protected virtual void OnDestroy() {}
}
