using UnityEngine;
using Water.Items;
using Water.Flows.Views;
using Five;

namespace Water.Flows
{
    /// <summary>
    /// Don't Drop challenge: the glass starts full and must stay in play until the flow's own
    /// countdown, which starts with the simulation, runs out.
    /// </summary>
    public class DontDropFlow : BaseFlow
    {
        /// <summary>
        /// Set by the view when a hint was paid on this level; static so it survives the scene
        /// reload on retry.
        /// </summary>
        public static bool showHintOnRetry;

        private bool isGlassDropped = false;
        private int lastSecond = -1;

        private DontDropFlowView View
        {
            get { return GameController.Instance.View as DontDropFlowView; }
        }

        public override void OnInitialized()
        {
            GameController.Instance.DisableTimer();
            DrawController.Instance.onDrawEnded.AddListener(DrawController_onDrawEnded);
        }

        public override void OnItemSpawned(Item item)
        {
            Glass glass = item as Glass;

            if (glass != null)
            {
                glass.FillWithWater();
                glass.GetComponent<Rigidbody2DStopper>().onDisabled.AddListener(Glass_onDisabled);
            }
        }

        public override void OnReady()
        {
            if (showHintOnRetry && Hint())
            {
                View.MarkHintShown();
            }
        }

        public override State OnUpdate()
        {
            if (isGlassDropped)
            {
                return State.Failed;
            }

            // The game's timer is off for this mode, but its remaining time still measures the
            // simulation against the maximum duration.
            float timeRemaining = GameController.Instance.TimeRemaining;

            if (timeRemaining > 0f)
            {
                View.UpdateTimer(timeRemaining);

                if (lastSecond != Mathf.CeilToInt(timeRemaining))
                {
                    lastSecond = Mathf.CeilToInt(timeRemaining);
                    View.PlayPopSound();
                }

                return State.Progress;
            }

            View.HideTimer();

            long level = GameController.Instance.CurrentLevel;
            AppController.Instance.CompleteLevel("dont_drop", level, 1, LevelController.Instance.SimulationTime);
            AppController.Instance.ChooseLevel("dont_drop", level + 1);

            return State.Completed;
        }

        /// <summary>
        /// Shows the level's hints; false when the level has none.
        /// </summary>
        public bool Hint()
        {
            Metadata metadata = LevelController.Instance.Metadata;

            if (metadata == null || metadata.data.hints == null || metadata.data.hints.Length == 0)
            {
                return false;
            }

            DrawController.Instance.Hint();
            return true;
        }

        private void Glass_onDisabled()
        {
            isGlassDropped = true;
        }

        private void DrawController_onDrawEnded()
        {
            View.HideTutorial();
        }
    }
}
