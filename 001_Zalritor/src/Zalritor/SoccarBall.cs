/*
 * Runs the match ball as a singleton. FixedUpdate keeps it free only in the Battle state, blends
 * in network corrections from updatePhysics, syncs the last toucher through the Photon room
 * property "SoccarBallToucher", and calls hitGoal when the ball passes ±goalZ. hitGoal credits the
 * opposite team's last toucher, locks the ball at its start position and schedules resetGoalRound,
 * which unlocks it, clears touch state, sends the cars back and raises onNextRound.
 */
using UnityEngine;
using System.Linq;
using System;

namespace Zalritor {
	[RequireComponent(typeof(AudioSource))]
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(SphereCollider))]
	public class SoccarBall : MonoBehaviour {
		
		public static SoccarBall s;

		// Global variables, set from inspector
		public GameObject[] explodePrefabs;
		public AudioClip[] bounceSounds;

		// Instance variables
		AudioSource asrc;
		float hitGoalTime;


		/// <summary>
		/// The scorer of a goal is the last toucher from the team opposite the goal's color.
		/// </summary>
		Player lastTouchedByRed;
		Player lastTouchedByBlue;
		Vector3 startPos;
		/// <summary>
		/// While true, FixedUpdate skips the room-property toucher sync.
		/// </summary>
		bool lastTouchedByBot;
		bool invokingResetGoalRound;
		int cRound;

		// --Public Fields--
		public Transform tf { get; private set; }
		public SphereCollider col { get; private set; }
		public Vector3 hitGoalPos { get; private set; }
		public Vector3 futureBouncePos { get; private set; }
		public Player lastTouchedBy { get; set; }
		public Rigidbody rb { get; private set; }
		public bool inGoalMode { get; private set; }

		/// <summary>
		/// The empty default delegates let these events be raised without a null check.
		/// </summary>
		public event System.Action onGoal = delegate () { };
		public event System.Action onNextRound = delegate () { };

		public float scoreTimeDur = 5;
		/// <summary>
		/// Goal lines sit at z = -goalZ (Red) and z = +goalZ (Blue).
		/// </summary>
		public float goalZ = 209;
		public float lerpRate = 1;
		/// <summary>
		/// Network target position; Vector3.zero means no correction is pending.
		/// </summary>
		Vector3 updatePos = Vector3.zero;
		/// <summary>
		/// Remote updates that arrive within 1 s of this time are ignored.
		/// </summary>
		float timeOfClientTouchReport = 0;
		int cFixedUpdate = 0;

		void Awake () {
			s = this; // assign singleton property

			asrc = GetComponent<AudioSource>();
			rb = GetComponent<Rigidbody>();
			tf = transform;
			col = GetComponent<SphereCollider>();
			// Goal locks and round resets return the ball to this position.
			startPos = tf.position;
		}

		public void hitClosestGoal () {
            // Chooses the goal by half: z of 0 or more counts for Blue.
            if (tf.position.z >= 0)
            {
				hitGoal(TeamName.Blue);
			}
			else
            {
				hitGoal(TeamName.Red);
			}
				
		}

		/// <summary>
		/// Ignored in Results and while already in goal mode, so each goal counts once until
		/// resetGoalRound clears the mode; goalPos defaults to the ball's position.
		/// </summary>
		public void hitGoal (TeamName goalColor, Vector3? goalPos = null) {
			print("hitGoal: " + goalColor.ToString());
			print("Game.s.gameState=" + Game.s.gameState.ToString());

			if (Game.s.gameState == GameState.Results) {
				return;
			}

			print("inGoalMode=" + inGoalMode.ToString());

			if (inGoalMode) {
				return;
			}
			if (goalPos == null) {
				goalPos = tf.position;
			}
			hitGoalPos = (Vector3)goalPos;
			inGoalMode = true;
			startInvokeResetGoalRound();

			onGoal();

			// Record the time of the event
			hitGoalTime = Time.time;
            print("EXPLODE!  hitGoal: " + goalColor.ToString());
            Instantiate( explodePrefabs[0], tf.position, Quaternion.identity);

			if (Game.isSinglePlayer) {
				Game.s.startGameState(GameState.GoalWon);
			} else {
				// Example: hitGoal(Red) credits lastTouchedByBlue.
				Player goalScorer = goalColor == TeamName.Red ? lastTouchedByBlue : lastTouchedByRed;
				if (goalScorer && goalScorer.isBot) {
					BotManager.s.goalWon(goalScorer.curEntity);
				} else if (BotManager.s.isActive && goalScorer == null) {
					// Bot match with player holding ball on own goal lien
					Game.s.addTeamGoal(Game.s.client.teamNameEnum, null);
				} else if (goalScorer == null || (goalScorer != null && !goalScorer.isClient)) {
                    if (lastTouchedBy && lastTouchedBy.isClient)
                    {
						Game.s.client.netPlayer.goalLose();
					}
				} else if (goalScorer && goalScorer.isClient) {
					Game.s.client.netPlayer.goalWon();
				}
			}

			// Locked last, so the explosion above spawns where the ball crossed the line.
			lockBall();
		}

		/// <summary>
		/// Kinematic keeps the ball still until resetGoalRound, or FixedUpdate in Battle, turns
		/// that off.
		/// </summary>
		void lockBall () {
			rb.linearVelocity = Vector3.zero;
			tf.position = startPos;
			rb.position = tf.position;
			rb.isKinematic = true;
		}

		public void startInvokeResetGoalRound () {
			// The flag keeps only one reset pending at a time.
			if (!invokingResetGoalRound) {
				invokingResetGoalRound = true;
				print("invokingResetGoalRound in: " + scoreTimeDur.ToString() + " secs");
				Invoke("resetGoalRound", scoreTimeDur);
			} else {
				print("Already invokingResetGoalRound");
			}
		}

		public void resetGoalRound () {
			cRound++;
			print("SoccarBall: resetGoalRound! " + cRound.ToString());
			invokingResetGoalRound = false;
			inGoalMode = false;
			rb.isKinematic = false;
			tf.position = startPos;
			rb.linearVelocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			lastTouchedBy = null;
			lastTouchedByBlue = null;
			lastTouchedByRed = null;
			updatePos = Vector3.zero;

			// This sets cars back on track
			if (Game.s.hasClient) {
				// Cars return to the track only when a client exists.
				Game.s.client.drivingCar.beginNextSoccarRound();
				foreach (Player player in BotManager.s.bots) {
					player.drivingCar.beginNextSoccarRound();
				}
			}
			print("Game.s.otherPlayers.Count = " + Game.s.otherPlayers.Count.ToString());
			// Begin Countdown
			if (cRound > 1 || Game.isSinglePlayer || PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount == 1) {
				// Because && binds tighter than ||, the countdown runs after the first reset, in
				// single player, or in a room holding one player.
				GameManager.s.startCountdownToNextCarRound();
			}
			onNextRound();

		}

		void OnCollisionExit (Collision collision) {
            if (BotManager.s.isActive)
            {
				predictBall(5);
			}

            Rigidbody rigid = collision.rigidbody;
            // Example: a relative speed of 50 gives vol 0.5, and with five clips the index is
            // round(4 × 0.5) = 2; speeds under 20 play no sound.
            float vol = Mathf.Clamp01(collision.relativeVelocity.magnitude / 100f);

            if (vol >= 0.2f)
            {
                int soundIndex = Mathf.RoundToInt((bounceSounds.Length - 1) * vol);
                asrc.PlayOneShot(bounceSounds[soundIndex], vol);
            }


            Player toucher = null;
            // Only contacts with a rigidbody count as touches, and that body is expected to carry
            // a PlayerEntity.
            if (rigid)
            {
                toucher = rigid.GetComponent<PlayerEntity>().player;

                if (toucher.isClient)
                {
                    lastTouchedBy = toucher;
                    reportClientTouch();
                }
                else if (toucher.isBot)
                {
                    reportBotTouch(toucher);
                }
            }
        }

	

		public void reportBotTouch (Player bot) {
			assignToucher(bot);
		}

        /// <summary>
        /// Counts a hit from the client's bullet as a client touch.
        /// </summary>
        public void clientBulletHit()
        {
			reportClientTouch();
        }

		/// <summary>
		/// Starts the 1-second window in which updatePhysics ignores remote state, and in
		/// multiplayer sends the ball state through the client's netPlayer.
		/// </summary>
		public void reportClientTouch () {
			timeOfClientTouchReport = Time.time;
			assignToucher(Game.s.client);
			if (Game.isMultiplayer) {
				Game.s.client.netPlayer.touchBall(rb.linearVelocity, rb.angularVelocity, rb.position);
			}
		}

		/// <summary>
		/// Players on neither team update only lastTouchedBy.
		/// </summary>
		public void assignToucher (Player touchedBy) {
			lastTouchedBy = touchedBy;
			if (touchedBy.teamNameEnum == TeamName.Red) {
				lastTouchedByRed = touchedBy;
			} else if (touchedBy.teamNameEnum == TeamName.Blue) {
				lastTouchedByBlue = touchedBy;
			}
			lastTouchedByBot = lastTouchedBy.isBot;

			// The master client publishes the toucher only when the room property already exists.
			if (PhotonNetwork.isMasterClient && PhotonNetwork.room.CustomProperties["SoccarBallToucher"] != null) {
				GameManager.s.setMyRoomProp("SoccarBallToucher", touchedBy.photonID);
			}
		}

		/// <summary>
		/// Steps velocity forward with gravity and damping; fixedDeltaTime 0.02 and skipFrames 4
		/// give steps of 0.08, so projectTime 4 gives 50 steps.
		/// </summary>
		Vector3 predictBall (float projectTime, int skipFrames = 4) {
			float stepSize = Time.fixedDeltaTime * skipFrames;
			if (projectTime < stepSize/2) {
				db.p("projectTime is not greater than stepSize/2 : " + (stepSize/2).ToString());
				return rb.position;
			}
			int numSteps = Mathf.RoundToInt(projectTime / stepSize);
			Vector3 curPos = rb.position;
			Vector3 lastPos = curPos;
			Vector3 v = rb.linearVelocity;
			float drag = rb.linearDamping;
			float curPredictDuration = 0;
			for (int iteration = 0; iteration < numSteps; ++iteration) {
				v += Physics.gravity * stepSize;

				// Linear damping is approximated by scaling velocity by 1 - step × drag each step.
				v *= (1 - stepSize * drag);
				curPos += v * stepSize;

				// Keeps the simulated centre at least one radius above y = 0.
				if (curPos.y < col.radius) {
					curPos = curPos.newY(col.radius);
				}
				RaycastHit hit;
				float distToMove = (lastPos - curPos).magnitude;

				// Sweeps the sphere along the step on the Ground and Default layers; the first hit
				// records futureBouncePos and ends the loop.
				if (Physics.SphereCast(
					new Ray(lastPos, (curPos - lastPos).normalized), 
					col.radius, 
					out hit, 
					distToMove,
					1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Default")))
				{

					v = Vector3.Reflect(v, hit.normal);				
					futureBouncePos = hit.point;
					break;
				}
				curPredictDuration += stepSize;
				lastPos = curPos;
			}
			return curPos;
		}

		void stayAboveGround () {
			if (rb.position.y < col.radius) {
				rb.position = rb.position.newY(col.radius);
			}
		}

		/// <summary>
		/// Outside Battle the ball is locked instead of updated.
		/// </summary>
		public void updatePhysics (Vector3 vel, Vector3 angVel, Vector3 pos, float latency) {
			if (Game.s.gameState == GameState.Battle) {
				rb.isKinematic = false;
			} else {
				lockBall();
				return;
			}
			// Within 1 s of the client's own touch, local physics wins and pending corrections are
			// dropped.
			if (Time.time - timeOfClientTouchReport < 1) {
                updatePos = Vector3.zero;
				return;
			}

			rb.linearVelocity = vel;
			rb.angularVelocity = angVel;
			updatePos = pos;
		}

		void FixedUpdate () {
			if (Game.s.gameState == GameState.Battle) {
				rb.isKinematic = false;
			} else {
				lockBall();
				return;
			}
			cFixedUpdate++;

			// The target is moved on by the current velocity; more than 100 units off snaps,
			// otherwise the ball lerps by lerpRate × dt, for example 1 × 0.02 = 2% per step.
			if (updatePos != Vector3.zero) {
				updatePos += rb.linearVelocity * Time.fixedDeltaTime;	// the touch position rolls on as the toucher's ball does
				if ((updatePos - rb.position).magnitude > 100 ) {	// Force if it's far off
					db.p("forcing pos");
					rb.position = updatePos;
				} else {
					rb.position = Vector3.Lerp(rb.position, updatePos, lerpRate * Time.fixedDeltaTime);
				}
			}

			if (!lastTouchedByBot) {
				// Runs every 10th physics step.
				if ( (cFixedUpdate % 10) == 0) { // Interval
					if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties["SoccarBallToucher"] != null) {
						int photonID = (int)PhotonNetwork.room.CustomProperties["SoccarBallToucher"];
						if (photonID != 0) {
							// This client owns the touch, so it stops correcting and sends its
							// ball state to the others.
							if (photonID == Game.s.client.photonID) { // Client NetPlayer is told to touch ball
								updatePos = Vector3.zero;
								Game.s.client.netPlayer.photonView.RPC("RPCUpdateBallAccordingToMasterToucher", PhotonTargets.Others, rb.linearVelocity, rb.angularVelocity, rb.position);
							} else {	// NetPlayer not controlling ball.  Update ball hit status:
								Player curBallToucher = Game.s.getPlayerWithPhotonID(photonID);
								if (curBallToucher == null) {
									db.p("toucherPhotonID doesn't exist:" + photonID.ToString());
								} else {
									if (lastTouchedBy != curBallToucher) {
										assignToucher(curBallToucher);
									}		
								}
							}
						}
					}
				}
			}

			stayAboveGround(); // Make sure the ball doesn't fall thru the ground.  This is a solution to that problem.
			
			// Test pavement
			if (cFixedUpdate % 8 == 0) {	// Save some cycles by skipping raycasts every N cycles

				// Runs every 8th physics step; on a Ground hit the ball is placed one radius back
				// from the hit point toward startCast.
				RaycastHit hit;
				
				// Does the ray intersect any objects excluding the player layer
				Vector3 startCast = Vector3.up;
				if (Physics.Raycast(startCast, tf.position, out hit, (tf.position-startCast).magnitude, 1<< LayerMask.NameToLayer("Ground"))) {
					tf.position = hit.point + ((startCast - tf.position).normalized * col.radius);
					db.p("Out of bounds!  Hit: " + hit.collider.gameObject.name);
				} 
			
			}	
			
			

            // The check repeats each step, but the guards in hitGoal absorb the repeats; remote
            // non-bot touchers trigger nothing here.
            if (tf.position.z <= -goalZ)
            {
				if (lastTouchedBy == null || lastTouchedBy.isBot || lastTouchedBy.isClient)
				{
					hitGoal(TeamName.Red);
				}

            }
            else if (tf.position.z >= goalZ)
            {
				if (lastTouchedBy == null || lastTouchedBy.isBot || lastTouchedBy.isClient)
				{
					hitGoal(TeamName.Blue);
				}
			
            }
        }
	}
}
