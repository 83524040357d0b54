using Water.Items;

namespace Water.Flows
{
    /// <summary>
    /// Base of every game mode. LevelController calls these hooks through the level's life; the
    /// defaults do nothing, never finish the level and give no thumbnail and no stars.
    /// </summary>
    public class BaseFlow
    {
        public enum State
        {
            Progress,
            Completed,
            Failed
        }

        public virtual void OnInitialized()
        {
        }

        public virtual void OnReady()
        {
        }

        public virtual void OnItemSpawned(Item item)
        {
        }

        public virtual void OnDeserialized()
        {
        }

        public virtual void OnSimulationStarted()
        {
        }

        public virtual State OnUpdate()
        {
            return State.Progress;
        }

        public virtual void OnDestroyed()
        {
        }

        public virtual string GetThumbnailPrefix()
        {
            return string.Empty;
        }

        public virtual int GetStarReceived()
        {
            return 0;
        }
    }
}
