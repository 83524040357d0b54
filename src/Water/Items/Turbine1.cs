/*
 * Spins the object at data.speed degrees per second, positive counterclockwise, and mirrors the
 * arrow to show which way it turns.
 */
using UnityEngine;

namespace Water.Items
{
    public class Turbine1 : Item
    {
        [System.Serializable]
        public struct Data
        {
            public float speed;

            public Data(float speed)
            {
                this.speed = speed;
            }
        }

        public Transform arrow;

        [Header("Positive - Left, Negative - Right")]
        public Data data;

        void Update()
        {
            transform.Rotate(0, 0, data.speed * Time.deltaTime);

            // A speed of exactly zero counts as positive here, so a stopped turbine shows the
            // mirrored arrow.
            if (data.speed >= 0f)
            {
                arrow.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                arrow.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Runs after the rotation in Update, so every frame the arrow ends up with no world
        /// rotation even though the turbine keeps turning.
        /// </summary>
        private void LateUpdate()
        {
            arrow.transform.rotation = Quaternion.identity;
        }
    }
}
