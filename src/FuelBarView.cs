/*
 * Drives a fuel gauge by sampling an animation clip, using one endless coroutine started in Start.
 * The coroutine waits for the game to be ready and then alternates between two phases. While fuel
 * is not hidden, it tracks the lander's fuel ratio, shows the bar, and plays the no-fuel sequences
 * when fuel hits zero. While fuel is hidden, it eases the gauge back to full, waits, and then
 * hides it. Showing or hiding the bar also shows or hides the credit and combo counters.
 */
using UnityEngine;
using System.Collections;

public class FuelBarView : GuiView
{
    public Animation FuelAnimation;
    public float TimeToDisappear;

    public float RefuelTime = 0.3f;

    public bool ForceHide;

    private bool    HideFuel {
        // Fuel is hidden when ForceHide is set, when the current lander has infinite fuel, or when
        // LanderPlatform equals 1.
        get { return ForceHide || (Game.Instance.CurrentLander != null && Game.Instance.CurrentLander.InfiniteFuel) || SaveGame.Instance.LanderPlatform == 1; }
    }

    private float lastFuel = 1.0f;

    protected override void     Start ()
    {
        base.Start();
        StartCoroutine (FuelBarCoroutine ());
    }

    IEnumerator     FuelBarCoroutine ()
    {
        while (!Game.HasInstance() || !Game.Instance.Ready)
            yield return null;
        while (true) {
            while (!HideFuel) {
                // For example, 30 fuel out of 120 sets the gauge to 0.25.
                SetFuel (Game.Instance.CurrentLander.Fuel / Game.Instance.CurrentLander.MaxFuel);
                if (!Visible) {
                    ShowAnimated();
                    // Waits for the show animation to finish before checking for empty fuel.
                    while (IsPlaying)
                        yield return null;
                }
                if (Game.Instance.CurrentLander.Fuel == 0) {
                    if (SaveGame.Instance.LanderPlatform == 2 && SaveGame.Instance.Loop == 0)
                        Gui.Views.TutorialFuelBar.DoTutorial ();
                    Play ("NoFuelIntro");
                    while (IsPlaying)
                        yield return null;
                    Play ("NoFuelLoop");
                    // Stays in the no-fuel loop until the lander reaches a platform, gains fuel,
                    // or ForceHide is set.
                    while (!Game.Instance.OnPlatform && Game.Instance.CurrentLander.Fuel == 0 && !ForceHide) {
                        yield return null;
                    }
                    StopCurrentSequence();
                }
                // Yields only while fuel is still shown, so a switch to the hidden phase happens
                // in the same frame.
                if (!HideFuel)
                    yield return null;
            }
            while (HideFuel) {
                float startTime = Time.time;
                // The refill ease is skipped when hiding is forced or the gauge already sits at
                // full. lastFuel keeps the level the bar was left at.
                if (!ForceHide && lastFuel != 1.0f) {
                    float startFuel = lastFuel;
                    while (Time.time - startTime < RefuelTime) {
                        float t = (Time.time - startTime) / RefuelTime;
                        t = Tween.CubicEaseInOut (t, 0, 1, 1);
                        SetFuel (Mathf.Lerp (startFuel, 1.0f,t));
                        yield return null;
                    }
                }
                SetFuel (1.0f);
                startTime = Time.time;
                // The full bar lingers for up to TimeToDisappear while on a platform. Leaving the
                // platform or setting ForceHide cuts the wait short.
                while (!ForceHide&&Game.Instance.OnPlatform && Time.time - startTime < TimeToDisappear) {
                    yield return null;
                }
                if (HideFuel) {
                    // The bar is not hidden while the fuel tutorial is showing. The outer loop
                    // retries each frame while fuel stays hidden.
                    if (Visible && !Hiding && !Gui.Views.TutorialFuelBar.Visible)
                        HideAnimated ();
                    yield return null;
                }
            }
        }
    }

    private void    SetFuel (float fuel)
    {
        lastFuel = fuel;
        // Clip time runs opposite to fuel: full fuel samples time 0. For example, fuel 0.25 on a
        // 2-second clip samples 1.5 s.
        FuelAnimation.clip.SampleAnimation (FuelAnimation.gameObject, (1.0f-fuel) * FuelAnimation.clip.length);
    }

    public override void ShowAnimated ()
    {
        base.ShowAnimated ();
        // The counters appear only after a supply box is owned or past the platform threshold.
        // Hiding, by contrast, always takes them down.
        if (SaveGame.Instance.SupplyBoxCount > 0 || SaveGame.Instance.LanderPlatform > GameVars.SupplyBoxStartPlatform+1) {
            Gui.Views.CreditCounter.ShowAnimated();
            Gui.Views.ComboCounter.ShowAnimated();
        }
    }

    public override void HideAnimated ()
    {
        base.HideAnimated ();
        Gui.Views.CreditCounter.HideAnimated ();
        Gui.Views.ComboCounter.HideAnimated ();
    }
}
