/*
 * Enumerates serializable ad placement points, each pinned to an explicit integer value.
 */
using System;
using UnityEngine;

namespace TordeRel.AdProvider {
	[Serializable]
	public enum AdLocation {
		Default = 0,
		GameStart = 1,
		LevelStart = 2,
		LevelFinished = 3,
		Custom1 = 4,
		Custom2 = 5,
		/// <summary>
		/// The only negative value, outside the 0 to 5 range.
		/// </summary>
		Unknown = -1
	}
}
