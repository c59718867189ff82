/*
 * Parses a JSON code into platform, loop, coin count and character names. Apply merges these into
 * SaveGame: platform and loop only raise the stored maxima, coins are added, each listed character
 * is marked owned, and the save is written.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CodeResult {
	public int Platform;
	public int Loop;
	public int Credits;
	public List<string> Characters = new List<string>();

	public CodeResult(string jsontext) {

		JSONNode result = JSON.Parse(jsontext);
		// On a failed parse every field stays 0 and the list stays empty, so Apply adds nothing
		// and lowers nothing.
		if (result == null) {
			Debug.Log ("Empty code");
			return;
		}
		Platform = result ["platfrom"].AsInt;
		Loop = result ["loop_number"].AsInt;
		Credits = result ["coins"].AsInt;

		if (result["characters"].AsArray != null) {
			JSONArray characters = result ["characters"].AsArray;
			for (int i=0; i<characters.Count; i++) {
				Characters.Add(result ["characters"].AsArray [i].Value);
			}
		}
	}

	/// <summary>
	/// Returns 0 when the key is missing or holds neither a long nor an int.
	/// </summary>
	int Int(Dictionary<string, object> values, string key) {
		object val;
		if (values.TryGetValue (key, out val)) {
			if (val is long) {
				return (int)(long)val;
			} else if (val is int) {
				return (int)val;
			}
		}

		return 0;
	}

	public void Apply() {
		SaveGame.Instance.MaxLanderPlatform = Mathf.Max (Platform, SaveGame.Instance.MaxLanderPlatform);
		SaveGame.Instance.MaxLoop = Mathf.Max(Loop, SaveGame.Instance.MaxLoop);
		SaveGame.Instance.Coins += Credits;

		for (int i=0; i<Characters.Count; i++) {
			SaveGame.Instance.SetCharacterOwned(Characters[i], true);
		}

		SaveGame.Instance.Save();
	}
}
