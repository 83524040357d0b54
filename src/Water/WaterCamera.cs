/*
 * Keeps the water camera's orthographic size equal to the main camera's each frame, and sizes the
 * water renderer to match the view.
 */
using Five;
using Albeza;
using UnityEngine;

namespace Water
{
    public class WaterCamera : MonoBehaviour
    {

        public Camera targetCamera;
        public Transform waterRenderer;

        void Start()
        {
            waterRenderer.GetComponent<MeshRenderer>().sortingLayerName = "Water";
        }

        void Update()
        {
            targetCamera.orthographicSize = CameraEx.Instance.Camera.orthographicSize;
            // The scale is twice the orthographic size, which is the view height. With a size of
            // 5, the scale is 10.
            waterRenderer.transform.localScale = Vector3.one * targetCamera.orthographicSize * 2f;

        }
    }
}
