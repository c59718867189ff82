/*
 * Runs a milestone's selfie. When the lander enters this trigger while the SelfieArea view is
 * visible, a timer animation fills over WaitTime seconds. SelfieMoment then switches to
 * SelfieCamera, lets the player aim it by gyroscope or drag, and saves the composed frame through
 * Selfies. It then hands the lander back with a boost. Start prepares capture textures held in
 * static fields shared by every instance and spawns the SelfieArea view; leaving the trigger stops
 * the countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelfieTrigger : MonoBehaviour {
	
	public Camera SelfieCamera;
	public GuiView SelfieArea;
	public float WaitTime = 1;
	public float MaximumSpeed = 1;
	public Vector3 AngleRange = new Vector3(2, 2, 0);
	public float AngleFactor = 0.05f;
	public Vector3 LanderOffset = new Vector3(0.52f, -0.39f, 9.15f);
	public Vector3 AfterVelocity = new Vector3(1.5f, 4.5f, 0);
	public float AfterFuel = 0.5f;

	/// <summary>
	/// Two full-screen textures, one for each camera captured in TakeScreenshot. The first instance
	/// to start creates them, sized from the screen at that moment.
	/// </summary>
	static Texture2D[] textures;
	static Texture2D thumbnail;
	static RenderTexture renderTexture;
	static RenderTexture thumbnailRenderTexture;
	/// <summary>
	/// Thumbnails are a quarter of the screen on each side; for example, 1920×1080 gives 480×270.
	/// </summary>
	float thumbnailRatio = 4f;

	IEnumerator waitCoroutine;


	void Start()
	{
		if (SelfieCamera == null)
			SelfieCamera = GetComponentInParent<Milestone>().GetComponentInChildren<Camera>();
		SelfieCamera.enabled = false;

		// On Apple TV the trigger is switched off and setup stops here, so this instance creates
		// no textures and no SelfieArea.
		if (Gui.AppleTV) {
			GetComponent<Collider> ().enabled = false;
			return;
		}

		if (textures == null)
		{
			textures = new Texture2D[2];

			for (int i = 0; i < textures.Length; i++)
			{
				textures[i] = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			}
		}
		int thumbWidth = (int)(Screen.width / thumbnailRatio);
		int thumbHeight = (int)(Screen.height / thumbnailRatio);

		if (thumbnail == null)
		{
			thumbnail = new Texture2D(thumbWidth, thumbHeight, TextureFormat.RGB24, false);
		}

		if (renderTexture == null)
			renderTexture = new RenderTexture(Screen.width, Screen.height, 24);

		if (thumbnailRenderTexture == null)
			thumbnailRenderTexture = new RenderTexture(thumbWidth, thumbHeight, 24);

		// SelfieMoment reads the gyroscope attitude, so the gyroscope is switched on here.
		Input.gyro.enabled = true;
		landerLayer = LayerMask.NameToLayer("Lander");

		Gui.RunOnInstance(this, () =>
		                  {
			// Clones the SelfieArea view template, attaches it at this trigger and shows it.
			SelfieArea = Instantiate(Gui.Views.SelfieArea.gameObject).GetComponent<GuiView>();
			SelfieArea.transform.parent = transform;
			SelfieArea.transform.position = transform.position;
			SelfieArea.gameObject.SetActive(true);
			SelfieArea.Show();
			SelfieArea.transform.localScale = Vector3.one * 0.4126683f;
		});

		Game.Instance.MainCamera.AddColliderInterests(GetComponentInChildren<Collider>(true));
	}

	int landerLayer;

	// View is enabled and lander hits the trigger
	void OnTriggerEnter(Collider collider)
	{
		if (!SelfieArea.Visible)
			return;
		if (collider.gameObject.layer != landerLayer)
			return;

		// The running coroutine is kept so OnTriggerExit can stop the countdown.
		StartCoroutine(waitCoroutine = WaitForSelfieCoroutine());
	}

	void OnTriggerExit(Collider collider)
	{
		if (collider.gameObject.layer != landerLayer)
			return;

		StopCoroutine(waitCoroutine);
		// Leaving before the countdown ends rewinds the Timer animation, so the next entry starts
		// from zero.
		SelfieArea.GoToFirstFrame("Timer");
	}

	IEnumerator WaitForSelfieCoroutine()
	{
		float startTime = Time.time;
		while (Time.time - startTime < WaitTime)
		{
			// t is the fraction of WaitTime elapsed; for example, 0.5 s into a 1 s wait shows the
			// Timer halfway.
			float t = (Time.time - startTime) / WaitTime;
			SelfieArea.GoToFrameProportional("Timer", t);
			yield return null;
			// Checked after each yield, so a lander that dies mid-countdown cancels the selfie and
			// resets the timer.
			if (Game.Instance.CurrentLander.IsDead)
			{
				SelfieArea.GoToFirstFrame("Timer");
				yield break;
			}
		}

		// The area stays hidden after the countdown until Reset shows it again.
		SelfieArea.Hide();
		StartCoroutine(SelfieMoment());

	}

	public void Reset()
	{
		if (SelfieArea != null && !SelfieArea.Visible)
			SelfieArea.Show();
	}

	bool onSelfieMoment;

	public IEnumerator SelfieMoment()
	{
		// A selfie already in progress makes this return at once; the flag is cleared only at the
		// very end.
		if (onSelfieMoment)
			yield break;
		onSelfieMoment = true;
		// Rendering switches to SelfieCamera and player input is frozen. The lander is made
		// kinematic so physics does not move it during the shot.
		Game.Instance.MainCamera.Camera.enabled = false;
		Game.Instance.CurrentSelfieCamera = SelfieCamera;
		SelfieCamera.enabled = true;
		GameInput.Instance.Enabled = false;
		Game.Instance.CurrentLander.Animator.SetBool("selfie", true);
		Game.Instance.CurrentLander.CustomMovement = true;
		Game.Instance.CurrentLander.Rigidbody.isKinematic = true;

		// The mesh's local position, rotation, parent and scale are saved so they can be restored
		// exactly after the mesh is moved under the selfie camera's first child.
		var landerMeshLocal = Game.Instance.CurrentLander.MeshObject.transform.localPosition;
		var landerMeshRotation = Game.Instance.CurrentLander.MeshObject.transform.localRotation;
		var landerMeshParent = Game.Instance.CurrentLander.MeshObject.transform.parent;
		var landerMeshScale = Game.Instance.CurrentLander.MeshObject.transform.localScale;
		Game.Instance.CurrentLander.MeshObject.transform.parent = SelfieCamera.transform.GetChild(0);
		// The saved local position is reused under the new parent, shifted by the lander's
		// SelfieOffset.
		Game.Instance.CurrentLander.MeshObject.transform.localPosition = landerMeshLocal + Game.Instance.CurrentLander.SelfieOffset;
		Game.Instance.CurrentLander.MeshObject.transform.localRotation = landerMeshRotation;

		Gui.Views.SelfieCamera.ShowAnimated();
		// While SelfieCamera is the only touchable and visible view, the rest of the GUI cannot
		// take input.
		Gui.Instance.OnlyTouchView = Gui.Views.SelfieCamera;
		Gui.Instance.OnlyVisibleView = Gui.Views.SelfieCamera;
		bool takePicture = false;
		Gui.Views.SelfieCamera.TakePictureButton.Click = () => { takePicture = true; };

		// Update this after adding event handler
		Gui.Instance.UpdateFocus(Gui.Views.SelfieCamera.TakePictureButton);


		// These are the baselines for relative aiming. angle accumulates the offset from
		// startRotation in degrees for each axis.
		Vector3 previousMouse = Input.mousePosition;
		Quaternion previousGyro = Quaternion.Inverse(Input.gyro.attitude);
		Quaternion startRotation = SelfieCamera.transform.rotation;

		var previousButton = Input.GetMouseButton(0);
		Vector3 angle = Vector3.zero;

		while (!takePicture)
		{
			if (SystemInfo.supportsGyroscope)
			{
				// Multiplying the inverse of last frame's attitude by the current one leaves only
				// this frame's rotation. Measuring how the back and right directions moved in each
				// plane gives the angle changes, which are scaled by AngleFactor.
				Vector3 backDirection = previousGyro
					* Input.gyro.attitude
					* Vector3.back;
				Vector3 rightDirection = previousGyro
					* Input.gyro.attitude
					* Vector3.right;
				Vector3 delta = new Vector3(Util.AngleInPlane(backDirection, Vector3.back, new Vector3(0, 1, 0)),
				                            Util.AngleInPlane(backDirection, Vector3.back, new Vector3(1, 0, 0)),
				                            Util.AngleInPlane(rightDirection, Vector3.right, new Vector3(0, 0, 1)));
				delta *= AngleFactor;
				// Stored inverted so the next frame's delta starts from here.
				previousGyro = Quaternion.Inverse(Input.gyro.attitude);
				angle += delta;
			}

			// When the button is pressed or released, the mouse baseline is reset, so a new drag
			// never jumps from where the last one stopped.
			if (previousButton != Input.GetMouseButton(0))
			{
				previousMouse = Input.mousePosition;
				previousButton = Input.GetMouseButton(0);
			}

			if (Input.GetMouseButton(0) && !Gui.Instance.IsGrabbingAny)
			{
				Vector3 delta = Input.mousePosition - previousMouse;
				// Pixels become degrees scaled by screen density. With AngleFactor 0.05 at 400
				// dpi, each pixel is 0.02 degrees, so a 100-pixel drag turns 2 degrees; horizontal
				// motion is negated.
				delta.x *= -AngleFactor * Screen.dpi / 1000;
				delta.y *= AngleFactor * Screen.dpi / 1000;
				previousMouse = Input.mousePosition;
				angle += delta;
			}

			// Each axis is clamped to ±AngleRange, so the default z range of 0 holds roll at zero
			// for both gyro and drag.
			angle.x = Mathf.Clamp(angle.x, -AngleRange.x, AngleRange.x);
			angle.y = Mathf.Clamp(angle.y, -AngleRange.y, AngleRange.y);
			angle.z = Mathf.Clamp(angle.z, -AngleRange.z, AngleRange.z);

			// x turns around up, y around right and z around back, all applied on top of the
			// rotation the camera had when the selfie began.
			Quaternion rotation = Quaternion.AngleAxis(angle.x, Vector3.up)
				* Quaternion.AngleAxis(angle.y, Vector3.right)
				* Quaternion.AngleAxis(angle.z, Vector3.back);
			
			SelfieCamera.transform.rotation = startRotation * rotation;

			yield return null;
		}

		// The shutter animation hides the camera view when it ends, while the Selfie view takes
		// over touch and visibility.
		Gui.Views.SelfieCamera.Play("TakePicture", () => { Gui.Views.SelfieCamera.Hide(); });

		SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.FirstSelfie();

		Gui.Views.Selfie.Show();
		Gui.Views.Selfie.Play("IntroCamera", null);
		Gui.Instance.OnlyTouchView = Gui.Views.Selfie;
		Gui.Instance.OnlyVisibleView = Gui.Views.Selfie;

		// Wait briefly for it to Hide (to prevent rendering two cameras)
		yield return new WaitForSeconds(0.06666667f);

		// The capture is written before the count check, so the new PNG is included when
		// TakenCount is compared with Total.
		TakeScreenshot();

		if (Selfies.TakenCount == Selfies.Total)
		{
			SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.AllSelfies ();
		}
		Gui.Views.Selfie.LoadPicture(Milestones.GetOrCreateMilestoneDef(this.gameObject.scene.name), textures[0]);

		// Waits until the Selfie view is closed or starts hiding, then undoes the changes made at
		// the start.
		while (Gui.Views.Selfie.Visible && !Gui.Views.Selfie.Hiding)
			yield return null;

		Game.Instance.CurrentLander.MeshObject.transform.parent = landerMeshParent;
		Game.Instance.CurrentLander.MeshObject.transform.localPosition = landerMeshLocal;
		Game.Instance.CurrentLander.MeshObject.transform.localRotation = landerMeshRotation;
		Game.Instance.CurrentLander.MeshObject.transform.localScale = landerMeshScale;
		Game.Instance.MainCamera.Camera.enabled = true;
		Game.Instance.CurrentSelfieCamera = null;
		SelfieCamera.enabled = false;
		Game.Instance.CurrentLander.Animator.SetBool("selfie", false);

		Gui.Instance.OnlyTouchView = null;
		Gui.Instance.OnlyVisibleView = null;

		GameInput.Instance.Enabled = true;
		Game.Instance.CurrentLander.CustomMovement = false;
		Game.Instance.CurrentLander.Rigidbody.isKinematic = false;
		// The lander is launched at AfterVelocity, and its fuel is raised to at least AfterFuel of
		// the maximum without lowering it. For example, MaxFuel 100 and AfterFuel 0.5 leave at
		// least 50.
		Game.Instance.CurrentLander.Rigidbody.velocity = AfterVelocity;
		Game.Instance.CurrentLander.Fuel = Mathf.Max(Game.Instance.CurrentLander.Fuel, Game.Instance.CurrentLander.MaxFuel * AfterFuel);

		// The saved flag stops SelfieTutorial from showing its hint again.
		SaveGame.Instance.SelfieTutorialDone = true;
		SaveGame.Instance.Save ();

		onSelfieMoment = false;

	}

	/// <summary>
	/// Renders each non-GUI camera into the two shared textures. ComposeCamera's background
	/// material then combines them as _Tex1 and _Tex2 into textures[0], which is saved as the full
	/// PNG and shrunk into the thumbnail.
	/// </summary>
	void TakeScreenshot ()
	{
		float borderX = 0;
		// borderX is 0, so borderY is 0 as well and each camera keeps its full viewport during
		// capture.
		float borderY = borderX * Screen.width / Screen.height;
		Renderer background = Game.Instance.ComposeCamera.GetComponentInChildren<Renderer>(true);
        Game.Instance.ComposeCamera.gameObject.SetActive(true);
        // MoveToCameraCorner is updated by hand so the background is placed before the compose
        // camera renders.
        Game.Instance.ComposeCamera.GetComponentInChildren<MoveToCameraCorner>().Update();
		background.sharedMaterial.SetTexture("_Tex1", null);
		background.sharedMaterial.SetTexture("_Tex2", null);
		RenderToTexture(Game.Instance.ComposeCamera, textures[0]);
		Game.Instance.ComposeCamera.gameObject.SetActive(false);

		int textureIndex = 0;
		foreach (Camera camera in Camera.allCameras)
		{
			if (camera == Gui.Instance.GuiCamera)
				continue;
			// Only as many cameras are captured as there are textures; any others are skipped.
			if (textureIndex >= textures.Length)
				break;
			camera.rect = new Rect(borderX, borderY, 1f - borderX * 2f, 1f - borderY * 2f);
			RenderToTexture(camera, textures[textureIndex]);
			camera.rect = new Rect(0, 0, 1, 1);
			textureIndex++;
		}

        Game.Instance.ComposeCamera.gameObject.SetActive(true);
        background.sharedMaterial.SetTexture("_Tex1", textures[0]);
		background.sharedMaterial.SetTexture("_Tex2", textures[1]);
		RenderToTexture(Game.Instance.ComposeCamera, textures[0]);
		Game.Instance.ComposeCamera.gameObject.SetActive(false);

		// Copy down
		Graphics.Blit(textures[0], thumbnailRenderTexture);  
		// The blit scales the full image into the quarter-size render texture. ReadPixels copies
		// it back into the thumbnail texture, and Apply uploads it.
		RenderTexture.active = thumbnailRenderTexture;  
		thumbnail.ReadPixels(new Rect(0, 0, thumbnailRenderTexture.width, thumbnailRenderTexture.height), 0, 0);  
		thumbnail.Apply();  
		RenderTexture.active = null;

		
		Selfies.Write(this.gameObject.scene.name, textures[0]);
		Selfies.WriteThumbnail(this.gameObject.scene.name, thumbnail);

		// The last thumbnail stays reachable through the public thathumb field.
		thathumb = thumbnail;

	}
	
	public Texture2D thathumb;

	static void RenderToSmallTexture (Camera camera, Texture2D texture, RenderTexture renderTexture)
	{
	}

	static void RenderToTexture (Camera camera, Texture2D texture)
	{
		// Every render goes through the shared screen-sized renderTexture and is read back over
		// the whole screen rect. The camera target and the active render texture are cleared
		// afterwards so later rendering goes to the screen again.
		camera.targetTexture = renderTexture;
		camera.Render();
		RenderTexture.active = renderTexture;
		texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		texture.Apply();
		camera.targetTexture = null;
		RenderTexture.active = null;
	}
}
