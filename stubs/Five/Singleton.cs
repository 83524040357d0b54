// Stand-in for the studio framework's Five.Singleton and Five.SceneSingleton (framework not available here):
// one live behaviour per type, found, made on demand or kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
	/// <summary>The live instances by type; destroyed ones count as gone through Unity null semantics.</summary>
	static class SingletonInstances
	{
		internal static Dictionary<Type, MonoBehaviour> global = new Dictionary<Type, MonoBehaviour>();
		internal static Dictionary<Type, MonoBehaviour> scene = new Dictionary<Type, MonoBehaviour>();

		internal static MonoBehaviour Live(Dictionary<Type, MonoBehaviour> instances, Type type)
		{
			return instances.TryGetValue(type, out MonoBehaviour instance) && instance != null ? instance : null;
		}
	}

	/// <summary>Instance is the live one, else the one found in the scenes, else one made on a new GameObject.
	/// The first to wake survives scene unloads; a later one destroys its GameObject.</summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		public static T Instance
		{
			get
			{
				T instance = (T)SingletonInstances.Live(SingletonInstances.global, typeof(T));
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
					SingletonInstances.global[typeof(T)] = instance;
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			MonoBehaviour current = SingletonInstances.Live(SingletonInstances.global, typeof(T));
			if (current != null && current != this)
			{
				Destroy(gameObject);
				return;
			}
			SingletonInstances.global[typeof(T)] = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	/// <summary>Instance is the live one in the loaded scenes, else null; never made on demand.</summary>
	public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		public static T Instance
		{
			get
			{
				T instance = (T)SingletonInstances.Live(SingletonInstances.scene, typeof(T));
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance != null)
					{
						SingletonInstances.scene[typeof(T)] = instance;
					}
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			SingletonInstances.scene[typeof(T)] = this;
		}

		protected virtual void OnDestroy()
		{
			if (SingletonInstances.Live(SingletonInstances.scene, typeof(T)) == this)
			{
				SingletonInstances.scene.Remove(typeof(T));
			}
		}
	}
}
