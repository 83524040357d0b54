/*
 * Runs power levels. Pinwheel generators feed a power bar whose maximum is the sum of their
 * maxPower. Each update sums the generators' power, shows it, sets each bulb's mood from the fill
 * ratio, and completes and advances the level once the bar is full. Drawing is disabled after the
 * first stroke ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Water.Items;
using Water.Flows.Views;
using Five;

namespace Water.Flows
{
    public class TurnOnFlow : BaseFlow
    {
        private float maxPower;
        private List<LightBulb> lightBulbs = new List<LightBulb>();
        private List<Pipe> pipes = new List<Pipe>();
        private List<PowerGenerator> powerGenerators = new List<PowerGenerator>();

        public Slider energyBar;
        private float lastPower = -1f;

        public override void OnItemSpawned(Item item)
        {
            if (item.name == "Pipe")
            {
                pipes.Add(item as Pipe);
            }

            if (item.name == "LightBulb")
            {
                lightBulbs.Add(item as LightBulb);
            }

            // Only PinwheelPower1 items count as generators and add to the bar's maximum.
            PinwheelPower1 pinwheel = item as PinwheelPower1;
            if (pinwheel != null)
            {
                powerGenerators.Add(pinwheel);
                maxPower += pinwheel.data.maxPower;
            }
        }

        public override void OnInitialized()
        {
            DrawController.Instance.onDrawEnded.AddListener(DrawController_onDrawEnded);
        }

        public override void OnSimulationStarted()
        {
            for (int i = 0; i < pipes.Count; i++)
            {
                pipes[i].Open();
            }
        }

        public override State OnUpdate()
        {
            TurnOnFlowView view = GameController.Instance.View as TurnOnFlowView;

            view.powerBar.maxValue = maxPower;

            float power = 0f;

            for (int i = 0; i < powerGenerators.Count; i++)
            {
                power += powerGenerators[i].Power;
            }

            // lastPower starts at -1, so the first frame always resets the timer; after that, any
            // change in total power resets it.
            if (lastPower != power)
            {
                GameController.Instance.TryToResetSimulationTimer();
                lastPower = power;
            }

            // The frame-based deduction means the sum must exceed maxPower by 100 times the frame
            // time to reach a ratio of 1, about 1.67 at 60 frames per second.
            power -= Time.deltaTime * 100f;

            view.powerBar.value = power;

            float powerRatio = power / view.powerBar.maxValue;

            // A ratio up to 0.5 is sad, below 1 is excited, and 1 or more is happy; with a maximum
            // of 200 and power 150, the ratio is 0.75 and the bulbs are excited.
            for (int i = 0; i < lightBulbs.Count; i++)
            {
                if (powerRatio <= .5f)
                {
                    lightBulbs[i].ForceSad();
                }
                else
                if (powerRatio < 1f)
                {
                    lightBulbs[i].ForceExcited();
                }
                else
                {
                    lightBulbs[i].ForceHappy();
                }
            }

            if (powerRatio >= 1f)
            {
                AppController.Instance.CompleteLevel("turn_on", GameController.Instance.CurrentLevel, 1, LevelController.Instance.SimulationTime);
                AppController.Instance.ChooseLevel("turn_on", GameController.Instance.CurrentLevel + 1);
                return State.Completed;
            }

            return State.Progress;
        }

        private void DrawController_onDrawEnded()
        {
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
        }
    }
}
