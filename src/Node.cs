/*
 * A navigation node placed beside terrain. It holds its neighbour links and two vectors pointing
 * along the adjacent wall edges. getNormalVec and calculateNormalVec find the bisector of those
 * edges that points away from the angle between them. The node generator uses that bisector both
 * to place nodes and to decide links. In the editor the node draws its bounds, its normal and its
 * links, green where the link is mutual and red where it is one-way.
 */
using System.Collections.Generic;
using UnityEngine;

public class Node : MonoBehaviour
{
    //----------------------------------- Navigation -----------------------------------
    public List<Node> neighboor;

    //----------------------------------- Field -----------------------------------
    [HideInInspector]
    public Vector2 bound1Vec = Vector2.left; //Between Node and Bound1

    [HideInInspector]
    public Vector2 bound2Vec = Vector2.right; //Between Node and Bound2


    //----------------------------------- Debug -----------------------------------
    [Header("Debug")]
    [SerializeField]
    bool debugOn = true;

    public Color debugColor_normal = Color.white;
    public Color debugColor_bound = Color.blue;
    public float boundLength = 2.0f;
    public float normalLength = 2.0f;

    public Color debugColor_neightbourlink_bothway = Color.green;
    public Color debugColor_neightbourlink_oneway = Color.red;

    //***************************************************** Unity Event ***************************************************** 
    private void OnDrawGizmos()
    {
        if (debugOn)
        {
            Vector2 pos = (Vector2)transform.position;

            //Draw Bound
            Vector2 dest;

            // Bounds are drawn at the fixed boundLength, not at the real length of each edge.
            dest = pos + bound1Vec.normalized * boundLength;
            Debug.DrawLine(pos, dest, debugColor_bound);

            dest = pos + bound2Vec.normalized * boundLength;
            Debug.DrawLine(pos, dest, debugColor_bound);

            //Draw normal
            Vector2 normalDir = getNormalVec(bound1Vec,bound2Vec);
            Vector2 normal = pos + normalDir.normalized * normalLength;
            Debug.DrawLine(pos, normal, debugColor_normal);

            //Draw Neighbour
            for (int i = 0; i < neighboor.Count; i++)
            {
                if(neighboor[i]!=null)
                {
                    // A link is drawn as two-way only if the neighbour's own list contains this
                    // node too.
                    if (neighboor[i].GetComponent<Node>().neighboor.Contains(this))
                    {
                        Gizmos.color = debugColor_neightbourlink_bothway;
                    }
                    else
                    {
                        Gizmos.color = debugColor_neightbourlink_oneway;
                    }

                    Gizmos.DrawLine(transform.position, neighboor[i].transform.position);
                }
            }
        }
    }


    //***************************************************** Function ***************************************************** 
    public Vector2 getNormalVec(Vector2 bound1DirVec, Vector2 bound2DirVec)
    {
        // SignedAngle runs from -180 to 180. Subtracting it from 360, halving, and turning bound2
        // by the result gives the opposite of the inner bisector, whichever bound comes first. For
        // example, bounds (-1,0) and (0,1): the signed angle is -90, 450/2 = 225, and (0,1) turns
        // to about (0.71,-0.71). The result keeps bound2's length and is not normalized.
        float angle = 360 - Vector2.SignedAngle(bound1DirVec, bound2DirVec);
        return Quaternion.Euler(0, 0, angle / 2) * bound2DirVec;
    }

    /// <summary>
    /// Builds the same bisector from three points and returns it normalized; a corner at (0,0) with
    /// neighbours at (-1,0) and (0,1) gives about (0.71,-0.71).
    /// </summary>
    public static Vector2 calculateNormalVec(Vector2 bound1Position, Vector2 thisPosition, Vector2 bound2Position)
    {
        Vector2 bound1DirVec = bound1Position - thisPosition;
        Vector2 bound2DirVec = bound2Position - thisPosition;

        float angle = 360 - Vector2.SignedAngle(bound1DirVec, bound2DirVec);

        Vector2 normalVec = Quaternion.Euler(0, 0, angle / 2) * bound2DirVec;

        return normalVec.normalized;
    }
}
