/*
 * Wraps a tutorial type and the dictionary that stores its state. Completion is read from that
 * dictionary's "completed" entry. The nested Converter builds models from saved dictionaries and
 * hands the same dictionary back for saving.
 */
using System;
using System.Collections.Generic;
using UniRx;

public class TutorialModel : InventoryItem<TutorialType>
{
	readonly IReactiveProperty<bool> isCompleted;

	/// <summary>
	/// A new model starts from a dictionary that holds only the id, so IsCompleted begins false.
	/// </summary>
	public TutorialModel(TutorialType tutorialType)
		:this(tutorialType, DefaultSource(tutorialType.Id))
	{
		
	}

	public TutorialModel(TutorialType tutorialType, Dictionary<string, object> source)
		: base(tutorialType, source)
	{ 
		// bool値とobject変換器による変換
		isCompleted = Source.ValueAsReactiveProperty("completed", false)
			.SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
	}

	public IReactiveProperty<bool> IsCompleted
	{
		get 
		{ 
			return isCompleted;
		}
	}

	static Dictionary<string, object> DefaultSource(string id)
	{
		var source = new Dictionary<string, object>();

		source.Add("id", id);

		return source;
	}

	public class Converter : IValueConverter<object, TutorialModel>
	{
		IIdedObjectProvider<TutorialType> tutorialTypeProvider;

		public Converter(IIdedObjectProvider<TutorialType> tutorialTypeProvider)
		{
			this.tutorialTypeProvider = tutorialTypeProvider;
		}

		public TutorialModel Convert(object value)
		{
			// value must be a dictionary with an "id" entry. Otherwise the cast throws
			// InvalidCastException, or the lookup throws KeyNotFoundException.
			var kvs = (Dictionary<string, object>)value;

			var tutorialId = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(kvs["id"]);

			return new TutorialModel(tutorialTypeProvider.Get(tutorialId), kvs);
		}

		public object ConvertBack(TutorialModel value)
		{
			// Returns the model's Source dictionary itself, which holds the "completed" entry as
			// well as the id.
			return value.Source;
		}
	}
}
