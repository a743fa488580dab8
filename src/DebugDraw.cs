/*
 * Static helpers that draw debug shapes with Debug.DrawLine: a circle outline built from line
 * segments, an arrow with two fins, and the outline a circle cast sweeps. Both circle-cast
 * overloads end in DrawEllipse and two edge lines. Each duration is passed straight through to
 * Debug.DrawLine.
 */
using UnityEngine;

public class DebugDraw : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    //Draw cast for DEBUG function
    public static void DrawCircleCast(Vector2 origin, Vector2 target, float radius, Color color, float duration=0)
    {
        Vector2 direction = target - origin;

        DrawEllipse(origin, radius, color, duration);
        DrawEllipse(target, radius, color, duration);

        // Turning the travel direction by plus and minus 90 degrees and scaling it to radius gives
        // the two side offsets. Lines joining matching offsets at origin and target form the edges
        // of the sweep. When origin equals target, the direction is zero and the offsets collapse
        // onto the centres.
        Vector2 framePoint1 = (Quaternion.AngleAxis(90, Vector3.forward) * direction).normalized * radius;
        Vector2 framePoint2 = (Quaternion.AngleAxis(-90, Vector3.forward) * direction).normalized * radius;

        Vector2 side1 = framePoint1 + origin;
        Vector2 side2 = framePoint2 + origin;

        Vector2 side3 = framePoint1 + target;
        Vector2 side4 = framePoint2 + target;

        Debug.DrawLine(side1, side3, color, duration);
        Debug.DrawLine(side2, side4, color, duration);
    }

    /// <summary>
    /// Turns a direction and distance into an end point; for example, direction (3,4) with distance
    /// 10 reaches origin + (6,8).
    /// </summary>
    public static void DrawCircleCast(Vector2 origin, float radius, Vector2 direction, float distance, Color color, float duration=0)
    {
        Vector2 target = origin + direction.normalized * distance;

        DrawCircleCast(origin, target, radius, color, duration);
    }

    public static void DrawEllipse(Vector3 pos, float radius, Color color, float duration = 0)
    {
        // 32 segments step 11.25 degrees each. The loop runs segments + 1 times, so the last point
        // lands back on the first and closes the outline.
        int segments = 32;
        float deltaAngle = 0;

        // LookRotation with forward and up gives the identity rotation, so the points stay in the
        // XY plane.
        Quaternion rotation =  Quaternion.LookRotation(Vector3.forward, Vector3.up);

        Vector3 lastPoint = Vector3.zero;
        Vector3 thisPoint = Vector3.zero;

        for (int i = 0; i < segments + 1; i++)
        {
            thisPoint.x = Mathf.Sin(Mathf.Deg2Rad * deltaAngle) * radius;
            thisPoint.y = Mathf.Cos(Mathf.Deg2Rad * deltaAngle) * radius;

            if(i>0)
            {
                Debug.DrawLine(rotation * lastPoint + pos, rotation * thisPoint + pos, color, duration);
            }

            lastPoint = thisPoint;

            deltaAngle += 360f / segments;
        }
    }

    public static void DrawArrow(Vector2 fromPos, Vector2 toPos, float finAngle, float finLength, Color color)
    {
        Debug.DrawLine(fromPos, toPos, color);

        // The fins point back from toPos toward fromPos, each turned finAngle degrees off the
        // shaft.
        Vector2 normalizeDir = (fromPos - toPos).normalized;

        Vector2 fin1 = (Vector2)(Quaternion.AngleAxis(finAngle, Vector3.forward) * normalizeDir * finLength) + toPos;
        Vector2 fin2 = (Vector2)(Quaternion.AngleAxis(-finAngle, Vector3.forward) * normalizeDir * finLength) + toPos;

        Debug.DrawLine(toPos, fin1, color);
        Debug.DrawLine(toPos, fin2, color);
    }
}
