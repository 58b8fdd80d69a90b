/*
 * Bridges the game's InAppStore to the Amazon IAP v2 plugin, which it reaches through the
 * AmazonIapV2Impl singleton. Initialize registers four response listeners and then asks for user
 * data, past purchases and product data; the answers arrive asynchronously in the On...Received
 * handlers. Product data fills in each InAppStoreProduct's title, description and price, and both
 * it and past-purchase receipts feed OnPurchasedSuccessfull, which marks products purchased,
 * records non-consumables in PlayerPrefs, acknowledges receipts and raises the InAppStore events.
 * The first successful product-data or purchase-updates response raises initialization success
 * once. A single currentlyPurchasingProduct field tracks the purchase in flight so that a failed
 * purchase response can name its product.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using com.amazon.device.iap.cpt;

namespace TordeRel.InAppStore
{
    /// <summary>
    /// Unity component implementing IInAppStoreImplementation; Initialize must run before any other
    /// call, since the handlers read the store field it sets.
    /// </summary>
    public class AmazonInAppStoreImplementation : MonoBehaviour, IInAppStoreImplementation
    {



        /// <summary>
        /// Key into each product's implementationID that yields its Amazon SKU; it is also the
        /// value GetImplementationID returns.
        /// </summary>
        private const string amazonImplementationId = "Amazon";
        /// <summary>
        /// Status string the handlers compare every response's Status against; any other value is
        /// treated as a failure.
        /// </summary>
        private const string successful = "SUCCESSFUL";

        
        /// <summary>
        /// Supplies the product list that SKUs are collected from and matched against.
        /// </summary>
        protected InAppStore store;
        /// <summary>
        /// Product of the purchase in flight; it is set by Purchase and cleared by the purchase
        /// response handler on both success and failure.
        /// </summary>
        protected InAppStoreProduct currentlyPurchasingProduct;

        /// <summary>
        /// Keeps initialization success to one event per Initialize, although both the product-data
        /// and purchase-updates handlers try to raise it.
        /// </summary>
        private bool onInitializeSuccessAlreadyFired = false;

        public AmazonInAppStoreImplementation()
        {


            
        }
        
        string IInAppStoreImplementation.GetImplementationID()
        {
            return amazonImplementationId;
        }
        
        /// <summary>
        /// The listener registration comes before the three requests so that no response can arrive
        /// before its handler is attached.
        /// </summary>
        void IInAppStoreImplementation.Initialize(InAppStore store)
        {
            this.store = store;
            currentlyPurchasingProduct = null;

            onInitializeSuccessAlreadyFired = false;

            Debug.Log("Initialize InAppStoreImplementation_Amazon");


            amazon.AddGetProductDataResponseListener(OnProductDataResponseReceived);
            amazon.AddGetPurchaseUpdatesResponseListener(OnPurchaseUpdatesResponseReceived);
            amazon.AddPurchaseResponseListener(OnPurchaseResponseRecieved);
            amazon.AddGetUserDataResponseListener(OnUserDataResponseReceived);

            // get some info
            amazon.GetUserData();
            // Both requests are asynchronous, so their responses may come back in either order.
            GetPurchaseUpdates();
            GetProductData();

        }
        
        /// <summary>
        /// Detaches the same four handlers that Initialize attached; requests still pending receive
        /// no callback afterwards.
        /// </summary>
        void IInAppStoreImplementation.DeInitialize()
        {
            Debug.Log("AmazonInAppStore: Deinitialize");
            amazon.RemoveGetProductDataResponseListener(OnProductDataResponseReceived);
            amazon.RemoveGetPurchaseUpdatesResponseListener(OnPurchaseUpdatesResponseReceived);
            amazon.RemovePurchaseResponseListener(OnPurchaseResponseRecieved);
            amazon.RemoveGetUserDataResponseListener(OnUserDataResponseReceived);
        }
        
        /// <summary>
        /// Amazon sends no request-to-response correlation here, so only one purchase can be
        /// tracked at a time.
        /// </summary>
        void IInAppStoreImplementation.Purchase(InAppStoreProduct product)
        {
            // A second purchase is only warned about, not blocked; the field is overwritten, so a
            // later failure is reported against the newer product.
            if(currentlyPurchasingProduct != null)
            {
                Debug.LogWarning("AmazonInAppStore: Trying to PurchaseProduct " + product.productID + " while " + currentlyPurchasingProduct.productID + " is still during purchase");
            }
            
            currentlyPurchasingProduct = product;
            string sku = product.implementationID[amazonImplementationId];
            Debug.Log("AmazonInAppStore: Purchase: " + sku);

            var input = new SkuInput();
            input.Sku = sku;
            amazon.Purchase(input); 

        }
        
        void IInAppStoreImplementation.RestoreTransactions()
        {
            Debug.LogWarning("AmazonInAppStore: This feature is not supported on Amazon implementation");
        }


        /// <summary>
        /// Reports product names, descriptions and prices as available from the store, with product
        /// info that cannot be refreshed on demand.
        /// </summary>
        InAppStoreImplementationFeatures IInAppStoreImplementation.GetSupportedFeatures()
        {
            InAppStoreImplementationFeatures features = new InAppStoreImplementationFeatures();

            // Purchases come back by themselves because Initialize always requests purchase
            // updates.
            features.automaticallyRestoresTransactions = true;
            features.canRetrieveProductNameAndDescription = true;
            features.canRetrieveProductPrice = true;
            features.canUpdateProductInfo = false;

            return features;

        }
        
        void IInAppStoreImplementation.UpdateProductInfos()
        {
        }

        void IInAppStoreImplementation.ShowGeneralTermsAndConditions()
        {
        }



        /// <summary>
        /// Every call goes through the plugin's shared instance; no instance is held in a field.
        /// </summary>
        private IAmazonIapV2 amazon
        {
            get
            {
                return AmazonIapV2Impl.Instance;
            }
        }

        /// <summary>
        /// Collects the Amazon SKU of every configured product and requests their details in one
        /// call.
        /// </summary>
        private void GetProductData()
        {
            List<string> skus = new List<string>();
            for (var i = 0; i < store.products.Length; i++)
            {
                string sku = store.products[i].implementationID[amazonImplementationId];
                // Products with a null or empty Amazon SKU are left out of the request and so
                // never receive product info.
                if (!string.IsNullOrEmpty(sku))
                {
                    skus.Add(sku);
                }
            }

            var input = new SkusInput();
            input.Skus = skus;
            amazon.GetProductData(input);
        }

        private void GetPurchaseUpdates()
        {
            var input = new ResetInput();
            // Reset false asks only for receipts that have not yet been delivered, rather than the
            // full history.
            input.Reset = false;
            amazon.GetPurchaseUpdates(input);
        }

        /// <summary>
        /// Only logs the user ID and marketplace; nothing else depends on this response.
        /// </summary>
        private void OnUserDataResponseReceived(GetUserDataResponse getUserDataResponse)
        {
            var status = getUserDataResponse.Status;
            if (status != successful)
            {
                Debug.Log("AmazonInAppStore: OnUserDataResponseReceived: status: " + status);
                return;
            }
            var userData = getUserDataResponse.AmazonUserData;
            Debug.Log("AmazonInAppStore: OnUserDataResponseReceived:  ID: " + userData.UserId + "   Marketplace: " + userData.Marketplace);
        }


        /// <summary>
        /// A failed status raises initialization failure and stops, leaving all product info unset.
        /// </summary>
        private void OnProductDataResponseReceived(GetProductDataResponse getProductDataResponse)
        {

            var status = getProductDataResponse.Status;
            if (status != successful)
            {
                Debug.LogWarning("AmazonInAppStore: ProductData request failed, status: " + status);
                if(InAppStore.OnInitialize_Failure != null)
                    InAppStore.OnInitialize_Failure("Failed to receive ProductData");
                return;
            }

            var unavailableSkus = getProductDataResponse.UnavailableSkus;
            var products = getProductDataResponse.ProductDataMap.Values;

            Debug.Log("AmazonInAppStore: OnProductDataResponseReceived. unavailable SKUs: " + unavailableSkus.Count + ", available items: " + products.Count);

            foreach (string unavailableSku in unavailableSkus)
            {
                Debug.Log("unavailable sku: " + unavailableSku);
            }

            
            // SKUs returned by Amazon that match no configured product still go through the
            // entitlement check below.
            foreach (var product in products)
            {
                InAppStoreProduct inAppStoreProduct = GetProductFromAmazonID(product.Sku);
                if (inAppStoreProduct != null)
                {

                    // A fresh info object replaces any earlier one, so a repeated response
                    // overwrites the previous values.
                    inAppStoreProduct.info = new InAppStoreProductInfo();
                    inAppStoreProduct.info.description = product.Description;
                    inAppStoreProduct.info.title = product.Title;
                    inAppStoreProduct.info.formattedPrice = product.Price;

                    // Parses the formatted price string to fill in the numeric price and the
                    // currency.
                    inAppStoreProduct.info.SetPriceAndCurrencySymbolFromFormattedPrice(new DefaultProductInfoPriceAnalyser());
                    inAppStoreProduct.info.netRevenue = ComputeNetRevenue(inAppStoreProduct.info.price, inAppStoreProduct.info.currencyCode);
                }

                // check if entitled skus were purchased
                if (product.ProductType == "ENTITLED")
                {
                    // The PlayerPrefs key is the SKU itself; OnPurchasedSuccessfull stores 1 there
                    // for non-consumable purchases, and 0 is the default when the key is absent.
                    int isPurchased = PlayerPrefs.GetInt(product.Sku, 0);
                    if (isPurchased >= 1)
                    {
                        Debug.Log("AmazonInAppStore: " +product.Sku + " previously purchased (saved in PlayerPref)");
                        // Replayed as a restored purchase without a receipt ID, so no fulfillment
                        // notice is sent.
                        OnPurchasedSuccessfull(product.Sku, true, null);
                    }
                }
                

            }

            // Initialization success is raised before product-info success, and only if purchase
            // updates have not raised it already.
            FireOnInitializeSuccess();

            if(InAppStore.OnProductInfoObtain_Success != null)
                InAppStore.OnProductInfoObtain_Success();
    
        }

        /// <summary>
        /// Returns the first product whose Amazon SKU matches, or null when none does.
        /// </summary>
        private InAppStoreProduct GetProductFromAmazonID(string amazonProductID)
        {
            return store.products.FirstOrDefault(x => x.implementationID[amazonImplementationId] == amazonProductID);
        }

        /// <summary>
        /// Each receipt is treated as a restored purchase; when HasMore is set, another page is
        /// requested and handled by this same method.
        /// </summary>
        private void OnPurchaseUpdatesResponseReceived(GetPurchaseUpdatesResponse getPurchaseUpdatesResponse)
        {

            var status = getPurchaseUpdatesResponse.Status;
            if (status != successful)
            {
                Debug.LogWarning("AmazonInAppStore: OnPurchaseUpdatesResponseReceived status: " + status);
                return;
            }

            var receipts = getPurchaseUpdatesResponse.Receipts;

            Debug.Log("AmazonInAppStore: OnPurchaseUpdatesResponseReceived. receipts : " + receipts.Count);

            // as we have just checked, now we can set the initialized flag
            FireOnInitializeSuccess();

            // Non-consumables already marked purchased are skipped inside OnPurchasedSuccessfull,
            // so receipts seen again do not raise duplicate events.
            foreach (var purchaseReceipt in receipts)
            {
                Debug.Log(GetReceiptString(purchaseReceipt));
                OnPurchasedSuccessfull(purchaseReceipt.Sku, true, purchaseReceipt.ReceiptId);
            }

            if (getPurchaseUpdatesResponse.HasMore)
            {
                GetPurchaseUpdates();
            }
        }

        /// <summary>
        /// Raises OnInitialize_Success at most once until the next Initialize resets the flag.
        /// </summary>
        private void FireOnInitializeSuccess()
        {
            if (onInitializeSuccessAlreadyFired == false)
            {
                onInitializeSuccessAlreadyFired = true;

                if(InAppStore.OnInitialize_Success != null)
                    InAppStore.OnInitialize_Success();
            }
        }

        /// <summary>
        /// Handles the outcome of the purchase started by Purchase; on both paths the in-flight
        /// product is cleared.
        /// </summary>
        private void OnPurchaseResponseRecieved(PurchaseResponse purchaseResponse)
        {
            string status = purchaseResponse.Status;
            if (status != successful)
            {
                Debug.Log("AmazonInAppStore: OnPurchaseResponseRecieved: " + status + " (product: " + (currentlyPurchasingProduct == null ? null : currentlyPurchasingProduct.productID) + ")");
                // currentlyPurchasingProduct may be null here when a response arrives with no
                // purchase in flight.
                InAppStore.FireProductPurchaseFailed(currentlyPurchasingProduct, status);
                currentlyPurchasingProduct = null;
                return;
            }

            var purchaseReceipt = purchaseResponse.PurchaseReceipt;
            Debug.Log("AmazonInAppStore: OnPurchaseResponseRecieved: " + GetReceiptString(purchaseReceipt));

            OnPurchasedSuccessfull(purchaseReceipt.Sku, false, purchaseReceipt.ReceiptId);

            currentlyPurchasingProduct = null;
        }

        /// <summary>
        /// Central success path shared by new purchases, purchase-update receipts and PlayerPrefs
        /// entitlements.
        /// </summary>
        private void OnPurchasedSuccessfull(string sku, bool restoredPurchase, string receiptId)
        {

            InAppStoreProduct product = GetProductFromAmazonID(sku);
            bool isValidProduct = (product != null);

            if (!isValidProduct)
            {
                Debug.LogWarning("AmazonInAppStore: Could not buy product with sku '" + sku + "' because it is null");
                // An unknown SKU that has a receipt is still answered, with UNAVAILABLE, before
                // returning.
                if(!string.IsNullOrEmpty(receiptId))
                    NotifyFulfillment(receiptId, isValidProduct);
                return;
            }

            // A non-consumable already owned returns here without acknowledging the receipt or
            // raising events; consumables go through every time.
            if (product.purchased && !product.consumable)
            {
                return;
            }
            else
            {

                product.purchased = true;
                if (!product.consumable)
                {
                    // This saved flag is what the product-data handler reads back for ENTITLED
                    // products.
                    PlayerPrefs.SetInt(sku, 1);
                }
                InAppStorePurchaseInfo purchaseInfo = new InAppStorePurchaseInfo();
                purchaseInfo.restoredPurchase = restoredPurchase;

                // The receipt is acknowledged before the success events fire; a null receipt ID,
                // as in the PlayerPrefs path, skips it.
                if(!string.IsNullOrEmpty(receiptId))
                    NotifyFulfillment(receiptId, isValidProduct);
                InAppStore.FireProductPurchaseSucceeded(product, purchaseInfo);
                InAppStore.FireProductPurchaseValidationSucceeded(product, purchaseInfo);
            }
        }


        /// <summary>
        /// Sends FULFILLED for a matched product and UNAVAILABLE otherwise.
        /// </summary>
        private void NotifyFulfillment(string receiptId, bool isValidProduct)
        {

            string fulfillmentResult = "FULFILLED"; // "FULFILLED" or "UNAVAILABLE"
            if (!isValidProduct)
            {
                fulfillmentResult = "UNAVAILABLE";
            }
            var input = new NotifyFulfillmentInput();
            input.ReceiptId = receiptId;
            input.FulfillmentResult = fulfillmentResult;
            amazon.NotifyFulfillment(input);
        }

        /// <summary>
        /// Keeps 70 percent of the gross price and truncates to cents, e.g. 4.99 gives 3.493 and
        /// then 3.49; the currency code does not affect the result.
        /// </summary>
        private double ComputeNetRevenue(double grossPrice, string currencyCode)
        {
            double netRevenue = grossPrice;
            netRevenue *= (1 - 0.3);
            netRevenue = RemoveBelowCents(netRevenue);
            return netRevenue;
        }

        private static double RemoveBelowCents(double netRevenue)
        {
            // The int cast truncates toward zero rather than rounding, e.g. 3.493 becomes 349.3,
            // then 349, then 3.49.
            netRevenue = ((int)(netRevenue * 100) / 100.0);
            return netRevenue;
        }

        /// <summary>
        /// Builds a one-line summary of a receipt's type, ID and SKU for the log.
        /// </summary>
        private static string GetReceiptString(PurchaseReceipt purchaseReceipt)
        {
           return "<PurchaseReceipt> ProductType: " + purchaseReceipt.ProductType + ", ReceiptId: " + purchaseReceipt.ReceiptId + ", Sku: " + purchaseReceipt.Sku;
        }




    }

}
