/*
 * Static wrappers for posting a combo score to one leaderboard and opening its Google Play Games
 * UI.
 */
using UnityEngine;

public class Leaderboard {
	private const string ComboLeaderboardId = "LEADERBOARD_ID_PLACEHOLDER";

	public static void PostComboScore(int score) {
		// The report result is ignored.
		Social.ReportScore (score, ComboLeaderboardId, success => {
		});
	}

	public static void ShowLeaderboard(System.Action callback) {
		// The callback runs whatever status the UI returns.
		GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(ComboLeaderboardId, status => {
			callback();
		});
	}

	/// <summary>
	/// Exposes the parameterless overload as a CUDLR console command.
	/// </summary>
	[CUDLR.Command("showleaderboard", "", true)]
	public static void ShowLeaderboard() {
		ShowLeaderboard(() => {});
	}
}
