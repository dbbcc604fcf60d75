/*
 * Defines an event type as an id plus a free-form dictionary. The provider makes types on request
 * and caches them by id.
 */
using System;
using System.Collections.Generic;

namespace TapMonster
{
	public class EventType : IIdedObject
	{
		string id;
		Dictionary<string, object> userInfo;

		public EventType(string id, Dictionary<string, object> userInfo)
		{
			this.id = id;
			this.userInfo = userInfo;
		}

		public string Id { get { return id; } }
		public Dictionary<string, object> UserInfo { get { return userInfo; } }
	}

	public class EventTypeGenerator : IIdedObjectProvider<EventType>
	{
		Dictionary<string, EventType> cache = new Dictionary<string, EventType>();
		public IEnumerable<string> AllIds()
		{
			// Contains accepts any id, so the set of ids is open-ended and there is no list to
			// return.
			throw new NotSupportedException();
		}

		public bool Contains(string id)
		{
			return true;
		}

		public EventType Get(string id)
		{
			return cache.SetDefaultLazy(id, () => new EventType(id, new Dictionary<string, object>()));
		}
	}
}
