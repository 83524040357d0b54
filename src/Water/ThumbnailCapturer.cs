/*
 * Renders the camera on this object into a 512 × 512 texture at the end of the frame, with the
 * background canvas hidden. It then passes the new Texture2D to a callback. Instance is set to
 * whichever capturer ran Awake last. Pressing Space stores a capture in temp.
 */
using UnityEngine;
using Five;

namespace Water
{
    public class ThumbnailCapturer : MonoBehaviour
    {
        private static ThumbnailCapturer instance;

        public Texture2D temp;

        public static ThumbnailCapturer Instance { get { return instance; } }

        void Awake()
        {
            instance = this;
        }

        public void Capture(System.Action<Texture2D> callback)
        {
            StartCoroutine(CaptureCoroutine(callback));
        }

        System.Collections.IEnumerator CaptureCoroutine(System.Action<Texture2D> callback)
        {
            // Waits for the end of the frame before rendering.
            yield return Wait.ForEndOfFrame;

            Camera camera = GetComponent<Camera>();
            float ortho = camera.orthographicSize;

            RenderTexture rt = RenderTexture.GetTemporary(512, 512);
            RenderTexture.active = rt;

            camera.targetTexture = rt;
            // Scales the orthographic size by the screen aspect ratio so the square target covers
            // the screen width. For a 1080 × 1920 screen with size 5, the view is 5.625 units wide
            // and the new size 2.8125 gives a 5.625-unit square.
            camera.orthographicSize = ortho * ((float)Screen.width / Screen.height);

            MainController.Instance.backgroundCanvas.gameObject.SetActive(false);
            camera.Render();
            MainController.Instance.backgroundCanvas.gameObject.SetActive(true);

            Texture2D texture = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
            // ReadPixels copies from the active render texture, which is why rt was made active
            // above.
            texture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            texture.Apply();

            // Restores the render target and camera size so normal rendering goes on as before.
            RenderTexture.active = null;
            camera.targetTexture = null;
            RenderTexture.ReleaseTemporary(rt);
            camera.orthographicSize = ortho;

            // The caller gets a new texture each time and must destroy it when done, as the Space
            // handler does with the previous temp.
            callback(texture);
        }

        void Update()
        {
            // Space captures a thumbnail and keeps it in temp, in place of the previous one.
            if (Input.GetKeyUp(KeyCode.Space))
            {
                Capture((tex) =>
                {
                    Destroy(temp);
                    temp = tex;
                });
            }
        }
    }
}
