// Stand-in for Unity's Android JNI bridge, Handheld and Analytics switches (engine not available here): calls are logged, nothing answers.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    /// <summary>A Java object that is never there: calls are logged, object results are new stand-ins, values are default (the display metrics are the screen's).</summary>
    public class AndroidJavaObject
    {
        readonly string className;

        /// <summary>
        /// The arguments are ignored and no Java object is made, unlike Unity, which constructs one
        /// through JNI.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("Android " + className + "." + methodName + Describe(args));
            // A runOnUiThread call runs the runnable at once on the calling thread instead of
            // posting it to Android's UI thread.
            if (methodName == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable runnable)
            {
                runnable();
            }
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("Android " + className + "." + methodName + Describe(args));
            return Result<T>(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Debug.Log("Android " + className + "::" + methodName + Describe(args));
            return Result<T>(methodName);
        }

        public T Get<T>(string fieldName)
        {
            Debug.Log("Android " + className + "." + fieldName + " read");
            return Result<T>(fieldName);
        }

        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("Android " + className + "::" + fieldName + " read");
            return Result<T>(fieldName);
        }

        static T Result<T>(string member)
        {
            if (typeof(T) == typeof(int) && (member == "widthPixels" || member == "heightPixels"))
            {
                return (T)(object)(member == "widthPixels" ? Screen.width : Screen.height);
            }
            // Any other member gives a new AndroidJavaObject named after the member, or the type's
            // default, never a value from Java.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default;
        }

        public override string ToString()
        {
            return className;
        }

        static string Describe(object[] args)
        {
            return args == null || args.Length == 0 ? "()" : "(" + string.Join(", ", args) + ")";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>A Java interface implemented in C#; no Java side ever calls it here.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;

        public AndroidJavaProxy(string javaInterface)
        {
            javaInterfaceName = javaInterface;
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool enabled = true;
        public static bool deviceStatsEnabled = true;
        public static bool limitUserTracking;
    }

    public static class PerformanceReporting
    {
        public static bool enabled = true;
    }
}
