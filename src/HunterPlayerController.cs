/*
 * Local-player controller for a hunter. ActivateFor binds it to a spawned instance and wires HUD
 * aim, auto-aim and auto-shoot prefs, and the ability event; Deactivate removes those
 * subscriptions. While bound, LateUpdate allows the ability only with profile charge and after a
 * grenade cooldown measured in unscaled time, then refreshes the HUD. As the hunter's observer it
 * passes only the suicide event on to the local player handler.
 */
using UnityEngine;

public class HunterPlayerController : MonoBehaviour, IPlayerController, IHunterObserver
{
    [SerializeField]
    HunterHUD hunterHud;

    IGameService gameService;
    MechanicsSettings mechanicsSettings;
    ILocalPlayerHandler localPlayerHandler;

    Hunter hunter;
    HunterControl hunterControl;
    HunterShooting hunterShooting;

    float nextAbilityTime;




    void Awake()
    {
        gameService = Game.My.Service;
        mechanicsSettings = Game.My.MechanicsSettings;
        localPlayerHandler = GetComponentInParent<ILocalPlayerHandler>();
    }

    void LateUpdate()
    {
        // Unbound, before ActivateFor or after Deactivate, so there is nothing to update.
        if (hunter == null)
        {
            return;
        }

        bool charged = gameService.Profile.AbilityCharge > 0;
        // If the ability was used at 10 s with grenadeCooldown 8, it becomes usable after 18 s,
        // and only while charge remains.
        hunterControl.CanUseAbility = charged && Time.unscaledTime > nextAbilityTime;
        UpdateHud();
    }




    #region IHunterObserver

    void IHunterObserver.OnDamageSelf()
    {
    }

    void IHunterObserver.OnSuicidedBy(PropItem propItem)
    {
        localPlayerHandler.OnHunterSuicidedBy(propItem);
    }

    #endregion




    public void ActivateFor(GameObject playerInstance)
    {
        hunter = playerInstance.GetComponent<Hunter>();
        hunterControl = playerInstance.GetComponent<HunterControl>();
        hunterShooting = playerInstance.GetComponent<HunterShooting>();

        hunter.ProvideObserver(this);
        hunterControl.Aim = hunterHud.Aim;
        hunterControl.AutoAim = LocalPrefs.Default.AutoAim;
        hunterControl.AutoShoot = LocalPrefs.Default.AutoShoot;
        hunterControl.OnAbilityUsed += HunterControl_OnAbilityUsed;
        // Paired with the removal in Deactivate; a handler left attached would write to the
        // cleared hunterControl on the next pref change.
        LocalPrefs.Default.OnPrefsChanged += LocalPrefs_OnPrefsChanged;

        nextAbilityTime = 0;

        gameObject.SetActive(true);
        hunterHud.Show();
    }

    public void Deactivate()
    {
        hunterControl.OnAbilityUsed -= HunterControl_OnAbilityUsed;
        LocalPrefs.Default.OnPrefsChanged -= LocalPrefs_OnPrefsChanged;

        hunter = null;
        hunterControl = null;
        hunterShooting = null;

        gameObject.SetActive(false);
        hunterHud.Hide();
    }

    void LocalPrefs_OnPrefsChanged()
    {
        hunterControl.AutoAim = LocalPrefs.Default.AutoAim;
        hunterControl.AutoShoot = LocalPrefs.Default.AutoShoot;
    }

    void HunterControl_OnAbilityUsed()
    {
        nextAbilityTime = Time.unscaledTime + mechanicsSettings.grenadeCooldown;
        gameService.ConsumeAbilityCharge(Ability.Grenade);
    }

    void UpdateHud()
    {
        hunterHud.DisplayHealth(hunter.Health, hunter.MaxHealth);
        var weaponInHand = hunterShooting.WeaponInHand;
        hunterHud.DisplayAmmo(weaponInHand.Ammo, weaponInHand.AmmoCapacity);
        hunterHud.DisplayCharge(this.gameService.Profile.AbilityCharge);
        // The remaining time goes negative once the cooldown has passed; the HUD gets it unclamped
        // along with the full length.
        hunterHud.DisplayAbilityCooldown(nextAbilityTime - Time.unscaledTime, mechanicsSettings.grenadeCooldown);
    }
}
