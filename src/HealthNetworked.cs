/*
 * Keeps a networked health value that the server lowers and restores, while clients follow it
 * through a synced variable and RPCs. Sv_reduceHealth lowers health on the server. When health
 * first reaches zero or below, it plays death there and sends Rpc_playDeath so the other peers
 * play it too; Sv_revive does the same for revival. playDeath and playRevive hide or show the
 * sprite and collider, then fire one event set chosen by whether the peer is the server, the
 * owning client or another client.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class HealthNetworked : NetworkBehaviour
{
    [Tooltip("Health")]
    [SyncVar(hook = nameof(Hook_onHealthChanged))][SerializeField] float health = 100;
    [SerializeField][SyncVar] float maxHealth = 100;

    /// <summary>
    /// Not synced: each peer sets it in playDeath or playRevive, so peers agree only through the
    /// RPCs.
    /// </summary>
    bool isDead = false;

    void Start()
    {

    }

    void Update()
    {
        
    }
    [Tooltip("Outputs")]
    public UnityEventFloat OnHealthRatioClient = new UnityEventFloat();

    [SerializeField]
    public UnityEvent OnDeathServer = new UnityEvent();
    [SerializeField]
    public UnityEvent OnDeathLocal = new UnityEvent();

    [SerializeField]
    public UnityEvent OnDeathClient = new UnityEvent();

    [SerializeField]
    UnityEvent OnReviveServer = new UnityEvent();

    [SerializeField]
    UnityEvent OnReviveLocal = new UnityEvent();

    [SerializeField]
    UnityEvent OnReviveClient = new UnityEvent();

    #region Server: Inputs
    [SerializeField]
    public void Sv_revive()
    {
        if (isDead)
        {
            health = maxHealth;
            playRevive();
            // On a host the server is also a client; the RPC skips the server's copy, which has
            // already revived.
            Rpc_playRevive();
            return;
        }
    }

    [ServerCallback]
    public void Sv_reduceHealth(float amount)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        health = health -  amount;
        // isDead stops a second death while health stays at or below zero; e.g. 10 minus 30 gives
        // -20 and plays death once, and later hits only lower it further.
        if (!isDead && health <= 0)
        {
            playDeath();
            Rpc_playDeath();
        }
    }
    #endregion

    #region Sync Functions
    [ClientRpc]
    private void Rpc_playDeath()
    {
        if (isServer) return; // a host has already played it
        playDeath();
    }

    [ClientRpc]
    private void Rpc_playRevive()
    {
        if (isServer) return; // a host has already played it
        playRevive();
    }

    void Hook_onHealthChanged(float newHealth)
    {
        health = newHealth;
        // Reports a fraction of maxHealth, e.g. health 25 with maxHealth 100 sends 0.25.
        OnHealthRatioClient.Invoke(health / maxHealth);
    }
    private void playDeath()
    {
        isDead = true;
        
        GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<Collider2D>().enabled = false;

        if (isServer)
        {
            OnDeathServer.Invoke();
        }
        else if (hasAuthority)
        {
            OnDeathLocal.Invoke();
        }
        else
        {
            OnDeathClient.Invoke();
        }
    }
    private void playRevive()
    {
        
        isDead = false;
        GetComponent<SpriteRenderer>().enabled = true;
        GetComponent<Collider2D>().enabled = true;
        if (isServer)
        {
            OnReviveServer.Invoke();
        }
        else if (hasAuthority)
        {
            OnReviveLocal.Invoke();
        }
        else
        {
            OnReviveClient.Invoke();
        }
    }
    #endregion


}
