// Stands in for the Supersonic ad SDK: the agent, with only the members the project's files call.
// It serves no ads; it answers from what it is asked, and queues each event for SupersonicEvents to
// deliver on its next Update, as the SDK's events arrive later and never inside the call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Supersonic {
	/// <summary>
	/// Tests put a new agent here to start from a fresh SDK.
	/// </summary>
	public static SupersonicAgent Agent = new SupersonicAgent();
}

public class SupersonicAgent {
	private static readonly string _advertiserId = Guid.NewGuid().ToString();

	private readonly Queue<Action> _events = new Queue<Action>();
	private bool _isOfferwallInitialized;
	private int _creditsEarned;
	private int _creditsReported;

	public void start() {
		Debug.Log( "SupersonicAgent: start" );
	}

	public string getAdvertiserId() {
		return _advertiserId;
	}

	public void validateIntegration() {
		Debug.Log( "SupersonicAgent: validateIntegration" );
	}

	public void onPause() {
		Debug.Log( "SupersonicAgent: onPause" );
	}

	public void onResume() {
		Debug.Log( "SupersonicAgent: onResume" );
	}

	public void initOfferwall( string appKey, string userId ) {
		_Init( appKey, userId, () => {
			_isOfferwallInitialized = true;
			SupersonicEvents.onOfferwallInitSuccessEvent?.Invoke();
		}, error => SupersonicEvents.onOfferwallInitFailEvent?.Invoke( error ) );
	}

	public void initRewardedVideo( string appKey, string userId ) {
		_Init( appKey, userId, () => {
			SupersonicEvents.onRewardedVideoInitSuccessEvent?.Invoke();
			SupersonicEvents.onVideoAvailabilityChangedEvent?.Invoke( true );
		}, error => SupersonicEvents.onRewardedVideoInitFailEvent?.Invoke( error ) );
	}

	public void initInterstitial( string appKey, string userId ) {
		_Init( appKey, userId, () => SupersonicEvents.onInterstitialInitSuccessEvent?.Invoke(),
			error => SupersonicEvents.onInterstitialInitFailedEvent?.Invoke( error ) );
	}

	public void loadInterstitial() {
		_events.Enqueue( () => SupersonicEvents.onInterstitialReadyEvent?.Invoke() );
	}

	public void showInterstitial() {
		Debug.Log( "SupersonicAgent: showInterstitial" );
	}

	public void showOfferwall() {
		if( !_isOfferwallInitialized ) {
			SupersonicError error = new SupersonicError( 509, "Offerwall not initialised" );
			_events.Enqueue( () => SupersonicEvents.onOfferwallShowFailEvent?.Invoke( error ) );
			return;
		}
		_events.Enqueue( () => SupersonicEvents.onOfferwallOpenedEvent?.Invoke() );
		_events.Enqueue( () => SupersonicEvents.onOfferwallClosedEvent?.Invoke() );
	}

	public bool isOfferwallAvailable() {
		return _isOfferwallInitialized;
	}

	public void getOfferwallCredits() {
		if( !_isOfferwallInitialized ) {
			SupersonicError error = new SupersonicError( 509, "Offerwall not initialised" );
			_events.Enqueue( () => SupersonicEvents.onGetOfferwallCreditsFailEvent?.Invoke( error ) );
			return;
		}
		Dictionary<string, object> credits = new Dictionary<string, object>();
		credits[ "credits" ] = _creditsEarned - _creditsReported;
		credits[ "totalCredits" ] = _creditsEarned;
		_creditsReported = _creditsEarned;
		_events.Enqueue( () => SupersonicEvents.onOfferwallAdCreditedEvent?.Invoke( credits ) );
	}

	/// <summary>
	/// The user's side: a user completes offers worth this many credits.
	/// </summary>
	public void userCompletesOffers( int credits ) {
		_creditsEarned += credits;
	}

	/// <summary>
	/// The user's side: a user finishes a rewarded video worth amount of rewardName.
	/// </summary>
	public void userFinishesRewardedVideo( string rewardName, int amount ) {
		SupersonicPlacement placement = new SupersonicPlacement( rewardName, amount );
		_events.Enqueue( () => SupersonicEvents.onRewardedVideoAdRewardedEvent?.Invoke( placement ) );
	}

	/// <summary>
	/// Delivers the events queued before this call; those that it causes wait for the next one.
	/// </summary>
	internal void DeliverEvents() {
		for( int count = _events.Count; count > 0; count-- ) {
			_events.Dequeue()();
		}
	}

	private void _Init( string appKey, string userId, Action success, Action<SupersonicError> fail ) {
		if( string.IsNullOrEmpty( appKey ) || string.IsNullOrEmpty( userId ) ) {
			SupersonicError error = new SupersonicError( 505, "appKey or userId is empty" );
			_events.Enqueue( () => fail( error ) );
		} else {
			_events.Enqueue( success );
		}
	}
}
