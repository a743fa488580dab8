/*
 * Schedules and computes node paths for registered AIController agents. Agents register from their
 * own Awake through the static addAgent, which needs this component's Awake to have set the
 * singleton first. Each frame, Update walks the agent list in order and searches for at most
 * processQuota agents whose needNav flag is set, clearing each flag after its search. findPath
 * snaps both ends to the nearest Node and runs Dijkstra over the neighbour links, writing the
 * resulting chain into the agent's nodePath.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFind : MonoBehaviour
{
    [SerializeField]
    int processQuota = 5;

    static PathFind singleton;
    List<AIController> agents = new List<AIController>();



    private void Awake()
    {
        singleton = this;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        int tempProcessQuota = processQuota;

        // Agents later in the list wait when earlier ones use up the quota. With a quota of 5 and
        // 8 flagged agents, the first 5 are served now and the other 3 next frame, once the
        // earlier flags are clear.
        for (int i = 0; i < agents.Count && tempProcessQuota > 0; i++)
        {
            if (agents[i].needNav)
            {
                tempProcessQuota--;
                findPath(agents[i]);
                // Setting fromPos or toPos again afterwards sets the flag and schedules another
                // search.
                agents[i].needNav = false;
            }
        }
    }

    public static void addAgent(AIController agent)
    {
        if (!singleton.agents.Contains(agent))
        {
            singleton.agents.Add(agent);
        }
    }

    public static void removeAgent(AIController agent)
    {
        if (singleton.agents.Contains(agent))
        {
            singleton.agents.Remove(agent);
        }
    }

    void findPath(AIController agent)
    {
        Vector2 fromPos = agent.fromPos;
        Vector2 toPos = agent.toPos;

        // nodePath is replaced first, so an agent is left with an empty list when the scene has no
        // nodes or the goal cannot be reached.
        agent.nodePath = new List<Node>();
        // Every search gathers all Node objects in the scene again.
        Node[] nodes = FindObjectsOfType<Node>();
        if (nodes.Length == 0)
        {
            return;
        }

        // The chain runs from the node nearest fromPos to the node nearest toPos.
        Node start = nodes[0];
        Node goal = nodes[0];
        // On equal distances the earlier node is kept.
        foreach (Node node in nodes)
        {
            if (Vector2.Distance(node.transform.position, fromPos) < Vector2.Distance(start.transform.position, fromPos))
            {
                start = node;
            }
            if (Vector2.Distance(node.transform.position, toPos) < Vector2.Distance(goal.transform.position, toPos))
            {
                goal = node;
            }
        }

        // Shortest chain by distance along the neighbour links (Dijkstra).
        Dictionary<Node, float> distance = new Dictionary<Node, float>();
        Dictionary<Node, Node> previous = new Dictionary<Node, Node>();
        List<Node> open = new List<Node>();
        distance[start] = 0;
        open.Add(start);
        while (open.Count > 0)
        {
            // The open list is scanned linearly for its smallest distance. Every node in open has
            // a distance entry, because it is only added after one is set.
            Node current = open[0];
            foreach (Node node in open)
            {
                if (distance[node] < distance[current])
                {
                    current = node;
                }
            }
            open.Remove(current);
            // Stopping once the goal leaves open is valid because edge lengths are never negative,
            // so its distance is already final.
            if (current == goal)
            {
                break;
            }

            foreach (Node next in current.neighboor)
            {
                if (next == null)
                {
                    continue;
                }
                // The edge cost is straight-line distance, and links are followed only as listed
                // on the current node.
                float nextDistance = distance[current] + Vector2.Distance(current.transform.position, next.transform.position);
                if (!distance.ContainsKey(next) || nextDistance < distance[next])
                {
                    distance[next] = nextDistance;
                    previous[next] = current;
                    if (!open.Contains(next))
                    {
                        open.Add(next);
                    }
                }
            }
        }

        // No chain leaves the path empty.
        if (!distance.ContainsKey(goal))
        {
            return;
        }
        // Walks the previous links back from the goal, inserting at the front so the list runs
        // from start to goal. When start equals goal the loop is skipped, and the path holds just
        // that one node.
        for (Node node = goal; node != start; node = previous[node])
        {
            agent.nodePath.Insert(0, node);
        }
        agent.nodePath.Insert(0, start);
    }
}
