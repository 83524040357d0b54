// Stand-in for Unity's UnityEngine.Events (engine not available here): events with persistent (scene-wired) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>A listener wired in the scene: a method on a target Object (retargeted by Instantiate), else a plain delegate.</summary>
        sealed class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public Delegate call;
        }

        readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return persistentCalls[index].target;
        }

        public string GetPersistentMethodName(int index)
        {
            return persistentCalls[index].method.Name;
        }

        protected void AddPersistent(Delegate call)
        {
            Object target = call.Target as Object;
            // A delegate whose target is not a Unity Object, such as a static method, is kept and
            // called as it is, where Unity refuses a persistent listener without an Object target.
            persistentCalls.Add(new PersistentCall { target = target, method = call.Method, call = ReferenceEquals(target, null) ? call : null });
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall p in persistentCalls.ToArray())
            {
                if (p.call != null)
                {
                    p.call.DynamicInvoke(args);
                }
                else if (p.target)
                {
                    p.method.Invoke(p.target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
        }

        /// <summary>A copy with the persistent listeners only, targets inside a cloned hierarchy mapped to their clones.</summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            UnityEventBase clone = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (PersistentCall p in persistentCalls)
            {
                Object target = !ReferenceEquals(p.target, null) && map.TryGetValue(p.target, out Object mapped) ? mapped : p.target;
                clone.persistentCalls.Add(new PersistentCall { target = target, method = p.method, call = p.call });
            }
            return clone;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
