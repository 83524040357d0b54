// Stand-in for the native popup plugin (MNPopup, MNRateUsPopup) and the iOS haptic plugin (iOSHapticController); no
// phone here: the popup on screen is logged and waits for an action picked by its label, impacts are logged.
using System.Collections.Generic;
using UnityEngine;

public class MNPopup
{
	public delegate void MNPopupAction();

	static MNPopup shown = null;

	readonly string title;
	readonly string message;
	readonly List<KeyValuePair<string, MNPopupAction>> actions = new List<KeyValuePair<string, MNPopupAction>>();

	public MNPopup(string title, string message)
	{
		this.title = title;
		this.message = message;
	}

	/// <summary>"Title: message [A|B]" of the popup on screen, or null.</summary>
	public static string OnScreen
	{
		get { return shown == null ? null : shown.title + ": " + shown.message + " [" + string.Join("|", shown.actions.ConvertAll(action => action.Key)) + "]"; }
	}

	/// <summary>Runs the action with that label of the popup on screen and closes it; false when none matches.</summary>
	public static bool Pick(string label)
	{
		var action = shown == null ? null : shown.actions.Find(pair => pair.Key == label).Value;
		if (action == null)
		{
			return false;
		}
		shown = null;
		Debug.Log("Popup picked: " + label);
		action();
		return true;
	}

	public void AddAction(string label, MNPopupAction action)
	{
		actions.Add(new KeyValuePair<string, MNPopupAction>(label, action ?? delegate { }));
	}

	/// <summary>Puts this popup on screen, in place of any other.</summary>
	public void Show()
	{
		shown = this;
		Debug.Log("Popup: " + OnScreen);
	}
}

public class MNRateUsPopup : MNPopup
{
	string appUrl;
	MNPopupAction onRate;
	MNPopupAction onDecline;
	MNPopupAction onRemind;
	MNPopupAction onDismiss;

	public MNRateUsPopup(string title, string message, string rate, string decline, string remind) : base(title, message)
	{
		AddAction(rate, () =>
		{
			Application.OpenURL(appUrl);
			onRate?.Invoke();
		});
		AddAction(decline, () => onDecline?.Invoke());
		AddAction(remind, () => onRemind?.Invoke());
		AddAction("Dismiss", () => onDismiss?.Invoke());
	}

	public void SetAndroidAppUrl(string url)
	{
		appUrl = url;
	}

	public void AddRateUsListener(MNPopupAction action)
	{
		onRate += action;
	}

	public void AddDeclineListener(MNPopupAction action)
	{
		onDecline += action;
	}

	public void AddRemindListener(MNPopupAction action)
	{
		onRemind += action;
	}

	public void AddDismissListener(MNPopupAction action)
	{
		onDismiss += action;
	}
}

public class iOSHapticController
{
	public static iOSHapticController instance = new iOSHapticController();

	public void TriggerImpactLight()
	{
		Debug.Log("Haptic impact: light");
	}

	public void TriggerImpactMedium()
	{
		Debug.Log("Haptic impact: medium");
	}

	public void TriggerImpactHeavy()
	{
		Debug.Log("Haptic impact: heavy");
	}
}
