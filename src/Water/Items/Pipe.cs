/*
 * Emits water drops from a pipe while it is open. Start shows the pipe sprite and sets the outflow
 * vector that match data.direction. Each frame Update then spawns a pooled "drop" every
 * waterInterval seconds, placed at a random offset within spawnRadius and pushed along that vector
 * at data.velocity. Drops from every pipe go under one static container, which the first Awake
 * creates, so ClearWaters can remove all of them at once. Start copies the drop budget from data
 * into waterCount, where -1 means unlimited. Data round-trips as JSON through Serialize and
 * Deserialize.
 */
using UnityEngine;
using Five;

namespace Water.Items
{
    public class Pipe : Item
    {
        public enum Direction
        {
            Top,
            Right,
            Bottom,
            Left
        }

        [System.Serializable]
        public struct Data
        {
            public Direction direction;
            public float velocity;
            public float spawnRadius;
            public float waterInterval;
            public int waterCount;
        }

        /// <summary>
        /// Shared by every Pipe instance and created by the first Awake that finds it missing.
        /// </summary>
        static Transform waterContainer;

        public static Transform WaterContainer
        {
            get
            {
                return waterContainer;
            }
        }

        /// <summary>
        /// Each child is detached before it is destroyed because Destroy is deferred to the end of
        /// the frame. Without the detach, childCount would never drop and this loop would not end.
        /// </summary>
        public static void ClearWaters()
        {
            while (waterContainer.childCount > 0)
            {
                Transform t = waterContainer.GetChild(0);
                t.SetParent(null);
                Destroy(t.gameObject);
            }
        }

        AudioSource audioSource;
        Vector3 directionVector;
        float interval;
        float soundInterval;
        bool isOpened;
        float directionAngle;

        public Data data;

        /// <summary>
        /// Drops still to spawn in this run: -1 keeps the pipe flowing forever and 0 stops it.
        /// Start sets it from data.waterCount, and callers may overwrite it afterwards.
        /// </summary>
        [HideInInspector]
        public int waterCount;

        [Header("Pipes")]
        public GameObject pipeHorizontal;
        public GameObject pipeVertical;

        void Awake()
        {
            if (waterContainer == null)
            {
                waterContainer = new GameObject("Water Container").transform;
            }
            audioSource = GetComponent<AudioSource>();
        }

        void Start()
        {
            UpdatePipeData();
            waterCount = data.waterCount;
        }

        void Update()
        {
            if (!isOpened)
                return;

            // The water sound also ticks only while drops remain.
            if (waterCount > 0 || waterCount == -1)
            {
                // Subtracting waterInterval instead of resetting to zero keeps the leftover time.
                // For example, interval 0.13 with waterInterval 0.1 leaves 0.03 toward the next
                // drop. At most one drop spawns per frame.
                interval += Time.deltaTime;
                if (interval >= data.waterInterval)
                {
                    if (waterCount > 0 || waterCount == -1)
                    {
                        GameObject water = Five.Spawner.Instance.Spawn("drop");
                        water.transform.SetParent(waterContainer);
                        // The offset lies in a square of ±spawnRadius on x and y, and z stays at
                        // the pipe's z.
                        water.transform.position = transform.position + new Vector3(Random.Range(-data.spawnRadius, data.spawnRadius), Random.Range(-data.spawnRadius, data.spawnRadius));
                        // The drop's Rigidbody2D gets the outflow direction scaled by
                        // data.velocity.
                        water.GetComponent<Rigidbody2D>().velocity = directionVector.ToVector2() * data.velocity;
                        interval -= data.waterInterval;
                        if (waterCount > 0)
                        {
                            waterCount--;
                        }
                    }
                }

                soundInterval += Time.deltaTime;
                // Every 0.25 seconds the clip replays at a random pitch between 0.8 and 1.2, so
                // repeated plays sound different.
                if (soundInterval >= 0.25f)
                {
                    audioSource.pitch = Random.Range(0.8f, 1.2f);
                    audioSource.Play();
                    soundInterval -= 0.25f;
                }
            }
        }

        /// <summary>
        /// Shows and rotates only the sprite that matches the direction, then rotates up by
        /// directionAngle to get directionVector. For example, Right gives 270°, which turns (0,1)
        /// into (1,0); Left gives (-1,0) and Bottom gives (0,-1).
        /// </summary>
        void UpdatePipeData()
        {
            // Both sprites are hidden first, so changing direction never leaves the old sprite
            // visible.
            pipeHorizontal.gameObject.SetActive(false);
            pipeVertical.gameObject.SetActive(false);

            switch (data.direction)
            {
                case Direction.Top:
                    directionAngle = 0f;
                    pipeVertical.gameObject.SetActive(true);
                    pipeVertical.transform.localRotation = Quaternion.Euler(0, 0, 180f);
                    break;
                case Direction.Right:
                    directionAngle = 270f;
                    pipeHorizontal.gameObject.SetActive(true);
                    pipeHorizontal.transform.localRotation = Quaternion.identity;
                    break;
                case Direction.Bottom:
                    directionAngle = 180f;
                    pipeVertical.gameObject.SetActive(true);
                    pipeVertical.transform.localRotation = Quaternion.identity;
                    break;
                case Direction.Left:
                    directionAngle = 90f;
                    pipeHorizontal.gameObject.SetActive(true);
                    pipeHorizontal.transform.localRotation = Quaternion.Euler(0, 0, 180f);
                    break;
            }

            directionVector = Quaternion.Euler(0, 0, directionAngle) * (Vector3)Vector2.up;
        }

        public void Open()
        {
            isOpened = true;
        }

        public void Close()
        {
            isOpened = false;
        }

        public override void OnDataUpdatedInEditor()
        {
            UpdatePipeData();
        }

        /// <summary>
        /// Re-runs UpdatePipeData so the red direction line in the scene view follows edits to
        /// data.direction.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            UpdatePipeData();
            Gizmos.DrawLine(transform.position, transform.position + directionVector);
        }

        /// <summary>
        /// Replaces every field of data. waterCount is not refreshed here, only in Start.
        /// </summary>
        public override void Deserialize(string data)
        {
            this.data = JsonUtility.FromJson<Data>(data);
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }
    }
}
