/*
 * Pose item: a clip name, an extra object and a weaponOn flag.
 */
using UnityEngine;

public class PoseItem : GameItem
{
    public string clipName;
    public GameObject additionalObject;
    public bool weaponOn = true;

    public override ItemType Type { get { return ItemType.Pose; } }
}
