/*
 * Passes a game's store calls to the IInAppStoreImplementation on the same GameObject, and lets
 * implementations raise the purchase events through static Fire methods. The implementation is
 * fetched with GetComponent on every call rather than cached. With no implementation attached,
 * GetComponent gives null and each call throws a null reference exception.
 */
using UnityEngine;
using System;

namespace TordeRel.InAppStore
{
    /// <summary>
    /// The store a game calls; each call goes to the IInAppStoreImplementation on the same GameObject.
    /// </summary>
    public class InAppStore : MonoBehaviour
    {
        /// <summary>
        /// These events are static, so every InAppStore shares them, and handlers stay attached
        /// after DeInitialize.
        /// </summary>
        public static Action OnInitialize_Success;
        public static Action<string> OnInitialize_Failure;
        public static Action OnProductInfoObtain_Success;
        public static Action<InAppStoreProduct, InAppStorePurchaseInfo> OnProductPurchase_Success;
        public static Action<InAppStoreProduct, InAppStorePurchaseInfo> OnProductPurchaseValidation_Success;
        public static Action<InAppStoreProduct, string> OnProductPurchase_Failure;

        public InAppStoreProduct[] products;

        private IInAppStoreImplementation implementation
        {
            get
            {
                return GetComponent<IInAppStoreImplementation>();
            }
        }

        public void Initialize()
        {
            // Initialize is the only call that hands this store to the implementation.
            implementation.Initialize(this);
        }

        public void DeInitialize()
        {
            implementation.DeInitialize();
        }

        public void Purchase(InAppStoreProduct product)
        {
            implementation.Purchase(product);
        }

        public void RestoreTransactions()
        {
            implementation.RestoreTransactions();
        }

        public InAppStoreImplementationFeatures GetSupportedFeatures()
        {
            return implementation.GetSupportedFeatures();
        }

        public static void FireProductPurchaseSucceeded(InAppStoreProduct product, InAppStorePurchaseInfo purchaseInfo)
        {
            // Each Fire method checks for null first, because invoking an event with no handlers
            // would throw.
            if (OnProductPurchase_Success != null)
                OnProductPurchase_Success(product, purchaseInfo);
        }

        public static void FireProductPurchaseValidationSucceeded(InAppStoreProduct product, InAppStorePurchaseInfo purchaseInfo)
        {
            if (OnProductPurchaseValidation_Success != null)
                OnProductPurchaseValidation_Success(product, purchaseInfo);
        }

        public static void FireProductPurchaseFailed(InAppStoreProduct product, string error)
        {
            if (OnProductPurchase_Failure != null)
                OnProductPurchase_Failure(product, error);
        }
    }
}
