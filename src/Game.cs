/*
 * Keeps one persistent Game object that survives scene loads and carries the settings, the current
 * stage and the service components. My finds or creates this object on first use, and Awake keeps
 * the first instance while destroying any later ones.
 */
using UnityEngine;

public class Game : MonoBehaviour
{
    private static Game my;

    public static Game My
    {
        get
        {
            if (my == null) { my = FindObjectOfType<Game>(); }
            if (my == null)
            {
                var prefab = Resources.Load<GameObject>("Game");
                // The "Game" prefab is preferred, since it carries the service components; without
                // it, a bare Game has no services, and the service getters return null.
                my = prefab != null ? Instantiate(prefab).GetComponent<Game>() : new GameObject("Game").AddComponent<Game>();
            }
            return my;
        }
    }

    public DebugSettings DebugSettings = new DebugSettings();
    public MechanicsSettings MechanicsSettings = new MechanicsSettings();
    public RoomSettings RoomSettings = new RoomSettings();
    public UiSettings UiSettings = new UiSettings();

    public GameStage Stage { get; set; }
    public string Version { get { return Application.version; } }

    /// <summary>
    /// Services are looked up with GetComponent on every access, so they must sit on the Game
    /// object itself.
    /// </summary>
    public IGameService Service { get { return GetComponent<IGameService>(); } }
    public IMultiplayerService Multiplayer { get { return GetComponent<IMultiplayerService>(); } }
    public IAnalyticsService Analytics { get { return GetComponent<IAnalyticsService>(); } }
    public IAdvertisementService Advertisement { get { return GetComponent<IAdvertisementService>(); } }

    private void Awake()
    {
        // An instance that arrives later, such as one placed in a scene, destroys itself so the
        // first instance stays.
        if (my != null && my != this)
        {
            Destroy(gameObject);
            return;
        }
        my = this;
        DontDestroyOnLoad(gameObject);
        // The volume is applied here because the constructor of LocalPrefs only reads the stored
        // value and does not touch AudioListener.
        AudioListener.volume = LocalPrefs.Default.Volume;
    }
}
