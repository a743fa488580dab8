/*
 * Holds inspector-set current and maximum health, each starting at 100.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HealthNetView : NetworkBehaviour
{
    [SerializeField]
    float health = 100;

    [SerializeField]
    float maxHealth = 100;
}
