/*
 * On each left-button or touch press, casts a 2D ray of zero length at the pointer's world
 * position. If the collider it reports belongs to this object, the object fires onRemoved and
 * destroys itself.
 */
using UnityEngine;
using UnityEngine.Events;
using Five;

namespace Water
{
    public class RemoveOnTouch : MonoBehaviour
    {
        public UnityEvent onRemoved = new UnityEvent();

        void OnDestroy()
        {
            onRemoved.RemoveAllListeners();
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
                // With a zero direction, the raycast only tests colliders under that single point.
                RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);

                // Only the one collider the raycast returns is checked, so another collider that
                // overlaps this one can stop the removal.
                if (hit.collider != null && hit.collider.gameObject == gameObject)
                {
                    onRemoved.Invoke();
                    Destroy(gameObject);
                }
            }
        }
    }
}
