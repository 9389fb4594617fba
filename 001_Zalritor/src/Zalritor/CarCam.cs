/*
 * Drives the main camera for the client's vehicle. init runs its setup once, caching the camera,
 * fog and clip values. It then collapses the far clip plane until startCam restores it and enables
 * the component. FixedUpdate handles capture-the-flag result views and steers the arrow pointer,
 * then lerps the camera toward a chase position and blends its rotation from the previous step;
 * planet, loop and shake variants change that pose. Update toggles the soccer focus mode.
 * LateUpdate swaps fog underwater and applies the cockpit and aimed views over the chase pose.
 * prevY and prevRot carry the smoothing state between steps.
 */
using UnityEngine;

namespace Zalritor {

public class CarCam : MonoBehaviour
{
    public static CarCam s;
    public bool isController = true;
    public bool viewModeCockpit;
    public bool viewModeAimed;
    bool viewModeInfantry;
    private UnityStandardAssets.ImageEffects.GlobalFog globalFog;
    [System.NonSerialized] public Transform carTF;
    [System.NonSerialized] public bool isUnderWater;

    Game g;

    Transform farCamTF;

    public float panningNearClip = 0.4f;
    public float heightLerp = 0.2f;
    public float heightSlopeShiftCoef = 10;
    public float verticalAimSpeed = 0.2f;
    [Space(10)]
    public bool relative_FOV_enabled = false;
    public float fovSensitivity = 0.2f;
    [Space(10)]
    public bool shakeEnabled;
	[System.NonSerialized] public Transform bossT;
    Camera eventCam;
    float fov;
    public Color underwaterFogColor;
    public float underwaterFogEnd;
    Color fogColorOrig;
    float fogEndOrig;
    float farClipPlane;

    [System.NonSerialized] public Camera cam;
    Camera farcam;
    [System.NonSerialized] public Transform camTF;
    Vector3 goalPos;
    Vector3 prevGoalPos;
    Vector3 newTargetPosition;
    mgCar car;
    bool usePlanetY;
    /// <summary>
    /// True only on planet worlds; goal and look-at offsets then follow carTF.up instead of world
    /// up.
    /// </summary>
    bool useLocalY = false;
    bool started = false;
    float prevY;
    Quaternion prevRot;
    public float lookUp = 2f;
    public float dist = 2f;
    public float height = 6f;
    public float approachSpeed = 5f;
    public float expandFarClipCoef = 3f;
    public float lookAhead = 2f;
    public float rotateSpeed = 0.2f;
    public float seaLevelFarClipPlane = 4000f;
    [System.NonSerialized] public float nearClip;

    public GameObject arrowPointer;

    Vector3 arrowPointAtPos;
    /// <summary>
    /// Counts physics steps spent in FlagCaptured, so the winning base is looked up on the first
    /// step only. It is reset once the state leaves FlagCaptured and Results.
    /// </summary>
    int cFinishDelay = 0;
    Transform winningBaseT;
    /// <summary>
    /// Base chase distance; dist is rebuilt from it each step, so the death-cam growth never
    /// accumulates.
    /// </summary>
    float origDist;
    /// <summary>
    /// Seconds since the client died, used as the input of the deathCam curve; zero while alive.
    /// </summary>
    float deathTime;
    public float aimedModeDist = 8f;
    public float aimedModeHeight = 6f;
    public AnimationCurve deathCam;
    public float deathCamSpeed = 0.5f;
    public float deathCamDist = 10f;
    public float focusModeAimY = -40f;
    public float focusOnTargetSpeed = 1f;
    public bool inited {get;private set;} = false;
    public bool focusOnTargetMode {get;private set;} = false;

    AudioListener audioListener;

    SoccarBall soccarBall;

    void Awake()
    {
        if (Game.s && Game.s.isInGarage) {
            Destroy(this);
        }
        // A disabled behaviour gets no FixedUpdate, Update or LateUpdate calls, so nothing runs
        // until startCam enables it.
        enabled = false;
    }

    public void init() {
        // The static and Game references are reassigned on every call; the setup after the inited
        // guard runs only once.
        s = this;
        Game.s.carCam = this;
        if (inited) {
            return;
        }
        inited = true;

        cam = Camera.main;
        if (GameData.s.curMapInfo.overrideCamFOV > 0) {
            cam.fieldOfView = GameData.s.curMapInfo.overrideCamFOV;
        }
        carTF = transform;
        globalFog = cam.GetComponent<UnityStandardAssets.ImageEffects.GlobalFog>() ;
        nearClip = cam.nearClipPlane;
        farClipPlane = cam.farClipPlane;
        car = GetComponent<mgCar>() ;
        g = Game.s;
        if (GameData.s.settings.isSoccarGame) {
            soccarBall = FindObjectOfType<SoccarBall>();
        }
        // The far plane is pulled to just past the near plane, so almost nothing renders until
        // startCam restores the value cached above.
        cam.farClipPlane = cam.nearClipPlane + 0.1f;
        if (cam.transform.Find("farcam")) {
            farcam = cam.transform.Find("farcam").GetComponent<Camera>();
        }
        origDist = dist;
        fov = cam.fieldOfView;
        camTF = cam.transform;
        fogColorOrig = RenderSettings.fogColor;
        fogEndOrig = RenderSettings.fogEndDistance;

        // Without an mgCar on this object the camera is in infantry mode, and the chase and aimed
        // logic is skipped.
        if (car == null) {
            viewModeInfantry = true;
        }

        usePlanetY = g.hasPlanet;
        if (usePlanetY) {
            useLocalY = true;
        }

        if (camTF.Find("arrowPointer")) {
            arrowPointer = camTF.Find("arrowPointer").gameObject;
            arrowPointer.SetActive(false);
        }
        if (camTF.Find("eventCam") != null) {
            eventCam = camTF.Find("eventCam").GetComponent<Camera>();
            eventCam.enabled = false;
        }
        // Seeds the smoothing state so the first rotation blend starts from the camera's current
        // pose.
        prevY = camTF.position.y;
        prevRot = camTF.rotation;
    }

    public void startCam() {
        enabled = true;
        started = true;
        cam.farClipPlane = farClipPlane;
        AudioListener.pause = false;
    }
    public void beginNextRound() {
        cam.nearClipPlane = nearClip;
    }
    /// <summary>
    /// Snaps the camera to the chase position with no lerp. It sits dist behind the car's forward
    /// (ClampY0 applied) and height above the car, so a car at y 3 with height 6 puts the camera at
    /// y 9. prevY and prevRot are reset so the next smoothing step starts from here.
    /// </summary>
    public void moveCamToCar()
    {
        goalPos = carTF.position.ClampY0() - carTF.forward.ClampY0().normalized * dist;
        goalPos.y = carTF.position.y + height;

        camTF.position = goalPos;
        prevGoalPos = goalPos;
        prevY = camTF.position.y;
        prevRot = camTF.rotation;
    }
    void FixedUpdate()
    {
        if (!started) {
            return;
        }
        if (Game.arenaMode == ArenaMode.CaptureTheFlag)
        {
            if (g.gameState == GameState.FlagCaptured)
            {
                cFinishDelay++;
                // The base is found by the name "BaseTeam-" plus the winning team, once per
                // capture.
                if (cFinishDelay == 1)
                {
                    winningBaseT = GameObject.Find("BaseTeam-" + g.winningTeam).transform;
                }
            }
            else if (g.gameState == GameState.Results)
            {
                // Results parks the camera at the winning base's eventCamPos with a near plane of
                // 2, and returns before any chase logic. beginNextRound restores nearClip.
                cam.nearClipPlane = 2;
                if (g.winningBase && g.winningTeam.Length > 0 && g.winningBase.transform != null)
                {
                    camTF.position = g.winningBase.transform.Find("eventCamPos").position;
                    camTF.rotation = g.winningBase.transform.Find("eventCamPos").rotation;
                }
                return;
            }
            else if (cFinishDelay > 0)
            {
                // Leaving the flag states hides the event camera and resets the counter, so the
                // next capture looks the base up again.
                if (eventCam != null)
                {
                    eventCam.enabled = false;
                }
                cFinishDelay = 0;
            }
        }

        if (Game.playMode != PlayMode.Defend && arrowPointer && arrowPointer.GetActive())
        {
            // The target stays at the world origin unless the game is racing with path points or
            // in capture the flag.
            Vector3 arrowPointTo = new Vector3(0, 0, 0);
            if (g.gameState == GameState.Racing && Paths.s.points.Count > 0)
            {
                if (Game.chosenPhase == Game.kPhaseKillBoss && bossT != null)
                {
                    arrowPointTo = bossT.position;
                }
                else {
                    arrowPointTo = Paths.s.points[g.client.drivingCar.goalPathNum].position;
                }
            }
            else if (Game.arenaMode == ArenaMode.CaptureTheFlag)
            {
                // A carrier of the flag is pointed to its own base trigger, otherwise to the enemy
                // flag.
                if (g.client.teamNameEnum == TeamName.Blue)
                {
                    if (g.client.curEntity.flagAttached) {
                        arrowPointTo = Base.blue.triggerObj.transform.position;
                    } else {
                        arrowPointTo = FlagManager.s.flagRed.tf.position;
                    }
                } else {
                    if (g.client.curEntity.flagAttached) {
                        arrowPointTo = Base.red.triggerObj.transform.position;
                    } else {
                        arrowPointTo = FlagManager.s.flagBlue.tf.position;
                    }
                }
            }
            // Eases the aim point toward the target; with a 0.02 s step it covers 20% of the
            // remaining gap each step.
            arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, arrowPointTo, Time.fixedDeltaTime * 10);
            arrowPointer.transform.LookAt(arrowPointAtPos);
        }

        // The cockpit view overrides everything after it; LateUpdate applies it again.
        if (viewModeCockpit)
        {
            updateCockpitPos();
            return;
        }

        // Aimed view is posed in LateUpdate; infantry and non-controller cameras are not moved
        // here.
        if (!isController || viewModeInfantry || viewModeAimed)
        {
            return;
        }

        if (relative_FOV_enabled)
        {
            // FOV widens with forward speed: fov 60, relative z 50 and sensitivity 0.2 give 70.
            cam.fieldOfView = fov + car.relativeVelocity.z * fovSensitivity;
        }

        
        if (g.client.isAlive) {
            deathTime = 0;
            dist = origDist;
        }
        else {
            deathTime += Time.fixedDeltaTime;
            // While dead, the camera backs off along deathCam; a curve value of 1 with
            // deathCamDist 10 gives origDist + 10.
            dist = origDist + deathCam.Evaluate(deathTime*deathCamSpeed)*deathCamDist;
        }
        Vector3 forward = carTF.forward;
        Vector3 velocity = car.rb.linearVelocity;
        if (car.isStuntRolling) {
            // During a stunt roll, rollForwardDir replaces the car's forward for both the goal and
            // the look-ahead.
            forward = car.rollForwardDir;
        }
        if (useLocalY) {
            goalPos = carTF.position - forward * dist + carTF.up * height ;
        } else {
            if (car.pentityType == PentityType.Jet) {
                goalPos = carTF.position - forward * dist + Vector3.up * height;
            } else {
                // Ground vehicles get a horizontal offset of dist behind the car, with height
                // handled separately below.
                goalPos = carTF.position.ClampY0() - forward.ClampY0().normalized * dist ;
                if (deathTime > 0) {
                    goalPos.y = g.client.curEntity.deathPos.y + height;
                }
                else {
                    // Height is shifted against the slope. With forward.y 0.5 and coef 10,
                    // altGoalY is 5 lower. Blended by heightLerp/2 = 0.1, the goal drops 0.5, so a
                    // nose-up car lowers the camera and a nose-down car raises it.
                    float carPosPlusHeight = carTF.position.y + height;
                    float altGoalY = carPosPlusHeight - (carTF.forward * heightSlopeShiftCoef).y;
                    carPosPlusHeight = Mathf.Lerp(carPosPlusHeight, altGoalY, heightLerp / 2);
                    goalPos.y = carPosPlusHeight;
                }
                // Height is eased only within 20 units; larger gaps keep the raw goal. The factor
                // grows with cJumpFrames: heightLerp 0.2 with 3 jump frames gives 0.8.
                if (Mathf.Abs(camTF.position.y - goalPos.y) < 20) {
                    goalPos.y = Mathf.Lerp(camTF.position.y, goalPos.y, heightLerp * (1 + car.cJumpFrames));
                }
            }
        }
        
        // After death, a goal below the death position keeps the current camera height instead of
        // sinking.
        if (g.gameState != GameState.Countdown && !car.isAlive && goalPos.y < car.deathPos.y) {
            goalPos.y = camTF.position.y;
        }
        // approachSpeed 5 with a 0.02 s step closes 10% of the gap per step.
        camTF.position = Vector3.Lerp(camTF.position, goalPos, approachSpeed * Time.fixedDeltaTime);

        if (useLocalY) {
            newTargetPosition = carTF.position + carTF.up * lookUp + forward * lookAhead;
        } else {
            newTargetPosition = carTF.position + Vector3.up * lookUp + forward * lookAhead;
        }

        if (usePlanetY) {
            // On a planet, up is the direction from the planet centre to the camera, or the
            // gravity zone's up while inside one.
            Vector3 camUp = (camTF.position - g.planet.tf.position).normalized;
            if (g.client.drivingCar.inGravZone) {
                camUp = g.client.drivingCar.inGravZone.transform.up;
            }
            camTF.LookAt(newTargetPosition, camUp);
            if (farcam) {
                // Near the sea level (under 100) one camera draws 1 to 2000 over the skybox.
                // Higher up, the main camera draws 1 to 100 over depth and farcam draws 100 to
                // 10000. Each branch fires only on crossing, because of the enabled checks.
                if (farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel < 100) {
                    cam.clearFlags = CameraClearFlags.Skybox;
                    cam.nearClipPlane = 1;
                    cam.farClipPlane = 2000;
                    farcam.enabled = false;
                } else if (!farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel >= 100) {
                    cam.clearFlags = CameraClearFlags.Depth;
                    cam.nearClipPlane = 1;
                    cam.farClipPlane = 100;
                    farcam.enabled = true;
                    farcam.nearClipPlane = 100;
                    farcam.farClipPlane = 10000;
                }
            } else {
                // Without farcam the far plane grows with altitude: 4000 + 500 × 3 = 5500.
                cam.farClipPlane = seaLevelFarClipPlane + g.client.drivingCar.distToPlanetSeaLevel * expandFarClipCoef;
            }
        }
        else if (useLocalY) {
            camTF.LookAt(newTargetPosition, carTF.up);
        }
        else {
            // The vertical aim is eased from the camera's previous y, not the previous target y.
            newTargetPosition.y = Mathf.Lerp(prevY, newTargetPosition.y, verticalAimSpeed);
            camTF.LookAt(newTargetPosition);
        }
        // Rotation is blended from last step's final rotation; rotateSpeed 0.2 moves 20% toward
        // the new look each step.
        camTF.rotation = Quaternion.Lerp(prevRot, camTF.rotation, rotateSpeed);

        if (GameData.s.settings.isSoccarGame) {
            updateSoccarCam();
        }

        // The smoothing state is stored before the loop and shake changes below, so those changes
        // are not part of the next step's blend.
        prevY = camTF.position.y;
        prevRot = camTF.rotation;

        if (car.insideLoop) {
            // Inside a loop the camera is placed dist back and dist up along the car's axes, with
            // no smoothing, looking 10 units up the car's up.
            Vector3 camPos = car.tf.position - car.tf.forward * dist + car.tf.up * dist;
            camTF.position = camPos;
            camTF.LookAt(car.tf.position + car.tf.up * 10, car.tf.up);
        }

        if (shakeEnabled)
        {
            if (shakeDuration > 0)
            {
                // A new random kick is added when the shake offset is zero, or on about 10% of
                // steps. The offset then decays 5% per step while the duration runs down.
                if (shakePos == Vector3.zero || UnityEngine.Random.value > 0.9f)
                {
                    shakePos += UnityEngine.Random.insideUnitSphere * shakeAmount * shakeDuration;
                }
                shakePos *= 0.95f;
                camTF.position += shakePos;

                shakeDuration -= Time.fixedDeltaTime * decreaseFactor;

                // Shake only moves the position; the rotation is reset to the stored smoothed
                // rotation.
                camTF.localRotation = prevRot;
            }
            else
            {
                shakeDuration = 0f;
            }
        }
    }

    void Update()
    {
        if (!inited) {
            return;
        }
        if (GameData.s.settings.isSoccarGame &&  Input.GetKeyDown(KeyCode.C)) {
            focusOnTargetMode = !focusOnTargetMode;
        }
    }

    /// <summary>
    /// Places the camera behind the car on the line from the ball through the car, looking at the
    /// ball, or leaves that to the arrow when not focusing. The distance grows when the ball is
    /// above the camera. For example, dist 2, a ball 8 higher and 3 away horizontally give 2 + 1 +
    /// (4 − 3) = 4.
    /// </summary>
    void updateSoccarCam()
    {
        if (focusOnTargetMode || Game.s.gameState == GameState.GoalWon)
        {
            arrowPointer.SetActive(false);
            Vector3 ballPos = Game.s.gameState == GameState.GoalWon || SoccarBall.s.inGoalMode ? soccarBall.hitGoalPos : (soccarBall.tf.position + Vector3.up * focusModeAimY);
            if (GameManager.s.countingToNextRound) {
                // Between rounds the focus is a point 3.5 above the origin.
                ballPos = Vector3.zero + Vector3.up * 3.5f;
            }
            float newDist = dist;
            float camYDif = ballPos.y - camTF.position.y;
            float goalZDist = (camTF.position.ClampY0() - ballPos.ClampY0()).magnitude;
            if (camYDif > 0)
            {
                newDist += camYDif / 8;
                if (goalZDist < dist * 2) {
                    newDist += dist*2 - goalZDist;
                }
            }

            Vector3 targetPos = carTF.position + ((carTF.position - ballPos).normalized * newDist).ClampY0() + Vector3.up * height;
            camTF.position = targetPos;
            camTF.LookAt(ballPos);

            // Pitch is blended from the previous step's rotation; focusOnTargetSpeed 1 takes the
            // new pitch fully.
            float newX = Mathf.LerpAngle(prevRot.eulerAngles.x, camTF.eulerAngles.x, focusOnTargetSpeed);
            camTF.eulerAngles = camTF.eulerAngles.newX(newX);
        }
        else
        {
            arrowPointer.SetActive(true);
            arrowPointer.transform.LookAt(soccarBall.tf.position);
        }
    }

    void LateUpdate()
    {
        if (!inited) {
            return;
        }
        if (g.worldHasWater) {
            // The fog colour is set every frame while below the water. The range and the GlobalFog
            // flag switch only on the transition, which isUnderWater tracks, and surfacing
            // restores the values cached in init.
            if (camTF.position.y < g.waterY )
            {
                RenderSettings.fogColor = underwaterFogColor;
                if (!isUnderWater) {
                    isUnderWater = true;
                    RenderSettings.fogStartDistance = -underwaterFogEnd;
                    RenderSettings.fogEndDistance = underwaterFogEnd;
                    if (globalFog) {
                        globalFog.excludeFarPixels = false;
                    }
                }
            }
            else
            {
                if (isUnderWater) {
                    isUnderWater = false;
                    RenderSettings.fogColor = fogColorOrig;
                    RenderSettings.fogStartDistance = 0;
                    RenderSettings.fogEndDistance = fogEndOrig;
                    if (globalFog) {
                        globalFog.excludeFarPixels = true;
                    }
                }
            }
        }

        if (g.gameState == GameState.FlagCaptured)
        {
            // The event camera shows only within 1 second of the client's prevFlagDroppedTime.
            if (eventCam != null && g.winningTeam.Length > 0 && Time.time - g.client.curEntity.prevFlagDroppedTime < 1)
            {
                showEventCam();
            }
        }

        if (viewModeCockpit) {
            updateCockpitPos();
            return;
        }
        
        if (!isController || viewModeInfantry) {
            return;
        }

        if (viewModeAimed) {
            Transform gunShaftTrans;
            if (car.gun.turret) {
                gunShaftTrans = car.gun.turret.shaftObj.transform;
            } else {
                gunShaftTrans = car.gun.tf;
            }
            Vector3 ogShaftPos = gunShaftTrans.position;
            // The shaft is moved to local zero to pose the camera from its rest position, then put
            // back at its offset position.
            gunShaftTrans.localPosition = Vector3.zero;
            camTF.position = gunShaftTrans.position + gunShaftTrans.up * aimedModeHeight - gunShaftTrans.forward * aimedModeDist;
            camTF.rotation = gunShaftTrans.rotation;
            gunShaftTrans.position = ogShaftPos;
            cam.fieldOfView = 40;
            if (farcam) {
                farcam.fieldOfView = 40;
            }
        } else {
            // A FOV of exactly 40 marks aimed mode, so leaving it restores the cached FOV only at
            // that value.
            if (cam.fieldOfView == 40) {
                restoreFOV();
            }
        }
    }

    public void restoreFOV() {
        cam.fieldOfView = fov;
        if (farcam) {
            farcam.fieldOfView = fov;
        }
    }
    public void updateCockpitPos() {
        if (viewModeCockpit) {
            camTF.position = car.cockpitCamPos.position;
            camTF.rotation = car.cockpitCamPos.rotation;
        }
    }

    void showEventCam()
    {
        eventCam.enabled = true;
        if (winningBaseT)
        {
            eventCam.transform.position = winningBaseT.Find("eventCamPos").position;
            eventCam.transform.rotation = winningBaseT.Find("eventCamPos").rotation;
        }
    }

    float shakeDuration;
    float shakeAmount;
    float decreaseFactor = 1f;
    Vector3 shakePos = Vector3.zero;
    /// <summary>
    /// The duration is amount clamped to 0..1 times 0.5, so it is at most 0.5 s at decreaseFactor
    /// 1, while the magnitude stays unclamped: amount 2 gives 0.5 s at magnitude 2.
    /// </summary>
    public void shakeCam(float amount) {
        if (!shakeEnabled) {
            return;
        }
        shakeDuration = Mathf.Clamp01(amount) * 0.5f;
        shakeAmount = amount;
        shakePos = Vector3.zero;
    }
}

}
