/*
 * Turns event reward data into game rewards. ForRank picks the reward tier for a fractional rank.
 * ToReward maps one reward item to a diamond, mana or egg reward, drawing wallets and inventories
 * from the service provider. ParseRewards reduces a reward list to the totals and egg thumbnail
 * used for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Rewards;

public static class EventHelper
{
    public static ApiExtensions.EventRewardForRank ForRank(
        List<ApiExtensions.EventRewardForRank> rewardsForRanks,
        double percentRank)
    {
        // The first tier whose threshold exceeds percentRank wins, so list order decides. RankRate
        // is scaled as a percent against a fractional rank: RankRate 10 gives 0.1, which a
        // percentRank of 0.05 matches. A null RankRate makes the product null, and that tier is
        // skipped.
        foreach (var rewardsForRank in rewardsForRanks)
        {
            var percentRankRate =
                rewardsForRank.RankRate * 0.01;
            if (percentRankRate != null && percentRank < percentRankRate)
            {
                return rewardsForRank;
            }
        }
        // When no tier matches, the last one is used; an empty list makes Last throw.
        return rewardsForRanks.Last();
    }

    public static IReward ToReward(
        ApiExtensions.EventRewardItem item,
        IServiceProvider services)
    {
        // Id 1 is diamonds and 2 is mana, while 101 to 103 map to the eggs E_1 to E_3. Any other
        // id, or an ItemNum that is null or not above zero, returns null.
        switch (item.ItemId)
        {
            case 1:
                if (item.ItemNum > 0)
                {
                    var wallet = (DiamondWallet)services.GetService(typeof(DiamondWallet));
                    return new Diamonds(Diamond.CreateFreeDiamonds((int)item.ItemNum), "EVENT_REWARD", wallet);
                }
                break;
            case 2:
                if (item.ItemNum > 0)
                {
                    var wallet = (ManaWallet)services.GetService(typeof(ManaWallet));
                    return new Rewards.Mana(
                        new Mana(item.ItemNum.Value),
                        wallet,
                        "EVENT_REWARD");
                }
                break;
            case 101:
                if (item.ItemNum > 0)
                {
                    // Each egg case creates one egg whatever the positive ItemNum is.
                    return CreateEggReward(services, "E_1");
                }
                break;
            case 102:
                if (item.ItemNum > 0)
                {
                    return CreateEggReward(services, "E_2");
                }
                break;
            case 103:
                if (item.ItemNum > 0)
                {
                    return CreateEggReward(services, "E_3");
                }
                break;
        }

        return null;
    }

    public static void ParseRewards(
        List<IReward> rewards,
        out int diamonds,
        out int mana,
        out string eggSpriteName,
        out int eggCount)
    {
        diamonds = 0;
        mana = 0;
        Rewards.Egg showEgg = null;

        // Diamond and mana amounts are summed over the whole list, while for eggs only the first
        // one found is kept.
        foreach (var reward in rewards)
        {
            if (reward is Rewards.Diamonds)
            {
                var d = (Rewards.Diamonds)reward;
                diamonds += d.Amount.Value;
            }
            else if (reward is Rewards.Mana)
            {
                var m = (Rewards.Mana)reward;
                mana += m.Amount.Value;
            }
            else if (reward is Rewards.Egg)
            {
                if (showEgg == null)
                {
                    showEgg = (Rewards.Egg)reward;
                }
            }
        }

        // eggCount is 1 whenever any egg is present, even if the list holds several; the sprite
        // name is read from the first egg type's "thumbnail" entry.
        if (showEgg != null)
        {
            eggSpriteName = MiniJsonHelper.GetString(showEgg.EggType.UserInfo, "thumbnail");
            eggCount = 1;
        }
        else
        {
            eggSpriteName = null;
            eggCount = 0;
        }
    }

    static IReward CreateEggReward(IServiceProvider services, string eggId)
    {
        var eggInventory = (EggInventory)services.GetService(typeof(EggInventory));
        var eggTypeContainer = (IdedObjectContainer<EggType>)services.GetService(typeof(IdedObjectContainer<EggType>));
        var eggType = eggTypeContainer.Get(eggId);
        return new Rewards.Egg(eggInventory, eggType);
    }
}
