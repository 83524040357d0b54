/*
 * Drives the level-selection scene, which has two panels. Start builds one chapter tile per
 * chapter with its star total and preview, then scrolls toward the unlocked chapters. Clicking an
 * unlocked tile fades to the levels panel and fills it with one LevelsItem per level in that
 * chapter. Picking a level records the choice, unloads this scene and loads Game additively, while
 * Home unloads this scene and reruns the main menu's Start. levelItems tracks the spawned level
 * tiles so that switching chapters can destroy them.
 */
using UnityEngine;
using Five;
using UnityEngine.UI;
using System.Collections.Generic;
using Albeza;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Water
{
    public class LevelsController : MonoBehaviour
    {
        [Header("UI")]
        public TextMeshProUGUI starText;

        [Header("Category")]
        public RectTransform panelCategory;
        public LevelsCategoryItem categoryPrefab;
        public ScrollRect categoryScrollRect;
        public RectTransform categoryContent;

        [Header("Levels")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI levelStarText;
        public Slider levelCompletedBar;
        public TextMeshProUGUI levelCompletedText;
        public RectTransform panelLevels;
        public ScrollRect levelScrollRect;
        public RectTransform levelContent;
        public LevelsItem levelPrefab;

        List<LevelsItem> levelItems = new List<LevelsItem>();

        void Start()
        {
            PanelFade.Hide();
            panelCategory.gameObject.SetActive(true);
            panelLevels.gameObject.SetActive(false);

            int unlockedChapter = 0;

            for (int i = 1; i <= AppController.Instance.ChapterCount; i++)
            {
                int stars = 0;

                // Chapter i covers levels (i-1)*LevelsPerChapter+1 through i*LevelsPerChapter;
                // with 10 per chapter, chapter 2 spans 11-20.
                int levelStart = ((i - 1) * AppController.LevelsPerChapter) + 1;
                int levelEnd = i * AppController.LevelsPerChapter;

                for (int j = levelStart; j <= levelEnd; j++)
                {
                    stars += AppController.Instance.GetLevelStars(j);
                }

                bool isUnlocked = AppController.Instance.IsChapterUnlocked(i);

                LevelsCategoryItem item = Instantiate(categoryPrefab, categoryContent);
                item.gameObject.SetActive(true);
                item.SetContent(i, AppController.Instance.GetLevelPreview(levelStart, AppController.DefaultThumbnailPrefix), levelStart + "-" + levelEnd, stars + "/" + 30, levelStart, isUnlocked);

                item.onClick += Item_onClick;

                // This counts unlocked chapters, and SnapChapter uses the count as the chapter
                // position to scroll to.
                if (isUnlocked)
                {
                    unlockedChapter++;
                }
            }

            levelText.text = "1-" + AppController.Instance.LevelCount;
            // The overall maximum allows three stars per level.
            starText.text = AppController.Instance.CurrentStars + "/" + AppController.Instance.LevelCount * 3;

            StartCoroutine(SnapChapter(unlockedChapter));
        }

        void OnDestroy()
        {
            // Frees assets that are no longer referenced once this scene's objects go away.
            Resources.UnloadUnusedAssets();
        }

        void ClearLevels()
        {
            // Removes and destroys every tile, leaving the list empty.
            while (levelItems.Count > 0)
            {
                var li = levelItems[0];
                levelItems.RemoveAt(0);
                Destroy(li.gameObject);
            }
        }

        void AddLevel(int level)
        {
            LevelsItem item = Instantiate(levelPrefab, levelContent);
            item.gameObject.SetActive(true);
            item.level = level;
            item.previewImage.texture = AppController.Instance.GetLevelPreview(level, AppController.DefaultThumbnailPrefix);
            item.SetStar(AppController.Instance.GetLevelStars(level));
            item.SetUnlocked(AppController.Instance.IsLevelUnlocked(level));

            // The tile passes its own level back as l. Input stays disabled until the fade
            // finishes, so a second click cannot start another load.
            item.onClick = (l =>
            {
                AppController.Instance.ChooseLevel(l);

                AlbezaController.Instance.DisableInput();
                PanelFade.Show(() =>
                {
                    AlbezaController.Instance.EnableInput();
                    SceneManager.UnloadSceneAsync("Levels");
                    // SetGameInfo runs before Game loads, so the new scene can read mode "main"
                    // and level l while Levels unloads.
                    GameController.SetGameInfo("main", l);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            });

            levelItems.Add(item);
        }

        public void Home()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Levels");
                MainController.Instance.Start();
            });
        }

        public void BackToChapter()
        {
            // Swaps the panels behind the fade and destroys the current level tiles.
            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                panelCategory.gameObject.SetActive(true);
                panelLevels.gameObject.SetActive(false);
                ClearLevels();
            });
        }

        public void Item_onClick(int chapter)
        {
            // A locked chapter only shows a popup with the number of stars needed.
            if (!AppController.Instance.IsChapterUnlocked(chapter))
            {
                MNPopup p = new MNPopup("Locked", "Collect " + AppController.Instance.GetStarsNeededInChapter(chapter) + " stars to unlock more levels.");
                p.AddAction("Ok", () => { });
                p.Show();

                return;
            }

            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                panelCategory.gameObject.SetActive(false);
                panelLevels.gameObject.SetActive(true);
                ClearLevels();

                // lvl starts at the chapter's first level and moves up by one as each tile is
                // added.
                int lvl = (chapter - 1) * AppController.LevelsPerChapter + 1;
                int lvlend = chapter * AppController.LevelsPerChapter;
                levelText.text = "LEVEL " + lvl + "-" + lvlend;

                int completedLevel = 0;
                int starCount = 0;
                for (int i = 0; i < AppController.LevelsPerChapter; i++)
                {
                    int star = AppController.Instance.GetLevelStars(lvl);
                    if (star > 0)
                    {
                        completedLevel++;
                    }
                    starCount += star;
                    AddLevel(lvl++);

                    // Started once per tile, each time with the completed count reached so far;
                    // each coroutine sets the scroll position one frame later.
                    StartCoroutine(SnapLevel(completedLevel));
                }
                levelStarText.text = starCount + "/" + 30;

                levelCompletedBar.maxValue = AppController.LevelsPerChapter;
                levelCompletedBar.value = completedLevel;
                levelCompletedText.text = completedLevel + "/" + AppController.LevelsPerChapter;
            });
        }

        IEnumerator SnapChapter(int chapterUnlocked)
		{
            // Waits one frame so the scroll content has been laid out before its position is set.
            yield return null;

            // Maps the chapter number to a scroll position, with 1 at the top and 0 at the bottom.
            // With 5 chapters and 3 unlocked, y = 1 - 2/4 = 0.5.
            float y = 1f - ((float)(chapterUnlocked - 1) / (AppController.Instance.ChapterCount - 1));
            categoryScrollRect.verticalNormalizedPosition = y;
        }

        IEnumerator SnapLevel(int levelCompleted)
        {
            yield return null;

            // Fewer than 4 completed levels shows the top, 4-5 shows the middle, and 6 or more
            // shows the bottom.
            if (levelCompleted < 4)
                levelScrollRect.verticalNormalizedPosition = 1f;
            else if (levelCompleted < 6)
                levelScrollRect.verticalNormalizedPosition = 0.5f;
            else
                levelScrollRect.verticalNormalizedPosition = 0f;
        }
    }
}
