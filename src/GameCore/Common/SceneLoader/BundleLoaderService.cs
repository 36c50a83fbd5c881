using UnityEngine;

namespace GameCore.Common.SceneLoader
{
	/// <summary>
	/// Downloads the asset bundle of one scene from the bundle server, through Unity's cache:
	/// the address is the bundle loader's scene folder plus "[scene].unity3d", the version its
	/// bundle_version.
	/// </summary>
	public class BundleLoaderService : IBundleLoaderService
	{
		private WWW www;

		/// <summary>
		/// The scene whose bundle this loads.
		/// </summary>
		public string scene_to_load { get; private set; }

		public BundleLoaderService(string scene_name)
		{
			Init(scene_name);
		}

		public void Init(string scene_name)
		{
			scene_to_load = scene_name;
			_TEMP_BundleSpriteLoader loader = StateMachine.TBSL;
			string url = loader.strBundlePath_sv + scene_name + ".unity3d";
			int version;
			int.TryParse(loader.bundle_version, out version);
			www = WWW.LoadFromCacheOrDownload(url, version);
		}

		public bool isDone()
		{
			return www == null || www.isDone;
		}

		/// <summary>
		/// Null while loading and after a success.
		/// </summary>
		public string error
		{
			get { return www == null ? null : www.error; }
		}

		public AssetBundle GetAssetBundle()
		{
			return www == null ? null : www.assetBundle;
		}

		public void Dispose()
		{
			if (www != null)
			{
				www.Dispose();
				www = null;
			}
		}
	}
}
