/*
 * One level tile. SetStar fills in up to starImages.Length stars, shows a check mark once any star
 * is earned and prints the level number. SetUnlocked toggles the lock overlay, which OnClick reads
 * to decide between showing a popup and reporting the level through onClick. A custom preview
 * texture is destroyed along with the tile.
 */
using UnityEngine;
using UnityEngine.UI;
using Five;
using System;
using TMPro;

namespace Water
{
    public class LevelsItem : MonoBehaviour
    {
        [Header("Sprites")]
        public Sprite starActive;
        public Sprite starInactive;

        public Action<long> onClick;
        public RawImage previewImage;
        public long level;
        public Image[] starImages;
        public Image checkImage;
        public TextMeshProUGUI levelText;
        public RectTransform panelLocked;

        public void SetUnlocked(bool unlocked)
        {
            panelLocked.gameObject.SetActive(!unlocked);
        }

        /// <summary>
        /// For example, 2 stars with three images fills the first two and empties the third. The
        /// level text is also written here, so level must be set before this call.
        /// </summary>
        public void SetStar(int stars)
        {
            for (int i = 0; i < starImages.Length; i++)
            {
                if (i < stars)
                {
                    starImages[i].sprite = starActive;
                }
                else
                {
                    starImages[i].sprite = starInactive;
                }
            }

            checkImage.gameObject.SetActive(stars > 0);

            levelText.text = level.ToString();
        }

        private void OnDestroy()
        {
            // Only custom previews are destroyed, matched by this tile's level.
            if (AppController.Instance.HasCustomLevelPreview(level, AppController.DefaultThumbnailPrefix))
            {
                if (previewImage.texture != null)
                {
                    Destroy(previewImage.texture);
                    previewImage.texture = null;
                }
            }
        }

        public void OnClick()
        {
            // The lock overlay's visibility is the only unlocked state the tile keeps.
            if (panelLocked.gameObject.activeSelf)
            {
                MNPopup p = new MNPopup("Locked", "Complete previous levels to unlock.");
                p.AddAction("Ok", () => { });
                p.Show();

                return;
            }

            onClick(level);
        }
    }
}
