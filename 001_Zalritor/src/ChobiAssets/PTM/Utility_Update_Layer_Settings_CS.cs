/*
 * Sets the physics layer of a vehicle's parts from the editor context menu: the Rigidbody object
 * first, then each wheel, ball and track group, each found by the component that built it. Groups
 * are handled in a fixed order, so a part reached by two groups ends with the layer set by the
 * later one. The searches use the default child lookup, so parts on inactive objects are left
 * unchanged.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
    public class Utility_Update_Layer_Settings_CS : MonoBehaviour
    {
        //==========+==========+==========+==========+==========+==========+==========+==========+

        [ContextMenu("Update_Layer_Settings")]
        void Update_Layer_Settings()
        {
            // Body with the Rigidbody.
            GetComponentInChildren<Rigidbody>().gameObject.layer = Layer_Settings_CS.Body_Layer;

            // RoadWheels
            var roadWheels = GetComponentsInChildren<Create_RoadWheel_CS>();
            // Every object under a road wheel is reassigned: the one carrying Drive_Wheel_CS gets
            // 10 and all others, including the creator object itself, get 1.
            foreach (Create_RoadWheel_CS wheel in roadWheels)
            {
                Transform[] wheelParts = wheel.GetComponentsInChildren<Transform>();
                foreach (Transform part in wheelParts)
                {
                    if (part.GetComponent<Drive_Wheel_CS>())
                    {
                        part.gameObject.layer = Layer_Settings_CS.Wheels_Layer;
                    }
                    else
                    {
                        part.gameObject.layer = Layer_Settings_CS.Reinforce_Layer;
                    }
                }
            }
            // Type89 road wheels follow the same rule as ordinary road wheels.
            var roadWheels_type89 = GetComponentsInChildren<Create_RoadWheel_Type89_CS>();
            foreach (Create_RoadWheel_Type89_CS wheel in roadWheels_type89)
            {
                Transform[] wheelParts = wheel.GetComponentsInChildren<Transform>();
                foreach (Transform part in wheelParts)
                {
                    if (part.GetComponent<Drive_Wheel_CS>())
                    {
                        part.gameObject.layer = Layer_Settings_CS.Wheels_Layer;
                    }
                    else
                    {
                        part.gameObject.layer = Layer_Settings_CS.Reinforce_Layer;
                    }
                }
            }
            // SprocketWheels
            var sprockets = GetComponentsInChildren<Create_SprocketWheel_CS>();
            // Sprocket parts change only if they carry Drive_Wheel_CS or Static_Wheel_CS; any
            // other part keeps its existing layer.
            foreach (Create_SprocketWheel_CS wheel in sprockets)
            {
                Transform[] wheelParts = wheel.GetComponentsInChildren<Transform>();
                foreach (Transform part in wheelParts)
                {
                    if (part.GetComponent<Drive_Wheel_CS>() || part.GetComponent<Static_Wheel_CS>())
                    {
                        part.gameObject.layer = Layer_Settings_CS.Wheels_Layer;
                    }
                }
            }
            // IdlerWheels
            var idlers = GetComponentsInChildren<Create_IdlerWheel_CS>();
            // Idler wheels use the same selective rule as sprockets.
            foreach (Create_IdlerWheel_CS wheel in idlers)
            {
                Transform[] wheelParts = wheel.GetComponentsInChildren<Transform>();
                foreach (Transform part in wheelParts)
                {
                    if (part.GetComponent<Drive_Wheel_CS>() || part.GetComponent<Static_Wheel_CS>())
                    {
                        part.gameObject.layer = Layer_Settings_CS.Wheels_Layer;
                    }
                }
            }
            // SupportWheels
            var supports = GetComponentsInChildren<Create_SupportWheel_CS>();
            // Every object under a support wheel gets 10, with no component test.
            foreach (Create_SupportWheel_CS wheel in supports)
            {
                Transform[] wheelParts = wheel.GetComponentsInChildren<Transform>();
                foreach (Transform part in wheelParts)
                {
                    part.gameObject.layer = Layer_Settings_CS.Wheels_Layer;
                }
            }
            // SwingBalls
            var balls = GetComponentsInChildren<Create_SwingBall_CS>();
            foreach (Create_SwingBall_CS ball in balls)
            {
                Transform[] ballParts = ball.GetComponentsInChildren<Transform>();
                foreach (Transform part in ballParts)
                {
                    // Parts already on layer 2 keep it; everything else under a swing ball gets 1.
                    if (part.gameObject.layer != 2)
                    {
                        part.gameObject.layer = Layer_Settings_CS.Reinforce_Layer;
                    }
                }
            }
            // Tracks
            var tracks = GetComponentsInChildren<Create_TrackBelt_CS>();
            foreach (Create_TrackBelt_CS track in tracks)
            {
                // Only objects holding a SphereCollider are changed, so other objects under the
                // track keep their layers; an object with two such colliders is simply set twice.
                SphereCollider[] trackParts = track.GetComponentsInChildren<SphereCollider>();
                foreach (SphereCollider part in trackParts)
                {
                    part.gameObject.layer = Layer_Settings_CS.Reinforce_Layer;
                }
            }
        }
    }
}
