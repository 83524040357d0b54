/*
 * Builds the view prefabs in code, one builder per game mode. Each builder gets a root from
 * View<T> and creates named children under it. It stores them in the view's public fields and
 * wires buttons to the view's own methods. Main and DontDrop split their widgets between a game
 * panel and a result panel, both direct children of the root. TurnOn and Flip put their widgets
 * straight on the root. Each builder returns the root GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Water;
using Water.Flows.Views;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The view prefabs that GameController instantiates for each level class.
    /// </summary>
    public static class Views
    {
        public static GameObject Main()
        {
            var view = View<MainFlowView>();
            // The game panel holds the in-level widgets. The result panel is built later as its
            // sibling under the root, not as its child.
            var game = view.panelGame = Ui("panelGame", view.transform);
            view.levelText = Text("levelText", game);
            view.ink = Slider("ink", game);
            view.inkText = Text("inkText", game);
            // Each star's name is the index passed by Many plus one.
            view.inkStars = Many(3, i => Image("inkStar" + (i + 1), game));
            view.buttonHint = Button("buttonHint", game, view.ShowHint);
            // The inventory and buy children are both parented to the hint button itself, so they
            // are built inside it, not on the game panel.
            view.buttonHintInventory = Ui("buttonHintInventory", view.buttonHint.transform);
            view.hintQuantityText = Text("hintQuantityText", view.buttonHintInventory);
            view.buttonHintBuy = Ui("buttonHintBuy", view.buttonHint.transform);
            view.buttonHintPriceText = Text("buttonHintPriceText", view.buttonHintBuy);
            view.panelTimer = Ui("panelTimer", game, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            // These three buttons are not stored on the view; only their click handlers tie them
            // to it.
            Button("buttonHome", game, view.Home);
            Button("buttonRetry", game, view.Retry);
            Button("buttonShop", game, view.Shop);

            var result = view.panelResult = Ui("panelResult", view.transform, false);
            view.resultLevelText = Text("resultLevelText", result);
            view.stars = Many(3, i => Group("star" + (i + 1), result));
            // Stars are kept as Group results, but the star effects and confetti are kept only as
            // their GameObjects.
            view.starEffects = Many(3, i => Ui("starEffect" + (i + 1), result, false).gameObject);
            view.confetti = Many(4, i => Ui("confetti" + (i + 1), result, false).gameObject);
            view.ribbonCompleted = Group("ribbonCompleted", result);
            view.buttonGacha = ButtonRect("buttonGacha", result, view.Gacha);
            view.buttonRateUs = ButtonRect("buttonRateUs", result, view.ShowRateUs);
            view.buttonNextLevel = ButtonRect("buttonNextLevel", result, view.NextLevel);
            view.panelCrossPromo = CrossPromo(result);
            // The levels, home and retry result buttons are reachable only through this array,
            // which also holds the cross-promo panel built above.
            view.animatedTransforms = new[] { ButtonRect("buttonLevels", result, view.ChooseLevels), ButtonRect("buttonHomeResult", result, view.Home), ButtonRect("buttonRetryResult", result, view.Retry), view.panelCrossPromo };
            view.soundStar = Clip("star");
            view.soundComplete = Clip("complete");
            return view.gameObject;
        }

        public static GameObject DontDrop()
        {
            var view = View<DontDropFlowView>();
            var game = view.panelGame = Ui("panelGame", view.transform);
            view.levelText = Text("levelText", game);
            view.panelTimer = Ui("panelTimer", game, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            // The hint button is not stored; only the price label built inside it is kept.
            view.buttonHintPriceText = Text("buttonHintPriceText", Button("buttonHint", game, view.ShowHint).transform);
            Button("buttonHome", game, view.Home);
            Button("buttonRetry", game, view.Retry);
            view.tutorial = Ui("tutorial", game);
            view.soundPop = Clip("pop");

            var result = view.panelResult = Ui("panelResult", view.transform, false);
            view.panelReward = Ui("panelReward", result);
            view.rewardText = Text("rewardText", view.panelReward);
            view.bonusRewardText = Text("bonusRewardText", result);
            // Skip and next level call the same NextLevel handler. Only the next-level button is
            // listed with the reward panel and the video button in resultAnimatedTransforms below.
            view.buttonWatchVideo = ButtonRect("buttonWatchVideo", result, view.BonusReward);
            view.buttonSkip = ButtonRect("buttonSkip", result, view.NextLevel);
            view.buttonNextLevel = ButtonRect("buttonNextLevel", result, view.NextLevel);
            view.resultAnimatedTransforms = new[] { view.panelReward, view.buttonWatchVideo, view.buttonNextLevel };
            return view.gameObject;
        }

        public static GameObject TurnOn()
        {
            // This mode has no game or result panel, so every widget hangs directly off the root.
            var view = View<TurnOnFlowView>();
            view.levelText = Text("levelText", view.transform);
            view.panelTimer = Ui("panelTimer", view.transform, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            view.powerBar = Slider("powerBar", view.transform);
            Button("buttonHome", view.transform, view.Home);
            Button("buttonRetry", view.transform, view.Retry);
            return view.gameObject;
        }

        public static GameObject Flip()
        {
            var view = View<FlipFlowView>();
            view.scoreText = Text("scoreText", view.transform);
            view.bestScoreText = Text("bestScoreText", view.transform);
            view.tutorial = Ui("tutorial", view.transform);
            view.panelRevive = Ui("panelRevive", view.transform, false);
            // The revive text is built inside the revive button, and both revive buttons sit in
            // panelRevive rather than on the root.
            view.panelReviveText = Text("panelReviveText", Button("buttonRevive", view.panelRevive, view.Revive).transform);
            Button("buttonSkipRevive", view.panelRevive, view.SkipRevive);
            Button("buttonHome", view.transform, view.Home);
            return view.gameObject;
        }

        /// <summary>
        /// A view's root: a canvas holding the view component, named after its type.
        /// </summary>
        static T View<T>() where T : BaseFlowView
        {
            // A null parent makes this object the top of the tree. The Canvas and then the view
            // component T go on the same object, so view.transform is the canvas's transform.
            var canvas = Ui(typeof(T).Name, null).gameObject.AddComponent<Canvas>();
            return canvas.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The cross-promo panel: a rect in screen pixels with its placeholder art.
        /// </summary>
        public static RectTransform CrossPromo(Transform parent)
        {
            var rect = Ui("panelCrossPromo", parent);
            // position is set in world space rather than relative to the parent.
            rect.position = new Vector3(540f, 300f, 0f);
            // sizeDelta equals the size only when the anchors meet at one point. With stretched
            // anchors it is added to the anchor span.
            rect.sizeDelta = new Vector2(600f, 300f);
            // The PanelCrossPromo component goes on the panel itself, and its placeholder is a
            // child of the panel.
            rect.gameObject.AddComponent<PanelCrossPromo>().placeholder = Ui("placeholder", rect);
            return rect;
        }
    }
}
