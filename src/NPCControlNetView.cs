using UnityEngine;

/// <summary>
/// NPC built on the shared Rigidbody2D helpers; straightToPosition starts at the origin.
/// </summary>
public class NPCControlNetView : CharacterControlNetBase
{
    public Vector2 straightToPosition = Vector2.zero;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
