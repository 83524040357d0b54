/*
 * A hint counter panel that shows AppController.Instance.Hints. Enabled panels are tracked in a
 * static list, and Instance returns the most recently enabled panel that is still enabled, or null
 * if there is none.
 */
using System.Collections.Generic;

namespace Water
{
    public class PanelHints : PanelCurrency
    {
        private static List<PanelHints> activePanelHints = new List<PanelHints>();

        public static PanelHints Instance
        {
            get
            {
                if (activePanelHints.Count == 0)
                {
                    return null;
                }

                // Disabling the last panel in the list makes the one enabled before it the new
                // Instance.
                return activePanelHints[activePanelHints.Count - 1];
            }
        }

        protected override long GetCurrentValue()
        {
            return AppController.Instance.Hints;
        }

        void OnEnable()
        {
            activePanelHints.Add(this);
        }

        void OnDisable()
        {
            activePanelHints.Remove(this);
        }
    }
}
