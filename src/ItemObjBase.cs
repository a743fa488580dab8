using UnityEngine;

/// <summary>
/// Like ItemBase but keeps no user. The wielder is passed into each attack instead.
/// </summary>
public class ItemObjBase : MonoBehaviour
{
	[SerializeField]
	private float weight = 10f;
	
	[SerializeField]
	private MovementNetworked movement;

	[SerializeField]
	private new Collider2D collider;
	
	[SerializeField]
	private Rigidbody2D RB;

	// Use this for initialization
	private void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	/// <summary>
	/// Does nothing by default, so subclasses override it. itemRotation is in degrees about Z.
	/// </summary>
	public virtual void attack1(Vector2 itemPosition, float itemRotation, int seed, LayerMask damageMask, GameObject user) {
		
	}
	
	//inventory trigger it on server side (it will sync)
	public void equip(PlayerGame newUser, Transform weaponBone) {		
		
		this.transform.SetParent(weaponBone);
		
		this.transform.localPosition = Vector3.zero;
		this.transform.localRotation = Quaternion.identity;

		// Physics and collider go off while the item is parented, so the body does not fight the
		// bone.
		RB.simulated = false;
		collider.enabled = false;

		//stop sync on gun
		movement.stopSync();
	}	
	
	public void dequip() {
		
		this.transform.SetParent(null);

		RB.simulated = true;

		collider.enabled = true;

		//unstop sync on gun
		movement.startSync();
	}
	
	public float getWeight() {
		return weight;
	}
}
