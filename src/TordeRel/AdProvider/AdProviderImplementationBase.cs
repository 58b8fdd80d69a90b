using System;
using UnityEngine;

namespace TordeRel.AdProvider {
	/// <summary>
	/// Base of every ad provider: a game calls the public methods with an AdLocation, and the
	/// provider implements the protected ones for the location's name.
	/// </summary>
	public abstract class AdProviderImplementationBase : MonoBehaviour {
		public abstract void Init();
		public abstract void DeInit();
		public abstract AdProviderImplementationFeatures GetSupportedFeatures();

		public virtual void ShowOfferwall() {
		}

		public virtual bool IsOfferwallAvailable() {
			return false;
		}

		public virtual void FirePendingOfferwallEvents() {
		}

		public void ShowFullscreenAd( AdLocation location ) {
			_ShowFullscreenAd( location.ToString() );
		}

		public void CacheFullscreenAd( AdLocation location ) {
			_CacheFullscreenAd( location.ToString() );
		}

		public bool HasCachedFullscreenAd( AdLocation location ) {
			return _HasCachedFullscreenAd( location.ToString() );
		}

		public bool HasCachedRewardedVideo( AdLocation location ) {
			return _HasCachedRewardedVideo( location.ToString() );
		}

		protected abstract void _ShowFullscreenAd( string internalLocationID );
		protected abstract bool _HasCachedFullscreenAd( string internalLocationID );
		protected abstract void _CacheFullscreenAd( string internalLocationID );
		protected abstract bool _HasCachedRewardedVideo( string internalLocationID );

		/// <summary>
		/// Called by the provider once it is ready: precaches the fullscreen ad of each real location.
		/// </summary>
		protected void InitBase() {
			foreach( AdLocation location in Enum.GetValues( typeof( AdLocation ) ) ) {
				if( location != AdLocation.Unknown ) {
					_CacheFullscreenAd( location.ToString() );
				}
			}
		}
	}
}
