/*
 * Shows a cross-promo thumbnail over this UI rectangle, using the rectangle's position in screen
 * space. Once AlbezaController is ready, the panel deactivates itself if remove-ads is owned.
 * Otherwise, on the first such frame it preloads and shows the thumbnail, and after that it shows
 * it again whenever the rectangle moves or changes size. After that first show, enabling shows the
 * thumbnail again and disabling hides it.
 */
using UnityEngine;
using Five;
using Albeza;
using static Albeza.UI.CrossPromo;

namespace Water
{
    [RequireComponent(typeof(RectTransform))]
    public class PanelCrossPromo : MonoBehaviour
    {
        private RectTransform rectTransform;
        private Rect lastRect;
        private bool initialized;

        public RectTransform placeholder;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            placeholder.gameObject.SetActive(false);
        }

        void Start()
        {
            Update();
        }

        void OnEnable()
        {
            if (AlbezaController.IsReady && AlbezaController.Instance.HasRemoveAds)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Before the first show, Update does the showing, so this branch only covers later
                // re-enables.
                if (initialized)
                {
                    Rect rect = RectToScreenSpace();
                    ForceShow(rect);
                }
            }
        }

        void OnDisable()
        {
            if (initialized)
            {
                Thumbnail.Hide();
            }
        }

        void Update()
        {
            if (AlbezaController.IsReady)
            {
                if (AlbezaController.Instance.HasRemoveAds == true)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    Rect rect = RectToScreenSpace();

                    if (!initialized)
                    {
                        Thumbnail.Preload(false);

                        initialized = true;
                        ForceShow(rect);

                        Debug.Log("Cross Promo initialized");
                    }

                    // Each field is compared, so a move or a resize alone is enough to show the
                    // thumbnail again. lastRect is then updated in ForceShow.
                    if (rect.x != lastRect.x || rect.y != lastRect.y || rect.width != lastRect.width || rect.height != lastRect.height)
                    {
                        ForceShow(rect);
                        Debug.Log("Cross Promo adjusted");
                    }
                }
            }
        }

        void ForceShow(Rect rect)
        {
            // Position and size are passed as fractions of the screen. For example, x = 540 on a
            // 1080-pixel-wide screen becomes 0.5. The z rotation is negated.
            Thumbnail.Show(rect.x / Screen.width, rect.y / Screen.height, rect.width / Screen.width, rect.height / Screen.height, -transform.rotation.eulerAngles.z);
            lastRect = rect;
        }

        public Rect RectToScreenSpace()
        {
            // lossyScale turns the local rect size into the same units as transform.position.
            Vector2 size = Vector2.Scale(rectTransform.rect.size, transform.lossyScale);
            // Flips y so it counts down from the top of the screen. For example, with
            // Screen.height 1920 and position.y 1500, y becomes 420.
            Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
            // Moves from the pivot to the top-left corner. With pivot (0.5, 0.5) and a size of 200
            // × 100, x drops by 100 and y drops by 50.
            rect.x -= (rectTransform.pivot.x * size.x);
            rect.y -= ((1.0f - rectTransform.pivot.y) * size.y);
            return rect;
        }
    }
}
