/*
 * Drives a computer-controlled vehicle each physics step by choosing a world-space target point
 * and turning it into throttle and steer on the attached mgCar. Start caches components and
 * destroys this behaviour on non-bot players, and fixStepBot is then called from outside once per
 * step. Race bots aim at the current path point, while other bots pick an Intention and, for
 * AttackClient, move through GetInFront, ShootAt and ReturnToBase modes around the client. Jets
 * also add raycast terrain evasion, spacing from other bots and nose lift, all through the
 * persistent tempOffsetTargetPos. The intend methods and trigger callbacks change the intent
 * between steps.
 */
using UnityEngine;

namespace Zalritor {
	public class BotBrain : MonoBehaviour {
		/// <summary>
		/// Accumulated evasion offset that carries over between steps: raycasts push it, it decays
		/// by dampRate each step, and it is added to the jet's target point.
		/// </summary>
		private Vector3 tempOffsetTargetPos = Vector3.zero;
		public float respawnDelay = 2f;
		public float speedCoef = 1f;
		public float steerCoef = 10f;
		public float distToEnemySteerCoef = 0.005f;
		public float slowOnTurnsCoef = 1.2f;
		public float getInFrontMinDist = 5f;
		public float staggerInFrontPos = 15;
		public float speedToDistScaleCoef = 0.25f;
		public float lerpToBotTargetRate = 1;
		[Range( 0.1f, 1 )]
		public float minThrottleOnTurns = 0.25f;
		[Range( 0, 1 )]
		public float extraBotFriction;

		public bool onlyShootInViewOfClient;
		public float offsetYDistCoef;

		[Header( "Shooting" )]

		public float fireDist = 2000;
		public int shootBuildingFreq = 10;
		public int shootPlayerFreq = 20;
		public float aimOffsetY = 1;
		public float badAim = 10;
		public float bulletVelocityCoef = .5f;
		public float minAnger = 5;

		[Space(10)]
		[Header("Aircraft")]
		public float minDistToOtherBots = 1000f;

		public float evadeOtherBotsRate = 1f;

		public float getUnderClientRate = .05f;

		public float raycastDelay = 1;
		public float scanDist = 1000f;
		public float collisionRaycastPanic = 5;
		public float evadeSpeedH = 1;
		public float evadeSpeedV = 1;
		public float jetLiftNoseOnTurnsCoef = 1;
		public float jetTiltAgainstGravX = .15f;
		public float dogfightLerpYrate = 2;
		public float dampRate = 1;

		[Header("Hover-Attack Buildings")]
		public float magnetTargetRange = 150f;
		public float magnetTargetForce = 100f;
		public float magnetTargetAltitude = 150f;

		public enum IntentMode {
			None,
			GetInFront,
			ShootAt,
			ReturnToBase
		}

		public enum Intention {
			None,
			CaptureFlag,
			AttackClient,
			AttackVictimHomes,
			AttackVictims,
			Kamikaze,
			WaitForPassenger,
			FlyAway,
			FlyStraight
		}

		[Header( "--------------------------------- Ignore In Inspector ---------------------------------" )]

		public NavBot navBot;
		public bool hasNavBot;
		public Vector3 botTargetPos;
		public int cStuckframes;

		public int id;

		public int cFrame;
		public float anger;
		public Player player;
		public Intention intent;
		public IntentMode intentMode;

		public float collisionPanic;
		public float distToAimTarget, distToEnemy;
		private float permaAnger;
		/// <summary>
		/// Set whenever FlyAway starts.
		/// </summary>
		private float startFlyAwayTime = -9999f;
		public Vector3 flyAwayGoalPos;

		/// <summary>
		/// Within this class, intendThrottle is set to 1 on every full step, so throttle is then
		/// reduced only by the amount of steering.
		/// </summary>
		private float timeOfLastRaycast = 0f, intendThrottle, jetLiftNoseOnTurnsCurrent;
		private float baseThrottleCoef;
		[HideInInspector]
		public bool withinTargetMagnetRange = false;

		/// <summary>
		/// Used in AttackClient's GetInFront mode under Capture the Flag: beyond this distance from
		/// the home base, the bot switches to ReturnToBase.
		/// </summary>
		private float maxDistToBase;
		private bool approachingFlag;

		private int layerMask;
		private mgCar car;
		private Rigidbody rb;
		private Transform tf;
		private Game g;

		// Use this for initialization
		void Start () {

			g = Game.s;

			player = GetComponent<Player>();
			if (player == null || !player.isBot) {
				// Only bot players keep this brain, so every later method can assume player.isBot.
				Destroy(this);
				return;
			}

			car = GetComponent<mgCar>(); 
			if (car) {
				tf = car.tf;
				rb = car.rb;

				//load upgrades
				if (!Game.isSinglePlayer && g.client) {
					if (g.client.netPlayer.photonView.owner.CustomProperties["upgrades"] != null) {
						car.assignUpgrades(phpLogin.getUpgradesList((string)g.client.netPlayer.photonView.owner.CustomProperties["upgrades"] ) );
					}
				}

			} else {
				tf = transform;
				rb = GetComponent<Rigidbody>();
			}

			// A child named NavBot is optional, and when present its desiredSteer replaces the
			// client-seeking steer in fixStepBot.
			Transform nBot = tf.Find("NavBot") ;
			if (nBot) {
				GameObject nbotGO = nBot.gameObject;
				nbotGO.SetActive(true);
				navBot = nbotGO.GetComponent<NavBot>();
				if (navBot.waitForExplicitAssign)
					navBot.assignTarget( g.client.curEntity );
				hasNavBot = true;
			}

			int groundLayer = 1 << LayerMask.NameToLayer( "Ground" );
			int defaultLayer = 1 << LayerMask.NameToLayer( "Default" );
			
			layerMask = groundLayer | defaultLayer;

			// Starting the frame counter at id gives each bot a different cFrame, which also tags
			// its debug rays.
			cFrame = id;

			maxDistToBase = g.distBetweenBases * 1.25f;
		}

		/// <summary>
		/// Clears the runway state so the carrier trigger can take effect again at once, without
		/// waiting out the 4 second lockout.
		/// </summary>
		public void revive() {
			timeExitedRunway = 0;
			isOnRunway = false;
		}

		public void fixStepBot() {
			if (g == null) return;

			if (tf == null) return;
			if (intent == Intention.AttackClient) {
				if (!g.hasClient) return;
			}

			if (!player.curEntity.isAlive) return;

			cFrame++;
			if (permaAnger > 0) {
				anger = permaAnger;
			} else {
				// Without permaAnger, anger decays by 1% per step, so after 100 steps about 37% is
				// left.
				anger *= .99f;
			}

			if (g.gameState == GameState.Results) {
				// On the results screen the body is frozen and no input is written. The early
				// return comes before the unfreeze, so normal play releases the constraints again
				// on the next step.
				rb.constraints = RigidbodyConstraints.FreezeAll;
				return;
			} else {
				rb.constraints = RigidbodyConstraints.None;
			}

			//bot.intelligence
			if (car == null) return;

			if (intent == Intention.WaitForPassenger) {
				rb.constraints = RigidbodyConstraints.FreezeAll;
				car.startFreezeMode();
				return;
			}
			intendThrottle = 1;
			
			withinTargetMagnetRange = false;

			distToAimTarget = Vector3.Distance(tf.position, botTargetPos);
			// Stuck check: a body counts as stuck on a step when it has throttle but its speed is
			// below 2 and its angular speed squared is below 2. After 300 such steps in a row, a
			// race bot is put back on the track and any other bot takes 100 suicide damage. Race
			// bots are checked only after more than 3 paths have been met on the current lap.
			if (!car.isRaceBot || car.cPathsMetCurLap>3) {

				if (car.throttle != 0) {
					if (rb.linearVelocity.sqrMagnitude < 4) {
						if (rb.angularVelocity.sqrMagnitude < 2) {
							cStuckframes++;
							if (cStuckframes > 300) {
								cStuckframes = 0;
								if (car.isRaceBot) {
									car.resetToTrack();
								} else {
									car.addHealth( -100, PlayerEntity.InjuryCause.Suicide );
								}
								
							}
						} else
							cStuckframes = 0;
					} else
						cStuckframes = 0;
				} else
					cStuckframes = 0;
			}

			if (car.isRaceBot) {

				// Difficulty scales with unlockLevel by 5% per level, capped at 25% from level 5
				// up. For example, a base throttleCoef of 1 at level 3 gives 1.15. The base is
				// captured only while it is zero, so repeated steps don't compound, and the result
				// is kept within 0.8 to 1.2.
				float bonusAiSpeed = (1+ g.unlockLevel*.05f);
				if (bonusAiSpeed > 1+.25f)  bonusAiSpeed = 1+.25f;
				if (baseThrottleCoef == 0)  baseThrottleCoef = car.throttleCoef;
				car.throttleCoef = baseThrottleCoef * bonusAiSpeed;
				if (car.throttleCoef < .8f)  car.throttleCoef = .8f;
				if (car.throttleCoef > 1.2f)  car.throttleCoef = 1.2f;
				
				if (Paths.s.points.Count > 0) {

					botTargetPos = Paths.s.points[car.goalPathNum].position;
				}
			} else {

				if (intent == Intention.None) {
					decideIntent();
				}

				if (intent == Intention.CaptureFlag) {
					if (!car.flagAttached) {
						botTargetPos = car.targetFlag.gameObject.transform.position + Vector3.up * 10;
					} else {
						botTargetPos = car.homeBase.pos + Vector3.up * 100;   //target at y 100
					}

				} else 	if (intent == Intention.AttackClient) {
					if (Game.playMode == PlayMode.Defend) {
						if (car.health > 90 && permaAnger == 0) {
							intent = Intention.None;
							intentMode = IntentMode.None;
						}
					}
					switch (intentMode) {
					case IntentMode.GetInFront:
						// Aims ahead of the client in proportion to its speed: at curVelMag 20
						// with getInFrontMinDist 5, the point is 105 units ahead. The sideways
						// stagger uses integer division: with 4 bots, id 0 is offset by -2 × 15 =
						// -30 along the client's right axis.
						botTargetPos = g.client.tf.position + g.client.tf.forward * getInFrontMinDist * ((g.client.curEntity.curVelMag + 1));
						if (staggerInFrontPos != 0)
							botTargetPos += g.client.tf.right * ((id - BotManager.s.totalBots / 2) * staggerInFrontPos);
						botTargetPos.y = g.client.tf.position.y + 20; //target above player
						// Shooting starts once the bot is hurt below 80 health or within 800 units
						// of its aim point. Otherwise, Capture the Flag can send it home and
						// Defend mode hands it to AttackVictimHomes.
						if (car.health < 80 || distToAimTarget < 800) {
							intentMode = IntentMode.ShootAt;
						} else if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
							if (Vector3.Distance(tf.position, car.homeBase.pos) > maxDistToBase) {
								intentMode = IntentMode.ReturnToBase;
							}
						} else if (Game.playMode == PlayMode.Defend) {
							intent = Intention.AttackVictimHomes;
							intentMode = IntentMode.ShootAt;
						}
						break;
					case IntentMode.ShootAt:
						// Aims at the client's own height, with a lead of only 10% of its speed:
						// at speed 20 with a distance of 5, that is 15 units ahead.
						botTargetPos = g.client.tf.position + g.client.tf.forward * getInFrontMinDist * (1 + g.client.curEntity.curVelMag*.1f);
						botTargetPos.y = g.client.tf.position.y; //target right on player
						break;
					case IntentMode.ReturnToBase:
						botTargetPos = car.homeBase.pos + Vector3.up * 200;
						if (Vector3.Distance(tf.position, car.homeBase.pos) < 600) {
							decideIntent();

						}
						break;
					}

				}
				if (car.pentityType == PentityType.Jet) {
					// Eases the target height toward the bot's own, so climbs and dives are spread
					// over several steps.
					botTargetPos.y = Mathf.Lerp( tf.position.y, botTargetPos.y, Time.deltaTime*dogfightLerpYrate );
					if (intent != Intention.FlyAway && intent != Intention.FlyStraight) {
						if (intent != Intention.AttackVictimHomes || !withinTargetMagnetRange) {
							Vector3 v = (botTargetPos - tf.position).normalized;
							// A target 100 units straight ahead along the same direction keeps
							// steering bounded and gives the offsets below a fixed scale.
							botTargetPos = v*100 + tf.position;  //don't stear inftly

							//try raycast to avoid collision
							float deltaTimeRaycast = Time.time - timeOfLastRaycast;

							// A larger evasion offset raises panic. With collisionPanic 5, an
							// offset of 20 gives 0.1, which disables bot spacing below, and an
							// offset of 4 gives 0.02, which disables shadowing under the client.
							// Panic is also added to the time since the last raycast, so terrain
							// scans come sooner.
							collisionPanic = tempOffsetTargetPos.magnitude*.001f*collisionRaycastPanic;

							bool needContinueCheck = false;
							if (deltaTimeRaycast + collisionPanic > raycastDelay) {
								needContinueCheck = true;
							}


							if (intent == Intention.CaptureFlag) {
								// Within 700 units of a flag not yet carried, terrain scans stop
								// and steering is later multiplied by 9 for a tight approach.
								if (!car.flagAttached && Vector3.Distance( tf.position, car.targetFlag.gameObject.transform.position ) < 700) {
									needContinueCheck = false;
									approachingFlag = true;
								} else {
									approachingFlag = false;
								}
							}

							if (needContinueCheck) {
								timeOfLastRaycast = Time.time;
								RaycastHit hit;

								// Probes slightly downward ahead. Hits on either base's hierarchy
								// are ignored, so the bot does not climb away from base geometry.
								Vector3 hitVecDir = (tf.forward + Vector3.down/4).normalized;
								Ray ray = new Ray(tf.position, hitVecDir );
								float distN = 0;
								if (Physics.Raycast( ray, out hit, scanDist, layerMask ) &&
								    hit.collider) {
									if (hit.collider.transform.root.gameObject != Base.blue.gameObject &&
									    hit.collider.transform.root.gameObject != Base.red.gameObject) {

										distN = Vector3.Distance( tf.position, hit.point );
										// The upward push grows as the hit gets closer: with
										// scanDist 1000, a hit at 400 and evadeSpeedV 1, the push
										// is 1000 × 600 × 0.00001 = 6 units.
										tempOffsetTargetPos += Vector3.up * scanDist * (scanDist - distN) * evadeSpeedV * .00001f;

										if (BotManager.s.dbMode) {
											db.line( tf.position, hit.point, .1f, "" );
										}
									}
								}
								if (distN > 0) {
									// The sideways push is added along the bot's right axis while
									// keeping the y value that was just set, so horizontal and
									// vertical evasion stay independent. A hit at 400 gives up to
									// ±60 units.
									float offsetCoef = getBestTurnDir( distN ) * evadeSpeedH * .0001f;

									float lastY = tempOffsetTargetPos.y;
									tempOffsetTargetPos += tf.right * offsetCoef;
									tempOffsetTargetPos.y = lastY;
								}
							}

							if (collisionPanic < .1f) {
								//try to act as ai traffic control; evade other bots

								Transform botTfClosest = null;
								float closeRange2 = minDistToOtherBots* minDistToOtherBots;
								float currClosestRange2 = Mathf.Infinity;
								// Linear search for the nearest other bot by squared distance. The
								// push is used only when that bot is within minDistToOtherBots.
								foreach (Player bot in BotManager.s.bots) {

									if (bot!=player) {
									
										float dist2 = (bot.tf.position - tf.position).sqrMagnitude;
										if (dist2 < currClosestRange2) {
											botTfClosest = bot.tf;
											currClosestRange2 = dist2;
										}
									}
								}

								if (currClosestRange2 < closeRange2) {
									Vector3 negDir = (tf.position - botTfClosest.position).normalized;
									// The push grows with how far the squared distances fall
									// inside the limit, and it points away from the nearest bot
									// before ClampY0 is applied.
									Vector3 moreDot = negDir * ((closeRange2 - currClosestRange2) * evadeOtherBotsRate);
									botTargetPos += moreDot.ClampY0();

									if (BotManager.s.dbMode) {
										db.lineFollow( id, tf.position, botTargetPos, 25, "Safety " + id, Color.green );
										db.lineFollow( id * 10, tf.position, botTfClosest.position, 25, "Danger " + id, Color.red );
									}
								}
							}

							if (collisionPanic < 0.02f && g.hasClient) {
								float distUnderClientJet = g.client.tf.position.y - botTargetPos.y;

								// Replaces, rather than adds to, the offset's height, pulling the
								// jet toward the client's altitude at getUnderClientRate.
								tempOffsetTargetPos.y = distUnderClientJet * getUnderClientRate;
							}

							// With dampRate 1, the offset keeps 99% of its size per step, so
							// evasion fades unless scans keep renewing it.
							tempOffsetTargetPos *= (1f-dampRate*.01f);

							botTargetPos+= tempOffsetTargetPos;

							if (rb.useGravity) {
								tf.Rotate(new Vector3( -jetTiltAgainstGravX, 0, 0));
							}
							// Nose lift builds only while the jet is below its target and falling,
							// grows with how hard it steers, is capped at 0.5, and decays by 5%
							// each step. It both pitches the jet up and adds lift in proportion to
							// its mass.
							if (botTargetPos.y > tf.position.y && rb.linearVelocity.y < 0) {
								float steerAmount = Mathf.Abs( car.steer )* jetLiftNoseOnTurnsCoef;
								steerAmount = Mathf.Clamp( steerAmount, 0, jetLiftNoseOnTurnsCoef );
								jetLiftNoseOnTurnsCurrent += steerAmount * .03f;
								if (jetLiftNoseOnTurnsCurrent > .5f) jetLiftNoseOnTurnsCurrent = .5f;
							}
							jetLiftNoseOnTurnsCurrent *= .95f;
							if (jetLiftNoseOnTurnsCurrent > .001f) {
								tf.Rotate(new Vector3( -jetLiftNoseOnTurnsCurrent, 0, 0));
								Vector3 force = Vector3.up * jetLiftNoseOnTurnsCurrent * rb.mass * 100;
								rb.AddForce(force);
							}
						}
					}
				}
			} //end  else   not racebot

			Vector3 localTargetPos = tf.InverseTransformPoint( botTargetPos );

			// Gives a signed bearing to the target in the range -1 to 1 (0.5 means directly to the
			// right). Here it only lowers the throttle, because steer is set toward the client
			// below.
			float steer = Mathf.Atan2( localTargetPos.x, localTargetPos.z) / Mathf.PI;
			if (intendThrottle > 0) {
				// Example: with a bearing of 0.5 and slowOnTurnsCoef 1.2, the throttle is 1 - 0.06
				// = 0.94, never below minThrottleOnTurns.
				car.throttle = Mathf.Clamp( intendThrottle - Mathf.Abs( steer * slowOnTurnsCoef*.1f ), minThrottleOnTurns, Mathf.Infinity );
			} else {
				car.throttle = intendThrottle;
			}

			// Scales the throttle with the vehicle's size: a localScale.x of 4 with a coefficient
			// of 0.25 leaves the throttle unchanged.
			car.throttle *= speedCoef * (tf.localScale.x* speedToDistScaleCoef);


			// Damps only horizontal velocity, so extraBotFriction does not affect falling or
			// climbing.
			float decelCoeff =  (1f - extraBotFriction);

			try {
				car.rb.linearVelocity = new Vector3(car.rb.linearVelocity.x * decelCoeff,
					car.rb.linearVelocity.y, car.rb.linearVelocity.z * decelCoeff);
			} catch {
				print("OOPS!  Physics went bonkers!  Reseting!");
				car.rb.linearVelocity = Vector3.zero;
			}

			if (g.hasClient) {
				Vector3 seekPos = Game.s.client.tf.position;
				Vector3 localPos = tf.InverseTransformPoint( seekPos );
				
				float enemySteer = Mathf.Atan2( localPos.x, localPos.z) / Mathf.PI;
				// Steer is a full left or right toward the client, then made stronger with
				// distance: at 1000 units with a coefficient of 0.005, it is multiplied by 6 on
				// top of steerCoef.
				if (enemySteer > 0) {
					car.steer = 1;
				} else if (enemySteer < 0) {
					car.steer = -1;
				} else {
					car.steer = 0;
				}
				distToEnemy = Vector3.Distance( tf.position, Game.s.client.tf.position );
				
				car.steer *= steerCoef;
				car.steer *= 1 + distToEnemy * distToEnemySteerCoef;
				if (approachingFlag) {
					car.steer *= 9;
				}

				if (hasNavBot) {
					car.steer = navBot.desiredSteer;
				}

			}

			// A finished bot is held still regardless of the steps above.
			if (car.player.botIsFinished) {
				car.throttle = 0;
				car.steer = 0;
				car.turboActive = false;
			}
		}

		/// <summary>
		/// Returns a signed sideways push where positive means right. Its size is scanDist ×
		/// (scanDist - distance to the relevant hit), so closer obstacles push harder. With no side
		/// hits it keeps to the current steer direction. With both, it turns toward the farther
		/// hit. With one, it turns away from it.
		/// </summary>
		float getBestTurnDir (float distToCollisionForward) {
			Vector3 rightDir = (tf.forward + tf.right/5).normalized;
			Ray rightRay = new Ray(tf.position, rightDir );

			Vector3 leftDir = (tf.forward - tf.right/5).normalized;
			Ray leftRay = new Ray(tf.position, leftDir );
			RaycastHit hit;

			float rightDist = 0, leftDist = 0;
			bool rightFound = false, leftFound = false;
			if (Physics.Raycast( leftRay, out hit, scanDist, layerMask ) && hit.collider ) {
				if (BotManager.s.dbMode) {
					db.line( tf.position, hit.point, 1 , cFrame + "-L");
				}
				leftFound = true;
				leftDist = Vector3.Distance(tf.position, hit.point);
			}
			if (Physics.Raycast( rightRay, out hit, scanDist, layerMask ) && hit.collider ) {
				if (BotManager.s.dbMode) {
					db.line( tf.position, hit.point, 1 , cFrame + "-R");
				}
				rightFound = true;
				rightDist = Vector3.Distance(tf.position, hit.point);
			}
			if (!rightFound && !leftFound) {
				if (car.steer >= 0) { //default
					return scanDist*(scanDist - distToCollisionForward);
				} else {
					return -scanDist*(scanDist - distToCollisionForward);
				}
			} else if (rightFound && leftFound) {
				if (leftDist > rightDist) {
					return -scanDist*(scanDist - leftDist);
				} else {
					return scanDist*(scanDist - rightDist);
				}
			}  else if (rightFound) {
				return -scanDist*(scanDist - rightDist);
			} else if (leftFound) {
				return scanDist*(scanDist - leftDist);
			} else {
				print("OOPS!");
				return 0;
			}

		}

		/// <summary>
		/// Packs the current steer and the height gap to the target into a 2D value: steer × 200
		/// clamped to ±150, and the height difference × 10.
		/// </summary>
		public Vector2 getSteerVector(){
			if (car == null) return Vector2.zero;
			float x = Mathf.Clamp(car.steer*200, -150, 150);
			float y = (botTargetPos.y - tf.position.y)*10;
			return new Vector2(x,y);
		}

		/// <summary>
		/// Defend mode leaves the intent unset, so it is decided again on each step. Capture the
		/// Flag attacks the client with a permanent anger of 50.
		/// </summary>
		private void decideIntent() {
			if (Game.playMode == PlayMode.Defend) {
                //return for defense game mode
				return;
            }

            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                intendTargetClient(50f);
            } else {
                intendTargetClient();
            }
		}

		public void intendCaptureFlag() {
			intent = Intention.CaptureFlag;
			intentMode = IntentMode.None;
		}

		public void intendWaitForPassenger() {
			if (intent == Intention.WaitForPassenger) return;
			intent = Intention.WaitForPassenger;
		}

		/// <summary>
		/// The early return keeps startFlyAwayTime from restarting on repeated calls.
		/// </summary>
		public void intendFlyAway() {
			if (intent == Intention.FlyAway) return;
			startFlyAwayTime = Time.time;
			intent = Intention.FlyAway;
			car.stopFreezeMode();
			car.isPickUp = false;
		}

		public void intendTargetVictim() {
			if (intent == Intention.AttackVictims) return;
			intent = Intention.AttackVictims;
		}

		/// <summary>
		/// Repeated calls are no-ops while already attacking the client, so the mode is not reset
		/// to GetInFront in the middle of an attack. Permanent anger is only ever raised here,
		/// never cleared.
		/// </summary>
		public void intendTargetClient(float _permaAnger = 0) {
			if (intent == Intention.AttackClient) return;
			intent = Intention.AttackClient;
			intentMode = IntentMode.GetInFront;
			car.isTrackingPlayer = true;
			if (_permaAnger > 0)
				permaAnger = _permaAnger;
		}

		public void intendAttackVictimHomes() {
			if (intent == Intention.AttackVictimHomes) return;
			intent = Intention.AttackVictimHomes;
		}



		public void dmgByPlayer(Player enemy, float dmg) {
			anger += -dmg/2;
		}

		bool isOnRunway;
		float timeExitedRunway;
		/// <summary>
		/// Touching the carrier switches the bot to FlyStraight. The trigger is ignored while the
		/// bot is already on the runway and for 4 seconds after leaving it, so take-off is not
		/// repeated.
		/// </summary>
		void OnTriggerStay( Collider col ) {
			if (isOnRunway || (timeExitedRunway>0 && Time.time - timeExitedRunway < 4f))
				return;

			if (col.name == "AirCraftCarrier") {
				isOnRunway = true;
				intent = Intention.FlyStraight;
			}
		}
		void OnTriggerExit(Collider other) {
			if (other.name == "AirCraftCarrier") {
				isOnRunway = false;
				// Leaving the carrier always resumes the attack on the client and starts the 4
				// second lockout.
				intent = Intention.AttackClient;
				timeExitedRunway = Time.time;
			}
		}
	}
}
