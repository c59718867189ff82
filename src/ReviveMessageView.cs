/*
 * Shows a revive prompt with the current and best combo, runs Game.FadeTime to its end, then
 * drives a countdown animation until a button is pressed, the view hides, TimeOut real seconds
 * pass, or the lander is neither on a platform nor dead. Choosing Watch plays a video and restores
 * the combo captured at the start if a reward was granted. Every path ends by hiding the view and
 * starting FadeTime(1, 1, 1).
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;

public class ReviveMessageView : GuiView
{
	public GuiButton Watch;
	public GuiButton Dismiss;
	public Animation Timer;
	public TMPro.TextMeshPro Combo;
	public TMPro.TextMeshPro BestCombo;
	public float TimeOut = 4;

	bool dismiss;
	bool watchAd;

	public void DoReviveMessage()
	{
		StartCoroutine(DoReviveMessageCoroutine());

		dismiss = false;
		watchAd = false;
		// Dismiss is optional; Watch also sets dismiss so that the countdown ends.
		if (Dismiss != null)
		{
			Dismiss.Click = () => dismiss = true;
		}
		Watch.Click = () =>
		{
			watchAd = true;
			dismiss = true;
		};
	}

	IEnumerator DoReviveMessageCoroutine()
	{
		ShowAnimated();

		// Captured before any waiting, so the combo restored later is the one shown here.
		var combo = SaveGame.Instance.Combo;
		BestCombo.text = BestCombo.sceneText.Replace("{C}", SaveGame.Instance.BestCombo.ToString());
		Combo.text = Combo.sceneText.Replace("{C}", combo.ToString());

		var fade = Game.Instance.FadeTime(0.09f, 0.2f, 0.3f);
		while (fade.MoveNext())
		{
			yield return null;
		}

		UpdateTimer(1);
		// Real time is used so the countdown keeps to TimeOut whatever Time.timeScale is.
		var startTime = Time.realtimeSinceStartup;

		while (!dismiss && Visible && (Time.realtimeSinceStartup - startTime) < TimeOut && (Game.Instance.OnPlatform || Game.Instance.CurrentLander.IsDead))
		{
			UpdateTimer(1 - (Time.realtimeSinceStartup - startTime) / TimeOut);
			yield return null;
		}

		if (watchAd)
		{
			Gui.Views.StoreProcessing.ShowAnimated();
			var video = SupersonicManager.Instance.ShowVideo();
			while (video.MoveNext())
			{
				yield return null;
			}

			if (SupersonicManager.Instance.GotReward)
			{
				Game.Instance.RecoverCombo(combo);
			}

			Gui.Views.StoreProcessing.HideAnimated();
		}

		if (Visible)
		{
			HideAnimated();
		}

		Game.Instance.StartCoroutine(Game.Instance.FadeTime(1, 1, 1));
	}

	void UpdateTimer(float time)
	{
		// A time of 1 samples the clip start and 0 its end; with TimeOut 4 and 1 second elapsed,
		// time is 0.75 and the clip is sampled at a quarter of its length.
		Timer.clip.SampleAnimation(Timer.gameObject, (1 - time) * Timer.clip.length);
	}
}
