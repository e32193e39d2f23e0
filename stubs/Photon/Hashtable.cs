// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: the dictionary that carries custom room and player
// properties; reading a missing key gives null instead of throwing.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }

		public new object this[object key]
		{
			get => TryGetValue(key, out object value) ? value : null;
			set => base[key] = value;
		}

		/// <summary>Copies the pairs (not the values' contents) into a new table.</summary>
		public object Clone()
		{
			var copy = new Hashtable();
			foreach (var pair in this) copy[pair.Key] = pair.Value;
			return copy;
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (var pair in this) parts.Add(pair.Key + "=" + pair.Value);
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
