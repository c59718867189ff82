/*
 * Character holds one playable character's data, with DisplayName looked up through localization
 * under "Character" + Name and falling back to Name when that lookup comes back empty. Chooser
 * shows exactly one of its Options, picked from Perlin noise of its world x plus
 * Game.Instance.Offset. A Chooser with no WorldGenerator ancestor counts as a base copy: it hides
 * every option and never chooses.
 */
using UnityEngine;
using System.IO;
using I2.Loc;

[System.Serializable]
public class Character {
	public string Name;
	public string Scene;
	public string World;
	public bool Enabled;
	public int MinPreviousCharacters;

	public string DisplayName {
		get {
			string text = ScriptLocalization.Get ("Character" + Name);
			if (string.IsNullOrEmpty (text)) {
				return Name;
			}
	
			return text;
		}
	}

	public string SceneName {
		get {
			return System.IO.Path.GetFileNameWithoutExtension (Scene);
		}
	}
}

[ExecuteInEditMode]
public class Chooser : MonoBehaviour {
	public int Seed = 0;
	public GameObject[] Options;

	bool isBase = true;
	LibNoise.IModule Noise;
	double lastPosition = 0;

	// Use this for initialization
	void Start () {
		for (Transform parent = transform.parent; parent; parent = parent.parent) {
			if (parent.GetComponent<WorldGenerator>()) {
				isBase = false;
				break;
			}
		}

		if (isBase) {
			foreach (GameObject option in Options) {
				option.SetActive (false);
			}
		}
	}

	void CreateNoise() {
		if (Noise == null) {
			Noise = new LibNoise.Perlin() {
				Frequency = 1000,
				Seed = Seed
			};
		}
	}

	// Update is called once per frame
	void Update () {
		if (isBase) {
			return;
		}

		// lastPosition starts at 0, so an object first seen at an offset x of exactly 0 keeps its
		// options as Start left them until it moves.
		if (lastPosition != transform.position.x + Game.Instance.Offset) {
			lastPosition = transform.position.x + Game.Instance.Offset;
			GameObject choosen = Choose (lastPosition);
			for (int i = 0; i < Options.Length; i++) {
				Options [i].SetActive (choosen == Options [i]);
			}
		}
	}
	
	GameObject Choose(double x) {
		if (Options.Length == 1) {
			return Options[0];
		}

		CreateNoise();
		// Flooring gives each option an equal share of [0, 1); the clamp keeps a noise that rounds up
		// to 1 on the last index.
		return Options[Mathf.Clamp(Mathf.FloorToInt(Noise01(x) * Options.Length), 0, Options.Length - 1)];
	}
	
	protected float Noise01(double x) {
		float baseNoise = (float) Noise.GetValue(x / 256, 0, 0);
		// Maps noise in roughly [-1, 1] into [0, 1) by wrapping: 0.37 gives 1.37*10 = 13.7, then
		// 3.7, then 0.37; -0.25 gives 7.5, then 0.75.
		baseNoise = ((baseNoise + 1) * 10) % 10 / 10;
		return baseNoise;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 0.2f);
	}
	
}
