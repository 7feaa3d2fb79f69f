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
        Transform check = hitInfo.transform;

        // A collider on a child of a Prop-tagged object counts as that object; only one parent
        // level is checked.
        if (check.parent != null &&
            check.parent.tag == "Prop") {
            check = check.parent;
        }

        // Any other tag is ignored and no damage is dealt.
        if (check.tag == "Player") {
            // Searches this object and its parents for the Prop.
            Prop prop = check.GetComponentInParent<Prop>();
            weapon.Damager.DamagePropPlayer(prop, damage);
        }
        else if (check.tag == "Prop") {
            PropItem item = check.GetComponent<PropItem>();
            weapon.Damager.DamagePropItem(item, damage);
        }
    }
}
