/*
 * Per-player network component exposing faction and damage mask; at start it deactivates the input
 * controller on instances without authority or, on the authoritative one, optionally moves the
 * player to a random spawn point of its faction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerGame : NetworkBehaviour
{
    [SerializeField]
    protected Faction faction;
    [SerializeField]
    [Tooltip("What objects can this player damage?")]
    private LayerMask damageMask;
    [Tooltip("Why link to this: Disable controller if not network-authoritative")]
    [SerializeField]
    private GameObject controller;
    [SerializeField]
    private MovementNetworked movement;
    [SerializeField]
    private bool teleportToSpawnOnStart = true;

    // Use this for initialization
    void Start () {
	    if(!hasAuthority){
            controller.SetActive(false);
        } else {
            if(teleportToSpawnOnStart){
                teleportToSpawn();
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public Faction getFaction()
    {
        return faction;
    }

    public LayerMask getDamageMask()
    {
        return damageMask;
    }

    public void teleportToSpawn()
    {
        List<SpawnPoint> spawnPoints = SpawnPointManager.getSpawnPoints(faction);
        // Integer Random.Range excludes the upper bound, so with 3 spawn points the index is 0, 1
        // or 2.
        int index = Random.Range(0, spawnPoints.Count);
        Vector2 v = spawnPoints[index].transform.position;
        // SnapTo moves the body only on the local player's instance.
        movement.SnapTo(v);
    }
}
