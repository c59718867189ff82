/*
 * Supplies the float prefab: the current customizer's float when it is set, otherwise the game's
 * default float.
 */
using UnityEngine;

public class FloatGenerator : PrePositionsGenerator
{
    public override GameObject Prefab {
        get {
            return Game.Instance.CurrentCustomizer.Float != null ?
                Game.Instance.CurrentCustomizer.Float :
                Game.Instance.DefaultFloat;
        }
    }
}
