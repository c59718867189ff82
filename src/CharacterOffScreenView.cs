/*
 * Each frame, checks whether the current lander lies inside the main camera's viewport. If it
 * does, the view disables the character camera and hides itself. If it does not, the view shows
 * itself and enables the character camera at the lander position plus CameraOffset. It also points
 * its track at the lander, clamped into the game plane bounds shrunk by ArrowMargin on every side.
 */
using UnityEngine;

public class CharacterOffScreenView : GuiView
{
    public GuiTrack Track;
    public float ArrowMargin = 2;
    public Vector3 CameraOffset = new Vector3(0, 0, -9);

    protected override void Update()
    {
        base.Update();

        if(!Game.HasInstance() || Game.Instance.CurrentLander == null)
        {
            return;
        }

        Camera characterCamera = Game.Instance.CharacterCamera;
        Vector3 landerPosition = Game.Instance.CurrentLander.transform.position;

        Camera camera = Game.Instance.MainCamera.Camera;
        Vector3 viewportPosition = camera.WorldToViewportPoint(landerPosition);
        // Viewport coordinates run from 0 to 1 across the screen; because the comparisons are
        // strict, a lander exactly on an edge counts as off screen.
        if (viewportPosition.x > 0 && viewportPosition.x < 1 && viewportPosition.y > 0 && viewportPosition.y < 1)
        {
            characterCamera.enabled = false;
            if (Visible && !Hiding)
            {
                HideAnimated();
            }
        }
        else
        {
            Bounds gamePlaneBounds = Game.Instance.MainCamera.GamePlaneBounds;
            characterCamera.enabled = true;
            if (!Visible)
            {
                ShowAnimated();
            }


            var trackingPoint = landerPosition;
            trackingPoint.x = Mathf.Clamp(trackingPoint.x, gamePlaneBounds.min.x + ArrowMargin, gamePlaneBounds.max.x - ArrowMargin);
            trackingPoint.y = Mathf.Clamp(trackingPoint.y, gamePlaneBounds.min.y + ArrowMargin, gamePlaneBounds.max.y - ArrowMargin);
            Track.Point = trackingPoint;

            Vector3 cameraPosition = landerPosition + CameraOffset;
            characterCamera.transform.position = cameraPosition;
        }
    }
}
