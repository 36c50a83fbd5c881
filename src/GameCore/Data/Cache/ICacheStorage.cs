/*
 * Stores Texture2D and AudioClip objects keyed by a path string, with separate put, get and
 * contains methods for each asset type.
 */
using System;
using UnityEngine;

namespace GameCore.Data.Cache
{
	public interface ICacheStorage
	{
		void PutTexture(String path, Texture2D texture);
		Texture2D GetTexture(String path);
		bool ContainTexture(String path);

		void PutAudioClip(String path, AudioClip clip);
		AudioClip GetAudioClip(String path);
		bool ContainAudioClip(String path);
	}
}
