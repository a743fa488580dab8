/*
 * Keeps per-object send and receive buffers of bools, ints, floats and GameObjects, indexed by the
 * eSnapShot enums. On the local player, Update pushes the send buffers to the server at the send
 * rate. The server stores them in its receive buffers and replies to every client with its own
 * send buffers, which overwrite their receive buffers. Components such as ServerTimeNetSync and
 * WeaponHandlingNetSync write the send side and read the receive side. A separate command and RPC
 * pair relays gun shots.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SnapShotNetSync : SnapShotBase
{
	[Header("Send Buffer")]
	public bool[] sendBuf_snapShot_b;
	public int[] sendBuf_snapShot_i;
	public float[] sendBuf_snapShot_f;
	public GameObject[] sendBuf_snapShot_go;

	[Header("Receive Buffer")]
	public bool[] receiveBuf_snapShot_b;
	public int[] receiveBuf_snapShot_i;
	public float[] receiveBuf_snapShot_f;
	public GameObject[] receiveBuf_snapShot_go;

	private void Awake() {
		// Each buffer holds Custom_End slots, so every enum value below Custom_End is a valid
		// index.
		sendBuf_snapShot_b = new bool[(int)eSnapShot_bool.Custom_End];
		sendBuf_snapShot_i = new int[(int)eSnapShot_int.Custom_End];
		sendBuf_snapShot_f = new float[(int)eSnapShot_float.Custom_End];
		sendBuf_snapShot_go = new GameObject[(int)eSnapShot_gameObject.Custom_End];
		
		receiveBuf_snapShot_b = new bool[(int)eSnapShot_bool.Custom_End];
		receiveBuf_snapShot_i = new int[(int)eSnapShot_int.Custom_End];
		receiveBuf_snapShot_f = new float[(int)eSnapShot_float.Custom_End];
		receiveBuf_snapShot_go = new GameObject[(int)eSnapShot_gameObject.Custom_End];

		receiveBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger] = false;
	}

	void Update() {
		
		if (isLocalPlayer && isSendCoolDownExpired) {
			{
				Cmd_SendSnapShot(sendBuf_snapShot_b, sendBuf_snapShot_i, sendBuf_snapShot_f, sendBuf_snapShot_go);
				// Marking after the command lets getLastSendTime report this send;
				// WeaponHandlingNetSync compares it with the shot time to clear the trigger.
				markSendTime();	
			}
		}

		if (isServer) {
			//update platform in snapshot
			sendBuf_snapShot_b[(int)eSnapShot_bool.ServerWebGL] = (Application.platform == RuntimePlatform.WebGLPlayer) ? true : false;
			sendBuf_snapShot_b[(int)eSnapShot_bool.ServerBatchMode] = (Application.isBatchMode) ? true : false;
		}

	}

	public bool willSendLocalSnapShot() {
		return isLocalPlayer && isSendCoolDownExpired;
	}

	//===============Sync every object variables===============

	[Command(channel = 5)]
	public void Cmd_SendSnapShot(bool[] new_snapShot_b, int[] new_snapShot_i, float[] new_snapShot_f, GameObject[] new_snapShot_go) {
		//save incoming netSync object
		System.Array.Copy(new_snapShot_b, receiveBuf_snapShot_b, receiveBuf_snapShot_b.Length);
		// Each copy takes its length from the receive buffer, so incoming arrays must hold at
		// least that many elements or Array.Copy throws.
		System.Array.Copy(new_snapShot_i, receiveBuf_snapShot_i, receiveBuf_snapShot_i.Length);
		System.Array.Copy(new_snapShot_f, receiveBuf_snapShot_f, receiveBuf_snapShot_f.Length);
		System.Array.Copy(new_snapShot_go, receiveBuf_snapShot_go, receiveBuf_snapShot_go.Length);
		//broadcast latest data to all clients
		Rpc_BroadcastSnapShot(sendBuf_snapShot_b, sendBuf_snapShot_i, sendBuf_snapShot_f, sendBuf_snapShot_go);
		// The broadcast just sent carries the server's own send buffers, not the arrays it
		// received, so clients see only values the server has copied into them; this line counts
		// it and stamps its time.
		markBroadcastTime();
	}
	
	[ClientRpc(channel = 5)]
	public void Rpc_BroadcastSnapShot(bool[] new_snapShot_b, int[] new_snapShot_i, float[] new_snapShot_f, GameObject[] new_snapShot_go){
		//save incoming netSync object
		System.Array.Copy(new_snapShot_b, receiveBuf_snapShot_b, receiveBuf_snapShot_b.Length);
		System.Array.Copy(new_snapShot_i, receiveBuf_snapShot_i, receiveBuf_snapShot_i.Length);
		System.Array.Copy(new_snapShot_f, receiveBuf_snapShot_f, receiveBuf_snapShot_f.Length);
		System.Array.Copy(new_snapShot_go, receiveBuf_snapShot_go, receiveBuf_snapShot_go.Length);

	}	

	//===============Remote Procedure Call===============

	[Command]
	public void Cmd_shootGun(GameObject gameObject, Vector2 muzzlePosition, float angle){
		Rpc_shootGun(gameObject, muzzlePosition, angle);
		GunNew gun = gameObject.GetComponent<GunNew>();
		gun.spawnBullet(muzzlePosition, angle, true);
	}

	[ClientRpc]
	public void Rpc_shootGun(GameObject gameObject, Vector2 muzzlePosition, float angle) {
		// The owning client returns here, so only the other clients spawn this bullet, and they
		// spawn it without authority.
		if (isLocalPlayer) return;

		//if not local player, spawn this bullet
		GunNew gun = gameObject.GetComponent<GunNew>();
		gun.spawnBullet(muzzlePosition, angle, false);
		
	}

	//===============Public access variables===============

	//rapidly sync netSyncObjects
	[HideInInspector]
	public bool expediteSync = false;	
	
	//========Debug========
	[Header("Debug")]
	public bool debugCharacterTableOn = false;

}
