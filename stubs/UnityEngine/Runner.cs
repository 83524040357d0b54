// Stand-in for the Unity player loop (engine not available here): frames, lifecycle messages, coroutines, destroys, scenes and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Lifecycle and physics messages of one behaviour type, found once by reflection.</summary>
    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, FixedUpdate, OnDestroy, OnApplicationPause;
        public readonly Dictionary<string, MethodInfo> byName = new Dictionary<string, MethodInfo>();
        readonly Type type;

        public Messages(Type type)
        {
            this.type = type;
            Awake = Find("Awake");
            OnEnable = Find("OnEnable");
            OnDisable = Find("OnDisable");
            Start = Find("Start");
            Update = Find("Update");
            LateUpdate = Find("LateUpdate");
            FixedUpdate = Find("FixedUpdate");
            OnDestroy = Find("OnDestroy");
            OnApplicationPause = Find("OnApplicationPause");
        }

        /// <summary>The most derived instance method of that name with at most one parameter, public or not.</summary>
        public MethodInfo Find(string name)
        {
            if (byName.TryGetValue(name, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            byName[name] = found;
            return found;
        }
    }

    public static class Runner
    {
        internal enum Phase
        {
            Idle,
            Input,
            Fixed,
            Update,
            Coroutines,
            LateUpdate,
            EndOfFrame,
            Destroy,
            Scenes
        }

        public const float FrameTime = 1f / 60f;
        const double FixedTime = 0.02;

        /// <summary>Folder with the Resources tree (level data).</summary>
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static List<GameObject> Objects = new List<GameObject>();
        static List<GameObject> assets = new List<GameObject>();
        static List<Behaviour> behaviours = new List<Behaviour>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> destroyQueue = new List<Object>();
        static Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static Dictionary<Type, RequireComponent[]> requirements = new Dictionary<Type, RequireComponent[]>();
        internal static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static Dictionary<string, GameObject> prefabRoots = new Dictionary<string, GameObject>();
        static List<GameObject> held = new List<GameObject>();
        static int hold;
        static int assetBuild;
        internal static SceneData Building;
        internal static Phase CurrentPhase = Phase.Idle;
        internal static long FrameCount;
        internal static double Now;
        static double fixedAccumulator;
        static long fixedSteps;

        public static void RegisterScene(string name, Action build)
        {
            Scenes[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabs[path] = build;
            prefabRoots.Remove(path);
        }

        /// <summary>The prefab's root, built once on first use; null when none is registered under that path.</summary>
        internal static GameObject LoadPrefab(string path)
        {
            if (prefabRoots.TryGetValue(path, out GameObject root) && root)
            {
                return root;
            }
            if (!prefabs.TryGetValue(path, out Func<GameObject> build))
            {
                return null;
            }
            assetBuild++;
            try
            {
                root = build();
            }
            finally
            {
                assetBuild--;
            }
            prefabRoots[path] = root;
            return root;
        }

        public static void Run(float seconds)
        {
            double end = Now + seconds - 1e-6;
            while (Now < end)
            {
                Step();
            }
        }

        /// <summary>One frame: input, fixed steps with physics, Start, Update, coroutines, LateUpdate, end of frame, destroys, scene loads.</summary>
        public static void Step()
        {
            FrameCount++;
            Now = FrameCount * (double)FrameTime;
            CurrentPhase = Phase.Input;
            Input.NextFrame();
            CurrentPhase = Phase.Fixed;
            // Each frame advances exactly 1/60 s, unlike Unity's measured frame time, so with the
            // 0.02 s fixed step six frames (0.1 s) run five fixed steps: frame 1 banks 0.0167 s
            // and runs none, frame 2 banks 0.0333 s and runs one, leaving 0.0133 s, and so on
            // until frame 6 ends at zero; the 1e-9 slack keeps rounding from skipping that last
            // step.
            fixedAccumulator += FrameTime;
            while (fixedAccumulator >= FixedTime - 1e-9)
            {
                fixedAccumulator -= FixedTime;
                fixedSteps++;
                RunStarts();
                Broadcast(m => m.FixedUpdate);
                Physics2D.Step((float)FixedTime);
                RunCoroutines(Coroutine.Wait.FixedUpdate);
            }
            CurrentPhase = Phase.Update;
            RunStarts();
            Broadcast(m => m.Update);
            CurrentPhase = Phase.Coroutines;
            RunCoroutines(Coroutine.Wait.Frame);
            CurrentPhase = Phase.LateUpdate;
            Broadcast(m => m.LateUpdate);
            CurrentPhase = Phase.EndOfFrame;
            RunCoroutines(Coroutine.Wait.EndOfFrame);
            // Destroy calls made during the frame take effect only here, after end-of-frame
            // coroutines have run, whereas Unity finishes them before rendering and so before
            // WaitForEndOfFrame resumes.
            CurrentPhase = Phase.Destroy;
            ProcessDestroyQueue();
            CurrentPhase = Phase.Scenes;
            SceneManager.ProcessQueue();
            ProcessDestroyQueue();
            CurrentPhase = Phase.Idle;
            Objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Calls the message on every live, active and enabled behaviour (a snapshot: new ones wait for the next call).</summary>
        static void Broadcast(Func<Messages, MethodInfo> message, object arg = null)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                MethodInfo method = message(b.messages);
                if (method != null && b.enableSent && !b.destroyed)
                {
                    Call(b, method, arg);
                }
            }
        }

        /// <summary>Starts every behaviour waiting for it, including those made by another's Start, before any step runs.</summary>
        static void RunStarts()
        {
            bool again = false;
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.enableSent && !b.started && !b.destroyed)
                {
                    again = true;
                    b.started = true;
                    if (Call(b, b.messages.Start, null) is IEnumerator routine)
                    {
                        StartCoroutine((MonoBehaviour)b, routine);
                    }
                }
            }
            if (again)
            {
                RunStarts();
            }
        }

        /// <summary>Destroys every object at once (no messages) and forgets scenes, prefabs, time, input and PlayerPrefs.</summary>
        public static void Reset()
        {
            foreach (List<GameObject> list in new[] { Objects, assets })
            {
                foreach (GameObject go in list)
                {
                    foreach (Component c in go.components)
                    {
                        c.destroyed = true;
                    }
                    go.destroyed = true;
                }
                list.Clear();
            }
            foreach (Coroutine c in coroutines)
            {
                c.Stop();
            }
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Scenes.Clear();
            prefabs.Clear();
            prefabRoots.Clear();
            held.Clear();
            hold = 0;
            assetBuild = 0;
            Building = null;
            CurrentPhase = Phase.Idle;
            FrameCount = 0;
            Now = 0;
            fixedAccumulator = 0;
            fixedSteps = 0;
            SceneManager.Clear();
            Input.Clear();
            PlayerPrefs.DeleteAll();
        }

        /// <summary>Mouse position (screen pixels) and button state, seen by Input from the next frame on.</summary>
        public static void SetMouse(Vector3 screenPosition, bool pressed)
        {
            Input.pendingPosition = screenPosition;
            Input.pendingPressed = pressed;
        }

        /// <summary>Input.GetKeyUp(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.pendingKeys.Add(key);
        }

        public static void Pause(bool pause)
        {
            Broadcast(m => m.OnApplicationPause, pause);
        }

        internal static void Register(GameObject go)
        {
            if (assetBuild > 0)
            {
                go.IsAsset = true;
                assets.Add(go);
                return;
            }
            Objects.Add(go);
            go.ownScene = Building ?? SceneManager.ActiveData;
            if (hold > 0)
            {
                go.asleep = true;
                held.Add(go);
            }
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Type type = b.GetType();
                if (!messageCache.TryGetValue(type, out b.messages))
                {
                    b.messages = messageCache[type] = new Messages(type);
                }
                if (!b.owner.IsAsset)
                {
                    behaviours.Add(b);
                }
            }
        }

        internal static RequireComponent[] Requirements(Type type)
        {
            if (!requirements.TryGetValue(type, out RequireComponent[] found))
            {
                found = requirements[type] = (RequireComponent[])type.GetCustomAttributes(typeof(RequireComponent), true);
            }
            return found;
        }

        /// <summary>Holds messages of objects made from now on until the matching Release (scene builds, clones).</summary>
        internal static void Hold()
        {
            hold++;
        }

        internal static void Release()
        {
            if (--hold > 0)
            {
                return;
            }
            GameObject[] woken = held.ToArray();
            held.Clear();
            foreach (GameObject go in woken)
            {
                go.asleep = false;
            }
            foreach (GameObject go in woken)
            {
                Sync(go, false);
            }
        }

        /// <summary>Brings Awake/OnEnable/OnDisable of the object's behaviours (and children's) in line with its state.</summary>
        internal static void Sync(GameObject go, bool recursive)
        {
            if (go.destroyed || go.IsAsset || go.asleep)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            List<Component> components = go.components;
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is Behaviour b)
                {
                    SyncBehaviour(b, active);
                }
            }
            if (recursive)
            {
                List<Transform> children = go.transform.children;
                for (int i = 0; i < children.Count; i++)
                {
                    Sync(children[i].gameObject, true);
                }
            }
        }

        internal static void SyncBehaviour(Behaviour b)
        {
            GameObject go = b.owner;
            if (go != null && !go.destroyed && !go.IsAsset && !go.asleep)
            {
                SyncBehaviour(b, go.activeInHierarchy);
            }
        }

        static void SyncBehaviour(Behaviour b, bool active)
        {
            if (b.destroyed)
            {
                return;
            }
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, b.messages.Awake, null);
                if (b.destroyed)
                {
                    return;
                }
                active = b.owner.activeInHierarchy;
            }
            bool wanted = active && b.enabled;
            if (wanted && !b.enableSent)
            {
                b.enableSent = true;
                Call(b, b.messages.OnEnable, null);
            }
            else if (!wanted && b.enableSent)
            {
                b.enableSent = false;
                Call(b, b.messages.OnDisable, null);
            }
            if (!active && b is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
        }

        internal static object Call(Behaviour b, MethodInfo method, object arg)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { arg }, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>Calls a message by name (SendMessage); false when the behaviour has no such method.</summary>
        internal static bool CallMessage(Behaviour b, string name, object arg)
        {
            MethodInfo method = b.messages.Find(name);
            if (method == null)
            {
                return false;
            }
            Call(b, method, arg);
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner && !co.done)
                {
                    co.Stop();
                }
            }
        }

        static void RunCoroutines(Coroutine.Wait kind)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                bool ready;
                switch (co.wait)
                {
                    case Coroutine.Wait.Frame:
                        ready = kind == Coroutine.Wait.Frame && FrameCount >= co.readyFrame;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = kind == Coroutine.Wait.Frame && FrameCount >= co.readyFrame && Now >= co.readyTime - 1e-6;
                        break;
                    case Coroutine.Wait.Routine:
                        ready = kind == Coroutine.Wait.Frame && co.waitFor.done;
                        break;
                    case Coroutine.Wait.EndOfFrame:
                        ready = kind == Coroutine.Wait.EndOfFrame && FrameCount >= co.readyFrame;
                        break;
                    default:
                        ready = kind == Coroutine.Wait.FixedUpdate && fixedSteps >= co.readyFixedStep;
                        break;
                }
                if (ready)
                {
                    Advance(co);
                }
            }
        }

        /// <summary>Runs the coroutine until its next wait; nested enumerators run inside it.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                co.readyFrame = FrameCount + 1;
                switch (current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done)
                        {
                            continue;
                        }
                        co.wait = Coroutine.Wait.Routine;
                        co.waitFor = other;
                        return;
                    case WaitForSeconds seconds:
                        co.wait = Coroutine.Wait.Seconds;
                        co.readyTime = Now + seconds.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.wait = Coroutine.Wait.EndOfFrame;
                        if (CurrentPhase > Phase.Input && CurrentPhase < Phase.EndOfFrame)
                        {
                            co.readyFrame = FrameCount;
                        }
                        return;
                    case WaitForFixedUpdate _:
                        co.wait = Coroutine.Wait.FixedUpdate;
                        co.readyFixedStep = fixedSteps + 1;
                        return;
                    default:
                        co.wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                DestroyNow(destroyQueue[i]);
            }
            destroyQueue.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                ForTree(go, Disable);
                ForTree(go, SendDestroy);
                go.transform.parentTransform?.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted: destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                Disable(c);
                SendDestroy(c);
                c.owner.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.enableSent)
            {
                b.enableSent = false;
                Call(b, b.messages.OnDisable, null);
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
            }
        }

        static void SendDestroy(Component c)
        {
            if (c is Behaviour b && b.awoken && !b.destroyed)
            {
                Call(b, b.messages.OnDestroy, null);
            }
        }

        static void ForTree(GameObject go, Action<Component> action)
        {
            foreach (Component c in go.components.ToArray())
            {
                action(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                ForTree(child.gameObject, action);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            go.destroyed = true;
        }
    }
}
