/*
 * Inventory entry holding one egg type and a count. Both are backed by a source dictionary with
 * keys "id" and "count", and that same dictionary is what gets persisted.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class EggModel : InventoryItem<EggType>
{
	public class Converter : IValueConverter<object, EggModel>
	{
		private IIdedObjectProvider<EggType> eggTypeProvider;

		public Converter(IIdedObjectProvider<EggType> eggTypeProvider)
		{
			this.eggTypeProvider = eggTypeProvider;
		}

		/// <summary>
		/// Reads "id", resolves it to an egg type through the provider, and keeps the whole
		/// dictionary as this model's source.
		/// </summary>
		public EggModel Convert(object value)
		{
			var source = (Dictionary<string, object>)value;
			var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["id"]);
			return new EggModel(this.eggTypeProvider.Get(id), source);
		}

		public object ConvertBack(EggModel value)
		{
			// Returns the live source dictionary, so count changes made through Count are already
			// in it.
			return value.Source;
		}
	}

	private IReactiveProperty<int> count;

	public IReactiveProperty<int> Count
	{
		get { return this.count; }
	}

	public EggModel(EggType eggType, int count) : this(eggType, DefaultSource(eggType.Id, count))
	{
	}

	public EggModel(EggType eggType, Dictionary<string, object> source) : base(eggType, source)
	{
		// The count is bound to the "count" key and defaults to 1 when the key is missing.
		this.count = this.Source.ValueAsReactiveProperty("count", 1).
			SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
	}

	private static Dictionary<string, object> DefaultSource(string id, int count)
	{
		var source = new Dictionary<string, object>();
		source.Add("id", id);
		source.Add("count", count);
		return source;
	}
}
