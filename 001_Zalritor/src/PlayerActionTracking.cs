/*
 * Keeps a persistent, time-stamped log of player actions that other scenes can query. The first
 * tracker to start becomes s and survives scene loads. Later trackers leave s alone. Because s is
 * set in Start, another object's Start in the same scene may still find it null.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerActionTracking : MonoBehaviour
{
    public static PlayerActionTracking s;

    /// <summary>
    /// Entries are appended in time order, and GetMostRecentAction relies on that when it scans
    /// from the end.
    /// </summary>
    public List<PlayerAction> actions = new List<PlayerAction>();

    void Start()
    {
        // only one singleton instance is ever allowed at a time
        // This is pattern I usually use for Singletons
        if (s == null)
        {
            // Set the static instance reference to point to this object
            s = this;

            // Don't destroy this instance when we transition to another scene
            DontDestroyOnLoad(this);
        }
    }

    public void AddAction(ActionType type)
    {
        // Writes to the singleton's list rather than this instance's, so calls on a second tracker
        // still land in the shared log.
        s.actions.Add(new PlayerAction(Time.time, type));
        print("Added Action: " + type);
    }

    // search backwards through arraylist
    public PlayerAction GetMostRecentAction(ActionType type)
    {
        for (int i = actions.Count - 1; i >= 0; i--)
        {
            if (actions[i].type == type)
            {
                return actions[i];
            }
        }

        // Null means the action was never logged, and callers such as CrazyLobbyAd check for that.
        return null;
    }

    public class PlayerAction
    {
        public float time;
        public ActionType type;
        public float elapsedTime
        {
            get
            {
                // Both values are Time.time seconds since startup, so the gap holds across scene
                // loads: an action logged at 30 and read at 37 gives 7.
                return Time.time - time;
            }
        }

        public PlayerAction(float time, ActionType type)
        {
            this.time = time;
            this.type = type;
        }
    }

    public enum ActionType
    {
        ClickedReturnToLobbyFromGarage = 0,
    }
}
