// Stands in for Amazon's IAP plugin: the inputs, responses and records it passes, with only the
// members the project's files use.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
    public class SkuInput
    {
        public string Sku;
    }

    public class SkusInput
    {
        public List<string> Skus;
    }

    public class ResetInput
    {
        public bool Reset;
    }

    public class NotifyFulfillmentInput
    {
        public string ReceiptId;
        public string FulfillmentResult;
    }

    public class AmazonUserData
    {
        public string UserId;
        public string Marketplace;
    }

    public class ProductData
    {
        public string Sku;
        public string Title;
        public string Description;
        public string Price;
        public string ProductType;
    }

    public class PurchaseReceipt
    {
        public string ReceiptId;
        public string Sku;
        public string ProductType;
    }

    public class GetUserDataResponse
    {
        public string Status;
        public AmazonUserData AmazonUserData;
    }

    public class GetProductDataResponse
    {
        public string Status;
        public List<string> UnavailableSkus = new List<string>();
        public Dictionary<string, ProductData> ProductDataMap = new Dictionary<string, ProductData>();
    }

    public class GetPurchaseUpdatesResponse
    {
        public string Status;
        public List<PurchaseReceipt> Receipts = new List<PurchaseReceipt>();
        public bool HasMore;
    }

    public class PurchaseResponse
    {
        public string Status;
        public PurchaseReceipt PurchaseReceipt;
    }
}
