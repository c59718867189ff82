/*
 * Toggles the saved sound setting, saves it, has Game apply it, and shows the On or Off object to
 * match; Start shows the current state before any click.
 */
using UnityEngine;

public class SoundButton : GuiButton {
	public GameObject On, Off;

	protected override void Start()
	{
		base.Start();
		UpdateOnOff();

		Click = () =>
		{
			SaveGame.Instance.SoundSetting = !SaveGame.Instance.SoundSetting;
			SaveGame.Instance.Save();

			Game.Instance.UpdateSoundSetting();
			UpdateOnOff();
		};
	}

	void UpdateOnOff()
	{
		On.SetActive(SaveGame.Instance.SoundSetting);
		Off.SetActive(!SaveGame.Instance.SoundSetting);
	}
}
