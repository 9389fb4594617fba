/*
 * Mouse look for the soldier: "Mouse X" turns the body about the vertical axis, "Mouse Y" pitches the
 * camera (it keeps the body's heading), held between minimumX and maximumX degrees. Init takes the body whose facing it starts from;
 * reset starts over from the body's current facing with a level camera (after a respawn).
 */
using UnityEngine;

namespace Zalritor
{
    [System.Serializable]
    public class mgMouseLook
    {
        public float XSensitivity = 2f, YSensitivity = 2f;
        public float minimumX = -80f, maximumX = 80f;

        Transform character;
        float yaw, pitch;

        public void Init(Transform character)
        {
            this.character = character;
            reset();
        }

        public void reset()
        {
            yaw = character ? character.eulerAngles.y : 0f;
            pitch = 0f;
        }

        public void LookRotation(Transform character, Transform camera)
        {
            yaw += Input.GetAxis("Mouse X") * XSensitivity;
            pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * YSensitivity, minimumX, maximumX);
            character.rotation = Quaternion.Euler(new Vector3(0f, yaw, 0f));
            camera.rotation = Quaternion.Euler(new Vector3(pitch, yaw, 0f));
        }
    }
}
