/*
 * Egg stacks keyed by egg type id, one model per type with a count. Incrementing adds a model of
 * count 1 when none exists. Decrementing drops the model when its count reaches zero.
 */
using System.Collections.Generic;

public class EggInventory : Inventory<EggModel, EggType>
{
	public EggInventory(Dictionary<string, object> source, IIdedObjectProvider<EggType> eggTypeProvider) : base(source, eggTypeProvider, new EggModel.Converter(eggTypeProvider), () => new List<object>())
	{

	}

	public void IncrementEgg(EggType eggType)
	{
		EggModel item;
		if (this.ItemsForIds.TryGetValue(eggType.Id, out item)) {
			++item.Count.Value;
		} else {
			this.MutableItems.Add(new EggModel(eggType, 1));
		}
	}

	public bool DecrementEgg(EggType eggType)
	{
		EggModel item;
		return this.ItemsForIds.TryGetValue(eggType.Id, out item) && this.DecrementEgg(item);
	}

	/// <summary>
	/// Returns false, changing nothing, when the count is already zero or below. Otherwise it
	/// decrements and removes the emptied model from the inventory.
	/// </summary>
	public bool DecrementEgg(EggModel egg)
	{
		if (egg.Count.Value <= 0) {
			return false;
		}
		--egg.Count.Value;
		if (egg.Count.Value <= 0) {
			this.MutableItems.Remove(egg);
		}
		return true;
	}
}
