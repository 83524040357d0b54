/*
 * A base currency counter. Each frame it shows the subclass's GetCurrentValue minus
 * valueToBeAdded, and rewrites the text only when that number changes. valueToBeAdded holds part
 * of the amount back from the display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Five;
using DG.Tweening;

namespace Water
{
    public class PanelCurrency : MonoBehaviour
    {
        /// <summary>
        /// Starts at -1 so the first Update writes the text for any value that isn't -1.
        /// </summary>
        private long lastValue = -1;

        public TextMeshProUGUI valueText;
        [HideInInspector]
        public long valueToBeAdded;
        [HideInInspector]
        public Image image;

        void Start()
        {
            image = GetComponentInChildren<Image>();
            Update();
        }

        void Update()
        {
            long value = GetCurrentValue() - valueToBeAdded;
            if (lastValue != value)
            {
                lastValue = value;
                valueText.text = lastValue.ToString();
            }
        }

        protected virtual long GetCurrentValue()
        {
            return 0;
        }
    }
}
