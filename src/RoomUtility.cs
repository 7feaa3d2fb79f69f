/*
 * Checks rooms against the local room settings. IsRoomValid requires a matching player limit and a
 * non-empty level name on the allowed list. IsRoomInactive flags a room whose current phase has
 * run longer than its configured length plus RoomInactiveAfterSec.
 */
#region

using System.Linq;
using ExitGames.Client.Photon;

#endregion

public static class RoomUtility {
    private const float RoomInactiveAfterSec = 60f;

    public static bool IsRoomValid(RoomInfo room) {
        RoomSettings settings = Game.My.RoomSettings;

        if (room.MaxPlayers != settings.maxPlayers)
            return false;

        var levelName = room.Get<string>(RoomProps.Level, null);
        if (string.IsNullOrEmpty(levelName) || !settings.levels.Contains(levelName))
            return false;

        return true;
    }

    public static bool IsRoomInactive(RoomInfo room) {
        RoomSettings settings = Game.My.RoomSettings;
        // These unboxing casts need each property stored with exactly the cast type.
        var roomState = (RoomState) room.CustomProperties[RoomProps.RoomState];

        var fixTimeError = -RoomInactiveAfterSec;

        if (roomState == RoomState.RoundBegin) {
            var roundBeginTime = (float) room.CustomProperties[RoomProps.RoundBeginTime];
            var elapsed = (float) PhotonNetwork.time - roundBeginTime;
            // Example: with beginRoundTime 10 and 75 s elapsed, 10 - 75 = -65 is below -60, so the
            // room is inactive; at 70 s the result is exactly -60, which is not yet inactive.
            return settings.beginRoundTime - elapsed < fixTimeError;
        }

        if (roomState == RoomState.RoundRun) {
            var roundRunTime = (float) room.CustomProperties[RoomProps.RoundRunTime];
            var elapsed = (float) PhotonNetwork.time - roundRunTime;
            return settings.roundTime - elapsed < fixTimeError;
        }

        if (roomState == RoomState.RoundEnd) {
            var roundEndTime = (float) room.CustomProperties[RoomProps.RoundEndTime];
            var elapsed = (float) PhotonNetwork.time - roundEndTime;
            return settings.endRoundTime - elapsed < fixTimeError;
        }

        if (roomState == RoomState.MatchEnd) {
            var matchEndTime = (float) room.CustomProperties[RoomProps.MatchEndTime];
            var elapsed = (float) PhotonNetwork.time - matchEndTime;
            return settings.endMatchTime - elapsed < fixTimeError;
        }

        // Any other state, such as Idle, never counts as inactive.
        return false;
    }
}
