/*
 * Places this object once, at Start, at the world point of a UI element plus an offset.
 */
using UnityEngine;

namespace Water
{
    public class FollowUI : MonoBehaviour
    {
        public RectTransform rectTransform;
        public Vector3 offset;

        private void Start()
        {
            transform.position = Camera.main.ScreenToWorldPoint(rectTransform.position) + offset;
        }
    }
}
