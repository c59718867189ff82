/*
 * Fits a GUI element to the orthographic GUI camera's view. The box's bounds come from its own
 * position and scale, and Apply moves and uniformly scales the parent so the box fills the view.
 * It refits at start and whenever the screen size changes.
 */
using UnityEngine;

public class BoundingBox : MonoBehaviour
{
    private int width;
    private int height;
    public TextAlignment Alignment = TextAlignment.Center;
    private Bounds bounds;
    public Bounds Bounds { get { return bounds; } }
    public bool DisableAlignment;

    private void UpdateBounds()
    {
        var size = transform.localScale;size.z = 0;
        bounds = new Bounds(transform.position, size);
    }

    void Start()
    {
        Apply();
    }

    private void Update()
    {
        // Apply caches the screen size, so this refits only on frames where the size has changed.
        if (width != Screen.width || height != Screen.height)
        {
            Apply();
        }
    }

    public void Apply()
    {
        width = Screen.width;
        height = Screen.height;
        UpdateBounds();
        if (DisableAlignment)
        {
            return;
        }
        Gui.RunOnInstance(this, () =>
        {
            // The parent is reset first so the bounds are measured without a previous fit, and
            // then they are recomputed.
            transform.parent.localPosition = Vector3.zero;
            transform.parent.localScale = Vector3.one;
            
            UpdateBounds();
            var guiCamera = Gui.Instance.GuiCamera;
            float ar = guiCamera.aspect;
            // An orthographic camera shows 2×orthographicSize units vertically and aspect times
            // that horizontally.
            Bounds cameraBounds = new Bounds(guiCamera.transform.position, 
                new Vector3(guiCamera.orthographicSize * ar * 2, guiCamera.orthographicSize * 2));

            var offset = cameraBounds.center - Bounds.center;

            GuiView v = transform.parent.GetComponent<GuiView>();
            if (v == null)
            {
                return;
            }
            offset.z = -v.ZIndex;
            float scale;
            // When the view is wider than the box, height sets the scale and Alignment places the
            // spare width. For example, a 20×10 camera and an 8×8 box give a scale of 1.25 and a
            // Left shift of (8·2−8)/2·1.25 = 5.
            if (ar > Bounds.size.x / Bounds.size.y)
            {
                scale = cameraBounds.size.y / Bounds.size.y;
                if (Alignment == TextAlignment.Left)
                {
                    offset.x -= (Bounds.size.y * ar - Bounds.size.x) / 2 * scale;
                }
                else if (Alignment == TextAlignment.Right)
                {
                    offset.x += (Bounds.size.y * ar - Bounds.size.x) / 2 * scale;
                }
            }
            else
            {
                // Otherwise width sets the scale and no alignment shift applies.
                scale = cameraBounds.size.x / Bounds.size.x;
            }

            transform.parent.Translate(offset);
            transform.parent.localScale = new Vector3(scale, scale, scale);
        });
    }
}
