/*
 * Drives HunterView from movement and either local input on the owner or interpolated network
 * state elsewhere. SerializeState writes or reads four values in fixed order. Footsteps play at a
 * pace set by move speed. Polymorphing swaps to a second camera, hides the view, spawns an animal
 * and shrinks the CharacterController; Depolymorph reverses this.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class HunterVisuals : MonoBehaviour {
  [SerializeField] private HunterView hunterView = null;
  [SerializeField] private GameCamera hunterCamera = null;
  [SerializeField] private float lookDistance = 2;

  [Space]
  [SerializeField] private GameCamera polymorphCamera = null;
  [SerializeField] private Transform polymorphContainer = null;

  [SerializeField] private AudioClip[] footstepSounds = null;
  [SerializeField] private AudioSource footstepAudioSource = null;
  [Space]
  [SerializeField] private float footstepRate = 0.3f;

  [Space]
  [SerializeField] private GameObject deadEffect = null;
  [SerializeField] private GameObject polymorphEffect = null;

  private PlayerMovement hunterMovement;
  private CharacterController controller;

  /// <summary>
  /// Set in OnInstantiate and false until then.
  /// </summary>
  private bool isMine;
  // Interpolation data
  private float networkFraction;
  /// <summary>
  /// Client values are what was shown when a packet arrived; network values are the received
  /// targets. networkFraction goes from 0 toward 1 between them.
  /// </summary>
  private float clientTilt, networkTilt;
  private float clientRotation, networkRotation;
  private Vector3 clientMoveVector, networkMoveVector;
  private Vector3 clientLookVector, networkLookVector;

  // Footstep
  private float nextFootstepTime;
  private int prevFootstepIndex;

  // Polymorph
  private GameObject animalInstance;
  /// <summary>
  /// The controller's own size, captured in Awake so Depolymorph can restore it.
  /// </summary>
  private HunterSize hunterSize;
  private HunterSize polymorphSize;


  public Vector3 InputMoveVector {
    get;
    set;
  }

  public Ray InputLookRay {
    get;
    set;
  }

  public HunterView View {
    get { return hunterView; }
  }

  private void Awake() {
    hunterMovement = GetComponent<PlayerMovement>();
    controller = GetComponent<CharacterController>();

    hunterSize = new HunterSize {
      radius = controller.radius,
      height = controller.height,
      center = controller.center
    };
    polymorphSize = new HunterSize {
      radius = 0.3f,
      height = 0.5f,
      center = new Vector3(0, 0.3f, 0)
    };
  }

  private void LateUpdate() {
    UpdateHunterView();
    UpdateFootstep();
  }

  public void OnInstantiate(PhotonView photonView, HunterData data) {
    isMine = photonView.isMine;
    hunterView.SetSkin(data.skin);
    hunterView.SetWeapon(data.weapon);
  }

  public void SerializeState(PhotonStream stream) {
    if (stream.isWriting) {
      // Read order must match this write order: tilt, rotation, move vector, look vector.
      stream.SendNext(hunterView.Tilt);
      stream.SendNext(hunterView.Rotation);
      stream.SendNext(hunterView.MoveVector);
      stream.SendNext(hunterView.LookVector);
    } else {
      // Each packet restarts interpolation from the values currently displayed.
      networkFraction = 0;
      clientTilt = hunterView.Tilt;
      networkTilt = (float)stream.ReceiveNext();
      clientRotation = hunterView.Rotation;
      networkRotation = (float)stream.ReceiveNext();
      clientMoveVector = hunterView.MoveVector;
      networkMoveVector = (Vector3)stream.ReceiveNext();
      clientLookVector = hunterView.LookVector;
      networkLookVector = (Vector3)stream.ReceiveNext();
    }
  }

  public void OnDied() {
    ObjectPool.Get(deadEffect, transform.position, Quaternion.identity);
  }

  /// <summary>
  /// Transform player in animal.
  /// </summary>
  public void PolymorphTo(GameObject animalPrefab) {
    // An existing animal is reverted first, with its effect and size restore, before the new one
    // is made.
    if (animalInstance != null) {
      Depolymorph();
    }
    SwitchPolymorphCamera();

    hunterView.Visible = false;
    var currentRotation = Quaternion.Euler(0, hunterView.Rotation, 0);
    // The animal sits at the container's origin, and the container turns to the hunter's current
    // yaw.
    animalInstance = Instantiate(animalPrefab, polymorphContainer, false);
    animalInstance.transform.localPosition = Vector3.zero;
    animalInstance.transform.localRotation = Quaternion.identity;
    polymorphContainer.localRotation = currentRotation;

    controller.radius = polymorphSize.radius;
    controller.height = polymorphSize.height;
    controller.center = polymorphSize.center;
  }

  public void Depolymorph() {
    // Does nothing when not polymorphed.
    if (animalInstance == null) {
      return;
    }
    Destroy(animalInstance);
    SwitchHunterCamera();

    hunterView.Visible = true;
    // The effect appears at the normal-size center.
    var effectPosition = transform.position + hunterSize.center;
    ObjectPool.Get(polymorphEffect, effectPosition, Quaternion.identity);

    controller.radius = hunterSize.radius;
    controller.height = hunterSize.height;
    controller.center = hunterSize.center;
  }

  private void SwitchPolymorphCamera() {
    hunterCamera.gameObject.SetActive(false);
    polymorphCamera.gameObject.SetActive(true);
    polymorphCamera.SetHorizontalLimit(hunterView.Rotation, 30);
    polymorphCamera.Rotation = polymorphCamera.HorizontalMax - 30;
    polymorphCamera.Tilt = 0;
  }

  private void SwitchHunterCamera() {
    hunterCamera.gameObject.SetActive(true);
    polymorphCamera.gameObject.SetActive(false);
  }

  private void UpdateHunterView() {
    hunterView.Moving = hunterMovement.Moving;
    hunterView.Grounded = hunterMovement.Grounded;
    if (isMine) {
      hunterView.MoveVector = InputMoveVector;
      // The look target is a point lookDistance along the look ray.
      hunterView.LookVector = InputLookRay.origin + InputLookRay.direction * lookDistance;
      hunterView.Tilt = hunterCamera.Tilt;
      hunterView.Rotation = hunterCamera.Rotation;
    } else {
      // The fraction grows 9 per second, reaching 1 after about 0.11 s. Lerp clamps there, so
      // values hold at the target until the next packet. LerpAngle takes the short way, e.g. 350
      // to 10 passes through 0.
      networkFraction += Time.deltaTime * 9;
      hunterView.Tilt = Mathf.LerpAngle(clientTilt, networkTilt, networkFraction);
      hunterView.Rotation = Mathf.LerpAngle(clientRotation, networkRotation, networkFraction);
      hunterView.MoveVector = Vector3.Lerp(clientMoveVector, networkMoveVector, networkFraction);
      hunterView.LookVector = Vector3.Lerp(clientLookVector, networkLookVector, networkFraction);

      // The remote hunter's camera follows the interpolated view.
      hunterCamera.Tilt = hunterView.Tilt;
      hunterCamera.Rotation = hunterView.Rotation;
    }
  }

  private void UpdateFootstep() {
    if (hunterMovement.Moving && hunterMovement.Grounded && Time.time > nextFootstepTime) {
      var i = 0;
      // Draws a clip different from the previous one. With a single clip the loop exits at once.
      do {
        i = Random.Range(0, footstepSounds.Length);
      } while (i == prevFootstepIndex && footstepSounds.Length > 1);
      prevFootstepIndex = i;

      // Speed sets the pause. With a rate of 0.3, length 0.4 gives t = 0 and 0.6 s, while length 1
      // gives t = 1 and 0.3 s.
      var t = (hunterView.MoveVector.magnitude - 0.4f) / 0.6f;
      nextFootstepTime = Time.time + footstepRate + (footstepRate - footstepRate * t);
      var clip = footstepSounds[i];
      footstepAudioSource.PlayOneShot(clip);
    }
  }

  [Serializable]
  public class HunterSize {
    public float radius;
    public float height;
    public Vector3 center;
  }
}
