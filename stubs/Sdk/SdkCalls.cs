// Stand-in for the hidden per-frame objects of DOTween and the phone SDKs (engine and devices not available here):
// one DontDestroyOnLoad behaviour advancing tweens and delivering SDK callbacks, and the log of every SDK call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Every SDK call made, in order, as logged.</summary>
public static class SdkCalls
{
	public static List<string> Lines = new List<string>();

	internal static void Log(string line)
	{
		Lines.Add(line);
		Debug.Log(line);
	}

	internal static string Format<T>(IDictionary<string, T> values)
	{
		return "{" + (values == null ? "" : string.Join(", ", values.Select(pair => pair.Key + ": " + pair.Value))) + "}";
	}
}

internal sealed class FramePump : MonoBehaviour
{
	static FramePump live = null;
	static List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

	internal static void Ensure()
	{
		if (live == null)
		{
			var gameObject = new GameObject("FramePump");
			DontDestroyOnLoad(gameObject);
			live = gameObject.AddComponent<FramePump>();
		}
	}

	/// <summary>Runs the action in a later frame than the current one.</summary>
	internal static void NextFrame(Action action)
	{
		Ensure();
		queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	void Update()
	{
		DG.Tweening.DOTween.Step(Time.deltaTime);
		int now = Time.frameCount;
		var due = queue.FindAll(entry => entry.Key < now);
		queue.RemoveAll(entry => entry.Key < now);
		foreach (var entry in due)
		{
			entry.Value();
		}
	}
}
