/*
 * Each physics step sets the trail width to one tenth of the root entity's curVelMag.
 */
using UnityEngine;

namespace Zalritor {

public class Contrail : MonoBehaviour
{
    PlayerEntity pentity;
    TrailRenderer trailRenderer;
    void Start()
    {
        pentity = transform.root.GetComponent<PlayerEntity>();
        trailRenderer = GetComponent<TrailRenderer>();
    }
    void FixedUpdate()
    {
        trailRenderer.widthMultiplier = pentity.curVelMag * 0.1f;
    }
}

}
