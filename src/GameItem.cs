/*
 * Abstract base for items: a name field hiding Object.name, a rarity, an icon and an abstract
 * Type.
 */
using UnityEngine;

public abstract class GameItem : MonoBehaviour
{
    public new string name;
    public ItemRarity rarity;
    public Sprite icon;

    public abstract ItemType Type { get; }
}
