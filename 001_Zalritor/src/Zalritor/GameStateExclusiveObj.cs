/*
 * Shows or hides one object in response to game-state and network-status events, each with include
 * and exclude lists. Awake picks the target, using its own GameObject when none is set, and
 * subscribes to both static events; OnDestroy removes both subscriptions. A game-state change
 * always sets the active flag, while a network status changes it only when that status is in one
 * of the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
public class GameStateExclusiveObj : MonoBehaviour
{
    [SerializeField]
    private List<GameState> includeStates = new List<GameState>();
    [SerializeField]
    private List<GameState> excludeStates = new List<GameState>();
    [SerializeField]
    [Space(20)]
    private List<NetStatus> includeNetStatus = new List<NetStatus>();
    [SerializeField]
    private List<NetStatus> excludeNetStatus = new List<NetStatus>();
    public GameObject exclusiveObj;

    void Awake()
    {
        if ( exclusiveObj == null )
            exclusiveObj = gameObject;
        Game.OnGameStateChanged += gameStateChanged;
        NetworkStatus.onStatusChange += netStatusChanged;
    }

    private void gameStateChanged( GameState newState )
    {
        bool state = true;
        // A non-empty include list keeps the object active only in those states: [Battle] means
        // active in Battle alone. An empty include list means active unless the state is excluded.
        if ( includeStates.Count > 0 && !includeStates.Contains( newState ) )
            state = false;
        else if ( excludeStates.Contains( newState ) )
            state = false;
        exclusiveObj.SetActive( state );
    }

    private void netStatusChanged( NetStatus newNetStatus )
    {
        if ( exclusiveObj == null )
        {
            print( "NULL: " + exclusiveObj );
            return;
        }
        // Include is applied after exclude, so a status in both lists leaves the object active.
        if ( excludeNetStatus.Contains( newNetStatus ) )
            exclusiveObj.SetActive( false );
        if ( includeNetStatus.Contains( newNetStatus ) )
            exclusiveObj.SetActive( true );
    }

    private void OnDestroy()
    {
        Game.OnGameStateChanged -= gameStateChanged;
        NetworkStatus.onStatusChange -= netStatusChanged;

    }
}
}
