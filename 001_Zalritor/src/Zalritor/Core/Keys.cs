/*
 * Builders of the PlayerPrefs keys and the Photon room-property keys that are made from a name or a
 * number. Per-login keys start with the login and a dot, like the upgrade keys "<login>.<car>.<n>".
 * FlagOwner gives the room keys "flagOwner_red"/"flagOwner_blue" that a new room is created with.
 */
namespace Zalritor.Core.Keys
{
    public static class PlayerPrefsKeys
    {
        public static string GraphicsPanel(string settingName) => "GraphicsPanel." + settingName;
        public static string RoomOptionTreesEnabled(string mapName) => "RoomOptionTreesEnabled." + mapName;
        public static string ScreenResIndex(string title) => title + ".ScreenResIndexPlusOne";
        public static string OwnedMap(int mapId) => "OwnedMap." + mapId;
        public static string PerLoginRacesWon(string login) => login + ".RacesWon";
        public static string PerLoginNumberOfRacesDone(string login) => login + ".RacesDone";
        public static string PerLoginLevelPhasesCompleted(string login, int level) => login + ".Level" + level + ".PhasesCompleted";
        public static string PerLoginLevelPrevPhaseSelected(string login, int level) => login + ".Level" + level + ".PrevPhaseSelected";
    }

    public static class PhotonPropertyKeys
    {
        /// team is a team name in any case ("red", "Blue").
        public static string FlagOwner(string team) => "flagOwner_" + team.ToLowerInvariant();
    }
}
