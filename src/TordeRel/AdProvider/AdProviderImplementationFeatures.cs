/*
 * Flags that a provider returns from GetSupportedFeatures, saying which kinds of ads it offers.
 */
namespace TordeRel.AdProvider {
	public class AdProviderImplementationFeatures {
		public bool supportsFullscreenAds;
		public bool supportsMoreApps;
		public bool supportsReportIAPState;
		public bool supportsVirtualGoodPromotion;
		public bool supportsBanners;
		public bool supportsOfferwall;
	}
}
