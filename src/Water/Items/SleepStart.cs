/*
 * Holds a Rigidbody2D kinematic from Start until Simulate switches physics on.
 */
using UnityEngine;

namespace Water.Items
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class SleepStart : MonoBehaviour
    {
        Rigidbody2D rb;

        void Start()
        {
            if (rb == null)
            {
                rb = GetComponent<Rigidbody2D>();
                rb.isKinematic = true;
            }
        }

        /// <summary>
        /// Looks up the body itself because Simulate may run before Start. If Start runs later, rb
        /// is already set, so Start will not make the body kinematic again.
        /// </summary>
        public void Simulate()
        {
            if (rb == null)
            {
                rb = GetComponent<Rigidbody2D>();
            }

            rb.isKinematic = false;
        }
    }
}
