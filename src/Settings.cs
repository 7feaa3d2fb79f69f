/*
 * Serializable groups of tunable values that show in the inspector: debug starting data for a
 * player, ability cooldowns, room and round rules, and UI sounds. The field initializers are only
 * defaults, and Unity serialization replaces them with the values stored in the scene or asset.
 */
using System;
using UnityEngine;

[Serializable]
public class DebugSettings
{
    public Player player = new Player();

    [Serializable]
    public class Player
    {
        public int coins = 1000;
        public AvatarItem avatar;
        public SkinItem skin;
        public PoseItem pose;
        public WeaponItem weapon;
        public int respawnCharge = 5;
        public int abilityCharge = 5;
    }
}

[Serializable]
public class MechanicsSettings
{
    public float grenadeCooldown = 10f;
    public float polymorphCooldown = 15f;
}

[Serializable]
public class RoomSettings
{
    public int maxPlayers = 10;
    /// <summary>
    /// Level names are plain strings, so they must match the names the level loader expects.
    /// </summary>
    public string[] levels = { "Level1", "Level2" };
    public float beginRoundTime = 15f;
    public float roundTime = 240f;
    public float endRoundTime = 10f;
    public float endMatchTime = 20f;
    public int roundsInMatch = 3;
    public bool endRoundIfNoOneAlive = true;
    /// <summary>
    /// The field name is spelled prefered; renaming it would drop values already serialized under
    /// that name.
    /// </summary>
    public Team preferedTeam = Team.Hunters;
    public float overtime = 30f;
}

[Serializable]
public class UiSettings
{
    public UISounds sounds = new UISounds();
}

[Serializable]
public class UISounds
{
    public AudioClip[] click;
    public AudioClip[] check;
    public AudioClip popup;
    public AudioClip purchase;
}
