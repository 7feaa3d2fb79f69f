/*
 * Owns the hunter's gun and grenade throwing. On the owning client the gun behaviour is created
 * from the weapon name in OnInstantiate. Firing, reloading and throwing are refused while
 * HunterView reports busy hands. Weapon events come back through IWeaponObserver and are sent by
 * RPC to all clients, or called directly offline, to play on HunterView. IWeaponDamager calls turn
 * hits into prop damage credited to this view's owner.
 */
using System.Collections;
using UnityEngine;

public class HunterShooting : MonoBehaviour, IWeaponOwner, IWeaponDamager, IWeaponObserver {
  [SerializeField] private WeaponItems weaponItems = null;
  [SerializeField] private Transform weaponsContainer = null;
  [SerializeField] private LayerMask hitLayer = default;

  [Space]
  [SerializeField] private GameObject grenadePrefab = null;
  [SerializeField] private Transform grenadeLauncher = null;
  [SerializeField] private float throwGrenadeSpeed = 10;
  [SerializeField] private float upwardGrenadeForce = 3;
  [SerializeField] private float throwGrenadeDelay = 1;

  private PhotonView photonView;
  private Hunter hunter;
  private HunterVisuals hunterVisuals;
  private Gun weapon;
  private WeaponItem weaponItem;

  public Ray InputShootRay {
    get;
    set;
  }

  public IWeapon WeaponInHand {
    get => weapon;
  }
  /// <summary>
  /// Exposes hitLayer only through the IWeaponOwner interface.
  /// </summary>
  LayerMask IWeaponOwner.HitLayer {
    get { return hitLayer; }
  }

  private void Awake() {
    hunter = GetComponent<Hunter>();
    hunterVisuals = GetComponent<HunterVisuals>();
  }

  private void Start() {
  }

  /// <summary>
  /// The stored view is needed for RPCs and damage credit. The gun is built only where the view is
  /// mine, so weapon and weaponItem are assigned only there.
  /// </summary>
  public void OnInstantiate(PhotonView photonView, HunterData data) {
    this.photonView = photonView;
    if (photonView.isMine) {
      SetWeapon(data.weapon);
    }
  }

  public void SerializeState(PhotonStream stream) {
  }

  public void Firing() {
    if (hunterVisuals.View.IsHandsBusy) {
      return;
    }
    // The ray is the one HunterControl refreshes every frame.
    weapon.Firing(InputShootRay);
  }

  public void TryReload() {
    if (hunterVisuals.View.IsHandsBusy) {
      return;
    }
    weapon.TryReload();
  }

  public void ThrowGrenade() {
    if (hunterVisuals.View.IsHandsBusy) {
      return;
    }
    // The coroutine runs only on the caller, so a single grenade is spawned. The animation goes to
    // all clients, the sender included.
    StartCoroutine(GrenadeThrowing());
    if (PhotonNetwork.offlineMode) {
      OnThrowGrenade();
    } else {
      photonView.RPC("OnThrowGrenade", PhotonTargets.All);
    }
  }

  [PunRPC]
  private void OnThrowGrenade() {
    hunterVisuals.View.OnThrowGrenade();
  }

  private IEnumerator GrenadeThrowing() {
    // Realtime wait, unaffected by time scale. The shoot ray is read after the delay.
    yield return new WaitForSecondsRealtime(throwGrenadeDelay);
    // Aims at a point 10 units along the shoot ray. With speed 10 and upward force 3, a level
    // throw leaves at about 10 forward and 3 up.
    Vector3 aimPoint = InputShootRay.origin + InputShootRay.direction * 10f;
    Vector3 throwVector = aimPoint - grenadeLauncher.position;
    throwVector.Normalize();
    throwVector *= throwGrenadeSpeed;
    throwVector.y += upwardGrenadeForce;

    GameObject grenade;
    if (PhotonNetwork.offlineMode) {
      grenade = Instantiate(grenadePrefab, grenadeLauncher.position, Quaternion.identity);
    } else {
      // The networked spawn looks the prefab up by its name, so the name must resolve for Photon.
      grenade = PhotonNetwork.Instantiate(grenadePrefab.name, grenadeLauncher.position, Quaternion.identity, 0);
    }
    grenade.GetComponent<Rigidbody>().velocity = throwVector;
    // Grenade damage is routed back through this object's IWeaponDamager methods.
    grenade.GetComponent<Grenade>().Damager = this;
  }

  #region IWeaponDamager
  void IWeaponDamager.DamagePropPlayer(Prop prop, int damage) {
    if (Log.level >= LogLevel.Log) {
      Debug.LogFormat("Damage prop player: name={0}; dmg={1}", prop.name, damage);
    }
    // Uses the held weapon's damage type and credits this view's owner.
    prop.TakeDamage(damage, weaponItem.damageType, photonView.owner);
  }

  void IWeaponDamager.ExplodePropPlayer(Prop prop, int damage) {
    if (Log.level >= LogLevel.Log) {
      Debug.LogFormat("Explode prop player: name={0}; dmg={1}", prop.name, damage);
    }
    prop.TakeDamage(damage, DamageType.Explosion, photonView.owner);
  }

  /// <summary>
  /// Hitting a prop item damages the hunter itself, with the item passed along.
  /// </summary>
  void IWeaponDamager.DamagePropItem(PropItem propItem, int damage) {
    if (Log.level >= LogLevel.Log) {
      Debug.LogFormat("Damage prop item: name={0}; dmg={1}", propItem.name, damage);
    }
    hunter.DamageSelf(damage, propItem);
  }
  #endregion
  #region IWeaponObserver
  /// <summary>
  /// Each observer callback has a private [PunRPC] twin with the same name. Online it goes to all
  /// clients; offline the twin is called directly.
  /// </summary>
  void IWeaponObserver.OnWeaponReload() {
    if (PhotonNetwork.offlineMode) {
      OnWeaponReload();
    } else {
      photonView.RPC("OnWeaponReload", PhotonTargets.All);
    }
  }

  [PunRPC]
  private void OnWeaponReload() {
    hunterVisuals.View.OnWeaponReload();
  }

  void IWeaponObserver.OnWeaponShoot(Vector3 hitPoint, Vector3 hitNormal, bool collided) {
    if (PhotonNetwork.offlineMode) {
      OnWeaponShoot(hitPoint, hitNormal, collided);
    } else {
      photonView.RPC("OnWeaponShoot", PhotonTargets.All, hitPoint, hitNormal, collided);
    }
  }

  [PunRPC]
  private void OnWeaponShoot(Vector3 hitPoint, Vector3 hitNormal, bool collided) {
    hunterVisuals.View.OnWeaponShoot(hitPoint, hitNormal, collided);
  }

  /// <summary>
  /// The arrays match index by index; HunterView walks them by hitPoints' length.
  /// </summary>
  void IWeaponObserver.OnWeaponShoot(Vector3[] hitPoints, Vector3[] hitNormals, bool[] collided) {
    if (PhotonNetwork.offlineMode) {
      OnWeaponShoot(hitPoints, hitNormals, collided);
    } else {
      photonView.RPC("OnWeaponShoot", PhotonTargets.All, hitPoints, hitNormals, collided);
    }
  }

  [PunRPC]
  private void OnWeaponShoot(Vector3[] hitPoints, Vector3[] hitNormals, bool[] collided) {
    hunterVisuals.View.OnWeaponShoot(hitPoints, hitNormals, collided);
  }

  void IWeaponObserver.OnWeaponBeamBegin(float beamRange) {
    if (PhotonNetwork.offlineMode) {
      OnWeaponBeamBegin(beamRange);
    } else {
      photonView.RPC("OnWeaponBeamBegin", PhotonTargets.All, beamRange);
    }
  }

  [PunRPC]
  private void OnWeaponBeamBegin(float beamRange) {
    hunterVisuals.View.OnWeaponBeamBegin(beamRange);
  }

  void IWeaponObserver.OnWeaponBeamEnd() {
    if (PhotonNetwork.offlineMode) {
      OnWeaponBeamEnd();
    } else {
      photonView.RPC("OnWeaponBeamEnd", PhotonTargets.All);
    }
  }

  [PunRPC]
  private void OnWeaponBeamEnd() {
    hunterVisuals.View.OnWeaponBeamEnd();
  }
  #endregion

  private void SetWeapon(string weaponName) {
    weaponItem = weaponItems.GetByName(weaponName);
    // The behaviour prefab goes under weaponsContainer with its local pose kept, and its Gun
    // becomes the active weapon.
    var obj = Instantiate(weaponItem.behaviourPrefab);
    obj.transform.SetParent(weaponsContainer, false);
    weapon = obj.GetComponent<Gun>();
  }
}
