/*
 * Every frame, finds all PlayerGame objects and tints the first three in the returned array with
 * the three configured colours. Which player gets which colour follows the array order only. Any
 * players after the third keep their colour.
 */
using UnityEngine;

public class DebugSetPlayerColor : MonoBehaviour
{
    [SerializeField] Color player1 = Color.blue;
    [SerializeField] Color player2 = Color.red;
    [SerializeField] Color player3 = Color.green;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        PlayerGame[] players = FindObjectsOfType<PlayerGame>();

        if(players.Length >= 1)
        {
            players[0].GetComponent<SpriteRenderer>().color = player1;
        }

        if (players.Length >= 2)
        {
            players[1].GetComponent<SpriteRenderer>().color = player2;
        }

        if (players.Length >= 3)
        {
            players[2].GetComponent<SpriteRenderer>().color = player3;
        }
    }
}
