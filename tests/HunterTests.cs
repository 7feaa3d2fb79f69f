/*
 * Drives the hunter and his weapons through the test world and checks each one by what it leaves
 * behind. The two round tests start a room, feed axis, mouse and key input over frames, and read
 * the hunter's position, HUD texts, ammo, ability charge and IsAlive property. The weapon tests
 * build a bare gun or grenade on fresh GameObjects, set private tuning fields by name with Set,
 * and hand it an Owner that records each damage, reload and shot callback as a string, in order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HunterTests : TestWorld {
    // The weapon's owner, keeping what the weapon tells it.
    class Owner : MonoBehaviour, IWeaponOwner {
        /// <summary>
        /// Each entry is a string such as "item 10", "explode 95", "reload" or "shoot"; both shoot
        /// overloads record the same "shoot", and the beam callbacks record nothing.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public LayerMask HitLayer => ~0;
        public void DamagePropPlayer(Prop prop, int damage) => Calls.Add("player " + damage);
        public void ExplodePropPlayer(Prop prop, int damage) => Calls.Add("explode " + damage);
        public void DamagePropItem(PropItem propItem, int damage) => Calls.Add("item " + damage);
        public void OnWeaponReload() => Calls.Add("reload");
        public void OnWeaponShoot(Vector3 hitPoint, Vector3 hitNormal, bool collided) => Calls.Add("shoot");
        public void OnWeaponShoot(Vector3[] hitPoints, Vector3[] hitNormals, bool[] collided) => Calls.Add("shoot");
        public void OnWeaponBeamBegin(float beamRange) { }
        public void OnWeaponBeamEnd() { }
        public int Count(string call) => Calls.FindAll(c => c == call).Count;
    }

    // Job 10, with the host's rifle (30 rounds, 10 damage a shot, 2 s magazine reload) facing a prop item.
    [Fact]
    public void Hunter_moves_shoots_reloads_throws_a_grenade_and_dies_from_shooting_prop_items() {
        StartInRoom(s => s.beginRoundTime = 1);
        WaitFor(RoomState.RoundRun);
        var hunter = Find<Hunter>();
        var weapon = hunter.GetComponent<HunterShooting>().WeaponInHand;
        var start = hunter.transform.position;
        Host.SetAxis("Vertical", 1);
        Host.RunSeconds(0.5f);
        Host.SetAxis("Vertical", 0);
        // More than 1 unit in 0.5 s means the hunter must move faster than 2 units a second.
        Assert.True(Vector3.Distance(start, hunter.transform.position) > 1);

        Face(hunter, hunter.PlayerCamera, p => p.size != PropSize.Small);
        Host.SetMouseButton(0, true);
        Host.RunSeconds(0.5f);
        Host.SetMouseButton(0, false);
        var shots = weapon.AmmoCapacity - weapon.Ammo;
        Assert.True(shots > 0);
        // Each round that hits the prop item costs the hunter the rifle's 10 damage, so with a
        // MaxHealth of 100 and 4 shots the text must read 60.
        Assert.Equal((hunter.MaxHealth - 10 * shots).ToString(), Text("HunterHUD/Health/Text"));
        Assert.Equal(weapon.Ammo + "/" + weapon.AmmoCapacity, Text("HunterHUD/Ammo/Text"));
        Press(KeyCode.R);
        Host.RunSeconds(2.1f);
        Assert.Equal(weapon.AmmoCapacity, weapon.Ammo);

        var charge = Game.My.Service.Profile.AbilityCharge;
        Press(KeyCode.Q);
        // The charge is spent on the key press itself, before the 1.1 s run in which the grenade
        // appears.
        Assert.Equal(charge - 1, Game.My.Service.Profile.AbilityCharge);
        Host.RunSeconds(1.1f);
        Assert.NotNull(Find<Grenade>());
        Press(KeyCode.Q); // cooling down
        Assert.Equal(charge - 1, Game.My.Service.Profile.AbilityCharge);

        Host.SetMouseButton(0, true);
        // !hunter turns true once the hunter's object is destroyed, because a destroyed Unity
        // object compares equal to null.
        Assert.True(RunUntil(() => !hunter), "hunter did not die");
        Host.SetMouseButton(0, false);
        Assert.False(PhotonNetwork.player.Get(PlayerProps.IsAlive, true));
        Assert.NotNull(Obj("SpectatorHUD"));
        Assert.Null(Obj("HunterHUD"));
    }

    // While props hide the gate's block stops a hunter walking out of the spawn strip; once the round runs he gets out,
    // and the yard's wall stops him.
    [Fact]
    public void Gate_keeps_hunters_in_while_props_hide_and_walls_stop_them() {
        StartInRoom();
        var hunter = Find<Hunter>();
        var gate = Obj("HuntersGate/Block").transform.position.z;
        // The test takes half the ground box's x size as the limit on both x and z.
        var wall = Obj("Level/Ground").GetComponent<BoxCollider>().size.x / 2;
        Host.SetAxis("Vertical", 1);
        Host.RunSeconds(3);
        Assert.Equal(RoomState.RoundBegin, State);
        Assert.True(hunter.transform.position.z < gate, "walked through the gate");
        WaitFor(RoomState.RoundRun);
        // Ten seconds of walking with the gate open must take him past the gate line but not past
        // the wall.
        Host.RunSeconds(10);
        Host.SetAxis("Vertical", 0);
        Assert.True(hunter.transform.position.z > gate, "kept in after the round began");
        Assert.True(hunter.transform.position.x < wall && hunter.transform.position.z < wall, "walked through the wall");
    }

    /// <summary>
    /// Starts 1 unit up at the origin and points along +z, so a target at (0, 1, 5) lies 5 units
    /// along it.
    /// </summary>
    static readonly Ray Forward = new Ray(Vector3.up, Vector3.forward);

    // Capacity 3, a shot every 0.1 s, reload (a magazine or a bullet) 1 s.
    static Gun NewGun<TReloader>(out Owner owner) where TReloader : WeaponReloader {
        owner = new GameObject("Owner").AddComponent<Owner>();
        var go = new GameObject("Gun");
        go.transform.SetParent(owner.transform);
        go.AddComponent<RayShooter>();
        go.AddComponent<TReloader>().Set("reloadTime", 1f);
        var gun = go.AddComponent<Gun>().Set("fireRate", 0.1f).Set("ammoCapacity", 3);
        Host.RunFrames(1);
        return gun;
    }

    static void Fire(Gun gun, float seconds) {
        // The loop runs seconds / FrameTime times. With a 0.02 s frame, 0.5 s gives 25 calls, and
        // Fire(gun, Host.FrameTime) gives exactly one, because 1 < 1 fails.
        for (int i = 0; i < seconds / Host.FrameTime; i++) {
            gun.Firing(Forward);
            Host.RunFrames(1);
        }
    }

    [Fact]
    public void Magazine_reload_starts_when_empty_or_asked_cannot_be_interrupted_and_refills() {
        var gun = NewGun<PerMagazineReloader>(out var owner);
        Fire(gun, 0.5f);
        // At one shot per 0.1 s, 0.5 s would allow about five shots, but capacity 3 stops it at
        // three, and the empty magazine starts exactly one reload.
        Assert.Equal((3, 1, 0), (owner.Count("shoot"), owner.Count("reload"), gun.Ammo));
        Assert.True(gun.IsReload);
        Fire(gun, 0.5f);
        Assert.Equal(3, owner.Count("shoot"));
        Host.RunSeconds(0.6f);
        Assert.False(gun.IsReload);
        Assert.Equal(gun.AmmoCapacity, gun.Ammo);
        Fire(gun, Host.FrameTime);
        gun.TryReload();
        Fire(gun, 0.5f); // rounds left, but the reload goes on
        // One shot leaves 2 rounds. The reload asked for then blocks all 0.5 s of firing, so shots
        // total 4 and ammo stays at capacity - 1.
        Assert.Equal((4, gun.AmmoCapacity - 1), (owner.Count("shoot"), gun.Ammo));
        Host.RunSeconds(0.6f);
        Assert.Equal(gun.AmmoCapacity, gun.Ammo);
    }

    [Fact]
    public void Bullet_reload_adds_one_at_a_time_and_a_shot_interrupts_it() {
        var gun = NewGun<PerBulletReloader>(out var owner);
        // Three shots empty the gun and start the reload. After 1.1 s more, one bullet is in and
        // the reload is still going toward capacity.
        Fire(gun, 0.5f);
        Host.RunSeconds(1.1f);
        Assert.Equal(1, gun.Ammo);
        Assert.True(gun.IsReload);
        Fire(gun, Host.FrameTime);
        // The single shot spends the loaded bullet (4 shots, 0 rounds) and ends the reload instead
        // of waiting for it.
        Assert.Equal((4, 0), (owner.Count("shoot"), gun.Ammo));
        Assert.False(gun.IsReload);
        gun.TryReload();
        Host.RunSeconds(3.2f);
        Assert.Equal((gun.AmmoCapacity, false), (gun.Ammo, gun.IsReload));
        var reloads = owner.Count("reload");
        gun.TryReload(); // full: no reload
        Assert.Equal(reloads, owner.Count("reload"));
    }

    // A hit on a "Player" damages the prop player, one on a "Prop" item (or a child of one) damages the hunter himself.
    [Theory]
    [InlineData("Player", "Untagged", "player 10")]
    [InlineData("Untagged", "Prop", "item 10")]
    [InlineData("Prop", "Untagged", "item 10")]
    [InlineData("Untagged", "Untagged", null)]
    public void Shot_damages_by_what_it_hits(string tag, string parentTag, string expected) {
        // The damage of 10 comes from the gun's default, since NewGun never sets it. A "Prop" tag
        // on either the target or its parent gives an item hit.
        var gun = NewGun<PerMagazineReloader>(out var owner);
        var parent = new GameObject("Parent") { tag = parentTag };
        var target = new GameObject("Target") { tag = tag };
        target.transform.SetParent(parent.transform);
        target.transform.position = new Vector3(0, 1, 5);
        target.AddComponent<BoxCollider>();
        Fire(gun, Host.FrameTime);
        Assert.Equal(expected == null ? new[] { "shoot" } : new[] { expected, "shoot" }, owner.Calls);
    }

    // Damage falls from 120 at the grenade to 20 at the 2.5 radius and beyond; a wall shields.
    [Theory]
    [InlineData(0.625f, false, 95)]
    [InlineData(2.55f, false, 20)]
    [InlineData(1.25f, true, 0)]
    public void Grenade_damage_falls_with_distance(float distance, bool wall, int expected) {
        // The data fit a straight fall: 0.625 is a quarter of 2.5, and 95 lies a quarter of the
        // way from 120 down to 20. At 2.55, just past the radius, the floor of 20 holds.
        var owner = new GameObject("Owner").AddComponent<Owner>();
        var target = new GameObject("Target") { tag = "Player" };
        target.transform.position = new Vector3(distance, 0.5f, 0);
        target.AddComponent<SphereCollider>().radius = 0.1f;
        if (wall) {
            // Layer 9 is the grenade's obstacleLayer, and the wall stands midway between grenade
            // and target, so the shielded case records no explode call at all.
            var w = new GameObject("Wall") { layer = 9 };
            w.transform.position = new Vector3(distance / 2, 0.5f, 0);
            w.AddComponent<BoxCollider>().size = new Vector3(0.1f, 2, 2);
        }
        var go = new GameObject("Grenade");
        go.transform.position = new Vector3(0, 0.5f, 0);
        go.AddComponent<PhotonView>();
        go.AddComponent<Rigidbody>().useGravity = false;
        // With detonateTime 0 it goes off within the two frames run. hitLayer 1 is layer 0, where
        // the new target object sits.
        var grenade = go.AddComponent<Grenade>().Set("detonateTime", 0f).Set("hitLayer", (LayerMask)1).Set("obstacleLayer", (LayerMask)(1 << 9))
            .Set("explosionEffect", Host.BuildPrefab(() => new GameObject("Boom")));
        grenade.Damager = owner;
        Host.RunFrames(2);
        Assert.Equal(expected == 0 ? new string[0] : new[] { "explode " + expected }, owner.Calls);
        Assert.False(go);
        Assert.NotNull(Find<Transform>("Boom(Clone)"));
    }
}
