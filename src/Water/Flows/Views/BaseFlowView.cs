/*
 * Base for flow screens. It offers empty Initialize and OnCompleted hooks, Home and Retry buttons
 * that go to GameController, and a gacha that opens only after a rewarded ad.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Five;

namespace Water.Flows.Views
{
    public class BaseFlowView : MonoBehaviour
    {
        public virtual void Initialize()
        {
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void Home()
        {
            GameController.Instance.Home();
        }

        public virtual void Retry()
        {
            GameController.Instance.Retry();
        }

        public virtual void Gacha()
        {
            AppController.Instance.ShowRewardedAd(delegate
            {
                AppController.Instance.NewGacha();
            }, "result");
        }
    }
}
