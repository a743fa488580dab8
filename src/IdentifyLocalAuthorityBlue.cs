using UnityEngine;
using UnityEngine.Networking;

public class IdentifyLocalAuthorityBlue : NetworkBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so the colour follows changes in authority.
        if (hasAuthority)
        {
            GetComponent<SpriteRenderer>().color = Color.blue;
        }
        else
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
    }
}
