/*
 * Rate limiter for snapshot traffic: the mark methods count sends or broadcasts and record when
 * they happened, and each cooldown property becomes true once that time plus one interval has
 * passed.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class SnapShotBase : NetworkBehaviour
{
	protected void markSendTime() {
		_numUpdateSent++;
		timeLastSent = Time.realtimeSinceStartup;
	}

	protected bool isSendCoolDownExpired {
		get {
			// The interval is 1/rate seconds, so a rate of 10 gives 0.1 s; a rate of 0 makes the
			// interval infinite, and the cooldown never expires.
			return Time.realtimeSinceStartup > timeLastSent + 1f / sendRatePerSecond;
		}
	}

	public float getLastSendTime() {
		return timeLastSent;
	}

	protected void markBroadcastTime() {
		_numUpdateBroadcast++;
		timeLastBroadcast = Time.realtimeSinceStartup;
	}

	protected bool isBroadcastCoolDownExpired {
		get {
			return Time.realtimeSinceStartup > timeLastBroadcast + 1f / broadcastRatePerSecond;
		}
	}

	protected bool snapShotDirty = false;

	[SerializeField]
	[Header("SnapShot")]
	protected int sendRatePerSecond = 10;

	[SerializeField]
	protected int _numUpdateSent = 0;

	[SerializeField]
	private int broadcastRatePerSecond = 10;

	[SerializeField]
	protected int _numUpdateBroadcast = 0;

	private float timeLastSent = 0;

	private float timeLastBroadcast = 0;
}
