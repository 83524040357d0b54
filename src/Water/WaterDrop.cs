/*
 * Counts the enabled water drops in a static total and gives each drop a random uniform scale
 * every time it is enabled.
 */
using UnityEngine;

namespace Water
{
    public class WaterDrop : MonoBehaviour
    {
        /// <summary>
        /// The total rises on enable and falls on disable, so drops returned to the pool and
        /// disabled are not counted.
        /// </summary>
        private static int count;

        public float minScale = 1f;
        public float maxScale = 1f;

        public static int Count
        {
            get
            {
                return count;
            }
        }

        void OnEnable()
        {
            // With the default min and max both 1, every drop keeps a scale of 1.
            transform.localScale = Vector3.one * Random.Range(minScale, maxScale);
            ++count;
        }

        void OnDisable()
        {
            --count;
        }
    }
}
