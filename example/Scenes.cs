/*
 * Registers a builder for each scene name. Each builder creates that scene's objects, assigns the
 * fields the controllers read and wires buttons and events to handler methods. Builders that place
 * items or set up pools call Resources.Load on paths that Prefabs registers, so Prefabs.Register
 * has to run first, as Game.Start does. Main builds the camera, the pools, the currency panels and
 * the menu with a small pipe, glass and board setup. Every other builder makes one controller
 * object with a canvas or group under it for that screen's text, panels and buttons.
 */
using Albeza;
using Albeza.UI;
using Five;
using UnityEngine;
using UnityEngine.UI;
using Water;
using Water.Items;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Every scene the game loads, built as its scene file would hold it: objects, the fields the
    /// code reads (set before the objects wake) and the listeners the scene wires.
    /// </summary>
    public static class Scenes
    {
        public static void Register(bool forceGdpr)
        {
            // Main needs the forceGdpr flag, so it is wrapped in a lambda that captures it. The
            // other builders take no arguments and are passed as method groups.
            Runner.RegisterScene("Main", () => Main(forceGdpr));
            Runner.RegisterScene("Game", Game);
            Runner.RegisterScene("Levels", Levels);
            Runner.RegisterScene("Challenges", Challenges);
            Runner.RegisterScene("Shop", Shop);
            Runner.RegisterScene("Settings", Settings);
            Runner.RegisterScene("GDPR", Gdpr);
            Runner.RegisterScene("Gacha", Gacha);
            Runner.RegisterScene("NotEnoughCoins", NotEnoughCoins);
            Runner.RegisterScene("CompleteStars", CompleteStars);
        }

        static void Main(bool forceGdpr)
        {
            var albeza = Obj("AlbezaController").AddComponent<AlbezaController>();
            albeza.securePrefsKey = "water-prefs";
            albeza.securePrefsSerializeKey = "water-save";
            // An empty array is assigned here rather than null, so a loop over it runs zero times.
            albeza.iapItems = new AlbezaController.IAPItem[0];
            albeza.forceGDPR = forceGdpr;
            // The Touchable sits under the controller object; Game.Blocked refuses input while
            // Touchable.IsBlocking is true.
            Obj("InputBlocker", albeza.transform).AddComponent<Touchable>();

            var app = Obj("AppController").AddComponent<AppController>();
            app.soundClick = Clip("click");

            var fade = Obj("PanelFade").AddComponent<PanelFade>();
            // The canvasGroup field is not public, so it is set by reflection. It points at a
            // CanvasGroup on the fade's own object.
            Field(fade, "canvasGroup", fade.gameObject.AddComponent<CanvasGroup>());

            var cameraObject = Obj("Main Camera", null, 0f, 0f);
            // The tag is what lets Camera.main find this camera. Game.Drag uses Camera.main to
            // turn world points into screen points.
            cameraObject.tag = "MainCamera";
            // At z −10 the camera sits in front of the objects at z 0. With orthographicSize 10,
            // half the view height is 10 units, so y from −10 to 10 is visible.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 10f;
            cameraObject.AddComponent<CameraEx>();

            var spawner = Obj("Spawner").AddComponent<Spawner>();
            // These Resources.Load calls return objects only because Prefabs registered
            // "Pools/drop" and "Pools/steam" beforehand.
            spawner.pools = new[]
            {
                new Spawner.Pool() { name = "drop", prefab = Resources.Load<GameObject>("Pools/drop") },
                new Spawner.Pool() { name = "steam", prefab = Resources.Load<GameObject>("Pools/steam") },
            };

            var effects = Obj("CurrencyEffectController").AddComponent<CurrencyEffectController>();
            effects.coinSprite = Sprite("coin");
            effects.hintSprite = Sprite("hint");
            effects.soundCoin = Clip("coin");
            effects.soundHint = Clip("hint");

            var waterCamera = Obj("WaterCamera").AddComponent<WaterCamera>();
            waterCamera.targetCamera = Obj("WaterTargetCamera", waterCamera.transform).AddComponent<Camera>();
            waterCamera.targetCamera.orthographic = true;
            waterCamera.waterRenderer = Obj("WaterRenderer", waterCamera.transform).transform;
            waterCamera.waterRenderer.gameObject.AddComponent<MeshRenderer>();

            var top = Canvas("TopCanvas");
            // The coins panel is kept so that buttonCoins below can be placed under it and wired
            // to its OnClick. The hints panel needs no such reference.
            var coins = Panel<PanelCoins>(top.transform, "coins");
            Panel<PanelHints>(top.transform, "hints");

            var main = Obj("MainController").AddComponent<Water.MainController>();
            main.backgroundCanvas = Canvas("BackgroundCanvas");
            main.canvas = Canvas("Canvas");
            var ui = main.canvas.transform;
            main.levelText = Text("levelText", ui);
            // Buttons not stored in a field can be reached only through their onClick. Game.Click
            // finds them by "MainController.LoadGame" and similar names.
            Button("buttonPlay", ui, main.LoadGame);
            Button("buttonLevels", ui, main.ChooseLevels);
            main.buttonChallenge = Button("buttonChallenge", ui, main.ChooseChallenges).transform;
            Button("buttonShop", ui, main.GotoShop);
            main.buttonRateUs = Button("buttonRateUs", ui, main.ShowRateUs).transform;
            Button("buttonSettings", ui, main.ShowSettings);
            // The GDPR panel starts hidden, which also hides buttonGDPR inside it.
            main.panelGDPR = Ui("panelGDPR", ui, false);
            Button("buttonGDPR", main.panelGDPR, main.FixGDPRSettings);
            Button("buttonCoins", coins.transform, coins.OnClick);
            main.panelCrossPromo = Views.CrossPromo(ui);
            main.bgm = Clip("bgm");

            main.mainObjects = Obj("MainObjects").transform;
            // The menu scene is stacked from top to bottom: the pipe at y 5, the glass at y −2 and
            // the board at y −3.1. All three sit under mainObjects.
            main.pipe = Item<Pipe>("Pipe", main.mainObjects, 0f, 5f);
            main.pipe.data = new Pipe.Data() { direction = Pipe.Direction.Bottom, velocity = 2f, spawnRadius = 0.05f, waterInterval = 0.05f, waterCount = 40 };
            main.glass = Item<Glass>("Glass", main.mainObjects, 0f, -2f);
            var board = Item<BoardStatic>("BoardStatic", main.mainObjects, 0f, -3.1f);
            board.data.size = new Vector2(4f, 0.4f);
            Destroyer(main.mainObjects);

            // The event listeners are wired last, because they refer to app and main, which are
            // created above.
            albeza.onSecurePrefsInitialized.AddPersistentListener(app.OnSecurePrefsInitialized);
            albeza.onButtonExClicked.AddPersistentListener(app.OnButtonExClicked);
            albeza.onShouldShowGDPRConsent.AddPersistentListener(main.ShowGDPR);
        }

        /// <summary>
        /// A coin or hint panel: its value text and the icon the currency effect flies to.
        /// </summary>
        static T Panel<T>(Transform parent, string currency) where T : PanelCurrency
        {
            // The panel object is named after the type, for example "PanelCoins". Its children are
            // named from the currency, for example "coinsText" and "coinsIcon".
            var panel = Ui(typeof(T).Name, parent).gameObject.AddComponent<T>();
            panel.valueText = Text(currency + "Text", panel.transform);
            // The icon image is created but not assigned to any field here.
            Image(currency + "Icon", panel.transform);
            return panel;
        }

        static T Item<T>(string name, Transform parent, float x, float y) where T : Item
        {
            // Instantiate parents the copy and names it with a "(Clone)" suffix. The next line
            // restores the plain name, and the position is then set in world space.
            var item = Object.Instantiate(Resources.Load<T>("Items/" + name), parent);
            item.name = name;
            item.transform.position = new Vector3(x, y, 0f);
            return item;
        }

        /// <summary>
        /// A wide trigger under the world that gives falling drops back to their pool.
        /// </summary>
        static void Destroyer(Transform parent)
        {
            // A 40 by 4 box at y −13 covers x from −20 to 20 and y from −15 to −11. That is just
            // below the camera's visible range of −10 to 10.
            var destroyer = Box(parent, "WaterDestroyer", 0f, -13f, 40f, 4f);
            destroyer.isTrigger = true;
            destroyer.gameObject.AddComponent<WaterDestroyer>();
        }

        static void Game()
        {
            Obj("GameController").AddComponent<GameController>();
            Obj("LevelController").AddComponent<LevelController>();
            var draw = Obj("DrawController").AddComponent<DrawController>();
            draw.linePrefab = Resources.Load<Line>("Prefabs/line");
            draw.hintPrefab = Resources.Load<Hint>("Prefabs/hint");
            var lineCamera = Obj("LineCamera").AddComponent<LineCamera>();
            lineCamera.targetCamera = Obj("LineTargetCamera", lineCamera.transform).AddComponent<Camera>();
            lineCamera.targetCamera.orthographic = true;
            // The line camera renders into a 512 by 512 temporary render texture.
            lineCamera.targetCamera.targetTexture = RenderTexture.GetTemporary(512, 512);
            // The Game scene has no object like mainObjects, so its destroyer is placed at the
            // scene root.
            Destroyer(null);
        }

        static void Levels()
        {
            var levels = Obj("LevelsController").AddComponent<LevelsController>();
            var ui = Canvas("Canvas", levels.transform).transform;
            levels.starText = Text("starText", ui);
            Button("buttonHome", ui, levels.Home);

            levels.panelCategory = Ui("panelCategory", ui);
            levels.categoryScrollRect = levels.panelCategory.gameObject.AddComponent<ScrollRect>();
            levels.categoryContent = Ui("categoryContent", levels.panelCategory);
            // The category template starts inactive, so it does not show itself. It becomes the
            // LevelsController's categoryPrefab.
            var category = Ui("categoryItem", levels.panelCategory, false).gameObject.AddComponent<LevelsCategoryItem>();
            category.levelText = Text("levelText", category.transform);
            category.starText = Text("starText", category.transform);
            category.panelLocked = Ui("panelLocked", category.transform);
            category.previewImage = Ui("previewImage", category.transform).gameObject.AddComponent<RawImage>();
            Button("button", category.transform, category.OnClick);
            levels.categoryPrefab = category;

            levels.panelLevels = Ui("panelLevels", ui, false);
            levels.levelText = Text("levelText", levels.panelLevels);
            levels.levelStarText = Text("levelStarText", levels.panelLevels);
            levels.levelCompletedBar = Slider("levelCompletedBar", levels.panelLevels);
            levels.levelCompletedText = Text("levelCompletedText", levels.panelLevels);
            levels.levelScrollRect = levels.panelLevels.gameObject.AddComponent<ScrollRect>();
            levels.levelContent = Ui("levelContent", levels.panelLevels);
            Button("buttonBack", levels.panelLevels, levels.BackToChapter);
            var level = Ui("levelItem", levels.panelLevels, false).gameObject.AddComponent<LevelsItem>();
            level.starActive = Sprite("starActive");
            level.starInactive = Sprite("starInactive");
            level.previewImage = Ui("previewImage", level.transform).gameObject.AddComponent<RawImage>();
            // Many runs with i = 0, 1 and 2, which gives images named star1, star2 and star3.
            level.starImages = Many(3, i => Image("star" + (i + 1), level.transform));
            level.checkImage = Image("checkImage", level.transform);
            level.levelText = Text("levelText", level.transform);
            level.panelLocked = Ui("panelLocked", level.transform);
            Button("button", level.transform, level.OnClick);
            levels.levelPrefab = level;
        }

        static void Challenges()
        {
            var challenges = Obj("ChallengesController").AddComponent<ChallengesController>();
            var ui = Canvas("Canvas", challenges.transform).transform;
            challenges.dontDropText = Text("dontDropText", ui);
            challenges.dontDropCompleted = Image("dontDropCompleted", ui);
            challenges.flipText = Text("flipText", ui);
            challenges.turnOnText = Text("turnOnText", ui);
            Button("buttonDontDrop", ui, challenges.PlayDontDropMe);
            Button("buttonFlip", ui, challenges.PlayFlippyGlass);
            Button("buttonTurnOn", ui, challenges.PlayTurnMeOn);
            Button("buttonHome", ui, challenges.Home);
        }

        static void Shop()
        {
            var shop = Obj("ShopController").AddComponent<ShopController>();
            var ui = Canvas("Canvas", shop.transform).transform;
            Panel<PanelCoins>(ui, "coins");
            string[] products = { "coins.1", "coins.2", "coins.3", "coins.4", "bundle.1" };
            foreach (var product in products)
            {
                var item = Ui("item " + product, ui).gameObject.AddComponent<IAPItem>();
                // Each id is the application identifier, a dot and the product, so "coins.1"
                // becomes identifier + ".coins.1". Only "coins." products get a value text; the
                // bundle's valueText is null.
                item.id = Application.identifier + "." + product;
                item.priceText = Text("priceText", item.transform);
                item.valueText = product.StartsWith("coins.") ? Text("valueText", item.transform) : null;
                var button = Button("button", item.transform, item.OnClick);
                if (product == "bundle.1")
                {
                    // Only the bundle's button is stored on the shop. The other product buttons
                    // are reached through their IAPItem.
                    shop.buttonBundle1 = button;
                }
            }
            // The reward text is created inside the watch-video button object rather than on the
            // canvas.
            shop.watchVideoRewardText = Text("watchVideoRewardText", Button("buttonWatchVideo", ui, shop.WatchVideo).transform);
            var removeAds = Ui("buttonRemoveAds", ui).gameObject.AddComponent<ButtonRemoveAds>();
            Button("button", removeAds.transform, removeAds.OnClick);
            var restore = Ui("buttonRestore", ui).gameObject.AddComponent<ButtonRestore>();
            restore.forceEnabled = true;
            Button("button", restore.transform, restore.OnClick);
            Button("buttonBack", ui, shop.Back);
        }

        static void Settings()
        {
            var settings = Obj("SettingsController").AddComponent<SettingsController>();
            var ui = Canvas("Canvas", settings.transform).transform;
            settings.soundText = Text("soundText", Button("buttonSound", ui, settings.ToggleSound).transform);
            settings.buttonPrivacy = Button("buttonPrivacy", ui, settings.ShowGDPR);
            Button("buttonRate", ui, settings.RateUs);
            Button("buttonBack", ui, settings.Back);
        }

        static void Gdpr()
        {
            var gdpr = Obj("GDPRController").AddComponent<GDPRController>();
            var ui = Canvas("Canvas", gdpr.transform).transform;
            gdpr.panelIntro = Ui("panelIntro", ui, false);
            var link = Text("privacyText", gdpr.panelIntro, "Read our <link=\"https://example.com/privacy\">privacy policy</link>.");
            // The text is given a position and a size. Game.Click presses a pointer-click handler
            // at its transform.position, so this is where a click on the link lands.
            link.rectTransform.position = new Vector3(540f, 960f, 0f);
            link.rectTransform.sizeDelta = new Vector2(1000f, 100f);
            link.gameObject.AddComponent<TextMeshProLink>();
            Button("buttonAccept", gdpr.panelIntro, gdpr.AcceptAll);
            Button("buttonManage", gdpr.panelIntro, gdpr.ShowSettingsIntro);
            gdpr.panelSettingsIntro = Ui("panelSettingsIntro", ui, false);
            Button("buttonSettings", gdpr.panelSettingsIntro, gdpr.ShowSettings);
            gdpr.panelSettings = Ui("panelSettings", ui, false);
            gdpr.toggleAnalytics = Toggle("toggleAnalytics", gdpr.panelSettings);
            gdpr.toggleAds = Toggle("toggleAds", gdpr.panelSettings);
            Button("buttonSave", gdpr.panelSettings, gdpr.AcceptNewSettings);
            gdpr.panelSad = Ui("panelSad", ui, false);
            Button("buttonUnderstand", gdpr.panelSad, gdpr.Understand);
            Button("buttonBack", gdpr.panelSad, gdpr.ShowSettings);
        }

        static ToggleSetting Toggle(string name, Transform parent)
        {
            // The toggle has two knob images and an inner button wired to its own OnClick. With
            // Click's first-match order, the Nth matching toggle is the Nth one pressed.
            var toggle = Ui(name, parent).gameObject.AddComponent<ToggleSetting>();
            toggle.knobOn = Image("knobOn", toggle.transform);
            toggle.knobOff = Image("knobOff", toggle.transform);
            Button("button", toggle.transform, toggle.OnClick);
            return toggle;
        }

        static void Gacha()
        {
            var gacha = Obj("GachaController").AddComponent<GachaController>();
            var ui = Canvas("Canvas", gacha.transform).transform;
            gacha.wheel = Ui("wheel", ui);
            gacha.buttonSpin = Button("buttonSpin", ui, gacha.Spin);
            gacha.buttonSpinAgain = Button("buttonSpinAgain", ui, gacha.SpinAgain);
            gacha.buttonSkip = Button("buttonSkip", ui, gacha.Skip);
            gacha.soundSpin = Clip("spin");
        }

        static void NotEnoughCoins()
        {
            var popup = Obj("NotEnoughCoinsController").AddComponent<NotEnoughCoinsController>();
            // "Canvas" here is a UI object carrying a CanvasGroup, not a Canvas component. The
            // title and buttons are parented to it.
            popup.canvasGroup = Group("Canvas", popup.transform);
            popup.titleText = Text("titleText", popup.canvasGroup.transform, "NOT ENOUGH COINS");
            popup.buttonWatchVideo = Button("buttonWatchVideo", popup.canvasGroup.transform, popup.WatchVideo);
            popup.buttonShop = Button("buttonShop", popup.canvasGroup.transform, popup.GotoShop);
            Button("buttonBack", popup.canvasGroup.transform, popup.Back);
        }

        static void CompleteStars()
        {
            var popup = Obj("CompleteStarsController").AddComponent<CompleteStarsController>();
            popup.canvasGroup = Group("Canvas", popup.transform);
            var ui = popup.canvasGroup.transform;
            popup.star1 = Ui("star1", ui);
            popup.star2 = Ui("star2", ui);
            popup.star3 = Ui("star3", ui);
            popup.titleText = Text("titleText", ui, "GET 3 STARS?");
            popup.buttonWatchVideo = Button("buttonWatchVideo", ui, popup.WatchVideo);
            // The skip button is wired to Back, so Game.Click finds it as
            // "CompleteStarsController.Back".
            popup.buttonSkip = Button("buttonSkip", ui, popup.Back);
        }
    }
}
