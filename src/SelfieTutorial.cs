/*
 * Shows the selfie hint once, while the lander rests on a platform inside this trigger, on loop 0
 * and before the selfie tutorial is marked done. It plays the SelfieArea's Tutorial animation and
 * shows the tutorial view for eight seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelfieTutorial : MonoBehaviour 
{
	public GameObject SelfieTrigger;

	bool tutorialShown;

	void OnTriggerStay (Collider other)
	{
		if (!tutorialShown && Game.Instance.OnPlatform && other.gameObject == Game.Instance.CurrentLander.gameObject &&
			SaveGame.Instance.Loop == 0 && !SaveGame.Instance.SelfieTutorialDone)
		{
			var area = SelfieTrigger.GetComponentInChildren<SelfieArea>();
			if (area != null)
			{
				// The flag is set only when an area is found, so the check repeats on every
				// physics step until the SelfieArea exists.
				tutorialShown = true;
				area.Play("Tutorial", null);
				Gui.Views.TutorialSelfie.Track.TrackTransform = area.TutorialReference;
				StartCoroutine(TutorialSelfie());
			}
		}
	}
	
	IEnumerator TutorialSelfie()
	{
		Gui.Views.TutorialSelfie.ShowAnimated();
		yield return new WaitForSeconds(8);
		if (Gui.Views.TutorialSelfie.Visible && !Gui.Views.TutorialSelfie.Hiding)
			Gui.Views.TutorialSelfie.HideAnimated();
	}
}
