/*
 * One gallery cell for a milestone. Its visibility callbacks ask the owning gallery to load or
 * release its picture, and UpdateAspect widens the content and all three boxes to a
 * width-to-height ratio.
 */
using I2.Loc;

public class SelfieGalleryItemView : GuiView
{
    public TMPro.TextMeshPro Title;
    public UnityEngine.Renderer Picture;
    public UnityEngine.Transform Content;

    public MilestoneDef Milestone;
    public GuiButton Button;
    public SelfieGalleryResizeItem EmptyBox;
    public SelfieGalleryResizeItem SkippedBox;
    public SelfieGalleryResizeItem PictureBox;
    public SelfieGalleryView Gallery;
    public bool Loading;

    public void OnBecameVisible()
    {
        Gallery.Load(this);
    }

    public void OnBecameInvisible()
    {
        Gallery.Unload(this);
    }

    public void UpdateAspect(float aspect)
    {
        // Width follows height: a y scale of 2 with aspect 1.5 gives an x scale of 3.
        Content.transform.localScale = new UnityEngine.Vector3(Content.transform.localScale.y * aspect, Content.transform.localScale.y, 1);
        EmptyBox.UpdateAspect(aspect, Content.position.x);
        SkippedBox.UpdateAspect(aspect, Content.position.x);
        PictureBox.UpdateAspect(aspect, Content.position.x);
    }
}
