/*
 * Polls each frame and, once a match manager exists and reports zero connected players, asks the
 * lobby manager to return to the lobby a single time.
 */
using UnityEngine;

public class ReturnLobbyOnServerEmpty : MonoBehaviour
{
    bool isChangingToLobby = false;
    void Update()
    {
        if (MatchManagerNetworked.singleton != null)
        {
            if (MatchManagerNetworked.singleton.numPlayersConnected == 0)
            {
                if (!isChangingToLobby)
                {
                    LobbyManager.l_singleton.ServerReturnToLobby();
                    isChangingToLobby = true;
                }
            }
        }
    }
}
