/*
 * Watches a human player's car speed and reports high speeds to the game server, and lets one
 * client ask another for a stat dump. The step coroutine samples horizontal distance every half
 * second into a ten-slot ring, averages it and keeps the highest average. On every twentieth
 * sample it posts a "Speeding" report when that peak exceeds maxSpeed and the value last reported.
 * analyze sends an RPC to the owner of this view; the owner's copy describes its own client in
 * RPCanalyzePlayer and sends the text back, and the requester's copy logs it and posts it. Both
 * paths share isSendingReport, so one request runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Zalritor
{
    
	public class HackOff : Photon.PhotonMonoBehaviour
    {
        public bool reported;
        /// <summary>
        /// Limit in world units per second for the averaged speed; topAvgSpeed is compared against
        /// it before reporting.
        /// </summary>
        public float maxSpeed = 260f;
        private Vector3 prevAvgSpeedPos = Vector3.zero;
        int avgSpeed;
        public int topAvgSpeed;
        float cAvgSpeedTime;
        int cPrevAvgSpeedSamples;
        /// <summary>
        /// Ring of per-sample speeds; cPrevAvgSpeedSamples is the 1-based slot last written,
        /// cycling through 1 to 10.
        /// </summary>
        int [] prevAvgSpeedSamples = new int[10];
        int prevDistTraveled;
        int cAvgSpeedTimeSample;
        /// <summary>
        /// Highest speed already reported, so only a new, larger peak causes another report.
        /// </summary>
        float reportedTopAvgSpeed;
        long timeOfLastSample;
        Player player;
        Game g;

        void Start()
        {
            g = Game.s;
            player = GetComponent<Player>();

            // Bots are never sampled or reported; the component removes itself.
            if (player.isBot)
            {
                Destroy(this);
                return;
            }

            // Wall-clock milliseconds are used, so a late resume of the coroutine still gives a
            // correct speed.
            timeOfLastSample = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            StartCoroutine(step());
        }

        IEnumerator step()
        {
            yield return new WaitForSeconds(0.5f);
            while(true)
            {
                // While there is no car, nothing is sampled and timeOfLastSample is not updated,
                // so the first sample after the wait spans the whole gap.
                if(player == null || player.drivingCar == null || player.drivingCar.tf == null)
                {
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }
                
                long curTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                float elapsedSecs = Mathf.RoundToInt(curTime - timeOfLastSample) * 0.001f;
                Vector3 curPos = player.drivingCar.tf.position;
                // Height is zeroed so jumps and falls do not count as travel.
                curPos.y = 0;
                int distTraveled = Mathf.FloorToInt(Vector3.Distance(curPos, prevAvgSpeedPos));

                //Handles Cars from Assets teleporting, which causes the below error:
                //Avg Speed= 3061 topAvgSpeed = 1749  
                if(distTraveled - prevDistTraveled > 400)
                {
                    // A distance more than 400 above the previous sample's reuses the previous
                    // one. On the first pass prevAvgSpeedPos is the origin and prevDistTraveled is
                    // 0, so a car more than 400 units from the origin records 0.
                    distTraveled = prevDistTraveled;
                }

                // The counter is incremented before the check, so after slot 10 the next write
                // goes to slot 1.
                if (++cPrevAvgSpeedSamples > 10)
                {
                    cPrevAvgSpeedSamples = 1;
                }
                
                // The speed for this sample: 100 units over 0.5 s gives 200.
                prevAvgSpeedSamples[cPrevAvgSpeedSamples - 1] = Mathf.FloorToInt(distTraveled / elapsedSecs);
                timeOfLastSample = curTime;
                
                avgSpeed = 0;
                for(int i = 0; i < 10; i++)
                {
                    avgSpeed += prevAvgSpeedSamples[i];
                }

                // The sum is always divided by all ten slots, and unfilled slots hold 0, so three
                // samples of 200 first average to 60.
                avgSpeed = Mathf.FloorToInt(avgSpeed * 0.10f);
                 
                //Get Average Speed over timeXSamples

                if (this.topAvgSpeed < avgSpeed)
                {
                    this.topAvgSpeed = avgSpeed;
                }

                cAvgSpeedTimeSample++;
                // With half-second waits this check runs about every ten seconds.
                if(cAvgSpeedTimeSample % 20 == 0)
                {
                    if( (topAvgSpeed > maxSpeed) && (reportedTopAvgSpeed < topAvgSpeed))
                    {
                        sendReport("Speeding");
                        this.reported = true;
                        // Marks both this component and the Player as reported.
                        GetComponent<Player>().reported = true;
                        reportedTopAvgSpeed = topAvgSpeed;                       
                    }
                }


                // Kept for the next sample's distance and jump check.
                prevAvgSpeedPos = curPos;
                prevDistTraveled = distTraveled;
                cAvgSpeedTime = 0;
                yield return new WaitForSeconds(0.5f);
            }
        }

        bool isSendingReport;

        /// <summary>
        /// Ignored while a report or an analysis request is still in flight.
        /// </summary>
        public void sendReport(string type)
        {
            if (isSendingReport)
                return;

            isSendingReport = true;
            StartCoroutine(sendingReport(type));
        }
        
        IEnumerator sendingReport(string type)
        {
            WWWForm form = new WWWForm();
            form.AddField("type", type);
            // The IP-based login is used when it is non-empty; otherwise the form login is used.
            // The analysis methods make the same choice.
            string login = phpLogin.loggedWithIP.Length > 0 ? phpLogin.loggedWithIP : phpLogin.formLogin;
            form.AddField("login", login);
            form.AddField("nickname", g.client.nickname);
            form.AddField("level", g.client.curLevel);
            // Reads topAvgSpeed from the HackOff on this same GameObject.
            form.AddField("reportSpeed", GetComponent<HackOff>().topAvgSpeed);
            // These values come from the view owner's Photon custom properties and describe the
            // reported player, while login, nickname and level describe the local reporter.
            form.AddField("reportLogin", photonView.owner.CustomProperties["login"].ToString());
            form.AddField("reportLevel", player.curLevel);
            form.AddField("reportXP", player.curXP);
            form.AddField("game", GameData.s.settings.title);
            form.AddField("room", PhotonNetwork.room.name);
            form.AddField("reportUpgrades", photonView.owner.CustomProperties["upgrades"].ToString());
            form.AddField("reportNickname", player.nickname);

            // Only "cheating" reports attach chat, joined newest-first with no separator, and show
            // a result message; other types such as "Speeding" stay silent.
            if(type == "cheating")
            {
                string chatStr = "";
                for(int i = mgChat.s.messages.Count -1; i >= 0; i--)
                    chatStr += mgChat.s.messages[i];
                form.AddField("chat", chatStr);
            }

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.URL_reportPlayer, form);
            yield return www.SendWebRequest();
            // Cleared once the request finishes, whatever the outcome, so another report can
            // start.
            isSendingReport = false;

            if (www.hasError())
            {
                print("www.error=" + www.error);
            }

            // Any body other than exactly "success" counts as a failure.
            if (www.hasError() || !www.text().Equals("success"))
            {              
                if(type == "cheating")
                    g.inform("** OOPS: Report Failed! **");
            }   
            else
            {
                if(type == "cheating")
                    g.inform("Thank You!");                
            }
        }

        /// <summary>
        /// Blocks new reports until the analysis comes back here; the flag is cleared only in
        /// doLogAnalysisToServer.
        /// </summary>
        public void analyze()
        {
            if (isSendingReport)
                return;
            
            isSendingReport = true;
            
            // Passes the local player's PhotonPlayer so the owner knows whom to answer.
            photonView.RPC("RPCanalyzePlayer", photonView.owner, new object[]{Game.s.client.netPlayer.photonView.owner});
        }

        [PunRPC]
        void RPCanalyzePlayer(PhotonPlayer analyzer)
        {
            // This runs on the view owner's machine, so g.client is that owner's local client and
            // the snapshot describes the analyzed player.
            mgCar car = g.client.curEntity as mgCar;
            if (car == null)
            {
                // On foot as a soldier: there is no car to analyze, but the analyzer still gets an answer.
                photonView.RPC("RPCreceiveAnalysis", analyzer, new object[] {"============ " + g.client.nickname + " ============\n on foot", phpLogin.loggedWithIP.Length > 0 ? phpLogin.loggedWithIP : phpLogin.formLogin});
                return;
            }
            // This may be absent; the TANK section is added only when it exists.
            RTCTankController tank = car.GetComponent<RTCTankController>();
            // Projectile stats come from the gun's prefab, not from a fired projectile.
            mgProjectile proj = car.gun.weaponLauncher.projectilePrefab.GetComponent<mgProjectile>();
            string login = phpLogin.loggedWithIP.Length > 0 ? phpLogin.loggedWithIP : phpLogin.formLogin;

            string str = "============ " + g.client.nickname + " ============" + 
                "\n GameObject: " + car.gameObject.name +
                "\n Game Version: " + Game.displayVersion +
                "\n upgrades: " + photonView.owner.CustomProperties["upgrades"] +
                "\n room: " + PhotonNetwork.room.Name +
                "\n map: " + GameData.s.choices.chosenMap.name +
                "\n curLevel: " + g.client.curLevel +
                "\n topAvgSpeed: " + topAvgSpeed +
                "\n damageRecord: " + g.client.damageRecord +
                "\n flagsWon: " + g.client.flagsWon +
                "\n killsWon: " + g.client.killsWon +
                "\n xpEarned: " + g.client.xpEarned +

                "\n airFrict: " + car.airFrict +
                "\n airTurboCoef: " + car.airTurboCoef +
                "\n apparentVel: " + car.apparentVel +
                "\n curSpeed: " + car.curSpeed +
                "\n curVelMag: " + car.curVelMag +
                "\n damageUpgrade: " + car.damageUpgrade +
                "\n engineThrottle: " + car.engineThrottle +
                "\n extraGrav: " + car.extraGrav +
                "\n groundFrict: " + car.groundFrict +
                "\n healthRegenRate: " + car.healthRegenRate +
                "\n jumpForce: " + car.jumpForce +
                "\n jumpInitForce: " + car.jumpInitForce +
                "\n maxJumpFrames: " + car.maxJumpFrames +
                "\n recordSpeed: " + car.recordSpeed +
                "\n rollStuntEnabled: " + car.rollStuntEnabled +
                "\n startTurboCost: " + car.startTurboCost +
                "\n throttle: " + car.throttle +
                "\n throttleCoef: " + car.throttleCoef +
                "\n turboJuice: " + car.turboJuice +
                "\n turboJuiceBurnRate: " + car.turboJuiceBurnRate +
                "\n turboJuicePressedBenefit: " + car.turboJuicePressedBenefit +
                "\n turboJuicePressedTimeCap: " + car.turboJuicePressedTimeCap +
                "\n turboJuiceRechargeRate: " + car.turboJuiceRechargeRate +
                "\n turboThrottleCoef: " + car.turboThrottleCoef +
                "\n waterFrict: " + car.waterFrict +
                "\n wheelsOnGround: " + car.wheelsOnGround +

                "\n\n ==== GUN ====" +
                "\n baseShootDelay: " + car.baseShootDelay +
                "\n gunRechargeUpgrade: " + car.gunRechargeUpgrade +
                "\n proj.damage: " + proj.damage +
                "\n proj.speed: " + proj.speed;

            // A Unity component converts to false when it is missing or destroyed.
            if(tank)
            {
                str += "\n\n ==== TANK ====" +
                "\n airTurboFrict: " + tank.airTurboFrict +
                "\n engineTorque: " + tank.engineTorque +
                "\n fuelInput: " + tank.fuelInput +
                "\n maxEngineRPM: " + tank.maxEngineRPM +
                "\n maxSpeed: " + tank.maxSpeed +
                "\n minEngineRPM: " + tank.minEngineRPM +
                "\n throttle: " + tank.throttle +
                "\n wheelSlip: " + tank.wheelSlip +
                "\n Wheel motorTorque: " + tank.wheelColliders_L[0].motorTorque +
                "\n Wheel rpm: " + tank.wheelColliders_L[0].rpm;
            }

            // Answers only the requester, sending the text and this owner's login.
            photonView.RPC("RPCreceiveAnalysis", analyzer, new object[] {str, login});
        }

        [PunRPC]
        void RPCreceiveAnalysis(string analysisTxt, string reportLogin)
        {
            // Runs on the requester's copy of this view.
            db.log(analysisTxt);
            StartCoroutine(doLogAnalysisToServer(analysisTxt, reportLogin));
        }

        IEnumerator doLogAnalysisToServer(string analysisTxt, string reportLogin)
        {
            WWWForm form = new WWWForm();
            string login = phpLogin.loggedWithIP.Length > 0 ? phpLogin.loggedWithIP : phpLogin.formLogin;
            form.AddField("game", GameData.s.settings.title);
            form.AddField("login", login);
            form.AddField("nickname", g.client.nickname);
            // analyzeLogin is the analyzed player's login, taken from the view owner's properties.
            form.AddField("analyzeLogin", photonView.owner.CustomProperties["login"].ToString());
            form.AddField("analysis", analysisTxt);

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.URL_analyzePlayer, form);
            yield return www.SendWebRequest();
            // Releases the lock that analyze set.
            isSendingReport = false;

            if (www.hasError())
            {
                print("www.error=" + www.error);
            }

            // Uses the same "success" rule as reports; the requester sees the result either way.
            if(www.hasError() || !www.text().Equals("success"))
            {              
                g.informBottom("** OOPS: Analysis Failed! **", 2);
            }   
            else
            {               
                g.informBottom("Analysis Logged!  Thank You!", 2);    //  Thank the Analyzer for his help
            }       
        }  
    }
}
