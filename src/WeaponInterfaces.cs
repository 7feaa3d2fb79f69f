/*
 * Splits a weapon into parts that meet through interfaces. IWeapon is the outside view of range
 * and ammo. IWeaponAccess adds what a weapon's parts need: hit layer, damager, observer, magazine
 * state and a writable Ammo. IWeaponOwner bundles damaging and observing with a hit layer, and
 * shooters and reloaders are swappable behaviours behind their own interfaces.
 */
using UnityEngine;

public interface IWeapon
{
    float Range { get; }
    int Ammo { get; }
    int AmmoCapacity { get; }
}

public interface IWeaponAccess
{
    float Range { get; }
    LayerMask HitLayer { get; }
    IWeaponDamager Damager { get; }
    IWeaponObserver Observer { get; }
    /// <summary>
    /// Ammo is writable only through IWeaponAccess, since IWeapon exposes it read-only.
    /// </summary>
    int Ammo { get; set; }
    int AmmoCapacity { get; }
    bool IsMagazineEmpty { get; }
    bool IsMagazineFull { get; }
}

public interface IWeaponOwner : IWeaponDamager, IWeaponObserver
{
    LayerMask HitLayer { get; }
}

public interface IWeaponDamager
{
    void DamagePropPlayer(Prop prop, int damage);
    void ExplodePropPlayer(Prop prop, int damage);
    void DamagePropItem(PropItem propItem, int damage);
}

public interface IWeaponObserver
{
    void OnWeaponReload();
    void OnWeaponShoot(Vector3 hitPoint, Vector3 hitNormal, bool collided);
    /// <summary>
    /// The array overload reports a shot that produces several hits.
    /// </summary>
    void OnWeaponShoot(Vector3[] hitPoints, Vector3[] hitNormals, bool[] collided);
    void OnWeaponBeamBegin(float beamRange);
    void OnWeaponBeamEnd();
}

public interface IWeaponShooter
{
    float Range { get; }
    void Shoot(Ray shootRay);
    void ShootBegin();
    void ShootEnd();
}

public interface IWeaponReloader
{
    bool IsReload { get; }
    bool CanInterrupt { get; }
    bool CanReload();
    void Reload();
    void Interrupt();
}
