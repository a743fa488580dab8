using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds an agent's path request; PathFind reads fromPos and toPos when needNav is set.
/// </summary>
public class AIController : MonoBehaviour
{
    [HideInInspector]
    public bool needNav = false;

    //------------------------------------------------------------ State Machine Control Components ------------------------------------------------------------
    [Header("State Machine Control Components")]
    [Tooltip("Allow each AI state to access and use")]
    [SerializeField]
    MovementNetworked movement;
    [SerializeField]
    [Tooltip("Allow each AI state to access and use")]
    InventoryNetworked inventory;


    //------------------------------------------------------------ Path finding ------------------------------------------------------------
    [Header("Path finding")]
    [SerializeField]
    Vector2 _fromPos;
    [SerializeField]
    Vector2 _toPos;

    [HideInInspector]
    public List<Node> nodePath;



    //***************************************************** Function *****************************************************
    public MovementNetworked getMovement()
    {
        return movement;
    }

    public InventoryNetworked getInventory()
    {
        return inventory;

    }

    //------------------------------- Navigation -------------------------------
    public Vector2 fromPos
    {
        get
        {
            return _fromPos;
        }

        // Setting either endpoint flags the agent, so it re-enters the PathFind queue on the next
        // frame with quota left.
        set
        {
            _fromPos = value;
            needNav = true;
        }
    }

    public Vector2 toPos
    {
        get
        {
            return _toPos;
        }

        set
        {
            _toPos = value;
            needNav = true;
        }
    }

    //----------------------------------------------- Unity Event -----------------------------------------------
    private void Awake()
    {
        // Registers in Awake, so a PathFind singleton must already have run its own Awake or the
        // static call has no instance.
        PathFind.addAgent(this);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Unregistering keeps PathFind from reading a destroyed agent in its Update loop.
    /// </summary>
    private void OnDestroy()
    {
        PathFind.removeAgent(this);
    }
    
    /// <summary>
    /// The next node on nodePath to move to; a node the agent stands on is passed over, and toPos
    /// comes once none is left.
    /// </summary>
    public Vector2 getMoveToPosFromPath()
    {
        const float arriveDistance = 0.5f;
        while (nodePath.Count > 0 && (nodePath[0] == null || Vector2.Distance(transform.position, nodePath[0].transform.position) < arriveDistance))
        {
            nodePath.RemoveAt(0);
        }
        if (nodePath.Count > 0)
        {
            return nodePath[0].transform.position;
        }
        return toPos;
    }
}
