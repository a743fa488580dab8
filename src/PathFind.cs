using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works through agents flagged needNav, at most processQuota per frame, in list order.
/// </summary>
public class PathFind : MonoBehaviour
{
    [SerializeField]
    int processQuota = 5;

    /// <summary>
    /// Only the last PathFind to run Awake is reachable through the static calls.
    /// </summary>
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

        // Agents without a request do not use up the quota.
        for (int i = 0; i < agents.Count && tempProcessQuota > 0; i++)
        {
            if (agents[i].needNav)
            {
                tempProcessQuota--;
                findPath(agents[i]);
                // The flag is cleared after findPath, so a request made during that call is
                // dropped.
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
        // Remove on its own already ignores missing items; Contains only adds a second search.
        if (singleton.agents.Contains(agent))
        {
            singleton.agents.Remove(agent);
        }
    }

    void findPath(AIController agent)
    {
        Vector2 fromPos = agent.fromPos;
        Vector2 toPos = agent.toPos;
    }
}
