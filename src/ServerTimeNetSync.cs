using UnityEngine;
using UnityEngine.Networking;

public class ServerTimeNetSync : NetworkBehaviour
{

	SnapShotNetSync netSync;
	
	// Use this for initialization
	void Awake () {
		// Needs SnapShotNetSync on the same object, whose Awake allocates the buffers.
		netSync = GetComponent<SnapShotNetSync>();
	}
	
	// Update is called once per frame
	void Update () {
		// The local player stamps its time so receivers can tell a fresh client snapshot from a
		// repeat.
		if (isLocalPlayer) {
			//record local time
			netSync.sendBuf_snapShot_f[(int)eSnapShot_float.LocalPlayerTime] = Time.realtimeSinceStartup;
		}

		if (isServer) {
			//record server time
			netSync.sendBuf_snapShot_f[(int)eSnapShot_float.ServerTime] = Time.realtimeSinceStartup;
		}
		else {
			float incomingServerTime = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime];

			// Snap to the server value only when a new one arrives. Otherwise keep extrapolating,
			// so a stale value is not reapplied.
			if (incomingServerTime != serverTime_snapShot_prev) {
				//if local server time doesn't match the one received from the server, sync it to the one that we received
				_syncL_serverTime_predicted = incomingServerTime;
			}
			
			serverTime_snapShot_prev = incomingServerTime;
			
			//otherwise, predict the server time
			_syncL_serverTime_predicted += Time.deltaTime;

			//update the "to be sent buffer" with the predicted time
			netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Time_ServerTimePredictedByClient] = _syncL_serverTime_predicted;
			
			//random calc latency
			latency = (netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime] - netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Time_ServerTimePredictedByClient]) * 1000;
		}
		
		
	}

	//local server time calibrated with the actual server time
	[Header("Server Time")]
	[SerializeField]
	private float _syncL_serverTime_predicted = 0;

	[SerializeField]
	private float latency = 0;

	private float serverTime_snapShot_prev = 0;	
}
