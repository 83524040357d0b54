// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes built by the host's registered builders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        public string name;
        public bool loaded;
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name { get { return data?.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
    }

    public static class SceneManager
    {
        static List<SceneData> loadedScenes = new List<SceneData>();
        static List<Action> queue = new List<Action>();
        internal static SceneData ActiveData;

        public static int sceneCount { get { return loadedScenes.Count; } }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(loadedScenes.Find(s => s.name == name));
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loadedScenes[index]);
        }

        /// <summary>Builds the registered scene: at once outside a frame, else at the end of the frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Request(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            AsyncOperation operation = new AsyncOperation();
            Request(() =>
            {
                Unload(sceneName);
                operation.isDone = true;
            });
            return operation;
        }

        static void Request(Action action)
        {
            if (Runner.CurrentPhase == Runner.Phase.Idle)
            {
                action();
            }
            else
            {
                queue.Add(action);
            }
        }

        internal static void ProcessQueue()
        {
            for (int i = 0; i < queue.Count; i++)
            {
                queue[i]();
            }
            queue.Clear();
        }

        internal static void Clear()
        {
            loadedScenes.Clear();
            queue.Clear();
            ActiveData = null;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!Runner.Scenes.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in loadedScenes.ToArray())
                {
                    Unload(loaded.name);
                }
            }
            SceneData data = new SceneData { name = sceneName };
            SceneData outer = Runner.Building;
            Runner.Building = data;
            Runner.Hold();
            try
            {
                build();
            }
            finally
            {
                Runner.Building = outer;
                data.loaded = true;
                loadedScenes.Add(data);
                if (ActiveData == null)
                {
                    ActiveData = data;
                }
                Runner.Release();
            }
        }

        static void Unload(string sceneName)
        {
            SceneData data = loadedScenes.Find(s => s.name == sceneName);
            if (data == null)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return;
            }
            // Even the last loaded scene is unloaded here, leaving no active scene, whereas Unity
            // refuses to unload the last loaded scene and logs an error.
            loadedScenes.Remove(data);
            data.loaded = false;
            if (ActiveData == data)
            {
                ActiveData = loadedScenes.Count > 0 ? loadedScenes[0] : null;
            }
            foreach (GameObject go in Runner.Objects.ToArray())
            {
                if (!go.destroyed && go.ownScene == data && go.transform.parentTransform == null)
                {
                    Runner.DestroyNow(go);
                }
            }
        }
    }
}
