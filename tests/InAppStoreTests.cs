/*
 * Exercises the in-app store with its Amazon implementation against a test-controlled Amazon IAP
 * object that holds two products and can be told to fail every request or to let purchases
 * through. Store callbacks are static and write short strings into one list, so each test checks
 * both which callbacks fired and their order. Saved entitlements live in PlayerPrefs, which the
 * base class empties before each test. A store can be torn down and a new one built to see what
 * the next Initialize restores.
 */
using System.Collections.Generic;
using com.amazon.device.iap.cpt;
using TordeRel.InAppStore;
using UnityEngine;
using Xunit;

namespace Tests {
	public class InAppStoreTests : EngineTest {
		private readonly AmazonIapV2Impl _amazon = new AmazonIapV2Impl();
		private readonly List<string> _events = new List<string>();
		private readonly InAppStore _store;

		public InAppStoreTests() {
			// The object is installed as the static instance before the store is built, so the
			// flags and products set on _amazon are what this test's store meets.
			AmazonIapV2Impl.Instance = _amazon;
			_amazon.AddProduct( "sku.coins", "Coins", "A bag of coins", "$0.99", "CONSUMABLE" );
			// This price uses a dot for thousands and a comma for decimals; the first test expects
			// it to be read as 1234.56.
			_amazon.AddProduct( "sku.noads", "No Ads", "Removes the ads", "1.234,56 €", "ENTITLED" );
			// The callbacks are static, so each test points them at its own event list.
			InAppStore.OnInitialize_Success = () => _events.Add( "initialized" );
			InAppStore.OnInitialize_Failure = error => _events.Add( "failed: " + error );
			InAppStore.OnProductInfoObtain_Success = () => _events.Add( "infos" );
			InAppStore.OnProductPurchase_Success = ( product, info ) => _events.Add( "purchased " + product.productID + ", restored " + info.restoredPurchase );
			InAppStore.OnProductPurchaseValidation_Success = ( product, info ) => _events.Add( "validated " + product.productID );
			InAppStore.OnProductPurchase_Failure = ( product, error ) => _events.Add( "failed " + product.productID + ": " + error );
			_store = NewStore();
		}

		private static InAppStore NewStore() {
			InAppStore store = new GameObject( "InAppStore", typeof( InAppStore ), typeof( AmazonInAppStoreImplementation ) ).GetComponent<InAppStore>();
			// Tests index this array: 0 is the consumable coins and 1 is the non-consumable noads.
			// The third product has an empty Amazon SKU, and the initialize test expects only the
			// two real SKUs to be reported, with none unavailable.
			store.products = new[] { Product( "coins", true, "sku.coins" ), Product( "noads", false, "sku.noads" ), Product( "unlisted", true, "" ) };
			return store;
		}

		private static InAppStoreProduct Product( string productID, bool consumable, string amazonSku ) {
			InAppStoreProduct product = new InAppStoreProduct();
			product.productID = productID;
			product.consumable = consumable;
			// The key matches the ID the Amazon implementation reports, as the last test checks.
			product.implementationID[ "Amazon" ] = amazonSku;
			return product;
		}

		[Fact]
		public void InitializeFillsTheProductInfosAndFiresSuccessOnce() {
			_store.Initialize();
			// Initialized fires before the product infos are filled, and each fires once.
			Assert.Equal( new[] { "initialized", "infos" }, _events );
			Assert.Equal( 1, Logged( "AmazonInAppStore: OnUserDataResponseReceived:  ID: " ) );
			Assert.Equal( 1, Logged( "unavailable SKUs: 0, available items: 2" ) );
			InAppStoreProductInfo info = _store.products[ 1 ].info;
			// Boxed doubles in object arrays are compared exactly, so the parsed price must equal
			// 1234.56 with no rounding error.
			Assert.Equal( new object[] { "No Ads", "Removes the ads", "1.234,56 €", 1234.56, "€", 864.19 }, new object[] { info.title, info.description, info.formattedPrice, info.price, info.currencySymbol, info.netRevenue } );
		}

		[Fact]
		public void AFailedProductDataAnswerFiresInitializeFailure() {
			_amazon.failEveryRequest = true;
			_store.Initialize();
			Assert.Equal( new[] { "failed: Failed to receive ProductData" }, _events );
		}

		/// <summary>
		/// Text without digits, such as Free, leaves a price of 0 and is kept whole as the currency
		/// symbol; a number with no symbol gives an empty one.
		/// </summary>
		[Theory]
		[InlineData( "$0.99", 0.99, "$" )]
		[InlineData( "1,234", 1234, "" )]
		[InlineData( "Free", 0, "Free" )]
		public void ThePriceAndCurrencySymbolAreReadFromTheFormattedPrice( string formattedPrice, double price, string currencySymbol ) {
			InAppStoreProductInfo info = new InAppStoreProductInfo();
			info.formattedPrice = formattedPrice;
			info.SetPriceAndCurrencySymbolFromFormattedPrice( new DefaultProductInfoPriceAnalyser() );
			Assert.Equal( price, info.price );
			Assert.Equal( currencySymbol, info.currencySymbol );
		}

		[Fact]
		public void AnUnpaidPurchaseFailsAndFreesTheStore() {
			_store.Initialize();
			// Unpaid purchases fail by default. The second Purchase must not be refused as still
			// in progress, which shows the failure ended the first.
			_store.Purchase( _store.products[ 0 ] );
			_store.Purchase( _store.products[ 0 ] );
			Assert.Equal( new[] { "initialized", "infos", "failed coins: FAILED", "failed coins: FAILED" }, _events );
			Assert.Equal( 0, Logged( "is still during purchase" ) );
		}

		[Fact]
		public void APaidPurchaseIsSavedFulfilledAndFired() {
			_amazon.letPurchasesThroughForTests = true;
			_store.Initialize();
			// A bought entitlement is saved under its SKU as 1 and fulfilled once with FULFILLED.
			_store.Purchase( _store.products[ 1 ] );
			Assert.Equal( new[] { "initialized", "infos", "purchased noads, restored False", "validated noads" }, _events );
			Assert.True( _store.products[ 1 ].purchased );
			Assert.Equal( 1, PlayerPrefs.GetInt( "sku.noads", 0 ) );
			Assert.Equal( "FULFILLED", Assert.Single( _amazon.fulfillments ).Value );
		}

		[Fact]
		public void ReceiptsOfEveryPageComeBackAsRestoredPurchases() {
			_amazon.letPurchasesThroughForTests = true;
			// With one receipt per page, the restore must follow every page to bring back both
			// coin purchases. They arrive as restored after initialized and before infos, even
			// though coins are consumable.
			_amazon.purchaseUpdatesPageSize = 1;
			_store.Initialize();
			_store.Purchase( _store.products[ 0 ] );
			_store.Purchase( _store.products[ 0 ] );
			_store.DeInitialize();
			_events.Clear();

			NewStore().Initialize();
			Assert.Equal( new[] { "initialized", "purchased coins, restored True", "validated coins", "purchased coins, restored True", "validated coins", "infos" }, _events );
		}

		[Fact]
		public void ASavedEntitlementComesBackOnInitializeOnlyOnce() {
			// The saved flag is reported as a restored purchase on the first Initialize. The same
			// store initialised again after DeInitialize reports only initialized and infos.
			PlayerPrefs.SetInt( "sku.noads", 1 );
			_store.Initialize();
			_store.DeInitialize();
			_store.Initialize();
			Assert.Equal( new[] { "initialized", "purchased noads, restored True", "validated noads", "infos", "initialized", "infos" }, _events );
		}

		[Fact]
		public void AReceiptForAnUnknownSkuIsFulfilledUnavailable() {
			_amazon.letPurchasesThroughForTests = true;
			// This SKU is known to the IAP object but not listed in store.products, so the receipt
			// is fulfilled as UNAVAILABLE and no purchase callback fires.
			_amazon.AddProduct( "sku.retired", "Retired", "No longer sold", "$1", "CONSUMABLE" );
			_store.Initialize();
			_store.Purchase( Product( "retired", true, "sku.retired" ) );
			Assert.Equal( "UNAVAILABLE", Assert.Single( _amazon.fulfillments ).Value );
			Assert.Equal( new[] { "initialized", "infos" }, _events );
		}

		[Fact]
		public void DeInitializeStopsTheAnswersReachingTheStore() {
			_store.Initialize();
			_store.DeInitialize();
			// Even the failure an unpaid purchase gets must not reach the callbacks after
			// DeInitialize.
			_store.Purchase( _store.products[ 0 ] );
			Assert.Equal( new[] { "initialized", "infos" }, _events );
		}

		[Fact]
		public void AmazonRestoresByItselfAndRestoreTransactionsIsNotSupported() {
			// Amazon restores purchases on its own, so this call only logs that it is not
			// supported.
			_store.RestoreTransactions();
			Assert.Equal( 1, Logged( "This feature is not supported on Amazon implementation" ) );
			InAppStoreImplementationFeatures features = _store.GetSupportedFeatures();
			Assert.Equal( new[] { true, true, true, false }, new[] { features.automaticallyRestoresTransactions, features.canRetrieveProductNameAndDescription, features.canRetrieveProductPrice, features.canUpdateProductInfo } );
			Assert.Equal( "Amazon", _store.GetComponent<IInAppStoreImplementation>().GetImplementationID() );
		}
	}
}
