/*
 * Moves a car along a chain of waypoints each physics step, either by pushing a Rigidbody or by
 * translating the transform directly. teleportTo or assignGoal sets the goal. Once the car is
 * within reachedGoalDist, the goal moves to that waypoint's first connection point. getEaten
 * freezes the car until revive picks the nearest waypoint as its new goal.
 */
using UnityEngine;

namespace HoleIO
{
	public class Driver : MonoBehaviour {
		private bool isAlive = true;
		public DriverSettings settings;

		private float throttle;
		private Waypoint curGoal;
		private Transform tf;
		private Rigidbody rb;
		private bool useRB;

		void Awake() {
			tf = transform;
			// The Rigidbody is looked up only when useRB is true, and FixedUpdate's physics branch
			// depends on that reference.
			if (useRB) { rb = GetComponent<Rigidbody> (); }
		}

		void Start () {
			if (useRB) {
				gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}

		public void teleportTo(Waypoint waypoint) {
			assignGoal (waypoint);
			tf.position = waypoint.transform.position;
			// The car faces the waypoint's first connection point, so the waypoint needs at least
			// one entry in connectionPoints.
			tf.LookAt (waypoint.connectionPoints[0].transform.position);
		}
			
		public void assignGoal(Waypoint waypoint) {
			curGoal = waypoint;
		}

		/// <summary>
		/// Scans every registered waypoint by squared distance and returns null when the list is
		/// empty, in which case FixedUpdate stops moving the car.
		/// </summary>
		Waypoint getClosestWaypoint(Vector3 pos) {
			float minDistSqr = float.PositiveInfinity;
			Waypoint closest = null;

			for (int i = 0; i < WaypointManager.waypoints.Count; i++) {
				float distSqr = (pos - WaypointManager.waypoints[i].transform.position).sqrMagnitude;
				if (distSqr < minDistSqr) { minDistSqr = distSqr; closest = WaypointManager.waypoints[i]; }
			}

			return closest;
		}

		public void getEaten() {
			isAlive = false;
		}

		public void revive() {
			isAlive = true;
			assignGoal (getClosestWaypoint(tf.position));
		}

		void FixedUpdate () {
			if (!isAlive) { return; }
			
            if (!curGoal) { return; }

			float goalDist = Vector3.Distance (tf.position, curGoal.transform.position);

			if (goalDist < settings.reachedGoalDist) {
				assignGoal (curGoal.connectionPoints [0]);	
			}

			// Braking applies only while throttle is above 0.25; otherwise throttle climbs toward
			// 1. With accel 0.2, each braking step takes throttle from 1.0 to 0.95.
			if (goalDist < settings.brakingDist && throttle > 0.25f) {
				throttle -= settings.accel / 4;	
			} else if (throttle < 1) { throttle += settings.accel; }


			if (useRB) {
				rb.isKinematic = false;
				rb.AddForce (tf.forward * settings.speed * throttle, ForceMode.Acceleration);
				// Velocity loses 2% each step and is then raised to at least 2 in its current
				// direction. A body at exactly zero velocity stays at zero, because its normalized
				// vector is zero.
				rb.linearVelocity = rb.linearVelocity * 0.98f;
				float minspeed = 2;
				if (rb.linearVelocity.magnitude < minspeed) {
					rb.linearVelocity = rb.linearVelocity.normalized * minspeed;
				}
			} else {
				// Without a Rigidbody, speed times throttle is a distance moved along local
				// forward on every physics step.
				tf.Translate (0, 0, settings.speed * throttle);
			}
			tf.TurnToward (curGoal.transform.position, settings.steer * 0.1f);
		}
	}

}
