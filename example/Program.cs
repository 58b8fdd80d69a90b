// The start: plays Unity's part (builds the scene in code, moves engine time on, sends the pause
// message) and a game's (calls the ad provider and the store, prints what they send back).
// Reads one command a line from standard input; an unknown command prints the list.
using System;
using System.Globalization;
using System.Linq;
using com.amazon.device.iap.cpt;
using TordeRel.AdProvider;
using TordeRel.InAppStore;
using UnityEngine;

// The ad provider and the store are each a component on a GameObject; every command below reaches
// them through these two references.
AdProviderImplementation_Supersonic ads = new GameObject( "AdProvider", typeof( AdProviderImplementation_Supersonic ) ).GetComponent<AdProviderImplementation_Supersonic>();
ads.appKey = "example-app-key";
ads.useOfferwall = ads.useRewardedVideos = ads.useInterstitials = ads.validateIntegration = true;

// The store's GameObject also carries the Amazon implementation, because InAppStore looks up its
// implementation with GetComponent on its own GameObject at each call.
InAppStore store = new GameObject( "InAppStore", typeof( InAppStore ), typeof( AmazonInAppStoreImplementation ) ).GetComponent<InAppStore>();
// Each product maps its game-side ID to an Amazon SKU under the key "Amazon"; if product data is
// requested for a SKU the catalog filled below lacks, that SKU comes back among the unavailable
// SKUs.
store.products = new[] { Product( "coins", true, "com.example.coins" ), Product( "noads", false, "com.example.noads" ) };
AmazonIapV2Impl.Instance.AddProduct( "com.example.coins", "100 Coins", "A bag of coins", "$0.99", "CONSUMABLE" );
// DefaultProductInfoPriceAnalyser reads "1,99 €" as price 1.99 with symbol "€": the last separator
// has two digits after it, so it counts as the decimal mark.
AmazonIapV2Impl.Instance.AddProduct( "com.example.noads", "No Ads", "Removes the ads", "1,99 €", "ENTITLED" );

// The handlers are attached before any command is read, so results from the first init already
// reach them.
AdProvider._OnRewardPlayerEvent += reward => Console.WriteLine( "Game: reward " + reward.name + " " + reward.currentAmount + " (total " + reward.totalAmount + ")" );
InAppStore.OnInitialize_Success += () => Console.WriteLine( "Game: store initialized" );
InAppStore.OnInitialize_Failure += error => Console.WriteLine( "Game: store failed to initialize: " + error );
// Fields prints every public field of each product's info by reflection, or "none" while info is
// still null.
InAppStore.OnProductInfoObtain_Success += () => Array.ForEach( store.products, product => Console.WriteLine( "Game: " + product.productID + ": " + Fields( product.info ) ) );
InAppStore.OnProductPurchase_Success += ( product, info ) => Console.WriteLine( "Game: purchased " + product.productID + ", restored " + info.restoredPurchase );
InAppStore.OnProductPurchaseValidation_Success += ( product, info ) => Console.WriteLine( "Game: purchase of " + product.productID + " validated" );
InAppStore.OnProductPurchase_Failure += ( product, error ) => Console.WriteLine( "Game: purchase of " + product.productID + " failed: " + error );

string line;
// ReadLine gives null at end of input, which ends the loop and the program.
while( ( line = Console.ReadLine() ) != null ) {
	// Runs of spaces leave no empty words, so "  show   X " still gives the two words "show" and
	// "X".
	string[] words = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
	string argument = words.Length > 1 ? words[ 1 ] : "";
	try {
		// Only "store" is joined with its argument into one case label, which keeps "store init"
		// and "store deinit" apart from the ad provider's "init" and "deinit"; an empty line
		// becomes "" and falls through to the command list.
		switch( words.Length == 0 ? "" : words[ 0 ] == "store" ? "store " + argument : words[ 0 ] ) {
			case "init": ads.Init(); break;
			case "deinit": ads.DeInit(); break;
			// Enum.Parse throws on a missing or unknown location name, and it is case-sensitive;
			// the catch below reports the error and the loop goes on.
			case "cache": ads.CacheFullscreenAd( Enum.Parse<AdLocation>( argument ) ); break;
			case "show": ads.ShowFullscreenAd( Enum.Parse<AdLocation>( argument ) ); break;
			case "hascached": Console.WriteLine( ads.HasCachedFullscreenAd( Enum.Parse<AdLocation>( argument ) ) ); break;
			case "video": Console.WriteLine( ads.HasCachedRewardedVideo( Enum.Parse<AdLocation>( argument ) ) ); break;
			case "offerwall": ads.ShowOfferwall(); break;
			case "offerwall?": Console.WriteLine( ads.IsOfferwallAvailable() ); break;
			case "features": Console.WriteLine( Fields( ads.GetSupportedFeatures() ) + "\n" + Fields( store.GetSupportedFeatures() ) ); break;
			case "pause": Engine.SendApplicationPause( true ); break;
			case "resume": Engine.SendApplicationPause( false ); break;
			// The seconds are read with the invariant culture, so "0.5" means half a second
			// whatever the machine's locale.
			case "wait": Engine.Advance( float.Parse( argument, CultureInfo.InvariantCulture ) ); break;
			case "earn": Supersonic.Agent.userCompletesOffers( int.Parse( argument ) ); break;
			// The third word is the amount; a line with only two words throws on words[2], and the
			// catch reports it.
			case "watched": Supersonic.Agent.userFinishesRewardedVideo( argument, int.Parse( words[ 2 ] ) ); break;
			case "store init": store.Initialize(); break;
			case "store deinit": store.DeInitialize(); break;
			// First throws when no product has that ID, which also lands in the catch.
			case "buy": store.Purchase( store.products.First( product => product.productID == argument ) ); break;
			case "restore": store.RestoreTransactions(); break;
			default:
				// The locations and product IDs in this list come from the enum and the configured
				// products, so the list stays in step with them.
				Console.WriteLine( "Commands: init, deinit, cache L, show L, hascached L, video L (L: " + string.Join( ", ", Enum.GetNames<AdLocation>() ) + "), offerwall, offerwall?, features, pause, resume, wait S, earn N, watched NAME N, store init, store deinit, buy PRODUCTID (" + string.Join( ", ", store.products.Select( product => product.productID ) ) + "), restore" );
				break;
		}
	} catch( Exception exception ) {
		// Any exception from parsing or from a provider call is printed with the line that caused
		// it, so one bad command does not end the session.
		Console.WriteLine( "Example: cannot read \"" + line + "\": " + exception.Message );
	}
}

// Builds a product that the game knows by productID and the Amazon store knows by amazonSku; here
// purchased stays false and info stays null.
static InAppStoreProduct Product( string productID, bool consumable, string amazonSku ) {
	InAppStoreProduct product = new InAppStoreProduct();
	product.productID = productID;
	product.consumable = consumable;
	product.implementationID[ "Amazon" ] = amazonSku;
	return product;
}

// Joins the name and value of each public field of data; a null field value joins as an empty
// string, so it shows as the name alone.
static string Fields( object data ) {
	return data == null ? "none" : string.Join( ", ", data.GetType().GetFields().Select( field => field.Name + " " + field.GetValue( data ) ) );
}
