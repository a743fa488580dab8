/*
 * Gun item whose shoot spawns one Bullet per pellet at the muzzle position, using the gun's
 * rotation plus a seeded random spread as in FireArm. Each bullet takes its authority flag, damage
 * mask and shooter from the PlayerGame in user, so shoot needs user set through equip or setUser
 * first.
 */
using UnityEngine;
using System;

public class Gun : ItemBase
{

	//========Muzzle handling========

	
	[Header("Bones")]

	[SerializeField]
	Transform muzzlePoint;

	
	
	// Use this for initialization
	void Start () {
		// Start overrides the None default inherited from ItemBase, so getItemType reports Gun
		// only after Start has run.
		itemType = ItemType.Gun;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	//========Gun varialbles========

	[Header("Gun attribute")]

	[SerializeField]
	int ammo = 10;

	[SerializeField]
	int maxAmmo = 10;


	[SerializeField]
	float accuracy = 20;

	[SerializeField]
	[Tooltip("How many bullets shot each time? eg. shotgun shoots 12 pellets instead of 1")]
	int pellet = 1;

	[SerializeField]
	float bulletDamage = 100f;

	[SerializeField]
	float bulletSpeed = 100f;


	[Header("Projectile attribute")]
	[SerializeField]
	private GameObject bulletPrefab;


	public void reload() {
		ammo = maxAmmo;
	}

	public void shoot(Vector2 posMuzzle, Quaternion rotGun, int seed) {
		UnityEngine.Random.seed = seed;
		
		for (int i = 0; i < pellet; i++) {
			float randomNumber = UnityEngine.Random.value;
			float randomAngle = randomNumber * accuracy;
			float angleOffset = randomAngle - accuracy / 2;
			Quaternion spreadedAngle = Quaternion.AngleAxis(angleOffset, Vector3.forward);
						
			GameObject spawnedBullet = Instantiate(bulletPrefab, posMuzzle, rotGun * spreadedAngle);

			Bullet bullet = spawnedBullet.GetComponent<Bullet>();	
			bullet.initializeBullet(bulletDamage, bulletSpeed, user.hasAuthority, user.getDamageMask(), user);
		}
		
	}
	
	public Vector2 getMuzzlePosition() {
		return muzzlePoint.position;
	}
	

	
}
