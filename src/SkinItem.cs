/*
 * Skin item with a weaponHolder transform; Type reports ItemType.Skin.
 */
using UnityEngine;

public class SkinItem : GameItem
{
    public Transform weaponHolder;

    public override ItemType Type { get { return ItemType.Skin; } }
}
