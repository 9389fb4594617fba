/*
 * Component exposing a damage amount, either a constant or a shared variable.
 */
using UnityEngine;

namespace SOA
{
    public class DamageDealer : MonoBehaviour
    {
        public FloatRef DamageAmount;
    }

}
