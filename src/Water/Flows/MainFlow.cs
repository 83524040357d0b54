/*
 * Drives standard water levels. It gathers pipes and glasses by item name, opens every pipe when
 * the simulation starts, and on each update decides between Completed, Failed and Progress. A
 * change in glass volume, or water still in a pipe, resets the simulation timer. The star count
 * comes from the share of the level's ink left unused.
 */
using System.Collections.Generic;
using UnityEngine;
using Water.Items;
using Five;

namespace Water.Flows
{
    public class MainFlow : BaseFlow
    {
        private List<Pipe> pipes = new List<Pipe>();
        private List<Glass> glasses = new List<Glass>();
        /// <summary>
        /// One entry per glass, in the same order as glasses, created in OnSimulationStarted, so
        /// OnUpdate must come after it when glasses exist. Entries start at 0, so the first nonzero
        /// volume counts as a change.
        /// </summary>
        private float[] lastGlassesVolume;
        private bool isAllPipeEmpty = false;
        private bool isGlassVolumeChanged = false;

        public bool IsAllPipeEmpty
        {
            get { return isAllPipeEmpty; }
        }

        public bool IsGlassVolumeChanged
        {
            get { return isGlassVolumeChanged; }
        }

        public override void OnDeserialized()
        {
            long level = GameController.Instance.CurrentLevel;
            // Only these five level numbers show the drawing tutorial and log an event named with
            // the level number.
            if (level == 1 || level == 11 || level == 21 || level == 71 || level == 91)
            {
                DrawController.Instance.ShowTutorial();
                Albeza.Tracker.Instance.Log("player.tutorial." + level, Albeza.Tracker.PayloadBasic());
            }
        }

        public override void OnItemSpawned(Item item)
        {
            // Matched by exact name; an item named neither "Pipe" nor "Glass" is ignored.
            if (item.name == "Pipe")
            {
                pipes.Add(item as Pipe);
            }
            else
            if (item.name == "Glass")
            {
                glasses.Add(item as Glass);
            }
        }

        public override void OnSimulationStarted()
        {
            for (int i = 0; i < pipes.Count; i++)
            {
                pipes[i].Open();
            }

            lastGlassesVolume = new float[glasses.Count];
        }

        public override State OnUpdate()
        {
            if (glasses.Count > 0)
            {
                // Counts glasses whose rigidbody is still simulated; any glass that is not
                // simulated fails the level below.
                int satisfiedCount = 0;
                bool isAllHappy = true;
                isGlassVolumeChanged = false;

                for (int i = 0; i < glasses.Count; i++)
                {
                    if (glasses[i].rb.simulated) 
                        satisfiedCount++;

                    if (!glasses[i].IsSmiling) 
                        isAllHappy = false;

                    // Exact float compare: any change in volume marks a change and resets the
                    // timer.
                    if (lastGlassesVolume[i] != glasses[i].Volume)
                    {
                        lastGlassesVolume[i] = glasses[i].Volume;
                        isGlassVolumeChanged = true;

                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }

                isAllPipeEmpty = true;
                for (int i = 0; i < pipes.Count; i++)
                {
                    if (pipes[i].waterCount > 0)
                    {
                        isAllPipeEmpty = false;

                        GameController.Instance.TryToResetSimulationTimer();
                    }
                }

                // When every glass is simulated and smiling, the result is Completed even if water
                // still flows. When not all are smiling, it is Failed only after the drops and the
                // pipes have run out. With no glasses at all, the result stays Progress.
                if (satisfiedCount == glasses.Count)
                {
                    if (isAllHappy)
                    {
                        return State.Completed;
                    }
                    else if (!isAllHappy && WaterDrop.Count == 0 && isAllPipeEmpty)
                    {
                        LogFailureEvent();
                        return State.Failed;
                    }
                }
                else
                {
                    LogFailureEvent();
                    return State.Failed;
                }
            }

            return State.Progress;
        }

        public void LogFailureEvent()
        {
            Albeza.Tracker.Instance.Log("player.failLevel" + GameController.Instance.CurrentLevel, 
                Albeza.Tracker.PayloadBasic(),
                AppController.PayloadFail());
        }

        public override string GetThumbnailPrefix()
        {
            return AppController.DefaultThumbnailPrefix;
        }

        public override int GetStarReceived()
        {
            // Defaults to 1 when the level has no metadata.
            float inkCount = 1;

            if (LevelController.Instance.Metadata != null)
            {
                inkCount = LevelController.Instance.Metadata.data.ink;
            }

            float inkReceived = Mathf.Max(0f, inkCount - DrawController.Instance.InkUsed);

            // With 30 ink and 12 used, 18/30 = 0.6 gives 2 stars, and 5 used gives 0.83 and 3
            // stars. Using more than the budget clamps to 0 and gives 1 star; exactly 0.66 gives
            // 2.
            if (inkReceived / inkCount > 0.66f) return 3;
            else
            if (inkReceived / inkCount > 0.33f) return 2;
            else
                return 1;
        }
    }
}
