/*
 * Builds the achievement inventory from saved data, passing the model converter and an empty-list
 * factory to the base inventory, then fills gaps from the type provider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class AchievementInventory : Inventory<AchievementModel, AchievementType>
{
    public AchievementInventory(Dictionary<string, object> source, IIdedObjectProvider<AchievementType> achievementTypeProvider, IServiceProvider gameServices)
        : base(source, achievementTypeProvider, new AchievementModel.Converter(achievementTypeProvider, gameServices), () => new List<object>())
    {
        // 存在しないItemがあれば作る
        foreach (var itemType in this.ItemTypeProvider.AllObjects())
        {
            // The check by Id keeps types that were already loaded from the source from being
            // added twice.
            if (!this.ItemsForIds.ContainsKey(itemType.Id))
            {
                this.MutableItems.Add(new AchievementModel(itemType, gameServices));
            }
        }
    }
}
