/*
 * A hit shooter that casts one ray, up to range, against the weapon's hit layer, damages what it
 * hits, and tells the weapon's observer where the shot landed.
 */
using UnityEngine;

public class RayShooter : HitShooter
{
    [SerializeField] private float range = 100f;
    [SerializeField] private int damage = 10;

    public override float Range { get { return range; } }

    public override void Shoot(Ray shootRay)
    {
        RaycastHit hitInfo;
        // Physics.Raycast reports only the nearest collider on HitLayer within range.
        bool collided = Physics.Raycast(shootRay, out hitInfo, range, weapon.HitLayer);

        if (collided) {
            OnHit(hitInfo, damage);
            weapon.Observer.OnWeaponShoot(hitInfo.point, hitInfo.normal, true);
        } else {
            // A miss reports the end of the ray, facing back along it.
            weapon.Observer.OnWeaponShoot(shootRay.origin + shootRay.direction * range, -shootRay.direction, false);
        }
    }
}
