/*
 * The game's own enums. The first member of each is what an unset field or inspector value holds:
 * no team, no game state, no play mode, not connected. GameState travels in the room property
 * "curGameState" as an int, so its values must not be reordered.
 */
namespace Zalritor
{
    /// Spectator is the "no team" value (AircraftCarrier reports it as unassigned); Red and Blue print
    /// as "red"/"blue" once lower-cased, the team strings the rest of the game uses.
    public enum TeamName { Spectator, Red, Blue }

    /// None: a room nobody has started (joiners leave it). idle is the lobby's name for that same
    /// state, so the room browser hides rooms still in None.
    public enum GameState { None, idle = None, Lobby, Countdown, Battle, Racing, FlagCaptured, GoalWon, FinishRace, Results }

    public enum PentityType { Car, Jet, Boat }

    public enum ArenaMode { CaptureTheFlag, TeamDeathMatch }

    /// Standby: no play mode chosen yet (spawns high up in the air). Declared in Zalritor so it hides UnityEngine.PlayMode.
    public enum PlayMode { Standby, Arena, Race, Defend, Kids }

    public enum NetStatus { NotConnected, Connected, Offline }

    public enum SoundType { HitBlast }

    /// How SponsorExclusiveObj removes its object ("Destory" is the name the callers use).
    public enum DisableType { DeActivate, Destory }

    /// A transform's local axis, as Gun/mgGun.getLocalRotAxis reads it.
    public enum Axis { Forward, Right, Up }
}
