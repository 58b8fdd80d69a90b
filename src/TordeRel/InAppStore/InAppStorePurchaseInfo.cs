/*
 * Details that a store passes along with a purchase's success events.
 */
namespace TordeRel.InAppStore
{
    public class InAppStorePurchaseInfo
    {
        public bool restoredPurchase;
    }
}
