// Stands in for Amazon's IAP plugin: a billing service that is not there. It answers each request
// at once from what it is asked and from the catalog that the example and the tests fill. It answers
// unpaid: a purchase fails unless a test's own call lets purchases through.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.amazon.device.iap.cpt
{
    public class AmazonIapV2Impl : IAmazonIapV2
    {
        private const string successful = "SUCCESSFUL";
        private const string failed = "FAILED";

        /// <summary>
        /// Tests put a new service here to start from a fresh store.
        /// </summary>
        public static AmazonIapV2Impl Instance = new AmazonIapV2Impl();

        /// <summary>
        /// Set only by a test's own call: purchases go through.
        /// </summary>
        public bool letPurchasesThroughForTests;
        /// <summary>
        /// Set by a test: every request answers "FAILED".
        /// </summary>
        public bool failEveryRequest;
        public int purchaseUpdatesPageSize = 10;
        /// <summary>
        /// Each fulfilled receipt's ID to its result.
        /// </summary>
        public readonly Dictionary<string, string> fulfillments = new Dictionary<string, string>();

        private readonly Dictionary<string, ProductData> catalog = new Dictionary<string, ProductData>();
        private readonly List<PurchaseReceipt> receipts = new List<PurchaseReceipt>();
        private int receiptsHandedOut;
        /// <summary>
        /// Replacing Instance gives a new user ID in this stub, while Amazon's service keeps the
        /// same ID for the same user across sessions.
        /// </summary>
        private readonly string userId = Guid.NewGuid().ToString();

        private readonly List<Action<GetUserDataResponse>> userDataListeners = new List<Action<GetUserDataResponse>>();
        private readonly List<Action<GetProductDataResponse>> productDataListeners = new List<Action<GetProductDataResponse>>();
        private readonly List<Action<GetPurchaseUpdatesResponse>> purchaseUpdatesListeners = new List<Action<GetPurchaseUpdatesResponse>>();
        private readonly List<Action<PurchaseResponse>> purchaseListeners = new List<Action<PurchaseResponse>>();

        /// <summary>
        /// Registers a product of the app on the store; productType is "CONSUMABLE" or "ENTITLED".
        /// </summary>
        public void AddProduct(string sku, string title, string description, string price, string productType)
        {
            catalog[sku] = new ProductData { Sku = sku, Title = title, Description = description, Price = price, ProductType = productType };
        }

        public void GetUserData()
        {
            var response = new GetUserDataResponse { Status = Answer() };
            if (response.Status == successful)
                response.AmazonUserData = new AmazonUserData { UserId = userId, Marketplace = "US" };
            Send(userDataListeners, response);
        }

        public void GetProductData(SkusInput skusInput)
        {
            var response = new GetProductDataResponse { Status = Answer() };
            foreach (string sku in skusInput.Skus)
            {
                if (catalog.ContainsKey(sku))
                    response.ProductDataMap[sku] = catalog[sku];
                else
                    response.UnavailableSkus.Add(sku);
            }
            Send(productDataListeners, response);
        }

        public void GetPurchaseUpdates(ResetInput resetInput)
        {
            if (resetInput.Reset)
                receiptsHandedOut = 0;
            var response = new GetPurchaseUpdatesResponse { Status = Answer() };
            if (response.Status == successful)
            {
                response.Receipts = receipts.Skip(receiptsHandedOut).Take(purchaseUpdatesPageSize).ToList();
                receiptsHandedOut += response.Receipts.Count;
                response.HasMore = receiptsHandedOut < receipts.Count;
            }
            Send(purchaseUpdatesListeners, response);
        }

        public void Purchase(SkuInput skuInput)
        {
            var response = new PurchaseResponse { Status = letPurchasesThroughForTests ? Answer() : failed };
            if (response.Status == successful && !catalog.ContainsKey(skuInput.Sku))
            {
                response.Status = "INVALID_SKU";
            }
            else if (response.Status == successful)
            {
                response.PurchaseReceipt = new PurchaseReceipt { ReceiptId = Guid.NewGuid().ToString(), Sku = skuInput.Sku, ProductType = catalog[skuInput.Sku].ProductType };
                receipts.Add(response.PurchaseReceipt);
            }
            Send(purchaseListeners, response);
        }

        public void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput)
        {
            fulfillments[notifyFulfillmentInput.ReceiptId] = notifyFulfillmentInput.FulfillmentResult;
        }

        public void AddGetUserDataResponseListener(Action<GetUserDataResponse> listener) { userDataListeners.Add(listener); }
        public void RemoveGetUserDataResponseListener(Action<GetUserDataResponse> listener) { userDataListeners.Remove(listener); }
        public void AddGetProductDataResponseListener(Action<GetProductDataResponse> listener) { productDataListeners.Add(listener); }
        public void RemoveGetProductDataResponseListener(Action<GetProductDataResponse> listener) { productDataListeners.Remove(listener); }
        public void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener) { purchaseUpdatesListeners.Add(listener); }
        public void RemoveGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener) { purchaseUpdatesListeners.Remove(listener); }
        public void AddPurchaseResponseListener(Action<PurchaseResponse> listener) { purchaseListeners.Add(listener); }
        public void RemovePurchaseResponseListener(Action<PurchaseResponse> listener) { purchaseListeners.Remove(listener); }

        private string Answer()
        {
            return failEveryRequest ? failed : successful;
        }

        private static void Send<T>(List<Action<T>> listeners, T response)
        {
            foreach (var listener in listeners.ToArray())
                listener(response);
        }
    }
}
