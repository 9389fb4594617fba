/*
 * Serializable record of a login's id, game version, time and game name.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Security.Cryptography.X509Certificates;

namespace Zalritor
{
    [Serializable]
    class LoginData {
        public int id;
        public string gameVersion;
        public string time;
        public string game;
    } 
}
