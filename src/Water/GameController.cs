/*
 * Runs one play of a level in the Game scene. SetGameInfo stores the game class and level in
 * statics, and Start reads them to feed the flow, view and level data to LevelController. Update
 * forces a Retry once the simulation runs past its time limit, unless the timer is disabled or the
 * level is already completed or retrying. Retry and Home both fade out, clear the water and unload
 * the scene; Retry then reloads it and carries showHintOnRetry across in a static.
 */
using Five;
using UnityEngine;
using Water.Flows;
using Water.Flows.Views;

namespace Water {
	public class GameController : SceneSingleton<GameController> {
		/// <summary>
		/// These are static because the fresh instance created by a scene reload reads them in its
		/// Start.
		/// </summary>
		static string selectedGameClass;
		static long selectedLevel;

		public static bool showHintOnRetry;

		bool isRetrying;
		bool isCompleted;
		bool isTimerDisabled;
		long currentLevel;

		float simulationMaxDuration;
		float simulationMinResetDuration;

		BaseFlowView view;
		public BaseFlowView View { get { return view; } }
		public string CurrentGameClass { get { return selectedGameClass; } }
		public long CurrentLevel { get { return currentLevel; } }
		public bool IsRetrying { get { return isRetrying; } }
		public bool IsCompleted { get { return isCompleted; } }
		/// <summary>
		/// Example: a max of 10 with a simulation time of 7.5 leaves 2.5 seconds.
		/// </summary>
		public float TimeRemaining { get { return simulationMaxDuration - LevelController.Instance.SimulationTime; } }
		public float SimulationMaxDuration { get { return simulationMaxDuration; } }
		public float SimulationMinResetDuration { get { return simulationMinResetDuration; } }

		public static void SetGameInfo (string gameClass, long level) {
			selectedGameClass = gameClass;
			selectedLevel = level;
		}

		void Start () {
			PanelFade.Hide();

			simulationMaxDuration = RemoteVars.Get<float>("game", "sim_max_duration");
			simulationMinResetDuration = RemoteVars.Get<float>("game", "sim_min_reset_duration");

			currentLevel = selectedLevel;
			LevelController.Instance.Initialize(AppController.Instance.LoadFlow(selectedGameClass));

			view = Instantiate(AppController.Instance.LoadView(selectedGameClass));
			view.Initialize();

			LevelController.Instance.onCompleted.AddListener(LevelController_onComplete);
			LevelController.Instance.onFailed.AddListener(LevelController_onFailed);
			LevelController.Instance.Deserialize(AppController.Instance.LoadLevel(selectedGameClass, currentLevel).text);
			LevelController.Instance.Ready();

			if (!DrawController.Instance.IsTutorial && showHintOnRetry) {
				DrawController.Instance.Hint();
			}

			// Cleared after use, so the hint appears only on the first load after a retry.
			showHintOnRetry = false;

			Albeza.AlbezaController.Instance.RefreshAllAds();
		}

		protected override void OnDestroy () {
			base.OnDestroy();

			Resources.UnloadUnusedAssets();

			if (view != null) {
				Destroy(view.gameObject);
			}
		}

		void Update () {
			if (LevelController.Instance.IsSimulated && !isRetrying && !isCompleted && !isTimerDisabled && TimeRemaining <= 0) {
				if (selectedGameClass == "main") {
					((MainFlow)LevelController.Instance.Flow).LogFailureEvent();
				}

				Retry();
			}
		}

		public void EnableTimer () {
			isTimerDisabled = false;
		}

		public void DisableTimer () {
			isTimerDisabled = true;
		}

		public void TryToResetSimulationTimer () {
			// The timer resets only while more than the minimum remains. With a minimum of 3, a
			// call made with 2 seconds left lets the timer keep running out.
			if (TimeRemaining > simulationMinResetDuration) {
				LevelController.Instance.ResetSimulationTimer();
			}
		}

		public void Home () {
			Albeza.AlbezaController.Instance.DisableInput();
			PanelFade.Show(() => {
				Albeza.AlbezaController.Instance.EnableInput();
				Items.Pipe.ClearWaters();
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Game");
				MainController.Instance.Start();
			});
		}

		public void Retry () {
			AppController.Instance.ChooseLevel(selectedGameClass, currentLevel);

			// Set before the fade, so Update and the level callbacks cannot start another retry
			// while the reload is pending.
			isRetrying = true;
			Albeza.AlbezaController.Instance.DisableInput();
			PanelFade.Show(() => {
				Albeza.AlbezaController.Instance.EnableInput();
				Items.Pipe.ClearWaters();
				// Read before the unload, so the next instance's Start can show the hint again.
				showHintOnRetry = DrawController.Instance.IsHintShown;
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Game");
				UnityEngine.SceneManagement.SceneManager.LoadScene("Game", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			});
		}

		void LevelController_onComplete () {
			if (isRetrying) {
				return;
			}

			if (DrawController.Instance != null) {
				DrawController.Instance.UpdateDrawings(true);
				DrawController.Instance.SetDrawMode(DrawController.DrawMode.Disabled);
			}

			isCompleted = true;
			view.OnCompleted();
		}

		void LevelController_onFailed () {
			if (isRetrying) {
				return;
			}

			Retry();
		}
	}
}
