/*
 * Marks a team's base and, in Awake, registers it as the static red or blue base according to
 * teamName. A later base of the same team replaces the earlier one. It exposes its own position
 * and the position and rotation of its spawn transform.
 */
using UnityEngine;
using TeamName = Zalritor.TeamName;

namespace Zalritor
{
    public class Base : MonoBehaviour
    {

        public TeamName teamName;

        public static Base red;
        public static Base blue;

        public Transform spawnTF;
        public GameObject triggerObj;

        [System.NonSerialized] public Transform tf;
		public Vector3 pos { get { return tf.position; } } // Script compatible (all others in entites are lower-case first letter)
		public Vector3 spawnPos { get { return spawnTF.position; } }
		public Quaternion spawnRot { get { return spawnTF.rotation; } }

		void Awake()
		{
            tf = transform;
			if (teamName == TeamName.Red) { red = this; } else if (teamName == TeamName.Blue) { blue = this; }
		}
    }

}
