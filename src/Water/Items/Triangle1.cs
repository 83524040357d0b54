/*
 * Item that carries a free-form string, saves it as JSON and exposes it through ICustomData.
 */
using System;
using UnityEngine;

namespace Water.Items
{
    public class Triangle1 : Item, ICustomData
    {
        [Serializable]
        public struct Data
        {
            public string customData;
        }

        public Data data;

        /// <summary>
        /// Null or empty input leaves the current data unchanged instead of resetting it.
        /// </summary>
        public override void Deserialize(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                this.data = JsonUtility.FromJson<Data>(data);
            }
        }

        public override string Serialize()
        {
            return JsonUtility.ToJson(data);
        }

        public string GetCustomData()
        {
            return data.customData;
        }
    }
}
