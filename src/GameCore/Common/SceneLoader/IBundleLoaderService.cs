/*
 * Disposable loader set up by scene name that reports completion, an error string and an
 * AssetBundle.
 */
using System;
using UnityEngine;

namespace GameCore.Common.SceneLoader
{
	public interface IBundleLoaderService : IDisposable
	{
		void Init(string scene_name);
		bool isDone();
		string error { get; }
		AssetBundle GetAssetBundle();
		void Dispose();
	}
}
