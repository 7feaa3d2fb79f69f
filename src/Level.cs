/*
 * Scene singleton for a level that, in Awake, collects the PropItem components under propsRoot and
 * the spawn point transforms, and exposes switches for the welcome camera.
 */
#region

using UnityEngine;

#endregion

public class Level : SceneObject<Level> {
    [SerializeField]
    private Transform propsRoot;

    [SerializeField]
    private Transform spawnPointsRoot;

    [SerializeField]
    private Camera welcomeCamera;

    [SerializeField]
    private MvpRoom mvpRoom;

    public PropItem[] Props { get; private set; }
    public Transform[] SpawnPoints { get; private set; }

    public MvpRoom MvpRoom {
        get { return mvpRoom; }
    }

    #region Lifecycle Methods

    private void Awake() {
        Props = GetProps();
        SpawnPoints = GetSpawnPoints();
    }

    #endregion

    #region Logic

    public void ActivateWelcomeCamera() {
        welcomeCamera.gameObject.SetActive(true);
    }

    public void DeactivateWelcomeCamera() {
        welcomeCamera.gameObject.SetActive(false);
    }

    private PropItem[] GetProps() {
        var items = propsRoot.GetComponentsInChildren<PropItem>();
        foreach (PropItem item in items) {
            // A prop's id is its sibling index under its own parent, so ids are unique only among
            // siblings and stay the same between clients only while the hierarchy matches.
            item.netId = item.transform.GetSiblingIndex();
        }

        return items;
    }

    private Transform[] GetSpawnPoints() {
        // Only direct children are taken, in hierarchy order; deeper descendants are not spawn
        // points.
        var points = new Transform[spawnPointsRoot.childCount];

        for (var i = 0; i < points.Length; i++) {
            points[i] = spawnPointsRoot.GetChild(i);
        }

        return points;
    }

    #endregion
}
