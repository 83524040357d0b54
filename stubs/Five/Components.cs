// Stand-in for the studio framework's Five components and helpers (framework not available here): Wait, Spawner
// pools, CameraEx, the Touchable input blocker, SafeArea, vector extensions and AudioManager (plays logged).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Five
{
	public static class Wait
	{
		public static WaitForEndOfFrame ForEndOfFrame = new WaitForEndOfFrame();
		public static WaitForFixedUpdate ForFixedUpdate = new WaitForFixedUpdate();

		public static WaitForSeconds For(float seconds) { return new WaitForSeconds(seconds); }
	}

	/// <summary>Named pools filled by the scene. Spawn reuses an unspawned object of the pool or instantiates its
	/// prefab; UnSpawn deactivates the object, which gives it back.</summary>
	public class Spawner : SceneSingleton<Spawner>
	{
		[Serializable]
		public class Pool
		{
			public string name;
			public GameObject prefab;
		}

		public Pool[] pools = new Pool[0];
		readonly Dictionary<string, List<GameObject>> spawned = new Dictionary<string, List<GameObject>>();

		public GameObject Spawn(string poolName)
		{
			if (!spawned.TryGetValue(poolName, out List<GameObject> objects))
			{
				spawned[poolName] = objects = new List<GameObject>();
			}
			objects.RemoveAll(pooled => pooled == null);
			GameObject found = objects.Find(pooled => !pooled.activeSelf);
			if (found == null)
			{
				Pool pool = Array.Find(pools, candidate => candidate.name == poolName);
				if (pool == null)
				{
					Debug.LogError("Spawner: no pool named " + poolName);
					return null;
				}
				found = Instantiate(pool.prefab);
				objects.Add(found);
			}
			found.SetActive(true);
			return found;
		}

		public void UnSpawn(GameObject pooled)
		{
			if (pooled != null)
			{
				pooled.SetActive(false);
			}
		}
	}

	public class CameraEx : Singleton<CameraEx>
	{
		public Camera Camera { get { return GetComponent<Camera>(); } }
	}

	/// <summary>The input blocker: while one is active the host takes no click or touch.</summary>
	public class Touchable : MonoBehaviour
	{
		public static bool IsBlocking { get { return FindObjectOfType<Touchable>() != null; } }
	}

	public static class SafeArea
	{
		public static Rect globalSafeAreaPadding = new Rect(0, 0, 0, 0);
	}

	public static class VectorExtensions
	{
		public static Vector2 ToVector2(this Vector3 vector) { return new Vector2(vector.x, vector.y); }
		public static Vector3 ToVector3(this Vector2 vector) { return new Vector3(vector.x, vector.y, 0f); }
	}

	/// <summary>Sound and music plays are logged; muted, nothing plays, and the music given starts on Unmute.</summary>
	public class AudioManager : Singleton<AudioManager>
	{
		bool muted;
		AudioClip music;

		public void Play(AudioClip clip, float volume = 1f)
		{
			if (!muted && clip != null)
			{
				Debug.Log("Audio: play " + clip.name + " volume " + volume.ToString(CultureInfo.InvariantCulture));
			}
		}

		public void PlayMusic(AudioClip clip)
		{
			music = clip;
			if (!muted && clip != null)
			{
				Debug.Log("Audio: music " + clip.name);
			}
		}

		public void Mute() { muted = true; }
		public void Unmute()
		{
			if (muted)
			{
				muted = false;
				PlayMusic(music);
			}
		}
	}
}
