/*
 * Skin items looked up by asset name; Array.Find gives null when no name matches.
 */
using System;
using UnityEngine;

public class SkinItems : ScriptableObject
{
    public SkinItem[] items;

    public SkinItem GetByName(string itemName)
    {
        return Array.Find(items, i => i.name == itemName);
    }
}
