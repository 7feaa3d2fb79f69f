/*
 * Exercises the coins and charges shops from the lobby: the packs shown, purchases through billing
 * and the back end, refused purchases and free charges from a rewarded video. Each test enters the
 * lobby with StartInLobby, opens a shop window with a Do click and then compares the profile from
 * Game.My.Service with the lobby texts and the coin count PlayFabStandIn holds.
 * PurchasingStandIn.Paid and PlayFabStandIn.SetCoins are set before the buy click and decide the
 * outcome. Purchases finish over several frames, so results are awaited with RunUntil, either
 * until the Purchasing object goes away or until the coin text changes.
 */
using GameAnalyticsSDK;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : TestWorld {
    /// <summary>
    /// Read afresh on each use, so values taken before a purchase stay fixed while this follows the
    /// profile.
    /// </summary>
    static IPlayerProfile Profile => Game.My.Service.Profile;

    // Job 3: the billing stand-in answers unpaid.
    [Fact]
    public void Coins_shop_shows_the_packs_and_an_unpaid_buy_shows_the_failure_popup() {
        StartInLobby();
        Do("click CoinsShop");
        Host.RunFrames(1);
        // Pack indexes start at 0 while the window's object names start at Pack1, so index 1 is
        // shown as Pack2.
        var pack = Game.My.Service.GetCoinsPackAt(1);
        Assert.Equal(pack.total.ToString(), Text("CoinsShopWindow/Pack2/Coins"));
        Assert.Equal(pack.localizedPrice, Text("CoinsShopWindow/Pack2/Price"));
        Assert.NotEqual("???", pack.localizedPrice); // billing gave the catalog price
        // The header is the localized coins_pack_header with the coin count, the bonus and the
        // green colour as hex put in.
        Assert.Equal(Locale.GetString("coins_pack_header", "coins", pack.coins.ToString(), "bonus_color", Color.green.ToHex(), "bonus", pack.bonus.ToString()),
            Text("CoinsShopWindow/Pack2/Header"));
        var coins = Profile.Coins;
        Do("click CoinsShopWindow/Pack2/Buy");
        AssertPopup("error_purchase_failed");
        // A failed purchase leaves the coins as they were and removes the Purchasing object; Obj
        // returns null when nothing matches, which Unity's implicit bool turns into false.
        Assert.Equal(coins, Profile.Coins);
        Assert.False(Obj("CoinsShopWindow/Purchasing"));
    }

    [Fact]
    public void Debug_service_grants_the_bought_coins() {
        StartInLobby(debugServices: true);
        Do("click CoinsShop");
        var coins = Profile.Coins;
        Do("click CoinsShopWindow/Pack1/Buy");
        // The Purchasing object shows at once after the click and is gone once the coins are
        // granted.
        Assert.True(Obj("CoinsShopWindow/Purchasing"));
        Assert.True(RunUntil(() => !Obj("CoinsShopWindow/Purchasing")));
        Assert.Equal((coins + Game.My.Service.GetCoinsPackAt(0).total).ToString(), Text("Lobby/Coins"));
    }

    [Fact]
    public void Paid_coins_are_validated_by_the_back_end_and_granted() {
        StartInLobby();
        // Set before the buy click so billing reports the purchase as paid.
        PurchasingStandIn.Paid = true;
        Do("click CoinsShop");
        var coins = Profile.Coins;
        Do("click CoinsShopWindow/Pack1/Buy");
        var total = Game.My.Service.GetCoinsPackAt(0).total;
        Assert.True(RunUntil(() => Text("Lobby/Coins") == (coins + total).ToString()));
        // The profile's coins must agree with the back end's count after validation.
        Assert.Equal(Profile.Coins, PlayFabStandIn.GetCoins(Profile.Id));
        Assert.True(Profile.HasRealMoneyPayment);
        // The purchase is reported as a USD business event whose recorded string ends in signed.
        Assert.Contains(GameAnalytics.Events, e => e.StartsWith("business USD ") && e.EndsWith(" signed"));
        Assert.Null(Find<ErrorPopup>());
    }

    // Job 4, over the back-end stand-in: a new player has 100 coins, the third pack costs 500.
    [Fact]
    public void Charges_shop_sends_to_the_coins_shop_when_short_and_buys_through_the_back_end() {
        StartInLobby();
        Do("click ChargesShop");
        Host.RunFrames(1);
        var small = Game.My.Service.GetChargesPackAt(0);
        var big = Game.My.Service.GetChargesPackAt(2);
        Assert.Equal(small.coinsPrice.ToString(), Text("ChargesShopWindow/Pack1/Coins"));
        Assert.Equal(big.respawnCharge + " & " + big.abilityCharge, Text("ChargesShopWindow/Pack3/Charge"));
        // Precondition for the redirect below: a new player's 100 coins are fewer than the 500 the
        // third pack costs.
        Assert.True(Profile.Coins < big.coinsPrice);

        // Too few coins closes the charges window and opens the coins shop; closing that shop
        // opens the charges window again.
        Do("click ChargesShopWindow/Pack3/Buy");
        Assert.Null(Obj("ChargesShopWindow"));
        Do("click CoinsShopWindow/Close");
        Assert.NotNull(Obj("ChargesShopWindow")); // back where it came from

        var (coins, respawn) = (Profile.Coins, Profile.RespawnCharge);
        Do("click ChargesShopWindow/Pack1/Buy");
        Assert.True(RunUntil(() => !Obj("ChargesShopWindow/Purchasing")));
        // On success the coins drop by the pack's price and the respawn charge rises by the pack's
        // amount.
        Assert.Equal((coins - small.coinsPrice).ToString(), Text("Lobby/Coins"));
        Assert.Equal((respawn + small.respawnCharge).ToString(), Text("Charges/Respawn"));
        Assert.Equal(Profile.Coins, PlayFabStandIn.GetCoins(Profile.Id));
    }

    [Fact]
    public void Charges_buy_refused_by_the_back_end_for_too_few_coins_changes_nothing() {
        StartInLobby();
        // One coin is left on the back end, too few for the first pack, so the back end refuses
        // the purchase and names the failing charges_pay_for_purchase call in the error log.
        PlayFabStandIn.SetCoins(Profile.Id, 1);
        Do("click ChargesShop");
        var (coins, respawn) = (Profile.Coins, Profile.RespawnCharge);
        Do("click ChargesShopWindow/Pack1/Buy");
        AssertPopup("error_purchase_failed");
        Assert.Equal((coins, respawn), (Profile.Coins, Profile.RespawnCharge));
        Assert.Contains(Errors, e => e.Contains("'charges_pay_for_purchase'"));
    }

    // Job 5.
    [Fact]
    public void Free_charges_come_from_a_rewarded_video_at_most_every_15_seconds_and_not_for_the_room_master() {
        StartInLobby();
        Do("click ChargesShop");
        Assert.Null(Obj("ChargesShopWindow/NotAvailable"));
        var reward = Game.My.Service.VideoAdReward;
        var (respawn, ability) = (Profile.RespawnCharge, Profile.AbilityCharge);
        // The first click grants the video reward, and its ability and respawn charges are both
        // checked.
        Do("click FreeCharges");
        Assert.True(RunUntil(() => Profile.AbilityCharge == ability + reward.abilityCharge));
        Assert.Equal(respawn + reward.respawnCharge, Profile.RespawnCharge);
        // A second click two seconds later grants nothing; 14 seconds more makes 16 since the
        // first reward, past the 15-second limit, and the third click grants again.
        Do("click FreeCharges");
        Host.RunSeconds(2);
        Assert.Equal(ability + reward.abilityCharge, Profile.AbilityCharge);
        Host.RunSeconds(14);
        Do("click FreeCharges");
        Assert.True(RunUntil(() => Profile.AbilityCharge == ability + 2 * reward.abilityCharge));

        Do("click ChargesShopWindow/Close");
        // In a room the shop marks free charges as NotAvailable and a click grants nothing, even
        // after 16 seconds.
        Do("click Play");
        Assert.True(RunUntil(() => Find<RoomClient>() != null && PhotonNetwork.inRoom), "not in the room");
        Host.RunSeconds(16);
        Do("click ChargesShop");
        Assert.NotNull(Obj("ChargesShopWindow/NotAvailable"));
        Do("click FreeCharges");
        Host.RunSeconds(2);
        Assert.Equal(ability + 2 * reward.abilityCharge, Profile.AbilityCharge);

        var played = false;
        // Called directly, the advertisement still plays a video and calls back.
        Game.My.Advertisement.PlayVideo(() => played = true);
        Assert.True(RunUntil(() => played));
    }
}
