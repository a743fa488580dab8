/*
 * As soon as the object starts, starts a server through the LobbyManager, then instantiates a
 * server-info object and spawns it on the network. Stopping destroys that spawned object before
 * the lobby server is stopped.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DedicatedServer : MonoBehaviour
{
    [SerializeField]
    LobbyManager lobbyManager = null;

    [SerializeField]
    GameObject serverInfoPrefab = null;
    GameObject serverInfo;


    // Start is called before the first frame update
    void Start()
    {
        startServer();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void startServer()
    {
        Debug.Log("Server started");

        lobbyManager.StartServer();

        serverInfo = Instantiate(serverInfoPrefab);
        NetworkServer.Spawn(serverInfo);
    }

    public void stopServer()
    {
        Debug.Log("Server stopped");

        NetworkServer.Destroy(serverInfo);
        lobbyManager.StopServer();
    }
}
