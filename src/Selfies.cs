/*
 * Stores one selfie per scene in a selfies folder under persistent data. The full image is a PNG,
 * and the thumbnail is raw texture bytes beside a .meta JSON holding its width and height, since
 * raw data carries no size. TakenCount and Total compare the saved PNGs with the selfie counts in
 * Milestones.List.
 */
using UnityEngine;
using System.IO;
using SimpleJSON;

public static class Selfies
{
	static string BasePath()
	{
		var path = Path.Combine(Application.persistentDataPath, "selfies");
		// The folder is created on every path lookup, so reads and writes never find it missing;
		// the call does nothing if the folder already exists.
		Directory.CreateDirectory(path);
		return path;
	}

	public static string GetPath(string scene)
	{
		return Path.Combine(BasePath(), scene + ".png");
	}

    public static string GetThumbnailPath(string scene)
    {
        return Path.Combine(BasePath(), scene + ".raw");
    }

	public static void Write(string scene, Texture2D texture)
	{
		var bytes = texture.EncodeToPNG();
		string path = GetPath(scene);
		File.WriteAllBytes(path, bytes);
	}

	public static byte[] ReadFromPath(string path, byte[] buffer)
	{
		var stream = File.OpenRead(path);
		// The given buffer is reused when it is large enough, so the returned array may be longer
		// than the file; only the first file-length bytes are its contents.
		if (stream.Length > buffer.Length)
			buffer = new byte[stream.Length];
		stream.Read(buffer, 0, (int)stream.Length);
		stream.Close();
		return buffer;
	}

    public static void Read(string scene, Texture2D texture)
    {
        var bytes = File.ReadAllBytes(GetPath(scene));
        texture.LoadImage(bytes);
    }

	public static bool Exists(string scene)
	{
		return File.Exists(GetPath(scene));
	}

    public static bool ThumbnailExists(string scene)
    {
        return File.Exists(GetThumbnailPath(scene));
    }

	public static int TakenCount
	{
		get
		{
			int n = 0;
			// Counts milestones whose scene has a saved PNG, which is at most one per milestone.
			for (int i = 0; i < Milestones.List.Count; i++)
				if (Exists(Milestones.List[i].SceneName))
					n++;
			return n;
		}
	}

	public static int Total
	{
		get
		{
			// Sums SelfieCount over all milestones, so one milestone can count for more than one
			// selfie.
			int n = 0;
			for (int i = 0; i < Milestones.List.Count; i++)
				n += Milestones.List[i].SelfieCount;
			return n;
		}
	}

    public static Vector2 ReadMetadata(string thumbpath)
    {
        JSONNode node = JSONNode.LoadFromFile(thumbpath + ".meta");
        return new Vector2() { x = node["width"].AsFloat, y = node["height"].AsFloat };
    }

    private static void saveMetadata(string scene, Texture2D thumbnail)
    {
        JSONClass node = new JSONClass();
        node["width"].AsInt = thumbnail.width;
        node["height"].AsInt = thumbnail.height;
        node.SaveToFile(GetThumbnailPath(scene) + ".meta");
    }

    internal static void WriteThumbnail(string scene, Texture2D thumbnail)
    {
        // The raw bytes are in the texture's own format, so ReadMetadata's width and height are
        // needed to rebuild the image.
        var bytes = thumbnail.GetRawTextureData();
        string path = GetThumbnailPath(scene);
        File.WriteAllBytes(path, bytes);
        saveMetadata(scene, thumbnail);
    }
}
