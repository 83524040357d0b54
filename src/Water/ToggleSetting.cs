/*
 * A two-state switch. SetState stores the state, shows one of the two knob images, and can fire
 * onToggleChanged. OnClick flips the state and always fires the event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Water
{
    public class ToggleSetting : MonoBehaviour
    {
        private bool isOn;

        public Image knobOn;
        public Image knobOff;

        public OnToggleChangedEvent onToggleChanged = new OnToggleChangedEvent();

        public bool IsOn
        {
            get
            {
                return isOn;
            }
        }

        /// <summary>
        /// With invokeEvent false, code can set the state shown on screen without notifying
        /// listeners.
        /// </summary>
        public void SetState(bool isOn, bool invokeEvent)
        {
            this.isOn = isOn;
            knobOn.gameObject.SetActive(isOn);
            // knobOff follows knobOn's active state, so exactly one knob is visible.
            knobOff.gameObject.SetActive(!knobOn.gameObject.activeSelf);

            if (invokeEvent)
            {
                onToggleChanged.Invoke(isOn);
            }
        }

        public void OnClick()
        {
            SetState(!isOn, true);
        }

        /// <summary>
        /// A concrete subclass of the generic UnityEvent&lt;bool&gt;, marked serializable so the
        /// inspector can show and store it.
        /// </summary>
        [System.Serializable]
        public class OnToggleChangedEvent : UnityEvent<bool>
        {

        }
    }
}
