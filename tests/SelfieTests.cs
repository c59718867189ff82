using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J13 selfies: the zone and its timer, the selfie moment, the photo files, the photo view, the tutorial, the gallery.</summary>
public class SelfieTests
{
	static GuiViews V { get { return Gui.Views; } }

	static SelfieTrigger Zone(string scene)
	{
		return Object.FindObjectsOfType<SelfieTrigger>().Single(t => t.gameObject.scene.name == scene);
	}

	static SelfieGalleryItemView[] OpenGallery()
	{
		var gallery = V.SelfieGallery;
		Assert.True(Host.RunUntil(() => gallery.Visible && !gallery.IsPlaying, 3));
		Host.RunSeconds(0.5f);
		return gallery.Scroll.Content.GetComponentsInChildren<SelfieGalleryItemView>().Where(i => i != gallery.ItemTemplate).ToArray();
	}

	[Fact]
	public void HoveringInTheFirstZoneTakesAPhotoThatTheViewSharesAndTheGalleryLoads()
	{
		GameRun.Start(save => { save.LanderPlatform = 4; save.MaxLanderPlatform = 4; save.SupplyBoxCount = 1; });
		var lander = Game.Instance.CurrentLander;
		var zone = Zone("Milestone1");

		// The tutorial shows on the zone's platform and points at the zone until dismissed.
		Assert.True(Host.RunUntil(() => V.TutorialSelfie.Visible && !V.TutorialSelfie.IsPlaying, 3), "no selfie tutorial");
		Assert.Same(zone.SelfieArea.GetComponent<SelfieArea>().TutorialReference, V.TutorialSelfie.Track.TrackTransform);
		var dismiss = Gui.Instance.GuiCamera.WorldToScreenPoint(V.TutorialSelfie.Dismiss.transform.position);
		Assert.True(dismiss.x > 0 && dismiss.x < 1920 && dismiss.y > 0 && dismiss.y < 1080, "off screen: " + dismiss);
		InputDevice.Tap(dismiss);
		Host.Run(2);
		Assert.True(Host.RunUntil(() => !V.TutorialSelfie.Visible, 2));

		// Launch: the top of the arc stays inside the zone.
		InputDevice.KeyDown(KeyCode.RightArrow); Host.Run(1); InputDevice.KeyUp(KeyCode.RightArrow);
		Assert.True(Host.RunUntil(() => V.SelfieCamera.Visible, 3), "no selfie moment at " + lander.transform.position);

		// The selfie camera takes over with the lander in its shot; a drag turns it.
		var camera = zone.SelfieCamera;
		Assert.True(camera.enabled && !Game.Instance.MainCamera.Camera.enabled);
		Assert.Same(camera.transform.GetChild(0), lander.MeshObject.transform.parent);
		var before = camera.transform.rotation;
		InputDevice.TouchDown(1, new Vector2(900, 500)); Host.Run(1);
		InputDevice.TouchMove(1, new Vector2(800, 550)); Host.Run(1);
		InputDevice.TouchUp(1); Host.Run(1);
		Assert.InRange(Vector3.Angle(before * Vector3.forward, camera.transform.forward), 1f, 2.9f);

		GameRun.Tap(V.SelfieCamera.TakePictureButton);
		var thumb = Selfies.GetThumbnailPath("Milestone1");
		Assert.True(Host.RunUntil(() => V.Selfie.Visible && File.Exists(thumb + ".meta"), 2));
		var photo = new Texture2D(2, 2);
		Selfies.Read("Milestone1", photo);
		Assert.Equal((1920, 1080), (photo.width, photo.height));
		Assert.Equal(new Vector2(480, 270), Selfies.ReadMetadata(thumb));
		Assert.Equal(480 * 270 * 3, new FileInfo(thumb).Length);
		Assert.True(SaveGame.Instance.HasAchieved("FirstSelfie"));

		GameRun.Tap(V.Selfie.ShareButton);
		Assert.Equal(Selfies.GetPath("Milestone1"), Prime31.EtceteraAndroid.LastSharedImage);
		GameRun.Tap(V.Selfie.CloseButton);
		Assert.True(Host.RunUntil(() => Game.Instance.MainCamera.Camera.enabled, 2));
		Assert.False(camera.enabled);
		Assert.NotSame(camera.transform.GetChild(0), lander.MeshObject.transform.parent);
		Assert.True(GameInput.Instance.Enabled && SaveGame.Instance.SelfieTutorialDone);

		// Back on a platform: the menu's selfie button opens the gallery, which loads the photo.
		var menu = V.MenuPlatform;
		Assert.True(Host.RunUntil(() => menu.MenuButton.gameObject.activeInHierarchy, 8), "no menu");
		GameRun.Tap(menu.MenuButton);
		Assert.True(Host.RunUntil(() => menu.SelfieButton.gameObject.activeInHierarchy, 3));
		Host.RunSeconds(0.5f);
		Assert.Equal("1/2", menu.SelfiesText.text);
		GameRun.Tap(menu.SelfieButton);
		var items = OpenGallery();
		Assert.Equal(new[] { "Milestone1", "Milestone2" }, items.Select(i => i.Milestone.SceneName));
		Assert.True(items[0].PictureBox.gameObject.activeSelf);
		Assert.Equal(480, items[0].Picture.material.mainTexture.width);

		// The item opens the photo view on the full photo; its replay goes back to the milestone's platform.
		GameRun.Tap(items[0].Button);
		Assert.True(Host.RunUntil(() => V.Selfie.Visible && !V.Selfie.IsPlaying, 2));
		Assert.Equal(1920, V.Selfie.Picture.material.mainTexture.width);
		Assert.False(zone.SelfieArea.Visible);
		GameRun.Tap(V.Selfie.ReplayButton);
		Assert.True(Host.RunUntil(() => !V.Selfie.Visible && !V.SelfieGallery.Visible, 2));
		Assert.Equal(4, SaveGame.Instance.LanderPlatform);
		Assert.True(zone.SelfieArea.Visible);
	}

	[Fact]
	public void PassingThroughAZoneRewindsItsTimerAndTheGalleryFollowsFilesAndTheFurthestPlatform()
	{
		var pattern = new Texture2D(8, 4, TextureFormat.RGB24, false);
		pattern.LoadRawTextureData(Enumerable.Range(0, 32).SelectMany(i => new[] { (byte)(i % 8 * 30), (byte)(i / 8 * 60), (byte)7 }).ToArray());
		GameRun.Start(save => { save.LanderPlatform = 8; save.MaxLanderPlatform = 8; save.SelfieTutorialDone = true; Selfies.Write("Milestone2", pattern); });
		Assert.False(V.TutorialSelfie.Visible);

		// A launch pushed on by the left thruster from platform 8 crosses Milestone2's zone in under its WaitTime: the timer runs, then rewinds.
		var timer = Zone("Milestone2").SelfieArea.Sequences["Timer"];
		InputDevice.KeyDown(KeyCode.RightArrow); Host.Run(1); InputDevice.KeyUp(KeyCode.RightArrow);
		InputDevice.KeyDown(KeyCode.LeftArrow);
		Assert.True(Host.RunUntil(() => timer.CurrentFrame > 10, 2), "the timer did not run");
		Assert.True(Host.RunUntil(() => timer.CurrentFrame == 0, 2), "the timer did not rewind");
		InputDevice.KeyUp(KeyCode.LeftArrow);
		Assert.False(Game.Instance.CurrentLander.IsDead);
		Host.Run(60);
		Assert.False(V.SelfieCamera.Visible);
		Assert.True(Host.RunUntil(() => Game.Instance.OnPlatform, 8));

		// Milestone1 was passed without a photo: skipped, offering replay. Milestone2 holds a photo (no thumbnail): read from the PNG.
		V.SelfieGallery.ShowAnimated();
		var items = OpenGallery();
		Assert.True(items[0].SkippedBox.gameObject.activeSelf && !items[0].PictureBox.gameObject.activeSelf);
		Assert.True(items[1].PictureBox.gameObject.activeSelf && !items[1].EmptyBox.gameObject.activeSelf);
		var loaded = (Texture2D)items[1].Picture.material.mainTexture;
		Assert.Equal(pattern.GetRawTextureData(), loaded.GetRawTextureData());

		GameRun.Tap(items[0].Button);
		Assert.True(Host.RunUntil(() => !V.SelfieGallery.Visible && SaveGame.Instance.LanderPlatform == 4, 2));

		// Without its photo, the milestone on the furthest platform is empty, not skipped, and not clickable.
		File.Delete(Selfies.GetPath("Milestone2"));
		Assert.True(Host.RunUntil(() => Game.Instance.OnPlatform, 3));
		V.SelfieGallery.ShowAnimated();
		items = OpenGallery();
		Assert.True(items[1].EmptyBox.gameObject.activeSelf && !items[1].SkippedBox.gameObject.activeSelf);
		Assert.Null(items[1].Button.Click);
		Assert.True(items[0].SkippedBox.gameObject.activeSelf);
	}
}
