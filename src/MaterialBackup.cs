/*
 * Saves a renderer's material on a MaterialBackup component attached to the same object, and puts
 * it back later. Backup overwrites any earlier saved material. RestoreAll walks every renderer
 * under a GameObject, inactive ones included, and restores only those that have a backup; the
 * components remain after restoring.
 */
using UnityEngine;

public class MaterialBackup : MonoBehaviour {
	public Material PreviousMaterial;

	public static void RestoreAll(GameObject go) {
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true)) {
			MaterialBackup backup = renderer.GetComponent<MaterialBackup>();
			if (backup != null)
				renderer.material = backup.PreviousMaterial;
		}
	}

	public static void Backup(Renderer renderer) {
		MaterialBackup materialBackup = renderer.GetComponent<MaterialBackup>();
		if (materialBackup == null)
			materialBackup = renderer.gameObject.AddComponent<MaterialBackup>();

		// Saves the shared material rather than a per-renderer instance.
		materialBackup.PreviousMaterial = renderer.sharedMaterial;
	}
}
