/*
 * Tracks per-event progress as reactive models backed by dictionaries. EventInventory builds
 * models through EventModel.Converter, which reads each entry's "id" and resolves its EventType.
 * GetOrAddEvent hands back a held model or creates one on first request. Each EventModel binds
 * four source keys to typed reactive properties.
 */
using System.Collections.Generic;
using UniRx;

namespace TapMonster
{
	public class EventInventory : Inventory<EventModel, EventType>
	{
		public EventInventory(Dictionary<string, object> source, IIdedObjectProvider<EventType> eventTypeProvider)
			: base(source, eventTypeProvider, new EventModel.Converter(eventTypeProvider), () => new List<object>())
		{
		}

		public EventModel GetOrAddEvent(string eventId)
		{
			EventModel item;
			if (ItemsForIds.TryGetValue(eventId, out item))
			{
				return item;
			}

			// Only reached for an id not yet held; if the provider returns null, the inventory is
			// left unchanged and the caller gets null.
			var eventType = ItemTypeProvider.Get(eventId);
			if (eventType == null) return null;

			// A new model starts from a source holding only the id, so the other four keys are
			// absent until something sets them.
			item = new EventModel(eventType);
			MutableItems.Add(item);

			return item;
		}
	}

	public class EventModel : InventoryItem<EventType>
	{
		IReactiveProperty<int> retryCount;
		IReactiveProperty<bool> isSubmitted;
		IReactiveProperty<bool> isCompleted;
		IReactiveProperty<bool> hasScore;

		public EventModel(EventType eventType) : this(eventType, DefaultSource(eventType.Id)) { }

		public EventModel(EventType eventType, Dictionary<string, object> source) : base(eventType, source)
		{
			// Each property is tied to its key name in the source, so renaming a key here stops
			// reading data stored under the old name.
			retryCount = Source.ValueAsReactiveProperty("retry_count", false).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
			isSubmitted = Source.ValueAsReactiveProperty("submitted", false).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
			isCompleted = Source.ValueAsReactiveProperty("completed", false).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
			hasScore = Source.ValueAsReactiveProperty("has_score", false).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
		}

		public IReactiveProperty<int> RetryCount { get { return retryCount; } }
		public IReactiveProperty<bool> IsSubmitted { get { return isSubmitted; } }
		public IReactiveProperty<bool> IsCompleted { get { return isCompleted; } }
		public IReactiveProperty<bool> HasScore { get { return hasScore; } }

		static Dictionary<string, object> DefaultSource(string id)
		{
			var result = new Dictionary<string, object>();
			result.Add("id", id);
			return result;
		}

		public class Converter : IValueConverter<object, EventModel>
		{
			IIdedObjectProvider<EventType> eventTypeContainer;

			public Converter(IIdedObjectProvider<EventType> eventTypeContainer)
			{
				this.eventTypeContainer = eventTypeContainer;
			}

			public EventModel Convert(object value)
			{
				// Throws if the stored entry is not a Dictionary<string, object> or has no "id"
				// key.
				var dict = (Dictionary<string, object>)value;
				var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["id"]);
				// The dictionary itself is passed on as the model's source, not a copy.
				return new EventModel(eventTypeContainer.Get(id), dict);
			}

			public object ConvertBack(EventModel value)
			{
				return value.Source;
			}
		}
	}
}
