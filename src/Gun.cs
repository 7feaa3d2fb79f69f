/*
 * Turns per-frame trigger calls into shots: Firing must be called every frame while the trigger is
 * held, and Update ends the shooting sequence on the first frame it isn't. Shots are spaced by
 * fireRate in unscaled seconds and draw from ammo, and an empty magazine triggers a reload
 * instead. The owner, shooter and reloader are looked up on parent objects in Start.
 */
using UnityEngine;

public class Gun : MonoBehaviour, IWeapon, IWeaponAccess {
    [SerializeField] private float fireRate;
    [SerializeField] private int ammoCapacity;

    private IWeaponOwner owner;
    private IWeaponShooter shooter;
    private IWeaponReloader reloader;

    private float nextFireTime;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt ammo;
    private bool fireBegan, firing;

    public float Range {
        get { return shooter.Range; }
    }

    public LayerMask HitLayer {
        get { return owner.HitLayer; }
    }

    public IWeaponDamager Damager {
        get { return owner; }
    }

    public IWeaponObserver Observer {
        get { return owner; }
    }

    // accessors

    public int Ammo {
        get { return ammo; }
        set { ammo = value; }
    }

    public int AmmoCapacity {
        get { return ammoCapacity; }
    }

    public bool IsMagazineEmpty {
        get { return ammo == 0; }
    }

    public bool IsMagazineFull {
        get { return ammo == ammoCapacity; }
    }

    public bool IsReload {
        get { return reloader.IsReload; }
    }

    private void Start() {
        owner = GetComponentInParent<IWeaponOwner>();
        shooter = GetComponentInParent<IWeaponShooter>();
        reloader = GetComponentInParent<IWeaponReloader>();

        ammo = ammoCapacity;
    }

    private void Update() {
        // Each Update clears firing and Firing sets it again, so a frame with no Firing call
        // counts as a release and ShootEnd runs once.
        if (fireBegan && !firing) {
            fireBegan = false;
            shooter.ShootEnd();
        }

        firing = false;
    }

    private void OnDisable() {
        if (fireBegan) {
            shooter.ShootEnd();
        }
        firing = false;
        fireBegan = false;
    }

    public void Firing(Ray shootRay) {
        firing = true;

        if (!fireBegan) {
            fireBegan = true;
            shooter.ShootBegin();
        }

        // The check is strictly later: with fireRate 0.2 and a shot at 10.0, the next shot needs
        // unscaledTime above 10.2.
        if (Time.unscaledTime > nextFireTime) {
            // A reload that can't be interrupted blocks the shot; an interruptible one is
            // cancelled inside Shoot.
            if (reloader.IsReload && !reloader.CanInterrupt) {
                return;
            }

            // nextFireTime is not advanced here, so the next Firing call retries at once.
            if (IsMagazineEmpty) {
                TryReload();
                return;
            }

            nextFireTime = Time.unscaledTime + fireRate;
            Shoot(shootRay);
        }
    }

    private void Shoot(Ray shootRay) {
        if (reloader.IsReload && reloader.CanInterrupt) {
            reloader.Interrupt();
        }

        shooter.Shoot(shootRay);
        ammo--;
    }

    public void TryReload() {
        if (reloader.CanReload()) {
            reloader.Reload();
        }
    }
}
