/*
 * Lays out one cell per milestone that has selfies in a two-row scroll, reveals the cells one by
 * one, and loads a cell's picture only while it is visible. Load picks a picture, a skipped box
 * that replays the platform, or an empty box. Pictures are decoded in a Jobs job by a TextureLoad
 * and then copied on the main thread into a pooled texture. Unload cancels a pending load and
 * returns the texture to the pool; byte arrays are pooled too. Showing the gallery disables game
 * input and, after the intro, the main camera; hiding it restores both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Prime31;
using Random = UnityEngine.Random;
using UnityEngine;

public class SelfieGalleryView : GuiView
{
	public GuiScroll Scroll;
	public float ItemDelay = 0.033333335f;
	public float ItemsDelay = 0.25f;
	public SelfieGalleryItemView ItemTemplate;
	public GuiButton Close;
	public Vector2 ItemSeparation = new Vector2(4.9f, 3.5f);
	public Texture TransparentTexture;

	List<SelfieGalleryItemView> Items;
	/// <summary>
	/// Textures released by Unload, reused by GetTexture only on an exact width and height match;
	/// the pool has no size limit.
	/// </summary>
	List<Texture> texturePool = new List<Texture>();
	/// <summary>
	/// Byte arrays handed out by GetBuffer and queued back by ReturnBuffer.
	/// </summary>
	Queue<byte[]> bufferPool = new Queue<byte[]>();
	/// <summary>
	/// A screen-sized texture created the first time a picture is opened and shared by every cell
	/// for the full picture.
	/// </summary>
	private Texture2D bigTexture;

	protected override void Start()
	{
		base.Start();

		// Keeps column spacing in screen proportion: with y 3.5 on a 1920 by 1080 screen, x
		// becomes about 6.22.
		ItemSeparation.x = ItemSeparation.y * Screen.width / Screen.height;
		
		Close.Click = HideAnimated;
	}

	void CreateItems()
	{
		// Items are built only once; later calls reuse them, so the FocusChanged handler below is
		// also added only once.
		if (Items != null && Items.Count > 0)
		{
			return;
		}

		ItemTemplate.Hide();
		Items = new List<SelfieGalleryItemView>();
		var index = 0;

		for (var i = 0; i < Milestones.List.Count; i++)
		{
			// Milestones with no selfies get no cell, so index counts only the cells that are
			// created.
			if (Milestones.List[i].SelfieCount == 0)
			{
				continue;
			}

			var item = Instantiate<SelfieGalleryItemView>(ItemTemplate);
			// Fills two rows column by column: index 0 sits at the template offset, 1 one row
			// down, 2 one column right, 3 right and down.
			item.transform.localPosition = ItemTemplate.transform.position + new Vector3(index / 2 * ItemSeparation.x, -((index % 2) * ItemSeparation.y));
			// Shows the platform number only once the lander has reached it, and a placeholder
			// otherwise.
			item.Title.text = item.Title.sceneText.Replace("{N}", SaveGame.Instance.MaxLanderPlatform >= Milestones.List[i].Platform ? Milestones.List[i].Platform.ToString() : "--");
			item.transform.parent = ItemTemplate.transform.parent;
			item.Milestone = Milestones.List[i];
			item.Gallery = this;
			item.Button.Click = () => { };
			Items.Add(item);

			index++;
		}

		// Width covers the columns plus one spare: 5 items give (5+1)/2 = 3 columns, so the
		// content is 4 separations wide.
		Scroll.ContentSize = new Vector3(ItemSeparation.x * ((Items.Count + 1)/2 + 1), Scroll.Window.size.y);
		Gui.Instance.FocusChanged += GuiFocusChanged;
	}

	private void GuiFocusChanged(GuiView view)
	{
	}

	public override void ShowAnimated()
	{
		// The scroll is reset to the start each time the gallery opens.
		Scroll.Offset = Vector3.zero;
		Scroll.UpdateContentPosition();

		CreateItems();
		Show();
		StartCoroutine(ShowItems());

		GameInput.Instance.Enabled = false;
		// The camera is turned off only when the intro finishes, and only if a Game exists.
		Play("Intro", () => { if (Game.HasInstance()) Game.Instance.MainCamera.Camera.enabled = false; });
	}

	public override void HideAnimated()
	{
		for (var i = 0; i < Items.Count; i++)
		{
			Items[i].HideAnimated();
		}

		base.HideAnimated();

		GameInput.Instance.Enabled = true;
		if (Game.HasInstance()) Game.Instance.MainCamera.Camera.enabled = true;
	}

	/// <summary>
	/// Hides every cell, waits ItemsDelay, then activates and animates the cells one per ItemDelay
	/// wait, in layout order.
	/// </summary>
	IEnumerator ShowItems()
	{
		for (var i = 0; i < Items.Count; i++) Items[i].Hide();

		yield return new WaitForSeconds(ItemsDelay);

		var delay = new WaitForSeconds(ItemDelay);

		for (var i = 0; i < Items.Count; i++)
		{
			Items[i].gameObject.SetActive(true);
			Items[i].ShowAnimated();
			yield return delay;
		}
	}

	byte[] GetBuffer()
	{
		if (bufferPool.Count > 0)
		{
			return bufferPool.Dequeue();
		}

		// An empty pool yields a one-byte array; loadFromPng swaps in a large enough array when
		// needed.
		return new byte[1];
	}

	void ReturnBuffer(byte[] buffer)
	{
		bufferPool.Enqueue(buffer);
	}

	/// <summary>
	/// Takes the first pooled texture of exactly this size out of the pool, or makes a new RGB24
	/// texture without mipmaps.
	/// </summary>
	Texture2D GetTexture(int width, int height)
	{
		Texture2D result = null;
		for (var i = 0; i < texturePool.Count; i++)
		{
			var texture = texturePool[i];
			if (texture.width != width || texture.height != height)
			{
				continue;
			}

			result = (Texture2D) texture;
			texturePool.RemoveAt(i);
			break;
		}

		if (result == null)
		{
			result = new Texture2D(width, height, TextureFormat.RGB24, false);
		}

		return result;
	}

	void ReturnTexture(Texture texture)
	{
		texturePool.Add(texture);
	}

	/// <summary>
	/// One picture load for one cell; Canceled is set by Unload and is checked while decoding and
	/// after the job finishes.
	/// </summary>
	class TextureLoad
	{
		private byte[] data;
		public bool Canceled;
		public SelfieGalleryItemView item;
		private SelfieGalleryView view;
		private string scenename;

		public TextureLoad(string scenename, SelfieGalleryItemView item, SelfieGalleryView view)
		{
			this.item = item;
			this.scenename = scenename;
			this.view = view;
		}

		/// <summary>
		/// Decodes the PNG into packed RGB bytes with its rows in reverse order, matching the
		/// bottom-first row order of Texture2D raw data; width is the row length divided by three.
		/// </summary>
		void loadFromPng(string path, out int width, out int height)
		{
			width = 1;
			data = Selfies.ReadFromPath(path, view.GetBuffer());
			var reader = new Hjg.Pngcs.PngReader(new System.IO.MemoryStream(data));
			var pixelBytes = 3 * reader.ImgInfo.Rows * reader.ImgInfo.Cols;
			var buffer = view.GetBuffer();
			if (pixelBytes > buffer.Length)
			{
				buffer = new byte[pixelBytes];
			}

			// Writing starts at the last row slot. After each row the index has moved one row
			// forward, so subtracting two rows lands on the previous slot: with 2 rows of 6 bytes,
			// row 0 fills bytes 6 to 11 and row 1 fills bytes 0 to 5.
			var index = (reader.ImgInfo.Rows - 1) * reader.ImgInfo.BytesPerRow;

			height = reader.ImgInfo.Rows;
			for (var i = 0; i < reader.ImgInfo.Rows; i++)
			{
				var row = reader.ReadRowByte(i).GetScanlineByte();
				width = row.Length / 3;

				for (var j = 0; j < row.Length; j++)
				{
					buffer[index] = row[j];
					index++;
				}

				index -= row.Length * 2;

				// Stopping early leaves the remaining rows unwritten.
				if (Canceled)
				{
					break;
				}
			}

			// The file bytes go back to the pool, and data now holds the pixels.
			view.ReturnBuffer(data);
			data = buffer;
		}

		/// <summary>
		/// Thumbnail bytes are used as raw pixel data, and the size comes from the stored metadata.
		/// </summary>
		private void loadRaw(string path, out int width, out int height)
		{
			data = Selfies.ReadFromPath(path, view.GetBuffer());

			var size = Selfies.ReadMetadata(path);

			width = (int)size.x;
			height = (int)size.y;
		}

		public IEnumerator Load()
		{
			item.Loading = true;
			var loading = true;
			var path = Selfies.GetPath(scenename);
			int width = 1, height = 1;
			var thumbPath = Selfies.GetThumbnailPath(scenename);
			var thumbnailExists = Selfies.ThumbnailExists(scenename);
			// Reading runs as a job. data, width and height are read only after it clears loading.
			Jobs.Instance.AddJob(() =>
			{
				if (thumbnailExists)
				{
					loadRaw(thumbPath, out width, out height);
				}
				else
				{
					loadFromPng(path, out width, out height);
				}

				loading = false;
			});

			while (loading)
			{
				yield return null;
			}

			// A load canceled during reading stops here, before any texture is taken from the
			// pool.
			if (Canceled)
			{
				yield break;
			}

			// The texture size must match the decoded data for LoadRawTextureData; the byte array
			// can return to the pool once it is copied.
			var texture = view.GetTexture(width, height);
			texture.LoadRawTextureData(data);
			view.ReturnBuffer(data);
			texture.Apply();
			item.UpdateAspect(texture.width * 1f / texture.height);
			item.Picture.gameObject.SetActive(true);

			item.Picture.material.mainTexture = texture;

			// Opening a cell reads the full selfie into the shared big texture and shows it in the
			// Selfie view.
			item.Button.Click = () =>
			{
				Gui.Views.Selfie.ShowAnimated();
				if (view.bigTexture == null)
				{
					view.bigTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
				}

				Selfies.Read(scenename, view.bigTexture);
				Gui.Views.Selfie.LoadPicture(item.Milestone, view.bigTexture);
			};
			item.SkippedBox.gameObject.SetActive(false);

			item.Loading = false;
		}
	}

	List<TextureLoad> loaders = new List<TextureLoad>();

	/// <summary>
	/// Called when a cell becomes visible. It starts with the transparent placeholder at screen
	/// aspect, then picks one of three states: with MaxLanderPlatform 5, a platform 5 milestone
	/// with a selfie shows the picture, platform 3 without one shows the skipped box, and platform
	/// 5 without one stays empty.
	/// </summary>
	public void Load(SelfieGalleryItemView item)
	{
		var scenename = item.Milestone.SceneName;
		item.Picture.material.mainTexture = TransparentTexture;
		item.UpdateAspect(Screen.width * 1f / Screen.height);

		if (Selfies.Exists(scenename) && item.Milestone.Platform <= SaveGame.Instance.MaxLanderPlatform)
		{
			var loader = new TextureLoad(scenename, item, this);
			loaders.Add(loader);
			StartCoroutine(loader.Load());

			item.EmptyBox.gameObject.SetActive(false);
			item.SkippedBox.gameObject.SetActive(false);
			item.PictureBox.gameObject.SetActive(true);
		}
		else if (item.Milestone.Platform < SaveGame.Instance.MaxLanderPlatform)
		{
			// Only platforms strictly below the reached one count as skipped; pressing the cell
			// then replays that platform.
			item.Button.Click = () =>
			{
				HideAnimated();
				Game.Instance.GoBackToPlatform(item.Milestone.Platform);
			};
			item.EmptyBox.gameObject.SetActive(false);
			item.SkippedBox.gameObject.SetActive(true);
			item.PictureBox.gameObject.SetActive(false);
		}
		else
		{
			item.Button.Click = null;
			item.EmptyBox.gameObject.SetActive(true);
			item.SkippedBox.gameObject.SetActive(false);
			item.PictureBox.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Called when a cell leaves view. It cancels the first pending load for the cell and pools any
	/// real texture, then restores the placeholder so the same texture is not pooled twice.
	/// </summary>
	public void Unload(SelfieGalleryItemView item)
	{
		TextureLoad toDelete = null;
		foreach (var load in loaders)
		{
			if (load.item == item)
			{
				load.Canceled = true;
				toDelete = load;
				break;
			}
		}

		if (toDelete != null)
		{
			loaders.Remove(toDelete);
		}

		if (item.Picture.material.mainTexture != null && item.Picture.material.mainTexture != TransparentTexture)
		{
			ReturnTexture(item.Picture.material.mainTexture);
			item.Picture.material.mainTexture = TransparentTexture;
		}
	}

	/// <summary>
	/// The back button closes the gallery only while it is visible and not already hiding.
	/// </summary>
	public override bool OnMenuButton()
	{
		if (Visible && !Hiding)
		{
			HideAnimated();
			return true;
		}

		return false;
	}

	public override bool HandlesMenuButton()
	{
		return Visible && !Hiding;
	}
}
