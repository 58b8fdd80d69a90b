/*
 * Flags that an implementation returns from GetSupportedFeatures, saying what its store can do.
 */
namespace TordeRel.InAppStore
{
    public class InAppStoreImplementationFeatures
    {
        public bool automaticallyRestoresTransactions;
        public bool canRetrieveProductNameAndDescription;
        public bool canRetrieveProductPrice;
        public bool canUpdateProductInfo;
    }
}
