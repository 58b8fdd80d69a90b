/*
 * Connects the Supersonic SDK to the AdProviderImplementationBase contract, offering
 * interstitials, rewarded videos and an offerwall chosen by inspector flags. Init creates the
 * SupersonicEvents object, subscribes handlers, starts the agent and initializes each enabled ad
 * type; DeInit only unsubscribes. Initial caching waits until every enabled type among
 * interstitials and rewarded videos has reported init success, and interstitial cache requests
 * made before then are held and replayed. Interstitial loading and showing is tracked by a few
 * shared flags, including a deferred show. Offerwall credits are polled after offerwall init and
 * on resume, and rewards go out through AdProvider._OnRewardPlayerEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TordeRel.AdProvider;

/// <summary>
/// Adprovider for supersonic mediation service
/// </summary>
public class AdProviderImplementation_Supersonic : AdProviderImplementationBase {


	/// <summary>
	/// Enum of the different ad type supported for Supersonic caching before intialization of the SDK
	/// </summary>
	private enum SupersonicAdType {
		Interstitial,
		/// <summary>
		/// _RequestInitialCaching replays only Interstitial entries from the pending dictionary.
		/// </summary>
		RewardedVideo
	}


	#region Inspector variables
	/// <summary>
	/// Passed with the advertiser ID to every SDK init call.
	/// </summary>
	public string appKey;
	/// <summary>
	/// These three flags pick both the subscribed events and the init calls; _DeRegisterEvents
	/// reads them again, so changing them between Init and DeInit leaves handlers subscribed or
	/// removes ones never added.
	/// </summary>
	public bool useOfferwall;
	public bool useRewardedVideos;
	public bool useInterstitials;
	[Tooltip("Outputs detailed debug info after initialisation")]
	public bool validateIntegration;
	#endregion

	#region Internal variables
	/// <summary>
	/// Set at the end of Init without waiting for SDK callbacks; gates pause forwarding and all
	/// offerwall calls.
	/// </summary>
	private bool _isInitialized;
	/// <summary>
	/// Set by the SDK init callbacks; the two flags together decide when _RequestInitialCaching
	/// runs.
	/// </summary>
	private bool _isInterstitialInitialized;
	private bool _isRewardedVideoInitialized;
	/// <summary>
	/// Last value from the availability callback, returned for every location.
	/// </summary>
	private bool _isRewardedVideoAvailable;
	/// <summary>
	/// Keyed by location, so repeated early requests for one location collapse to one entry.
	/// </summary>
	private Dictionary< string , SupersonicAdType > _cacheLocationsAfterInit = new Dictionary< string , SupersonicAdType >();

	private string _userID;

	/// <summary>
	/// Previous pause state; OnApplicationPause's parameter of the same name is the new one.
	/// </summary>
	private bool isPaused;
	/// <summary>
	/// Keeps InitBase to a single call even though both init callbacks can reach
	/// _RequestInitialCaching.
	/// </summary>
	private bool _initBaseCalled;
	/// <summary>
	/// Starts at -1 so the first credit callback always differs, e.g. credits 0 and total 0 is
	/// logged and stored but fires no reward.
	/// </summary>
	private int _lastReportedTotalAmount = -1;
	#endregion

	#region Lifecycle
	private void OnApplicationPause( bool isPaused ) {
		if( _isInitialized ) {
			if( isPaused ) {
				Supersonic.Agent.onPause();
			}else{
				Supersonic.Agent.onResume();
			}

			// On a resume after a recorded pause, credits earned while away are fetched.
			if( this.isPaused && !isPaused ) {
				this.isPaused = false;
				FirePendingOfferwallEvents();
			} else if( !this.isPaused ) {
				if( isPaused ) {
					this.isPaused = true;
				}
			}
		}
	}

	/// <summary>
	/// Runs in Init before the agent starts, so init callbacks already have handlers.
	/// </summary>
	private void _RegisterEvents() {
		if( useOfferwall ) {
			SupersonicEvents.onOfferwallInitSuccessEvent += _OfferwallInitSuccessEvent;
			SupersonicEvents.onOfferwallClosedEvent += _OfferwallClosedEvent;
			SupersonicEvents.onOfferwallInitFailEvent += _OfferwallInitFailEvent;
			SupersonicEvents.onOfferwallOpenedEvent += _OfferwallOpenedEvent;
			SupersonicEvents.onOfferwallShowFailEvent += _OfferwallShowFailEvent;
			SupersonicEvents.onOfferwallAdCreditedEvent += _OfferwallAdCreditedEvent;
			SupersonicEvents.onGetOfferwallCreditsFailEvent += _GetOfferwallCreditsFailEvent;
		}
		if( useInterstitials ) {
			SupersonicEvents.onInterstitialInitSuccessEvent += _InterstitialInitSuccessEvent;
			SupersonicEvents.onInterstitialInitFailedEvent += _InterstitialInitFailEvent;
			SupersonicEvents.onInterstitialReadyEvent += _InterstitialReadyEvent;
		}
		if( useRewardedVideos ) {
			SupersonicEvents.onRewardedVideoInitSuccessEvent += _RewardedVideoInitSuccessEvent;
			SupersonicEvents.onRewardedVideoInitFailEvent += _RewardedVideoInitFailEvent;
			SupersonicEvents.onVideoAvailabilityChangedEvent += _RewardedVideoAdAvailableEvent;
			SupersonicEvents.onRewardedVideoAdRewardedEvent += _RewardedVideoAdRewardedEvent;
		}

	}
	
	private void _DeRegisterEvents() {
		if( useOfferwall ) {
			SupersonicEvents.onOfferwallInitSuccessEvent -= _OfferwallInitSuccessEvent;
			SupersonicEvents.onOfferwallClosedEvent -= _OfferwallClosedEvent;
			SupersonicEvents.onOfferwallInitFailEvent -= _OfferwallInitFailEvent;
			SupersonicEvents.onOfferwallOpenedEvent -= _OfferwallOpenedEvent;
			SupersonicEvents.onOfferwallShowFailEvent -= _OfferwallShowFailEvent;
			SupersonicEvents.onOfferwallAdCreditedEvent -= _OfferwallAdCreditedEvent;
			SupersonicEvents.onGetOfferwallCreditsFailEvent -= _GetOfferwallCreditsFailEvent;
		}
		if( useInterstitials ) {
			SupersonicEvents.onInterstitialInitSuccessEvent -= _InterstitialInitSuccessEvent;
			SupersonicEvents.onInterstitialInitFailedEvent -= _InterstitialInitFailEvent;
			SupersonicEvents.onInterstitialReadyEvent -= _InterstitialReadyEvent;
		}
		if( useRewardedVideos ) {
			SupersonicEvents.onRewardedVideoInitSuccessEvent -= _RewardedVideoInitSuccessEvent;
			SupersonicEvents.onRewardedVideoInitFailEvent -= _RewardedVideoInitFailEvent;
			SupersonicEvents.onVideoAvailabilityChangedEvent -= _RewardedVideoAdAvailableEvent;
			SupersonicEvents.onRewardedVideoAdRewardedEvent -= _RewardedVideoAdRewardedEvent;
		}
	}
	#endregion
	
	#region Offerwall
	private void _GetOfferwallCreditsFailEvent( SupersonicError error )
	{
		Debug.Log("Supersonic: _GetOfferwallCreditsFailEvent: " + error.ToString() );
	}
	
	private void _OfferwallAdCreditedEvent(Dictionary<string,object> dict)
	{			
		// Throws if the SDK dictionary lacks either key.
		int current = Convert.ToInt32(dict["credits"]);
		int total = Convert.ToInt32(dict["totalCredits"]);
		// Filters repeated poll results: with last total 50, credits 0 and total 50 is skipped,
		// while credits 10 and total 60 is reported and stores 60.
		if(this._lastReportedTotalAmount != total || current > 0) {
			this._lastReportedTotalAmount = total;
			Debug.Log ("Supersonic: OfferwallAdCreditedEvent, current credits = " + current + " totalCredits = " + total);
			// Fires when there is a listener and either count is positive.
			if( AdProvider._OnRewardPlayerEvent != null && ( current > 0 || total > 0 ) ) {
				AdProvider._OnRewardPlayerEvent( new PlayerReward( "credits" , current , total ) );
			}
		}
	}
	
	private void _OfferwallShowFailEvent( SupersonicError error )
	{
		Debug.Log("Supersonic: _OfferwallShowFailEvent: " + error.ToString() );
	}
	
	private void _OfferwallOpenedEvent()
	{
		Debug.Log("Supersonic: _OfferwallOpenedEvent");
	}
	
	private void _OfferwallInitFailEvent( SupersonicError error )
	{
		Debug.Log("Supersonic: _OfferwallInitFailEvent: " + error.ToString() );
	}
	
	private void _OfferwallClosedEvent()
	{
		Debug.Log("Supersonic: _OfferwallClosedEvent");
	}
	
	private void _OfferwallInitSuccessEvent()
	{
		Debug.Log("Supersonic: _OfferwallInitSuccessEvent" );
		// Begins the timed credit polls.
		StartCoroutine( PollOfferwallCredits() );
	}

	#endregion

	#region Init

	public override void Init() {
		Debug.Log( "Supersonic: Init Ad Provider Supersonic" );
		// Repeated calls do nothing until DeInit clears the flag.
		if( ! _isInitialized ) {

			//-- Create the Supersonic event game object
			new GameObject("SupersonicEvents", typeof(SupersonicEvents));
			_RegisterEvents();

			// The advertiser ID serves as the user ID for every init call.
			_userID = Supersonic.Agent.getAdvertiserId ();

			if( validateIntegration ) {
				Debug.Log ("Supersonic: Using user ID " + _userID);
				Supersonic.Agent.validateIntegration ();
			}

			Supersonic.Agent.start();

			//make the Client-side callbacks true, meaning receive notifications
			SupersonicConfig.Instance.setClientSideCallbacks(true);

			if( useOfferwall ) {
				Debug.Log ("Supersonic: initOfferwall");
				Supersonic.Agent.initOfferwall( appKey, _userID );
			}
			if( useRewardedVideos ) {
				Debug.Log ("Supersonic: initRewardedVideo");
				//cache is done from inside callback after video ad SDK Initialization
				Supersonic.Agent.initRewardedVideo ( appKey , _userID );
			}
			if( useInterstitials ) {
				Debug.Log ("Supersonic: initInterstitial");
				//cache is done from inside callback after interstitial ad SDK Initialization
				Supersonic.Agent.initInterstitial( appKey , _userID );
			}			

			// Marks initialized once requests are issued; actual success arrives later through
			// callbacks.
			this._isInitialized = true;
		}
	}
	
	public override void DeInit() {

		// Only unsubscribes and clears _isInitialized; the other flags and the SupersonicEvents
		// object stay.
		if( _isInitialized ) {
			//-- Deregister events
			_DeRegisterEvents();

			_isInitialized = false;
		}
	}
	#endregion

	//-- callbacks for ad. 
	private void _InterstitialInitFailEvent( SupersonicError error ) {
		Debug.Log( "Supersonic:_InterstitialInitFailEvent: " + error );
	}
	private void _InterstitialInitSuccessEvent() {
		Debug.Log( "Supersonic:_InterstitialInitSuccessEvent" );
		_isInterstitialInitialized = true;

		// Caches now unless rewarded videos are enabled and still initializing, in which case
		// their callback triggers caching.
		if( !useRewardedVideos || ( useRewardedVideos && _isRewardedVideoInitialized ) ) {
			_RequestInitialCaching();
		}
	}
	
	private void _RewardedVideoAdAvailableEvent( bool isAvailable ) {
		this._isRewardedVideoAvailable = isAvailable;
	}

	private void _RewardedVideoAdRewardedEvent( SupersonicPlacement placement ) {
		//-- Fire on reward event
		int currentAmount = placement.getRewardAmount();
		Debug.Log ("Supersonic: video reward, current credits = " + currentAmount);
		if( AdProvider._OnRewardPlayerEvent != null && currentAmount > 0 ) {
			// Video rewards carry no running total, so 0 is passed.
			AdProvider._OnRewardPlayerEvent( new PlayerReward( placement.getRewardName(), currentAmount, 0 ) );
		}
	}

	/// <summary>
	/// One availability flag covers all locations.
	/// </summary>
	protected override bool _HasCachedRewardedVideo( string internalLocationID ) {
		return _isRewardedVideoAvailable;
	}

	private void _RewardedVideoInitFailEvent( SupersonicError error ) {
		Debug.Log( "Supersonic:_RewardedVideoInitFailEvent: " + error );
	}

	private void _RewardedVideoInitSuccessEvent(){
		Debug.Log("Supersonic:_RewardedVideoInitSuccessEvent");
		_isRewardedVideoInitialized = true;
		
		// Mirrors the interstitial check so caching waits for whichever enabled type finishes
		// last.
		if( !useInterstitials || ( useInterstitials && _isInterstitialInitialized ) ) {
			_RequestInitialCaching();
		}
	}

	/// <summary>
	/// InitBase in the base class calls the _Cache methods for initial precaching; pending early
	/// interstitial requests are then replayed and the store cleared.
	/// </summary>
	private void _RequestInitialCaching() {
		if( !_initBaseCalled ) {
			Debug.Log("Supersonic: Request initial caching");
			_initBaseCalled = true;
			//-- Request base init, will call _CacheXX methods for initial precaching
			InitBase();

			//-- check if there was some pending cache request for ads that happend before the SDk was initialized
			foreach( KeyValuePair<string,SupersonicAdType> cacheLocationsParams in _cacheLocationsAfterInit ) {
				if( cacheLocationsParams.Value == SupersonicAdType.Interstitial ) {
					_CacheFullscreenAd( cacheLocationsParams.Key );
				}
			}

			_cacheLocationsAfterInit.Clear();
		}
	}

	#region Interstitial
	/// <summary>
	/// One interstitial is shared by every location: requested means a load is in flight, received
	/// means one is ready.
	/// </summary>
	private bool _wasInterstitialRequested;
	private bool _wasInterstitialReceived;
	
	/// <summary>
	/// Set when a show was asked for before an ad was ready; the saved location is shown when it
	/// arrives.
	/// </summary>
	private bool _showInterstitialAfterReceived;
	private string _showInterstitialAfterReceivedLocation;

	/// <summary>
	/// The SDK signals a loaded interstitial here; a deferred show is performed at once.
	/// </summary>
	private void _InterstitialReadyEvent(){
		Debug.Log ("Supersonic: _InterstitialAvailabilityEvent");
		_wasInterstitialReceived = true;
		if( _showInterstitialAfterReceived ) {
			_ShowFullscreenAd( _showInterstitialAfterReceivedLocation );
		}
	}

	private void _ShowInterstitial( string internalLocationID ) {
		// Showing consumes the ad, so all flags reset and the next cache request loads a new one.
		if( _wasInterstitialReceived ) {
			Supersonic.Agent.showInterstitial();
			
			_wasInterstitialRequested = false;
			_wasInterstitialReceived = false;
			
			_showInterstitialAfterReceived = false;
		}else{
			// Requests a load only if none is in flight; the deferred flag is set after this call
			// because _CacheFullscreenAd clears it.
			if( !_wasInterstitialRequested ) {
				_CacheFullscreenAd( internalLocationID );
			}
			_showInterstitialAfterReceived = true;
			_showInterstitialAfterReceivedLocation = internalLocationID;
		}
	}
	#endregion

	#region Base Fullscreen Methods;

	protected override void _ShowFullscreenAd( string internalLocationID ) {
		_ShowInterstitial( internalLocationID );
	}

	protected override bool _HasCachedFullscreenAd( string internalLocationID ) {
		// Ignores the location because only one interstitial is tracked.
		return _wasInterstitialReceived;
	}

	protected override void _CacheFullscreenAd( string internalLocationID ) {
		// Before interstitial init the request is stored for replay instead of reaching the SDK.
		if( !_isInterstitialInitialized ) {
			_cacheLocationsAfterInit[ internalLocationID ] = SupersonicAdType.Interstitial;
			return;
		}

		// At most one load in flight; a new load cancels any deferred show until _ShowInterstitial
		// sets it again.
		if( !_wasInterstitialRequested ) {
			_wasInterstitialRequested = true;
			_showInterstitialAfterReceived = false;

			Debug.Log ("Supersonic: loadInterstitial");
			Supersonic.Agent.loadInterstitial();
		}
	}
	#endregion

	#region Feature Support
	
	/// <summary>
	/// Retrives a set of AdProviderImplementationFeatures describing the features supported by this ad provider
	/// </summary>
	/// <returns>The supported features.</returns>
	public override AdProviderImplementationFeatures GetSupportedFeatures() {
		// Rewarded video support is not among these flags.
		AdProviderImplementationFeatures features = new AdProviderImplementationFeatures();
		features.supportsFullscreenAds = true;
		features.supportsMoreApps = false;
		features.supportsReportIAPState = false;
		features.supportsVirtualGoodPromotion = false;
		features.supportsBanners = false;
		features.supportsOfferwall = true;
		return features;
	}
	#endregion

	#region Offerwall
	public override void ShowOfferwall() {
		// No-op before Init.
		if( ! _isInitialized) { return; }

		Debug.Log ("Supersonic: ShowOfferwall");
		Supersonic.Agent.showOfferwall();
	}

	/// <summary>
	/// Credits requested here arrive through _OfferwallAdCreditedEvent, which ignores unchanged
	/// totals.
	/// </summary>
	public override void FirePendingOfferwallEvents () {
		base.FirePendingOfferwallEvents ();
		if( _isInitialized ) {		//-- Poll offerwall
			Debug.Log ("Supersonic: getOfferwallCredits");
			Supersonic.Agent.getOfferwallCredits();
		}
	}

	public override bool IsOfferwallAvailable() {
		// Reports false before Init without asking the SDK.
		if( !_isInitialized) { return false; }
		
		return Supersonic.Agent.isOfferwallAvailable();
	}

	/// <summary>
	/// Polls at 1, 4, 14, 44 and 104 seconds after offerwall init, as the waits accumulate.
	/// </summary>
	private IEnumerator PollOfferwallCredits() {
		yield return new WaitForSeconds(1);
		FirePendingOfferwallEvents();

		yield return new WaitForSeconds(3);
		FirePendingOfferwallEvents();

		yield return new WaitForSeconds(10);
		FirePendingOfferwallEvents();

		yield return new WaitForSeconds(30);
		FirePendingOfferwallEvents();

		yield return new WaitForSeconds(60);
		FirePendingOfferwallEvents();
	}
	#endregion

}
