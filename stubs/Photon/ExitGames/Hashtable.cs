// Stand-in for ExitGames.Client.Photon (Photon client library, not rebuilt): the Hashtable of properties and events.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }

		public Hashtable(int x) : base(x) { }

		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}

		public object Clone()
		{
			var copy = new Hashtable(Count);
			foreach (var pair in this) copy.Add(pair.Key, pair.Value);
			return copy;
		}
	}
}
