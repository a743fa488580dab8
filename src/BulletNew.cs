/*
 * Moves a projectile along its local right axis each frame, raycasting over exactly the distance
 * it is about to travel, so it cannot pass through a collider in damageMask between frames. On a
 * hit it snaps to the hit point and stops. Only the copy with hasAuthority set reduces the health
 * of a HealthNetworked target.
 */
using UnityEngine;

public class BulletNew : MonoBehaviour
{
    [SerializeField]
    LayerMask damageMask;

    public float damage = 0;
    public float speed = 0;
    public bool hasAuthority = false;
    public GameObject shooter = null;

    bool isDead = false;
    // Update is called once per frame
    void Update()
    {
        if (!isDead)
        {

            Vector2 fromPos = transform.position;
            Vector2 direction = (transform.rotation * Vector3.right).normalized;

            // With speed 100 and a frame of 0.02 s, the ray checks a 2-unit segment ahead before
            // the bullet moves.
            float moveLength = Time.deltaTime * speed;


            RaycastHit2D hit = Physics2D.Raycast(fromPos, direction, moveLength, damageMask);
            if (hit.collider != null)
            {
                if (hit.collider.GetComponent<HealthNetworked>() != null)
                {
                    // Copies without authority still stop at the hit point, but they deal no
                    // damage.
                    if (hasAuthority)
                    {
                        hit.collider.GetComponent<HealthNetworked>().Sv_reduceHealth(damage);
                    }
                }
                else
                {
                    //Effect
                }

                transform.position = hit.point;
                // Once isDead is set, Update does nothing more, and the bullet stays where it hit.
                isDead = true;
            }
            else
            {
                transform.position = direction * moveLength + (Vector2)transform.position;
            }
        }
    }
}
