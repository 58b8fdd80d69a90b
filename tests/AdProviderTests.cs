/*
 * Drives the Supersonic ad provider through its lifecycle against the SDK agent object, advancing
 * the engine clock and counting log lines to check what reached the SDK and how often. Each test
 * gets a new agent, a new reward list and a provider component built on a new GameObject. All
 * three ad kinds and integration validation are switched on before any call. Rewards reach the
 * test through the static reward handler, so Dispose deinitialises the provider before the shared
 * console is restored.
 */
using System.Collections.Generic;
using TordeRel.AdProvider;
using UnityEngine;
using Xunit;

namespace Tests {
	public class AdProviderTests : EngineTest {
		private readonly AdProviderImplementation_Supersonic _provider;
		private readonly List<PlayerReward> _rewards = new List<PlayerReward>();

		public AdProviderTests() {
			// Replacing the static agent keeps SDK-side state, such as credits or finished videos,
			// from carrying over between tests.
			Supersonic.Agent = new SupersonicAgent();
			// The handler is static, so each test points it at its own list.
			AdProvider._OnRewardPlayerEvent = _rewards.Add;
			_provider = new GameObject( "AdProvider", typeof( AdProviderImplementation_Supersonic ) ).GetComponent<AdProviderImplementation_Supersonic>();
			_provider.appKey = "app-key";
			_provider.useOfferwall = _provider.useRewardedVideos = _provider.useInterstitials = _provider.validateIntegration = true;
		}

		/// <summary>
		/// DeInit runs first so a provider from this test stops receiving SDK events once the next
		/// test starts.
		/// </summary>
		public override void Dispose() {
			_provider.DeInit();
			base.Dispose();
		}

		[Fact]
		public void InitStartsTheSdkOnceAndDeInitDeregisters() {
			// A second Init must not start the SDK again; every start-up log line below is
			// expected exactly once.
			_provider.Init();
			_provider.Init();
			Engine.Advance( 0.1f );
			Assert.Equal( 1, Logged( "Supersonic: Using user ID " + Supersonic.Agent.getAdvertiserId() ) );
			Assert.Equal( 1, Logged( "SupersonicAgent: validateIntegration" ) );
			Assert.Equal( 1, Logged( "SupersonicAgent: start" ) );
			Assert.Equal( 1, Logged( "SupersonicConfig: setClientSideCallbacks True" ) );
			Assert.Equal( 1, Logged( "Supersonic: _OfferwallInitSuccessEvent" ) );
			Assert.Equal( 1, Logged( "Supersonic:_RewardedVideoInitSuccessEvent" ) );
			Assert.Equal( 1, Logged( "Supersonic:_InterstitialInitSuccessEvent" ) );

			// After DeInit, a finished video must not produce a reward.
			_provider.DeInit();
			Supersonic.Agent.userFinishesRewardedVideo( "gems", 3 );
			Engine.Advance( 0.1f );
			Assert.Empty( _rewards );
		}

		[Fact]
		public void CacheAskedBeforeInitIsReplayedAndShowShowsTheLoadedAd() {
			// A cache request made before Init is not lost: once the SDK has started, it is
			// answered with a single loadInterstitial.
			_provider.CacheFullscreenAd( AdLocation.LevelStart );
			_provider.Init();
			Assert.False( _provider.HasCachedFullscreenAd( AdLocation.LevelStart ) );
			Engine.Advance( 0.1f );
			Assert.Equal( 1, Logged( "Supersonic: loadInterstitial" ) );
			Assert.True( _provider.HasCachedFullscreenAd( AdLocation.LevelStart ) );

			// Showing consumes the cached ad, so it is no longer reported as cached.
			_provider.ShowFullscreenAd( AdLocation.LevelStart );
			Assert.Equal( 1, Logged( "SupersonicAgent: showInterstitial" ) );
			Assert.False( _provider.HasCachedFullscreenAd( AdLocation.LevelStart ) );
		}

		[Fact]
		public void ShowAskedBeforeTheLoadLoadsOnceAndShowsWhenReady() {
			_provider.Init();
			Engine.Advance( 0.1f );
			// Only the first of these three requests finds a loaded ad. The two repeated
			// LevelFinished requests must lead to just one more load, and the ad is shown once it
			// has loaded, giving two loads and two shows in all.
			_provider.ShowFullscreenAd( AdLocation.GameStart );
			_provider.ShowFullscreenAd( AdLocation.LevelFinished );
			_provider.ShowFullscreenAd( AdLocation.LevelFinished );
			Assert.Equal( 1, Logged( "SupersonicAgent: showInterstitial" ) );

			Engine.Advance( 0.1f );
			Assert.Equal( 2, Logged( "Supersonic: loadInterstitial" ) );
			Assert.Equal( 2, Logged( "SupersonicAgent: showInterstitial" ) );
		}

		[Fact]
		public void RewardedVideoFollowsAvailabilityAndRewardsOnlyAnAmount() {
			Assert.False( _provider.HasCachedRewardedVideo( AdLocation.Default ) );
			_provider.Init();
			Engine.Advance( 0.1f );
			Assert.True( _provider.HasCachedRewardedVideo( AdLocation.Default ) );

			Supersonic.Agent.userFinishesRewardedVideo( "gems", 3 );
			// A reward of 0 is dropped, so only the 3 gems arrive, with a total of 0.
			Supersonic.Agent.userFinishesRewardedVideo( "gems", 0 );
			Engine.Advance( 0.1f );
			PlayerReward reward = Assert.Single( _rewards );
			Assert.Equal( new object[] { "gems", 3, 0 }, new object[] { reward.name, reward.currentAmount, reward.totalAmount } );
		}

		[Fact]
		public void OfferwallShowsAfterInitAndItsCreditsArePolledOnSchedule() {
			// Before Init the offerwall is not available and this call must not show it; the
			// single ShowOfferwall counted below is the one made after Init.
			_provider.ShowOfferwall();
			Assert.False( _provider.IsOfferwallAvailable() );
			_provider.Init();
			Engine.Advance( 0.1f );
			Assert.True( _provider.IsOfferwallAvailable() );
			_provider.ShowOfferwall();
			Engine.Advance( 0.1f );
			Assert.Equal( 1, Logged( "Supersonic: ShowOfferwall" ) );
			Assert.Equal( 1, Logged( "Supersonic: _OfferwallOpenedEvent" ) );
			Assert.Equal( 1, Logged( "Supersonic: _OfferwallClosedEvent" ) );

			// Two 0.1 steps have passed since Init. Each pass lands 0.1 before a poll time and
			// checks the count has not moved, then 0.2 later checks it rose by one. For the first
			// poll, 1 - 0.1 - 0.2 = 0.7 brings the clock to 0.9, then to 1.1. For the second, 4 -
			// 0.1 - 1.1 = 2.8 brings it to 3.9, then to 4.1.
			float elapsed = 0.2f;
			int[] pollSeconds = { 1, 4, 14, 44, 104 };
			for( int poll = 0; poll < pollSeconds.Length; poll++ ) {
				Engine.Advance( pollSeconds[ poll ] - 0.1f - elapsed );
				Assert.Equal( poll, Logged( "Supersonic: getOfferwallCredits" ) );
				Engine.Advance( 0.2f );
				Assert.Equal( poll + 1, Logged( "Supersonic: getOfferwallCredits" ) );
				elapsed = pollSeconds[ poll ] + 0.1f;
			}
		}

		[Fact]
		public void CreditedEventsReachTheGameOnlyWithNewCredits() {
			_provider.Init();
			// 1.1 passes the first poll at 1 with no credits. The 5 credits are picked up by the
			// poll at 4, and the poll at 14 finds nothing new, so the game gets one reward of 5
			// with a total of 5.
			Engine.Advance( 1.1f );
			Supersonic.Agent.userCompletesOffers( 5 );
			Engine.Advance( 3f );
			Engine.Advance( 10f );
			Assert.Equal( 1, Logged( "current credits = 0 totalCredits = 0" ) );
			Assert.Equal( 0, Logged( "current credits = 0 totalCredits = 5" ) );
			PlayerReward reward = Assert.Single( _rewards );
			Assert.Equal( new object[] { "credits", 5, 5 }, new object[] { reward.name, reward.currentAmount, reward.totalAmount } );
		}

		[Fact]
		public void PauseAndResumeReachTheSdkAfterInitAndAResumeAfterAPausePollsCredits() {
			// A pause sent before Init must not reach the SDK. The resume after Init does reach
			// it, but with no pause after Init it does not poll credits.
			Engine.SendApplicationPause( true );
			_provider.Init();
			Engine.SendApplicationPause( false );
			Assert.Equal( 0, Logged( "SupersonicAgent: onPause" ) );
			Assert.Equal( 1, Logged( "SupersonicAgent: onResume" ) );
			Assert.Equal( 0, Logged( "Supersonic: getOfferwallCredits" ) );

			// A pause followed by a resume polls the credits once.
			Engine.SendApplicationPause( true );
			Engine.SendApplicationPause( false );
			Assert.Equal( 1, Logged( "SupersonicAgent: onPause" ) );
			Assert.Equal( 1, Logged( "Supersonic: getOfferwallCredits" ) );
		}

		[Fact]
		public void SupportsFullscreenAdsAndTheOfferwall() {
			// Only fullscreen ads and the offerwall are reported as supported.
			AdProviderImplementationFeatures features = _provider.GetSupportedFeatures();
			Assert.Equal( new[] { true, false, false, false, false, true }, new[] { features.supportsFullscreenAds, features.supportsMoreApps, features.supportsReportIAPState, features.supportsVirtualGoodPromotion, features.supportsBanners, features.supportsOfferwall } );
		}
	}
}
