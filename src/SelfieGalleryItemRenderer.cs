/*
 * Passes the renderer's visibility callbacks to the nearest parent SelfieGalleryItemView, found at
 * Start, so its picture is loaded only while on screen.
 */
using UnityEngine;

public class SelfieGalleryItemRenderer : GuiView
{
	SelfieGalleryItemView itemView;

	protected override void Start()
	{
		base.Start();

		itemView = GetComponentInParent<SelfieGalleryItemView>();
	}

	void OnBecameVisible()
	{
		itemView.OnBecameVisible();
	}
	void OnBecameInvisible()
	{
		itemView.OnBecameInvisible();
	}
}
