using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Albeza.UI;
using Five;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Water;

namespace Host
{
    /// <summary>
    /// Starts the game the way the engine does (first scene, then frames) and carries out the
    /// player's commands: waits, taps and drags in world units, button presses, popup answers,
    /// keys, pause and the state report.
    /// </summary>
    public static class Game
    {
        public static void Start(string dataDirectory, bool forceGdpr)
        {
            Runner.Reset();
            Application.persistentDataPath = dataDirectory;
            Prefabs.Register();
            Scenes.Register(forceGdpr);
            SceneManager.LoadScene("Main");
            Runner.Step();
        }

        /// <summary>
        /// Runs one command line and returns what it reports (empty when it has nothing to say).
        /// </summary>
        public static string Execute(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }

            var numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0f).ToArray();
            switch (words[0])
            {
                case "wait":
                    Runner.Run(numbers.Length > 0 ? numbers[0] : 1f);
                    return string.Empty;
                case "tap":
                    return Drag(numbers.Take(2).ToArray());
                case "drag":
                    return Drag(numbers);
                case "click":
                    return Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                case "popup":
                    var picked = MNPopup.Pick(line.Substring(line.IndexOf(' ') + 1).Trim());
                    Runner.Step();
                    return picked ? string.Empty : "no popup action " + words[1];
                case "key":
                    Runner.PressKey(words[1] == "Space" ? KeyCode.Space : KeyCode.Escape);
                    Runner.Step();
                    return string.Empty;
                case "pause":
                case "quit":
                    Runner.Pause(true);
                    return string.Empty;
                case "resume":
                    Runner.Pause(false);
                    Runner.Step();
                    return string.Empty;
                case "show":
                    return Show();
                default:
                    return "unknown command: " + words[0];
            }
        }

        /// <summary>
        /// Presses at the first point, moves through the others a step each frame, and releases.
        /// </summary>
        static string Drag(float[] points)
        {
            string blocked = Blocked();
            if (blocked != null)
            {
                return blocked;
            }

            var world = Enumerable.Range(0, points.Length / 2).Select(i => new Vector3(points[2 * i], points[2 * i + 1], 0f)).ToList();
            Runner.SetMouse(Camera.main.WorldToScreenPoint(world[0]), true);
            Runner.Step();
            for (int i = 1; i < world.Count; i++)
            {
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(world[i - 1], world[i]) / 0.1f));
                for (int s = 1; s <= steps; s++)
                {
                    Runner.SetMouse(Camera.main.WorldToScreenPoint(Vector3.Lerp(world[i - 1], world[i], s / (float)steps)), true);
                    Runner.Step();
                }
            }
            Runner.SetMouse(Camera.main.WorldToScreenPoint(world[world.Count - 1]), false);
            Runner.Step();
            return string.Empty;
        }

        /// <summary>
        /// Why the player's input is refused now (the game's input blocker, or a native popup, which is
        /// modal), else null.
        /// </summary>
        static string Blocked()
        {
            if (Touchable.IsBlocking)
            {
                return "input blocked";
            }
            return MNPopup.OnScreen != null ? "input blocked by the popup: " + MNPopup.OnScreen : null;
        }

        /// <summary>
        /// Presses the Nth active ButtonEx whose onClick calls Type.Method, or, for Type.OnPointerClick,
        /// the Nth active pointer-click handler of that type (a text link), at its centre. The pointer's
        /// frame runs first, so the press is refused if that frame brings up a popup or takes the button away.
        /// </summary>
        static string Click(string target, int index)
        {
            string blocked = Blocked();
            if (blocked != null)
            {
                return blocked;
            }

            var parts = target.Split('.');
            var pressed = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(c => c.gameObject.activeInHierarchy && (c is ButtonEx b
                    ? b.interactable && Calls(b, parts[0], parts[1])
                    : c is IPointerClickHandler && c.GetType().Name == parts[0] && parts[1] == "OnPointerClick"))
                .Skip(index - 1).FirstOrDefault();
            if (pressed == null)
            {
                return "no button " + target;
            }

            Runner.SetMouse(pressed.transform.position, false);
            Runner.Step();
            blocked = Blocked();
            if (blocked != null)
            {
                return blocked;
            }
            if (pressed == null || !pressed.isActiveAndEnabled)
            {
                return "no button " + target;
            }
            ((IPointerClickHandler)pressed).OnPointerClick(new PointerEventData(null));
            Runner.Step();
            return string.Empty;
        }

        static bool Calls(ButtonEx button, string type, string method)
        {
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                var listener = button.onClick.GetPersistentTarget(i);
                if (listener != null && listener.GetType().Name == type && button.onClick.GetPersistentMethodName(i) == method)
                {
                    return true;
                }
            }
            return false;
        }

        static string Show()
        {
            var report = new StringBuilder();
            report.Append("scenes:");
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                report.Append(' ').Append(SceneManager.GetSceneAt(i).name);
            }
            report.AppendLine();
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.gameObject.activeInHierarchy))
            {
                report.Append("  ").Append(text.name).Append(": ").AppendLine(text.text);
            }
            if (MNPopup.OnScreen != null)
            {
                report.Append("popup: ").AppendLine(MNPopup.OnScreen);
            }
            var app = AppController.Instance;
            report.Append("coins ").Append(app.Coins).Append(", hints ").Append(app.Hints).Append(", stars ").Append(app.CurrentStars);
            return report.ToString();
        }
    }
}
