// Stand-in for Unity's camera, renderers, sprites and audio (engine not available here): plain holders; plays are logged.
using System;

namespace UnityEngine
{
    /// <summary>Orthographic camera: screen/world mapping around its position; Render clears its target texture.</summary>
    public sealed class Camera : Behaviour
    {
        static Camera mainCamera;

        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                if (IsMain(mainCamera))
                {
                    return mainCamera;
                }
                mainCamera = null;
                foreach (GameObject go in Runner.Objects)
                {
                    Camera camera = go.destroyed ? null : go.GetComponent<Camera>();
                    if (IsMain(camera))
                    {
                        return mainCamera = camera;
                    }
                }
                return null;
            }
        }

        static bool IsMain(Camera camera)
        {
            return camera && camera.isActiveAndEnabled && !camera.gameObject.IsAsset && camera.CompareTag("MainCamera");
        }

        int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The mapping always treats the view as orthographic and unrotated, ignoring the
            // orthographic flag and the camera's rotation, unlike Unity, which goes through the
            // full view and projection.
            float halfHeight = orthographicSize, halfWidth = orthographicSize * pixelWidth / pixelHeight;
            Vector3 origin = transform.position;
            return new Vector3(origin.x + (position.x / pixelWidth * 2f - 1f) * halfWidth,
                origin.y + (position.y / pixelHeight * 2f - 1f) * halfHeight, origin.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * pixelWidth / pixelHeight;
            Vector3 origin = transform.position;
            return new Vector3(((position.x - origin.x) / halfWidth + 1f) * 0.5f * pixelWidth,
                ((position.y - origin.y) / halfHeight + 1f) * 0.5f * pixelHeight, position.z - origin.z);
        }

        public void Render()
        {
            // Only clears the target texture to the background colour, and does nothing without
            // one, whereas Unity draws the scene.
            if (targetTexture != null)
            {
                targetTexture.Clear(backgroundColor);
            }
        }
    }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Vector2 size = Vector2.one;
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(value, 0)); }
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }

        public int GetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, count);
            return count;
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;

        public void Play()
        {
            // Nothing is played: the stub only logs, unlike Unity, which plays the clip.
            Debug.Log("AudioSource.Play " + (clip != null ? clip.name : "(no clip)") + " volume " + volume.ToString("F2") + " pitch " + pitch.ToString("F2"));
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Debug.Log("AudioSource.PlayOneShot " + (oneShot != null ? oneShot.name : "(no clip)") + " volume " + (volume * volumeScale).ToString("F2") + " pitch " + pitch.ToString("F2"));
        }
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Empty body: nothing is drawn, unlike Unity's gizmo line.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Prefabs from the host's registry, text and PNG files from Runner.ResourcesRoot; anything missing is null.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject root = Runner.LoadPrefab(path);
                return root == null ? null : type == typeof(GameObject) ? root : root.GetComponent(type);
            }
            string file = System.IO.Path.Combine(Runner.ResourcesRoot, path);
            if (type == typeof(TextAsset))
            {
                // Only a .txt file or the path exactly as given is found, unlike Unity, which
                // takes the path without extension and also loads other text formats.
                string found = System.IO.File.Exists(file + ".txt") ? file + ".txt" : System.IO.File.Exists(file) ? file : null;
                return found == null ? null : new TextAsset { text = System.IO.File.ReadAllText(found), name = System.IO.Path.GetFileNameWithoutExtension(found) };
            }
            if (type == typeof(Texture2D) && System.IO.File.Exists(file + ".png"))
            {
                Texture2D texture = new Texture2D(2, 2);
                return texture.LoadImage(System.IO.File.ReadAllBytes(file + ".png")) ? texture : null;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }
}
