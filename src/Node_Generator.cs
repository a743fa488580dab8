/*
 * Editor tooling that places navigation nodes around terrain inside a rectangle and then links
 * them. generateNodesInFrame finds terrain colliders touching the frame and turns each circle, box
 * or polygon path into a ring of world-space points. For each corner that passes the turn test it
 * instantiates a Node, pushed out along the corner normal. connectNodesInWorkSpace then links each
 * pair of nodes that can see each other and pass the normal test from both ends.
 * cleanNodesInWorkSpace deletes every Node under the workspace. Generating again without cleaning
 * adds new nodes beside the old ones.
 */
using UnityEngine.Assertions;
using UnityEngine;

public class Node_Generator : MonoBehaviour
{
    [Header("Terrain")]
    [SerializeField]
    LayerMask terrainMask;

    [Header("Node")]
    [SerializeField]
    GameObject prefabNode;

    [SerializeField]
    float gapDistanceAgainstWall = 0.1f;

    [Header("Workspace")]
    [SerializeField]
    Transform localWorkSpace_nodes;
    [SerializeField]
    Transform localWorkSpace_area;


    [Header("Frame")]
    [HideInInspector] public float width = 20;
    [HideInInspector] public float height = 10;


    //----------------------------------------- Debug Setting -----------------------------------------
    [Header("Debug")]
    [SerializeField]
    bool debugOn = false;


    public Color debugColor_frame = Color.green;

    [SerializeField]
    Color debugColor_convex = Color.cyan;

    //----------------------------------------- Generate of node -----------------------------------------
    void instantiateNodeToTarget_array(Vector2[] array_worldPositions)
    {
        Assert.IsNotNull(array_worldPositions, "This shape did not generate world points");

        // Each point is sent with its two ring neighbours in the order (following, this,
        // preceding). The first and last points are handled before the loop so that the ring wraps
        // around. The array needs at least two points for this indexing.
        int size = array_worldPositions.Length;

        instantiateNode(array_worldPositions[1], array_worldPositions[0], array_worldPositions[size - 1]);
        instantiateNode(array_worldPositions[0], array_worldPositions[size - 1], array_worldPositions[size - 2]);

        for (int i = 1; i < size - 1; i++)
        {
            instantiateNode(array_worldPositions[i + 1], array_worldPositions[i], array_worldPositions[i - 1]);
        }
    }

    Vector2[] getNodePositions_circle(CircleCollider2D circleCollider)
    {
        Matrix4x4 matrix = circleCollider.transform.localToWorldMatrix;
        Vector2 areaPosition = circleCollider.transform.position;

        // The radius uses the larger of the X and Y local scales, so a circle scaled unevenly is
        // still treated as round.
        float radius = circleCollider.radius * Mathf.Max(circleCollider.transform.localScale.x, circleCollider.transform.localScale.y);

        float distance = gapDistanceAgainstWall;
        // 2*acos(r/(r+d)) is the widest angle at which a straight line between two points at
        // distance r+d from the centre still clears the circle of radius r. For example, radius 1
        // and gap 0.1: acos(0.909) is about 24.6 degrees, the step is about 49.2 degrees, 360/49.2
        // is about 7.3, and adding 1 then truncating gives 8 nodes.
        int numOfNode = (int)(360 / (2 * Mathf.Acos(radius / (radius + distance)) * 180 / Mathf.PI) + 1);
        // Float division, so the nodes are spread evenly around the circle.
        float angleInterval = 360f / numOfNode;
        Vector2[] vectorsPos = new Vector2[numOfNode];

        Vector2 zeroPoint = new Vector2(radius, 0);
        for (int i = 0; i < numOfNode; i++)
        {
            // Points start at (radius, 0) and step counterclockwise around the circle centre. That
            // winding is what lets instantiateNode accept its outward corners.
            vectorsPos[i] = (Vector2)(Quaternion.AngleAxis(angleInterval * i, Vector3.forward) * zeroPoint + circleCollider.transform.position);
        }

        return vectorsPos;
    }

    Vector2[] getNodePositions_box(BoxCollider2D boxCollider)
    {
        Matrix4x4 matrix = boxCollider.transform.localToWorldMatrix;
        Vector2 areaPosition = boxCollider.transform.position;

        // Corners are listed counterclockwise in local space, the same winding as the circle ring.
        Vector2[] vectorsPos = new Vector2[4];

        Vector2 max = boxCollider.bounds.max;
        Vector2 min = boxCollider.bounds.min;

        // Corners are found by transforming local half size with w = 0, so only rotation and scale
        // apply, and then adding the position.
        vectorsPos[0] = (Vector2)(matrix *
                                                        (Vector4)(new Vector2(boxCollider.size.x / 2, boxCollider.size.y / 2)))
                                                        + areaPosition;

        vectorsPos[1] = (Vector2)(matrix *
                                                        (Vector4)(new Vector2(boxCollider.size.x / -2, boxCollider.size.y / 2)))
                                                        + areaPosition;

        vectorsPos[2] = (Vector2)(matrix *
                                                        (Vector4)(new Vector2(boxCollider.size.x / -2, boxCollider.size.y / -2)))
                                                        + areaPosition;

        vectorsPos[3] = (Vector2)(matrix *
                                                        (Vector4)(new Vector2(boxCollider.size.x / 2, boxCollider.size.y / -2)))
                                                        + areaPosition;

        return vectorsPos;
    }

    Vector2[] getNodePositions_poly(PolygonCollider2D polyCollider, int pathIndex)
    {
        Matrix4x4 matrix = polyCollider.transform.localToWorldMatrix;
        Vector2 areaPosition = polyCollider.transform.position;
        Vector2[] vectorsPos = polyCollider.GetPath(pathIndex);

        for (int i = 0; i < vectorsPos.Length; i++)
        {
            // Multiplying by the matrix with w = 0 applies only rotation and scale, and the
            // position is added afterwards. Which corners of a polygon path then get nodes depends
            // on the winding of that path.
            vectorsPos[i] = (Vector2)(matrix * vectorsPos[i]) + areaPosition;
        }

        return vectorsPos;
    }

    //Generate

    void instantiateNode(Vector2 prevPoint, Vector2 thisPoint, Vector2 nextPoint)
    {
        //Point within the frame.
        Vector2 framePos = transform.position;

        // The normal points away from the angle between the two edges, so the node sits
        // gapDistanceAgainstWall beyond the corner on that side.
        Vector2 normalVec = Node.calculateNormalVec(prevPoint, thisPoint, nextPoint);
        Vector2 possVec = thisPoint + normalVec * gapDistanceAgainstWall;

        // A point is kept only if it lies within half the width and half the height of the
        // generator. With a 20 by 10 frame at the origin, (9,4) passes and (9,6) is dropped.
        if (!(possVec.x >= framePos.x - (width / 2) && possVec.x <= framePos.x + (width / 2)
            && possVec.y >= framePos.y - (height / 2)) || !(possVec.y <= framePos.y + (height / 2)))
        {
            return;
        }

        Vector2 vector1 = (thisPoint - prevPoint);
        Vector2 vector2 = (nextPoint - thisPoint);

        //Convex
        if (vector2.y * vector1.x - vector2.x * vector1.y >= 0)
        {
            return;
        }

        // Corners that pass are outlined for two seconds whether or not debugOn is set.
        Debug.DrawLine(prevPoint, thisPoint, debugColor_convex, 2);
        Debug.DrawLine(thisPoint, nextPoint, debugColor_convex, 2);
        //Concave

        //Check
        if (Physics2D.OverlapPoint(possVec, terrainMask))
        {
            return;
        }

        GameObject newNode = Instantiate(prefabNode, possVec, Quaternion.identity, localWorkSpace_nodes);

        Node nodeScript = newNode.GetComponent<Node>();
        // Bounds are stored relative to the corner, so getNormalVec on the node later rebuilds the
        // same bisector direction used here to place it.
        nodeScript.bound1Vec = prevPoint - thisPoint;
        nodeScript.bound2Vec = nextPoint - thisPoint;
    }

    public void generateNodesInFrame()
    {
        Vector2 generatorPos = transform.position;

        //Create WorkSpace
        if (localWorkSpace_nodes == null)
        {
            // A workspace object is created under the generator when none is assigned. The connect
            // and clean steps read their nodes from it.
            localWorkSpace_nodes = new GameObject("WorkSpace Nodes").transform;
            localWorkSpace_nodes.parent = transform;
        }

        //Run
        RaycastHit2D[] hits = Physics2D.BoxCastAll(generatorPos,
                                                    new Vector2(width, height),
                                                    0, Vector2.right, 0,
                                                    terrainMask);

        foreach (RaycastHit2D hit in hits)
        {
            Vector2[] area_worldPositions = null;

            // Collider types are tried in the order circle, box, polygon, and any other type is
            // ignored. Each path of a polygon is treated as its own ring.
            if (hit.collider.GetComponent<CircleCollider2D>() != null)
            {
                area_worldPositions = getNodePositions_circle(hit.collider.GetComponent<CircleCollider2D>());
                instantiateNodeToTarget_array(area_worldPositions);
            }

            else if (hit.collider.GetComponent<BoxCollider2D>() != null)
            {
                area_worldPositions = getNodePositions_box(hit.collider.GetComponent<BoxCollider2D>());
                instantiateNodeToTarget_array(area_worldPositions);
            }
            else if (hit.collider.GetComponent<PolygonCollider2D>() != null)
            {
                PolygonCollider2D polygonCollider = hit.collider.GetComponent<PolygonCollider2D>();
                for (int i = 0; i < polygonCollider.pathCount; i++)
                {
                    area_worldPositions = getNodePositions_poly(polygonCollider, i);
                    instantiateNodeToTarget_array(area_worldPositions);
                }
            }
        }
    }

    //----------------------------------------- Connect node -----------------------------------------
    public void connectNodesInWorkSpace()
    {
        int numOfNodes = localWorkSpace_nodes.childCount;


        // Every unordered pair is tested once, with two linecasts each. A link is added in both
        // directions only when analyzeNode passes from each end.
        for (int i = 0; i < numOfNodes; i++)
        {
            for (int j = i + 1; j < numOfNodes; j++)
            {
                Node node1 = localWorkSpace_nodes.GetChild(i).GetComponent<Node>();
                Node node2 = localWorkSpace_nodes.GetChild(j).GetComponent<Node>();

                if (analyzeNode(node1, node2) && analyzeNode(node2, node1))
                {
                    //Prevent repeat
                    if (!node1.neighboor.Contains(node2))
                    {
                        node1.neighboor.Add(node2);
                    }

                    if (!node2.neighboor.Contains(node1))
                    {
                        node2.neighboor.Add(node1);
                    }
                }
            }
        }
    }
    /// <summary>
    /// A link needs a linecast clear of terrain and a direction more than half the corner angle
    /// away from the node's normal. With bounds 90 degrees apart the threshold is 45 degrees, so a
    /// target 30 degrees off the normal fails and one 60 degrees off passes.
    /// </summary>
    bool analyzeNode(Node nodeWithBound, Node otherNode)
    {
        //LineOfSight
        bool lineOfSightClear = Physics2D.Linecast(nodeWithBound.transform.position, otherNode.transform.position, terrainMask).collider == null;

        Vector2 normalVec = nodeWithBound.getNormalVec(nodeWithBound.bound1Vec, nodeWithBound.bound2Vec);
        Vector2 vecNextNodeFromThisNode = otherNode.transform.position - nodeWithBound.transform.position;

        float angleBetweenTwoBounds = Vector2.Angle(nodeWithBound.bound1Vec, nodeWithBound.bound2Vec) / 2;
        bool isAlignWithNormal = Vector2.Angle(normalVec, vecNextNodeFromThisNode) > angleBetweenTwoBounds;

        return lineOfSightClear && isAlignWithNormal;
    }

    //----------------------------------------- Clean up of node -----------------------------------------
    public void cleanNodesInWorkSpace()
    {
        if (localWorkSpace_nodes != null)
        {
            Node[] deleteList = localWorkSpace_nodes.GetComponentsInChildren<Node>();
            for (int i = 0; i < deleteList.Length; i++)
            {
                // DestroyImmediate removes each node at once, which also works in edit mode. The
                // workspace object itself is kept.
                DestroyImmediate(deleteList[i].gameObject);
            }
        }
    }
}
