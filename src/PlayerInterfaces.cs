/*
 * Callback contracts between the game flow and its listeners. IRoomHandler receives room, round,
 * match, level and spawn events. ILocalPlayerHandler receives the local player's deaths, kills and
 * rewards, and IPropObserver and IHunterObserver receive the events of a single prop or hunter.
 * IPlayerController attaches control to a player instance and later detaches it, and IPlayerInGame
 * is the view of one player in the game.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IRoomHandler
{
    void OnPlayerJoinToGame(PhotonPlayer player);
    void OnPlayerLeftGame(PhotonPlayer player);
    void OnPlayerRespawned(PhotonPlayer player);
    void OnRoomIdle();
    void OnRoundBegin();
    void OnRoundRun();
    void OnRoundEnd();
    void OnMatchEnd();
    void OnNewLevelLoading();
    void OnLevelSwitched();
    void OnOvertime(float time);
    void OnAutoTeamBalance();
    void OnSpawnHunter(Vector3 position, float rotation);
    void OnSpawnProp(int propItemId);
}

public interface ILocalPlayerHandler
{
    void OnHunterSuicidedBy(PropItem propItem);
    void OnPropDiedFrom(DamageType damageType);
    void OnPropKilledBy(PhotonPlayer hunter, DamageType damageType);
    /// <summary>
    /// The second overload carries the player who assisted the kill, alongside the hunter credited
    /// with it.
    /// </summary>
    void OnPropKilledBy(PhotonPlayer hunter, PhotonPlayer assistant, DamageType damageType);
    void GiveKillingRewardTo(PhotonPlayer killer, int points);
    void GiveKillingAssistRewardTo(PhotonPlayer assistant, int points);
    void GiveSurvivalReward(int points);
}

public interface IPlayerController
{
    void ActivateFor(GameObject playerInstance);
    void Deactivate();
}

public interface IPlayerInGame
{
    int Id { get; }
    PlayerKind Kind { get; }
    string Nickname { get; }
    bool Alive { get; }
    int Health { get; }
    int MaxHealth { get; }
    Vector3 HeadUp { get; }
    Vector3 Center { get; }
    GameCamera PlayerCamera { get; }
    /// <summary>
    /// CameraMode is the only member here that a caller can set; everything else is read as the
    /// player's current state.
    /// </summary>
    PlayerCameraMode CameraMode { get; set; }
}

public interface IPropObserver
{
    void OnTaunt(float durationInSec);
    void OnDisguise(PropItem propItem);
    void OnTakeDamage();
    void OnDiedFrom(DamageType damageType);
    void OnKilledBy(PhotonPlayer hunter, DamageType damageType, Dictionary<int, int> damageByHunters);
}

public interface IHunterObserver
{
    void OnDamageSelf();
    void OnSuicidedBy(PropItem propItem);
}
