/*
 * Shows a supply box with a coin amount that is the launch cost for the first box and a weighted
 * random roll after that. Open plays once and moves focus to Dismiss. Dismiss hides the view,
 * credits and saves the coins, reschedules notifications and starts the ticket tutorial.
 */
using UnityEngine;

public class SupplyBoxGetView : GuiView {

  public GuiButton DismissButton;

  public GuiButton OpenButton;

  public TMPro.TextMeshPro Text;

  public int coins;

  private bool open;

  protected override void Start() {
    base.Start();

    DismissButton.Click = () => {
      // Ignoring clicks while hiding keeps a double tap from crediting twice.
      if (!Visible || Hiding) {
        return;
      }
      HideAnimated();
      SaveGame.Instance.Coins += coins;
      SaveGame.Instance.SupplyBoxCount++;
      SaveGame.Instance.Save();
      LocalNotifications.Instance.ReScheduleAll();
      Gui.Views.CreditCounter.Count(coins);
      Game.Instance.DoTicketTutorial();
    };

    OpenButton.Click = () => {
      if (open) {
        return;
      }
      open = true;
      Play("Open");
      Gui.Instance.UpdateFocus(DismissButton);
    };
  }

  /// <summary>
  /// Pairs of coin offset and weight; the weights add up to 1.1.
  /// </summary>
  private static float[] delta = new float[] {
    -20, 0.1f,
    -10, 0.3f,
    0, 0.3f,
    10, 0.2f,
    20, 0.1f,
    40, 0.1f
  };

  public override void ShowAnimated() {
    open = false;
    Show();

    Play("Intro", () => {
      Play("Loop");
    });

    // Only the first box pays exactly StandardLaunchCost, with no multiplier.
    if (SaveGame.Instance.SupplyBoxCount == 0) {
      coins = GameVars.StandardLaunchCost;
    } else {
      coins = GetSupplyBoxCoins();
    }
    Text.text = Text.sceneText.Replace("{C}", coins.ToString());

    Gui.Instance.UpdateFocus(OpenButton);

    Game.Instance.FadeAmbient(0f, -6f, 0.5f);
  }

  public override void HideAnimated() {
    base.HideAnimated();
    Game.Instance.FadeAmbient(-6f, 0f, 0.5f);
  }

  public static int GetSupplyBoxCoins() {
    int ret = GameVars.CoinsPerSupplyBoxBase;
    float roll = UnityEngine.Random.value;
    float total = 0;
    for (int i = 1; i < delta.Length; i += 2) {
      total += delta[i];
    }
    roll *= total;
    // For a roll of 0.35, the scaled roll is 0.385. It passes the 0.1 weight, leaving 0.285, which
    // falls within 0.3 and so gives the -10 offset. The sum is then scaled by CoinMultiplier.
    for (int i = 1; i < delta.Length; i += 2) {
      if (roll <= delta[i]) {
        ret += (int)delta[i - 1];
        break;
      }
      roll -= delta[i];
    }
    return ret * SaveGame.Instance.CoinMultiplier;
  }
}
