using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Water
{
    /// <summary>
    /// Opens the link ID of a TextMeshPro link tag as a URL when that link is clicked.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextMeshProLink : MonoBehaviour, IPointerClickHandler
    {
        private TextMeshProUGUI text;

        void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Uses Input.mousePosition with a null camera, not eventData. FindIntersectingLink
            // returns -1 when no link lies under the pointer.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null);
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
}
