using UnityEngine;

/// <summary>
/// Moves by raycasting each frame instead of using physics. It stops at the first collider on
/// damageMask and then goes inert.
/// </summary>
public class Bullet : MonoBehaviour
{
	float bulletDamage = 100f;
	float bulletSpeed = 100f;
	
	LayerMask damageMask;
	
	bool hasAuthority = false;
	
	PlayerGame shooter = null;
	
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		if(!isDead) {
			//raycast
			Vector2 rayOrigin = transform.position;
			Vector2 rayDirection = (transform.rotation * Vector3.right).normalized;
			
			// Step length per frame: speed 100 at deltaTime 0.02 gives 2 units, so the ray covers
			// exactly this frame's move.
			float rayDistance = Time.deltaTime * bulletSpeed;
			
			RaycastHit2D rayHit = Physics2D.Raycast(rayOrigin, rayDirection, rayDistance, damageMask);
			
			if (rayHit.collider != null) {
				if (rayHit.collider.GetComponent<HealthNetworked>() != null) {
					// Only the authoritative copy applies damage, and shooter must be set on it.
					// Every copy still stops at the hit.
					if (hasAuthority) {
						RemoteAction.hitDamage(bulletDamage, rayHit.collider.gameObject, shooter.gameObject);
					}
				}
				else {
					//not damagable target, ignore
				}
				
				transform.position = rayHit.point;
				// Once dead, Update does nothing more; the object is not destroyed here.
				isDead = true;
			}
			else {
				//just move forward
				transform.position = rayDirection * rayDistance  + (Vector2)transform.position;
			}
		}
	}
	
	bool isDead = false;
	
	//entire class almost useless...but I want to move this object, and therefore cannot use [localposition]

	public void initializeBullet(float damage, float speed, bool isAuthoritative, LayerMask theDamageMask, PlayerGame theShooter) {
		bulletDamage = damage;
		bulletSpeed = speed;		
		hasAuthority = isAuthoritative;
		shooter =  theShooter;
		damageMask = theDamageMask;
	}
	
}
