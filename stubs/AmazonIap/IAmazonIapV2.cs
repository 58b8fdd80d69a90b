// Stands in for Amazon's IAP plugin: its interface, with only the members the project's files call.
using System;

namespace com.amazon.device.iap.cpt
{
    public interface IAmazonIapV2
    {
        void GetUserData();
        void GetProductData(SkusInput skusInput);
        void GetPurchaseUpdates(ResetInput resetInput);
        void Purchase(SkuInput skuInput);
        void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput);

        void AddGetUserDataResponseListener(Action<GetUserDataResponse> listener);
        void RemoveGetUserDataResponseListener(Action<GetUserDataResponse> listener);
        void AddGetProductDataResponseListener(Action<GetProductDataResponse> listener);
        void RemoveGetProductDataResponseListener(Action<GetProductDataResponse> listener);
        void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener);
        void RemoveGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener);
        void AddPurchaseResponseListener(Action<PurchaseResponse> listener);
        void RemovePurchaseResponseListener(Action<PurchaseResponse> listener);
    }
}
