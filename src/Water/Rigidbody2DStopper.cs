/*
 * Stops a Rigidbody2D once it falls below y = -9: simulation is switched off, this component
 * disables itself, and onDisabled fires. If destroyOnDisabled is set, the object is also
 * destroyed. Enabling the component again turns simulation back on.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Water
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class Rigidbody2DStopper : MonoBehaviour
    {
        private Rigidbody2D rb;

        public bool destroyOnDisabled;
        public UnityEvent onDisabled = new UnityEvent();

        void OnEnable()
        {
            // The body is fetched again on each enable, and Update returns while the reference is
            // null.
            rb = GetComponent<Rigidbody2D>();
            rb.simulated = true;
        }

        void OnDestroy()
        {
            onDisabled.RemoveAllListeners();
        }

        void Update()
        {
            if (rb == null)
            {
                return;
            }

            if (!enabled)
            {
                return;
            }

            if (rb.position.y < -9)
            {
                rb.simulated = false;

                if (destroyOnDisabled)
                {
                    // The component is disabled before the event fires, so listeners see it
                    // already off and the event fires only once per fall.
                    enabled = false;
                    onDisabled.Invoke();
                    Destroy(gameObject);
                }
                else
                {
                    enabled = false;
                    onDisabled.Invoke();
                }
            }
        }
    }
}
