/*
 * Spawns, runs and removes computer-controlled players in a Unity scene, and reports their kills,
 * flag captures and goals to the shared Game object. startSpawnBots makes a fresh bots list and
 * starts the spawnBots coroutine, which calls spawnBot once per bot with a growing delay. Each
 * spawned Player joins both bots and the game's other players, and FixedUpdate steps every bot
 * brain while isActive is set. isActive and cBotSpawn are the shared state: destroyAllBots clears
 * both and stops the coroutine, and the room join/leave and enable/disable handlers switch between
 * spawning and clearing.
 */
using System.Collections;
using UnityEngine;

namespace Zalritor
{
public class BotManager : MonoBehaviour
{
    public bool              dbMode;
    public string[]          assignNicknames;
    public Transform         blueSpawnTF;
    public Transform         redSpawnTF;
    /// <summary>
    /// Number of bots spawnBots tries to create; in race mode Awake replaces it with totalRacers
    /// minus one, so for 6 racers it becomes 5.
    /// </summary>
    public int               totalBots = 4;
    /// <summary>
    /// One-based car prefab number given to every bot when above zero; at zero, spawnBots picks
    /// from carLevelOrder, or sets this from the client's team when the first prefab is a soldier.
    /// </summary>
    public int               forceCarChoiceNum;
    public float             botDamageCoef = 1f;
    public float             botSpeedCoef = 0.7f;
    /// <summary>
    /// Per-bot throttle step, scaled by botSpeedCoef and by the bot's id in spawnBot.
    /// </summary>
    public float             drivingSpeedVariance = 0.1f;
    public bool              spawnRandomPoint = true;
    /// <summary>
    /// Cap on spawnCount; zero means no cap, both in spawnBots and in countEnemySpawn.
    /// </summary>
    public int               maxSpawnCount;
    [System.NonSerialized]
    public int spawnCount;
    [System.NonSerialized]
    public System.Collections.Generic.List<Player> bots;
    /// <summary>
    /// One-based number of the bot being spawned in the current run; spawnBot reads it for the
    /// nickname, player ids and brain id, so it must be incremented before spawnBot runs.
    /// </summary>
    private int              cBotSpawn;
    private Game             g;
    public bool              isActive { get; set; }
    public static   BotManager   s;
    public float             botSpawnDelay = 1f;

    /// <summary>
    /// Set by OnDisable so OnEnable respawns only after a real disable, not on the first enable.
    /// </summary>
    private bool wasDisabled;

    void Awake()
    { 
        g = Game.s; 
        s = this;
        if ( Game.playMode == PlayMode.Race )
            totalBots = Game.totalRacers - 1;
        isActive = false;
    }

    public void otherPlayerJoinedRoom()
    {
        print("otherPlayerJoinedRoom");
        if ( isActive ) // host calls killBots on all clients, so that his bots will not get out of sync with his resimulator's bots
        {
            // destroyAllBots also clears isActive, which lets a later allPlayersLeftRoom start
            // spawning again.
            destroyAllBots();
            if ( GameData.s.settings.isSoccarGame )
                SoccarBall.s.reportClientTouch();
        }
    }

    public void allPlayersLeftRoom()
    {
        // Bots already running means a spawn coroutine exists; starting another would spawn a
        // second set into the same list.
        if ( isActive )
            return;
        print("allPlayersLeftRoom");
        if ( GameData.s.settings.isSoccarGame )
            SoccarBall.s.reportClientTouch();
        startSpawnBots();
    }

    private void OnDisable()
    {
        wasDisabled = true;
        // destroyAllBots returns at once when no bots are active, so a disable with no bots only
        // records wasDisabled.
        destroyAllBots();
    }

    void OnEnable()
    {
        if ( wasDisabled ) // dirty: 0 bots in solo mode if ButtonSingleplayer was presesd during main menu
            startSpawnBots();
        wasDisabled = false;
    }

    public void startSpawnBots()
    {
        // With fewer than one bot, nothing changes and isActive keeps its previous value.
        if ( totalBots < 1 )
            return;
        isActive = true;
        // The list must exist before the coroutine runs because spawnBot adds to it.
        bots = new System.Collections.Generic.List<Player>();
        // Started by name so that StopCoroutine("spawnBots") in destroyAllBots can stop it.
        StartCoroutine( "spawnBots" );
    }

    private IEnumerator spawnBots()
    {
        isActive = true;
        cBotSpawn = 0;
        var entityPrefabs = GameData.s.settings.carPrefabs;
        int difficultyLevel = totalBots;
        int totalCars = GameData.s.settings.carPrefabs.Length;
        int carChoiceNum = 1;
        // Clamping to the prefab count keeps the carLevelIndex computed below within the number of
        // cars.
        if ( difficultyLevel > totalCars )
            difficultyLevel = totalCars;
        // Post-increment compares the old count, so the body sees one-based numbers: with
        // totalBots 4 it runs for cBotSpawn 1, 2, 3 and 4.
        while ( cBotSpawn++ < totalBots )
        {
            // isActive is checked both before and after the wait because destroyAllBots can run
            // while the coroutine is waiting.
            if ( !isActive )
                break;
            if ( maxSpawnCount > 0 && spawnCount >= maxSpawnCount )
                break;
            if ( botSpawnDelay > 0 ) // got to be longer than gotoSpawnPoint() wait duration
                yield return new WaitForSeconds( (botSpawnDelay * cBotSpawn) + (Random.value * botSpawnDelay) );
	        if ( !isActive )
                break;
            // Once set here the value stays nonzero, and this class does not reset it, so later
            // bots and later runs reuse the same choice.
            if ( forceCarChoiceNum == 0 && entityPrefabs[0].GetComponent<mgSoldier>() != null )
                forceCarChoiceNum = g.client.teamNameEnum == TeamName.Red ? 1 : 2;
            if ( forceCarChoiceNum > 0 )
                carChoiceNum = forceCarChoiceNum;
            else if ( totalCars <= 1 ) // total < 2 bug, for testing
                carChoiceNum = 1;
            else {
                // Bots walk carLevelOrder downward: with 4 bots and 6 prefabs, bots 1 to 4 use
                // indices 3, 2, 1, 0; with 8 bots and 3 prefabs, every bot after the third clamps
                // to 0.
                int carLevelIndex = difficultyLevel-cBotSpawn; 
                if ( carLevelIndex < 0 )
                    carLevelIndex = 0;
                carChoiceNum = GameData.s.settings.carLevelOrder[carLevelIndex];
            }
            // Bots from this path always join the client's enemy team, so g.client must be set.
            spawnBot( carChoiceNum, g.client.enemyTeamName );
        }
    }

    /// <summary>
    /// Both the training sim and bots use this "client" to spawn themselves, so the following 
    /// defaults are intended for the training sim:
    /// 1) The bots speed is purposefully slightly slower than the hosts speed.
    /// 2) The bots effective damageDealt and armor is set to default when for: less isEnemy
    /// </summary>
    public Player spawnBot( int carChoiceNum, string teamAssignment, Transform botSpawnTF = null )
    {
        isActive = true;
        // carChoiceNum is one-based, hence the minus one.
        GameObject go = Instantiate( GameData.s.settings.carPrefabs[carChoiceNum-1] );
        Player botPlayer = go.AddComponent<Player>();
        // Names are read in spawn order, so bot n takes assignNicknames[n-1]; without names it is
        // called "Bot n".
        if ( assignNicknames.Length > 0 )
            botPlayer.nickname = assignNicknames[cBotSpawn-1];
        else
            botPlayer.nickname = "Bot " + cBotSpawn;
        go.name = botPlayer.nickname;
        // whether isBot is used for determining team/spawnPos, and most importantly entity type (npc, driver, or rider)
        botPlayer.init( false, cBotSpawn, cBotSpawn, teamAssignment, carChoiceNum, true ); // last param meaning: whether isBot, isMinion, or isRemoteInstance. 
        g.addOtherPlayer( botPlayer );
        PlayerEntity entity = botPlayer.curEntity;
        mgCar car = null;
        // Exact type comparison, so an entity whose type derives from mgCar is not treated as a
        // car here.
        if ( entity.GetType() == typeof( mgCar ) )
            car = entity as mgCar;
        // A jet with an aircraft carrier always spawns on the carrier, even when a spawn transform
        // was passed in.
        if ( car && car.pentityType == PentityType.Jet && car.jetParams.aircraftCarrier )
            botSpawnTF = car.jetParams.aircraftCarrier.spawnPosTF;
        else if ( botSpawnTF == null )
        {
            // With a client, bots use the client's enemy-team spawn; otherwise they use their own
            // team's. Any name other than "blue" picks the red spawn.
            if ( g.hasClient )
                botSpawnTF = g.client.enemyTeamName == "blue" ? blueSpawnTF : redSpawnTF;
            else
                    botSpawnTF = botPlayer.teamName == "blue" ? blueSpawnTF : redSpawnTF;
        }
        entity.spawnTF = botSpawnTF;
        entity.botBrain.id = cBotSpawn;
        if ( !entity.useParachuteSpawn )
        {
            // soldier must be grounded first, 
            if ( entity.GetType() == typeof( mgSoldier ) )
            {
                (entity as mgSoldier).groundSpawn( g.client.tf.position + mgExtensions.rnd(Vector3.one,100f,false) );
                // The soldier is first grounded near the client's position; a new transform is
                // then made where it landed, so initPos uses that point instead of the team spawn.
                botSpawnTF = new GameObject( "spawnPos" + entity.tf.name ).transform;
                botSpawnTF.position = entity.tf.position;
            }
            entity.initPos( botSpawnTF );
        }
        else if ( botPlayer.soldier && entity.useParachuteSpawn )
            botPlayer.soldier.parachuteSpawn();
        if ( botPlayer.drivingCar )
        {
            float baseSpeedCoef = g.client.curEntity.throttleCoef;
            // Throttle rises with brain id: client throttleCoef 1, variance 0.1 and botSpeedCoef
            // 0.7 give bot 1 a value of 1.0 and bot 3 a value of 1 + 2 × 0.1 × 0.7 = 1.14.
            botPlayer.drivingCar.throttleCoef = baseSpeedCoef + ((entity.botBrain.id-1) * drivingSpeedVariance * botSpeedCoef);
            if ( Game.playMode == PlayMode.Race )
            {
                botPlayer.drivingCar.isRaceBot = true;
                // Race bots get evenly stepped speeds, with each later-spawned bot one
                // botSpeedSeparation faster.
                entity.botBrain.speedCoef = GameManagerRace.s.baseBotSpeedCoef + (cBotSpawn * GameManagerRace.s.botSpeedSeparation );
            }
        }
        // destroy not only the controller, as was previously assumed when these npc's were called, "isRemote":
        Destroy( botPlayer.curEntity.carCam );
        bots.Add( botPlayer );
        // Only enemy bots count toward spawnCount; the result is ignored here, because spawnBots
        // checks the cap before spawning.
        if ( botPlayer.isEnemy )
            countEnemySpawn( botPlayer );
        if ( spawnRandomPoint && botPlayer.drivingCar )
            botPlayer.drivingCar.gotoBestSpawnPoint( g.client.tf.position );
        return botPlayer;
    }

    /// <summary>
    /// With maxSpawnCount 3, this returns true three times and then false; at 0 every call counts
    /// and returns true.
    /// </summary>
    public bool countEnemySpawn( Player playerBot )
    {
        if ( spawnCount < maxSpawnCount || maxSpawnCount == 0 )
            { spawnCount++; return true; }
        else
            return false;
    }

    public void allEnemyBotsTargetClient( float _permaAnger = 0 )
    {
        print( "allBotsTargetPlayer()" );
        foreach ( Player b in bots )
            if ( b.isEnemy )
                b.curEntity.botBrain.intendTargetClient( _permaAnger );
    }

    // this function is called: 
    // 1) at the end of va round from GameManager da battle stat report is called by the ControlsButtonResults.reportWinner()
    // 2) when the last player leaves the room
    // 3) when a new player joins the room
    void destroyAllBots()
    {
        // Repeat calls do nothing until a new spawn sets isActive again.
        if ( !isActive )
            return;
        print("destroyAllBots!");
        isActive = false;
        StopCoroutine( "spawnBots" );
        foreach ( Player b in bots ) 
        {
            // A carried flag is dropped first, and dropping returns it to its base before the
            // carrier is removed.
            if ( b.curEntity.flagAttached )
            {
                print("EXITING player was carrying flag, so we must now cleanup the flag for him!");
                b.curEntity.flagAttached.drop( "All Bots Destroyed" );
            }
            b.curEntity.addHealth( -100, PlayerEntity.InjuryCause.Suicide );
            g.removeOtherPlayer( b );
            if ( b.drivingCar && b.canExitCar )
                b.drivingCar.ejectPlayer( false );
            if ( b.curEntity )
                Destroy( b.curEntity.gameObject );
        }
        // A new list and a zeroed counter make the next run number bots from 1 again; spawnCount
        // is kept, so a maxSpawnCount cap spans runs.
        bots = new System.Collections.Generic.List<Player>();
        cBotSpawn = 0;
    }

    public void botKillWon( Player playerKiller, Player playerKilled )
    {
        PlayerEntity entityKiller = playerKiller.curEntity;
        PlayerEntity playerEntityKilled = playerKilled.curEntity;
        // Credits the kill, its XP and a team kill to the killer, then resets the victim's
        // per-life counters.
        entityKiller.player.killsWon++; 
        int xpGained = entityKiller.getXPEarnedForKill( playerEntityKilled );
        entityKiller.player.addXPearned( xpGained );
        g.addTeamKill( playerKiller.teamNameEnum );
        playerEntityKilled.player.dmgLocalPlayerCaused = 0;
        playerEntityKilled.player.secsSinceKilled = 0;
        playerEntityKilled.player.killedHoldingFlag = false;
        string wasOrWere = "was";
        // A player named "You" gets plural wording, e.g. "You were killed by Bot 2!".
        if ( playerEntityKilled.player.nickname == "You" )
            wasOrWere = "were";
        string msg = playerEntityKilled.player.nickname + " " + wasOrWere + " killed by " + entityKiller.player.nickname + "!";
        if ( g.gameState == GameState.Battle )
            g.inform( msg, 2 );
        // The game manager is told only when the victim is the local client.
        if ( playerKilled == g.client )
            g.gameManager.botKill( entityKiller.player, g.client );
    }

    public void flagGrab( Flag flag, PlayerEntity botCurEntity )
    {
        if ( g.gameState != GameState.Battle )
        {
            print( "OOPS! flagGrab() called but we are not in Battle mode yet!" );
            return;
        }
        // The message names the client's team, not the flag's own team.
        string msg = botCurEntity.player.nickname + " grabbed " + g.client.teamName + " flag!";
        g.inform( msg, 1 );
    }

    public void flagWon( PlayerEntity botCurEntity ) 
    {
        if ( g.gameState == GameState.Results )
            return;
        Player player = botCurEntity.player;
        string msg = player.nickname + " captured the flag!";
        g.inform( msg, 5 );
        g.winningTeam = player.teamName;
        g.flagCaptured( player.curEntity );
        // Only the team names "red" and "blue" add to a flag tally.
        if ( g.winningTeam == "red" )
            g.teamRedFlags++;
        else if ( g.winningTeam == "blue" )
            g.teamBlueFlags++;
        g.updateTeamStats();
        int numEnemies = g.getTeamEnemies( player ).Length;
        int xpWon = Mathf.FloorToInt( GameData.s.settings.flagWinBonusCoef * ( numEnemies + 1 ) );
        // Example: flagWinBonusCoef 10 with 3 enemies gives floor(10 × 4) = 40; with a distance
        // coefficient of 0.01 and distBetweenBases 500, that becomes round(40 × 5) = 200.
        xpWon = Mathf.RoundToInt( xpWon * GameData.s.settings.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases);
        player.addXPearned( xpWon );
        player.damageICausedSinceCapture = 0;
        
    }

    public void goalWon( PlayerEntity botCurEntity ) 
    {
        if ( g.gameState == GameState.Results )
            return;
        string msg = botCurEntity.player.nickname + " Scored!";
        botCurEntity.player.goalsWon++;
        g.addTeamGoal( botCurEntity.player.teamNameEnum, botCurEntity.player );
        g.inform( msg, 2 );
        // Because numEnemies is fixed at 1, goal XP is xpEarnedForGoal doubled and floored, then
        // scaled: 25 gives 50, and earnXPcoef 1.5 turns that into 75.
        int numEnemies = 1;
        int xpWon = Mathf.FloorToInt( GameData.s.settings.xpEarnedForGoal * ( numEnemies + 1 ) );
        xpWon = Mathf.RoundToInt( xpWon * GameData.s.settings.earnXPcoef);
        botCurEntity.player.addXPearned( xpWon );
    }

    void FixedUpdate()
    {
        // destroyAllBots clears isActive before it empties the list, so no brain is stepped during
        // teardown.
        if ( !isActive )
            return;
        foreach ( Player b in bots ) 
            b.curEntity.botBrain.fixStepBot();
    }
}
}
