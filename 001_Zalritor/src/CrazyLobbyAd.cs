/*
 * On scene start, tells the CrazyGames SDK that gameplay has stopped when CrazyGames is the target
 * publisher. It skips this when the player returned from the garage less than ten seconds earlier.
 * That check reads the PlayerActionTracking log, and if no tracker exists the skip never applies.
 * adCompleted relays to the onAdCompleted event for listeners wired in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class CrazyLobbyAd : MonoBehaviour
{
    public UnityEvent onAdStart, onAdCompleted;

    void Start()
    {
        // don't give ad if we just came from CrazyGarage
        if (PlayerActionTracking.s)
        {
            // Null when no return from the garage has been logged, in which case the ad request
            // goes ahead.
            var mostRecentGarageTransition = PlayerActionTracking.s.GetMostRecentAction(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage);
            if (mostRecentGarageTransition != null)
            {
                float elapsedTimeSinceGarage = mostRecentGarageTransition.elapsedTime;
                // Seconds of game time: a return logged 4 seconds ago aborts, while one logged 12
                // seconds ago falls through to the publisher check.
                if (elapsedTimeSinceGarage < 10)
                {
                    print("Aborting ad request because elapsedTimeSinceGarage = " + elapsedTimeSinceGarage);
                    return;
                }
            }
        }

        if (Zalritor.GameData.s.settings.targetPublisher == Zalritor.Publisher.CrazyGames)
        {
            print("timeSinceStartup: " + Time.realtimeSinceStartup);

            CrazyGames.CrazySDK.Game.GameplayStop();
        }
    }

    void adCompleted()
    {
        onAdCompleted.Invoke();
    }

}

namespace Zalritor
{
    public enum Publisher
    {
        None,
        MartianGames,
        CrazyGames,
        Poki,
        Y8,
        GameDistribution
    }
}
