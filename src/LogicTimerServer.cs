/*
 * A timer that runs only on the server, since clients destroy it in Start. While enabled, Update
 * fires OnTimer once duration has passed since the last Enable. It then stays off, or re-arms
 * itself when autoRepeat is set. A random duration is drawn at Start and again at each timeout.
 */
using UnityEngine;
using UnityEngine.Networking;

using UnityEngine.Events;

public class LogicTimerServer : NetworkBehaviour {
	[SerializeField]
	string note = "";
	[Tooltip ("Ignored if useRandomDuration is true, use minDuration & maxDuration instead")]
	[SerializeField]
	float duration = 1.0f;
	[SerializeField]
	[Tooltip ("Use random interval")]
	bool useRandomDuration = false;

	[SerializeField]
	[Tooltip ("Minimum duration, ignored if useRandomDuration is false")]
	float minDuration = 0.5f;
	[Tooltip ("Maximum duration, ignored if useRandomDuration is false")]
	[SerializeField]
	float maxDuration = 3.0f;

	[SerializeField]
	[Tooltip ("Set this to true if start enabled")]
	bool enable = false;
	[SerializeField]
	[Tooltip ("Does the timer rerun after time out? If false timer disable when time out")]
	bool autoRepeat = false;
	float timeSinceEnabled = 0.0f;

	[SerializeField]
	UnityEvent OnTimer = new UnityEvent ();

	[SerializeField]
	UnityEvent OnEnabled = new UnityEvent ();
	[SerializeField]
	UnityEvent OnDisabled = new UnityEvent ();


	void Start () {
		if (!isServer) {
			// destory self
			Destroy (this);
		}
		// This lets a timer that starts enabled count from Start.
		timeSinceEnabled = Time.time;

		if (useRandomDuration) {
			duration = Random.Range (minDuration, maxDuration);
		}
	}
	void Update () {
		// For example, enabled at 2.0 with a duration of 1.5, it fires on the first frame after
		// 3.5.
		if (enable && Time.time > timeSinceEnabled + duration) {
			// time out
			enable = false;

			// The new duration is drawn before Enable re-arms the timer, so each repeat waits a
			// fresh interval.
			if (useRandomDuration) {
				duration = Random.Range (minDuration, maxDuration);
			}

			// With autoRepeat, OnEnabled fires before OnTimer in the same frame, and OnTimer
			// listeners see isEnabled return true.
			if (autoRepeat) {
				Enable ();
			} 
			OnTimer.Invoke ();
		}
	}

	public void Enable () {
		OnEnabled.Invoke ();

		enable = true;

		timeSinceEnabled = Time.time;
	}

	public void Disable () {
		OnDisabled.Invoke ();

		enable = false;
	}

	public bool isEnabled() {
		return enable;
	}

	/// <summary>
	/// The value returned changes at every timeout when random durations are on.
	/// </summary>
	public float getDuration() {
		if (useRandomDuration) {
			Debug.LogWarning ("'getDuration()': This timer uses random interval, you sure?");
		}
		return duration;
	}
}
