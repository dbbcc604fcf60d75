/*
 * Holds one TutorialModel per tutorial type, loading saved entries through TutorialModel.Converter
 * and creating fresh ones for any type not saved.
 */
using System;
using System.Collections.Generic;

public class TutorialInventory : Inventory<TutorialModel, TutorialType>
{
	public TutorialInventory(Dictionary<string, object> source, IIdedObjectProvider<TutorialType> tutorialTypeContainer)
		: base(source, tutorialTypeContainer, new TutorialModel.Converter(tutorialTypeContainer), () => new List<object>())
	{
		// アイテムの追加だけ行っている
		foreach (var tutorial in ItemTypeProvider.AllObjects())
		{
			// Types already loaded from source keep their saved model; only missing ids get a new,
			// uncompleted one.
			if (!ItemsForIds.ContainsKey(tutorial.Id))
			{
				MutableItems.Add(new TutorialModel(tutorial));
			}
		}
	}
}
