using UnityEngine;

using UnityEngine.Assertions;

public class WeaponHandlingNetSync : MonoBehaviour
{

	//========Attack========
	[Header("Attack")]
	[SerializeField]
	LayerMask damageMask;

	[SerializeField]
	KeyCode keyAttack1, keyAttack2;
	
	//synchronized stuff
	
	private float prevServerBroadcastTime = 0;

	private float prevLocalPlayerTime = 0;
	private bool prevKeyAttack1On = false;

	private int prevRandomSeed = 0;

	private GameObject prevActiveWeapon = null; //The weapon that was active, from last frame
	
	
	
	private SnapShotNetSync netSync;

	private InventoryEquipmentNetSync inventory;

	
	// Use this for initialization
	void Start () {
		inventory = GetComponent<InventoryEquipmentNetSync>();
		Assert.IsNotNull(inventory);

		netSync = GetComponent<SnapShotNetSync>();

	}
	
	// Update is called once per frame
	void Update () {

		// Can be null when the active slot is empty, and is checked before use below.
		GameObject weapon = inventory.getActiveSlot();

		//calculate "is new timestamp"
		bool newServerUpdateAvailable = (prevServerBroadcastTime < netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime]) ;
		prevServerBroadcastTime = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.ServerTime];

		bool isLocalPlayerUpdate = (prevLocalPlayerTime < netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.LocalPlayerTime]);
		prevLocalPlayerTime = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.LocalPlayerTime];

		//start LOCAL AUTHORITY
		//new weapon equipped, set GameOject
		if (netSync.isLocalPlayer) {
			// Assign the bullet only when the active weapon changes, not every frame.
			if (weapon != null && weapon != prevActiveWeapon) {
				weapon.GetComponent<GunNew>().bullet = inventory.getActiveBullet_localPlayer();
				prevActiveWeapon = weapon;
			}			
		}
		
		
		//clear message -- only works if gun has fire rate processed
		if (netSync.isLocalPlayer) {
			// The trigger is cleared only after a send later than the shot, so the true flag
			// leaves in at least one snapshot.
			if (netSync.getLastSendTime() > netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_time]) {
				netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger] = false;
			}

		}
		
		if (netSync.isLocalPlayer) {
			
			//calc & send shoot on server
			if (weapon != null) {
				GunNew gun = weapon.GetComponent<GunNew>();
				
				//Single shot / multiple shot
				if ( Input.GetKeyDown(keyAttack1) || (Input.GetKey(keyAttack1) && gun.isAutomatic() ) ) {
					
					if (gun.hasBullet() && gun.hasCoolDown() ) {
						// Seed is 0 to 999. The snapshot and the local shot use it, so remote
						// spread matches.
						int seed = Random.Range(0, 1000) ;
						
						netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger] = true;
						netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Shoot_Seed] = seed;
						netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Angle] = gun.getAngle();
						netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_X] = gun.getMuzzle().x;
						netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_Y] = gun.getMuzzle().y;
						netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_time] = Time.realtimeSinceStartup;	
						
						//may be invalid if throw weapon
						netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Shoot_Weapon] = weapon;
						
						//shoot on local player for responsiveness, cannot ignore message because of "clear message" function
						Random.seed = seed;
						// Fires at once for responsiveness. The trigger stays set until the clear
						// step above confirms it was sent.
						gun.shoot(false);
					}	
				}
			}
			
		}
		//end LOCAL AUTHORITY
		
		else { //everything else
			//start REMOTE Variables
			bool shoot = netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger];
			int seed = netSync.receiveBuf_snapShot_i[(int)eSnapShot_int.Shoot_Seed];
			float gunAngle = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Shoot_Angle];
			float muzzleX = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_X];
			float muzzleY = netSync.receiveBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_Y];
			GameObject gunObject = netSync.receiveBuf_snapShot_go[(int)eSnapShot_gameObject.Shoot_Weapon];
			//end REMOTE Variables
			
			//copy variables to SERVER (won't overwrite because server is authoritative)
			if (netSync.isServer) {
				// The server copies a client's shot into its own send buffer, so the next
				// broadcast carries it to other clients.
				netSync.sendBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger] = shoot;
				netSync.sendBuf_snapShot_i[(int)eSnapShot_int.Shoot_Seed] = seed;
				netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Angle] = gunAngle;
				netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_X] = muzzleX;
				netSync.sendBuf_snapShot_f[(int)eSnapShot_float.Shoot_Pos_Y] = muzzleY;
				netSync.sendBuf_snapShot_go[(int)eSnapShot_gameObject.Shoot_Weapon] = gunObject;
			}			
			
			if (shoot) {			

				Random.seed = seed;
				// Needs a non-null weapon with GunNew whenever shoot is true. Only the server's
				// copy gets authority.
				gunObject.GetComponent<GunNew>().spawnBullet(new Vector2(muzzleX, muzzleY), gunAngle, netSync.isServer);					
				
				// Cleared so the same received snapshot does not fire again every frame.
				netSync.receiveBuf_snapShot_b[(int)eSnapShot_bool.Shoot_Trigger] = false;
			}
			
		}
	}
	
}
