/// <summary>
/// Enumerations shared across the game. AnalyticsAbility, AnalyticsTeam and AnalyticsWinner repeat
/// Ability, Team and Winner member for member, because AnalyticsExtensions converts between them by
/// plain cast, which maps by numeric value.
/// </summary>
public enum Team { Spectators, Hunters, Props }

public enum RoomState { Idle, RoundBegin, RoundRun, RoundEnd, MatchEnd, LevelSwitch }

/// <summary>
/// Nobody is 0, the default Winner.
/// </summary>
public enum Winner { Nobody, Hunters, Props }

public enum DamageType { Bullet, Explosion }

public enum PropSize { Small, Medium, Big }

public enum ItemType { Avatar, Skin, Pose, Weapon }

public enum ItemRarity { Common, Rare, Epic }

public enum WeaponType { Rifle, Shotgun }

public enum PlayerKind { Hunter, Prop }

public enum PlayerCameraMode { Disabled, Controlled, Spectated }

public enum RateAppPhase { Idle, MvpScreen, BestPlayer, Rated }

public enum PurchaseResult { Success, Failure, Canceled }

public enum Ability { Grenade, Polymorph }

public enum AnalyticsAbility { Grenade, Polymorph }

/// <summary>
/// As the first member, Spectators is default(Team), and that is what Get&lt;Team&gt; returns when
/// a player's property is missing.
/// </summary>
public enum AnalyticsTeam { Spectators, Hunters, Props }

public enum AnalyticsWinner { Nobody, Hunters, Props }

public enum GameStage { None, Lobby, Room }
