/*
 * The hunter's visible model. It instantiates one skin and then one weapon model. Each LateUpdate
 * copies its public state into the Animator, the IK and the avatar's yaw. Weapon events restart
 * clips on the "Shooting Layer". That layer's current state also decides IsHandsBusy and hides the
 * weapon while a grenade is thrown. SetSkin must come first, because the animator, IK, weapon
 * holder and layer index all come from the skin.
 */
using UnityEngine;

public class HunterView : MonoBehaviour, IWeaponObserver {
  [SerializeField] private SkinItems skinItems = null;
  [SerializeField] private WeaponItems weaponItems = null;
  [SerializeField] private Transform avatar = null;

  [Space]
  [SerializeField] private GameObject hitEffect = null;

  private Animator animator;
  private Transform weaponHolder;
  private CharacterIK characterIK;

  private GameObject skin;
  private WeaponView weapon;
  private AnimationIds anims;
  private bool visible;

  public bool Visible {
    get => visible;
    set {
      // Every direct child of the animator's transform is toggled. Before a skin exists the value
      // is only stored.
      visible = value;
      if (animator != null) {
        foreach (Transform child in animator.transform) {
          child.gameObject.SetActive(visible);
        }
      }
    }
  }

  public string SkinName {
    get;
    private set;
  }
  public string WeaponName {
    get;
    private set;
  }

  public bool Moving {
    get;
    set;
  }
  public bool Grounded {
    get;
    set;
  }

  public float Tilt {
    get;
    set;
  }
  public float Rotation {
    get;
    set;
  }

  public Vector3 MoveVector {
    get;
    set;
  }

  public Vector3 LookVector {
    get;
    set;
  }

  public bool IsHandsBusy {
    get {
      // True when the current Shooting Layer state is named Reload or Grenade. Used to block
      // firing, reloading and throwing.
      var stateInfo = animator.GetCurrentAnimatorStateInfo(anims.shootingLayer);
      return stateInfo.shortNameHash == anims.reload || stateInfo.shortNameHash == anims.grenade;
    }
  }

  /// <summary>
  /// Hashes are computed once. The layer index is filled in later, in SetSkin, since it needs the
  /// animator.
  /// </summary>
  private void Awake() {
    anims.moving = Animator.StringToHash("moving");
    anims.grounded = Animator.StringToHash("grounded");
    anims.horizontal = Animator.StringToHash("horizontal");
    anims.forward = Animator.StringToHash("forward");
    anims.fire = Animator.StringToHash("Fire");
    anims.reload = Animator.StringToHash("Reload");
    anims.grenade = Animator.StringToHash("Grenade");
  }

  private void LateUpdate() {
    // Rotation is applied as yaw only. MoveVector's x and y feed horizontal and forward, and its z
    // is unused.
    avatar.rotation = Quaternion.Euler(0, Rotation, 0);
    animator.SetBool(anims.moving, Moving);
    animator.SetBool(anims.grounded, Grounded);
    animator.SetFloat(anims.horizontal, MoveVector.x);
    animator.SetFloat(anims.forward, MoveVector.y);
    characterIK.LookVector = LookVector;
    characterIK.IsHandsBusy = IsHandsBusy;

    var currentStateInfo = animator.GetCurrentAnimatorStateInfo(anims.shootingLayer);
    // The weapon model is hidden while the grenade state plays.
    weapon.gameObject.SetActive(currentStateInfo.shortNameHash != anims.grenade);
  }

  public void SetSkin(string skinName) {
    // A skin can be set only once.
    if (skin != null) {
      Debug.LogError("Skin are already set in hunter view!");
      return;
    }

    SkinName = skinName;
    var skinItem = skinItems.GetByName(skinName);
    // Spawned at the origin, then parented to the avatar without keeping its world pose.
    // GetLayerIndex gives -1 if the layer is missing.
    var obj = Instantiate(skinItem, Vector3.zero, Quaternion.identity);
    this.skin = obj.gameObject;
    skin.transform.SetParent(avatar, false);
    animator = skin.GetComponentInChildren<Animator>();
    weaponHolder = obj.weaponHolder;
    characterIK = skin.GetComponentInChildren<CharacterIK>();

    this.anims.shootingLayer = animator.GetLayerIndex("Shooting Layer");
  }

  public void SetWeapon(string weaponName) {
    if (weapon != null) {
      Debug.LogError("Weapon are already set in hunter view!");
      return;
    }
    // The weapon hangs on the skin's weaponHolder, so a skin is required first.
    if (skin == null) {
      Debug.LogError("Set skin before set weapon!");
      return;
    }

    WeaponName = weaponName;
    var item = weaponItems.GetByName(weaponName);
    var obj = Instantiate(item, Vector3.zero, Quaternion.identity);
    obj.transform.SetParent(weaponHolder, false);
    weapon = obj.GetComponent<WeaponView>();
  }

  public void OnThrowGrenade() {
    // Normalized time 0 restarts the clip even if it is already playing, so every event replays
    // from the start.
    animator.Play(anims.grenade, anims.shootingLayer, 0);
  }

  public void OnWeaponReload() {
    animator.Play(anims.reload, anims.shootingLayer, 0);
    weapon.PlayReload();
  }

  public void OnWeaponShoot(Vector3 hitPoint, Vector3 hitNormal, bool collided) {
    animator.Play(anims.fire, anims.shootingLayer, 0);
    weapon.PlayFire();
    if (collided) {
      ObjectPool.Get(hitEffect, hitPoint, Quaternion.LookRotation(hitNormal));
    }
  }

  public void OnWeaponShoot(Vector3[] hitPoints, Vector3[] hitNormals, bool[] collided) {
    animator.Play(anims.fire, anims.shootingLayer, 0);
    weapon.PlayFire();
    for (int i = 0, length = hitPoints.Length; i < length; ++i) {
      // A hit effect is pooled only for entries whose collided flag is set.
      if (collided[i]) {
        ObjectPool.Get(hitEffect, hitPoints[i], Quaternion.LookRotation(hitNormals[i]));
      }
    }
  }

  public void OnWeaponBeamBegin(float beamRange) {
  }

  public void OnWeaponBeamEnd() {
  }

  /// <summary>
  /// Animator parameter and state hashes, plus the shooting layer index.
  /// </summary>
  private struct AnimationIds {
    public int moving;
    public int grounded;
    public int horizontal;
    public int forward;
    public int fire;
    public int reload;
    public int grenade;
    public int shootingLayer;
  }
}
