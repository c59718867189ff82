using UnityEngine;
using System;
using System.Collections;
using System.Text;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Google Play sign-in and the cloud copy of the save game.
/// </summary>
public class GooglePlayManager : SingletonMonoBehaviour<GooglePlayManager> {
	const string SaveName = "savegame";

	public bool LoggedIn {
		get {
			return PlayGamesPlatform.Instance.IsAuthenticated();
		}
	}

	public static void Create() {
		if(HasInstance()) {
			return;
		}
		GameObject go = new GameObject("GooglePlayManager");
		go.AddComponent<GooglePlayManager>();
		DontDestroyOnLoad(go);
	}

	protected override void Awake() {
		base.Awake();
		PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build());
		PlayGamesPlatform.Activate();
	}

	/// <summary>
	/// Signs in, then hands the cloud save to SaveGame, which keeps whichever has played longer.
	/// Already signed in (the game reloaded after a reset), it loads nothing: the local save stands.
	/// </summary>
	public IEnumerator LoginAndLoad() {
		if(LoggedIn) {
			yield break;
		}
		bool done = false;
		PlayGamesPlatform.Instance.Authenticate(success => done = true);
		while(!done) {
			yield return null;
		}

		if(!LoggedIn) {
			yield break;
		}

		done = false;
		ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
		client.OpenWithAutomaticConflictResolution(SaveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) => {
			if(status != SavedGameRequestStatus.Success) {
				done = true;
				return;
			}

			client.ReadBinaryData(game, (readStatus, data) => {
				// A cloud save that was never written reads as no data.
				if(readStatus == SavedGameRequestStatus.Success && data.Length > 0) {
					SaveGame.Instance.Load(Encoding.UTF8.GetString(data));
				}
				done = true;
			});
		});
		while(!done) {
			yield return null;
		}
	}

	public void Save(string data, TimeSpan playTime) {
		if(!LoggedIn) {
			return;
		}

		ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
		client.OpenWithAutomaticConflictResolution(SaveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status, game) => {
			if(status != SavedGameRequestStatus.Success) {
				Debug.LogWarning("Cloud save not opened: " + status);
				return;
			}

			SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder().WithUpdatedPlayedTime(playTime).Build();
			client.CommitUpdate(game, update, Encoding.UTF8.GetBytes(data), (commitStatus, saved) => {
				if(commitStatus != SavedGameRequestStatus.Success) {
					Debug.LogWarning("Cloud save not written: " + commitStatus);
				}
			});
		});
	}
}
