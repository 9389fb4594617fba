/*
 * Marks an off-road car's suspension set-up; OffroadCarController looks it up beside itself and
 * reads nothing from it.
 */
using UnityEngine;

namespace Zalritor
{
    public class SuspensionOffroadCar : MonoBehaviour
    {
    }
}
