/*
 * Checks the prop player: disguising, taunting, the polymorph ability, damage and death, and the
 * rewards paid when a prop is killed. Two recording classes implement the listener interfaces.
 * Observer receives a prop's events and Handler the local player's reward and death calls, each
 * appending a short string so a test can compare the whole sequence in order. NewProp sets up
 * three level items and a props synchronizer, registers prefabs and only then instantiates the
 * prop through Photon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PropTests : TestWorld {
    /// <summary>
    /// Records prop events in call order; a kill also keeps the damage table it was given so a test
    /// can check each hunter's share.
    /// </summary>
    class Observer : IPropObserver {
        public readonly List<string> Calls = new List<string>();
        public Dictionary<int, int> DamageByHunters;
        public void OnTaunt(float durationInSec) => Calls.Add("taunt");
        public void OnDisguise(PropItem propItem) => Calls.Add("disguise " + propItem.size);
        public void OnTakeDamage() => Calls.Add("damage");
        public void OnDiedFrom(DamageType damageType) => Calls.Add("died " + damageType);
        public void OnKilledBy(PhotonPlayer hunter, DamageType damageType, Dictionary<int, int> damageByHunters) {
            Calls.Add("killed by " + hunter.NickName + " " + damageType);
            DamageByHunters = damageByHunters;
        }
    }

    /// <summary>
    /// A MonoBehaviour so it can sit on the parent object of a PropPlayerController; it records
    /// each call with the names and points involved.
    /// </summary>
    class Handler : MonoBehaviour, ILocalPlayerHandler {
        public readonly List<string> Calls = new List<string>();
        public void OnHunterSuicidedBy(PropItem propItem) => Calls.Add("suicide");
        public void OnPropDiedFrom(DamageType damageType) => Calls.Add("died");
        public void OnPropKilledBy(PhotonPlayer hunter, DamageType damageType) => Calls.Add("killed by " + hunter.NickName);
        public void OnPropKilledBy(PhotonPlayer hunter, PhotonPlayer assistant, DamageType damageType) => Calls.Add("killed by " + hunter.NickName + " with " + assistant.NickName);
        public void GiveKillingRewardTo(PhotonPlayer killer, int points) => Calls.Add("reward " + killer.NickName + " " + points);
        public void GiveKillingAssistRewardTo(PhotonPlayer assistant, int points) => Calls.Add("assist " + assistant.NickName + " " + points);
        public void GiveSurvivalReward(int points) => Calls.Add("survival " + points);
    }

    // The host's prop: health by size small 50, medium (the start) 100, big 150. Level items 0, 1, 2: small, medium, big.
    static Prop NewProp(Observer observer) {
        // Each item's netId is its index, so FindById(0) returns the small item, 1 the medium one
        // and 2 the big one.
        var items = new[] { PropSize.Small, PropSize.Medium, PropSize.Big }.Select((size, i) => {
            var item = Prefabs.Model(Build.Obj("Item" + i), Vector3.one).AddComponent<PropItem>();
            (item.size, item.netId) = (size, i);
            return item;
        }).ToArray();
        // The items are handed to a PropsSynchronizer on a PhotonView object, and prefabs are
        // registered, before the prop is instantiated.
        Build.Add<PhotonView>("Synchronizer").gameObject.AddComponent<PropsSynchronizer>().SetPropsToSync(items);
        Prefabs.Register();
        var prop = PhotonNetwork.Instantiate("Prop", Vector3.zero, Quaternion.identity, 0, new PropData { nickname = "me" }.ToArray()).GetComponent<Prop>();
        // The observer is attached after instantiation, so it sees only later events.
        prop.ProvideObserver(observer);
        prop.GetComponent<PropControl>().Aim = Build.Add<RectTransform>("Aim"); // as its controller gives it
        return prop;
    }

    // Job 11, with the host's prop (speed boost x1.5 for 5 s) and a hunter of Bob's beside it.
    [Fact]
    public void Prop_disguises_taunts_polymorphs_hunters_with_a_speed_boost_and_earns_survival_points() {
        // The player prefers the props team and the round begin lasts 1 s, so the round runs
        // quickly.
        StartInRoom(s => (s.beginRoundTime, s.preferedTeam) = (1, Team.Props));
        WaitFor(RoomState.RoundRun);
        var prop = Find<Prop>();
        Assert.Equal(prop.Health.ToString(), Text("PropHUD/Health/Text"));
        Assert.NotNull(Obj("PropHUD/Silenced"));
        // The faced item has a different size and is not small, so pressing E must change the
        // prop's size.
        var item = Face(prop, prop.PlayerCamera, p => p.size != prop.Size && p.size != PropSize.Small); // tall enough for the aim
        Press(KeyCode.E);
        Assert.Equal(item.size, prop.Size);

        var bob = PhotonHost.AddRemotePlayer("Bob");
        bob.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { PlayerProps.Team, Team.Hunters }, { PlayerProps.IsAlive, true } });
        // The hunter is placed 2 units from the prop along x, within reach of the ability.
        var hunter = PhotonHost.InstantiateAs(bob, "Hunter", prop.transform.position + new Vector3(2, 0, 0), Quaternion.identity,
            new HunterData { nickname = "Bob", skin = "s_m_red", weapon = "w_rifle_2le_red" }.ToArray()).GetComponent<Hunter>();
        var charge = Game.My.Service.Profile.AbilityCharge;
        var movement = prop.GetComponent<PlayerMovement>();
        Press(KeyCode.Q);
        Host.RunFrames(1); // the hunter's polymorph comes via the server
        // Q must polymorph the nearby hunter, set the prop's speed multiplier to 1.5 and spend one
        // ability charge.
        Assert.Equal((true, 1.5f, charge - 1), (hunter.Polymorphed, movement.SpeedMultiplier, Game.My.Service.Profile.AbilityCharge));
        // 5.1 s is past the 5 s boost, so both effects must have ended.
        Host.RunSeconds(5.1f);
        Assert.Equal((false, 1f), (hunter.Polymorphed, movement.SpeedMultiplier));

        // Waits up to 46 s for the prop's first taunt, which comes once its silence is over.
        Assert.True(RunUntil(() => prop.IsTaunting, 46), "no taunt after the silence");
        Assert.NotNull(Obj("PropHUD/Taunted"));
        Assert.True(RunUntil(() => PhotonNetwork.player.Get("SC", 0) >= 1, 25), "no survival point"); // one every 20 s survived
    }

    [Fact]
    public void Damage_lowers_health_and_the_last_hit_kills_naming_each_hunters_damage() {
        JoinRoom();
        var (h1, h2) = (PhotonHost.AddRemotePlayer("h1"), PhotonHost.AddRemotePlayer("h2"));
        var observer = new Observer();
        var prop = NewProp(observer);
        // Three hits of 30 take health from 100 to 70, 40 and 10, still alive; the fourth hit
        // kills.
        prop.TakeDamage(30, DamageType.Bullet, h1);
        prop.TakeDamage(30, DamageType.Bullet, h2);
        prop.TakeDamage(30, DamageType.Bullet, h1);
        Assert.Equal((10, true), (prop.Health, prop.Alive));
        prop.TakeDamage(30, DamageType.Explosion, h2);
        Assert.Equal(new[] { "damage", "damage", "damage", "killed by h2 Explosion" }, observer.Calls);
        // Each hunter's share is the sum of its hits: 30 and 30 each, the killing hit counted at
        // its full 30 although only 10 health was left.
        Assert.Equal(new Dictionary<int, int> { { h1.ID, 60 }, { h2.ID, 60 } }, observer.DamageByHunters);
        Assert.False(prop.Alive);
        // A hit on a dead prop adds no further call.
        prop.TakeDamage(30, DamageType.Bullet, h1);
        Assert.Equal(4, observer.Calls.Count);
        Host.RunFrames(1);
        // A destroyed Unity object compares as false, so the prop is gone a frame later and a
        // PropDead clone replaces it.
        Assert.False(prop);
        Assert.NotNull(Find<Transform>("PropDead(Clone)"));
    }

    [Fact]
    public void Death_without_a_hunter_is_a_death_from_the_damage_type() {
        var observer = new Observer();
        // With no hunter, the kill is reported only as a death from the damage type, and the
        // lethal hit adds no damage call.
        NewProp(observer).TakeDamage(1000, DamageType.Explosion);
        Assert.Equal(new[] { "died Explosion" }, observer.Calls);
    }

    // Health keeps its share of the maximum, rounded up: 99 of 100, then small (50), then big (150).
    [Fact]
    public void Disguise_changes_size_and_keeps_the_health_share() {
        var observer = new Observer();
        var prop = NewProp(observer);
        // 99 of 100 is kept as a share: small gives 99/100 of 50 = 49.5, rounded up to 50; big
        // then gives 50/50 of 150 = 150.
        prop.TakeDamage(1, DamageType.Bullet);
        prop.Disguise(PropItem.FindById(0));
        Assert.Equal((PropSize.Small, 50, 50), (prop.Size, prop.Health, prop.MaxHealth));
        prop.Disguise(PropItem.FindById(2));
        Assert.Equal((PropSize.Big, 150, 150), (prop.Size, prop.Health, prop.MaxHealth));
        Assert.Equal(new[] { "damage", "disguise Small", "disguise Big" }, observer.Calls);
    }

    // The killer gets a point per 20 s survived (at least 1), the other hunter who did the most damage half of it (at least 1).
    [Theory]
    [InlineData(10, 20, "reward h2 1", "assist h1 1", "killed by h2 with h1")]
    [InlineData(100, 20, "reward h2 5", "assist h1 2", "killed by h2 with h1")]
    [InlineData(100, 0, "reward h2 5", null, "killed by h2")]
    public void Killed_prop_rewards_the_killer_and_the_assistant(int survived, int otherDamage, string reward, string assist, string killed) {
        JoinRoom();
        var (h1, h2, h3) = (PhotonHost.AddRemotePlayer("h1"), PhotonHost.AddRemotePlayer("h2"), PhotonHost.AddRemotePlayer("h3"));
        var handler = new GameObject("Room").AddComponent<Handler>();
        var controller = Build.Add<PropPlayerController>("PropController", handler.transform);
        // The controller counts survival from when it was added: 100 s gives 100/20 = 5 points to
        // the killer and 2 to the assistant, while 10 s gives 0.5, raised to the minimum 1 for
        // both.
        Host.RunSeconds(survived);
        var damage = new Dictionary<int, int> { { h2.ID, 100 } };
        // Among the non-killers h1 always outdamages h3 (20 to 10), so h1 is the assistant; with 0
        // only the killer is in the table and no assist is paid.
        if (otherDamage > 0) (damage[h1.ID], damage[h3.ID]) = (otherDamage, otherDamage / 2);
        ((IPropObserver)controller).OnKilledBy(h2, DamageType.Bullet, damage);
        // The calls must come as reward, assist, kill; a null assist is dropped from the expected
        // list.
        Assert.Equal(new[] { reward, assist, killed }.Where(c => c != null), handler.Calls);
    }
}
