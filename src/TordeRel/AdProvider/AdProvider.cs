using System;

namespace TordeRel.AdProvider {
	/// <summary>
	/// Where a game receives the rewards that the ad providers grant.
	/// </summary>
	public static class AdProvider {
		public static Action<PlayerReward> _OnRewardPlayerEvent;
	}
}
