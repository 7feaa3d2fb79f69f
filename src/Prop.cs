/*
 * Implements a hiding player that disguises as scene items, taunts, takes damage and dies, kept in
 * sync over Photon. On Photon instantiation, PropData is parsed and handed in turn to this
 * component, PropVisuals and PlayerMovement. Each serialization handles this class's health and
 * disguise id first, then movement, then visuals, so every peer reads in that order. Actions go
 * through RPCs online and call the handler directly in offline mode. Only the owning client
 * applies damage; it reports the outcome through an observer and destroys the networked object on
 * death.
 */
using UnityEngine;
using UnityEngine.Assertions;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Prop : MonoBehaviour, IPlayerInGame {

   /// <summary>
   /// -1 means no disguise item; it matches PropData's default propItemId.
   /// </summary>
   private const int DefaultPropItemId = -1;
   /// <summary>
   /// Seconds after the latest hit during which Hidden stays false.
   /// </summary>
   private const float VisibleTimeAfterDamage = 3.0f;

   /// <summary>
   /// Used until ProvideObserver supplies one, so observer calls need no null checks.
   /// </summary>
   private static readonly IPropObserver EmptyObserver = new EmptyPropObserver();

   [Serializable]
   public class PropHealth {
      public PropSize size;
      public int health;
   }

   [SerializeField] private GameCamera playerCamera;
   [Space, SerializeField] private Taunts taunts;
   [SerializeField] private AudioSource tauntAudioSource;

   [SerializeField] private PropHealth[] propHealths;

   [Space, SerializeField] private PropSize startingSize = PropSize.Medium;

   [Space, SerializeField] private LayerMask disguiseObstacleLayer;

   [Space, SerializeField] private float speedBoostScale = 1.5f;
   [SerializeField] private float speedBoostDuration = 5.0f;

   [SerializeField] private float polymorphRadius;
   [SerializeField] private LayerMask polymorphLayer;

   private PhotonView photonView;
   private PropVisuals propVisuals;
   private PlayerMovement propMovement;
   private CharacterController controller;

   private IPropObserver observer = EmptyObserver;

   private bool instantiated;

   private string nickname = "-undefined-";
   private PlayerCameraMode cameraMode;

   private PropSize propSize;
   private int propItemId = DefaultPropItemId;

   /// <summary>
   /// Built in Awake from propHealths. A size with no entry makes the lookups throw
   /// KeyNotFoundException, and a repeated size makes ToDictionary throw ArgumentException.
   /// </summary>
   private Dictionary<PropSize, int> propHealthBySize = new Dictionary<PropSize, int>();
   private ObscuredInt health;
   private ObscuredInt maxHealth;

   private float latestDamageTime;

   /// <summary>
   /// Cleared when a taunt is requested and set again when the owner receives its own taunt RPC, so
   /// the next request waits for that round trip.
   /// </summary>
   private bool tauntsSynced = true;

   /// <summary>
   /// Damage totals keyed by hunter player ID, handed to the observer on a kill.
   /// </summary>
   private Dictionary<int, int> damageByHunters = new Dictionary<int, int>();

   private Coroutine speedBoostCoroutine;

   public int Id { get; set; }
   public PlayerKind Kind {
      get {
         return PlayerKind.Prop;
      }
   }

   public string Nickname {
      get {
         return nickname;
      }
   }
   public bool Alive => health > 0;
   public int Health => health;
   public int MaxHealth => maxHealth;

   public Vector3 HeadUp => transform.position + new Vector3(0, controller.height, 0);
   public Vector3 Center => transform.position + new Vector3(0, controller.center.y, 0);

   public GameCamera PlayerCamera {
      get {
         return playerCamera;
      }
   }

   public PlayerCameraMode CameraMode {
      get {
         return cameraMode;
      }
      set {
         cameraMode = value;
         switch (cameraMode) {
            case PlayerCameraMode.Disabled:
               playerCamera.gameObject.SetActive(false);
               break;
            case PlayerCameraMode.Controlled:
               playerCamera.CanControl = true;
               playerCamera.gameObject.SetActive(true);
               break;
            case PlayerCameraMode.Spectated:
               playerCamera.CanControl = false;
               playerCamera.gameObject.SetActive(true);
               break;
         }
      }
   }

   public PropSize Size => propSize;

   public bool Hidden {
      get {
         // Example: hit at t=10. At t=12.5 the gap is 2.5 ≤ 3, so the prop is not hidden; after
         // t=13 it counts as hidden if standing still on the ground.
         if (Time.unscaledTime - latestDamageTime <= VisibleTimeAfterDamage) {
            return false;
         }

         return !propMovement.Moving && propMovement.Grounded;
      }
   }
   public bool IsTaunting => tauntAudioSource.isPlaying;

   private void Awake() {
      photonView = GetComponent<PhotonView>();
      propVisuals = GetComponent<PropVisuals>();
      propMovement = GetComponent<PlayerMovement>();
      controller = GetComponent<CharacterController>();

      propSize = startingSize;
      propHealthBySize = propHealths.ToDictionary(i => i.size, i =>i.health);

      // Health starts full for the starting size.
      health = propHealthBySize[propSize];
      maxHealth = propHealthBySize[propSize];

      CameraMode = PlayerCameraMode.Disabled;
   }

   private void Start() {}

   private void OnEnable() {
      // Before OnInstantiate has run, that method does the registering itself. After it, disabling
      // unregisters the player and re-enabling registers it again.
      if (instantiated) {
         PlayersInGame.RegisterPlayer(this);
      }
   }

   private void OnDisable() {
      if (instantiated) {
         PlayersInGame.UnregisterPlayer(this);
      }
   }

   private void OnDestroy() {
      // Makes Alive false for any code still holding a reference to this object.
      health = 0;
   }

   private void OnPhotonInstantiate(PhotonMessageInfo info) {
      // The array layout is the one PropData.ToArray produces.
      var data = PropData.Parse(photonView.instantiationData);

      OnInstantiate(photonView, data);
      propVisuals.OnInstantiate(photonView, data);
      propMovement.OnInstantiate(photonView);
   }

   private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
      SerializeState(stream);
      propMovement.SerializeState(stream);
      propVisuals.SerializeState(stream);
   }

   public void OnInstantiate(PhotonView photonView, PropData data) {
      instantiated = true;

      nickname = data.nickname;
      // When spawning with a chosen item, the prop takes that item's shape, position and yaw, and
      // the camera is reset to face the same way.
      if (data.propItemId != DefaultPropItemId) {
         var propItem = PropItem.FindById(data.propItemId);
         ChangePropTo(propItem);

         transform.position = propItem.transform.position;
         playerCamera.Rotation = propItem.transform.rotation.eulerAngles.y;
         playerCamera.ResetCamera();
      }

      PlayersInGame.RegisterPlayer(this);
   }

   public void SerializeState(PhotonStream stream) {
      if (stream.isWriting) {
         stream.SendNext((int) health);
         stream.SendNext(propItemId);
      } else {
         health = (int) stream.ReceiveNext(); 
         var nextPropItemId = (int) stream.ReceiveNext();
         // Visuals are rebuilt only when the id changes. The rebuild then rescales the
         // just-received health to the new size's maximum.
         if (propItemId != nextPropItemId) {
            var propItem = PropItem.FindById(nextPropItemId);
            ChangePropTo(propItem);
         }
      }
   }

   public void ProvideObserver(IPropObserver observer) {
      this.observer = observer ?? EmptyObserver;
   }

   public void PlayRandomTaunt() {
      var taunt = taunts.GetRandom();
      PlayTaunt(taunt.name);
   }

   public void PlayTaunt(string tauntName) {
      // Ignored while an earlier request awaits its RPC or a taunt is still playing.
      if (!tauntsSynced || tauntAudioSource.isPlaying) return;

      tauntsSynced = false;
      if (PhotonNetwork.offlineMode) {
        OnPlayTaunt(tauntName);
      } else {
        // With AllViaServer the server relays the call to everyone, the sender included, so the
        // sender plays it in the same order as the others.
        photonView.RPC("OnPlayTaunt", PhotonTargets.AllViaServer, tauntName);
      }
   }

   [PunRPC]
   private void OnPlayTaunt(string tauntName) {
      var taunt = taunts.GetByName(tauntName);
      tauntAudioSource.clip = taunt;
      tauntAudioSource.Play();

      // Only the owner re-enables taunts and notifies its observer.
      if (photonView.isMine) {
         tauntsSynced = true;

         observer.OnTaunt(taunt.length);
      }
   }

   public bool CanDisguise(PropItem propItem) {
      // The item's height is taken from the z size of its mesh bounds. A ray of that length
      // straight up from the prop must hit nothing on disguiseObstacleLayer.
      var propHeight = propItem.GetComponent<MeshFilter>().sharedMesh.bounds.size.z;
      var raycast = new Ray(transform.position, Vector3.up);
      if (Physics.Raycast(raycast, propHeight, disguiseObstacleLayer)) {
         return false;
      }
      return true;
   }
   
   public void Disguise(PropItem propItem) {
      if (PhotonNetwork.offlineMode) {
        ChangePropTo(propItem);
      } else {
        // Online, the item is sent by netId and each client looks it up locally.
        photonView.RPC("OnDisguise", PhotonTargets.All, propItem.netId);
      }
   }

   [PunRPC]
   private void OnDisguise(int propItemId) {
      var propItem = PropItem.FindById(propItemId);
      ChangePropTo(propItem);

      if (photonView.isMine) {
         observer.OnDisguise(propItem);
      }
   }

   private void ChangePropTo(PropItem propItem) {
      propSize = propItem.size;
      propItemId = propItem.netId;

      propVisuals.ChangePropTo(propItem);

      // Health keeps the same fraction across sizes, rounded up. Example: 30 of 100 is 0.3, which
      // becomes 15 for a max of 50; 1 of 100 becomes ceil(0.5), which is 1.
      float healthPart = (float) health / (int) maxHealth;

      maxHealth = propHealthBySize[propSize];
      health = Mathf.CeilToInt((int) maxHealth * healthPart);
   }

   public void PolymorphHunters() {
      // Each collider found is expected to carry a Hunter component.
      var hunters = Physics.OverlapSphere(transform.position, polymorphRadius, polymorphLayer);
      foreach (var hunterCollider in hunters) {
         hunterCollider.GetComponent<Hunter>().PolymorphToAnimal();
      }

      if (PhotonNetwork.offlineMode) {
        OnPolymorphHunters();
      } else {
        photonView.RPC("OnPolymorphHunters", PhotonTargets.All);
      }

      // A boost already running is neither restarted nor extended, though OnPolymorphHunters still
      // calls OnSpeedBoost on the visuals.
      if (speedBoostCoroutine == null) {
         speedBoostCoroutine = StartCoroutine(SpeedBoost());
      }
   }

   [PunRPC]
   private void OnPolymorphHunters() {
      propVisuals.OnPolymorphHunters();
      propVisuals.OnSpeedBoost(speedBoostDuration);
   }

   private IEnumerator SpeedBoost() {
      propMovement.SpeedMultiplier = speedBoostScale;
      // A realtime wait, so Time.timeScale does not change the boost length.
      yield return new WaitForSecondsRealtime(speedBoostDuration);
      propMovement.SpeedMultiplier = 1.0f;
      speedBoostCoroutine = null;
   }

   public void TakeDamage(int damage, DamageType damageType, PhotonPlayer hunter = null) {
      if (PhotonNetwork.offlineMode) {
        OnTakeDamage(damage, damageType, hunter);
      } else {
        photonView.RPC("OnTakeDamage", PhotonTargets.All, damage, damageType, hunter);
      }
   }

   [PunRPC]
   private void OnTakeDamage(int damage, DamageType damageType, PhotonPlayer hunter = null) {
      // Every client records the hit time, so Hidden turns false everywhere even though only the
      // owner changes health.
      latestDamageTime = Time.unscaledTime;

      // Non-owners and already dead props stop here; other clients get health through
      // SerializeState.
      if (!photonView.isMine || health <= 0) return;

      if (hunter != null && damageByHunters.ContainsKey(hunter.ID)) {
        damageByHunters[hunter.ID] += damage;
      } else if (hunter != null) {
        damageByHunters.Add(hunter.ID, damage);
      }
      // Clamped at zero. Example: 20 health taking 35 damage leaves 0, which triggers Die.
      health = Mathf.Max(0, (int)health - damage);

      if (Log.level >= Log.Level.Debug) {
         Debug.LogFormat("Prop take damage: health={0}; dmg={1}", health, damage);
      }

      if (health > 0) {
        observer.OnTakeDamage();
      } else {
        // Die only sends the RPC and destroys the view, so the observer is still notified
        // afterwards.
        Die();
        if (hunter == null) {
           observer.OnDiedFrom(damageType);
        } else {
           observer.OnKilledBy(hunter, damageType, damageByHunters);
        }
      }
   }

   private void Die() {
      if (PhotonNetwork.offlineMode) {
        OnDied();
      } else {
        photonView.RPC("OnDied", PhotonTargets.All);
      }

      // Destroyed after the OnDied RPC is sent, so other clients run OnDied first.
      PhotonNetwork.Destroy(photonView);
   }

   [PunRPC]
   private void OnDied() {
      if (Log.level >= Log.Level.Debug) {
         Debug.Log("Prop died");
      }

      health = 0;
      propVisuals.OnDied();
   }

   class EmptyPropObserver : IPropObserver {
      public void OnTaunt(float durationInSec) {}
      public void OnDisguise(PropItem propItem) {}
      public void OnTakeDamage() {}
      public void OnDiedFrom(DamageType damageType) {}
      public void OnKilledBy(PhotonPlayer hunter, DamageType damageType, Dictionary<int, int> damageByHunters) {}
   }

}
