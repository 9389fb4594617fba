/*
 * Represents any participant in a match, whether the local client, a remote player or a bot, and
 * keeps all of them in the static players list. init builds or finds the PlayerEntity, assigns the
 * team and inserts the player into that entity, and Update then keeps this transform on the
 * entity. Damage is routed by doDamage: hits involving bots or pick-ups are applied locally, hits
 * on human players go out as RPCs, and recordDamageThisLife tracks who hurt this player so
 * selfDestruct can credit a kill. The client's held reset key starts a countdown that drains
 * health and ends in selfDestruct.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Zalritor
{
    public class Player : MonoBehaviour, IComparable<Player>
    {

        // This class represents both Client AND other Players.

        public static List<Player> players=new List<Player>();

        [NonSerialized]
        public bool isClient;

        [NonSerialized]
        public bool canExitCar;

        [NonSerialized]
        public mgNetPlayer netPlayer;

        [NonSerialized]
        public mgSoldier soldier;

        [NonSerialized]
        public mgCar drivingCar;
        [NonSerialized]
        public PlayerEntity curEntity;

        public GameObject startCarPrefab;

        [NonSerialized]
        public Transform tf;

        [NonSerialized]
        public bool reported;

        [NonSerialized]
        public bool isInCar;

        [NonSerialized]
        public int netID;

        [NonSerialized]
        public bool isBot;
        [NonSerialized]
        public bool isEnemy;
        bool _isOutOfBounds;
        /// <summary>
        /// Only a change of state shows a message: entering prints the warning and leaving clears
        /// it with an empty string, while setting the same value again shows nothing.
        /// </summary>
        public bool isOutOfBounds { 
            get { return _isOutOfBounds;}
            set {
                if (!_isOutOfBounds && value == true) {
                    Game.s.informBottom("Get Back to Battle!", 2);
                }
                else if (_isOutOfBounds && !value) {
                    Game.s.informBottom("", 2);
                }

                _isOutOfBounds = value;
            }
         }

        bool _isAlive = true;
        public bool isAlive { get { return _isAlive; } 
            set {
                _isAlive = value;
            }
        }

        [NonSerialized]
        public float timeOfLastActivity;
        /// <summary>
        /// Starts at 100 instead of 0; revive resets it to 0 and FixedUpdate advances it by the
        /// physics step.
        /// </summary>
        [NonSerialized]
        public float secsSinceKilled=100;
        [NonSerialized]
        public float fallDamageProtection=100;

        public int xpEarned;

        [NonSerialized]
        public int flagsWon;
        [NonSerialized]
        public int killsWon;
        [NonSerialized]
        public int goalsWon;
        [NonSerialized]
        public int deathsDone;

        [NonSerialized]
        public bool savedClientXP;




        [NonSerialized]
        public int cFreezeMode;
        [NonSerialized]
        public int curXP;
        [NonSerialized]
        public int curLevel;

        [NonSerialized]
        public float dmgLocalPlayerCaused;

		[NonSerialized]
		public float damageICausedSinceCapture;

		public string teamName="";
		public string enemyTeamName="";
        public TeamName teamNameEnum;
		public TeamName enemyTeamNameEnum;

		[NonSerialized]
		public bool killedHoldingFlag;

		public string nickname="Unnamed";
		public int photonID;
		public int actorID;

        [NonSerialized]
        public int rankWon;
        [NonSerialized]
        public double rankWonElapsedTime;
        [NonSerialized]
        public bool countdownFreeroamActive;

        [NonSerialized]
        public Transform startposT;

		[NonSerialized]
		public bool botIsFinished;

	    [NonSerialized]
	    public UnityEvent OnRevive = new UnityEvent();
	    [NonSerialized]
	    public UnityEvent OnInited = new UnityEvent();

        /// <summary>
        /// Sorts the shared players list with PlayerCompareID (descending photonID), then counts
        /// same-team players in that order. thisIndex is this player's zero-based rank and
        /// totalTeammates is the last index, one less than the team size: blue photonIDs 5, 3, 1
        /// give player 3 rank 1 and totalTeammates 2. The sort also reorders players for every
        /// other reader.
        /// </summary>
        public int getTeamPositionIndex(out int totalTeammates) {
            int index = -1;
            int thisIndex = 0;

            players.Sort(new PlayerCompareID());

            foreach (Player pl in players) {

                if (pl.teamNameEnum == teamNameEnum) {
                    index++;
                }

                if (pl == this) thisIndex = index;
            }

            totalTeammates = index;
            return thisIndex;
        }

		float prevSelfKillTime;
		public float cSelfDestroy;

        Game g;
        void Awake(){
            g = Game.s;

            tf = transform;

            netPlayer = GetComponent<mgNetPlayer>();
        }

		/// <summary>
		/// Orders players by photonID from highest to lowest, since it returns Y minus X; equal IDs
		/// give 0.
		/// </summary>
		public class PlayerCompareID : Comparer<Player> {
			public override int Compare( Player playerX, Player playerY ) {
				int photonIdX = playerX.photonID;
				int photonIdY = playerY.photonID;
				
				// For newly joined players
				if ( photonIdY - photonIdX == 0 ) {
					int idDiff = photonIdY - photonIdX;
					if ( idDiff != 0 )
						return idDiff;
					return 0;
				}
				else {
					return photonIdY - photonIdX;
				}
			}
			
		}

					
        /// <summary>
        /// Identity is the actorID alone: two Player objects with the same actorID are equal, which
        /// is what players.Contains and players.Remove rely on.
        /// </summary>
        public override bool Equals(object p){
			Player p2 = p as Player;
            return p2 != null && GetHashCode() == p2.GetHashCode();
        }

        public override int GetHashCode(){
            return actorID;
        }
                      
        /// <summary>
        /// A null other compares as equal rather than sorting first.
        /// </summary>
        public int CompareTo(Player other){
			if ( other == null )
				return 0;
			return GetHashCode().CompareTo(other.GetHashCode());
        }

        public int CompareTo(int other){
            return GetHashCode().CompareTo(other);
        }

        void OnDestroy(){
            players.Remove(this);
        }

		/// <summary>
		/// Order matters: the entity must exist and be initialised before assignTeam writes team
		/// data into it and insertPlayer seats the player, and OnInited fires only after all of
		/// that and after the client nickname is set.
		/// </summary>
		public void init(bool _isClient, int _photonID, int _actorID, string teamName, int _chosenEntityNum = 1, bool _isBot=false) {
            g = Game.s;

            timeOfLastActivity = Time.time;

            if (!players.Contains(this)) players.Add(this);

            isClient = _isClient;

            if (isClient) {
                g.client = this;
            }

            isBot = _isBot;

			photonID = _photonID;
			actorID = _actorID;


            // Humans get a new car from carPrefabs, except offline, where the scene's existing
            // PlayerEntity is used; bots already carry their PlayerEntity on this object.
            if (!isBot) {
                if (Game.netOff) {
                    curEntity = GameObject.FindObjectOfType(typeof(PlayerEntity)) as PlayerEntity;
                }
                else {
                    // _chosenEntityNum is 1-based and only clamped from above: asking for car 5
                    // when three prefabs exist spawns car 3, at index 2.
                    if (_chosenEntityNum > GameData.s.settings.carPrefabs.Length){
                        _chosenEntityNum = GameData.s.settings.carPrefabs.Length;
                        print("OOPS! This player chose a car this version of the game does not yet have, so defaulting to: "+_chosenEntityNum);
                    }

                    GameObject carGO = GameObject.Instantiate(GameData.s.settings.carPrefabs[_chosenEntityNum - 1], tf.position, tf.rotation);
                    curEntity = carGO.GetComponent<PlayerEntity>();
                }
            }
            else { 
                curEntity = gameObject.GetComponent<PlayerEntity>();
            }
            curEntity.init();
			

			assignTeam(teamName);

			curEntity.insertPlayer(this, false);

			if (isClient) {
				if (Game.isSinglePlayer) {
					this.nickname = "You";
				}
				else {
					this.nickname = phpLogin.formNickname;
				}
            }


			OnInited.Invoke();
        }


        /// <summary>
        /// Clearing damageRecord starts a new life, so kill credit in selfDestruct only counts
        /// damage taken since this revive.
        /// </summary>
        public void revive() {
            isAlive = true;
            curEntity.health = 100;
            killedHoldingFlag = false;

            secsSinceKilled = 0;

            damageRecord = null;

			OnRevive?.Invoke();
        }



        /// <summary>
        /// withinRadius 0 returns every enemy; any other value keeps those within that distance of
        /// fromPos, which must then be supplied. The local client's entity is added only when this
        /// player is a bot on another team, and the other candidates come from g.otherPlayers.
        /// </summary>
        public List<PlayerEntity> getTeamEnemies(float withinRadius=0, Vector3? fromPos=null) {
            
            List<PlayerEntity> entitiesEnemies = new List<PlayerEntity>();
            
            
            if (isBot && g.hasClient && g.client.teamNameEnum != teamNameEnum) entitiesEnemies.Add(g.client.curEntity);
            foreach (Player player in g.otherPlayers) {
                if (player.teamNameEnum != teamNameEnum) entitiesEnemies.Add(player.curEntity);
            }
            
            if (withinRadius == 0) {
                return entitiesEnemies;
            }
            else {
                List<PlayerEntity> entitiesEnemiesNear = new List<PlayerEntity>();
                foreach (PlayerEntity pe in entitiesEnemies) {
                    float dist = (pe.tf.position - fromPos.Value).magnitude;
                    if (dist<=withinRadius) entitiesEnemiesNear.Add(pe);
                }
                return entitiesEnemiesNear;
            }

        }

        /// <summary>
        /// Same selection as getTeamEnemies with the team test inverted, including the client being
        /// added only for a bot teammate.
        /// </summary>
        public List<PlayerEntity> getTeammates(float withinRadius = 0, Vector3? fromPos = null) {

            List<PlayerEntity> entitiesTeammates = new List<PlayerEntity>();

            if (isBot && g.hasClient && g.client.teamNameEnum == teamNameEnum) entitiesTeammates.Add(g.client.curEntity);

            foreach (Player player in g.otherPlayers) {
                if (player.teamNameEnum == teamNameEnum) entitiesTeammates.Add(player.curEntity);
            }

            if (withinRadius == 0) {
                return entitiesTeammates;
            }
            else {
                List<PlayerEntity> entitiesTeammatesNear = new List<PlayerEntity>();
                foreach (PlayerEntity pe in entitiesTeammates) {
                    float dist = (pe.tf.position - fromPos.Value).magnitude;
                    if (dist <= withinRadius) entitiesTeammatesNear.Add(pe);
                }
                return entitiesTeammatesNear;
            }
        }

        public void assignTeam(TeamName newTeamNameEnum, bool showTeammateProtected=true) {
            assignTeam(newTeamNameEnum.ToString().ToLower(), showTeammateProtected);
        }

		/// <summary>
		/// Any name other than "blue" is handled as red for the enum, target flag and home base,
		/// but teamName keeps the given string, so "neutral" still reaches assignIsEnemy. Each side
		/// targets the other side's flag.
		/// </summary>
		public void assignTeam(string newTeamName, bool showTeammateProtected = true) {
			
			if (curEntity == null) {
				curEntity = GetComponent<PlayerEntity>();
				print("curEntity=" + curEntity);
            }

            curEntity.player = this;

            curEntity.showTeammateProtected = showTeammateProtected;

            teamName = newTeamName;

            if(newTeamName=="blue") {
                teamNameEnum = TeamName.Blue;

                enemyTeamName = "red";
                enemyTeamNameEnum = TeamName.Red; 

                curEntity.targetFlag = FlagManager.s.flagRed;

                curEntity.homeBase = Base.blue;
            }
            else { // red
                teamNameEnum = TeamName.Red;

                enemyTeamName = "blue";
                enemyTeamNameEnum = TeamName.Blue;
                
                curEntity.targetFlag = FlagManager.s.flagBlue;

                curEntity.homeBase = Base.red;

            }

            // isEnemy needs the client's team, so it is only computed once a client exists.
            if (g.hasClient) { 
                assignIsEnemy();
            }

            curEntity.assignTeam(teamName);
		}

        public void resetXPearned(){
            xpEarned = 0;
        }

        public int getXPearned() {
            return xpEarned;
        }

        /// <summary>
        /// Adds to both the session total and the lifetime XP, then recomputes the level from
        /// lifetime XP; the client also publishes both as string custom properties.
        /// </summary>
        public void addXPearned( int amount ) {
            xpEarned += amount;
            curXP += amount;
            curLevel = Game.calcLevel(curXP);

            if (isClient) {
                g.gameManager.setMyCustomProp("xp", curXP.ToString());
                g.gameManager.setMyCustomProp("xpEarned", xpEarned.ToString());
            }
        }

        public void assignLevel(int xp) {
            curXP = xp;
            curLevel = Game.calcLevel(curXP);
        }

        public void assignXPearned(int curXPearned) {
            xpEarned = curXPearned;
        }

        
        public void assignIsEnemy(){
            if (g == null || g.client == null){
                return;
            }

            // Anyone on a different team is an enemy, and "neutral" on either side makes the pair
            // enemies, including two neutral players.
            isEnemy = teamName != g.client.teamName || teamName == "neutral" || g.client.teamName == "neutral";
        }

        /// <summary>
        /// Drains 100 health when any remains. When this is the local client in a car in
        /// multiplayer, the attacker with the greatest recorded damage this life is sent a kill to
        /// all, and the self-destruct message goes to the others.
        /// </summary>
        public void selfDestruct(string msg){

            if (curEntity.health > 0){
                curEntity.addHealth(-(100), PlayerEntity.InjuryCause.None);       
            }

            if (drivingCar && isClient && Game.isMultiplayer ){

                int greatestEnemyID = getGreatestEnemyID();

                
                if (g.hasClient) {
                    // -1 means no one damaged this player this life, so no kill is awarded.
                    if (greatestEnemyID != -1) netPlayer.photonView.RPC("RPCnewKill", PhotonTargets.All, greatestEnemyID, g.client.photonID);

                    netPlayer.photonView.RPC("RPCselfDestruct", PhotonTargets.Others, g.client.photonID, msg);
                }
            }


            

        }

        public Dictionary<int, DmgRecord> damageRecord;

        /// <summary>
        /// One attacker's share of damage in the current life; only projectile hits set
        /// timeOfLastProjectileDmg, and other causes leave it at 0.
        /// </summary>
        public class DmgRecord {
            public DmgRecord(float dmg, double time, PlayerEntity.InjuryCause cause) {
                this.dmg = dmg;
                this.cause = cause;

                if (cause == PlayerEntity.InjuryCause.Projectile) {
                    this.timeOfLastProjectileDmg = time;
                }
                else {
                    this.timeOfLastProjectileDmg = 0;
                }
            }

            public float dmg;
            public double timeOfLastProjectileDmg;
            public PlayerEntity.InjuryCause cause;
        }

        /// <summary>
        /// Returns false to reject a projectile hit that comes too soon after the last one from the
        /// same attacker, and rejected hits are not added. With an interval of 0.1, a hit at 10.05
        /// after one at 10.00 is dropped, while 10.2 is kept and becomes the new reference time.
        /// Non-projectile hits always add, and cause is overwritten by the latest hit.
        /// </summary>
        public bool recordDamageThisLife(int enemyPhotonID, float dmg, PlayerEntity.InjuryCause injuryCause, double timestamp) {

            dmg = Mathf.Abs(dmg);
       

            // Created lazily because revive sets it to null.
            if (damageRecord == null) damageRecord=new Dictionary<int, DmgRecord>();
            if (!damageRecord.ContainsKey(enemyPhotonID)) {
                damageRecord.Add(enemyPhotonID, new DmgRecord(dmg, timestamp, injuryCause));
            }
            else {
                if (injuryCause == PlayerEntity.InjuryCause.Projectile) {

                    if (timestamp - damageRecord[enemyPhotonID].timeOfLastProjectileDmg < GameData.s.settings.minDmgIntervalAllowedFromSamePlayer) {
                        return false;
                    }
                    else {
                        damageRecord[enemyPhotonID].timeOfLastProjectileDmg = timestamp;
                    }
                }

                damageRecord[enemyPhotonID].dmg += dmg;
                damageRecord[enemyPhotonID].cause = injuryCause;
            }
            return true;
        }

        /// <summary>
        /// Returns the attacker key with the largest accumulated damage, or -1; only amounts above
        /// 0 can win, and on a tie the first entry enumerated keeps it.
        /// </summary>
        int getGreatestEnemyID() {
            if (damageRecord == null) return -1;

            float greatestDmg = 0;
            int greatestID = -1;

            foreach(KeyValuePair<int,DmgRecord> pair in damageRecord) {

                if (pair.Value.dmg > greatestDmg) {
                    greatestDmg = pair.Value.dmg;
                    greatestID = pair.Key;
                }
            }


            return greatestID;
        }

        /// <summary>
        /// dmg is a health delta passed straight to addHealth (selfDestruct uses -100), so the
        /// client's tallies add -dmg to count damage as positive. Returns the armour-adjusted
        /// value, or 0 when the client targets itself or the target is already dead.
        /// </summary>
        public float doDamage(PlayerEntity damagedEntity, float dmg, Vector3 relativePos, PlayerEntity.InjuryCause injuryCause) {


            Player damagedPlayer = damagedEntity.player;

            if (isClient && damagedEntity.hasPlayer && damagedPlayer.isClient) {
                Debug.LogError("OOPS! doDamage called on myself!");
                return 0;
            }

            if (damagedEntity.health <= 0) {
                return 0;
            }


            dmg = Zalritor.Core.Math.DamageMath.ApplyArmor(dmg, damagedEntity.armorCoef);


            if (isClient) {
                g.client.damageICausedSinceCapture += -dmg;

                if (damagedPlayer) {
                    damagedPlayer.dmgLocalPlayerCaused += -dmg;
                }
            }


            // Hits involving a bot or a pick-up are applied here without networking; a resulting
            // kill on a non-pick-up goes to the client's own bookkeeping or, for other attackers,
            // to BotManager.
            if (isBot || damagedEntity.isPickUp || (damagedPlayer && damagedPlayer.isBot)) {

                if (damagedPlayer && damagedPlayer.isBot){
                    damagedEntity.botBrain.dmgByPlayer(this, dmg);
                }

                damagedEntity.addHealth(dmg, injuryCause);
                if (damagedEntity.isPickUp == false && damagedEntity.health <= 0){

                    if (isClient) {
                        botKilledByLocalPlayer(damagedEntity);
                    }
                    else {

                        BotManager.s.botKillWon(this, damagedPlayer);
                    }

                }
            }

            else if (damagedPlayer && !damagedPlayer.isBot && g.hasClient) {

                // Human victims are damaged through an RPC to all clients, sent with the client's
                // photonID; car crushes pass the cause as an extra argument.
                if( injuryCause == PlayerEntity.InjuryCause.CarCrush ) {
					netPlayer.photonView.RPC("RPCdoDamage", PhotonTargets.All, g.client.photonID, damagedPlayer.photonID, dmg, relativePos, PlayerEntity.InjuryCause.CarCrush);
				}
				else { 
					netPlayer.photonView.RPC("RPCdoDamage", PhotonTargets.All, g.client.photonID, damagedPlayer.photonID, dmg, relativePos);
				}
            }

            return dmg;
        }












        /// <summary>
        /// Grants a fixed 50 XP; the local xpEarned hides the field, which addXPearned still
        /// updates. The message shows floor(50 × xpCoef), e.g. 75 for a coefficient of 1.5.
        /// </summary>
        public void valentineKill(){
            
            int xpEarned = 50;

            addXPearned(xpEarned);
            g.gameManager.informXPEarned(Mathf.FloorToInt(xpEarned * Game.xpCoef), "Valentine");
        }


        /// <summary>
        /// Credits a bot kill to the local player: the kill count, the published stat in
        /// multiplayer, XP from the bot's value for this killer's entity, and a team kill.
        /// </summary>
        void botKilledByLocalPlayer( PlayerEntity botEntity ) {
            killsWon++;
			
			g.gameManager.playerKilledEnemy(this);

			if (Game.isMultiplayer && isClient) {
				g.gameManager.setMyCustomProp("killsWon", g.client.killsWon.ToString());
			}

			int xpEarned = botEntity.getXPEarnedForKill(curEntity);

            addXPearned(xpEarned);
            g.gameManager.informXPEarned(Mathf.FloorToInt(xpEarned * Game.xpCoef), "Kill");

            g.addTeamKill(teamNameEnum);
        }

        void Update() {

            // Keeps the player object on its entity; if that throws, the player goes back to the
            // entity's spawn point or, without one, to the origin.
            if(curEntity != null){
                try{
                    tf.position = curEntity.tf.position;
                    tf.rotation = curEntity.tf.rotation;
                }catch{
                    print("OOPS!  Physics went bonkers!  Reseting!");

                        if(curEntity && curEntity.spawnTF) {
                    curEntity.tf.position = curEntity.spawnTF.position;
                    tf.position = curEntity.spawnTF.position;
                    } else {
                        tf.position = Vector3.zero;
                    }
                }
            }

            

            if (isClient == true && Game.s.isChatFocused == false) {
                if (GameData.s.settings.selfDestroyEnabled) {

                    // cSelfDestroy == 0 blocks a new start while a countdown runs; FixedUpdate
                    // resets it to 0 when the countdown ends.
                    if (cSelfDestroy == 0 && g.gameState != GameState.Countdown && Input.GetButton("SelfDestroy")) {
                        selfDestroy();
                    }
                }
            }


        }

        /// <summary>
        /// Enforces selfDestroyInterval between resets: with an interval of 30, a reset at 100 s
        /// and a retry at 110 s reports 20 seconds to wait. prevSelfKillTime starts at 0, so the
        /// first reset works only once Time.time passes the interval.
        /// </summary>
        public void selfDestroy() {
            float elapsedTime = Time.time - prevSelfKillTime;

            float resetInterval = GameData.s.settings.selfDestroyInterval;

            if(elapsedTime > resetInterval) {
               cSelfDestroy = GameData.s.settings.selfDestroyDur;
                g.inform("..RESETING..");

                prevSelfKillTime = Time.time;

            }
            else {
                g.inform("[You cannot Reset for "+Mathf.CeilToInt(resetInterval-elapsedTime)+" seconds]");
            }

        }

        /// <summary>
        /// Inside FixedUpdate Time.deltaTime equals the fixed step, so both counters advance by one
        /// physics step.
        /// </summary>
        void FixedUpdate() {
            secsSinceKilled += Time.deltaTime;


            if(isClient && cSelfDestroy > 0){
                cSelfDestroy -= Time.fixedDeltaTime;

                // Drains 0.3 health per step while health is above 2; at 50 steps per second a 3 s
                // countdown is 150 steps, up to 45 health, before selfDestruct removes the rest.
                if(curEntity.health > 2) curEntity.addHealth(-0.3f, PlayerEntity.InjuryCause.Suicide);

                if(cSelfDestroy < 0){
                    selfDestruct("Destroyed Themself!");
                    cSelfDestroy = 0;
                }
            }
        }

    }
}
