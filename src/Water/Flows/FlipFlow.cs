/*
 * Runs a flick-to-flip game on the glass that the level spawns. When the glass comes to rest, an
 * upward drag of the pointer launches it with an impulse and a spin. The degrees it turns while
 * excited are added up, and an upright landing after the first one turns that total into score and
 * coins. A tilted landing knocks the lid loose. Tipping over at rest, or the glass's stopper being
 * disabled, leads to Lose, which shows a revive offer when score is above zero and otherwise
 * reloads the Game scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Water.Items;
using Water.Flows.Views;
using Five;

namespace Water.Flows
{
    public class FlipFlow : BaseFlow
    {
        /// <summary>
        /// Static, so it survives the scene reload; FlipFlowView.Revive writes it just before
        /// reloading, and OnReady copies it into score and then zeroes it so only the next run
        /// starts from it.
        /// </summary>
        public static SecureInt reviveScore;
        
        /// <summary>
        /// A landing within 50 degrees of upright scores; a glass resting beyond 75 degrees
        /// (SnapAngle + 25) loses.
        /// </summary>
        private const float SnapAngle = 50f;
        
        /// <summary>
        /// Latch that makes Lose run its fade once and makes OnUpdate stop handling input.
        /// </summary>
        private bool isLosing = false;
        private Vector3 startPosition;
        /// <summary>
        /// The first upright contact, the glass settling at the start, only sets this flag and
        /// scores nothing.
        /// </summary>
        private bool isNotFirstSnap = false;
        private float lastJump;

        /// <summary>
        /// Rigidbody angle sampled on the previous excited frame; the next frame's turn is measured
        /// from it.
        /// </summary>
        private float lastRotation;
        /// <summary>
        /// Total degrees turned since launch, the basis of the reward.
        /// </summary>
        private float rotation;
        /// <summary>
        /// Same sum as rotation, but it gives back 360 each time it triggers particles.
        /// </summary>
        private float rotationCheck;

        private Glass glass;
        private LidStatic lid;
        private Vector3 startMousePosition;
        /// <summary>
        /// The global Physics2D value saved here so OnDestroyed can restore it.
        /// </summary>
        private float maxTranslationSpeed;
        private SecureInt score;

        public override void OnItemSpawned(Item item)
        {
            // Only a Glass item is handled; OnUpdate and the collision handler rely on glass and
            // lid being set here.
            Glass glass = item as Glass;

            if (glass != null)
            {
                this.glass = glass;
                this.glass.gameObject.AddComponent<FlipGlass>().onCollided.AddListener(Glass_onCollided);
                this.glass.gameObject.AddComponent<FlipGlass>().onStick.AddListener(Glass_onCollided);
                this.glass.GetComponent<Rigidbody2DStopper>().onDisabled.AddListener(Glass_onDisabled);

                glass.FillWithWater();

                // Only the y of this position is used later, as the height SnapCoroutine pins the
                // glass to.
                startPosition = glass.transform.position;

                // The lid is parented at a fixed local offset, so it rides on the glass until a
                // tilted landing detaches it.
                lid = GameObject.Instantiate(Resources.Load<LidStatic>("Items/LidStatic"));
                lid.transform.SetParent(glass.transform);
                lid.transform.localPosition = new Vector3(0f, 0.88f);
            }
        }

        public override void OnInitialized()
        {
            GameController.Instance.DisableTimer();
            DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

            // Physics2D.maxTranslationSpeed is a global physics setting, so the old value is kept
            // and OnDestroyed puts it back.
            maxTranslationSpeed = Physics2D.maxTranslationSpeed;
            Physics2D.maxTranslationSpeed = 5f;

            AppController.Instance.LogPlayChallengeEvent();
        }

        public override void OnReady()
        {
            LevelController.Instance.StartSimulation();

            score = reviveScore;
            reviveScore = 0;

            (GameController.Instance.View as FlipFlowView).SetScore(score);
        }

        public override void OnDestroyed()
        {
            Physics2D.maxTranslationSpeed = maxTranslationSpeed;

            Pipe.ClearWaters();
        }

        public override State OnUpdate()
        {
            // Returns Progress without doing anything while a retry is pending or a loss is under
            // way.
            if (GameController.Instance.IsRetrying || isLosing) return State.Progress;

            // Counts as resting only when both linear speed and angular speed are at or below 0.1.
            bool velocityStop = glass.rb.velocity.magnitude <= 0.1f && Mathf.Abs(glass.rb.angularVelocity) <= 0.1f;
            
            // A press is taken while the glass still moves too, so a flick released once it rests
            // starts where it was pressed.
            if (Input.GetMouseButtonDown(0))
            {
                startMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
                (GameController.Instance.View as FlipFlowView).HideTutorial();
            }

            if (velocityStop)
            {
                DrawController.Instance.SetDrawMode(DrawController.DrawMode.InvalidOnly);

                if (Input.GetMouseButtonUp(0))
                {
                    Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2().ToVector3();
                    // The drag vector in world units becomes the impulse at 2.5 times its length.
                    // A drag from (0,0) to (1,2) gives an impulse of (2.5,5).
                    Vector3 tossSpeed = mousePosition - startMousePosition;

                    // Only upward drags launch; a flat or downward release does nothing.
                    if (tossSpeed.y > 0f)
                    {
                        DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);

                        glass.rb.AddForce(tossSpeed * 2.5f, ForceMode2D.Impulse);
                        
                        // A drag to the right gives negative, clockwise torque, and a drag to the
                        // left gives counterclockwise torque.
                        if (mousePosition.x > startMousePosition.x)
                        {
                            glass.rb.AddTorque(-4f, ForceMode2D.Impulse);
                        }
                        else
                        {
                            glass.rb.AddTorque(4f, ForceMode2D.Impulse);
                        }
                        
                        // Marks the glass excited so the spin tracking below runs.
                        glass.ForceExcited();

                        // Spin counters, the last angle and the jump time reset at each launch;
                        // lastJump lets collisions in the next 0.5 s be ignored.
                        rotation = 0f;
                        rotationCheck = 0f;
                        lastRotation = glass.rb.rotation;
                        lastJump = Time.time;
                    }
                }

                // DeltaAngle maps an euler z of 300 to -60, so a tilt either way is compared by
                // its size.
                if (Mathf.Abs(Mathf.DeltaAngle(0f, glass.transform.eulerAngles.z)) > SnapAngle + 25)
                {
                    Lose();
                }
            }

            if (glass.IsExcited)
            {
                // DeltaAngle gives the shortest turn between samples, so going from 350 to 370
                // adds 20.
                float angularVelocity = Mathf.Abs(Mathf.DeltaAngle(lastRotation, glass.rb.rotation));

                rotation += angularVelocity;
                rotationCheck += angularVelocity;

                // Each full turn spawns particles once and keeps the rest; 370 spawns particles
                // and leaves 10.
                if (rotationCheck >= 360f)
                {
                    glass.SpawnParticles();
                    rotationCheck -= 360f;
                }

                lastRotation = glass.rb.rotation;
            }
            
            return State.Progress;
        }

        public void Glass_onDisabled()
        {
            Lose();
        }

        public void Glass_onCollided()
        {
            if (Time.time - lastJump < 0.5f) return;

            // Upright landing; anything else is treated as a fall onto the side.
            if (Mathf.Abs(Mathf.DeltaAngle(0f, glass.transform.eulerAngles.z)) < SnapAngle)
            {
                if (isNotFirstSnap)
                {
                    if (glass.IsExcited)
                    {
                        GameController.Instance.StartCoroutine(SnapCoroutine());

                        // Worked values: a rotation of 400 gives 1 + floor(300/360) = 1, a
                        // rotation of 800 gives 2, and a rotation of 50 gives 1 + floor(-50/360) =
                        // 0.
                        int reward = 1 + Mathf.FloorToInt((rotation - 100f) / 360f);

                        score += reward;

                        (GameController.Instance.View as FlipFlowView).SetScore(score);
                        
                        int coin = 2 * reward;
                        AppController.Instance.AddCoins(coin, "challenge_flipy_glass");
                        // The coin animation runs only when a coin panel exists, but the coins are
                        // added either way.
                        if (PanelCoins.Instance != null)
                        {
                            CurrencyEffectController.Instance.SpawnCoins(coin, Camera.main.WorldToScreenPoint(glass.transform.position), PanelCoins.Instance);
                        }
                    }

                    // Counters clear after every upright landing past the first, including ones
                    // that score nothing.
                    rotation = 0f;
                    rotationCheck = 0f;
                }

                isNotFirstSnap = true;
            }
            else
            {
                // On a tilted landing the lid gets a light Rigidbody2D, reused if one is already
                // there, and is moved under the level so it falls free of the glass.
                Rigidbody2D rb = lid.gameObject.GetComponent<Rigidbody2D>();

                if (rb == null)
                {
                    rb = lid.gameObject.AddComponent<Rigidbody2D>();
                }

                rb.mass = 0.1f;
                lid.transform.SetParent(LevelController.Instance.transform);

                glass.ResetState();
            }
        }

        /// <summary>
        /// For 0.1 s of fixed steps, it holds the glass still at zero rotation and at the start
        /// height while keeping its x, so a scoring landing ends upright.
        /// </summary>
        public IEnumerator SnapCoroutine()
        {
            glass.ForceSmile();

            float t = Time.time;
            while (Time.time - t < .1f)
            {
                glass.rb.velocity = Vector3.zero;
                glass.rb.angularVelocity = 0f;

                glass.rb.MoveRotation(0f);
                glass.rb.MovePosition(new Vector2(glass.rb.position.x, startPosition.y));
                
                yield return Wait.ForFixedUpdate;
            }
        }

        /// <summary>
        /// Can be reached from both OnUpdate and the stopper's disabled event; the guards make only
        /// the first call start the fade. After the fade, a positive score hides the level and
        /// offers a revive, and a zero score reloads the Game scene.
        /// </summary>
        public void Lose()
        {
            if (GameController.Instance.IsRetrying || GameController.Instance.IsCompleted) return;
            if (isLosing) return;

            isLosing = true;

            PanelFade.Show(delegate
            {
                PanelFade.Hide();

                Pipe.ClearWaters();

                if (score.Value > 0)
                {
                    LevelController.Instance.gameObject.SetActive(false);
                    (GameController.Instance.View as FlipFlowView).ShowRevive();
                    return;
                }

                SceneManager.UnloadSceneAsync("Game");

                GameController.SetGameInfo("flip", 1);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }
    }
}
