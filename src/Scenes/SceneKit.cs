using System;
using Flux;
using TMPro;
using UnityEngine;

/// <summary>
/// What the start's scene builders (src/Scenes) make objects with: plain objects, blank
/// placeholder art (a box mesh and a renderer), texts with the templates their views fill,
/// buttons that taps hit, and views with their "Intro" and "Outro" sequences. Engine scene files
/// are not written; these builders stand in for them.
/// </summary>
public static class SceneKit
{
	public static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default(Vector3), bool active = true)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		go.SetActive(active);
		return go;
	}

	public static T Obj<T>(string name, Transform parent = null, Vector3 localPosition = default(Vector3), bool active = true) where T : Component
	{
		return Obj(name, parent, localPosition, active).AddComponent<T>();
	}

	/// <summary>An axis-aligned box of the given size around its pivot.</summary>
	public static Mesh BoxMesh(Vector3 size)
	{
		var mesh = new Mesh();
		var e = size * 0.5f;
		var v = new Vector3[8];
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
		mesh.vertices = v;
		mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		return mesh;
	}

	/// <summary>Blank placeholder art: a box mesh with a renderer and a material.</summary>
	public static MeshRenderer Art(GameObject go, Vector3 size)
	{
		go.AddComponent<MeshFilter>().sharedMesh = BoxMesh(size);
		var renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material(Shader.Find("Standard"));
		return renderer;
	}

	/// <summary>An audio source with a blank one-second clip.</summary>
	public static AudioSource Sound(string name, Transform parent)
	{
		var source = Obj<AudioSource>(name, parent);
		source.playOnAwake = false;
		source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
		return source;
	}

	public static TextMeshPro Text(Transform parent, string name, string template, Vector3 localPosition = default(Vector3))
	{
		var text = Obj<TextMeshPro>(name, parent, localPosition);
		text.sceneText = template;
		return text;
	}

	/// <summary>A button whose 2D collider (size in the GUI camera's units) takes taps.</summary>
	public static T Button<T>(Transform parent, string name, Vector3 localPosition, Vector2 size) where T : GuiButton
	{
		var go = Obj(name, parent, localPosition);
		go.layer = parent != null ? parent.gameObject.layer : 0;
		go.AddComponent<BoxCollider2D>().size = size;
		return go.AddComponent<T>();
	}

	public static GuiButton Button(Transform parent, string name, Vector3 localPosition, Vector2 size)
	{
		return Button<GuiButton>(parent, name, localPosition, size);
	}

	/// <summary>An empty sequence that plays for the given number of frames at 60 per second.</summary>
	public static FSequence Sequence(Transform parent, string name, int frames, bool active = true)
	{
		var sequence = Obj<FSequence>(name, parent, Vector3.zero, active);
		sequence.FrameRate = 60;
		sequence.Length = frames;
		return sequence;
	}

	/// <summary>
	/// A view with "Intro" and "Outro" sequences (a quarter second each) and a "Content" child
	/// that holds what it shows. A hidden view starts with its direct children off.
	/// </summary>
	public static T View<T>(Transform parent, string name, bool visible = false, float zIndex = 0) where T : GuiView
	{
		var go = Obj(name, parent);
		go.layer = parent != null ? parent.gameObject.layer : 0;
		Sequence(go.transform, "Intro", 15, visible);
		Sequence(go.transform, "Outro", 15, visible);
		Obj("Content", go.transform, Vector3.zero, visible).layer = go.layer;
		var view = go.AddComponent<T>();
		view.ZIndex = zIndex;
		return view;
	}

	/// <summary>The view's "Content" child, where its buttons and texts go.</summary>
	public static Transform Content(GuiView view)
	{
		return view.transform.Find("Content");
	}
}
