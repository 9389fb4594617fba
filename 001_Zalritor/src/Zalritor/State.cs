/*
 * One recorded network snapshot of a car (mgNetPlayer → RecPlayer): server time in ms, pose and
 * motion as plain Vec3 (rot holds Euler angles), the aim point and the driver's inputs.
 */
namespace Zalritor
{
    [System.Serializable]
    public class State
    {
        public int time;
        public Vec3 pos, rot, vel, angVel, aimPos;
        public float throttle, engineThrottle, steer;
        public bool turboActive;
    }
}
