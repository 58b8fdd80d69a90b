// Stands in for the Unity engine: PlayerPrefs, kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine {
	public static class PlayerPrefs {
		private static readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

		public static int GetInt( string key, int defaultValue ) {
			int value;
			return _ints.TryGetValue( key, out value ) ? value : defaultValue;
		}

		public static void SetInt( string key, int value ) {
			_ints[ key ] = value;
		}

		public static void DeleteAll() {
			_ints.Clear();
		}
	}
}
