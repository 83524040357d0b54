/*
 * Returns any object tagged "Drop" that enters this trigger to the Spawner pool.
 */
using UnityEngine;
using Five;

namespace Water
{
    public class WaterDestroyer : MonoBehaviour
    {
        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Drop"))
            {
                Spawner.Instance.UnSpawn(collision.gameObject);
            }
        }
    }
}
