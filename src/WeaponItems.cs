/*
 * Weapon items looked up by asset name; Array.Find gives null when no name matches.
 */
using System;
using UnityEngine;

public class WeaponItems : ScriptableObject
{
    public WeaponItem[] items;

    public WeaponItem GetByName(string itemName)
    {
        return Array.Find(items, i => i.name == itemName);
    }
}
