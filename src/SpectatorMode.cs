/*
 * Chooses which player the local spectator view follows and switches camera modes to match. A
 * player may be selected while the mode is inactive, but its CameraMode becomes Spectated only
 * while active; when no one qualifies, or the followed player dies, the default camera is shown
 * instead. LateUpdate keeps the default camera on the followed player's position and view, so that
 * fallback starts where the player's camera was.
 */
using UnityEngine;

public class SpectatorMode : MonoBehaviour {
    [SerializeField] private GameCamera defaultCamera;

    private bool active;
    private Transform defaultCameraRoot;
    private IPlayerInGame spectatedPlayer;

    public bool Active {
        get { return active; }
    }

    public Team SpectatorTeam {
        get; set;
    }

    public IPlayerInGame SpectatedPlayer {
        get { return spectatedPlayer; }
    }

    private bool DefaultCameraActive {
        get { return defaultCameraRoot.gameObject.activeSelf; }
        set { defaultCameraRoot.gameObject.SetActive(value); }
    }

    private void Awake() {
        defaultCameraRoot = defaultCamera.transform.parent;
    }

    private void LateUpdate() {
        if (spectatedPlayer != null) {
            if (spectatedPlayer.Alive) {
                UpdateDefaultCameraBy(spectatedPlayer);
            }
            else if (active) {
                // The dead player stays selected, and the default camera keeps the last view
                // copied before death.
                DefaultCameraActive = true;
            }
        }
    }

    public bool HasPlayersToSpectate(Team forTeam) {
        // Only counts are checked here, not whether any player is alive or can be spectated.
        if (forTeam == Team.Spectators && PlayersInGame.PlayerCount >= 1) {
            return true;
        }
        if (forTeam == Team.Hunters && PlayersInGame.HunterCount >= 1) {
            return true;
        }
        if (forTeam == Team.Props && PlayersInGame.PropCount >= 1) {
            return true;
        }
        return false;
    }

    public void Activate() {
        if (active) {
            return;
        }

        active = true;

        if (spectatedPlayer != null && spectatedPlayer.Alive) {
            spectatedPlayer.CameraMode = PlayerCameraMode.Spectated;
        }
        else if (spectatedPlayer != null && !spectatedPlayer.Alive) {
            DefaultCameraActive = true;
        }
        else {
            IPlayerInGame player = null;
            // The first player in PlayersInGame.All order that passes CanSpectatePlayer is taken.
            foreach (var p in PlayersInGame.All) {
                if (CanSpectatePlayer(p)) {
                    player = p;
                    break;
                }
            }

            if (player == null) {
                DefaultCameraActive = true;
            }
            else {
                SpectatePlayer(player);
            }
        }
    }

    public void Deactivate() {
        if (!active) {
            return;
        }

        active = false;

        ClearSpectatedPlayer();
    }

    public void SpectateNextPlayer() {
        if (spectatedPlayer == null) {
            return;
        }

        var player = spectatedPlayer;
        // At most PlayerCount steps, one full lap: with 3 players it tries up to 3 successors and,
        // if none qualifies, keeps the current one.
        for (int i = 0; i < PlayersInGame.PlayerCount; i++) {
            player = PlayersInGame.FindNextPlayer(player);
            if (CanSpectatePlayer(player)) {
                SpectatePlayer(player);
                break;
            }
        }
    }

    public void SpectatePrevPlayer() {
        if (spectatedPlayer == null || PlayersInGame.PlayerCount == 0) {
            return;
        }

        var player = spectatedPlayer;
        for (int i = 0; i < PlayersInGame.PlayerCount; i++) {
            player = PlayersInGame.FindPrevPlayer(player);
            if (CanSpectatePlayer(player)) {
                SpectatePlayer(player);
                break;
            }
        }
    }

    public bool CanSpectatePlayer(IPlayerInGame player) {
        if (SpectatorTeam == Team.Hunters && player.Kind != PlayerKind.Hunter) {
            return false;
        }
        if (SpectatorTeam == Team.Props && player.Kind != PlayerKind.Prop) {
            return false;
        }
        // Any CameraMode other than Disabled excludes the player, including the one already
        // spectated.
        return player.Alive && player.CameraMode == PlayerCameraMode.Disabled;
    }

    public void SpectatePlayer(IPlayerInGame player) {
        // Clearing first resets the old player's camera and hides the default camera before the
        // new choice.
        ClearSpectatedPlayer();
        spectatedPlayer = player;

        if (active) {
            spectatedPlayer.CameraMode = PlayerCameraMode.Spectated;
        }
    }

    private void ClearSpectatedPlayer() {
        // Dead players' camera modes are left untouched.
        if (spectatedPlayer != null && spectatedPlayer.Alive) {
            spectatedPlayer.CameraMode = PlayerCameraMode.Disabled;
        }
        spectatedPlayer = null;

        DefaultCameraActive = false;
    }

    private void UpdateDefaultCameraBy(IPlayerInGame player) {
        defaultCameraRoot.position = player.Center;
        defaultCamera.Rotation = player.PlayerCamera.Rotation;
        defaultCamera.Tilt = player.PlayerCamera.Tilt;
    }
}
