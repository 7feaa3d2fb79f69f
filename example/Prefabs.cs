using System;
using UnityEngine;

// Layers the builders put objects on, and the masks the components test against.
public static class Layers {
    public const int Default = 0, PropItem = 8, Hunter = 9, PropPlayer = 10, Grenade = 11, PropBody = 12;
    public static LayerMask Mask(params int[] layers) {
        int mask = 0;
        foreach (var layer in layers) mask |= 1 << layer;
        return mask;
    }
}

// The prefabs: players, grenade, weapons, skins, poses, animals, effects, player bar; the networked ones registered
// by name, as the engine's Resources would hold them. Art is placeholder: meshes with bounds, clips with a length.
public static class Prefabs {
    public static SkinItems Skins;
    public static WeaponItems Weapons;
    public static PoseItem[] Poses;
    public static GameObject PlayerBar;

    public static void Register() {
        Skins = ScriptableObject.CreateInstance<SkinItems>();
        Skins.items = new[] { Skin("s_m_red"), Skin("s_m_blue") };
        Weapons = ScriptableObject.CreateInstance<WeaponItems>();
        Weapons.items = new[] {
            Weapon("w_rifle_2le_red", WeaponType.Rifle, 0.15f, 30, 2f, false, 100f, 10),
            Weapon("w_shotgun_red", WeaponType.Shotgun, 0.8f, 6, 0.5f, true, 30f, 35)
        };
        Poses = new[] { Pose("p_default", "Idle", true, null), Pose("p_dance", "Dance", false, Host.BuildPrefab(() => Model(Build.Obj("Hat"), new Vector3(0.3f, 0.3f, 0.2f)))) };
        PlayerBar = Host.BuildPrefab(Bar);
        var grenade = Host.BuildPrefab(Grenade);
        foreach (var prefab in new[] { grenade, Host.BuildPrefab(() => Hunter(grenade)), Host.BuildPrefab(Prop) })
            Host.RegisterResource(prefab.name, prefab);
    }

    // A placeholder mesh: z is up, as in imported models (the prop code reads the height from bounds.size.z).
    public static Mesh Box(string name, Vector3 size) => new Mesh { name = name, bounds = new Bounds(new Vector3(0, 0, size.z / 2), size) };

    public static GameObject Model(GameObject go, Vector3 size) {
        go.AddComponent<MeshFilter>().sharedMesh = Box(go.name, size);
        go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        return go;
    }

    public static ThirdPersonCamera Cam(string name, Transform parent, Transform pivot, bool active = true) {
        var go = Build.Obj(name, parent, active);
        go.AddComponent<Camera>();
        return go.AddComponent<ThirdPersonCamera>().Set("pivot", pivot).Set("collisionLayer", Layers.Mask(Layers.Default));
    }

    static GameObject Effect(string name) => Host.BuildPrefab(() => Build.Add<ParticleSystem>(name).gameObject);

    static Transform At(string name, Transform parent, float x, float y, float z) {
        var t = Build.Obj(name, parent).transform;
        t.localPosition = new Vector3(x, y, z);
        return t;
    }

    public static T Item<T>(string name, Action<T> fill) where T : GameItem {
        return Host.BuildPrefab(() => {
            var item = Build.Add<T>(name);
            item.name = name;
            item.icon = Sprite.Create(name);
            fill(item);
            return item.gameObject;
        }).GetComponent<T>();
    }

    // Animator with the states the hunter view plays, IK targets, a weapon holder.
    static SkinItem Skin(string name) => Item<SkinItem>(name, skin => {
        var t = skin.transform;
        var animator = skin.gameObject.AddComponent<Animator>();
        animator.SetStateLength("Fire", 0.1f);
        animator.SetStateLength("Reload", 1f);
        animator.SetStateLength("Grenade", 1f);
        Model(Build.Obj("Body", t), new Vector3(0.6f, 0.4f, 1.8f));
        skin.weaponHolder = At("WeaponHolder", t, 0.3f, 1.3f, 0.3f);
        skin.gameObject.AddComponent<CharacterIK>().Set("leftHandWeight", 1f).Set("rightHandWeight", 1f).Set("lookWeight", 1f).Set("headWeight", 1f)
            .Set("bodyWeight", 0.5f).Set("leftHandTarget", At("LeftHand", t, -0.2f, 1.3f, 0.4f)).Set("rightHandTarget", At("RightHand", t, 0.2f, 1.3f, 0.3f))
            .Set("weaponTarget", At("WeaponTarget", t, 0.2f, 1.4f, 0.3f));
    });

    // The item (view: muzzle, effect, sounds) and its behaviour prefab (Gun, reloader, ray shooter).
    static WeaponItem Weapon(string name, WeaponType type, float fireRate, int ammo, float reloadTime, bool perBullet, float range, int damage) =>
        Item<WeaponItem>(name, item => {
            item.weaponType = type;
            item.damageType = DamageType.Bullet;
            Model(item.gameObject, new Vector3(0.1f, 0.8f, 0.2f));
            item.gameObject.AddComponent<AudioSource>();
            var view = item.gameObject.AddComponent<WeaponView>();
            view.muzzle = At("Muzzle", item.transform, 0, 0.8f, 0.1f);
            view.gunEffect = Effect("MuzzleFlash");
            view.fireSound = AudioClip.Create(name + "_fire", 0.3f);
            view.reloadSound = AudioClip.Create(name + "_reload", reloadTime);
            item.behaviourPrefab = Host.BuildPrefab(() => {
                var go = Build.Obj(name + "_behaviour");
                go.AddComponent<Gun>().Set("fireRate", fireRate).Set("ammoCapacity", ammo);
                (perBullet ? (WeaponReloader)go.AddComponent<PerBulletReloader>() : go.AddComponent<PerMagazineReloader>()).Set("reloadTime", reloadTime);
                go.AddComponent<RayShooter>().Set("range", range).Set("damage", damage);
                return go;
            });
        });

    static PoseItem Pose(string name, string clip, bool weaponOn, GameObject extra) => Item<PoseItem>(name, pose => {
        pose.clipName = clip;
        pose.weaponOn = weaponOn;
        pose.additionalObject = extra;
    });

    static GameObject Grenade() {
        var go = Build.Obj("Grenade");
        go.layer = Layers.Grenade;
        go.AddComponent<PhotonView>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.1f;
        go.AddComponent<Grenade>().Set("obstacleLayer", Layers.Mask(Layers.Default)).Set("detonateLayer", Layers.Mask(Layers.PropPlayer))
            .Set("hitLayer", Layers.Mask(Layers.PropPlayer)).Set("explosionEffect", Effect("Explosion"));
        return go;
    }

    static GameObject Hunter(GameObject grenade) {
        var go = Build.Obj("Hunter");
        go.layer = Layers.Hunter;
        var t = go.transform;
        go.AddComponent<PhotonView>();
        var controller = go.AddComponent<CharacterController>();
        controller.height = 1.8f;
        controller.radius = 0.4f;
        controller.center = new Vector3(0, 0.9f, 0);
        go.AddComponent<PlayerMovement>();
        var container = Build.Obj("CameraContainer", t);
        var camera = Cam("Camera", container.transform, At("CameraPivot", t, 0, 1.6f, 0));
        camera.gameObject.AddComponent<AutoAim>().Set("player", t).Set("obstacleLayer", Layers.Mask(Layers.Default, Layers.PropItem));
        var polymorphCamera = Cam("PolymorphCamera", container.transform, At("PolymorphPivot", t, 0, 0.6f, 0), false);
        var view = go.AddComponent<HunterView>().Set("skinItems", Skins).Set("weaponItems", Weapons).Set("avatar", At("Avatar", t, 0, 0, 0))
            .Set("hitEffect", Effect("HitEffect"));
        go.AddComponent<HunterVisuals>().Set("hunterView", view).Set("hunterCamera", camera).Set("polymorphCamera", polymorphCamera)
            .Set("polymorphContainer", At("PolymorphContainer", t, 0, 0, 0)).Set("footstepAudioSource", go.AddComponent<AudioSource>())
            .Set("footstepSounds", new[] { AudioClip.Create("step_1", 0.2f), AudioClip.Create("step_2", 0.2f) })
            .Set("deadEffect", Effect("HunterDead")).Set("polymorphEffect", Effect("Polymorph"));
        var hitMask = Layers.Mask(Layers.Default, Layers.PropItem, Layers.PropPlayer);
        go.AddComponent<HunterShooting>().Set("weaponItems", Weapons).Set("weaponsContainer", At("Weapons", t, 0, 0, 0)).Set("hitLayer", hitMask)
            .Set("grenadePrefab", grenade).Set("grenadeLauncher", At("GrenadeLauncher", t, 0.3f, 1.5f, 0.5f));
        var animals = Array.ConvertAll(new[] { "Chicken", "Pig" }, n => Host.BuildPrefab(() => {
            var animal = Model(Build.Obj(n), new Vector3(0.4f, 0.6f, 0.5f));
            animal.AddComponent<Animator>();
            return animal;
        }));
        go.AddComponent<Hunter>().Set("playerCamera", camera).Set("cameraContainer", container).Set("animalsPrefabs", animals);
        go.AddComponent<HunterControl>().Set("playerCamera", camera).Set("enemyLayer", hitMask)
            .Set("defaults", new HunterControl.HunterDefaultData { skin = Skins.items[0], weapon = Weapons.items[0] });
        return go;
    }

    // The body (character controller) is on its own layer; the disguise mesh is what shots and explosions hit.
    static GameObject Prop() {
        var go = Build.Obj("Prop");
        go.layer = Layers.PropBody;
        go.tag = "Player";
        var t = go.transform;
        go.AddComponent<PhotonView>();
        var controller = go.AddComponent<CharacterController>();
        controller.height = 1;
        controller.center = new Vector3(0, 0.5f, 0);
        go.AddComponent<PlayerMovement>();
        var pivot = At("CameraPivot", t, 0, 1, 0);
        var camera = Cam("Camera", t, pivot);
        var container = At("PropContainer", t, 0, 0, 0);
        var mesh = Model(Build.Obj("PropMesh", container), Vector3.one);
        mesh.tag = "Player";
        mesh.layer = Layers.PropPlayer;
        mesh.AddComponent<MeshCollider>().sharedMesh = mesh.GetComponent<MeshFilter>().sharedMesh;
        go.AddComponent<PropVisuals>().Set("propCamera", camera).Set("cameraPivot", pivot).Set("propContainer", container).Set("propMesh", mesh)
            .Set("deadEffect", Effect("PropDead")).Set("polymorphEffect", Effect("Polymorph")).Set("speedBoostEffect", Build.Add<ParticleSystem>("SpeedBoost", t).Set("m_Loop", false));
        var taunts = ScriptableObject.CreateInstance<Taunts>();
        taunts.clips = new[] { AudioClip.Create("taunt_laugh", 2f), AudioClip.Create("taunt_whistle", 3f) };
        var healths = Array.ConvertAll(new[] { PropSize.Small, PropSize.Medium, PropSize.Big }, s => new Prop.PropHealth { size = s, health = 50 + 50 * (int)s });
        go.AddComponent<Prop>().Set("playerCamera", camera).Set("taunts", taunts).Set("tauntAudioSource", go.AddComponent<AudioSource>())
            .Set("propHealths", healths).Set("disguiseObstacleLayer", Layers.Mask(Layers.Default)).Set("polymorphRadius", 5f)
            .Set("polymorphLayer", Layers.Mask(Layers.Hunter));
        go.AddComponent<PropControl>().Set("playerCamera", camera).Set("disguiseLayer", Layers.Mask(Layers.Default, Layers.PropItem));
        return go;
    }

    static GameObject Bar() {
        var bar = Build.Add<Player3rdBar>("PlayerBar");
        var t = bar.transform;
        var health = Build.Obj("Health", t);
        bar.Set("nickname", Build.Text("Nickname", t)).Set("emoji", Build.Text("Emoji", t, ":)").gameObject).Set("health", health)
            .Set("healthBar", Build.Image("Bar", health.transform)).Set("hunterColor", Color.red).Set("propColor", Color.green)
            .Set("enemyColor", Color.red).Set("teammateColor", Color.green);
        return bar.gameObject;
    }
}
