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
            var root = Ui("MainFlowView", null).gameObject;
            root.AddComponent<Canvas>();
            var view = root.AddComponent<MainFlowView>();
            var game = view.panelGame = Ui("panelGame", root.transform);
            view.levelText = Text("levelText", game);
            view.ink = Slider("ink", game);
            view.inkText = Text("inkText", game);
            view.inkStars = Many(3, i => Image("inkStar" + (i + 1), game));
            view.buttonHint = Button("buttonHint", game, view.ShowHint);
            view.buttonHintInventory = Ui("buttonHintInventory", view.buttonHint.transform);
            view.hintQuantityText = Text("hintQuantityText", view.buttonHintInventory);
            view.buttonHintBuy = Ui("buttonHintBuy", view.buttonHint.transform);
            view.buttonHintPriceText = Text("buttonHintPriceText", view.buttonHintBuy);
            view.panelTimer = Ui("panelTimer", game, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            Button("buttonHome", game, view.Home);
            Button("buttonRetry", game, view.Retry);
            Button("buttonShop", game, view.Shop);

            var result = view.panelResult = Ui("panelResult", root.transform, false);
            view.resultLevelText = Text("resultLevelText", result);
            view.stars = Many(3, i => Group("star" + (i + 1), result));
            view.starEffects = Many(3, i => Ui("starEffect" + (i + 1), result, false).gameObject);
            view.confetti = Many(4, i => Ui("confetti" + (i + 1), result, false).gameObject);
            view.ribbonCompleted = Group("ribbonCompleted", result);
            view.buttonGacha = ButtonRect("buttonGacha", result, view.Gacha);
            view.buttonRateUs = ButtonRect("buttonRateUs", result, view.ShowRateUs);
            view.buttonNextLevel = ButtonRect("buttonNextLevel", result, view.NextLevel);
            view.panelCrossPromo = CrossPromo(result);
            view.animatedTransforms = new[] { ButtonRect("buttonLevels", result, view.ChooseLevels), ButtonRect("buttonHomeResult", result, view.Home), ButtonRect("buttonRetryResult", result, view.Retry), view.panelCrossPromo };
            view.soundStar = Clip("star");
            view.soundComplete = Clip("complete");
            return root;
        }

        public static GameObject DontDrop()
        {
            var root = Ui("DontDropFlowView", null).gameObject;
            root.AddComponent<Canvas>();
            var view = root.AddComponent<DontDropFlowView>();
            var game = view.panelGame = Ui("panelGame", root.transform);
            view.levelText = Text("levelText", game);
            view.panelTimer = Ui("panelTimer", game, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            view.buttonHintPriceText = Text("buttonHintPriceText", Button("buttonHint", game, view.ShowHint).transform);
            Button("buttonHome", game, view.Home);
            Button("buttonRetry", game, view.Retry);
            view.tutorial = Ui("tutorial", game);
            view.soundPop = Clip("pop");

            var result = view.panelResult = Ui("panelResult", root.transform, false);
            view.panelReward = Ui("panelReward", result);
            view.rewardText = Text("rewardText", view.panelReward);
            view.bonusRewardText = Text("bonusRewardText", result);
            view.buttonWatchVideo = ButtonRect("buttonWatchVideo", result, view.BonusReward);
            view.buttonSkip = ButtonRect("buttonSkip", result, view.NextLevel);
            view.buttonNextLevel = ButtonRect("buttonNextLevel", result, view.NextLevel);
            view.resultAnimatedTransforms = new[] { view.panelReward, view.buttonWatchVideo, view.buttonNextLevel };
            return root;
        }

        public static GameObject TurnOn()
        {
            var root = Ui("TurnOnFlowView", null).gameObject;
            root.AddComponent<Canvas>();
            var view = root.AddComponent<TurnOnFlowView>();
            view.levelText = Text("levelText", root.transform);
            view.panelTimer = Ui("panelTimer", root.transform, false);
            view.panelTimerText = Text("panelTimerText", view.panelTimer);
            view.powerBar = Slider("powerBar", root.transform);
            Button("buttonHome", root.transform, view.Home);
            Button("buttonRetry", root.transform, view.Retry);
            return root;
        }

        public static GameObject Flip()
        {
            var root = Ui("FlipFlowView", null).gameObject;
            root.AddComponent<Canvas>();
            var view = root.AddComponent<FlipFlowView>();
            view.scoreText = Text("scoreText", root.transform);
            view.bestScoreText = Text("bestScoreText", root.transform);
            view.tutorial = Ui("tutorial", root.transform);
            view.panelRevive = Ui("panelRevive", root.transform, false);
            view.panelReviveText = Text("panelReviveText", Button("buttonRevive", view.panelRevive, view.Revive).transform);
            Button("buttonSkipRevive", view.panelRevive, view.SkipRevive);
            Button("buttonHome", root.transform, view.Home);
            return root;
        }

        /// <summary>
        /// The cross-promo panel: a rect in screen pixels with its placeholder art.
        /// </summary>
        public static RectTransform CrossPromo(Transform parent)
        {
            var rect = Ui("panelCrossPromo", parent);
            rect.position = new Vector3(540f, 300f, 0f);
            rect.sizeDelta = new Vector2(600f, 300f);
            rect.gameObject.AddComponent<PanelCrossPromo>().placeholder = Ui("placeholder", rect);
            return rect;
        }
    }
}
