using UnityEngine;

using UnityEngine.Networking;

public class RemoteAction : NetworkBehaviour
{
	/*Local copy of action building*/
    private static RemoteAction singleton = null;

    /// <summary>
    /// Only the authoritative instance becomes singleton; the first one wins and later ones remove
    /// this component.
    /// </summary>
    void Start()
    {
        if (hasAuthority)
        {
            /*There is only on LocalAction per client*/
            if (singleton != null)
            {
                Debug.LogWarning("More than one local client found, deleting new one");
                Destroy(this);
            }
            else
            {
                singleton = this;
            }
        }

        
    }

    void Update()
    {
    }

    /*shoot gun on specified gun object*/
    public static void shootGun(Vector2 posBullet, Quaternion rotBullet, int seed, Gun gun)
    {
        // Until Start has registered an instance, shots and damage are dropped with a warning.
        if (singleton == null)
        {
            Debug.LogWarning("Remote action missing");
            return;
        }
        gun.shoot(posBullet, rotBullet,seed);

        /* Call RPC pass on to clients (if server) or call command (if client) */
        if (singleton.isClient)
        {
            // On a client, including a host, the server relays the shot to every client.
            singleton.Cmd_shootFx(posBullet, rotBullet, seed, gun.gameObject);
        }
        else
        {
            singleton.Rpc_shootFx(posBullet, rotBullet, seed, gun.gameObject);
        }
    }

    [Command]
    private void Cmd_shootFx(Vector2 posBullet, Quaternion rotBullet, int seed, GameObject gunObject)
    {
        // This reaches every client, including the sender, which skips it in Rpc_shootFx.
        Rpc_shootFx(posBullet, rotBullet, seed, gunObject); //pass back to originating client, or another if cheater
    }


    [ClientRpc]
    private void Rpc_shootFx(Vector2 posBullet, Quaternion rotBullet, int seed, GameObject gunObject)
    {
        if (hasAuthority) { return;/*We know this already*/}
        /* Shoot the gun object */
        Gun gun = gunObject.GetComponent<Gun>();
        // Position, rotation and seed are passed on unchanged, so each client's shoot call gets
        // the inputs the firing peer used.
        gun.shoot(posBullet, rotBullet,seed);
    }

    public static void hitDamage(float damage, GameObject victim, GameObject attacker)
    {
        if (singleton == null)
        {
            Debug.LogWarning("Remote action missing");
            return;
        }

        /* Call RPC pass on to clients (if server) or call command (if client) */
        if (singleton.isClient)
        {
            singleton.Cmd_reportDamage(damage, victim, attacker);
        }
        else
        {
            singleton.Sv_hitDamage(damage, victim, attacker);
        }
    }


    [Command]
    private void Cmd_reportDamage(float damage, GameObject victim, GameObject attacker)
    {
        // A client reports only the damage its own player deals
        if (attacker == null || attacker.GetComponent<NetworkIdentity>().connectionToClient != connectionToClient) return;
        // Reached only when the attacker belongs to the connection that sent the Command, so a
        // client cannot deal damage as another player.
        Sv_hitDamage(damage, victim, attacker);
    }

    [ServerCallback]
    private void Sv_hitDamage(float damage, GameObject victim, GameObject attacker)
    {
        if (!NetworkServer.active) return;
        Debug.Log("Damage reported: " + damage);

        HealthNetworked victimHealth = victim.GetComponent<HealthNetworked>();
        if (victimHealth != null)
        {
            victimHealth.Sv_reduceHealth(damage);
        }
    }

}
