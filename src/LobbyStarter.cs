/*
 * Marks the lobby stage and reports it, then connects to multiplayer with the app version; leaving
 * is reported when the object is destroyed.
 */
using UnityEngine;

public class LobbyStarter : MonoBehaviour {
    private void Awake() {
        Game.My.Stage = GameStage.Lobby;

        Game.My.Analytics.OnJoinToLobby();
    }

    private void OnDestroy() {
        Game.My.Analytics.OnLeaveLobby();
    }

    private void Start() {
        Game.My.Multiplayer.Version = Game.My.Version;
        Game.My.Multiplayer.Connect();
    }
}
