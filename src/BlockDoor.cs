/*
 * Toggles a blocking object every frame from the local player's team and the room state: the block
 * is inactive only for hunters while the room is not in RoundBegin.
 */
#region

using UnityEngine;

#endregion

public class BlockDoor : MonoBehaviour {
    [SerializeField]
    private GameObject block;

    private PhotonPlayer localPlayer;
    private Room room;

    #region Lifecycle Methods

    private void Start() {
        localPlayer = PhotonNetwork.player;
        room = PhotonNetwork.room;
    }

    private void Update() {
        // A player without a team property counts as Spectators and so always gets the block.
        var team = localPlayer.Get<Team>(PlayerProps.Team, Team.Spectators);

        if (team == Team.Hunters) {
            var roomState = room.Get<RoomState>(RoomProps.RoomState, RoomState.Idle);
            var isBlocked = roomState == RoomState.RoundBegin;
            block.SetActive(isBlocked);
        }
        else {
            block.SetActive(true);
        }
    }

    #endregion
}
