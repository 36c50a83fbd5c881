namespace GameCore.Common.SceneLoader
{
	/// <summary>
	/// Scene bundles on Android are kept as files under BundleSpriteLoaderAndroidCache's folder,
	/// one subfolder for each scenes version, so that old versions can be deleted together.
	/// </summary>
	public class BundleLoaderServiceAndroid
	{
		/// <summary>
		/// The file of the scene's bundle for the current scenes version, e.g.
		/// "[data]/bundles/12/arena.unity3d".
		/// </summary>
		public static string CreateFilePath(string scene_name)
		{
			return BundleSpriteLoaderAndroidCache.GetDataDir() + ActionManager.Instance.versScenes + "/" + scene_name + ".unity3d";
		}
	}
}
