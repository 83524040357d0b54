/*
 * Plays item levels and checks pipes, pooled water drops, steam from hot items, the turbine and
 * tap removal. The game advances through host waits or single Runner.Step calls. Poured counts the
 * drops released as each pipe's starting amount less what remains.
 */
using System.Linq;
using UnityEngine;
using Water.Items;
using Xunit;

namespace Water.Tests
{
    public class ItemTests : GameTest
    {
        static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        static int Poured(Pipe[] pipes)
        {
            // data.waterCount is the pipe's starting amount and waterCount what is left.
            return pipes.Sum(pipe => pipe.data.waterCount - pipe.waterCount);
        }

        [Fact]
        public void PipesPourTheirWaterAndHotItemsTurnTouchingDropsToSteam()
        {
            Play(7);
            var pipes = Object.FindObjectsOfType<Pipe>();
            var hot = Find<HotBallStatic1>();
            Run("drag -3 3 -2 3", "wait 1");

            var steam = Object.FindObjectsOfType<ParticleTimer>();
            Assert.NotEmpty(steam);
            // Steam puffs appear 0.3 to 0.7 units from the hot ball. Fewer drops stay live than
            // were poured, because touching drops became steam. After 1.5 seconds more the pipes
            // are empty and the puffs are gone.
            Assert.All(steam, puff => Assert.InRange(Vector3.Distance(puff.transform.position, hot.transform.position), 0.3f, 0.7f));
            Assert.True(WaterDrop.Count < Poured(pipes));

            Run("wait 1.5");
            Assert.All(pipes, pipe => Assert.Equal(0, pipe.waterCount));
            Assert.Empty(Object.FindObjectsOfType<ParticleTimer>());
        }

        [Fact]
        public void WaterFallingOutOfTheWorldIsGivenBackToThePool()
        {
            Play(9);
            var pipes = Object.FindObjectsOfType<Pipe>();
            Run("drag -3 3 -2 3", "wait 3.5");

            // After 3.5 seconds all 50 drops have left the pipes but only 20 to 40 are live. The
            // rest remain as inactive children of the shared WaterContainer rather than being
            // destroyed.
            Assert.Equal(50, Poured(pipes));
            Assert.InRange(WaterDrop.Count, 20, 40);
            var container = Pipe.WaterContainer;
            Assert.Contains(Enumerable.Range(0, container.childCount), i => !container.GetChild(i).gameObject.activeSelf);
        }

        [Fact]
        public void TurbineTurnsBySpeedAndKeepsItsArrowUpright()
        {
            Play(9);
            var turbine = Find<Turbine1>();
            float angle = turbine.transform.eulerAngles.z;
            Run("wait 1");

            // Assert.Equal with a precision rounds both sides. One second turns the turbine by -80
            // degrees to one decimal, while its arrow stays at 0 to two decimals; DeltaAngle
            // handles the wrap past 360.
            Assert.Equal(-80f, Mathf.DeltaAngle(angle, turbine.transform.eulerAngles.z), 1);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, turbine.arrow.eulerAngles.z), 2);
        }

        [Fact]
        public void TappingThePegAwayDropsTheGlassWhichStopsOnceItFallsOut()
        {
            Play(8);
            var glass = Find<Glass>();
            // The tap removes the peg. Then up to 300 physics steps run until the glass stops
            // simulating, which happens between y -10 and -9 without the glass being destroyed.
            Run("drag -3 3 -2 3", "tap 0.45 -3.25");
            Assert.Null(Find<BallStatic3>());

            for (int i = 0; i < 300 && glass && glass.rb.simulated; i++)
            {
                Runner.Step();
            }
            Assert.True(glass);
            Assert.False(glass.rb.simulated);
            Assert.InRange(glass.transform.position.y, -10f, -9f);
        }

        [Fact]
        public void TapRemovesOnlyTheBodyUnderIt()
        {
            Play(3);
            var ball = Find<Ball2>();
            // The first tap lands beside the ball and leaves it. The second tap lands on it and
            // removes it, and Unity reports the destroyed object as false.
            Run("tap -4.4 -4.4");
            Assert.True(ball);

            Run("tap -3.6 -4.5");
            Assert.False(ball);
        }
    }
}
