/*
 * Every periodToCheck seconds of unscaled time while in a room, asks RoomUtility whether the room
 * is inactive. On the first yes it reports to GameWatcher and disables itself, so the report is
 * sent once.
 */
#region

using UnityEngine;

#endregion

public class RoomInactiveChecker : MonoBehaviour {
    private float roomInactiveTimer;

    [SerializeField]
    private float periodToCheck = 10f;

    #region Lifecycle Methods

    private void Update() {
        if (PhotonNetwork.inRoom)
            CheckRoomInactive(PhotonNetwork.room);
    }

    #endregion

    #region Logic

    private void CheckRoomInactive(RoomInfo room) {
        roomInactiveTimer += Time.unscaledDeltaTime;
        if (roomInactiveTimer >= periodToCheck) {
            roomInactiveTimer = 0;
            bool isRoomInactive = RoomUtility.IsRoomInactive(PhotonNetwork.room);
            if (isRoomInactive) {
                enabled = false;
                GameWatcher.Instance.ReportInactiveRoom();
            }
        }
    }

    #endregion
}
