/*
 * Runs the opening control tutorial. The lander is frozen with no gravity, extra drag and no fuel
 * use, and the camera zooms onto it with the Default layer hidden. The player holds left, then
 * right, each for MinimumHoldTime seconds, then both at once. The lander is then placed above
 * platform 2 and every saved setting is restored. The falling threshold is put back only once the
 * lander reaches that platform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class StartTutorialView : GuiView {

  public Animation LeftHint;

  public Animation RightHint;

  public Animation LeftHint2;

  public Animation RightHint2;

  public Vector3 LandPlatformOffset = new Vector3(0, 10, 0);

  public Vector3 LandPlatformVelocity = new Vector3(0, -2, 0);

  public float MinimumHoldTime = 1;

  public float StartWaitTime = 1;

  public void DoTutorial() {
    // Skipped when the lander carries either auto-landing component.
    if (Game.Instance.CurrentLander.GetComponent<AutoLander>() != null || Game.Instance.CurrentLander.GetComponent<AutoLander2> () != null) {
      return;
    }
    StartCoroutine(DoTutorialCoroutine());
  }

  private IEnumerator DoTutorialCoroutine() {
    // Input stays off through the start wait and the camera zoom, and is turned back on only after
    // Show.
    GameInput.Instance.Enabled = false;

    yield return new WaitForSeconds(StartWaitTime);

    Quaternion previousCameraRotation =
      Game.Instance.MainCamera.transform.rotation;
    Game.Instance.MainCamera.CustomMovement = true;

    float fuelPerFrame = Game.Instance.CurrentLander.FuelPerFrame;
    // The saved rate is written back just before the lander drops toward platform 2.
    Game.Instance.CurrentLander.FuelPerFrame = 0;

    Gui.Instance.OnlyTouchView = this;
    Gui.Instance.OnlyVisibleView = this;

    var rigidbody = Game.Instance.CurrentLander.Rigidbody;
    rigidbody.useGravity = false;
    float previousDrag = rigidbody.drag;
    rigidbody.drag = 1;

    float startFov = Game.Instance.MainCamera.HorizontalFov.HorizontalFieldOfView;
    // The target position is read again on every step, so the camera follows the drifting lander
    // at its own depth. The field of view shrinks to a third over 0.8 seconds.
    var animation = AnimateMainCamera(() => {
      var position = Game.Instance.CurrentLander.transform.position;
      position.z = Game.Instance.MainCamera.transform.position.z;
      return position;
    }, Quaternion.AngleAxis(90, Vector3.right), startFov / 3, 0.8f);
    // The animation is stepped here so that each fixed step also keeps 95% of the velocity. After
    // 12 steps about 0.54 of it remains.
    while (animation.MoveNext()) {
      rigidbody.velocity *= 0.95f;
      yield return new WaitForFixedUpdate();
    }
    rigidbody.velocity = Vector3.zero;

    Game.Instance.MainCamera.Camera.GetComponent<FlareLayer>().enabled = false;
    int previousCullingMask = Game.Instance.MainCamera.Camera.cullingMask;
    // Clears only the Default layer's bit and keeps the rest of the mask, so it can be restored
    // exactly later.
    Game.Instance.MainCamera.Camera.cullingMask =
      previousCullingMask & ~(1 << LayerMask.NameToLayer("Default"));

    // Holds the camera over the lander for the whole tutorial. It never ends by itself and is
    // stopped after the lander is moved.
    var updateCoroutine = UpdateCoroutine();
    StartCoroutine(updateCoroutine);

    var timerSequence = Sequences["Timer"];
    timerSequence.gameObject.SetActive(true);

    Show();
    Play("Intro");
    GameInput.Instance.Enabled = true;
    GameInput.Instance.RightEnabled = false;

    // Repeats until left is held for the full time. An early release plays TimerOutro and starts
    // again from LeftIntro.
    while (true) {
      PlaySingle("LeftIntro");
      while (!GameInput.Instance.Left) {
        if (!LeftHint.isPlaying) {
          LeftHint.gameObject.SetActive(true);
          LeftHint.Play();
        }
        if (LeftHint2 != null && !LeftHint2.isPlaying) {
          LeftHint2.Play();
        }
        yield return null;
      }
      PlaySingle("LeftOutro");
      if (LeftHint2 != null) {
        LeftHint2.Stop();
      }
      float startTime = Time.realtimeSinceStartup;
      PlaySingle("TimerIntro");
      timerSequence.SetCurrentFrame(0);
      while (GameInput.Instance.Left &&
          Time.realtimeSinceStartup - startTime < MinimumHoldTime) {
        // Real time is used, so time scale does not matter. With MinimumHoldTime 1, 0.5 seconds
        // held and a 20-frame timer, the frame is 10.
        float amount =
          (Time.realtimeSinceStartup - startTime) / MinimumHoldTime;
        timerSequence.SetCurrentFrame(Mathf.RoundToInt(
              amount * timerSequence.Length));
        yield return null;
      }
      // True only when the hold loop ended by running out of time, not by a release.
      if (Time.realtimeSinceStartup - startTime >= MinimumHoldTime) {
        PlaySingle("TimerComplete");
        break;
      }
      PlaySingle("TimerOutro");
    }

    Play("Part1Out");
    {
      // Waits up to 3 seconds for both buttons to be let go. The flags are then cleared so a held
      // press cannot count toward the next part.
      float startTime = Time.realtimeSinceStartup;
      while ((GameInput.Instance.Left ||
          GameInput.Instance.Right) &&
          Time.realtimeSinceStartup - startTime < 3) {
        yield return null;
      }
    }
    GameInput.Instance.Left =
      GameInput.Instance.Right = false;

    Play("Part2In");
    GameInput.Instance.RightEnabled = true;
    GameInput.Instance.LeftEnabled = false;
    while (true) {
      PlaySingle("RightIntro");
      while (!GameInput.Instance.Right) {
        if (!RightHint.isPlaying) {
          RightHint.gameObject.SetActive(true);
          RightHint.Play();
        }
        if (RightHint2 != null && !RightHint2.isPlaying) {
          RightHint2.Play();
        }
        yield return null;
      }
      PlaySingle("RightOutro");
      if (RightHint2 != null) {
        RightHint2.Stop();
      }
      float startTime = Time.realtimeSinceStartup;
      PlaySingle("TimerIntro");
      timerSequence.SetCurrentFrame(0);
      while (GameInput.Instance.Right &&
          Time.realtimeSinceStartup - startTime < MinimumHoldTime) {
        float amount =
          (Time.realtimeSinceStartup - startTime) / MinimumHoldTime;
        timerSequence.SetCurrentFrame(Mathf.RoundToInt(
              amount * timerSequence.Length));
        yield return null;
      }
      if (Time.realtimeSinceStartup - startTime >= MinimumHoldTime) {
        PlaySingle("TimerComplete");
        break;
      }
      PlaySingle("TimerOutro");
    }

    // Left comes back for part three. There, both sides only have to be pressed together, with no
    // timer.
    GameInput.Instance.LeftEnabled = true;
    Play("Part2Out");
    {
      float startTime = Time.realtimeSinceStartup;
      while ((GameInput.Instance.Left ||
          GameInput.Instance.Right) &&
          Time.realtimeSinceStartup - startTime < 3) {
        yield return null;
      }
    }
    GameInput.Instance.Left =
      GameInput.Instance.Right = false;

    Play("Part3In");
    PlaySingle("LeftIntro");
    PlaySingle("RightIntro");
    while (!(GameInput.Instance.Right &&
        GameInput.Instance.Left)) {
      if (!LeftHint.isPlaying) {
        LeftHint.gameObject.SetActive(true);
        LeftHint.Play();
      }
      if (!RightHint.isPlaying) {
        RightHint.gameObject.SetActive(true);
        RightHint.Play();
      }
      yield return null;
    }

    PlaySingle("LeftOutro");
    if (LeftHint2 != null) {
      LeftHint2.Stop();
    }
    PlaySingle("RightOutro");
    if (RightHint2 != null) {
      RightHint2.Stop();
    }
    Play("Outro");

    // The lander is placed at platform 2's position plus LandPlatformOffset. The follow coroutine
    // is stopped one frame later.
    Game.Instance.CurrentLander.transform.position =
      WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(2) +
        LandPlatformOffset;

    yield return null;

    StopCoroutine(updateCoroutine);
    Game.Instance.MainCamera.Camera.GetComponent<FlareLayer>().enabled = true;
    Game.Instance.CurrentLander.FuelPerFrame = fuelPerFrame;
    Game.Instance.MainCamera.Camera.cullingMask = previousCullingMask;
    rigidbody.drag = previousDrag;
    rigidbody.useGravity = true;
    rigidbody.velocity = LandPlatformVelocity;

    // The camera eases back to its follow target, saved rotation and starting field of view over
    // the default 0.3 seconds.
    animation = AnimateMainCamera(Game.Instance.MainCamera.Target, 
        previousCameraRotation,
        startFov);
    while (animation.MoveNext()) {
      yield return null;
    }

    float previousFallingFastMinThreshold =
      Game.Instance.CurrentLander.FallingFastMinThreshold;
    // The raised threshold stays in place until the lander reaches platform 2 at the end.
    Game.Instance.CurrentLander.FallingFastMinThreshold = 10;

    Game.Instance.MainCamera.CustomMovement = false;

    // Touch and visibility stay exclusive to this view until Outro finishes.
    while (IsPlaying) {
      yield return null;
    }

    Gui.Instance.OnlyTouchView = null;
    Gui.Instance.OnlyVisibleView = null;

    Hide();

    while (SaveGame.Instance.LanderPlatform < 2) {
      yield return null;
    }

    Game.Instance.CurrentLander.FallingFastMinThreshold =
      previousFallingFastMinThreshold;
  }

  /// <summary>
  /// Eases the camera over duration seconds of scaled time, then snaps exactly to the target. With
  /// duration &lt;= 0 it only snaps.
  /// </summary>
  private static IEnumerator AnimateMainCamera(Func<Vector3> targetPosition,
      Quaternion targetRotation, float targetFov, float duration = 0.3f) {
    float startTime = Time.time;
    var cameraFov = Game.Instance.MainCamera.HorizontalFov;
    float startFov = cameraFov.HorizontalFieldOfView;
    var startPosition = Game.Instance.MainCamera.transform.position;
    var startRotation = Game.Instance.MainCamera.transform.rotation;
    // Each frame, the elapsed fraction from 0 up to just below 1 goes through Tween.CubicEaseInOut
    // before the lerps. The target position is sampled again each frame.
    while (Time.time - startTime < duration) {
      float t = (Time.time - startTime) / duration;
      t = Tween.CubicEaseInOut(t, 0, 1, 1);
      cameraFov.HorizontalFieldOfView = Mathf.Lerp(startFov, targetFov, t);
      Game.Instance.MainCamera.transform.position =
        Vector3.Lerp(startPosition, targetPosition(), t);
      Game.Instance.MainCamera.transform.rotation = Quaternion.Slerp(
          startRotation, targetRotation, t);
      yield return null;
    }
    Game.Instance.MainCamera.transform.position = targetPosition();
    Game.Instance.MainCamera.transform.rotation = targetRotation;
    cameraFov.HorizontalFieldOfView = targetFov;
  }

  private IEnumerator UpdateCoroutine() {
    while (true) {
      var position = Game.Instance.CurrentLander.transform.position;
      position.z = Game.Instance.MainCamera.transform.position.z;
      Game.Instance.MainCamera.transform.position = position;
      yield return null;
    }
  }
}
