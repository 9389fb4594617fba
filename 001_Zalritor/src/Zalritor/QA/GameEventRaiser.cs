/*
 * QA hook: a scene object that announces the game's milestones (connected, joined, spawned, round
 * started...) by name to whoever listens to OnGameEvent, and keeps them in order in raised. The game
 * reaches it through s, which is null while no raiser is in the scene, so callers write s?.Raise...().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor.QA
{
    public class GameEventRaiser : MonoBehaviour
    {
        public static GameEventRaiser s;

        public event Action<string> OnGameEvent;
        public readonly List<string> raised = new List<string>();

        void Awake() { s = this; }
        void OnDestroy() { if (s == this) s = null; }

        void raise(string gameEvent)
        {
            raised.Add(gameEvent);
            OnGameEvent?.Invoke(gameEvent);
        }

        public void RaiseConnectedToMaster() => raise("ConnectedToMaster");
        public void RaiseDisconnected() => raise("Disconnected");
        public void RaiseJoinedRoom() => raise("JoinedRoom");
        public void RaiseLeftRoom() => raise("LeftRoom");
        public void RaiseLoggedIn() => raise("LoggedIn");
        public void RaiseGarageReady() => raise("GarageReady");
        public void RaiseSpawned() => raise("Spawned");
        public void RaiseFlagGrabbed() => raise("FlagGrabbed");
        public void RaiseRoundStarted() => raise("RoundStarted");
        public void RaiseResultsShown() => raise("ResultsShown");
        public void RaiseRoundEnded() => raise("RoundEnded");
    }
}
