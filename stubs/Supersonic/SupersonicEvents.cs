// Stands in for the Supersonic ad SDK: the event object, whose Update delivers the agent's queued
// events to the static events that a game subscribes to.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicEvents : MonoBehaviour {
	public static Action onOfferwallInitSuccessEvent;
	public static Action<SupersonicError> onOfferwallInitFailEvent;
	public static Action onOfferwallOpenedEvent;
	public static Action onOfferwallClosedEvent;
	public static Action<SupersonicError> onOfferwallShowFailEvent;
	public static Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static Action<SupersonicError> onGetOfferwallCreditsFailEvent;

	public static Action onInterstitialInitSuccessEvent;
	public static Action<SupersonicError> onInterstitialInitFailedEvent;
	public static Action onInterstitialReadyEvent;

	public static Action onRewardedVideoInitSuccessEvent;
	public static Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static Action<bool> onVideoAvailabilityChangedEvent;
	public static Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;

	private void Update() {
		Supersonic.Agent.DeliverEvents();
	}
}
