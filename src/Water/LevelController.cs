/*
 * Owns a level's items and its simulation lifecycle. Deserialize parses a pipe-separated string of
 * name, transform data and item data triples. It loads each prefab from Resources/Items as a child
 * of this object and records any Metadata and SleepStart parts. Serialize writes the children back
 * out in the same format. StartSimulation wakes the SleepStart bodies and starts the clock; Update
 * then polls the flow each frame until it reports Completed or Failed and fires onCompleted or
 * onFailed once. The optional BaseFlow gets a callback at each stage, so Initialize must run
 * before Deserialize for the flow to see spawned items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Water.Items;
using Five;
using Water.Flows;
using UnityEngine.Events;

namespace Water
{
    public class LevelController : SceneSingleton<LevelController>
    {
        //properties
        public Metadata Metadata
        {
            get { return metadata; }
        }

        /// <summary>
        /// Seconds since StartSimulation or the last ResetSimulationTimer, and 0 before the
        /// simulation starts.
        /// </summary>
        public float SimulationTime
        {
            get
            {
                return isSimulated ? Time.time - simulationStartTime : 0f;
            }
        }

        public bool IsSimulated
        {
            get
            {
                return isSimulated;
            }
        }

        public bool IsFinished
        {
            get
            {
                return isFinished;
            }
        }

        public BaseFlow Flow
        {
            get
            {
                return flow;
            }
        }

        public string ThumbnailPrefix
        {
            get
            {
                // With no flow set, the prefix is empty.
                if (flow == null)
                    return string.Empty;

                return flow.GetThumbnailPrefix();
            }
        }

        //public methods
        public void Initialize(BaseFlow flow)
        {
            this.flow = flow;

            if (flow != null)
            {
                flow.OnInitialized();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (flow != null)
            {
                flow.OnDestroyed();
            }
        }

		public void Ready()
		{
            // Unlike the other flow callbacks, this call has no null check, so Initialize must
            // have been given a non-null flow first.
            flow.OnReady();
		}

		public void ResetSimulationTimer()
		{
			simulationStartTime = Time.time;
		}

		public void StartSimulation()
        {
            // Repeated calls are ignored, so bodies are woken and the flow is notified only once.
            if (isSimulated)
            {
                return;
            }

            for (int i = 0; i < sleepStart.Count; i++)
            {
                sleepStart[i].Simulate();
            }

            isSimulated = true;
            simulationStartTime = Time.time;

            if (flow != null)
            {
                flow.OnSimulationStarted();
            }
        }

        void Update()
        {
            if (!isSimulated)
            {
                return;
            }

            if (isFinished)
            {
                return;
            }

            if (flow == null)
            {
                return;
            }

            // Any state other than Completed or Failed keeps polling on the next frame. Once
            // isFinished is set, the flow is never polled again.
            var state = flow.OnUpdate();

            switch (state)
            {
                case BaseFlow.State.Completed:
                    onCompleted.Invoke();
                    isFinished = true;
                    break;

                case BaseFlow.State.Failed:
                    onFailed.Invoke();
                    isFinished = true;
                    break;
            }
        }

        private void SpawnItem(string prefabName, string transformData, string itemData)
        {
            // The prefab path is "Items/" plus the name, so "Pipe" loads Items/Pipe. Renaming the
            // clone removes the "(Clone)" suffix so the Metadata name check matches. Transform
            // data is applied before item data.
            var item = Instantiate(Resources.Load<Item>("Items/" + prefabName), transform);
            item.name = prefabName;

            item.DeserializeTransform(transformData);
            item.Deserialize(itemData);

            OnItemSpawned(item);
        }

        private void OnItemSpawned(Item item)
        {
            // The match is by object name, not type; if several Metadata items are spawned, the
            // last one wins.
            if (item.name == "Metadata")
            {
                metadata = item as Metadata;
            }

            var sleepStart = item.GetComponent<SleepStart>();
            if (sleepStart != null)
            {
                this.sleepStart.Add(sleepStart);
            }

            if (flow != null)
            {
                flow.OnItemSpawned(item);
            }
        }

        //e.g. Name|TransformData|ItemData|Name|TransformData|ItemData
        public void Deserialize(string data)
        {
            // Fields cycle through name, transform data and item data, so no field may itself
            // contain '|'. A trailing incomplete triple spawns nothing. An empty string gives one
            // empty name and no item. Existing children are not cleared, so a second call adds
            // more items.
            string[] splits = data.Split('|');
            int parsingIndex = 0;

            string prefabName = string.Empty;
            string transformData = string.Empty;
            string itemData = string.Empty;

            for (int i = 0; i < splits.Length; i++)
            {
                if (parsingIndex == 0)
                {
                    prefabName = splits[i];
                    parsingIndex = 1;
                }
                else if (parsingIndex == 1)
                {
                    transformData = splits[i];
                    parsingIndex = 2;
                }
                else if (parsingIndex == 2)
                {
                    itemData = splits[i];
                    SpawnItem(prefabName, transformData, itemData);
                    parsingIndex = 0;
                }
            }

            if (flow != null)
            {
                flow.OnDeserialized();
            }
        }

        /// <summary>
        /// The runtime type name becomes the prefab name, so each Item class must match its prefab
        /// file under Resources/Items to reload. Inactive children are skipped. A separator is
        /// written only between items, so the string has no trailing '|'.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            var items = GetComponentsInChildren<Item>();

            for (int i = 0; i < items.Length; i++)
            {
                sb.Append(items[i].GetType().Name);
                sb.Append("|");
                sb.Append(items[i].SerializeTransform());
                sb.Append("|");
                sb.Append(items[i].Serialize());

                if (i < items.Length - 1)
                {
                    sb.Append("|");
                }
            }

            return sb.ToString();
        }

        //private fields and properties
        Metadata metadata;
        float simulationStartTime;
        bool isSimulated;
        bool isFinished;
        BaseFlow flow;
        /// <summary>
        /// Filled as items spawn and woken together by StartSimulation.
        /// </summary>
        List<SleepStart> sleepStart = new List<SleepStart>();

        //hidden fields
        [HideInInspector]
        public UnityEvent onCompleted;
        [HideInInspector]
        public UnityEvent onFailed;

        [HideInInspector]
        [SerializeField]
        public string editorGameClass;
    }
}
