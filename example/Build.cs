/*
 * Builds engine objects from code instead of from a scene or prefab file. Obj and Ui create a
 * named GameObject and can parent it to a given transform. The other helpers each call one of
 * these and then add a single component: a canvas, text, image, group, slider or button for UI,
 * and a box or circle collider for physics. Field and Many fill in data: Field sets a field by
 * reflection, and Many fills an array by index.
 */
using System;
using System.Reflection;
using Albeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Small builders for what a scene or prefab file would hold: objects, UI pieces wired to their
    /// handlers, colliders, and blank placeholders for art and sound.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// With a parent, x and y are local offsets from that parent; without one they are world
        /// coordinates. z is always 0.
        /// </summary>
        public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                // Passing false keeps the local transform rather than the world one, so the
                // localPosition set next is measured from the parent.
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        public static RectTransform Ui(string name, Transform parent, bool active = true)
        {
            // Naming RectTransform at creation makes go.transform a RectTransform, which the cast
            // at the return depends on.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            // Passing false creates the object hidden. The scenes use this for panels and item
            // templates that start off.
            go.SetActive(active);
            return (RectTransform)go.transform;
        }

        public static Canvas Canvas(string name, Transform parent = null)
        {
            return Ui(name, parent).gameObject.AddComponent<Canvas>();
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var label = Ui(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        public static Image Image(string name, Transform parent, bool active = true)
        {
            return Ui(name, parent, active).gameObject.AddComponent<Image>();
        }

        public static CanvasGroup Group(string name, Transform parent)
        {
            return Ui(name, parent).gameObject.AddComponent<CanvasGroup>();
        }

        public static Slider Slider(string name, Transform parent)
        {
            return Ui(name, parent).gameObject.AddComponent<Slider>();
        }

        /// <summary>
        /// A ButtonEx whose onClick holds the handler as a scene listener, as the editor stores it.
        /// </summary>
        public static ButtonEx Button(string name, Transform parent, UnityAction onClick, bool active = true)
        {
            var button = Ui(name, parent, active).gameObject.AddComponent<ButtonEx>();
            // The handler is stored as a persistent listener, so its target type and method name
            // can be read back through GetPersistentTarget and GetPersistentMethodName. Game.Calls
            // matches "Type.Method" against these.
            button.onClick.AddPersistentListener(onClick);
            return button;
        }

        public static RectTransform ButtonRect(string name, Transform parent, UnityAction onClick, bool active = true)
        {
            return (RectTransform)Button(name, parent, onClick, active).transform;
        }

        public static BoxCollider2D Box(Transform parent, string name, float x, float y, float width, float height, float angle = 0f)
        {
            var go = Obj(name, parent, x, y);
            // The angle turns the object around z, in degrees. For example, 45 turns a square box
            // into a diamond.
            go.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            return box;
        }

        public static CircleCollider2D Circle(Transform parent, string name, float x, float y, float radius, bool trigger = false)
        {
            var circle = Obj(name, parent, x, y).AddComponent<CircleCollider2D>();
            circle.radius = radius;
            circle.isTrigger = trigger;
            return circle;
        }

        public static Sprite Sprite(string name)
        {
            return new Sprite() { name = name };
        }

        public static AudioClip Clip(string name)
        {
            return new AudioClip() { name = name };
        }

        /// <summary>
        /// Sets a private [SerializeField] field, as the scene file does.
        /// </summary>
        public static void Field(object target, string name, object value)
        {
            // Only fields declared on the runtime type itself are searched, not private fields of
            // base classes. An unmatched name makes GetField return null, and the SetValue call
            // then throws.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        public static T[] Many<T>(int count, Func<int, T> make)
        {
            // A count of 0 gives an empty array and never calls make; a negative count throws when
            // the array is created. For example, Many(3, f) returns { f(0), f(1), f(2) }.
            var items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = make(i);
            }
            return items;
        }
    }
}
