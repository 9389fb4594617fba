/*
 * Groups the children of a root transform by nearness and rewrites the root's child order to
 * match. Each pass seeds a group from the first unassigned child and takes every unassigned child
 * within clusterSize of it. When clusterToParents is set, each group is gathered under a new
 * ClusterGroup object. Those group objects are returned. Otherwise the children are reordered
 * directly and null is returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zalritor;

public static class SortByProximity
{
    public static List<GameObject> Sort(Transform activeTF, bool clusterToParents = false, float clusterSize = 0f)
    {
        if (activeTF == null) {return null;}
        List<GameObject> remaining = activeTF.GetAllChildren();
        activeTF.GetAllChildren();
        List<GameObject> objsByProx = new List<GameObject>();


        mgExtensions.getClosestGameObj(activeTF.position, remaining);
        var activeTFpos = activeTF.position;
        // Stays null unless clustering, which is why the non-clustering mode always returns null.
        List<GameObject> clusterObjs = null;
        if (clusterToParents){
            clusterObjs = new List<GameObject>();
        }

        while (remaining.Count > 0)
        {
            List<GameObject> withinRange = mgExtensions.getObjsWithinRadius(remaining[0].transform.position, remaining, clusterSize);
            // An empty group would remove nothing and loop forever, so the method returns at once
            // and skips the reparenting loop below.
            if(withinRange.Count == 0)
            {
                return clusterObjs;
            }

            Transform clusterTF = null;
            if (clusterToParents){
                clusterTF = new GameObject("ClusterGroup").transform;
                // The group starts under its first member's parent, but the final loop moves it
                // under activeTF anyway.
                clusterTF.parent = withinRange[0].transform.parent;
                clusterObjs.Add(clusterTF.gameObject);
                objsByProx.Add(clusterTF.gameObject);
            }

            foreach (GameObject m in withinRange)
            {
                // Removing members shrinks the working list on every pass, and that is what ends
                // the while loop.
                remaining.Remove(m);
                if (clusterToParents){
                    m.transform.parent = clusterTF;
                }else{
                    objsByProx.Add(m);
                }
            }
        }

        foreach (GameObject g in objsByProx)
        {
            // Reparenting each entry and sending it to the end makes activeTF's child order follow
            // the order in which the groups were formed.
            g.transform.parent = activeTF;
            g.transform.SetAsLastSibling();
        }

        return clusterObjs;
    }

    public class DistanceSort : IComparer<GameObject>
    {
        public int Compare(GameObject a, GameObject b)
        {
            // Compares squared distances from the world origin, which keeps the same ordering as
            // true distances without taking square roots.
            float distance = (a.transform.position).sqrMagnitude;
            return distance.CompareTo(b.transform.position.sqrMagnitude);
        }
    }

}
