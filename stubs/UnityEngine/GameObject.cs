// Stand-in for Unity's UnityEngine.GameObject (engine not available here): components, activation, tags, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData ownScene;
        /// <summary>True for objects made inside a prefab builder: no scene, no messages, no physics.</summary>
        internal bool IsAsset;
        /// <summary>True while the object waits for its scene build or clone to finish before messages run.</summary>
        internal bool asleep;
        bool active = true;
        Transform transformComponent;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Runner.Register(this);
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            Attach(transformComponent);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Scene scene { get { return new Scene(transform.root.gameObject.ownScene); } }

        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Runner.Sync(this, true);
            }
        }

        public bool CompareTag(string value)
        {
            // Compares the strings directly, so a tag that was never defined just gives false in
            // this stub, while Unity reports an error for an undefined tag.
            return tag == value;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            Runner.RegisterComponent(c);
        }

        /// <summary>Swaps the plain Transform for a RectTransform (used when UI components are added).</summary>
        internal void UseRectTransform()
        {
            if (transformComponent is RectTransform)
            {
                return;
            }
            RectTransform rect = new RectTransform();
            Transform old = transformComponent;
            rect.CopyLocal(old);
            rect.gameObject = this;
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
            {
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            }
            foreach (Transform child in old.children)
            {
                rect.children.Add(child);
                child.parentTransform = rect;
            }
            components[components.IndexOf(old)] = rect;
            transformComponent.destroyed = true;
            transformComponent = rect;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform))
                {
                    UseRectTransform();
                }
                return transformComponent;
            }
            foreach (RequireComponent require in Runner.Requirements(type))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Cloner.Fill(c, type, 0);
            Attach(c);
            if (c is Behaviour b)
            {
                Runner.SyncBehaviour(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                {
                    return own;
                }
            }
            foreach (Transform child in transformComponent.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        internal void Collect<T>(List<T> found, bool recursive, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component c in components)
                {
                    if (c is T t && !c.destroyed)
                    {
                        found.Add(t);
                    }
                }
            }
            if (recursive)
            {
                foreach (Transform child in transformComponent.children)
                {
                    child.gameObject.Collect(found, true, includeInactive);
                }
            }
        }

        /// <summary>Calls the named method on every enabled behaviour of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (!activeInHierarchy || IsAsset)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                // Disabled behaviours are skipped in this stub, while Unity's SendMessage also
                // calls the method on disabled MonoBehaviours of an active object.
                if (c is Behaviour b && b.enabled && !b.destroyed)
                {
                    received |= Runner.CallMessage(b, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }
    }
}
