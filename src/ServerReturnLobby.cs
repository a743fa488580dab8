/*
 * Asks the lobby manager's static singleton to send the server back to the lobby.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ServerReturnLobby : MonoBehaviour
{
    public void sv_ReturnLobby()
    {
        LobbyManager.l_singleton.ServerReturnToLobby();
    }
}
