/*
 * A coin counter panel that opens the shop when clicked. Each enabled panel adds itself to a
 * static list, and Instance returns the most recently enabled panel that is still enabled.
 */
using System.Collections.Generic;

namespace Water
{
    public class PanelCoins : PanelCurrency
    {
        private static List<PanelCoins> activePanelCoins = new List<PanelCoins>();

        public static PanelCoins Instance
        {
            get
            {
                if (activePanelCoins.Count == 0)
                {
                    return null;
                }

                // When this last panel is disabled it leaves the list, and Instance falls back to
                // the panel enabled before it, or null if none is left.
                return activePanelCoins[activePanelCoins.Count - 1];
            }
        }

        protected override long GetCurrentValue()
        {
            return AppController.Instance.Coins;
        }

        void OnEnable()
        {
            activePanelCoins.Add(this);
        }

        void OnDisable()
        {
            activePanelCoins.Remove(this);
        }

        public void OnClick()
        {
            AppController.Instance.OpenShop();
        }
    }
}
