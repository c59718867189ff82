/*
 * Mirrors SaveGame's combo in a text label and a count bar. An ordinary change updates both at
 * once and plays Count, unless a BigCount or HighScoreCount sequence is running. A drop to zero
 * from above one instead counts down over time in a coroutine. The button opens a Google Play
 * Games leaderboard when the player is logged in.
 */
using UnityEngine;
using System.Collections;

public class ComboCounterView : GuiView
{
    public GuiButton Button;
    public TMPro.TextMeshPro ComboText;
    public Animation CountBar;

    /// <summary>
    /// Starts at -1, so the first Update normally sees a change and draws the saved value;
    /// animating blocks new changes until a countdown finishes.
    /// </summary>
    int lastCombo = -1;
    bool animating = false;

    protected override void Start()
    {
        base.Start();
        Button.Click = () => 
        {
            if(!GooglePlayManager.HasInstance())
            {
                return;
            }
            if(GooglePlayManager.Instance.LoggedIn)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
            }
        };
    }

    protected override void Update()
    {
        base.Update();

        if(lastCombo != SaveGame.Instance.Combo && !animating)
        {
            if(SaveGame.Instance.Combo == 0 && lastCombo > 1)
            {
                StartCoroutine(AnimateCount(lastCombo));
            }
            else
            {
                if(!IsPlayingSequence("BigCount") && !IsPlayingSequence("HighScoreCount"))
                {
                    Play("Count");
                }
                lastCombo = SaveGame.Instance.Combo;
                ComboText.text = ComboText.sceneText.Replace("{N}", lastCombo.ToString());
                UpdateCountBar(lastCombo);
            }
        }
    }

    IEnumerator AnimateCount(int from)
    {
        animating = true;
        float startTime = Time.time;
        // Allows 0.05 s per step, capped at one second: dropping from 8 takes 0.4 s, and dropping
        // from 20 or more takes 1 s.
        float length = Mathf.Min(1, Mathf.Abs(from - SaveGame.Instance.Combo) * 0.05f);
        while (Time.time - startTime < length)
        {
            var amount = (Time.time - startTime) / length;
            int combo = Mathf.RoundToInt(Mathf.Lerp(from, SaveGame.Instance.Combo, amount));
            if (combo != lastCombo)
            {
                lastCombo = combo;
                ComboText.text = ComboText.sceneText.Replace("{N}", lastCombo.ToString());
                UpdateCountBar(lastCombo);
            }
            yield return null;
        }

        lastCombo = SaveGame.Instance.Combo;
        ComboText.text = ComboText.sceneText.Replace("{N}", lastCombo.ToString());
        UpdateCountBar(lastCombo);
        Play("Count");
        animating = false;
    }

    void UpdateCountBar(int combo)
    {
        // Progress from TargetStartCombo to TargetCombo, clamped to 0..1: with a start of 10 and a
        // target of 20, a combo of 15 gives 0.5. The clip is sampled at (1 - amount) of its
        // length, so a full bar samples time zero.
        var amount = (combo - SaveGame.Instance.TargetStartCombo) * 1.0f / (SaveGame.Instance.TargetCombo - SaveGame.Instance.TargetStartCombo);
        amount = Mathf.Clamp01(amount);
        CountBar.clip.SampleAnimation(CountBar.gameObject, (1-amount) * CountBar.clip.length);
    }
}
