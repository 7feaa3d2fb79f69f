/*
 * Game item whose Type reports ItemType.Avatar; it adds no fields.
 */
using UnityEngine;

public class AvatarItem : GameItem
{
    public override ItemType Type { get { return ItemType.Avatar; } }
}
