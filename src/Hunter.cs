/*
 * Networked hunter player built on Photon. It keeps health in ObscuredInt and registers with
 * PlayersInGame once instantiated. It forwards instantiation and per-tick stream serialization to
 * its movement, shooting and visuals components. Damage lowers health on the calling side; at zero
 * the death is broadcast by RPC and the object is network-destroyed. A separate RPC swaps the
 * visuals to a random animal prefab for a fixed real-time duration, and damage events go to an
 * observer that defaults to a no-op.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class Hunter : MonoBehaviour, IPlayerInGame
{
    [SerializeField]
    GameCamera playerCamera;
    [SerializeField]
    GameObject cameraContainer;

    [Space]
    [SerializeField]
    int startingHealth = 100;

    [Space]
    [SerializeField]
    float polymorphDuration = 5f;
    [SerializeField]
    GameObject[] animalsPrefabs;

    PhotonView photonView;
    PlayerMovement hunterMovement;
    HunterShooting hunterShooting;
    HunterVisuals hunterVisuals;
    CharacterController controller;

    /// <summary>
    /// Stays false until OnInstantiate, so OnEnable and OnDisable leave the registry alone for an
    /// object that was never set up.
    /// </summary>
    bool instantiated;

    PlayerCameraMode cameraMode;

    ObscuredInt health;
    ObscuredInt maxHealth;

    /// <summary>
    /// Never null: the no-op observer spares every call site a null check.
    /// </summary>
    IHunterObserver observer = EmptyObserver;




    #region IPlayerInGame

    public int Id { get; set; }

    public PlayerKind Kind { get { return PlayerKind.Hunter; } }

    public string Nickname { get { return nickname; } }

    public bool Alive { get { return health > 0; } }

    public int Health { get { return health; } }

    public int MaxHealth { get { return maxHealth; } }

    /// <summary>
    /// Top of the controller capsule: position raised by its full height, while Center adds only
    /// controller.center.y.
    /// </summary>
    public Vector3 HeadUp { get { return transform.position + new Vector3(0, controller.height, 0); } }

    public Vector3 Center { get { return transform.position + new Vector3(0, controller.center.y, 0); } }

    #endregion

    public GameCamera PlayerCamera { get { return playerCamera; } }

    public PlayerCameraMode CameraMode
    {
        get { return cameraMode; }
        set
        {
            cameraMode = value;
            switch (cameraMode)
            {
                // Disabled only hides the container and leaves CanControl as it was.
                case PlayerCameraMode.Disabled:
                    cameraContainer.SetActive(false);
                    break;

                case PlayerCameraMode.Controlled:
                    playerCamera.CanControl = true;
                    cameraContainer.SetActive(true);
                    break;

                case PlayerCameraMode.Spectated:
                    playerCamera.CanControl = false;
                    cameraContainer.SetActive(true);
                    break;
            }
        }
    }

    public bool Polymorphed { get; private set; }

    string nickname = "-undefined-";




    void Awake()
    {
        photonView = GetComponent<PhotonView>();
        hunterMovement = GetComponent<PlayerMovement>();
        hunterShooting = GetComponent<HunterShooting>();
        hunterVisuals = GetComponent<HunterVisuals>();
        controller = GetComponent<CharacterController>();

        health = startingHealth;
        maxHealth = startingHealth;

        // The camera starts hidden until a caller picks another mode.
        CameraMode = PlayerCameraMode.Disabled;
    }

    void Start()
    {
    }

    void OnEnable()
    {
        if (instantiated)
        {
            PlayersInGame.RegisterPlayer(this);
        }
    }

    void OnDisable()
    {
        if (instantiated)
        {
            PlayersInGame.UnregisterPlayer(this);
        }
    }

    void OnDestroy()
    {
        health = 0;
    }

    /// <summary>
    /// Photon calls this on network instantiation; HunterData is parsed once and handed to each
    /// component, movement getting only the view.
    /// </summary>
    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        var data = HunterData.Parse(photonView.instantiationData);
        OnInstantiate(photonView, data);
        hunterVisuals.OnInstantiate(photonView, data);
        hunterShooting.OnInstantiate(photonView, data);
        hunterMovement.OnInstantiate(photonView);
    }

    /// <summary>
    /// Each peer must read in the order written: health, then movement, shooting and visuals;
    /// reordering any of them misreads the stream.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        SerializeState(stream);

        hunterMovement.SerializeState(stream);
        hunterShooting.SerializeState(stream);
        hunterVisuals.SerializeState(stream);
    }




    public void OnInstantiate(PhotonView photonView, HunterData data)
    {
        instantiated = true;
        this.nickname = data.nickname;

        // Sets current and desired yaw together, and ResetCamera places the transform at once so
        // the first frame faces the spawn direction.
        playerCamera.Rotation = data.rotation;
        playerCamera.ResetCamera();

        // Registered here because OnEnable already ran while instantiated was still false.
        PlayersInGame.RegisterPlayer(this);
    }

    // syncing health across network
    public void SerializeState(PhotonStream stream)
    {
        if (stream.isWriting)
        {
            // Sent as a plain int; the reader casts it back and stores it into the ObscuredInt.
            stream.SendNext((int)health);
        }
        else
        {
            health = (int)stream.ReceiveNext();
        }
    }




    public void ProvideObserver(IHunterObserver observer)
    {
        // Passing null restores the no-op observer.
        this.observer = observer ?? EmptyObserver;
    }

    public void PolymorphToAnimal()
    {
        // The index is picked once by the sender and carried in the RPC so every client uses the
        // same prefab; the int Range excludes Length.
        int index = Random.Range(0, animalsPrefabs.Length);
        if (PhotonNetwork.offlineMode)
        {
            OnPolymorph(index);
        }
        else
        {
            // AllViaServer makes every client, this one included, run OnPolymorph in the order the
            // server relays it.
            photonView.RPC("OnPolymorph", PhotonTargets.AllViaServer, index);
        }
    }

    [PunRPC]
    void OnPolymorph(int animalIndex)
    {
        // A request arriving while already polymorphed is dropped, not extended.
        if (Polymorphed)
        {
            return;
        }

        GameObject animalPrefab = animalsPrefabs[animalIndex];
        StartCoroutine(Polymorphing(animalPrefab));
    }

    IEnumerator Polymorphing(GameObject animalPrefab)
    {
        Polymorphed = true;
        hunterVisuals.PolymorphTo(animalPrefab);

        // Real-time wait, so timeScale does not change the duration.
        yield return new WaitForSecondsRealtime(polymorphDuration);

        hunterVisuals.Depolymorph();
        Polymorphed = false;
    }

    public void DamageSelf(int damage, PropItem damageFrom)
    {
        // An already dead hunter ignores further damage, so Die is not re-entered from here.
        if (health <= 0)
        {
            return;
        }

        // Floored at zero: health 30 with damage 50 gives 0 and goes to the death branch.
        health = Mathf.Max(0, health - damage);
        if (Log.level >= LogLevel.DevelSummary)
        {
            Debug.LogFormat("Hunter damage self: health={0}; dmg={1}", health, damage);
        }

        if (health > 0)
        {
            observer.OnDamageSelf();
        }
        else
        {
            Die();
            observer.OnSuicidedBy(damageFrom);
        }
    }

    void Die()
    {
        if (PhotonNetwork.offlineMode)
        {
            OnDied();
        }
        else
        {
            photonView.RPC("OnDied", PhotonTargets.All);
        }
        // Network destroy follows the RPC; OnDestroy then zeroes health so Alive reads false.
        PhotonNetwork.Destroy(photonView);
    }

    [PunRPC]
    void OnDied()
    {
        if (Log.level >= LogLevel.DevelSummary)
        {
            Debug.Log("Hunter died");
        }

        // Copies that receive the RPC read as dead before the next serialized health arrives.
        health = 0;
        hunterVisuals.OnDied();
    }




    #region EmptyHunterObserver

    private static readonly IHunterObserver EmptyObserver = new EmptyHunterObserver();

    class EmptyHunterObserver : IHunterObserver
    {
        public void OnDamageSelf()
        {
        }

        public void OnSuicidedBy(PropItem propItem)
        {
        }
    }

    #endregion
}
