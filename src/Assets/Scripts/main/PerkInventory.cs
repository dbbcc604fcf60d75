/*
 * Loads saved perks from source, then adds a zero-count PerkModel for each known PerkType not
 * already present, so every type has an entry.
 */
using System.Collections.Generic;

public class PerkInventory : Inventory<PerkModel, PerkType>
{
  public PerkInventory(Dictionary<string, object> source, IIdedObjectProvider<PerkType> perkTypeProvider, PerkCreationContext context)
    : base(source, perkTypeProvider, new PerkModel.Converter(perkTypeProvider, context), () => new List<object>())
  {
    foreach(var type in ItemTypeProvider.AllObjects())
      if(!ItemsForIds.ContainsKey(type.Id))
        MutableItems.Add(new PerkModel(type, 0, context));
  }
}
