/*
 * Keeps a running power total that callers reset and add to, plus a maxPower setting stored as
 * JSON. AddPower returns the new total, and this class never compares the total with maxPower.
 */
using UnityEngine;

namespace Water.Items
{
    public class PowerGenerator : Item
    {
        [System.Serializable]
        public struct Data
        {
            public float maxPower;
        }

        /// <summary>
        /// Not serialized; only data goes through Serialize and Deserialize.
        /// </summary>
        float power;

        public Data data;

        public float Power
        {
            get
            {
                return power;
            }
        }

        public void ResetPower()
        {
            power = 0f;
        }

        public float AddPower(float p)
        {
            power += p;
            return power;
        }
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
