using UnityEngine;

// The levels named in RoomSettings.levels, loaded additively into the room: Level with its prop items, spawn points,
// welcome camera and MVP room (its model turns on a drag), the doors, and ground and walls for the rays to hit.
public static class Levels {
    public static void Register() {
        Host.RegisterScene("Level1", Level1);
        Host.RegisterScene("Level2", Level2);
    }

    // A small yard with props of each size, one door of each kind.
    public static void Level1() => Create(12f, 5);

    // A bigger yard with more props.
    public static void Level2() => Create(20f, 6);

    // Each round about half the prop items come out; prop players spawn as the ones left out.
    static void Create(float half, int perRow) {
        var level = Build.Add<Level>("Level");
        var t = level.transform;
        Solid("Ground", t, new Vector3(0, -0.5f, 0), new Vector3(half * 2, 1, half * 2));
        for (int i = 0; i < 4; i++) {
            var alongX = i < 2;
            var side = i % 2 == 0 ? half : -half;
            Solid("Wall", t, alongX ? new Vector3(0, 1.5f, side) : new Vector3(side, 1.5f, 0), alongX ? new Vector3(half * 2, 3, 0.2f) : new Vector3(0.2f, 3, half * 2));
        }

        var props = Build.Obj("Props", t).transform;
        var step = 2.2f;
        for (int i = 0; i < perRow * perRow; i++) {
            var size = (PropSize)(i % 3);
            var item = Prefabs.Model(Build.Obj("Prop_" + size + "_" + i, props), new Vector3(0.5f + 0.5f * (int)size, 0.5f + 0.5f * (int)size, 0.6f + 0.8f * (int)size)).AddComponent<PropItem>();
            item.size = size;
            item.chanceToSpawn = 0.5f;
            item.tag = "Prop";
            item.gameObject.layer = Layers.PropItem;
            item.gameObject.AddComponent<MeshCollider>().sharedMesh = item.GetComponent<MeshFilter>().sharedMesh;
            item.transform.position = new Vector3(step * (i % perRow - perRow / 2), 0, step * (i / perRow - perRow / 2));
            item.transform.rotation = Quaternion.Euler(-90, i * 40, 0);
        }

        var spawns = Build.Obj("SpawnPoints", t).transform;
        for (int i = 0; i < 10; i++) {
            var point = Build.Obj("SpawnPoint" + i, spawns).transform;
            point.position = new Vector3(-half + 1.5f + i * 0.6f, 0, -half + 1.5f);
            point.rotation = Quaternion.Euler(0, 45, 0);
        }

        var welcome = Build.Add<Camera>("WelcomeCamera", t, false);
        welcome.transform.position = new Vector3(0, 10, -half);
        welcome.transform.rotation = Quaternion.Euler(30, 0, 0);

        var mvp = Build.Add<MvpRoom>("MvpRoom", t, false);
        Build.Add<Camera>("MvpCamera", mvp.transform).transform.localPosition = new Vector3(0, 1.5f, 4);
        mvp.Set("skinItems", Prefabs.Skins).Set("weaponItems", Prefabs.Weapons).Set("poses", Prefabs.Poses)
            .Set("avatar", Build.Add<DragRotator>("Avatar", mvp.transform).transform);

        // The hunters' gate closes off the spawn strip while props hide; the other door opens and shuts by itself.
        var gate = Build.Add<BlockDoor>("HuntersGate", t);
        gate.Set("block", Solid("Block", gate.transform, new Vector3(0, 1.5f, -half + 3), new Vector3(half * 2, 3, 0.2f)));
        var door = Build.Add<AutoDoor>("AutoDoor", t);
        door.gameObject.AddComponent<Animator>();
        Prefabs.Model(door.gameObject, new Vector3(1, 0.1f, 2.2f)).transform.position = new Vector3(half - 0.5f, 0, 0);

        level.Set("propsRoot", props).Set("spawnPointsRoot", spawns).Set("welcomeCamera", welcome).Set("mvpRoom", mvp);
    }

    static GameObject Solid(string name, Transform parent, Vector3 position, Vector3 size) {
        var box = Build.Add<BoxCollider>(name, parent);
        box.size = size;
        box.transform.position = position;
        return box.gameObject;
    }
}
