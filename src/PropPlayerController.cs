/*
 * Local-player controller for a prop; it gates the polymorph ability on profile charge and
 * cooldown. Each LateUpdate refreshes the HUD, advances the taunt state machine and grants
 * survival rewards. Taunting runs Idle → SilenceCountdown → WaitingForPlaying → Playing. A
 * size-based silence timer starts only while the room is in RoundRun. When it expires a random
 * taunt is requested, and the machine waits until the prop reports OnTaunt with its length.
 * Survival time counts from activation in Photon network time and sets both the 20-second rewards
 * and the killer and assist points.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class PropPlayerController : MonoBehaviour, IPlayerController, IPropObserver
{
    [SerializeField]
    PropHUD propHud;

    IGameService gameService;
    MechanicsSettings mechanicsSettings;
    ILocalPlayerHandler localPlayerHandler;

    Prop prop;
    PropControl propControl;
    Room room;

    float nextAbilityTime;

    /// <summary>
    /// The last whole second already rewarded, so one 20-second mark pays out once across many
    /// frames.
    /// </summary>
    float prevSurvivalRewardTime;                   // seconds
    float survivalStartTime;                        // seconds

    TauntState tauntState;

    ObscuredFloat tauntDuration;
    ObscuredFloat tauntCountdown;
    ObscuredFloat silenceDuration;
    ObscuredFloat silenceCountdown;




    void Awake()
    {
        gameService = Game.My.Service;
        mechanicsSettings = Game.My.MechanicsSettings;
        localPlayerHandler = GetComponentInParent<ILocalPlayerHandler>();
        room = PhotonNetwork.room;
    }

    void LateUpdate()
    {
        if (prop == null)
        {
            return;
        }

        bool charged = gameService.Profile.AbilityCharge > 0;
        propControl.CanUseAbility = charged && Time.unscaledTime > nextAbilityTime;
        UpdateHud();
        UpdateTaunting();
        UpdateSurvivalRewarding();
    }




    #region IPropObserver

    void IPropObserver.OnTaunt(float durationInSec)
    {
        // Stored before the state change because SetTauntState(Playing) copies it into
        // tauntCountdown.
        tauntDuration = durationInSec;
        SetTauntState(TauntState.Playing);
    }

    void IPropObserver.OnDisguise(PropItem propItem)
    {
    }

    void IPropObserver.OnTakeDamage()
    {
    }

    void IPropObserver.OnDiedFrom(DamageType damageType)
    {
        localPlayerHandler.OnPropDiedFrom(damageType);
    }

    void IPropObserver.OnKilledBy(PhotonPlayer hunter, DamageType damageType, Dictionary<int, int> damageByHunters)
    {
        // Survived 65 s gives the killer 3 points and the assist max(1, 3/2) = 1; under 20 s the
        // killer still gets 1.
        int hunterScores = CalculatePointsForKilledProp();
        localPlayerHandler.GiveKillingRewardTo(hunter, hunterScores);

        // The assist is the other hunter with the most recorded damage, or null if there is none.
        PhotonPlayer hunterAssistant = LookForKillerAssistant(hunter, damageByHunters);
        if (hunterAssistant != null)
        {
            int assistPoints = Mathf.Max(1, hunterScores / 2);
            localPlayerHandler.GiveKillingAssistRewardTo(hunterAssistant, assistPoints);
        }

        if (hunterAssistant == null)
        {
            localPlayerHandler.OnPropKilledBy(hunter, damageType);
        }
        else
        {
            localPlayerHandler.OnPropKilledBy(hunter, hunterAssistant, damageType);
        }
    }

    #endregion




    public void ActivateFor(GameObject playerInstance)
    {
        prop = playerInstance.GetComponent<Prop>();
        propControl = playerInstance.GetComponent<PropControl>();

        prop.ProvideObserver(this);
        propControl.Aim = propHud.Aim;
        propControl.OnAbilityUsed += PropControl_OnAbilityUsed;

        nextAbilityTime = 0;

        // PhotonNetwork.time is the shared network clock, so the start mark lines up with
        // HowLongSurvive.
        survivalStartTime = (float)PhotonNetwork.time;

        gameObject.SetActive(true);
        propHud.Show();
        SetTauntState(TauntState.Idle);

        // With 0 here, second 0 fails the "!= prev" check, so the first survival reward comes at
        // 20 s.
        prevSurvivalRewardTime = 0;
    }

    public void Deactivate()
    {
        propControl.OnAbilityUsed -= PropControl_OnAbilityUsed;

        prop = null;
        propControl = null;

        gameObject.SetActive(false);
        propHud.Hide();
    }

    void PropControl_OnAbilityUsed()
    {
        nextAbilityTime = Time.unscaledTime + mechanicsSettings.polymorphCooldown;
        this.gameService.ConsumeAbilityCharge(Ability.Polymorph);
    }

    void UpdateHud()
    {
        propHud.DisplayHealth(prop.Health, prop.MaxHealth);
        propHud.DisplayCharge(gameService.Profile.AbilityCharge);
        propHud.DisplayAbilityCooldown(nextAbilityTime - Time.unscaledTime, mechanicsSettings.polymorphCooldown);
    }

    int CalculatePointsForKilledProp()
    {
        float secondsSurvived = HowLongSurvive();
        // Whole 20-second blocks survived, floored at 1.
        int wonPoints = (int)(secondsSurvived / 20);
        wonPoints = Mathf.Max(1, wonPoints);

        return wonPoints;
    }

    PhotonPlayer LookForKillerAssistant(PhotonPlayer killer, Dictionary<int, int> damageByHunters)
    {
        // Highest damage first; hunters no longer found in the room and the killer are skipped.
        var sorted = damageByHunters.OrderByDescending(i => i.Value);
        foreach (var pair in sorted)
        {
            var hunter = PhotonPlayer.Find(pair.Key);
            if (hunter == null || hunter.ID == killer.ID)
            {
                continue;
            }
            return hunter;
        }

        return null;
    }

    void UpdateSurvivalRewarding()
    {
        // No survival reward while no hunter is alive.
        bool canGive = TeamUtility.HasAlivePlayersIn(Team.Hunters);

        if (canGive)
        {
            int secondsSurvived = (int)HowLongSurvive();
            // One whole second spans many frames, e.g. 40.0–40.99 s all give 40; comparing with
            // the last rewarded second pays only the first of them.
            if ((secondsSurvived % 20) == 0 && secondsSurvived != prevSurvivalRewardTime)
            {
                prevSurvivalRewardTime = secondsSurvived;
                localPlayerHandler.GiveSurvivalReward(1);
            }
        }
    }

    float HowLongSurvive()
    {
        // Floored at 0 so a read before the start mark never gives a negative time.
        float secondsSurvived = ((float)PhotonNetwork.time - this.survivalStartTime);
        return Mathf.Max(0f, secondsSurvived);
    }

    void UpdateTaunting()
    {
        // Room state comes from room properties and defaults to Idle when unset.
        bool canRunSilenceCountdown = room.Get(RoomProps.RoomState, RoomState.Idle) == RoomState.RoundRun;

        switch (tauntState)
        {
            case TauntState.Idle:
                {
                    if (canRunSilenceCountdown)
                    {
                        SetTauntState(TauntState.SilenceCountdown);
                    }
                }
                break;

            case TauntState.SilenceCountdown:
                {
                    silenceCountdown = silenceCountdown - Time.unscaledDeltaTime;
                    if (silenceCountdown <= 0)
                    {
                        // Leaving WaitingForPlaying needs OnTaunt from the prop, which switches to
                        // Playing.
                        prop.PlayRandomTaunt();
                        SetTauntState(TauntState.WaitingForPlaying);
                    }
                    else
                    {
                        propHud.DisplaySilenceCountdown(silenceCountdown, silenceDuration);
                    }
                }
                break;

            case TauntState.WaitingForPlaying:
                break;

            case TauntState.Playing:
                {
                    tauntCountdown = tauntCountdown - Time.unscaledDeltaTime;
                    if (tauntCountdown <= 0)
                    {
                        // After a taunt ends, silence restarts at once if the round is still
                        // running; otherwise the machine waits in Idle.
                        if (canRunSilenceCountdown)
                        {
                            SetTauntState(TauntState.SilenceCountdown);
                        }
                        else
                        {
                            SetTauntState(TauntState.Idle);
                        }
                    }
                    else
                    {
                        propHud.DisplayTauntCountdown(tauntCountdown, tauntDuration);
                    }
                }
                break;
        }
    }

    void SetTauntState(TauntState state)
    {
        tauntState = state;
        switch (tauntState)
        {
            case TauntState.Idle:
                propHud.DisplayTauntIdle();
                break;

            case TauntState.SilenceCountdown:
                propHud.DisplaySilencedState();
                // A fresh random length each time; silenceDuration keeps the full value for the
                // HUD progress display.
                silenceDuration = silenceCountdown = GetSilenceDurationInSec();
                break;

            case TauntState.WaitingForPlaying:
                break;

            case TauntState.Playing:
                propHud.DisplayTauntedState();
                tauntCountdown = tauntDuration;
                break;
        }
    }

    float GetSilenceDurationInSec()
    {
        switch (prop.Size)
        {
            case PropSize.Small:
                // Int overload with exclusive max: Small 15–19 s, Medium 20–29 s, Big 30–44 s; any
                // other size gives 0, so silence ends on the next frame.
                return Random.Range(15, 20);

            case PropSize.Medium:
                return Random.Range(20, 30);

            case PropSize.Big:
                return Random.Range(30, 45);
        }

        return 0;
    }




    enum TauntState
    {
        Idle,
        SilenceCountdown,
        WaitingForPlaying,
        Playing
    }
}
