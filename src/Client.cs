using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Client : MonoBehaviour
{
    [SerializeField]
    InputField serverIPField = null;

    [SerializeField]
    LobbyManager lobbyManager = null;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void joinServer()
    {
        Debug.Log("Joining: " + serverIPField.text);

        // The address typed into the field goes straight to the lobby manager before connecting.
        lobbyManager.networkAddress = serverIPField.text;
        lobbyManager.StartClient();
    }

    public void disconnectServer()
    {
        Debug.Log("Disconnect");
        lobbyManager.StopClient();
    }

    /// <summary>
    /// Leaving the scene with this object also ends any client session.
    /// </summary>
    private void OnDestroy()
    {
        disconnectServer();
    }
}
