/*
 * Scrolls the _Offset of the sky dome and moon mask materials over time, finding those objects by
 * their scene path.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyGradientAnimator : MonoBehaviour
{
		public float Speed = 0.1f;

		List<Material> materials;
	
		void Update ()
		{
				// The lookup repeats every frame while nothing has been found, so objects that
				// appear later are picked up.
				if (materials == null || materials.Count == 0) {
						materials = new List<Material> ();
		
						GameObject go = GameObject.Find ("Game/SkyCamera/SkyDome/MediaEsfera");
						if (go && go.GetComponent<Renderer> ())
								materials.Add (go.GetComponent<Renderer> ().material);
						go = GameObject.Find ("Game/SkyCamera/SkyDome/MOONRotator_Dummy1/MoonDummy/MaskPlanet");
						if (go && go.GetComponent<Renderer> ())
								materials.Add (go.GetComponent<Renderer> ().material);
				}
				if (materials != null)
						for (int i = 0; i < materials.Count; i++) {
								// The offset wraps within 0 to 1. At Speed 0.1, 25 s gives 2.5,
								// which is stored as 0.5.
								materials [i].SetFloat ("_Offset", Time.time * Speed % 1);
						}
		}
}
