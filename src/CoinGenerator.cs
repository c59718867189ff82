/*
 * Supplies the coin prefab: the current customizer's coin when it is set, otherwise the game's
 * default coin.
 */
using UnityEngine;

public class CoinGenerator : PrePositionsGenerator
{
    public override GameObject Prefab {
        get {
            return Game.Instance.CurrentCustomizer.Coin != null ?
                Game.Instance.CurrentCustomizer.Coin :
                Game.Instance.DefaultCoin;
        }
    }
}
