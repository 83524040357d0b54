/*
 * Game screen for the turn-on mode. It shows the level as current over the mode's level count and
 * keeps a simulation countdown. On completion it waits one second with input off, then calls the
 * base Gacha.
 */
using System.Collections;
using DG.Tweening;
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Water.Flows.Views
{
    public class TurnOnFlowView : BaseFlowView
    {
        public TextMeshProUGUI levelText;
        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;
        public Slider powerBar;

        public override void Initialize()
        {
            levelText.text = GameController.Instance.CurrentLevel + "/" + AppController.Instance.GetLevelCount("turn_on");
            powerBar.value = 0;
        }

        /// <summary>
        /// Shows the time rounded up, so 4.2 shows 5. Update sets the panel again every frame, so
        /// it stays visible only while the simulation condition holds.
        /// </summary>
        public void UpdateTimer(float time)
        {
            if(!panelTimer.gameObject.activeSelf)
            {
                panelTimer.gameObject.SetActive(true);
            }

            panelTimerText.text = Mathf.CeilToInt(time).ToString();
        }

        public void HideTimer()
        {
            panelTimer.gameObject.SetActive(false);
        }

        public override void OnCompleted()
        {
            StartCoroutine(ResultCoroutine());
        }

        private IEnumerator ResultCoroutine()
        {
            AlbezaController.Instance.DisableInput();

            yield return Wait.For(1);

            AlbezaController.Instance.EnableInput();

            Gacha();
        }

        private void Update()
        {
            // Shown only in the last SimulationMinResetDuration seconds of a running, unfinished
            // simulation.
            if(GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished)
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else
            {
                panelTimer.gameObject.SetActive(false);
            }
        }
    }
}
