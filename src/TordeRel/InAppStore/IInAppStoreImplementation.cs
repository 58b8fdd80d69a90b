namespace TordeRel.InAppStore
{
    /// <summary>
    /// A store's implementation, on the same GameObject as the InAppStore that hands calls to it.
    /// </summary>
    public interface IInAppStoreImplementation
    {
        string GetImplementationID();
        void Initialize(InAppStore store);
        void DeInitialize();
        void Purchase(InAppStoreProduct product);
        void RestoreTransactions();
        InAppStoreImplementationFeatures GetSupportedFeatures();
        void UpdateProductInfos();
        void ShowGeneralTermsAndConditions();
    }
}
