/*
 * Returns this object to the Spawner pool once duration seconds have passed. OnEnable resets the
 * countdown, so each reuse from the pool starts a full countdown again.
 */
using UnityEngine;
using Five;

namespace Water
{
    public class ParticleTimer : MonoBehaviour
    {
        private float currentDuration;

        public float duration;

        void OnEnable()
        {
            currentDuration = duration;
        }

        void Update()
        {
            currentDuration -= Time.deltaTime;

            if (currentDuration <= 0)
            {
                Spawner.Instance.UnSpawn(gameObject);
            }
        }
    }
}
