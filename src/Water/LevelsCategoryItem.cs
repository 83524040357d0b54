/*
 * One chapter tile in the level picker. SetContent fills it, OnClick reports its chapter number
 * through onClick, and OnDestroy frees the preview texture when that preview is a custom one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Five;

using System;
using Albeza;

namespace Water
{
    public class LevelsCategoryItem : MonoBehaviour
	{
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI starText;
		public RectTransform panelLocked;

        public Action<int> onClick;

		int chapter;
		int startLevel;

        public RawImage previewImage;

		public void SetContent(int chapter, Texture2D preview, string title, string star, int startLevel, bool isUnlocked)
		{
			this.chapter = chapter;
			this.startLevel = startLevel;

			this.previewImage.texture = preview;
			this.levelText.text = title;
			this.starText.text = star;

			panelLocked.gameObject.SetActive(!isUnlocked);
		}

        private void OnDestroy()
        {
            // The texture is destroyed only when the chapter's first level has a custom preview;
            // any other preview texture is left alone.
            if (AppController.Instance.HasCustomLevelPreview(startLevel, AppController.DefaultThumbnailPrefix))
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
            // A handler must be assigned before a click; LevelsController adds one to every tile
            // it creates.
            onClick.Invoke(this.chapter);
        }
	}
}
