/// <summary>
/// Static holder for the build's version text and bundle version, readable from anywhere.
/// </summary>
public static class Build {
	public static string VersionString = "1 2016-06-14T19:19:25 5d54d03";
	public static string BundleVersion = "1";
}
