/*
 * Keeps a secondary orthographic camera at the main camera's zoom and copies a world-space region
 * of its render texture into a new Texture2D that is handed to a callback.
 */
using UnityEngine;
using Five;
using Albeza;

using System.Collections;
using System;

namespace Water
{
    public class LineCamera : SceneSingleton<LineCamera>
    {
        public Camera targetCamera;

        private void Update()
        {
            targetCamera.orthographicSize = CameraEx.Instance.Camera.orthographicSize;
        }

		public void Crop(Bounds bounds, Action<Texture2D> callback)
		{
            StartCoroutine(CropCoroutine(bounds, callback));
        }

        IEnumerator CropCoroutine(Bounds bounds, Action<Texture2D> callback)
		{
            // Waits for the end of the frame so the render texture holds this frame's image before
            // it is read.
            yield return Wait.ForEndOfFrame;

            // The view's full height in world units. The same size scales both x and y, and world
            // coordinates are shifted by half of it, so world x maps to pixel (x + size/2) / size
            // * width. For example, with orthographicSize 5 and a 512-pixel texture, bounds from
            // x=-1 to 1 start at pixel 204.8 and span int(0.2*512) = 102 pixels.
            float screenSizeInUnit = targetCamera.orthographicSize * 2;
            Texture2D newTexture = new Texture2D(
                (int)((bounds.size.x / screenSizeInUnit) * targetCamera.targetTexture.width),
                (int)((bounds.size.y / screenSizeInUnit) * targetCamera.targetTexture.height),
                TextureFormat.ARGB32,
                false);

            newTexture.filterMode = FilterMode.Point;
            float posX = bounds.min.x + (screenSizeInUnit * 0.5f);
            float posY = bounds.min.y + (screenSizeInUnit * 0.5f);
            Rect rect = new Rect(
                (posX / screenSizeInUnit) * targetCamera.targetTexture.width,
                (posY / screenSizeInUnit) * targetCamera.targetTexture.height,
                newTexture.width,
                newTexture.height);

            // ReadPixels reads from the active render target, so this must be set first; Apply
            // then uploads the pixels. The callback receives a newly created texture.
            RenderTexture.active = targetCamera.targetTexture;
            newTexture.ReadPixels(rect, 0, 0);
            newTexture.Apply();

            callback.Invoke(newTexture);
        }
    }
}
