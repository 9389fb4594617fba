/*
 * Receives State snapshots for one Player and stores them while GameManager is recording. Each
 * snapshot is also written to the debug console, together with a line drawn to the aim point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Synua.Core;
using Synua.Core.SOA;

namespace Zalritor
{
    [RequireComponent(typeof(Player))]
    public class RecPlayer : MonoBehaviour
    {
        Player player;
        int prevFrame;
        bool isRecording => GameManager.s.isRecording;

        void Awake()
        {
            player = GetComponent<Player>();
        }

        List<State> states = new List<State>();

        public void addState(State state)
        {
            if (isRecording)
                states.Add(state);

            // The console is cleared on the first state of each new game frame, so it shows only
            // the current frame's states from all players.
            if(Game.s.cFrame != prevFrame)
            {
                Admin.s.clearConsole();
                prevFrame = Game.s.cFrame;
            }

            Vector3 pos = state.pos.ToVector3();
            Vector3 aimPos = state.aimPos.ToVector3();
            Vector3 vel = state.vel.ToVector3();
            Vector3 angVel = state.angVel.ToVector3();

            db.log("===========" + player.nickname + "==============");
            db.log("time: " + state.time);
            db.log("pos: " + pos);
            db.log("vel: " + (vel).magnitude);
            db.log("angVel: " + (angVel).magnitude);
            db.log("aimPos: " + aimPos);
            // Draws from the gun's current fire point to the recorded aim position.
            db.lineFollow(player.photonID, player.curEntity.gun.firePoint.position, aimPos);
            db.log("throttle: " + state.throttle);
            db.log("engineThrottle: " + state.engineThrottle);
            db.log("steer: " + state.steer);
            db.log("turboActive: " + state.turboActive);
        }
    }
}
