/*
 * Base for weapon shooters that turn a raycast hit into damage: subclasses supply Shoot and Range
 * and call OnHit, which sends damage through the owning weapon's Damager, fetched in Start.
 */
using UnityEngine;

public abstract class HitShooter : MonoBehaviour, IWeaponShooter
{
    /// <summary>
    /// Weapon owning this component
    /// </summary>
    protected IWeaponAccess weapon;

    public abstract float Range { get; }

    public abstract void Shoot(Ray shootRay);

    private void Start()
    {
        weapon = GetComponent<IWeaponAccess>();
    }

    public virtual void ShootBegin()
    {
    }

    public virtual void ShootEnd()
    {
    }

    /// <summary>
    /// Called when hit was sucessfull
    /// Knows about game structure
    /// </summary>
    protected void OnHit(RaycastHit hitInfo, int damage)
    {
        Transform hitTransform = hitInfo.transform;

        // A hit on a child of a "Prop"-tagged object counts as a hit on that parent.
        if (hitTransform.parent != null &&
            hitTransform.parent.tag == "Prop") {
            hitTransform = hitTransform.parent;
        }

        if (hitTransform.tag == "Player") {
            // Player damage goes to the Prop found on this object or an ancestor.
            Prop prop = hitTransform.GetComponentInParent<Prop>();
            weapon.Damager.DamagePropPlayer(prop, damage);
        }
        else if (hitTransform.tag == "Prop") {
            PropItem item = hitTransform.GetComponent<PropItem>();
            weapon.Damager.DamagePropItem(item, damage);
        }
    }
}
