/*
 * Weapon item: weapon and damage types, a behaviour prefab; Type reports Weapon.
 */
using UnityEngine;

public class WeaponItem : GameItem
{
    public WeaponType weaponType;
    public DamageType damageType;
    public GameObject behaviourPrefab;

    public override ItemType Type { get { return ItemType.Weapon; } }
}
